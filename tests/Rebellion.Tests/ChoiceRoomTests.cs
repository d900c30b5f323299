using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// route_3's choice rooms (chapter 3-0, its middle room): the ore choice and the common choice, whose two boxes open
    /// to two free tables of which the hero takes one, and the tarot rooms, whose cards are sold for gold. The hero walks
    /// in with the stick, takes with Action, and walks on to the chapter's Destination.
    /// </summary>
    [Collection("Engine")]
    public class ChoiceRoomTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>
        /// Chapter 3-0 loaded (GameController.LoadChapter) with route_3 narrowed to the kind, in a new run or the run
        /// going on; returns the room of that kind once the hero stands in the open start room.
        /// </summary>
        private static Room Chapter3Room(MapCellType kind)
        {
            Room room = MapGenerationScene.RouteRoom(3, kind, Direction2.Bottom);
            // The hero may come in by a pass room: he walks into the start room and waits for its doors.
            MapGenerationScene.WalkToStart();
            return room;
        }

        private static bool DoorsOpen(Room room) => room.Tilemap.GetComponentsInChildren<DoorController>().Any(d => d.IsOpen);

        /// <summary>
        /// The ore choice shuts the hero in; as he reaches its boxes they open onto two free item abilities, the right one
        /// the fire ability (the one of its type). Taken with Action, it is on his weapon and both tables are emptied; a
        /// second later the left box opens the doors or stands as a guardian (creep 10083 or 10084), whose death opens them.
        /// So with the start weapon in hand, and with sword 12001 taken from the floor (the start weapon in the backpack).
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(12001)]
        public void TheOreChoiceGivesOneOfItsAbilitiesAndTheOtherBoxOpensTheDoorsOrGuardsThem(int taken)
        {
            GameSceneSetup.NewRun();
            Room room = Chapter3Room(MapCellType.OreChoose);
            var hero = GameController.Instance.HeroEntity.GetController();
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            if (taken != 0)
                GunTableRoomTests.TakeWeapon(hero, taken, 1, 3);
            ItemSlotTests.WalkTo(hero, room.WorldBounds.center);
            Assert.Same(room, MapSystem.Instance2.Maps.CurrentRoom);
            Assert.False(DoorsOpen(room));
            ShopTableController[] tables = room.Tilemap.GetComponentsInChildren<ShopTableController>();
            Assert.True(Engine.RunUntil(() => tables.All(t => t.CurrentItem?.ItemType == Item.ItemKind.Ability), 120));
            Assert.All(tables, t => Assert.Equal(0, t.Price));
            ShopTableController right = tables.Single(t => t.name == "Right");
            Assert.Equal(1, right.CurrentItem.Id);

            hero.GetProperty<GoldStat>().Value = 0;
            ItemSlotTests.WalkTo(hero, right.transform.position);
            ItemSlotTests.Action();
            Assert.All(tables, t => Assert.Null(t.CurrentItem));
            Engine.RunFrames(90);
            Assert.Contains(weapons.GetWeapon(0).RandomAbilityDatas, a => a?.Key == "fire");
            UnitController[] guardians = room.Units.ToArray();
            Assert.True(guardians.Length == 0 ? DoorsOpen(room) : guardians.Length == 1 && !DoorsOpen(room) && guardians[0].Data.Rank is 10083 or 10084);
            foreach (UnitController guardian in guardians)
                guardian.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
            Assert.True(Engine.RunUntil(() => DoorsOpen(room), 300));
            MapGenerationScene.WalkOn(hero);
        }

        /// <summary>
        /// The common choice opens its doors and boxes as the hero reaches them: two tables hold two of a weapon, a life
        /// flask and ammo for nothing. He takes the right one with Action and has it; the doors shut, and the left box turns
        /// into one guardian (creep 10083 or 10084) carrying 10 gold, whose death opens them again.
        /// </summary>
        [Fact]
        public void TheCommonChoiceGivesOneOfItsItemsAndTheOtherBoxTurnsIntoOneGuardian()
        {
            GameSceneSetup.NewRun();
            Room room = Chapter3Room(MapCellType.CommonChoose);
            var hero = GameController.Instance.HeroEntity.GetController();
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            var health = hero.Data.FindComponent<Health2>();
            var gold = hero.GetComponent<GoldCmp>();
            weapons.PickupWeapon(11001, 1, ItemQuality.white, new KVLib.KeyValue[3]);
            var rifle = (Item.GunItem)weapons.GetWeapon(0);
            rifle.Ammo = 0;
            health.Current = 1;
            ItemSlotTests.WalkTo(hero, room.WorldBounds.center);
            Assert.Same(room, MapSystem.Instance2.Maps.CurrentRoom);
            ShopTableController[] tables = room.Tilemap.GetComponentsInChildren<ShopTableController>();
            Assert.True(Engine.RunUntil(() => tables.All(t => t.CurrentItem != null), 120));
            Assert.True(DoorsOpen(room));
            Assert.All(tables, t => Assert.Equal(0, t.Price));
            Assert.Equal(2, tables.Select(t => t.CurrentItem.ItemType).Distinct().Count());

            hero.GetProperty<GoldStat>().Value = 0;
            ShopTableController right = tables.Single(t => t.name == "Right");
            ChestReward item = right.CurrentItem;
            ItemSlotTests.WalkTo(hero, right.transform.position);
            ItemSlotTests.Action();
            switch (item.ItemType)
            {
                case Item.ItemKind.Weapon: Assert.Contains(item.Id, new[] { weapons.GetWeapon(0).Id, weapons.GetBackpackWeapon(0).Id }); break;
                case Item.ItemKind.LifeFlask: Assert.Equal(3, health.Current); break;
                default: Assert.Equal(Item.ItemKind.Ammo, item.ItemType); Assert.True(rifle.Ammo > 0); break;
            }
            Assert.All(tables, t => Assert.Null(t.CurrentItem));
            Assert.False(DoorsOpen(room));
            Engine.RunFrames(30);
            UnitController guardian = Assert.Single(room.Units);
            Assert.True(guardian.Data.Rank is 10083 or 10084);
            Assert.False(tables.Single(t => t.name == "Left").gameObject.activeSelf);
            guardian.GetComponent<HurtHealthCmp>().TakeDamage(hero.Data, new DamageInfo(1000f, 0f, false, DamageKind.Normal));
            Assert.True(Engine.RunUntil(() => DoorsOpen(room) && gold.CurrentGold() == 10, 300));
            MapGenerationScene.WalkOn(hero);
        }

        /// <summary>
        /// A tarot room lays three cards of tarot_abilities on its tables, a tarot2 room two. A card refuses the hero 14
        /// gold and sells at 15: he holds its tarot, whose ability is his, and the first child of his RectTransform shows.
        /// Chapter 3-0 built again as a tarot2 room offers two cards, none of them the tarot he holds.
        /// </summary>
        [Fact]
        public void TarotCardsAreSoldForGoldAndATarot2RoomOffersTwoTheHeroLacks()
        {
            GameSceneSetup.NewRun();
            Room room = Chapter3Room(MapCellType.Tarot);
            var hero = GameController.Instance.HeroEntity.GetController();
            var heroCmp = hero.GetComponent<HeroCmp>();
            var gold = hero.GetComponent<GoldCmp>();
            string[] tarots = ConfigManager.Instance.GetAbilities("Tarot/tarot_abilities").Keys.ToArray();
            ItemSlotTests.WalkTo(hero, room.WorldBounds.center);
            Assert.Same(room, MapSystem.Instance2.Maps.CurrentRoom);
            TarotController[] cards = MapSystem.Instance2.MapParent.GetComponentsInChildren<TarotController>();
            Assert.Equal(3, cards.Select(c => c.AbilityId).Intersect(tarots).Count());

            TarotController card = cards[1];
            string bought = card.AbilityId;
            hero.GetProperty<GoldStat>().Value = 14;
            ItemSlotTests.WalkTo(hero, card.transform.position);
            ItemSlotTests.Action();
            Assert.Equal(14, gold.CurrentGold());
            Assert.Empty(heroCmp.GetTarotList());
            hero.GetProperty<GoldStat>().Value = 15;
            ItemSlotTests.Action();
            Assert.Equal(0, gold.CurrentGold());
            Assert.Equal(new[] { bought }, heroCmp.GetTarotList());
            Assert.NotNull(hero.GetComponent<AbilityCmp>().GetAbilityByName(bought));
            Assert.True(hero.GetComponentInChildren<RectTransform>().GetChild(0).gameObject.activeSelf);
            Engine.RunFrames(120);
            Assert.True(card == null);
            MapGenerationScene.WalkOn(hero);

            room = Chapter3Room(MapCellType.Tarot2);
            ItemSlotTests.WalkTo(hero, room.WorldBounds.center);
            Assert.Same(room, MapSystem.Instance2.Maps.CurrentRoom);
            string[] offered = MapSystem.Instance2.MapParent.GetComponentsInChildren<TarotController>().Select(c => c.AbilityId).ToArray();
            Assert.Equal(2, offered.Intersect(tarots).Count());
            Assert.DoesNotContain(bought, offered);
            MapGenerationScene.WalkOn(hero);
        }
    }
}
