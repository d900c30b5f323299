using System.Linq;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// route_1's gun-table rooms: a new run whose route is narrowed to the kind, the hero walking in with the stick,
    /// Action at a table, its windows or popup tapped through their buttons.
    /// </summary>
    [Collection("Engine")]
    public class GunTableRoomTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>A new run in which route_1 lays only the kind; chapter 1-0 is loaded (as a run loads it) until
        /// one of its rooms is of that kind. Returns that room once the start room is open.</summary>
        private static Room Run(MapCellType kind)
        {
            MapGenerationScene.Fresh();
            return MapGenerationScene.RouteRoom(1, kind, Direction2.Bottom);
        }

        /// <summary>The hero stands at the room's door from its neighbour and walks in with the stick to the target.</summary>
        private static UnitController WalkIn(Room room, Vector2 target)
        {
            var hero = GameController.Instance.HeroEntity.GetController();
            ExitPoint door = new[] { room.LeftDoor, room.TopDoor, room.BottomDoor, room.RightDoor }.First(d => d.TargetMapId >= 0);
            Vector2 inward = (room.WorldBounds.center - door.WorldRect.center).normalized;
            hero.GetComponent<Rigidbody2D>().position = door.WorldRect.center - inward * 2f;
            Engine.RunFrames(3);
            WalkTo(hero, target);
            Assert.Equal(room, MapSystem.Instance2.Maps.CurrentRoom);
            return hero;
        }

        private static void WalkTo(UnitController hero, Vector2 target) => ItemSlotTests.WalkTo(hero, target);

        private static void Action() => ItemSlotTests.Action();

        private static void Tap(Transform root, string path) => root.Find(path).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        /// <summary>The popup's first button (OK).</summary>
        private static void Ok() => Tap(Object.FindObjectOfType<Popup>().transform, "Panel/Buttons/Button1");

        /// <summary>The room lets the hero on: not locked, its doors open.</summary>
        private static void GoesOn(Room room)
        {
            Assert.False(room.IsLocked);
            Assert.True(MapSystem.Instance2.CanOpenCurrentMapDoors());
        }

        /// <summary>A weapon dropped beside the hero (as a creep's weapon drop) that he walks onto and takes with Action.</summary>
        internal static void TakeWeapon(UnitController hero, int id, int level, int slots)
        {
            // DropWeapon hands its third argument to the item as its level and its fourth as its slot count.
            MapSystem.Instance2.DropItemManager.DropWeapon(id, level, slots, hero.transform.position + new Vector3(-3f, 0f));
            Vector2 back = hero.transform.position;
            Take(hero, Drops().Single(d => d.Item.Id == id));
            WalkTo(hero, back);
        }

        /// <summary>The hero walks onto a drop once it has landed and takes it with Action.</summary>
        private static void Take(UnitController hero, Rebellion.DropItem.DropItemCmp drop)
        {
            Assert.True(Engine.RunUntil(() => drop.GetComponentInChildren<Collider2D>().enabled, 120));
            WalkTo(hero, drop.transform.position);
            Action();
        }

        private static Rebellion.DropItem.DropItemCmp[] Drops() => MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>();

        /// <summary>The weapon station's window (RepleceWeapon2) swaps the weapon in hand, a sword of level 3 and one slot taken
        /// from the floor, for the other sword at its level, quality and slots, and the ability station goes; in a second run the ability station's window (RepleceWeapon2Ability) rolls new abilities
        /// into the weapon's slots once OK is tapped, and the weapon station goes. The price is white's: nothing.</summary>
        [Fact]
        public void TheGunChooseRoomSwapsTheWeaponOrRollsItsAbilities()
        {
            Room room = Run(MapCellType.GunChoose);
            var stations = room.Tilemap.GetComponentsInChildren<GunChooseController>(true);
            var hero = WalkIn(room, stations.Single(c => c.type == 0).transform.position);
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            hero.GetProperty<GoldStat>().Value = 50;
            TakeWeapon(hero, 12000, 3, 1);
            var old = weapons.GetWeapon(0);
            Action();
            Tap(Object.FindObjectOfType<RepleceWeapon2UI>().transform, "OK");
            Engine.Step();
            var swapped = weapons.GetWeapon(0);
            Assert.Equal((12001, old.WeaponData.Category, 3, old.Quality, 1, 50), (swapped.Id, swapped.WeaponData.Category, swapped.Level, swapped.Quality, swapped.SlotCount, hero.GetComponent<GoldCmp>().CurrentGold()));
            Assert.Null(Object.FindObjectOfType<RepleceWeapon2UI>());
            Assert.False(stations.Single(c => c.type == 1).gameObject.activeSelf);
            GoesOn(room);

            room = Run(MapCellType.GunChoose);
            stations = room.Tilemap.GetComponentsInChildren<GunChooseController>(true);
            hero = WalkIn(room, stations.Single(c => c.type == 1).transform.position);
            weapons = hero.GetComponent<HeroWeaponCmp>();
            // A weapon without abilities gets no window.
            Action();
            Assert.Null(Object.FindObjectOfType<RepleceWeapon2AbilityUI>());
            weapons.AddWeaponAbility("fire", 0, 0);
            Action();
            Tap(Object.FindObjectOfType<RepleceWeapon2AbilityUI>().transform, "tip/btnOk");
            Assert.False(stations.Single(c => c.type == 0).gameObject.activeSelf);
            var abilities = weapons.GetWeapon(0).RandomAbilityDatas;
            Assert.True(Engine.RunUntil(() => abilities.All(a => a != null) && abilities[0].Key != "fire", 300));
            Assert.Equal(3, abilities.Select(a => a.Key).Distinct().Count());
            GoesOn(room);
        }

        /// <summary>With three abilities on the weapon, the roll of seed 8 leaves its middle row empty, and seed 6 rolls
        /// into slot 0 the ability slot 2 held: after OK each shown row's ability lands on its own slot and an unrolled
        /// slot keeps its ability.</summary>
        [Theory]
        [InlineData(8)]
        [InlineData(6)]
        public void TheAbilityStationPutsEachRolledAbilityOnItsRowsSlot(int seed)
        {
            Room room = Run(MapCellType.GunChoose);
            var hero = WalkIn(room, room.Tilemap.GetComponentsInChildren<GunChooseController>(true).Single(c => c.type == 1).transform.position);
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            string[] old = { "fire", "damage_increase", "damage_increase_2" };
            for (int i = 0; i < 3; i++)
                weapons.AddWeaponAbility(old[i], 0, i);
            Random.InitState(seed);
            Action();
            Transform window = Object.FindObjectOfType<RepleceWeapon2AbilityUI>().transform;
            Tap(window, "tip/btnOk");
            string[] rows = Enumerable.Range(0, 3).Select(i => window.Find("Items/AbilityItem" + i + "/AbilityName").GetComponent<UnityEngine.UI.Text>().text).ToArray();
            Engine.RunFrames(240);
            var abilities = weapons.GetWeapon(0).RandomAbilityDatas;
            Assert.Equal(Enumerable.Range(0, 3).Select(i => string.IsNullOrEmpty(rows[i]) ? old[i] : rows[i]),
                abilities.Select((a, i) => string.IsNullOrEmpty(rows[i]) ? a?.Key : LocalizationManager.Translate(a?.Key)));
        }

        /// <summary>With a level-3 gun of one slot (taken from the floor), the level table refuses 19 gold (chapter 1's base
        /// price is 20) and opens its window (UpgradeWeapon) at 20, whose Upgrade raises the gun to the top level, 4; the
        /// quality table's popup opens a second slot on it and fills its magazine.</summary>
        [Fact]
        public void TheGunUpgradeRoomRaisesTheLevelAndOpensASlot()
        {
            Room room = Run(MapCellType.GunUpgrade);
            var levelTable = room.Tilemap.GetComponentInChildren<UpgradeWeaponTableController>(true);
            var qualityTable = room.Tilemap.GetComponentInChildren<UpgradeWeaponQualityTableController>(true);
            var hero = WalkIn(room, levelTable.transform.position);
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            TakeWeapon(hero, 10120, 3, 1);
            var gun = (Item.GunItem)weapons.GetWeapon(0);
            Assert.Equal((10120, 3, 1), (gun.Id, gun.Level, gun.SlotCount));
            hero.GetProperty<GoldStat>().Value = 19;
            Action();
            Assert.Null(Object.FindObjectOfType<UpgradeWeaponUI>());
            hero.GetProperty<GoldStat>().Value = 20;
            Action();
            Tap(Object.FindObjectOfType<UpgradeWeaponUI>().transform, "UpgradeButton");
            Assert.Equal(GameConfig.ConfigInt07, gun.Level);

            gun.Ammo = 0;
            WalkTo(hero, qualityTable.transform.position);
            Action();
            Ok();
            Assert.Equal((2, gun.MaxAmmo), (gun.SlotCount, gun.Ammo));
            GoesOn(room);
        }

        /// <summary>The ornament table's popup drops one of its four ornaments, which the hero takes with Action; asked again
        /// it only speaks.</summary>
        [Fact]
        public void TheGunOrnameRoomDropsAnOrnamentForTheHero()
        {
            Room room = Run(MapCellType.GunOrname);
            var table = room.Tilemap.GetComponentInChildren<GunChangeOrnameController>(true);
            var hero = WalkIn(room, table.transform.position);
            Action();
            Ok();
            var drop = Drops().Single(d => d.Item.ItemType == Item.ItemKind.Ornament);
            int id = drop.Item.Id;
            Assert.Contains(id, new[] { 5, 10, 11, 8 });
            Take(hero, drop);
            Assert.Equal(0, hero.GetComponent<HeroWeaponCmp>().FindOrnament(id));
            WalkTo(hero, table.transform.position);
            Action();
            Assert.Null(Object.FindObjectOfType<Popup>());
            GoesOn(room);
        }

        /// <summary>The combining table wants a weapon in the backpack, and its tip says so; with one it refuses 19 gold (chapter 1's base price is 20),
        /// and at 25 its popup's OK takes the 20 and both weapons and, once its animation has played, drops its combined weapon (one of five the
        /// hero does not hold), which the hero takes with Action.</summary>
        [Fact]
        public void TheGunCombineRoomCombinesTwoWeaponsIntoItsOwn()
        {
            Room room = Run(MapCellType.GunCombine);
            var table = room.Tilemap.GetComponentInChildren<GunCombineController>(true);
            var hero = WalkIn(room, table.transform.position);
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            Action();
            Assert.Null(Object.FindObjectOfType<Popup>());
            var tip = Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).transform.Find("Panel/Text");
            Assert.Equal("合成需要两把武器", tip.GetComponent<UnityEngine.UI.Text>().text);
            int first = weapons.GetWeapon(0).Id;
            TakeWeapon(hero, 12000, 1, 3);
            Assert.Equal((12000, first), (weapons.GetWeapon(0).Id, weapons.GetBackpackWeapon(0).Id));
            WalkTo(hero, table.transform.position);
            hero.GetProperty<GoldStat>().Value = 19;
            Action();
            Assert.Null(Object.FindObjectOfType<Popup>());
            Assert.Equal("金币不足", tip.GetComponent<UnityEngine.UI.Text>().text);
            hero.GetProperty<GoldStat>().Value = 25;
            Action();
            Ok();
            Assert.Equal(5, hero.GetComponent<GoldCmp>().CurrentGold());
            Assert.Null(weapons.GetBackpackWeapon(0));
            Rebellion.DropItem.DropItemCmp combined = null;
            Assert.True(Engine.RunUntil(() => (combined = Drops().FirstOrDefault(d => d.Item.ItemType == Item.ItemKind.Weapon)) != null, 300));
            int id = combined.Item.Id;
            Assert.Contains(id, new[] { 10117, 10079, 10140, 10118, 10110 });
            Take(hero, combined);
            Assert.Equal(id, weapons.GetWeapon(0).Id);
            GoesOn(room);
        }

        /// <summary>The combining table takes both weapons and lends the hero the default gun, which a death does not keep: he comes
        /// back through the Respawn window's free revive with no weapon in hand, the next chapter's combining table still merges
        /// two weapons he picks up, and his next death still ends the run.</summary>
        [Fact]
        public void AHeroLeftWithoutAWeaponByTheCombiningTableCombinesAtTheNextAndStillDies()
        {
            Room room = Run(MapCellType.GunCombine);
            var table = room.Tilemap.GetComponentInChildren<GunCombineController>(true);
            var hero = WalkIn(room, table.transform.position);
            TakeWeapon(hero, 12000, 1, 3);
            WalkTo(hero, table.transform.position);
            hero.GetProperty<GoldStat>().Value = 20;
            Action();
            Ok();
            try
            {
                hero.GetComponent<DeathComponent>().Die();
                Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is RespawnUI, 600));
                Tap(Singleton<WindowManager>.Instance.CurrentWindow.transform, "Panel/VideoButton");
                // His spawn clip plays out before he is hit again.
                Engine.RunFrames(300);
                hero = GameController.Instance.HeroEntity.GetController();
                Assert.Null(hero.GetComponent<HeroWeaponCmp>().GetWeapon(0));
                room = MapGenerationScene.RouteRoom(1, MapCellType.GunCombine, Direction2.Bottom);
                table = room.Tilemap.GetComponentInChildren<GunCombineController>(true);
                hero = WalkIn(room, table.transform.position);
                TakeWeapon(hero, 12000, 1, 3);
                TakeWeapon(hero, 11002, 1, 3);
                WalkTo(hero, table.transform.position);
                hero.GetProperty<GoldStat>().Value = 20;
                Action();
                Ok();
                Assert.True(Engine.RunUntil(() => Drops().Any(d => new[] { 10117, 10079, 10140, 10118, 10110 }.Contains(d.Item.Id)), 300));
                hero.GetComponent<DeathComponent>().Die();
                Assert.True(Engine.RunUntil(() => Singleton<WindowManager>.Instance.CurrentWindow is GameOverUI, 600));
            }
            finally
            {
                Time.timeScale = 1f;
            }
        }
    }
}
