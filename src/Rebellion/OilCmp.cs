/*
 * An oil prop unit. It plays animation "1" once, then loops "2". When set on fire it adds the
 * "oil_fire" ability from the prop ability config and then kills itself.
 */
using Rebellion.Abilities;
using Promises;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(DeathComponent))]
    [RequireComponent(typeof(UnitModifierCmp))]
    [RequireComponent(typeof(AbilityCmp))]
    public sealed class OilCmp : UnitComponent, IBulletTarget
    {
        private bool isOnFire;
        private AbilityCmp abilityCmp;
        private DeathComponent deathCmp;
        private ModelSpineCmp modelSpine;
        private ParticleEffect particleEffect;
        protected override void Awake()
        {
            base.Awake();
            if (abilityCmp == null)
            {
                abilityCmp = GetComponent<AbilityCmp>();
            }
            if (deathCmp == null)
            {
                deathCmp = GetComponent<DeathComponent>();
            }
            if (modelSpine == null)
            {
                modelSpine = GetComponent<ModelSpineCmp>();
            }
        }

        public void SetUnit(int id, UnitKind team)
        {
            // A fresh Unit2 of kind Oil is created for each call, and the fire flag is re-armed.
            Unit2 UnitData = new Unit2(id, UnitKind2.Oil, team);
            base.controller.Init(UnitData);
            isOnFire = false;
        }

        private void Start()
        {
            // The loop starts when the first animation's promise resolves, whether or not it
            // finished.
            modelSpine.PlayAnimation("1", false, true).Then((bool finished) => modelSpine.PlayAnimation("2", true, true));
        }

        public void SetFire()
        {
            // The guard makes the ability add and the Die call happen at most once per SetUnit.
            if (isOnFire) return;
            isOnFire = true;

            Debug.Log("set fire to oil");

            string ability_oil_fire = "oil_fire";
            KVLib.KeyValue kv = ConfigManager.Instance.GetAbility("Prop/prop_abilities", ability_oil_fire);

            // The ability is built for the unit's own data with slot -1.
            Rebellion.Abilities.Ability3 ability = new Rebellion.Abilities.Ability3(ability_oil_fire, kv, controller.Data, -1);

            abilityCmp.AddAbility(ability);

            // The ability is added before Die, so it is already in the list when death is
            // processed.
            deathCmp.Die(null, null, true);
        }
    }
}
