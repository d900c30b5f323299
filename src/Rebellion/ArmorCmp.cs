/*
 * Tracks a unit's armor. Incoming damage is taken first from a temporary armor pool and then from
 * the main armor value. Main armor then regenerates one point at a time after a delay. Every hit
 * resets the regeneration timers through BreakArmor, while Update advances them and calls
 * RestoreArmor until the maximum is reached. With fast restore on, Update also watches the
 * rigidbody's speed, and SetCalm swaps in shorter timings while the unit stands still. Init must
 * run before Update or any damage, since it fetches the stats objects both rely on.
 */
using UnityEngine;
using Rebellion.Abilities;
using Utils;

namespace Rebellion
{
    public sealed class ArmorCmp : UnitComponent, IInitializable
    {
        private float regCooldownCalm = 10.0f;
        /// <summary>
        /// Delay after the last hit before regeneration begins; SetCalm sets it to 1.5 while still
        /// and 5 while moving.
        /// </summary>
        private float regCooldownStorm = 5.0f;
        /// <summary>
        /// Seconds between single regenerated points once the delay has passed; SetCalm switches it
        /// between 2 and 1.3.
        /// </summary>
        private float regAmountCooldown = 2.0f;

        private ArmorStats myArmor;
        private ArmorTempStats unitArmor;

        private UnitModifierCmp unitModCmp;

        private float curRegCooldown = 0.0f;
        private float curRegAmountCooldown = 0.0f;
        /// <summary>
        /// Time since the last BreakArmor, counted up to regCooldownStorm.
        /// </summary>
        private float currentRegCooldown = 0.0f;

        private bool fastRestore = false;
        private bool isCalm = false;

        private Rigidbody2D rb2d;

        /// <summary>
        /// True when main armor is full, so Update skips all timing until BreakArmor clears it.
        /// </summary>
        private bool regenStopped = true;

        public ArmorStats Armor
        {
            get
            {
                return myArmor;
            }
        }

