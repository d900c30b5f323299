/*
 * Orders Vector32 values by one coordinate picked at construction, for sorting along a single
 * axis.
 */
namespace Common.Mathematics.LinearAlgebra
{
    using System.Collections.Generic;

    public class ComponentComparer : IComparer<Vector32>
    {
        private int component;

        private int Component
        {
            get
            {
                return this.component;
            }
            set
            {
                this.component = value;
            }
        }

        public ComponentComparer(int component)
        {
            Component = component;
        }

        public int Compare(Vector32 first, Vector32 second)
        {
            // The constructor does not check the component; a value other than 0, 1 or 2 makes the
            // indexer throw on the first comparison.
            var firstValue = first[Component];
            var secondValue = second[Component];

            return firstValue.CompareTo(secondValue);
        }
    }
}
