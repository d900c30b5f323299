using System.Linq;
using Rebellion.DropItem;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// route_2's shop rooms (chapter 2-0, its open room): the supermarket, the summon-road shop that stocks the
    /// supermarket three seconds after the room is built, the alchemist's shop, and the ability and ornament rooms' three
    /// item tables. The hero walks in with the stick, takes with Action, and walks on to the chapter's last room.
    /// </summary>
    [Collection("Engine")]
    public class ShopRoomTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>
        /// A new run taken on to chapter 2-0 as a pass room beside the Destination takes it (GameController.LoadChapter),
        /// route_2 narrowed to the kind; returns the room of that kind once the hero stands in the entry pass room.
        /// </summary>
        private static Room Chapter2Room(MapCellType kind)
        {
            var maps = MapGenerationScene.Fresh();
            MapDefinition route = ConfigManager.Instance.GetRoute(2, RouteType.Origin);
            route.TypeChances = route.TypeChances.Where(t => t.MapType == kind).ToArray();
            GameController.Instance.LoadChapter(2, 0, Direction2.Left, -1);
            Assert.True(Engine.RunUntil(() => maps.ChapterIndex == 2 && maps.Maps.CurrentRoomIndex != -1 && GameController.Instance.MiniMapShown, 600));
            return maps.Maps.RoomConfigs.Single(r => r.Kind == kind);
        }

        /// <summary>The hero walks on from the room into the chapter's Destination.</summary>
        private static void WalkOn(UnitController hero)
        {
            Room destination = MapSystem.Instance2.Maps.RoomConfigs.Single(r => r.Kind == MapCellType.Destination);
            ItemSlotTests.WalkTo(hero, destination.WorldBounds.center);
            Assert.Same(destination, MapSystem.Instance2.Maps.CurrentRoom);
        }

        /// <summary>
        /// Each shop room's ammo table (the supermarket's RightTop, the alchemist's second table; the summon-road shop's
        /// supermarket stocked 3 s after the room is built, while its room is out of sight) refuses the run's gold one
        /// short of its price, and sells for the price.
        /// </summary>
        [Theory]
        [InlineData(MapCellType.SuperMarket)]
        [InlineData(MapCellType.SumAbilityShop)]
        [InlineData(MapCellType.NewShop)]
        public void AShopRoomSellsForTheRunsGoldAndRefusesTooLittle(MapCellType kind)
        {
            Room room = Chapter2Room(kind);
            var hero = GameController.Instance.HeroEntity.GetController();
            var gold = hero.GetComponent<GoldCmp>();
            ItemSlotTests.WalkTo(hero, room.WorldBounds.center);
            Assert.Same(room, MapSystem.Instance2.Maps.CurrentRoom);
            ShopTableController[] tables = room.Tilemap.GetComponentsInChildren<ShopTableController>();
            Assert.Equal(kind == MapCellType.NewShop ? 3 : 5, tables.Length);
            Assert.All(tables, t => Assert.NotNull(t.CurrentItem));

            ShopTableController ammo = tables.Single(t => t.CurrentItem.ItemType == Item.ItemKind.Ammo);
            int price = ammo.Price;
            Assert.Equal(ConfigManager.Instance.ItemPrices.GetBasicPrice(new Chapter(2, 0), ammo.CurrentItem.Id), price);
            hero.GetProperty<GoldStat>().Value = price - 1;
            ItemSlotTests.WalkTo(hero, ammo.transform.position);
            ItemSlotTests.Action();
            Assert.Equal(price - 1, gold.CurrentGold());
            Assert.NotNull(ammo.CurrentItem);
            hero.GetProperty<GoldStat>().Value = price;
            ItemSlotTests.Action();
            Assert.Equal(0, gold.CurrentGold());
            Assert.Null(ammo.CurrentItem);
            WalkOn(hero);
        }

        /// <summary>
        /// The ability room's and the ornament room's three item tables each hold a free pick-up (an item ability, an
        /// ornament); the hero walks onto one, takes it with Action, and the hero has it.
        /// </summary>
        [Theory]
        [InlineData(MapCellType.Ability)]
        [InlineData(MapCellType.Ornaments)]
        public void AnItemTableRoomGivesThePickUpTakenWithAction(MapCellType kind)
        {
            Room room = Chapter2Room(kind);
            var hero = GameController.Instance.HeroEntity.GetController();
            ItemSlotTests.WalkTo(hero, room.WorldBounds.center);
            ItemTableController[] tables = room.Tilemap.GetComponentsInChildren<ItemTableController>();
            Assert.Equal(3, tables.Length);
            int gold = hero.GetComponent<GoldCmp>().CurrentGold();
            var item = tables[0].PlacedItem.GetComponent<DropItemCmp>().Item;
            ItemSlotTests.WalkTo(hero, tables[0].PlacedItem.transform.position);
            ItemSlotTests.Action();
            Assert.False(tables[0].PlacedItem.activeInHierarchy);
            Assert.Equal(gold, hero.GetComponent<GoldCmp>().CurrentGold());
            if (kind == MapCellType.Ornaments)
                Assert.NotEqual(-1, hero.GetComponent<HeroWeaponCmp>().FindOrnament(item.Id));
            else
                Assert.True(Engine.RunUntil(() => hero.GetComponent<AbilityCmp>().GetAbilityByName(item.ItemDataBase.Name) != null, 60));
            WalkOn(hero);
        }
    }
}
