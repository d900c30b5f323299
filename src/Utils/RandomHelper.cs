/*
 * Static random helpers come in pairs: one version draws from UnityEngine.Random, and the other
 * draws from a System.Random the caller passes in, so a seeded instance repeats its results.
 * Weighted picks build running cumulative shares and compare one uniform draw against them.
 * Shuffles swap elements in place, while samples work on a copy and leave the source untouched.
 * The Gaussian methods use their own System.Random and keep a cached second value in static fields
 * that every caller shares.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Utils
{
    public class RandomHelper
    {
        /// <summary>
        /// Holds the second value of the last Box-Muller pair, which the next call returns instead
        /// of computing a new pair.
        /// </summary>
        private static double spareGaussian;
        /// <summary>
        /// Flips on every call; when it turns false, the cached spare is used.
        /// </summary>
        private static bool generateGaussian;
        private static readonly System.Random gaussianRandom = new System.Random();

        #region List

        /// <summary>
        /// Returns a random index by the given weights.
        /// </summary>
        /// <returns> An index that corresponds to the given weights.</returns>
        /// <param name="weights"> Weights. </param>
        public static int WeightedIndex(params float[] weights)
        {
            // A single weight returns 0 without drawing a number, and an empty array falls through
            // to -1.
            if (weights.Length == 1)
            {
                return 0;
            }
            else if (weights.Length > 0)
            {
                float sum = 0f;
                // Holds cumulative shares for every weight except the last; the last bucket is
                // whatever lies above the final boundary.
                float[] news = new float[weights.Length - 1];

                for (int i = 0; i < weights.Length; i++)
                {
                    sum += weights[i];
                }

                // Example: weights {1, 3, 4} give a sum of 8 and boundaries {0.125, 0.5}.
                news[0] = weights[0] / sum;
                for (int i = 1; i < news.Length; i++)
                {
                    news[i] = news[i - 1] + weights[i] / sum;
                }

                float res = UnityEngine.Random.Range(0f, 1f);
                for (int i = 0; i < news.Length; i++)
                {
                    // With those boundaries, a draw of 0.3 returns 1 on the second check, while
                    // 0.7 passes both checks and reaches the return below.
                    if (res < news[i])
                        return i;
                }

                // The last index, 2 in the example, covers the remaining share, so the final
                // boundary never has to equal 1.
                return news.Length;
            }

            return -1;
        }

        /// <summary>
        /// Uses the same cumulative lookup as WeightedIndex, but the draw comes from the supplied
        /// System.Random, so results follow its seed.
        /// </summary>
        public static int WeightedIndexWithRandom(System.Random random, params float[] weights)
        {
            if (weights.Length == 1)
            {
                return 0;
            }
            else if (weights.Length > 0)
            {
                float sum = 0f;
                float[] news = new float[weights.Length - 1];

                for (int i = 0; i < weights.Length; i++)
                {
                    sum += weights[i];
                }

                news[0] = weights[0] / sum;
                for (int i = 1; i < news.Length; i++)
                {
                    news[i] = news[i - 1] + weights[i] / sum;
                }

                double res = random.NextDouble();
                for (int i = 0; i < news.Length; i++)
                {
                    if (res < news[i])
                        return i;
                }

                return news.Length;
            }

            return -1;

        }        

        /// <summary>
        /// Shuffle the specified array.
        /// </summary>
        /// <param name="array">Array to shuffle.</param>
        /// <typeparam name="T">The element type.</typeparam>
        public static void Shuffle<T>(T[] array)
        {
            int length = array.Length;
            for (int i = 0; i < length; i++)
            {
                // Range with integer arguments excludes the maximum, so the swap partner is any
                // index from 0 to length - 1, including i itself.
                int Kworking = UnityEngine.Random.Range(0, length);
                T save = array[Kworking];
                array[Kworking] = array[i];
                array[i] = save;
            }
        }

		public static void ShuffleWithRandom<T>(System.Random random, T[] array)
		{
			int length = array.Length;
			for (int i = 0; i < length; i++)
			{
				// NextDouble stays below 1, so the floored product is an index from 0 to length -
				// 1.
				int Kworking = (int)(random.NextDouble() * length);
				T save = array[Kworking];
				array[Kworking] = array[i];
				array[i] = save;
			}
		}

        /// <summary>
        /// Shuffle the specified list.
        /// </summary>
        /// <param name="list">List to shuffle.</param>
        /// <typeparam name="T">The element type.</typeparam>
        public static void ShuffleList<T>(List<T> list)
        {
            int count = list.Count;
            for (int i = 0; i < count; i++)
            {
                int Kworking = UnityEngine.Random.Range(0, count);
                T save = list[Kworking];
                list[Kworking] = list[i];
                list[i] = save;
            }
        }

		/// <summary>
		/// Applies the same in-place swap as ShuffleWithRandom through the list indexer.
		/// </summary>
		public static void ShuffleListWithRandom<T>(System.Random random, List<T> list)
		{
			int count = list.Count;
			for (int i = 0; i < count; i++)
			{
				int Kworking = (int)(random.NextDouble() * count);
				T save = list[Kworking];
				list[Kworking] = list[i];
				list[i] = save;
			}
		}

        #endregion

        #region Math

        /// <summary>
        /// Gaussian.
        /// </summary>
        /// <returns>The gaussian.</returns>
        /// <param name="mean">Mean.</param>
        /// <param name="standardDeviation">Standard deviation.</param>
        public static float NextGaussian(float mean, float standardDeviation)
        {
            // Calls the double version, so both methods share the same cached spare and toggle.
            return (float)NextGaussianDouble((double)mean, (double)standardDeviation);
        }

        /// <summary>
        /// Gaussian.
        /// </summary>
        /// <returns>The gaussian.</returns>
        /// <param name="mean">Mean.</param>
        /// <param name="standardDeviation">Standard deviation.</param>
        public static double NextGaussianDouble(double mean, double standardDeviation)
        {
            // The first call and every other call after it generate a fresh pair; the calls in
            // between return the spare, scaled by that call's own mean and deviation.
            generateGaussian = !generateGaussian;
            if (!generateGaussian)
            {
                return spareGaussian * standardDeviation + mean;
            }

            System.Random random = gaussianRandom;
            double u1, u2;

            do
            {
                u1 = random.NextDouble();
                u2 = random.NextDouble();
            } while (u1 <= double.MinValue);

            // Box-Muller transform: the radius sqrt(-2 ln u1), times the cosine of the angle 2πu2,
            // gives one standard normal value, and the sine gives the independent spare.
            double result = System.Math.Sqrt(-2d * System.Math.Log(u1)) * System.Math.Cos(2d * System.Math.PI * u2);
            spareGaussian = System.Math.Sqrt(-2d * System.Math.Log(u1)) * System.Math.Sin(2 * System.Math.PI * u2);
            // Example: a standard value of 0.5 with mean 10 and deviation 2 gives 11.
            return result * standardDeviation + mean;
        }

        /// <summary>
        /// Mix the array and returns the specified count.
        /// </summary>
        /// <param name="array">Source array.</param>
        /// <param name="count">Number of elements to return.</param>
        /// <typeparam name="T">The element type.</typeparam>
        public static T[] Sample<T>(T[] array, int count)
        {
            // A count larger than the source is clamped, so the result never holds more elements
            // than exist.
            if (count > array.Length)
            {
                count = array.Length;
            }

            // The swaps happen on this copy, so the caller's array keeps its order.
            T[] copy = new T[array.Length];
            array.CopyTo(copy, 0);

            int length = copy.Length;
            T[] result = new T[count];
            for (int i = 0; i < count; i++)
            {
                // Partial Fisher-Yates: position i takes a random element from the unchosen range
                // i to length - 1, so no element is picked twice. With 5 elements and a count of
                // 2, the first pick comes from indices 0 to 4 and the second from indices 1 to 4.
                int Kworking = UnityEngine.Random.Range(i, length);
                T save = copy[i];
                copy[i] = copy[Kworking];
                copy[Kworking] = save;
                // Each position is final once chosen, so it is copied out at once.
                result[i] = copy[i];
            }

            return result;
        }

		public static T[] SampleWithRandom<T>(System.Random random, T[] array, int count)
		{
			if (count > array.Length)
			{
				count = array.Length;
			}

			T[] copy = new T[array.Length];
			array.CopyTo(copy, 0);

			int length = copy.Length;
			T[] result = new T[count];
			for (int i = 0; i < count; i++)
			{
				// Adds a floored share of the remaining length - i slots to i, which gives an
				// index from i to length - 1.
				int Kworking = i + (int)(random.NextDouble() * (length - i));
				T save = copy[i];
				copy[i] = copy[Kworking];
				copy[Kworking] = save;
				result[i] = copy[i];
			}


			return result;
		}

        /// <summary>
        /// List version of Sample; the list is first copied into an array, so the list keeps its
        /// order.
        /// </summary>
        public static T[] SampleList<T>(List<T> list, int count)
        {
            if (count > list.Count)
            {
                count = list.Count;
            }

            T[] copy = new T[list.Count];
            list.CopyTo(copy, 0);

            int length = copy.Length;
            T[] result = new T[count];
            for (int i = 0; i < count; i++)
            {
                int Kworking = UnityEngine.Random.Range(i, length);
                T save = copy[i];
                copy[i] = copy[Kworking];
                copy[Kworking] = save;
                result[i] = copy[i];
            }

            return result;
        }

		/// <summary>
		/// Combines the list copy of SampleList with the System.Random index choice of
		/// SampleWithRandom.
		/// </summary>
		public static T[] SampleListWithRandom<T>(System.Random random, List<T> list, int count)
		{
			if (count > list.Count)
			{
				count = list.Count;
			}

			T[] copy = new T[list.Count];
			list.CopyTo(copy, 0);

			int length = copy.Length;
			T[] result = new T[count];
			for (int i = 0; i < count; i++)
			{
				int Kworking = i + (int)(random.NextDouble() * (length - i));
				T save = copy[i];
				copy[i] = copy[Kworking];
				copy[Kworking] = save;
				result[i] = copy[i];
			}

			return result;
		}

        #endregion

    }

}
