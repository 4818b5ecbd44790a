// Stand-in for Unity's JsonUtility: reflection-based JSON for the serializable fields of the game's save classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Follows Unity's serializer rules: instance fields that are public or marked [SerializeField], not
    /// [NonSerialized] or readonly; base class fields first; properties never. Field types are those the game
    /// saves: int, bool, string and one-dimensional arrays of them; fields of other types are skipped.
    /// Null strings write "", null arrays [].
    /// </summary>
    public static class JsonUtility
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Unity gives "" for null.</summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            var sb = new StringBuilder("{");
            bool any = false;
            foreach (FieldInfo f in SerializedFields(obj.GetType()))
            {
                sb.Append(any ? "," : "");
                any = true;
                JsonText.Quote(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.GetValue(obj), f.FieldType);
            }
            return sb.Append('}').ToString();
        }

        /// <summary>
        /// Null or "" gives null (default(T) for structs), as in Unity; callers in the game check for empty text
        /// first. Malformed JSON, or JSON whose root is not an object, throws ArgumentException.
        /// Missing keys and values of the wrong kind keep the field's default.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            if (!(JsonText.Parse(json) is Dictionary<string, object> map)) throw new ArgumentException("JSON must represent an object type.");
            object target = Activator.CreateInstance(typeof(T), true);
            foreach (FieldInfo f in SerializedFields(typeof(T)))
                if (map.TryGetValue(f.Name, out object value) && TryConvert(value, f.FieldType, out object converted))
                    f.SetValue(target, converted);
            return (T)target;
        }

        /// <summary>The serialized fields of a type, base class fields first.</summary>
        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            var chain = new List<Type>();
            for (Type c = type; c != null && c != typeof(object); c = c.BaseType) chain.Insert(0, c);
            var fields = new List<FieldInfo>();
            foreach (Type c in chain)
            {
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    Type t = f.FieldType.IsArray && f.FieldType.GetArrayRank() == 1 ? f.FieldType.GetElementType() : f.FieldType;
                    if (t == typeof(int) || t == typeof(bool) || t == typeof(string)) fields.Add(f);
                }
            }
            return fieldCache[type] = fields.ToArray();
        }

        static void WriteValue(StringBuilder sb, object v, Type t)
        {
            if (t == typeof(string)) JsonText.Quote(sb, (string)v ?? "");
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(int)) sb.Append(((int)v).ToString(CultureInfo.InvariantCulture));
            else
            {
                var items = (Array)v;
                sb.Append('[');
                for (int i = 0; i < (items?.Length ?? 0); i++)
                {
                    if (i > 0) sb.Append(',');
                    WriteValue(sb, items.GetValue(i), t.GetElementType());
                }
                sb.Append(']');
            }
        }

        static bool TryConvert(object json, Type t, out object value)
        {
            value = null;
            if (t == typeof(string)) { value = json as string; return value != null; }
            if (t == typeof(bool)) { if (json is bool b) { value = b; return true; } return false; }
            if (t == typeof(int))
            {
                if (!(json is JsonNumber n) || !int.TryParse(n.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out int i)) return false;
                value = i;
                return true;
            }
            if (!(json is List<object> items)) return false;
            Type element = t.GetElementType();
            Array array = Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++)
                array.SetValue(TryConvert(items[i], element, out object item) ? item : element == typeof(string) ? "" : Activator.CreateInstance(element), i);
            value = array;
            return true;
        }
    }
}
