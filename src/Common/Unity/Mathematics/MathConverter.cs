using Common.Mathematics.LinearAlgebra;
using UnityEngine;

namespace Common.Unity.Mathematics
{
    /// <summary>
    /// Converts between the engine's float vectors and the double vectors of Common.Mathematics.
    /// </summary>
    public static class MathConverter
    {
        public static Vector3 ToVector3(this Vector3d v)
        {
            return new Vector3((float)v.x, (float)v.y, (float)v.z);
        }

        public static Vector3d ToVector3d(this Vector3 v)
        {
            return new Vector3d(v.x, v.y, v.z);
        }
    }
}
