/*
 * Keeps this object below Bullet, offset down in Y by BulletHeight. It updates every LateUpdate
 * and again as soon as the height is set, and it either copies Bullet's rotation or keeps no
 * rotation.
 */
using UnityEngine;
namespace Rebellion
{
    public class BulletShadow : MonoBehaviour
    {
        public Transform Bullet;
        public bool followRotation;
        [SerializeField]
        [InspectorLabel("BulletHeight")]
        float _BulletHeight;
        public float BulletHeight
        {
            get => _BulletHeight;
            set
            {
                _BulletHeight = value;
                AdjustShadowPosition();
            }
        }

        void LateUpdate()
        {
            AdjustShadowPosition();
        }

        void AdjustShadowPosition()
        {
            // Going through a Vector2 drops Bullet's Z, so the shadow is always placed at Z 0.
            Vector2 shadowPosition = Bullet.transform.position;
            shadowPosition.y -= _BulletHeight;
            transform.position = shadowPosition;
            if (followRotation)
            {
                transform.rotation = Bullet.transform.rotation;
            }
            else
            {
                transform.rotation = Quaternion.identity;
            }
        }
    }
}
