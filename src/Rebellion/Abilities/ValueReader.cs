using KVLib;

namespace Rebellion.Abilities
{
    /// <summary>
    /// Reads a setting of an ability's KeyValues into a field. Each reader returns false, and
    /// leaves the field as it was, when the key is missing (null) or its text does not parse.
    /// </summary>
    public static class ValueReader
    {
        public static bool TryGetInt(KeyValue kv, ref int value)
        {
            int parsed;
            if (kv == null || !kv.TryGet(out parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }

        public static bool TryGetFloat(KeyValue kv, ref float value)
        {
            float parsed;
            if (kv == null || !kv.TryGet(out parsed))
            {
                return false;
            }
            value = parsed;
            return true;
        }

        /// <summary>"1" and "true" (any case) read as true, any other text as false.</summary>
        public static bool TryGetBool(KeyValue kv, ref bool value)
        {
            if (kv == null || kv.Value == null)
            {
                return false;
            }
            value = kv.GetBool();
            return true;
        }

        public static bool TryGetString(KeyValue kv, ref string value)
        {
            if (kv == null || kv.Value == null)
            {
                return false;
            }
            value = kv.Value;
            return true;
        }

        public static bool ConvertInt(KeyValue kv, ref int value) => TryGetInt(kv, ref value);
        public static bool ConvertFloat(KeyValue kv, ref float value) => TryGetFloat(kv, ref value);
        public static bool ConvertBool(KeyValue kv, ref bool value) => TryGetBool(kv, ref value);
        public static bool ConvertString(KeyValue kv, ref string value) => TryGetString(kv, ref value);

        public static bool ReadInt(KeyValue kv, ref int value) => TryGetInt(kv, ref value);
        public static bool ReadFloat(KeyValue kv, ref float value) => TryGetFloat(kv, ref value);
        public static bool ReadBool(KeyValue kv, ref bool value) => TryGetBool(kv, ref value);
        public static bool ReadString(KeyValue kv, ref string value) => TryGetString(kv, ref value);
    }
}
