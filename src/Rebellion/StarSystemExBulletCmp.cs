/*
 * Lays out moons at edit time: whenever inspector values change, OnValidate rewrites
 * MoonLocalPositions as concentric rings Space apart and moves the matching moon images onto them.
 */
using UnityEngine;

namespace Rebellion
{
    public class StarSystemExBulletCmp : StarSystemBulletCmp
    {
        public float Space = 0.34f;

        private void OnValidate()
        {
            if (MoonLocalPositions == null)
            {
                return;
            }

            float r = 0;
            int index = 0;
            while (index < MoonLocalPositions.Length)
            {
                // Ring size is circumference over Space, floored, at least one: with Space 0.34, r
                // = 0 gives 1 moon at the center, r = 0.34 gives 6, r = 0.68 gives 12.
                int moonCount = (int)(2 * Mathf.PI * r / Space);

                if (moonCount < 1)
                {
                    moonCount = 1;
                }

                float deltaAngle = 2 * Mathf.PI / moonCount;

                for (int i = 0; i < moonCount && index < MoonLocalPositions.Length; i++, index++)
                {
                    MoonLocalPositions[index] = new Vector2(Mathf.Cos(deltaAngle * i), Mathf.Sin(deltaAngle * i)) * r;

                    // 实时更新预览
                    if (MoonImages != null && index < MoonImages.Length && MoonImages[index] != null)
                    {
                        MoonImages[index].transform.localPosition = MoonLocalPositions[index];
                    }
                }
                r += Space;
            }
        }
    }
}
