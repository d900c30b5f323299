using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class HudTests
    {
        private static GameObject Bar(Transform parent, string name, bool withCount = true)
        {
            var bar = new GameObject(name, typeof(RectTransform), typeof(Image));
            bar.transform.SetParent(parent, false);
            if (withCount)
            {
                var count = new GameObject("count", typeof(Text));
                count.transform.SetParent(bar.transform, false);
            }
            return bar;
        }

        [Fact]
        public void TheHealthBarShowsHealthAndSplitsTheArmorBarByTemporaryArmor()
        {
            P3Setup.Fresh();
            var root = new GameObject("Health");
            Image blood = Bar(root.transform, "Blood").GetComponent<Image>();
            Image armor = Bar(root.transform, "Armor").GetComponent<Image>();
            Image temp = Bar(root.transform, "TempArmor").GetComponent<Image>();
            Bar(root.transform, "middlebar", false);
            HealthUI2 ui = root.AddComponent<HealthUI2>();

            ui.MaxHealth = 100;
            ui.Health = 40;
            ui.MaxArmor = 100;
            ui.ArmorTemp = 50;

            Assert.Equal("40/100", blood.transform.Find("count").GetComponent<Text>().text);
            Assert.Equal(0.4f, blood.fillAmount, 3);
            // No armor left: the armor text is blank and the bar empty.
            Assert.Equal("", armor.transform.Find("count").GetComponent<Text>().text);
            Assert.Equal(0f, armor.fillAmount);
            Assert.Equal(304f, armor.rectTransform.sizeDelta.x, 1);
            Assert.Equal(152f, temp.rectTransform.sizeDelta.x, 1);
            Assert.Equal(393f, temp.rectTransform.localPosition.x, 1);

            ui.Health = -5;
            ui.Armor = 25;
            Assert.Equal("0/100", blood.transform.Find("count").GetComponent<Text>().text);
            Assert.Equal("25/100", armor.transform.Find("count").GetComponent<Text>().text);
            Assert.Equal(0.25f, armor.fillAmount, 3);
        }
    }
}
