/*
 * Food the snake eats. Death notifies Died subscribers once, drops them, and then hands removal to
 * the DeathComponent.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    public class SnakeFood : MonoBehaviour
    {
        private DeathComponent deathComponent;

        private void Awake()
        {
            deathComponent = GetComponent<DeathComponent>();
        }

        public void Death()
        {
            Died?.Invoke(this);
            Died = null;
            deathComponent.Die(null, null, true);
        }

        public event Action<SnakeFood> Died;
    }
}
