/*
 * Stateless helpers that jitter a base price and derive a ratio or a scaled product from it.
 */
using System;

namespace Rebellion
{
    public static class DropMath
    {
        /// <summary>
        /// The float Random.Range includes both ends, so 100 becomes 90 to 110, truncated toward
        /// zero.
        /// </summary>
        public static int ApplyRandomVariance(int basePrice)
        {
            return (int)(basePrice * (1 + UnityEngine.Random.Range(-0.1f, 0.1f)));
        }

        public static float ComputeRatio(int basePrice, int price, float coinMul)
        {
            // Price 50, base 100 and coinMul 2 give 0.25; the division runs in float.
            return (float)(1 * price / (basePrice * coinMul));
        }
        public static int ComputeProduct(int basePrice, int penalty, float coinMul)
        {
            return (int)(basePrice * coinMul * penalty / 1);
        }
    }
}
