/*
 * Pairs a MapSpawnMode with a float amount. Both constructors and the CreateOverlap and
 * CreateInterval factories just set those two fields, with overlap and 0 as the defaults.
 */
using Algorithms;
using UnityEngine;

namespace Rebellion
{
    public class SpacingRule
    {
        public MapSpawnMode Kind = MapSpawnMode.Overlap;

        public float Amount = 0;

        public SpacingRule()
        {
            Kind = MapSpawnMode.Overlap;
            Amount = 0;
        }

        public SpacingRule(MapSpawnMode type, float ratio)
        {
            Kind = type;
            Amount = ratio;
        }

        public static SpacingRule CreateOverlap(float ratio)
        {
            return new SpacingRule(MapSpawnMode.Overlap, ratio);
        }
        public static SpacingRule CreateInterval(float ratio)
        {
            return new SpacingRule(MapSpawnMode.Interval, ratio);
        }
    }
}
