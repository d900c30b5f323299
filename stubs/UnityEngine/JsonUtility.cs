// Stand-in for UnityEngine.JsonUtility: JSON to and from the serialized fields of an object (public or [SerializeField]).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.Bindings;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Any type gets a new instance here, a MonoBehaviour or ScriptableObject included,
            // while Unity throws an ArgumentException for those types and asks for
            // FromJsonOverwrite instead.
            object obj = type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true);
            using (JsonDocument doc = JsonDocument.Parse(json))
                Populate(obj, doc.RootElement);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            using (JsonDocument doc = JsonDocument.Parse(json))
                Populate(objectToOverwrite, doc.RootElement);
        }
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                    WriteObject(writer, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var stops = new HashSet<Type> { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(ValueType) };
            var chain = new List<Type>();
            for (Type t = type; t != null && !stops.Contains(t); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false)) continue;
                    // A field whose type is a custom class or struct is taken whether or not that
                    // type is marked [Serializable], while Unity skips such a field unless its
                    // type carries the attribute.
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(NativeNameAttribute), false)) yield return f;
                }
            }
        }

        /// <summary>The name a field is serialized under: an engine value type's native name (Rect's x, y, width, height).</summary>
        internal static string SerializedName(FieldInfo f) => f.GetCustomAttribute<NativeNameAttribute>()?.Name ?? f.Name;

        static void Populate(object obj, JsonElement element)
        {
            if (element.ValueKind != JsonValueKind.Object) return;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                if (!element.TryGetProperty(SerializedName(f), out JsonElement value)) continue;
                try
                {
                    object current = f.GetValue(obj);
                    f.SetValue(obj, Read(value, f.FieldType, current));
                }
                catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException)
                {
                    // a value that does not fit the field keeps the field's value, as the engine does
                }
            }
        }

        internal static object Read(JsonElement value, Type type, object current)
        {
            if (type == typeof(string)) return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ValueKind == JsonValueKind.Null ? null : value.GetRawText();
            if (type == typeof(bool)) return value.ValueKind == JsonValueKind.True || (value.ValueKind == JsonValueKind.Number && value.GetDouble() != 0);
            if (type.IsEnum)
                return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString()) : Enum.ToObject(type, value.GetInt64());
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(value.ValueKind == JsonValueKind.String ? double.Parse(value.GetString(), CultureInfo.InvariantCulture) : value.GetDouble(), type, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(type)) return current;
            // Arrays and lists are read at any depth, and WriteValue writes them the same way, so
            // an array of arrays or a list of lists round-trips in this stub, while Unity
            // serializes neither.
            if (type.IsArray)
            {
                if (value.ValueKind != JsonValueKind.Array) return current;
                Type et = type.GetElementType();
                var arr = Array.CreateInstance(et, value.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in value.EnumerateArray()) arr.SetValue(Read(item, et, null), i++);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (value.ValueKind != JsonValueKind.Array) return current;
                Type et = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in value.EnumerateArray()) list.Add(Read(item, et, null));
                return list;
            }
            if (value.ValueKind != JsonValueKind.Object) return current;
            object target = current ?? (type.IsValueType ? Activator.CreateInstance(type) : Activator.CreateInstance(type, true));
            Populate(target, value);
            return target;
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                w.WritePropertyName(SerializedName(f));
                WriteValue(w, f.GetValue(obj), f.FieldType);
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object value, Type type)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (type == typeof(float)) { w.WriteNumberValue((float)value); return; }
            if (type == typeof(double)) { w.WriteNumberValue((double)value); return; }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            if (value is IList list && (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))))
            {
                Type et = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                foreach (object item in list) WriteValue(w, item, et);
                w.WriteEndArray();
                return;
            }
            if (value == null)
            {
                if (type.IsArray || type.IsGenericType) { w.WriteStartArray(); w.WriteEndArray(); }
                else { w.WriteStartObject(); w.WriteEndObject(); }
                return;
            }
            WriteObject(w, value);
        }
    }
}

namespace UnityEngine.Bindings
{
    /// <summary>The name under which the engine serializes a field of its own types.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class NativeNameAttribute : Attribute
    {
        public NativeNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
