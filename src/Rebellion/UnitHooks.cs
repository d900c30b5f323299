/*
 * Static hook points. The three unit hooks have empty bodies, and CheckText only reads the
 * string's length, which is harmless on null.
 */
using UnityEngine;


namespace Rebellion
{
    public class UnitHooks
    {
        public static void CheckText(string text)
        {
            _ = text?.Length;
        }

        public static void OnUnitAttacked(UnitController unit)
        {
        }

        public static void OnUnitMoved(UnitController unit)
        {
        }

        public static void OnUnitSelected(UnitController unit)
        {
        }
    }
}