        public ArmorTempStats Health
        {
            get
            {
                return unitArmor;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            unitModCmp = GetComponent<UnitModifierCmp>();
            // May be null, in which case the calm/moving tracking in Update is skipped.
            rb2d = GetComponent<Rigidbody2D>();
        }

        public void Init(Unit2 unit)
        {
            myArmor = controller.Unit.FindComponent<ArmorStats>();
            unitArmor = controller.Unit.FindComponent<ArmorTempStats>();
            fastRestore = false;

            // Regeneration starts stopped only if armor is already at or above its maximum.
            regenStopped = myArmor.ArmorValue >= myArmor.MaxArmor;
        }

        void Update()
        {
            if (fastRestore && rb2d != null)
            {
                if (isCalm)
                {
                    // calm -> moving
                    if (rb2d.velocity.magnitude > 0.01f)
                    {
                        SetCalm(false);
                    }
                }
                else
                {
                    // moving -> calm
                    if (rb2d.velocity.magnitude < 0.01f)
                    {
                        SetCalm(true);
                    }
                }
            }

            // On the frame the delay completes, regenReady turns true at once, so the step timer
            // starts counting that same frame.
            bool regenReady = false;
            if (!regenStopped)
            {
                if (currentRegCooldown >= regCooldownStorm)
                {
                    regenReady = true;
                }
                else
                {
                    currentRegCooldown += Time.deltaTime;
                    if (currentRegCooldown >= regCooldownStorm)
                    {
                        regenReady = true;
                    }
                }
            }

            if (regenReady)
            {
                curRegAmountCooldown += Time.deltaTime;
                // With the default timings, a hit is followed by 5 s of delay and then one point
                // every 2 s, until RestoreArmor reports the maximum.
                if (curRegAmountCooldown >= regAmountCooldown)
                {
                    if (RestoreArmor(1))
                    {
                        regenStopped = true;
                    }

                    curRegAmountCooldown = 0.0f;
                }
            }
        }

        public void SetFastRestore(bool fastRestore)
        {
            this.fastRestore = fastRestore;
        }

        private void SetCalm(bool calm)
        {
            isCalm = calm;
            // transform regValues
            float regValue1 = currentRegCooldown / regCooldownStorm;
            float regValue2 = curRegAmountCooldown / regAmountCooldown;
            if (calm)
            {
                regCooldownStorm = 1.5f;
                regAmountCooldown = 1.3f;
            }
            else
            {
                regCooldownStorm = 5.0f;
                regAmountCooldown = 2.0f;
            }
            if (regValue1 < 1)
                currentRegCooldown = regCooldownStorm * regValue1;
            if (regValue2 < 1)
                curRegAmountCooldown = regAmountCooldown * regValue2;
        }

        /// <summary>
        /// Adds regAmount to main armor and clamps it at MaxArmor, returning true when the clamp
        /// applied, including when armor was already full. MarkerRomeo fires only on reaching the
        /// maximum, MarkerQuebec on every call. The pooled args are released after both events are
        /// dispatched.
        /// </summary>
        public bool RestoreArmor(int regAmount)
        {
            bool result = false;
            int curValue = myArmor.ArmorValue;

            curValue += regAmount;

            UnitModifierCmp unitModifierCmp = controller.GetComponent<UnitModifierCmp>();
            UnitEventArgs args = ObjectPool<UnitEventArgs>.Get().Initialize(controller.Unit);

            if (curValue >= myArmor.MaxArmor)
            {
                curValue = myArmor.MaxArmor;
                result = true;

                unitModifierCmp.ForEach((mod) => mod.RaiseEvent(ModifierTokens.MarkerRomeo, args));
            }

            myArmor.ArmorValue = curValue;

            unitModifierCmp.ForEach((mod) => mod.RaiseEvent(ModifierTokens.MarkerQuebec, args));

            ObjectPool<UnitEventArgs>.Release(args);

            return result;
        }

        /// <summary>
        /// Returns the damage left after both armor layers, or 0 if it was fully absorbed. Every
        /// call restarts the regeneration delay, even when only temporary armor is hit.
        /// </summary>
        public float TakeDamage(float damage, bool spMod = false, bool isPetARm = false)
        {
            BreakArmor();

            Unit2 unit = controller.Unit;
            if (unit.Kind == UnitKind2.Hero)
            {
                Singleton<SoundManager>.Instance.PlayHurtAlternate(unit.Rank, transform.position);
            }

            // isPetARm skips temporary armor and sends the damage straight to main armor.
            if (isPetARm || unitArmor.TempArmorValue <= 0)
                return TakeDamage_HP(damage, spMod);

            int armorValue = unitArmor.TempArmorValue;

            // if armor protect
            if (unitArmor.TempArmorValue > (int)damage)
            {
                if (spMod)
                    damage++;

                unitArmor.TempArmorValue -= (int)damage;

                return 0;
            }
            // if armor breaked
            else
            {
                // Temp 3 against damage 7.5 empties the pool and passes 4.5 on to main armor.
                unitArmor.TempArmorValue = 0;

                return TakeDamage_HP(damage - armorValue, spMod);
            }
        }

        float TakeDamage_HP(float damage, bool spMod = false)
        {
            UnitModifierCmp unitModCmp = controller.GetComponent<UnitModifierCmp>();

            UnitEventArgs args = ObjectPool<UnitEventArgs>.Get().Initialize(controller.Unit);

            // MarkerPapa is raised before any change, on every call that reaches main armor.
            unitModCmp.ForEach((mod) => mod.RaiseEvent(ModifierTokens.MarkerPapa, args));

            ObjectPool<UnitEventArgs>.Release(args);

            int armorValue = myArmor.ArmorValue;

            if (myArmor.ArmorValue > (int) damage)
            {
                if (spMod)
                    damage++;

                myArmor.ArmorValue -= (int)damage;

                return 0;
            }
            else
            {
                myArmor.ArmorValue = 0;
                // TokenTango fires only when armor goes from positive to zero. With armor already
                // 0, the whole damage is returned and no event is raised.
                if (armorValue > 0)
                    OnArmorBecomeZero();

                return damage - armorValue;
            }
        }

        public void BreakArmor()
        {
            // Enables regeneration and restarts both the delay timer and the step timer from zero.
            regenStopped = false;
            currentRegCooldown = 0f;
            curRegAmountCooldown = 0f;
        }

        public void OnArmorBecomeZero()
        {
            UnitEventArgs args = ObjectPool<UnitEventArgs>.Get().Initialize(controller.Unit);
            unitModCmp.ForEach((mod) => mod.RaiseEvent(ModifierTokens.TokenTango, args));
            ObjectPool<UnitEventArgs>.Release(args);
        }
    }
}
