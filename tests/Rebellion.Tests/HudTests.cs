/*
 * Checks that the Game scene's HUD health bar follows the hero's health, armor and temporary
 * armor. The test writes values straight into the hero's components and reads back the bar's
 * texts, fill amounts and widths, with no frames run between a write and its asserts.
 */
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    [Collection("Engine")]
    public class HudTests
    {
        [Fact]
        public void TheHealthBarShowsHealthAndSplitsTheArmorBarByTemporaryArmor()
        {
            // The finally ends the run even when an assertion fails, so the next test in the
            // Engine collection does not inherit it.
            try
            {
                GameSceneSetup.NewRun();
                // The Game scene's HUD health bar, which GameUI fills from the hero's health and armor.
                HealthUI2 ui = GameUI.Instance.GetComponentInChildren<HealthUI2>();
                Image blood = ui.transform.Find("Blood").GetComponent<Image>();
                Image armor = ui.transform.Find("Armor").GetComponent<Image>();
                Image temp = ui.transform.Find("TempArmor").GetComponent<Image>();
                Unit2 hero = GameController.Instance.HeroEntity;
                var health = hero.FindComponent<Health2>();
                var armorStats = hero.FindComponent<ArmorStats>();

                health.Max = 100;
                health.Current = 40;
                armorStats.MaxArmor = 20;
                armorStats.ArmorValue = 0;
                // The run gives the hero at most 10 temporary armor.
                hero.FindComponent<ArmorTempStats>().TempArmorValue = 10;

                Assert.Equal("40/100", blood.transform.Find("count").GetComponent<Text>().text);
                // The fill is current over max health: 40 / 100 = 0.4, compared to three decimals.
                Assert.Equal(0.4f, blood.fillAmount, 3);
                // No armor left: the armor text is blank and the bar empty.
                Assert.Equal("", armor.transform.Find("count").GetComponent<Text>().text);
                Assert.Equal(0f, armor.fillAmount);
                // The widths 304 and 152 stand in the ratio of max armor 20 to temporary armor 10.
                Assert.Equal(304f, armor.rectTransform.sizeDelta.x, 1);
                Assert.Equal(152f, temp.rectTransform.sizeDelta.x, 1);
                Assert.Equal(393f, temp.rectTransform.localPosition.x, 1);

                // Health below zero is expected to read as 0, and 5 of 20 armor fills 5 / 20 =
                // 0.25.
                health.Current = -5;
                armorStats.ArmorValue = 5;
                Assert.Equal("0/100", blood.transform.Find("count").GetComponent<Text>().text);
                Assert.Equal("5/20", armor.transform.Find("count").GetComponent<Text>().text);
                Assert.Equal(0.25f, armor.fillAmount, 3);
            }
            finally
            {
                GameSceneSetup.End();
            }
        }
    }
}
