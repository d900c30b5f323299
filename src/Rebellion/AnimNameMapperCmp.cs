/*
 * Maps string keys to animation names through a serialized array of Entry pairs. Lookup scans the
 * entries in order and returns null when the array is missing or no key matches. Setting a key
 * overwrites the first matching entry; otherwise it grows the array by one and appends a new
 * entry.
 */
using System;
using UnityEngine;

namespace Rebellion
{
    public sealed class AnimNameMapperCmp : MonoBehaviour
    {
        [Serializable]
        public class Entry
        {
            public string Key;

            public string Value;

            public Entry(string key, string value)
            {
                this.Key = key;
                this.Value = value;
            }
        }
        
        public Entry[] Entries;

        public string GetMappedName(string key)
        {
            if (this.Entries == null) return null;
            for (int i = 0; i < this.Entries.Length; i++)
            {
                // The first entry with an equal key wins.
                if (this.Entries[i].Key == key)
                {
                    return this.Entries[i].Value;
                }
            }
            return null;
        }

        public void SetMappedName(string key, string value)
        {
            if (this.Entries == null)
            {
                this.Entries = new Entry[1]
                {
                     new Entry(key, value)
                };
                return;
            }

            for (int i = 0; i < this.Entries.Length; i++)
            {
                if (this.Entries[i].Key.Equals(key))
                {
                    this.Entries[i].Value = value;
                    return;
                }
            }
            // For example, 3 entries become a new array of 4, with the added pair last.
            Entry[] entries = new Entry[this.Entries.Length + 1];
            Array.Copy(this.Entries, entries, this.Entries.Length);
            entries[entries.Length - 1] = new Entry(key, value);
            this.Entries = entries;
        }
    }
}
