/*
 * Turns a scene object into a game unit: it creates a Unit2 from a level, its Type and a team,
 * passes it to the required UnitController, then loads the listed abilities from a config file
 * into the AbilityCmp. Objects flagged InScene set themselves up in Start with level 0 and their
 * own Team, and again on each enable after Start. Disabling clears the guard flag, so the next
 * enable builds a new unit.
 */
using System;
using Rebellion.Abilities;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(UnitController))]
    public class SimpleUnitCmp : UnitComponent, IBulletTarget
    {
        public bool InScene = false;
        public string AbilityFile;
        public string[] Abilities;
        public UnitKind2 Type;
        public UnitKind Team;
        /// <summary>
        /// Guards SetUnit so repeated calls while enabled create only one unit; OnDisable resets
        /// it.
        /// </summary>
        private bool _unitSet;
        /// <summary>
        /// Unity calls OnEnable before the first Start, so this flag stops OnEnable from doing the
        /// setup that Start does on first activation.
        /// </summary>
        private bool _started;
        protected Vector3 StartPosition = Vector3.zero;

        protected override void Awake()
        {
            base.Awake();
        }


        protected virtual void Start()
        {
            if (InScene)
            {
                SetUnit(0, Team);
            }

            _started = true;
            StartPosition = transform.position;
        }

        protected virtual void OnEnable()
        {
            if (InScene && _started)
            {
                SetUnit(0, Team);
            }
        }

        protected virtual void OnDisable()
        {
            _unitSet = false;
        }

        public virtual void SetUnit(int level, UnitKind team)
        {
            if (_unitSet)
            {
                return;
            }
            _unitSet = true;
            Unit2 unit = new Unit2(level, Type, team);
            controller.Init(unit);
            AddAbilities();
        }

        protected void AddAbilities()
        {
            if (string.IsNullOrEmpty(AbilityFile))
            {
                return;
            }
            AbilityCmp abilityCmp=GetComponent<AbilityCmp>();
            if (!abilityCmp)
            {
                return;
            }
            // Existing abilities and modifiers are cleared before reloading, so re-enabling does
            // not stack duplicates.
            abilityCmp.Clear();

            var ump=GetComponent<UnitModifierCmp>();
            if(ump){
                ump.Clear();
            }

            // Any exception while loading the config or building an ability, including a null
            // Abilities array, is logged and ends the loop; abilities added before the failing
            // name stay on the component.
            try
            {
                var abilityConfigs = ConfigManager.Instance.GetAbilities(AbilityFile);
                foreach (var name in Abilities)
                {
                    var abilityContainer =
                        new Ability3(name, abilityConfigs[name], controller.Data, -1);
                    abilityCmp.AddAbility(abilityContainer);
                }
            }
            catch (Exception ex)
            {
                Debug.LogErrorFormat("Add abilitiy {0} error {1},{2}", gameObject.name, ex.Message, ex.StackTrace);
            }
        }
    }
}
