/*
 * Builds this object's unit with a Health2 set to the configured Health, then initialises the
 * controller and abilities. On death it plays one randomly chosen sound from DieSound at its start
 * position.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    [RequireComponent(typeof(HurtHealthCmp))]
    public class DestructibleCmp : SimpleUnitCmp, IBulletEvents
    {
        public int Health;
        public int[] DieSound = new int[0];

        public override void SetUnit(int UnitID, UnitKind Team)
        {
            var unit = new Unit2(UnitID, Type, Team);
            unit.AddComponent(new Health2(Health));

            controller.Init(unit);
            AddAbilities();
        }

        public void OnDead(Unit2 unit, Unit2 killer)
        {
            if (DieSound.Length == 0)
                return;
            // The integer overload of Random.Range excludes the maximum, so the index always falls
            // inside DieSound.
            var index = UnityEngine.Random.Range(0, DieSound.Length);
            Singleton<SoundManager>.Instance.PlayThrottled(DieSound[index], StartPosition, false);
        }
    }
}
