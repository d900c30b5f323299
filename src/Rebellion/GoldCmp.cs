/*
 * Tracks a unit's gold through a GoldStat property that Init fetches from the controller, so Init
 * must run before any gold method is called. Gaining gold raises the modifier token, attaches a
 * bonus effect, plays a throttled sound and reports the amount to achievements and collection
 * tracking. Spending gold also raises the token, and under the LastCoin status it keeps gold at a
 * floor; each real change spawns a pooled coin effect above the unit.
 */
using UnityEngine;
using Rebellion.Abilities;
using Rebellion.AssetBundles;

namespace Rebellion
{
    public sealed class GoldCmp : UnitComponent, IInitializable
    {
        private GoldStat goldPropertyCons = null;
        private UnitModifierCmp modifierCmp = null;
        /// <summary>
        /// Pool for the cost effect, filled on the first spend and reused after that.
        /// </summary>
        private TrashManRecycleBin goldCostRecycleBin = null;
        private BuffEffectCmp _buffEffectCmp;

        /// <summary>
        /// Floor that gold is held to while the unit has the LastCoin status.
        /// </summary>
        private const int MIN_GOLD = 5;

        protected override void Awake()
        {
            base.Awake();
            modifierCmp = GetComponent<UnitModifierCmp>();
            _buffEffectCmp = GetComponent<BuffEffectCmp>();
        }

        public void Init(Unit2 initParam)
        {
            goldPropertyCons = controller.GetProperty<GoldStat>();
        }

        public void GetGold(int amount)
        {
            goldPropertyCons.Value += amount;
            modifierCmp.ForEach(a => a.RaiseEvent(ModifierTokens.TokenUniform));
            AchievementManager.Instance.TryLoad(AchievementTrigger.Gold, amount);
            _buffEffectCmp.AttachEffect(StatType.Gold, new ParsedValue<StatType>()
            {
                Text = amount.ToString(),
                Source = AbilityOperation.Bonus
            });
            Singleton<SoundManager>.Instance.PlayThrottled(9021, transform.position, false);
            ModuleLocator.Get<CollectionManager>().TrackActions28To32(amount);
        }

        public int CurrentGold()
        {
            return goldPropertyCons.Value;
        }

        /// <summary>
        /// Returns false only when value is above current gold, and true otherwise, even when
        /// LastCoin leaves gold unchanged. With LastCoin and gold 8, a cost of 6 would leave 2, so
        /// gold is set to 5 instead. With gold 5 and a cost of 3, nothing changes and no effect
        /// spawns.
        /// </summary>
        public bool ConsumeGold(int value)
        {
            if (value > goldPropertyCons.Value)
                return false;

            bool nailed = false;
            if (Controller.Data.HasStatus(UnitState2.LastCoin))
            {
                if (goldPropertyCons.Value - value < MIN_GOLD)
                {
                    if (goldPropertyCons.Value > MIN_GOLD)
                    {
                        goldPropertyCons.Value = MIN_GOLD;
                        modifierCmp.ForEach(a => a.RaiseEvent(ModifierTokens.TokenUniform));
                        CreateCostEffect();
                    }
                }
                else
                {
                    nailed = true;
                }
            }
            else
            {
                nailed = true;
            }

            if (nailed)
            {
                goldPropertyCons.Value -= value;
                modifierCmp.ForEach(a => a.RaiseEvent(ModifierTokens.TokenUniform));
                CreateCostEffect();
            } 
            return true;
        }

        private void CreateCostEffect()
        {
            // Reuses a bin already registered under this name before loading the asset and
            // registering a new bin.
            if (goldCostRecycleBin == null)
            {
                var goldCostName = "item/CostCoinEffect";
                goldCostRecycleBin = TrashMan.recycleBinForGameObjectName(goldCostName);
                if (goldCostRecycleBin == null)
                {
                    var goldCost = AssetBundleManager.LoadAsset<GameObject>(goldCostName);
                    goldCostRecycleBin = new TrashManRecycleBin(goldCost, goldCostName);
                    TrashMan.manageRecycleBin(goldCostRecycleBin);
                }
            }
            var costEff = goldCostRecycleBin.spawnInstance();
            costEff.SetActive(true);
            // Parents the effect to the unit without keeping its world position, then places it
            // 1.5 units above.
            costEff.transform.SetParent(transform, false);
            costEff.transform.localPosition = new Vector2(0,1.5f);
        }

        public bool HasEnoughGold(int value)
        {
            // An exact match counts as enough, the same test ConsumeGold uses.
            return goldPropertyCons.Value >= value;
        }
    }
}
