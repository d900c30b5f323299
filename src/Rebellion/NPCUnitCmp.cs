/*
 * Gives an NPC a unit with its configured kind and team, and aims only at enemy-team heroes. NPCs
 * placed in the scene register themselves with unit ID 0.
 */
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(UnitController), typeof(AimTargetCmp))]
    public class NPCUnitCmp : UnitComponent, IBulletTarget
    {

        public bool InScene;
        public UnitKind2 Type;
        public UnitKind Team;
        private AimTargetCmp Aim;
        protected override void Awake()
        {
            base.Awake();
            Aim = GetComponent<AimTargetCmp>();
            Aim.TargetFilter = new TargetFilter(TargetTeam.Enemy, UnitKind2.Hero, TargetFlag.None, UnitKind2.None);
        }
        public void SetUnit(int UnitID, UnitKind Team)
        {
            var unit = new Unit2(UnitID, Type, Team);
            controller.Init(unit);
        }

        private void Start()
        {
            if (InScene)
                SetUnit(0, Team);
        }
        /// <summary>
        /// Unity calls OnEnable before Start on first activation, so a scene NPC is set up twice
        /// then and again on every re-enable.
        /// </summary>
        private void OnEnable()
        {
            if (InScene)
                SetUnit(0, Team);
        }
    }
}
