/*
 * Places the registered transforms on rings around this object every LateUpdate, filling the rings
 * in order: the first four electrons go on the inner ring, the next eight on the second, and so
 * on. AddElectron and RemoveElectron edit one shared list, and list order decides each electron's
 * ring and slot.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Rebellion
{
    public class AtomicOrbitalFollow : MonoBehaviour
    {
        readonly List<Transform> electrons = new List<Transform>();
        const int N = 7;
        /// <summary>
        /// Ring capacities. Spacing on a ring uses its capacity, not its actual count, so a
        /// part-filled ring leaves a gap. Electrons beyond the total of 120 are never moved.
        /// </summary>
        static int[] electronCountPerOrbital = { 4, 8, 8, 18, 18, 32, 32 };
        static float[] radiusPerOrbital = { 1, 2, 3, 4, 5, 6, 7 };
        public void AddElectron(Transform e)
        {
            // Duplicates are ignored, so one transform never takes two slots.
            if (!electrons.Contains(e))
            {
                electrons.Add(e);
            }
        }
        public void RemoveElectron(Transform e)
        {
            electrons.Remove(e);
        }

        void LateUpdate()
        {
            int previousCount = 0;
            // Example with 6 electrons: ring 0 takes indices 0-3 at radius 1. Ring 1 takes indices
            // 4-5 at radius 2, at phases π/2 and 3π/4. Ring 2 gets none, so the loop breaks.
            for (int i = 0; i < N; ++i)
            {
                int currentCount = previousCount;
                int endIndex = currentCount + electronCountPerOrbital[i];
                if (endIndex > electrons.Count)
                {
                    endIndex = electrons.Count;
                }
                int electronInCurrentOrbital = endIndex - currentCount;
                if (electronInCurrentOrbital < 1)
                {
                    break;
                }
                float phaseDelta = 2 * Mathf.PI / electronCountPerOrbital[i];
                //奇数电子轨道偏移90度
                float phase = i % 2 == 0 ? 0 : 0.5f * Mathf.PI;
                for (int j = currentCount; j < endIndex; ++j)
                {
                    // Offsets lie in the XY plane, and Z comes from this transform's position.
                    Vector3 v = new Vector3(Mathf.Cos(phase), Mathf.Sin(phase));
                    Vector3 p = transform.position + v * radiusPerOrbital[i];
                    electrons[j].position = p;
                    phase += phaseDelta;
                }
                previousCount = endIndex;
            }
        }
    }
}
