/*
 * Plays an expanding wave that pushes enemy units away: Wave resets the scale to one, grows it to
 * four over half a second, then destroys the object. While it grows, each unit-tagged collider
 * that passes the enemy filter against the unit from SetData is knocked back.
 */
using DG.Tweening;
using UnityEngine;

namespace Rebellion
{
    public class WaveController : MonoBehaviour
    {
        public void SetData(Unit2 unit) => _unit = unit;
        public void Wave()
        {
            transform.localScale = Vector3.one;
            transform.DOScale(4f, .5f).OnComplete(() => Destroy(gameObject));
        }

        private void OnTriggerEnter2D(Collider2D collider2D)
        {
            if (collider2D.CompareTag(Tags.UnitTag))
            {
                var target = collider2D.GetComponentInParent<UnitController>();
                if (target && _targetFilter.IsTargetType(_unit, target.Data))
                {
                    var component = target.GetComponent<MovementCmp>();
                    // Points from the wave's center to the target, so units are pushed outward.
                    Vector3 distance = target.transform.position - transform.position;
                    var power = 10;
                    component.Knockback(distance.normalized, power, true);
                }
            }
        }

        private Unit2 _unit;
        private TargetFilter _targetFilter = TargetFilter.EnemyUnits;
    }
}
