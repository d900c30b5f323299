/*
 * Each enable builds a fresh Unit2 with id 0, the serialized Type and Team, and a Health2 of 2,
 * then initializes the controller with it.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(UnitController))]
    public class StalkerRemnantUnitCmp : UnitComponent, IBulletTarget
    {
        public UnitKind2 Type;

        public UnitKind Team;

        private void OnEnable()
        {
            SetUnit(0, Team);
        }

        public virtual void SetUnit(int id, UnitKind team)
        {
            Unit2 UnitData = new Unit2(id, Type, team);

            UnitData.AddComponent(new Health2(2));

            controller.Init(UnitData);
        }
    }
}
