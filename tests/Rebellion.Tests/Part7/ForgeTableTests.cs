using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// The in-run forge table: the hero picks it up, confirms the popup, and the gold of the run
    /// pays for one more slot on the weapon in hand.
    /// </summary>
    [Collection("Engine")]
    public class ForgeTableTests
    {
        [Fact]
        public void TheWeaponSlotTableSellsOneMoreSlotForItsPrice()
        {
            P4Scene.Fresh();
            // The loading scene's achievement table, which run gold counts towards.
            Rebellion.AssetBundles.AssetBundleManager.LoadBundleAndCache("achievement");
            typeof(AchievementManager).GetField("instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            var mapHost = new GameObject("MapSystem");
            mapHost.SetActive(false);
            var mapParent = new GameObject("MapParent");
            mapParent.AddComponent<BoxCollider>();
            mapHost.AddComponent<MapSystem>().MapParent = mapParent;
            mapHost.SetActive(true);
            // The coin effect that spending shows (a blank placeholder behind its pool name).
            var costEffect = Engine.CreatePrefab("CostCoinEffect");
            var bin = TrashMan.recycleBinForGameObjectName("item/CostCoinEffect");
            if (bin == null)
                TrashMan.manageRecycleBin(new TrashManRecycleBin(costEffect, "item/CostCoinEffect"));
            else
                bin.prefab = costEffect;
            UnitController hero = P4Scene.SpawnHero(Vector3.zero);
            Engine.RunFrames(2);
            var gold = hero.GetComponent<GoldCmp>();
            hero.GetProperty<GoldStat>().Value = 500;
            var weapon = hero.GetComponent<HeroWeaponCmp>().GetWeapon(0);
            weapon.SlotCount = 1;
            var table = new GameObject("Table");
            var pickable = table.AddComponent<Pickable>();
            table.AddComponent<UpgradeWeaponQualityTableController>();

            pickable.OnPickUp(hero);
            Popup popup = Object.FindObjectOfType<Popup>();
            popup.transform.Find("Panel/Buttons/Button1").GetComponent<Button>().onClick.Invoke();
            Engine.Step();

            Assert.Equal(2, weapon.SlotCount);
            // The slot is priced at white quality for the current chapter.
            int price = ConfigManager.Instance.ItemPrices.GetPriceByQuality(new Chapter(MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex), ItemQuality.white, 2);
            Assert.Equal(500 - price, gold.CurrentGold());
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
