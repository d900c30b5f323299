/*
 * Attack hitbox on a breakable object. It finds the parent UnitController and its own Collider2D,
 * and ActiveAttack turns the hitbox on or off.
 */
using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// 石化破坏物进行的攻击
    /// </summary>
    public class StoneBreakAttack : MonoBehaviour
    {
        UnitController unitController;
        Collider2D attackCollider;

        void Awake()
        {
            this.unitController = this.GetComponentInParent<UnitController>();
            this.attackCollider = this.GetComponent<Collider2D>();
        }

        public void ActiveAttack(bool active)
        {
            this.attackCollider.enabled = active;
        }

        public void OnTriggerEnter2D(Collider2D other)
        {
            var om = other.GetComponentInParent<UnitController>();
            if (om)
            {
            }
        }
    }
}
