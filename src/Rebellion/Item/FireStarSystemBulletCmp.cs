/*
 * Spawns bullets like FireBulletCmp, with active moons set to Scale times the maximum, truncated:
 * 0.7 times 6 gives 4.
 */
using UnityEngine;

namespace Rebellion.Item
{
    public class FireStarSystemBulletCmp : FireBulletCmp
    {
        protected override UnitController SpawnUnit(Vector3 pos)
        {
            var controller = base.SpawnUnit(pos);

            StarSystemBulletCmp starSystemCmp = controller.GetComponent<StarSystemBulletCmp>();

            int moonCount = (int)(Scale * starSystemCmp.MaxMoonBulletCount);
            starSystemCmp.ActiveMoonCount = moonCount;

            return controller;
        }
    }
}
