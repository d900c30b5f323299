using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class PopupTests
    {
        /// <summary>
        /// The popup prefab as the code finds it: Panel/Message and two buttons with a Text each.
        /// </summary>
        private static void RegisterPopupPrefab(string path)
        {
            GameObject prefab = Engine.CreatePrefab("Popup");
            prefab.AddComponent<Popup>();
            var panel = new GameObject("Panel");
            panel.transform.SetParent(prefab.transform, false);
            var message = new GameObject("Message");
            message.AddComponent<Text>();
            message.transform.SetParent(panel.transform, false);
            var buttons = new GameObject("Buttons");
            buttons.transform.SetParent(panel.transform, false);
            foreach (string name in new[] { "Button1", "Button2" })
            {
                var button = new GameObject(name);
                button.AddComponent<Button>();
                button.transform.SetParent(buttons.transform, false);
                var text = new GameObject("Text");
                text.AddComponent<Text>();
                text.transform.SetParent(button.transform, false);
            }
            Engine.RegisterAsset(path, prefab);
        }

        [Fact]
        public void APopupShowsItsMessageAndClosesWithTheChosenAction()
        {
            Part7Setup.Fresh();
            RegisterPopupPrefab("Prefab/Popup2choose");
            string chosen = null;

            Popup popup = Popup.Create("Buy?", null, Popup.PopupType.Bomb);
            popup.AddAction("OK", () => chosen = "ok");
            popup.AddAction("Cancel", () => chosen = "cancel");

            Assert.Equal("Buy?", popup.transform.Find("Panel/Message").GetComponent<Text>().text);
            Button cancel = popup.transform.Find("Panel/Buttons/Button2").GetComponent<Button>();
            Assert.True(cancel.gameObject.activeSelf);
            Assert.Equal("Cancel", cancel.transform.Find("Text").GetComponent<Text>().text);

            cancel.onClick.Invoke();
            Engine.Step();

            Assert.Equal("cancel", chosen);
            Assert.True(popup == null);
        }

        [Fact]
        public void ASinglePopupOffersOnlyItsFirstButton()
        {
            Part7Setup.Fresh();
            RegisterPopupPrefab("Prefab/Popup");

            Popup popup = Popup.Create("Done", null, Popup.Type.Simple);
            popup.AddAction("OK");

            Assert.True(popup.transform.Find("Panel/Buttons/Button1").gameObject.activeSelf);
            Assert.False(popup.transform.Find("Panel/Buttons/Button2").gameObject.activeSelf);
        }
    }
}
