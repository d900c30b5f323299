/*
 * Orders Vector32 values by distance from an origin fixed at construction, nearest first in an
 * ascending sort.
 */
namespace Common.Mathematics.LinearAlgebra
{
    using System.Collections.Generic;

    public class OriginDistanceComparer : IComparer<Vector32>
    {
        private Vector32 origin;

        private Vector32 Origin
        {
            get
            {
                return this.origin;
            }
            set
            {
                this.origin = value;
            }
        }

        public OriginDistanceComparer(Vector32 origin)
        {
            Origin = origin;
        }

        public int Compare(Vector32 first, Vector32 second)
        {
            // Squared lengths order the same as distances, so no square root is needed: lengths 2
            // and 3 compare as 4 and 9.
            var firstDistance = Vector32.Subtract(first, Origin).SqrMagnitude;
            var secondDistance = Vector32.Subtract(second, Origin).SqrMagnitude;

            return firstDistance.CompareTo(secondDistance);
        }
    }
}
