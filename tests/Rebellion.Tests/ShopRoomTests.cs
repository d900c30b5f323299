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

        /// <summary>A new run taken on to chapter 2-0 as a pass room beside the Destination takes it, route_2 narrowed to the kind.</summary>
        private static Room Chapter2Room(MapCellType kind)
        {
            MapGenerationScene.Fresh();
            return MapGenerationScene.RouteRoom(2, kind, Direction2.Left);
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
            MapGenerationScene.WalkOn(hero);
        }

        /// <summary>
        /// The ability room's and the ornament room's three item tables each hold a free pick-up (an item ability, an
        /// ornament), set in a row centred on the room's item mark; the hero walks onto one, takes it with Action, and the hero has it.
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
            MapItemMark marker = room.Tilemap.GetComponentInChildren<MapItemMark>();
            Vector2 mark = marker.transform.localToWorldMatrix.MultiplyPoint3x4(marker.Point.center);
            Assert.True(Vector2.Distance(tables[1].transform.position, mark) < 0.5f, "the row is centred on the room's item mark");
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
            MapGenerationScene.WalkOn(hero);
        }
    }
}
