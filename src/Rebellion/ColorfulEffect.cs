/*
 * Cycles a sprite's tint through Colors, blending each adjacent pair linearly over Duration
 * seconds and wrapping from the last color back to the first.
 */
using UnityEngine;

namespace Rebellion
{
    public class ColorfulEffect : MonoBehaviour
    {
        public Color[] Colors;
        public float Duration;

        SpriteRenderer sprite;
        int lastIndex;
        float process;

        void Awake()
        {
            sprite = GetComponent<SpriteRenderer>();
            // The shared material is set to white so the sprite's own color alone decides the
            // tint; this affects every renderer using that material.
            sprite.sharedMaterial.color = Color.white;
        }

        private int nextIndex = 1;

        void Update()
        {
            if (process >= Duration)
            {
                // Subtracting keeps the overshoot instead of resetting. With Duration 1, a
                // progress of 1.02 becomes 0.02.
                process -= Duration;
                lastIndex++;
                if (lastIndex >= Colors.Length)
                {
                    lastIndex = 0;
                }
                nextIndex = lastIndex + 1;
                if (nextIndex >= Colors.Length)
                {
                    nextIndex = 0;
                }
            }
            float percent = process / Duration;
            // With three colors, the blends run 0→1, 1→2, then 2→0.
            sprite.color = Color.Lerp(Colors[lastIndex], Colors[nextIndex % Colors.Length], percent);
            process += Time.deltaTime;
        }
    }
}
