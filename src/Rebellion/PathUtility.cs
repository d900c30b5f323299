using UnityEngine;

namespace Rebellion
{
    /// <summary>
    /// Points along a bent path between two positions. The sideways offset is the straight
    /// distance divided by bend; randomSide picks its side at random, else it bends to the left.
    /// </summary>
    public static class PathUtility
    {
        /// <summary>Fills points[0..count) with one arc from start to end, both included.</summary>
        public static void GenerateCurve(Vector3 start, Vector3 end, float bend, ref Vector3[] points, int count, bool randomSide)
        {
            Generate(start, end, bend, points, count, randomSide, 1f);
        }

        /// <summary>Fills points[0..count) with one full wave from start to end, both included.</summary>
        public static void GenerateWavyPath(Vector3 start, Vector3 end, float bend, ref Vector3[] points, int count, bool randomSide)
        {
            Generate(start, end, bend, points, count, randomSide, 2f);
        }

        private static void Generate(Vector3 start, Vector3 end, float bend, Vector3[] points, int count, bool randomSide, float halfWaves)
        {
            Vector3 line = end - start;
            Vector3 side = new Vector3(-line.y, line.x, 0f).normalized;
            if (randomSide && Random.value < 0.5f)
            {
                side = -side;
            }
            float height = bend != 0f ? line.magnitude / bend : 0f;
            for (int i = 0; i < count; i++)
            {
                float t = count > 1 ? (float)i / (count - 1) : 0f;
                points[i] = start + line * t + side * (height * Mathf.Sin(Mathf.PI * halfWaves * t));
            }
        }
    }
}
