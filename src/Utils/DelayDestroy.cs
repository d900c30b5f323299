/*
 * Removes its game object Delay seconds after each enable, through TrashMan.despawn when Recycled
 * is set or by destroying it. A Delay of zero or less skips this.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public class DelayDestroy : MonoBehaviour
    {
        public float Delay;
        public bool Recycled;

        private void OnEnable()
        {
            if (Delay > 0f)
                StartCoroutine(startDelay(gameObject));
        }

        /// <summary>
        /// Started from OnEnable, so an object that is enabled again restarts its countdown.
        /// </summary>
        IEnumerator startDelay(GameObject target)
        {
            yield return new WaitForSeconds(Delay);

            if (Recycled)
            {
                TrashMan.despawn(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
