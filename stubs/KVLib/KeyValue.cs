// Stands in for KVLib's KeyValue: one node of a Valve KeyValues (KV1) tree with its children and typed reads.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace KVLib
{
    public class KeyValue
    {
        private readonly List<KeyValue> children;

        /// <summary>A leaf: a key with a text value.</summary>
        public KeyValue(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>A block: a key with child nodes, in file order, repeated keys kept.</summary>
        public KeyValue(string key, IEnumerable<KeyValue> children)
        {
            Key = key;
            this.children = new List<KeyValue>(children);
        }

        public string Key { get; }

        /// <summary>The text of a leaf; null for a block.</summary>
        public string Value { get; }

        public bool HasChildren => children != null && children.Count > 0;

        public IEnumerable<KeyValue> Children => (IEnumerable<KeyValue>)children ?? Array.Empty<KeyValue>();

        /// <summary>The first child with this key, or null.</summary>
        public KeyValue this[string key]
        {
            get
            {
                if (children != null)
                {
                    foreach (KeyValue child in children)
                    {
                        if (string.Equals(child.Key, key, StringComparison.Ordinal))
                            return child;
                    }
                }
                return null;
            }
        }

        public bool TryGet(out int value) =>
            int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

        public bool TryGet(out float value) =>
            float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        public bool TryGet(out bool value)
        {
            value = string.Equals(Value, "true", StringComparison.OrdinalIgnoreCase) || Value == "1";
            return value || string.Equals(Value, "false", StringComparison.OrdinalIgnoreCase) || Value == "0";
        }

        /// <summary>The value as a whole number; 0 when it is not one.</summary>
        public int GetInt() => TryGet(out int value) ? value : 0;

        /// <summary>The value as a number; 0 when it is not one.</summary>
        public float GetFloat() => TryGet(out float value) ? value : 0f;

        /// <summary>True for "1" and "true" in any case.</summary>
        public bool GetBool()
        {
            TryGet(out bool value);
            return value;
        }

        public override string ToString() => HasChildren ? Key : Key + " = " + Value;
    }
}
