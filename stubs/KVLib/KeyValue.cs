// Stands in for KVLib's KeyValue: one node of a Valve KeyValues (KV1) tree, a key with a text value or with child nodes, and its typed reads.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace KVLib
{
    public class KeyValue
    {
        private List<KeyValue> children;

        public KeyValue(string key)
        {
            Key = key;
        }

        public string Key { get; }

        /// <summary>The text of a leaf; null for a block.</summary>
        public string Value { get; private set; }

        public bool HasChildren => children != null && children.Count > 0;

        /// <summary>The child nodes in file order, repeated keys kept.</summary>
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

        /// <summary>Makes the node a leaf with this text.</summary>
        public void Set(string value)
        {
            children = null;
            Value = value;
        }

        public void Set(int value) => Set(value.ToString(CultureInfo.InvariantCulture));
        public void Set(float value) => Set(value.ToString(CultureInfo.InvariantCulture));

        /// <summary>Makes the node a block, if it was not one, and appends the child.</summary>
        public void AddChild(KeyValue child)
        {
            Value = null;
            if (children == null)
                children = new List<KeyValue>();
            children.Add(child);
        }

        public bool TryGet(out int value) =>
            int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);

        public bool TryGet(out float value) =>
            float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>True for "1" and "true", false for "0" and "false", in any case; else not read.</summary>
        public bool TryGet(out bool value)
        {
            value = Value == "1" || string.Equals(Value, "true", StringComparison.OrdinalIgnoreCase);
            return value || Value == "0" || string.Equals(Value, "false", StringComparison.OrdinalIgnoreCase);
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

        public string GetString() => Value;

        public override string ToString() => HasChildren ? Key : Key + " = " + Value;
    }
}
