/*
 * Stores arbitrary values under string keys in a dictionary that Set creates on first write, so
 * Data stays null until something is stored. Clear and Get both handle that null dictionary.
 */
using System.Collections.Generic;

namespace Rebellion.Abilities
{
    public class AbilityBlackboard
    {
        private Dictionary<string, object> data = null;


        public Dictionary<string, object> Data
        {
            get
            {
                return data;
            }
        }


        public AbilityBlackboard()
        {
        }

        public void Clear()
        {
            if (data != null)
            {
                data.Clear();
            }
        }

        public void Set(string key, object value)
        {
            if (data == null)
            {
                data = new Dictionary<string, object>();
            }
            data[key] = value;
        }

        /// <summary>
        /// Returns null both for an absent key and for a key stored with a null value, so callers
        /// cannot tell the two apart.
        /// </summary>
        public object Get(string key)
        {
            object result;
            if (data != null && data.TryGetValue(key, out result))
            {
                return result;
            }
            return null;
        }
    }
}
