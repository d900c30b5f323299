/*
 * Two ObjectDrawerAttribute subclasses that each store a minimum and a maximum, one as ints and
 * one as floats, for whichever drawer reads them.
 */
namespace BehaviorDesigner.Runtime.ObjectDrawers
{
    using BehaviorDesigner.Runtime.Tasks;

    public class IntRangeDrawerAttribute : ObjectDrawerAttribute
    {
        public int Min;
        public int Max;
        /// <summary>
        /// Both bounds are stored exactly as given, with no check that min is at most max.
        /// </summary>
        public IntRangeDrawerAttribute(int min, int max) 
        { 
            this.Min = min;
            this.Max = max;
        }
    }
    public class FloatRangeDrawerAttribute : ObjectDrawerAttribute
    {
        public float Min;
        public float Max;
        public FloatRangeDrawerAttribute(float min, float max) 
        { 
            this.Min = min;
            this.Max = max;
        }
    }

}
