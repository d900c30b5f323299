/*
 * Runs a coin-operated prize machine driven by the Pickable on the same object. Entering range
 * shows a prompt bubble above the machine, and leaving range hides it. Picking up checks the
 * unit's gold and refuses with a message when it is short or when the last_coin rule applies;
 * otherwise it spends Price and rolls for a prize. Only a roll above 0.97 drops anything, and then
 * one of six drop kinds is picked and spawned just below the machine through the map's
 * DropItemManager.
 */
using Rebellion.Item;
using Utils;

namespace Rebellion
{
    public
        class OneArmBandit : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Gold charged per play, compared against GoldCmp.CurrentGold before anything is consumed.
        /// </summary>
        public int Price = 1;

        /// <summary>
        /// Needs a Pickable on this GameObject; all three handlers are hooked here, so the machine
        /// reacts only to that component's range and pickup events.
        /// </summary>
        void Awake()
        {
            Pickable Pickable = GetComponent<Pickable>();
            Pickable.EnterRangeEvent += OnEnterRange;
            Pickable.ExitRangeEvent += OnExitRange;
            Pickable.PickedUpEvent += OnPickedUp;
        }

        void OnEnterRange(UnitController unit)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialog("走过路过别错过啦，1个金币买梦想啦！", transform.position + UnityEngine.Vector3.up, 0.85f);
        }

        void OnExitRange(UnitController unit)
        {
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).HideDialog();
        }

        void OnPickedUp(UnitController unit)
        {
            GoldCmp GoldCmp = unit.GetComponent<GoldCmp>();
            var CurGold = GoldCmp.CurrentGold();
            if (CurGold < Price)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialog("穷光蛋走开！", transform.position + UnityEngine.Vector3.up, 0.85f);
                return;
            }

            // With the last_coin ability, a play is refused when it would leave under 5 gold.
            // Example: Price 1 and 5 gold leaves 4, so the machine refuses and nothing is spent;
            // with 6 gold it proceeds.
            if ((CurGold - Price < 5) &&
                unit.GetComponent<AbilityCmp>().GetAbilityByName("last_coin") != null)
            {
                Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).PopDialog("奖品都被你抽完了！", transform.position + UnityEngine.Vector3.up, 0.85f);
                return;
            }

            // Gold is spent before the roll, so a losing roll still costs Price.
            GoldCmp.ConsumeGold(Price);
            Singleton<DialogManager>.Instance.Find<GameDialogBoxUI>(null).HideDialog();

            var roll = UnityEngine.Random.value;
            // UnityEngine.Random.value lies between 0 and 1, so about 3% of paid plays drop a
            // prize.
            if (roll > 0.97f)
            {
                UnityEngine.Vector3 Vector3 = transform.position + new UnityEngine.Vector3(0, -1.36f, 0);
                // The integer overload of Range excludes its upper bound, giving kinds 0 to 5 with
                // equal chance.
                int dropKind = UnityEngine.Random.Range(0, 6);
                switch (dropKind)
                {
                    case 1:
                        {
                            MapSystem.Instance2.DropItemManager.DropAmmo(Vector3, 1);
                        }
                        break;
                    case 0:
                        {
                            MapSystem.Instance2.DropItemManager.DropLifeFlask(Vector3, 0);
                        }
                        break;
                    case 2:
                        {
                            MapSystem.Instance2.DropItemManager.DropTempArmor(Vector3);
                        }
                        break;
                    case 3:
                        {
                            // Builds a chest request for the current chapter and region that asks
                            // only for an ornament, opens it for the chapter, and drops the
                            // resulting item id.
                            MapDef mapDef = new MapDef();
                            mapDef.mapId = new int[] { MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex };
                            var chest = ConfigManager.Instance.GetChest(mapDef, new ChestItemRequest[] { new ChestItemRequest() { RequestedKind = Rebellion.Item.ItemKind.Ornament, RequestedWeight = 1f } }, false);
                            var reward = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, chest, false);
                            MapSystem.Instance2.DropItemManager.DropOrnament(Vector3, reward.Id);
                        }
                        break;
                    case 4:
                        {
                            // Same chest flow as the ornament case, but requesting an ability.
                            MapDef mapDef = new MapDef();
                            mapDef.mapId = new int[] { MapSystem.Instance2.ChapterIndex, MapSystem.Instance2.RegionIndex};
                            var chest = ConfigManager.Instance.GetChest(mapDef, new ChestItemRequest[] { new ChestItemRequest() { RequestedKind = Rebellion.Item.ItemKind.Ability, RequestedWeight = 1f } }, false);
                            var reward = ConfigManager.Instance.OpenChest(MapSystem.Instance2.ChapterIndex, chest, false);
                            MapSystem.Instance2.DropItemManager.DropAbility(Vector3, reward.Id);
                        }
                        break;
                    case 5:
                        {
                            float[] weights = null;
                            switch (MapSystem.Instance2.ChapterIndex)
                            {
                                case 1: weights = new float[] { 0.55f * 100, 0f * 100, 0.40f * 100, 0.05f * 100 }; break;
                                case 2: weights = new float[] { 0.50f * 100, 0f * 100, 0.40f * 100, 0.10f * 100 }; break;
                                case 3: weights = new float[] { 0.40f * 100, 0f * 100, 0.40f * 100, 0.20f * 100 }; break;
                                case 4: weights = new float[] { 0.30f * 100, 0f * 100, 0.35f * 100, 0.35f * 100 }; break;
                            }
                            // WeightedIndex picks a slot from the chapter's four weights, and
                            // adding one turns slot 0 into ItemQuality value 1; the second slot
                            // has zero weight in every listed chapter.
                            var quality = (ItemQuality)(RandomHelper.WeightedIndex(weights) + 1);
                            var Level = Singleton<NpcChoicePool>.Instance.GetRandomWeaponId(5, quality);
                            MapSystem.Instance2.DropItemManager.DropWeapon(Level, 1, 3, Vector3);
                        }
                        break;
                }
            }
        }
    }
}
