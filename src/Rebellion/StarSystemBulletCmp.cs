/*
 * A bullet that shows moon images at preset local positions. InitBullet sets ActiveMoonCount to
 * MaxMoonBulletCount when it is zero, then ShowMoon activates and places the first ActiveMoonCount
 * images, gives their BulletShadow the bullet's ShadowHeight and hides the rest. Selecting it in
 * the editor draws the positions as green spheres.
 */
using Rebellion.Item;
using UnityEngine;

namespace Rebellion
{
    public class StarSystemBulletCmp : BulletCmp
    {
        public int MoonBulletId;
        public int MaxMoonBulletCount;

        int _moonBulletCount;
        public int ActiveMoonCount { get { return _moonBulletCount; } set => _moonBulletCount = value; }

        public Vector2[] MoonLocalPositions;
        public GameObject[] MoonImages;



        public override void InitBullet(WeaponItem weapon)
        {
            base.InitBullet(weapon);

            // A nonzero count set before InitBullet is kept.
            if (ActiveMoonCount == 0)
            {
                ActiveMoonCount = MaxMoonBulletCount;
            }

            ShowMoon();
        }

        void ShowMoon()
        {
            if (MoonImages == null || MoonImages.Length == 0)
            {
                return;
            }


            // MoonImages and MoonLocalPositions need at least ActiveMoonCount entries.
            for (int i = 0; i < ActiveMoonCount; i++)
            {
                MoonImages[i].SetActive(true);
                MoonImages[i].transform.localPosition = MoonLocalPositions[i];
                var bulletShadow = MoonImages[i].GetComponentInChildren<BulletShadow>();
                if (bulletShadow)
                {
                    bulletShadow.BulletHeight = ShadowHeight;
                }
            }
            for (int i = ActiveMoonCount; i < MoonImages.Length; i++)
            {
                MoonImages[i].SetActive(false);
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (MoonLocalPositions == null || MoonLocalPositions.Length == 0)
            {
                return;
            }

            // Drawing through localToWorldMatrix makes the spheres follow the object's position,
            // rotation and scale.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.green;
            foreach (var pos in MoonLocalPositions)
            {
                Gizmos.DrawSphere(pos, 0.1f);
            }
        }
    }
}
