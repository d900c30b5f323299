/*
 * Lists each declared ItemFlag value that shares at least one bit with the given mask, using an
 * array of values read once per class load.
 */
using System.Collections.Generic;
using System.Linq;

namespace Rebellion.Item
{
    public static class ItemFlagExtensions
    {
        static readonly ItemFlag[] AllItemFlags = (ItemFlag[]) System.Enum.GetValues(typeof(ItemFlag));
        public static IEnumerable<ItemFlag> GetSetFlags(this ItemFlag flags)
        {
            return AllItemFlags.Where(e => (e & flags) != 0);
        }
    }
}
