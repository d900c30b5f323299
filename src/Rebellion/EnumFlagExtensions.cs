/*
 * Lists every UnitState2 value that shares at least one bit with a given flag mask. It reads a
 * value array built once per type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Rebellion
{
    public static class EnumFlagExtensions
    {
        private static readonly UnitState2[] allValues
            = (UnitState2[])Enum.GetValues(typeof(UnitState2));

        /// <summary>
        /// A mask of 0 yields nothing, as do values that are themselves 0.
        /// </summary>
        public static IEnumerable<UnitState2> FilterByFlag(this UnitState2 flag)
        {
            return allValues.Where(value
                => (value & flag) != 0);
        }
    }
}
