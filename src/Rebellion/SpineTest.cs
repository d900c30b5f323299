/*
 * Plays a one-shot "idle-0" on track 0 of the attached SkeletonAnimation, queues a looping
 * "move-0" after it, and logs the Complete, End and Interrupt events of each entry. A coroutine
 * then replaces track 0 with a one-shot "die" after two seconds, so the logs show how the earlier
 * entries end.
 */
using Newtonsoft.Json;
using Spine;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rebellion
{
    public class SpineTest : MonoBehaviour
    {
        [SerializeField]
        private AnimationController _animController;
        private WeaponAttacher _weaponAttacher;
        private WeaponData[] weaponDatas;
        private int index;

        [Range(0f, 1f)]
        public float Alpha;
        void Start()
        {
            SkeletonAnimation anim = GetComponent<SkeletonAnimation>();
            var a1 = anim.state.SetAnimation(0, "idle-0", false);
            a1.Complete += delegate { Debug.Log("idle complete"); };
            a1.End += delegate { Debug.Log("idle end"); };
            a1.Interrupt += delegate { Debug.Log("idle interupt"); };
            // A delay of 0 queues move-0 to begin when idle-0 finishes its single play, rather
            // than at a fixed time.
            var a2 = anim.state.AddAnimation(0, "move-0", true, 0);
            a2.Complete += delegate { Debug.Log("move complete"); };
            a2.End += delegate { Debug.Log("move end"); };
            a2.Interrupt += delegate { Debug.Log("move interupt"); };
            StartCoroutine(Die());
        }

        IEnumerator Die()
        {
            yield return new WaitForSeconds(2);
            // SetAnimation replaces whatever is current on track 0, so the entry playing at that
            // moment should log its interrupt and end messages.
            var a1 = GetComponent<SkeletonAnimation>().state.SetAnimation(0, "die", false);
            a1.Complete += delegate { Debug.Log("die complete"); };
            a1.End += delegate { Debug.Log("die end"); };
        }
    }
}
