/*
 * Counts repeated hits of one type up to MaxStack. The count drops when another type arrives, when
 * MaxInterval seconds pass without a hit, or when the owner is destroyed.
 */
namespace Rebellion
{
    using UnityEngine;

    
    public class StackCmp : MonoBehaviour, IDestroyListener
    {
        public int MaxStack = 3;
        public float MaxInterval = 2;
        public bool ResetWhenMax = true;

        /// <summary>
        /// Starts at -1, so a first call with any other type starts a fresh count.
        /// </summary>
        private int s_type = -1;
        int mStack;
        float mInterval;
        bool mOutInterval;

        public void IncreaseStack(int type)
        {
            // With MaxStack 3 and ResetWhenMax, four same-type hits give 1, 2, 3, then 1 again; a
            // new type restarts at 1.
            if (type != s_type)
            {
                s_type = type;
                mStack = 0;
            }
            else if (ResetWhenMax && mStack >= MaxStack)
            {
                mStack = 0;
            }
            ++mStack;
            mOutInterval = false;
            mInterval = MaxInterval;
        }

        public bool IsMaxStack()
        {
            return mStack >= MaxStack;
        }

        public void OnDestroyed(Unit2 killer, bool beKilled)
        {
            mStack = 0;
            mOutInterval = false;
            mInterval = MaxInterval;
        }

        void Update()
        {
            if (mOutInterval)
                return;

            mInterval -= Time.deltaTime;
            if (mInterval <= 0)
            {
                mOutInterval = true;
                mStack = 0;
            }
        }
    }
}
