/*
 * After BeginWave, grows a circle trigger from 0.1 up to the given radius over the given duration,
 * then despawns its own object through TrashMan. While it grows, any bullet-tagged collider it
 * touches is killed if the owner's target filter accepts that bullet's controller data.
 */
using UnityEngine;

namespace Rebellion
{
    public sealed class WaveCircle : MonoBehaviour
    {
        private Unit2             _owner;
        private TargetFilter      _filter;
        private CircleCollider2D  _circle;   // component circle
        private bool              _expanding;
        private float             _radius; 
        private float             _growSpeed; 
        private float             _maxRadius;   // 基准半径

        private void Awake()
        {
            // cache
            _circle = this.GetComponent<CircleCollider2D>();
        }

        // 初始化波 参数
        public void BeginWave(Unit2 owner, TargetFilter filter, float radius, float duration)
        {
            _owner     = owner;
            _filter    = filter;
            _radius    = 0.1f;
            _maxRadius = radius;
            // Example: radius 5.1 and duration 2 give (5.1-0.1)/2 = 2.5 units per second, reaching
            // full size after 2 seconds.
            _growSpeed = (radius - _radius) / duration;
            _circle.radius = _radius;
            _expanding = true;
        }

        void Update()
        {
            if (!_expanding) return;

            _radius += Time.deltaTime * _growSpeed;   // 小，到大
            _circle.radius   = _radius;
            // The final step can overshoot, so the radius is clamped back to the maximum before
            // despawning.
            if (_radius >= _maxRadius)
            {
                _circle.radius = _maxRadius;
                _expanding     = false;
                TrashMan.despawn(this.gameObject);
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag(Tags.BulletTag))
            {
                DeathComponent death = other.GetComponent<DeathComponent>();
                if (death && _filter.IsTargetType(_owner, death.Controller.Data))
                {
                    death.Die(null, null, true);
                }                
            }
        }
    }
}
