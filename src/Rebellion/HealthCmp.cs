/*
 * Applies damage and healing to a unit's Health2 data and regenerates one point at a time while
 * the unit is not being hit. TakeDamage and Heal both change Current and raise a modifier event
 * through UnitModifierCmp with a pooled UnitEventArgs. TakeDamage also restarts the regen wait,
 * which Update counts down before healing every AutoRecoverDur seconds while SetAutoIncrease(true)
 * is on. Init must run before any of these, because each path reads the Health2 it looks up.
 */
using DG.Tweening;
using UnityEngine;
using Utils;

namespace Rebellion
{
    /// <summary>
    /// 生命值组件
    /// 管理单位生命
    /// </summary>
    [RequireComponent(typeof(DeathComponent))]
    public sealed class HealthCmp : UnitComponent,IInitializable
    {
        //当前生命
        private Health2 unitHealth;
        private HealEffect healEffect;
        private ModelCmp unitAni;
        private bool hasAni;

        private BuffEffectCmp buffEffect = null;
        /// <summary>
        /// 自动恢复生命的频率
        /// </summary>
        private const float AutoRecoverDur = 5f;

        /// <summary>
        /// 自动恢复生命的等待时间
        /// </summary>
        private const float AutoRecoverWait = 5f;

        //自动恢复等待剩余时间
        private float CurAutoRecoverWaitRemain = 0;
        //自动恢复剩余时间
        private float CurAutoRecoverRemain;
        //是否自动恢复
        private bool IsAutoIncrease = false;

        //全局属性加成管理组件
        private UnitModifierCmp modifyCmp;

        //当前生命信息
        public Health2 UnitData
        {
            get
            {
                return unitHealth;
            }
        }

        //是否满血
        public bool IsFullHealth
        {
            get
            {
                // Uses >=, so a Current above Max also counts as full.
                return unitHealth.Current >= unitHealth.Max;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            unitAni = GetComponent<ModelCmp>();
            hasAni = unitAni != null;
            buffEffect = GetComponent<BuffEffectCmp>();
            modifyCmp = GetComponent<UnitModifierCmp>();
        }
        public void Init(Unit2 nUnit)
        {
            unitHealth = nUnit.FindComponent<Health2>();
        }

        private void Update()
        {
            if (!IsAutoIncrease)
            {
                return;
            }
            //生命还没满,且超过了一定时间未被攻击.触发恢复生命
            var able = false;
            // Both timers move only while health is below Max; at full health nothing counts down.
            if (unitHealth.Current < unitHealth.Max)
            {
                // For example, a hit sets the wait to 5 s; once it runs out, one point is healed
                // each time the 5 s recover timer expires, with no effect shown.
                if (CurAutoRecoverWaitRemain <= 0)
                {
                    able = true;
                }
                else
                {
                    CurAutoRecoverWaitRemain -= Time.deltaTime;
                    if (CurAutoRecoverWaitRemain <= 0)
                    {
                        able = true;
                    }
                }
            }

            if (able)
            {
                CurAutoRecoverRemain -= Time.deltaTime;
                if (CurAutoRecoverRemain <= 0)
                {
                    Heal(1, false);
                    CurAutoRecoverRemain = AutoRecoverDur;
                }
            }
        }

        public void SetAutoIncrease(bool _b)
        {
            IsAutoIncrease = _b;
            if (!_b)
            {
                // Turning regen off rearms both timers to 5 s. Turning it on keeps their current
                // values, so with the initial zeros the first heal comes on the first frame below
                // Max.
                CurAutoRecoverRemain = AutoRecoverDur;
                CurAutoRecoverWaitRemain = AutoRecoverWait;
            }
        }

        /// <summary>
        /// 受到伤害
        /// </summary>
        public bool TakeDamage(float damage,bool canUndead,ref float mReaminDamage)
        {
            //减少血量
            var isDead = false;

            var health = unitHealth.Current;

            // Damage is truncated to an int: 2.9 removes 2 health.
            health -= (int)damage;

            if (health <= 0)
            {
                //不会死亡
                if (!canUndead || controller.Unit.HasStatus(UnitState2.Undead))
                {
                    mReaminDamage = unitHealth.Current - 1;
                    unitHealth.Current = 1;
                    isDead = false;
                }
                else
                {
                    unitHealth.Current = 0;
                    isDead = true;
                }
            }
            else
            {
                unitHealth.Current = health;
            }

            // Any hit, lethal or not, restarts the regen wait at AutoRecoverDur, which equals
            // AutoRecoverWait (5 s).
            CurAutoRecoverWaitRemain = AutoRecoverDur;

            //attacker 为受击者
            var attacker = controller.Unit;
            if (attacker.Kind == UnitKind2.Hero)
            {
                Debug.Log(attacker.Rank);
            }

            // The hurt sound plays for every damaged unit, keyed by its Rank.
            Singleton<SoundManager>.Instance.PlayHurtHero(attacker.Rank, transform.position);

            if (modifyCmp != null)
            {
                // The payload comes from a pool and is recycled right after the loop, so modifiers
                // must not keep it past RaiseEvent.
                var payload = Utils.ObjectPool<Abilities.UnitEventArgs>.Spawn().Initialize(controller.Unit);
                modifyCmp.ForEach(m =>
                {
                    m.RaiseEvent(Abilities.ModifierTokens.MarkerNovember, payload);
                });
                ObjectPool<Abilities.UnitEventArgs>.Recycle(payload);
            }

            //返回是否死亡
            return isDead;
        }

        public void Heal(int healthToRecover, bool showEffect = true)
        {
            // HealAddOne adds one point to positive heals only: 3 becomes 4, while zero or
            // negative amounts stay as they are.
            if (healthToRecover > 0 && Controller.HasState(UnitState2.HealAddOne))
            {
                healthToRecover = healthToRecover + 1;
            }
            var health = unitHealth.Current;
            health += healthToRecover;
            //不能超过上限
            health = health > unitHealth.Max ? unitHealth.Max : health;
            // Stored after clamping to Max: Current 9, Max 10 and a heal of 3 store 10.
            unitHealth.Current = health;
            //显示恢复生命阶段
            if (showEffect && hasAni)
            {
                // HealEffect is added on first use and then reused; it appears at the body centre
                // plus twice the body height.
                if (!healEffect)
                {
                    healEffect = gameObject.AddComponent<HealEffect>();
                }
                Bounds bounds = unitAni.BodyBounds;
                healEffect.Show(bounds.center + new Vector3(0, bounds.size.y * 2, 0));
                if (buffEffect)
                {
                    // Shows the amount after HealAddOne but before clamping, so it can exceed what
                    // was actually gained.
                    buffEffect.AttachHealthInfoEffect(healthToRecover);
                }
            }

            // Raised on every Heal call, including regen heals and amounts of zero.
            if (modifyCmp != null)
            {
                var payload = Utils.ObjectPool<Abilities.UnitEventArgs>.Spawn().Initialize(controller.Unit);
                modifyCmp.ForEach(m =>
                {
                    m.RaiseEvent(Abilities.ModifierTokens.MarkerOscar, payload);
                    
                });
                ObjectPool<Abilities.UnitEventArgs>.Recycle(payload);
            }


        }

        /// <summary>
        /// Editor context-menu helper that logs the current health.
        /// </summary>
        [ContextMenu("Show Health")]
        private void ShowHealth()
        {
            Debug.LogError("health:" + unitHealth.Current);
        }

    }
}
