/*
 * Runs a breakable ore prop that rolls its loot when set up and pays out when it dies. Init reads
 * the health and Spine model components and forces the unit into ActionMode.Low. When dropType is
 * 0, Init also rolls dropItemIndex and may attach a fire or poison ability. While the ore is
 * enabled, Hurt follows every AfterDamage event and plays one of two hurt animations, chosen by
 * how much health is left. The matching callback then leaves a looping idle. OnDead reads dropType
 * and dropItemIndex to choose between ammo and coins.
 */
using Rebellion.Abilities;
using System;
using UnityEngine;

namespace Rebellion {
    public class OreComponent : UnitComponent, IInitializable, IDestroyListener, IBulletEvents {
        public int dropType = 0;
        /// <summary>
        /// The weights add up to 100, so each one reads as a share of that total. Index 6 carries
        /// 35, and indices 4 and 5 carry 20 each.
        /// </summary>
        static float[] RateItem = new float[] { 5, 5, 10, 5, 20, 20, 35 };
        int dropItemIndex;
        HurtBaseCmp hurter;
        Health2 health;
        ModelSpineCmp modelSpcmp;
        Promises.IPromise<bool> animeCmd;
        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }
        private int _level;

        /// <summary>
        /// The handler is added here and removed in OnDisable, so each enable cycle keeps exactly
        /// one AfterDamage subscription.
        /// </summary>
        void OnEnable() {
            if (hurter == null) {
                hurter = GetComponent<HurtBaseCmp>();
            }
            if (hurter != null) {
                hurter.AfterDamage += Hurt;
            }
            if(modelSpcmp != null)
            {
                modelSpcmp.PlayAnimation("idle", true, true);                
            }
            // randomScale
            float scale = UnityEngine.Random.Range(0.7f, 1.3f);
            transform.localScale = new Vector3(scale, scale, 1);
        }
        void OnDisable() {
            if (hurter != null) {
                hurter.AfterDamage -= Hurt;
            }
            ClearAbility();
        }
        void IBulletEvents.OnDead(Unit2 me, Unit2 atker) {
            // Only dropType 0 and 1 drop anything. For dropType 0, index values 4 to 6 match no
            // inner case, so nothing drops.
            switch (dropType) {
                case 0:
                    // Coins spawn at z = -1, while ammo uses the untouched transform position.
                    Vector3 coinPos = transform.position;
                    coinPos.z = -1f;
                    switch (dropItemIndex) {
                        case 0:
                            MapSystem.Instance2.DropItemManager.DropAmmo(transform.position, 0); // drop id 0
                            break;
                        case 1:
                            MapSystem.Instance2.DropItemManager.DropAmmo(transform.position, 0); // drop id 0
                            break;
                        case 2:
                            // Coin amounts grow with the chapter. In chapter 3 this case gives 15
                            // coins and the next case gives 30.
                            MapSystem.Instance2.DropItemManager.SpawnCoins(coinPos, MapSystem.Instance2.ChapterIndex * 5, atker);
                            break;
                        case 3:
                            MapSystem.Instance2.DropItemManager.SpawnCoins(coinPos, MapSystem.Instance2.ChapterIndex * 10, atker);
                            break;
                    }
                    break;
                case 1:
                    Vector3 goldPos = transform.position;
                    goldPos.z = -1f;
                    int itemIdx;
                    int gold;
                    // random generate
                    itemIdx = global::Utils.RandomHelper.WeightedIndex(new float[] { 80f, 20f });
                    // WeightedIndex over two weights returns 0 or 1, so this drops one or two ammo
                    // pickups.
                    for (int i = 0; i < itemIdx + 1; i++)
                    {
                        MapSystem.Instance2.DropItemManager.DropAmmo(transform.position, 0);
                    }                    
                    // In chapter 3 this gives 20 + 30 = 50 gold.
                    gold = 20 + MapSystem.Instance2.ChapterIndex * 10;
                    MapSystem.Instance2.DropItemManager.SpawnCoins(goldPos, gold, atker);                    
                    break;
            }
        }

        void Hurt(Unit2 attacker, DamageInfo damage) {
            // Hurt animations play only while health is above zero. At or below half of Max, the
            // true variant plays and ends in idle2; otherwise it ends in idle.
            if (health.Current > 0) {
                if (health.Current <= (health.Max / 2)) {
                    animeCmd = modelSpcmp.PlayHurtAnimation(true);
                    animeCmd.AndThen(Hurt0End);
                }
                else {
                    animeCmd = modelSpcmp.PlayHurtAnimation(false);
                    animeCmd.AndThen(Hurt1End);
                }
            }
        }
        void Hurt0End(bool succ) {
            // The finished command is cleared first. A new looping idle is stored only if the ore
            // is still alive.
            animeCmd = null;
            if (health.Current > 0) {
                animeCmd = modelSpcmp.PlayAnimation("idle2", true, true);
            }
        }
        void Hurt1End(bool succ)
        {
            animeCmd = null;
            if (health.Current > 0)
            {
                animeCmd = modelSpcmp.PlayAnimation("idle", true, true);
            }
        }
        void IInitializable.Init(Unit2 me) {
            health = Controller.GetProperty<Health2>();
            modelSpcmp = Controller.GetComponent<ModelSpineCmp>();
            // dropType 1 makes no roll, so its loot in OnDead is fixed apart from the ammo count.
            if(dropType == 0)
            {
                dropItemIndex = global::Utils.RandomHelper.WeightedIndex(RateItem);
                if (dropItemIndex == 4)
                {
                    AddAbility("Object/prop_abilities", "ore_fire");
                }
                else if(dropItemIndex == 5)
                {
                    AddAbility("Object/prop_abilities", "ore_poison");
                }
            } else if (dropType == 1)
            {
                // The health here comes from the chapter. Chapter 2 gives 2 × 100 + 200 = 400.
                // Only Current is set.
                int hp = MapSystem.Instance2.ChapterIndex * 100 + 200;
                health.Current = hp; 
            }
            // An existing ModeHolder is reused and switched to Low; otherwise one is added.
            var ppc = Controller.Data.FindComponent<ModeHolder>();
            if (ppc == null) {
                Controller.Data.AddComponent(new ModeHolder(ActionMode.Low));
            }else {
                ppc.Mode = ActionMode.Low;
            }
        }
        public void OnDestroyed(Unit2 me, bool destory) { }
        void AddAbility(string orifile, string key)
        {
            if (string.IsNullOrEmpty(orifile))
                return;

            var abilityCmp = GetComponent<AbilityCmp>();
            if (!abilityCmp)
                return;

            // Existing abilities and modifiers are cleared first, so the ore holds at most one
            // added ability.
            abilityCmp.Clear();

            var modifyCmp = GetComponent<UnitModifierCmp>();
            if (modifyCmp)
                modifyCmp.Clear();

            // add abilitiy
            try
            {
                var kv = ConfigManager.Instance.GetAbility(orifile, key);
                var ab = new Ability3(key, kv, Controller.Data);
                abilityCmp.AddAbility(ab);
            }
            catch (Exception ex)
            {
                // A failed config lookup or ability build is logged with the object name, and the
                // ore carries on without that ability.
                Debug.LogErrorFormat("Add abilitiy {0} error {1},{2}", gameObject.name, ex.Message, ex.StackTrace);
            }
        }

        void ClearAbility()
        {            
            var abilityCmp = GetComponent<AbilityCmp>();
            if (!abilityCmp)
                return;

            abilityCmp.Clear();
        }
    }
}
