using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Rebellion.Tests
{
    /// <summary>
    /// In-run trades: the hero walks into an NPC's pick-up trigger and presses the pick-up button;
    /// the NPC takes its price in gold and gives what it offers.
    /// </summary>
    [Collection("Engine")]
    public class NpcTradeTests : System.IDisposable
    {
        public void Dispose() => GameSceneSetup.End();

        /// <summary>
        /// A new run (chapter 1-0), the hero holding the given gold.
        /// </summary>
        private static UnitController Scene(int gold)
        {
            GameSceneSetup.NewRun();
            // The popup and the mask that windows open over, as the start registers them.

            var hero = GameController.Instance.HeroEntity.GetController();
            hero.GetProperty<GoldStat>().Value = gold;
            return hero;
        }

        /// <summary>The NPC of an NPC room as MapSystem spawns it: its prefab map/&lt;name&gt;, at the middle of the hero's room.</summary>
        private static GameObject Npc(string name)
        {
            var npc = Object.Instantiate(BossScene.Load("map/" + name));
            npc.transform.parent = MapSystem.Instance2.Maps.CurrentRoom.Tilemap.transform;
            npc.transform.position = MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center;
            return npc;
        }

        /// <summary>An NPC room's NPC laid as MapSystem lays it (its Spawn method) in the hero's room.</summary>
        private static Transform Lay(string spawn)
        {
            Transform room = MapSystem.Instance2.Maps.CurrentRoom.Tilemap.transform;
            typeof(MapSystem).GetMethod(spawn, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(MapSystem.Instance2, new object[] { MapSystem.Instance2.Maps.CurrentRoom });
            return room.GetChild(room.childCount - 1);
        }

        /// <summary>The rows of the choice box now open, or none.</summary>
        private static CheckBoxItem[] Rows()
        {
            var box = Object.FindObjectOfType<CheckBox>();
            return box == null ? new CheckBoxItem[0] : box.GetComponentsInChildren<CheckBoxItem>();
        }

        /// <summary>A row's button (Frame/Content/Item/Button of Prefab/CheckBox), which the player taps.</summary>
        private static UnityEngine.UI.Button Button(CheckBoxItem row) => row.transform.Find("Button").GetComponent<UnityEngine.UI.Button>();

        /// <summary>A tap on a row: its button's onClick.</summary>
        private static void Tap(CheckBoxItem row) => Button(row).onClick.Invoke();

        /// <summary>The hero walks away, then into the NPC's trigger, and presses the pick-up button.</summary>
        private static void Talk(UnitController hero, GameObject npc)
        {
            var body = hero.GetComponent<Rigidbody2D>();
            body.position = (Vector2)npc.transform.position + new Vector2(0f, 10f);
            Engine.RunFrames(3);
            body.position = npc.transform.position;
            Engine.RunFrames(3);
            hero.GetComponent<HeroInputCmp>().Pickup();
        }

        /// <summary>The angel's blessing and the devil's bargain (for 2 of max armour), each spawned as MapSystem spawns its
        /// NPC room, drop item abilities of their own lists.</summary>
        [Fact]
        public void TheAngelAndTheDevilGiveAbilitiesOfTheirLists()
        {
            var hero = Scene(0);
            var armor = hero.GetComponent<ArmorCmp>().Armor;
            int maxArmor = armor.MaxArmor;
            Transform drops = MapSystem.Instance2.DropItemManager.DropRoot;
            foreach (var (spawn, ids) in new[] { ("SpawnAngleNpc", new[] { 35, 40, 41, 43 }), ("SpawnDevilNpc", new[] { 17, 26, 27, 34, 36, 37, 42 }) })
            {
                Talk(hero, Lay(spawn).gameObject);
                Tap(Rows()[0]);
                Engine.RunFrames(40);
                Assert.Contains(drops.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>(), d => d.Item.ItemType == Item.ItemKind.Ability && ids.Contains(d.Item.Id));
                Object.FindObjectOfType<CheckBox>()?.CloseCheckBox();
                Engine.Step();
            }
            Assert.Equal(maxArmor - 2, armor.MaxArmor);
        }

        /// <summary>The red-hat girl, laid as MapSystem lays her, gives her weapon (10141) or 90 gold, each for 3 health, and
        /// offers neither to a hero of 3 health; the death table hands its weapon (10141) or ornament (4) to the hero and wakes
        /// its reaper.</summary>
        [Fact]
        public void TheRedHatGirlTradesHealthAndTheDeathTableHandsOverItsItem()
        {
            var hero = Scene(10);
            var health = hero.Data.FindComponent<Health2>();
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            health.Current = 3;
            Talk(hero, Lay("SpawnLittleRedHatGirl").gameObject);
            Engine.Step();
            Assert.Equal(new[] { false, false }, Rows().Select(r => Button(r).interactable));
            health.Current = 6;
            hero.GetComponent<HeroInputCmp>().Pickup();
            Tap(Rows()[0]);
            Engine.RunFrames(40);
            Assert.Contains(MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>(), d => d.Item.Id == 10141);
            health.Current = 6;
            Talk(hero, Lay("SpawnLittleRedHatGirl").gameObject);
            Tap(Rows()[1]);
            Assert.Equal((100, 3), (hero.GetComponent<GoldCmp>().CurrentGold(), health.Current));

            for (int i = 0; i < 8 && !(weapons.GetWeapon(0).Id == 10141 && weapons.FindOrnament(4) == 0); i++)
            {
                health.Current = 6;
                Transform table = Lay("SpawnDeathTable");
                Talk(hero, table.gameObject);
                Assert.Null(table.Find("Icon").GetComponent<SpriteRenderer>().sprite);
                table.position += Vector3.right * 50f;
            }
            Assert.Equal((10141, 0), (weapons.GetWeapon(0).Id, weapons.FindOrnament(4)));
            Assert.All(UnitSpawnMgr.Instance.CreepHolder.GetComponentsInChildren<GrimReaperCmp>(), reaper => Assert.Equal(hero.Data, reaper.GetComponent<AimTargetCmp>().CurrentTarget));
        }

        [Fact]
        public void AHealerTakesItsPriceAndHealsOnce()
        {
            var hero = Scene(100);
            var health = hero.Data.FindComponent<Health2>();
            health.Current = 1;
            var healer = Npc("HealthNPC");
            healer.GetComponent<HealthNPC>().Tier = 0;

            Talk(hero, healer);

            // Chapter 1's first heal: 30 gold for 2 health, sold once.
            Assert.Equal(70, hero.GetComponent<GoldCmp>().CurrentGold());
            Assert.Equal(3, health.Current);
            Assert.True(healer.GetComponent<HealthNPC>().IsPurchased);
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Equal(70, hero.GetComponent<GoldCmp>().CurrentGold());
            Assert.Equal(3, health.Current);
        }

        [Fact]
        public void WithoutEnoughGoldNothingIsSoldAndTheOfferStays()
        {
            var hero = Scene(20);
            var gold = hero.GetComponent<GoldCmp>();
            var health = hero.Data.FindComponent<Health2>();
            health.Current = 1;

            // The healer refuses 20 gold for its 30-gold heal, and sells once the hero has 30.
            var healer = Npc("HealthNPC");
            healer.GetComponent<HealthNPC>().Tier = 0;
            Talk(hero, healer);
            Assert.Equal(20, gold.CurrentGold());
            Assert.Equal(1, health.Current);
            Assert.False(healer.GetComponent<HealthNPC>().IsPurchased);
            hero.GetProperty<GoldStat>().Value = 30;
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Equal(0, gold.CurrentGold());
            Assert.Equal(3, health.Current);

            // The gambler offers no bet to a hero holding no more than its 30-gold stakes.
            hero.GetProperty<GoldStat>().Value = 30;
            Talk(hero, Npc("GambleManNPC"));
            Assert.Empty(Rows());

            // The fox asks 2 x the chapter's base price (40) and refuses 39 without a popup.
            hero.GetProperty<GoldStat>().Value = 39;
            Talk(hero, Npc("foxyshop"));
            Assert.Null(Object.FindObjectOfType<Popup>());
            Assert.Equal(39, gold.CurrentGold());

            // The bandit's ammo row (60 gold) cannot be tapped with 59; fighting can: he turns into creep 19902.
            hero.GetProperty<GoldStat>().Value = 59;
            Talk(hero, Npc("WantedManNPC"));
            Engine.Step();
            Assert.Equal(new[] { true, false }, Rows().Select(r => Button(r).interactable));
            Tap(Rows()[0]);
            Assert.Contains(MapSystem.Instance2.Maps.CurrentRoom.Units, u => u.Data.Rank == 19902);
        }

        [Fact]
        public void OnceOnlyTradersRefuseASecondTime()
        {
            var hero = Scene(200);
            var gold = hero.GetComponent<GoldCmp>();

            // A healer room's three healers share one sale (MapSystem wires them so).
            var group = new LinkedHealthGroup { First = Npc("HealthNPC"), Second = Npc("HealthNPC"), Third = Npc("HealthNPC") };
            int tier = 0;
            foreach (var healer in new[] { group.First, group.Second, group.Third })
            {
                healer.GetComponent<HealthNPC>().Tier = tier++;
                healer.GetComponentInChildren<Pickable>().PickedUpEvent += group.ShareInvulnerability;
            }
            Talk(hero, group.Third);
            Assert.Equal(140, gold.CurrentGold());
            Talk(hero, group.First);
            Assert.Equal(140, gold.CurrentGold());
            Assert.True(group.First.GetComponent<HealthNPC>().IsPurchased);

            // The fox takes its price once; later talks only get a line.
            var fox = Npc("foxyshop");
            Talk(hero, fox);
            var popup = Object.FindObjectOfType<Popup>();
            Assert.Equal(0f, Time.timeScale);
            popup.transform.Find("Panel/Buttons/Button1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(100, gold.CurrentGold());
            Engine.Step();
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Null(Object.FindObjectOfType<Popup>());
            Assert.Equal(100, gold.CurrentGold());

            // The bandit sells ammo once, and then only taunts.
            var bandit = Npc("WantedManNPC");
            Talk(hero, bandit);
            Tap(Rows()[1]);
            Engine.Step();
            Assert.Equal(40, gold.CurrentGold());
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Empty(Rows());
            Assert.Equal(40, gold.CurrentGold());
        }

        [Fact]
        public void TheBanditSellsAmmoAndTheGamblerBetsThreeRounds()
        {
            var hero = Scene(200);
            var gold = hero.GetComponent<GoldCmp>();

            // 60 gold refill the gun in hand (the rifle's magazine holds 1).
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            weapons.PickupWeapon(11001, 1, ItemQuality.white, new KVLib.KeyValue[3]);
            var rifle = (Item.GunItem)weapons.GetWeapon(0);
            rifle.Ammo = 0;
            Talk(hero, Npc("WantedManNPC"));
            Tap(Rows()[1]);
            Engine.Step();
            Assert.Equal(140, gold.CurrentGold());
            Assert.Equal(1, rifle.Ammo);

            // A gamble table of the room prefab (the start room and the gamble room load forest93) shows the gun
            // MapSystem places on it, priced at the chapter's base price (20), and sells it when the hero takes it.
            var gambleTable = MapSystem.Instance2.Maps.CurrentRoom.Tilemap.GetComponentsInChildren<GambleTableController>()[0];
            var skin = gambleTable.transform.Find("Skin");
            gambleTable.PlaceItem(new ChestReward(Item.ItemKind.Gun, 12000, 1, ItemQuality.white, new KVLib.KeyValue[3]));
            Assert.NotNull(skin.GetComponent<SpriteRenderer>().sprite);
            Assert.Equal(20, gambleTable.Price);
            Talk(hero, gambleTable.gameObject);
            Assert.Equal(120, gold.CurrentGold());
            Assert.True(weapons.GetWeapon(0).Id == 12000 || weapons.GetBackpackWeapon(0)?.Id == 12000);

            // Each bet of 30 wins 60 back or loses the stake; a fourth round is not offered.
            var gambler = Npc("GambleManNPC");
            for (int round = 0; round < 3; round++)
            {
                int before = gold.CurrentGold();
                Talk(hero, gambler);
                Tap(Rows()[0]);
                Assert.Equal(30, System.Math.Abs(gold.CurrentGold() - before));
                // The player closes the box with its close button.
                Object.FindObjectOfType<CheckBox>().transform.Find("Frame/CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Engine.Step();
            }
            Talk(hero, gambler);
            Assert.Empty(Rows());
        }

        [Fact]
        public void TheVendingMachineTakesItsPriceOnceAndOpens()
        {
            var hero = Scene(15);
            hero.GetComponent<HeroWeaponCmp>().PickupWeapon(12000, 1, ItemQuality.white, new KVLib.KeyValue[3]);
            var machine = Npc("gunchangeNPC");
            var spine = machine.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
            Engine.Step();

            // 10 gold for a new ability on a weapon with free slots: the machine opens.
            Talk(hero, machine);
            Object.FindObjectOfType<Popup>().transform.Find("Panel/Buttons/Button1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal(5, hero.GetComponent<GoldCmp>().CurrentGold());
            Assert.Equal("open", spine.AnimationState.GetCurrent(0).Animation.Name);

            // On "cast" it drops one of its abilities at the middle of the hero's room.
            var drops = MapSystem.Instance2.DropItemManager.DropRoot;
            Assert.True(Engine.RunUntil(() => drops.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>().Any(d => d.Item.ItemType == Item.ItemKind.Ability), 90));
            var drop = drops.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>().Single(d => d.Item.ItemType == Item.ItemKind.Ability);
            Assert.Equal((Vector2)MapSystem.Instance2.Maps.CurrentRoom.WorldBounds.center, (Vector2)drop.transform.position);
            Assert.Contains(drop.Item.ItemDataBase.Name, new[] { "damage_increase", "damage_increase_2", "damage_increase_3", "bonus_damage_enter_chapter", "increase_ammo", "extra_shot", "extra_liudan" });

            // Sold once: a second talk only gets a line.
            hero.GetProperty<GoldStat>().Value = 15;
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Null(Object.FindObjectOfType<Popup>());
            Assert.Equal(15, hero.GetComponent<GoldCmp>().CurrentGold());
        }

        [Fact]
        public void TheRecyclerWantsAWeaponOrAnOrnamentToTrade()
        {
            var hero = Scene(0);
            var recycler = Npc("RecycleManNPC");

            // Nothing in the backpack and no ornament: only a farewell line, and the offer stays.
            Talk(hero, recycler);
            Assert.Empty(Rows());
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            weapons.PickupWeapon(12000, 1, ItemQuality.white, new KVLib.KeyValue[3]);
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Equal(new[] { true, false }, Rows().Select(r => r.EnableButton));

            // The weapon row opens the remove window; the backpack's slot removed, the hero's max health rises by 1.
            var health = hero.Data.FindComponent<Health2>();
            int maxHealth = health.Armor;
            Tap(Rows()[0]);
            var removeWeapon = Object.FindObjectOfType<RemoveWeaponUI>();
            Engine.RunFrames(10);
            removeWeapon.SetSelected(1);
            removeWeapon.OnRemove();
            Assert.Empty(weapons.BackpackWeapons);
            Assert.Equal(maxHealth + 1, health.Armor);
            // It trades once: with a weapon again, only a line.
            Object.FindObjectOfType<CheckBox>().CloseCheckBox();
            Engine.Step();
            weapons.PickupWeapon(12000, 1, ItemQuality.white, new KVLib.KeyValue[3]);
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Empty(Rows());

            // Another recycler takes an equipped ornament for the same reward.
            weapons.PickUpOrnament(ConfigManager.Instance.GetOrnamentData(5), 1, ItemQuality.white);
            Talk(hero, Npc("RecycleManNPC"));
            Tap(Rows()[1]);
            var removeOrnament = Object.FindObjectOfType<RemoveOrnamentUI>();
            Engine.RunFrames(10);
            removeOrnament.OnRemove();
            Assert.False(weapons.HasEquipOrnament());
            Assert.Equal(maxHealth + 2, health.Armor);
        }

        /// <summary>The ability swapper (its room's NPC, sumReplectAbNPC) opens its window on the weapon card: the window shows the
        /// code's price for a swap (white quality: 0), and a tap on the card's first ability slot writes the swapper's ability
        /// there, the old one dropped.</summary>
        [Fact]
        public void TheAbilitySwapperWritesItsAbilityOnTheTappedSlot()
        {
            var hero = Scene(0);
            var weapons = hero.GetComponent<HeroWeaponCmp>();
            weapons.AddWeaponAbility("fire", 0, 0);
            var swapper = Npc("sumReplectAbNPC").GetComponent<RepleceAbilityTable>();
            Talk(hero, swapper.gameObject);
            var window = Object.FindObjectOfType<RepleceAbilityUI>();
            Assert.Equal("0", window.transform.Find("Panel/Text").GetComponent<UnityEngine.UI.Text>().text);
            Engine.Step();

            Singleton<DialogManager>.Instance.Find<ItemMessageUI2>(null).transform.Find("Skill1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Engine.RunFrames(60);
            Assert.Equal(swapper._ability, weapons.GetWeapon(0).RandomAbilityDatas[0].Key);
            Assert.Contains(MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>(), d => d.Item.ItemType == Item.ItemKind.Ability && d.Item.Id == 1);
        }

        /// <summary>The sacrifice table gives abilities of its types (summon, crit, basic) for nothing; the sacrifice NPC sells
        /// one of its types (summon, melee) for 42-48 gold in chapter 1, refusing a hero short of it.</summary>
        [Fact]
        public void TheSacrificeTableAndItsNpcGiveAbilitiesOfTheirTypes()
        {
            var hero = Scene(30);
            var gold = hero.GetComponent<GoldCmp>();
            System.Func<int[], int> dropped = ids => MapSystem.Instance2.DropItemManager.DropRoot.GetComponentsInChildren<Rebellion.DropItem.DropItemCmp>()
                .Count(d => d.Item.ItemType == Item.ItemKind.Ability && ids.Contains(d.Item.Id));
            Talk(hero, Npc("SacrificedTable"));
            Assert.InRange(dropped(new[] { 2, 3, 4, 43, 44 }), 1, 2);

            int[] npcTypes = { 44, 45 };
            int before = dropped(npcTypes);
            Talk(hero, Npc("SacrificedNPC"));
            Assert.Equal((30, before), (gold.CurrentGold(), dropped(npcTypes)));
            hero.GetProperty<GoldStat>().Value = 60;
            hero.GetComponent<HeroInputCmp>().Pickup();
            Assert.Equal(before + 1, dropped(npcTypes));
            Assert.InRange(gold.CurrentGold(), 12, 18);
        }
    }
}
