/*
 * Two ability callbacks with empty bodies, so invoking either one does nothing.
 */
using KVLib;
using Rebellion.Util;
using Utils;

namespace Rebellion.Abilities
{
    public class Test
    {
        public static void testfunc(KeyValue data, AbilityBase e, UnitController target)
        {

        }

        public static void testtarget(KeyValue data, AbilityBase e, UnitController target)
        {

        }
    }
}
