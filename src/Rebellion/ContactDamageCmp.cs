/*
 * Deals contact damage when this unit's trigger or collider touches a tagged unit of a targeted
 * kind. Every trigger and collision enter or stay event funnels into Attack. Attack damages
 * enemies and raises a modifier event; for friends it raises a different event and may spread
 * fire. A one-second cooldown, counted down in Update, gates all contacts, so an enemy held in
 * contact is hit once per second rather than on every physics step. Init must run first, because
 * Attack reads the cached ContactDamage2 component.
 */
namespace Rebellion
{
    using Abilities;
    using UnityEngine;
    using Utils;


    public sealed class ContactDamageCmp : UnitComponent, IInitializable
    {
        /// <summary>
        /// Kinds of unit that can be touched; a unit matching none of these flags is ignored before
        /// any team check.
        /// </summary>
        [FieldLabel]
        public UnitKind2 TargetType = UnitKind2.Hero | UnitKind2.Creep | UnitKind2.Pet | UnitKind2.Boss;

        const float mContactFrequency = 1f;

        /// <summary>
        /// Seconds left until the next contact counts; while positive, Attack returns at once, and
        /// only an enemy contact resets it to mContactFrequency.
        /// </summary>
        float mCurContactTime;
        float mCurDamage;
        ContactDamage2 mCompContactDamage;

        public void Init(Unit2 unit)
        {
            mCompContactDamage = unit.FindComponent<ContactDamage2>();
            mCurDamage = mCompContactDamage.Value;
        }

        void Update()
        {
            if (mCurContactTime > 0)
                mCurContactTime -= Time.deltaTime;
        }


        void OnTriggerEnter2D(Collider2D other)
        {
            Attack(other);
        }

        void OnTriggerStay2D(Collider2D other)
        {
            Attack(other);
        }


        void OnCollisionEnter2D(Collision2D other)
        {
            Attack(other.collider);
        }

        void OnCollisionStay2D(Collision2D other)
        {
            Attack(other.collider);
        }


        void Attack(Collider2D collider)
        {
            if (mCurContactTime > 0)
                return;

            if (collider.CompareTag(Tags.UnitTag) == false)
                return;

            var unitController = collider.GetComponentInParent<UnitController>();
            if (unitController == null || unitController.Data.IsAnyKindOf(TargetType) == false)
                return;

            if (controller.Data.IsTargetAllowed(unitController.Data.Team, TargetTeam.Enemy))
            {
                // Re-read on every hit so changes to the ContactDamage2 value take effect at once;
                // a value of zero or below skips the damage but still starts the cooldown and
                // raises the event.
                mCurDamage = mCompContactDamage.Value;
                if (mCurDamage > 0)
                {
                    unitController.GetComponent<HurtHealthCmp>().TakeDamage(
                        controller.Data,
                        new DamageInfo(mCurDamage, 0f, true, DamageKind.Normal, true));
                }

                mCurContactTime = mContactFrequency;

                DoBuyffHurtMe(unitController.Data);
            }
            else if (controller.Data.IsTargetAllowed(unitController.Data.Team, TargetTeam.Friend))
            {
                TryInfectFire(unitController.Data);
            }
        }

        void DoBuyffHurtMe(Unit2 enemy)
        {
            var modifierCmp = GetComponent<UnitModifierCmp>();
            var args = ObjectPool<UnitEventArgs>.Get().Initialize(enemy);
            modifierCmp.ForEach(a => a.RaiseEvent(ModifierTokens.TokenNovember, args));
            ObjectPool<UnitEventArgs>.Release(args);
        }

        void TryInfectFire(Unit2 enemy)
        {
            var modifierCmp = GetComponent<UnitModifierCmp>();
            var args = ObjectPool<UnitEventArgs>.Get().Initialize(enemy);
            modifierCmp.ForEach(a => a.RaiseEvent(ModifierTokens.MarkerJuliet, args));
            ObjectPool<UnitEventArgs>.Release(args);

            // Only the first modifier with the Fire attribute decides: fire spreads only if that
            // modifier also has InfectFire.
            var modifiers = modifierCmp.GetModifiers();
            var modifierCount = modifiers.Count;

            var trySpreadFire = false;
            for (var i = 0; i < modifierCount; ++i)
            {
                var modifier = modifiers[i];
                if ((modifier.CurrentAttributes & AbilityAttribute.Fire) == 0)
                    continue;

                if ((modifier.CurrentAttributes & AbilityAttribute.InfectFire) == 0)
                    break;

                trySpreadFire = true;
                break;
            }
            if (trySpreadFire == true)
            {
                // The same first-Fire-modifier test runs on the touched unit; fire is applied only
                // if that unit has no Fire modifier, or its first one lacks InfectFire, so an
                // infectious fire is not applied twice.
                var otherModifierCmp = enemy.GetSceneComponent<UnitModifierCmp>();
                var otherModifiers = otherModifierCmp.GetModifiers();
                var otherModifierCount = otherModifiers.Count;
                var infectedOtherFire = false;
                for (var i = 0; i < otherModifierCount; ++i)
                {
                    var modifier = otherModifiers[i];
                    if ((modifier.CurrentAttributes & AbilityAttribute.Fire) == 0)
                        continue;

                    if ((modifier.CurrentAttributes & AbilityAttribute.InfectFire) == 0)
                        break;

                    infectedOtherFire = true;
                    break;
                }

                if (infectedOtherFire == false)
                {
                    ItemCustomAbility.ApplyFire(enemy, controller.Data, null, true);
                }
            }
        }
    }
}
