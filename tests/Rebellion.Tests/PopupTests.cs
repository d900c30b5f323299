/*
 * Checks the popup widget through its built scene tree: a popup created with a message and actions
 * shows the message, enables a button for each action, and runs the clicked action before closing.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class PopupTests
    {
        [Fact]
        public void APopupShowsItsMessageAndClosesWithTheChosenAction()
        {
            EngineSetup.Fresh();
            string chosen = null;

            // The two actions fill Button1 and Button2 in the order they are added, so "Cancel"
            // lands on Button2.
            Popup popup = Popup.Create("Buy?", null, Popup.PopupType.Bomb);
            popup.AddAction("OK", () => chosen = "ok");
            popup.AddAction("Cancel", () => chosen = "cancel");

            Assert.Equal("Buy?", popup.transform.Find("Panel/Message").GetComponent<Text>().text);
            Button cancel = popup.transform.Find("Panel/Buttons/Button2").GetComponent<Button>();
            Assert.True(cancel.gameObject.activeSelf);
            Assert.Equal("Cancel", cancel.transform.Find("Text").GetComponent<Text>().text);

            cancel.onClick.Invoke();
            // The close is checked only after one engine step, so the popup need not vanish during
            // the click itself; Unity's overloaded == then reports the destroyed object as null.
            Engine.Step();

            Assert.Equal("cancel", chosen);
            Assert.True(popup == null);
        }

        [Fact]
        public void ASinglePopupOffersOnlyItsFirstButton()
        {
            EngineSetup.Fresh();

            Popup popup = Popup.Create("Done", null, Popup.Type.Simple);
            popup.AddAction("OK");

            Assert.True(popup.transform.Find("Panel/Buttons/Button1").gameObject.activeSelf);
            Assert.False(popup.transform.Find("Panel/Buttons/Button2").gameObject.activeSelf);
        }
    }
}
