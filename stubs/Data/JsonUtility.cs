// Stand-in for Unity's JsonUtility: reflection-based JSON for the serializable fields of plain classes and structs.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Follows Unity's serializer rules: instance fields that are public or marked [SerializeField], not
    /// [NonSerialized], static, const or readonly; base class fields first; properties never. Field types:
    /// primitives, string, enums (as their number), one-level T[] / List&lt;T&gt;, [Serializable] classes and
    /// structs (the stand-in's own structs such as Vector3 and Color count as serializable). Other field
    /// types, including UnityEngine.Object references, are skipped. Null strings write "", null arrays [],
    /// null nested classes an object of defaults. Nesting of class fields stops after 10 levels.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxClassDepth = 10;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        /// <summary>Unity gives "" for null and "{}" for values that are not an object (primitives, strings, arrays).</summary>
        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (IsScalar(t) || ElementType(t) != null || t.IsPointer || typeof(Delegate).IsAssignableFrom(t)) return "{}";
            var sb = new StringBuilder();
            WriteObject(sb, obj, t, 0);
            return sb.ToString();
        }

        /// <summary>
        /// Null or "" gives null (default(T) for structs), as in Unity; callers in the game check for empty text
        /// first. Malformed JSON, or JSON whose root is not an object, throws ArgumentException.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            Type type = typeof(T);
            if (type.IsAbstract || type.IsInterface || typeof(UnityEngine.Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + "'.");
            if (IsScalar(type) || ElementType(type) != null)
                throw new ArgumentException("Cannot deserialize JSON to type '" + type.Name + "': it is not an object type.");
            object root = JsonText.Parse(json);
            if (!(root is Dictionary<string, object> map)) throw new ArgumentException("JSON must represent an object type.");
            return (T)ReadObject(map, type, null);
        }

        // ---- Field selection ----

        /// <summary>The serialized fields of a type, base class fields first (the stand-in's engine bases contribute none).</summary>
        internal static FieldInfo[] SerializedFields(Type type) => fieldCache.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (c.Assembly == typeof(JsonUtility).Assembly && typeof(UnityEngine.Object).IsAssignableFrom(c)) break;
                chain.Insert(0, c);
            }
            var fields = new List<FieldInfo>();
            foreach (Type c in chain)
            {
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (!IsSupported(f.FieldType, true)) continue;
                    fields.Add(f);
                }
            }
            return fields.ToArray();
        });

        static bool IsScalar(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        /// <summary>Element type of a one-dimensional array or List&lt;T&gt;, else null.</summary>
        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : typeof(void);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool IsSupported(Type t, bool allowCollection)
        {
            if (t.IsPrimitive) return t != typeof(IntPtr) && t != typeof(UIntPtr);
            if (t.IsEnum || t == typeof(string)) return true;
            Type element = ElementType(t);
            if (element != null) return allowCollection && element != typeof(void) && IsSupported(element, false);
            if (t.IsPointer || t.IsByRef || t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return false;
            if (typeof(UnityEngine.Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly || Nullable.GetUnderlyingType(t) != null) return false;
            if (t.Assembly == typeof(JsonUtility).Assembly && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object NewInstance(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);   // no parameterless constructor: fields start zeroed
        }

        // ---- Writing ----

        static void WriteObject(StringBuilder sb, object obj, Type t, int classDepth)
        {
            bool any = false;
            sb.Append('{');
            foreach (FieldInfo f in SerializedFields(t))
            {
                Type ft = f.FieldType, inner = ElementType(ft) ?? ft;
                if (!inner.IsValueType && inner != typeof(string) && classDepth >= MaxClassDepth) continue;
                sb.Append(any ? "," : "");
                any = true;
                JsonText.Quote(sb, f.Name);
                sb.Append(':');
                WriteValue(sb, f.GetValue(obj), ft, classDepth);
            }
            sb.Append('}');
        }

        static void WriteValue(StringBuilder sb, object v, Type t, int classDepth)
        {
            if (t == typeof(string)) { JsonText.Quote(sb, (string)v ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t == typeof(float)) { sb.Append(FormatReal(((float)v).ToString("R", CultureInfo.InvariantCulture))); return; }
            if (t == typeof(double)) { sb.Append(FormatReal(((double)v).ToString("R", CultureInfo.InvariantCulture))); return; }
            if (t == typeof(char)) { sb.Append(((int)(char)v).ToString(CultureInfo.InvariantCulture)); return; }
            if (t.IsEnum) v = Convert.ChangeType(v, Enum.GetUnderlyingType(t), CultureInfo.InvariantCulture);
            if (t.IsPrimitive || t.IsEnum) { sb.Append(((IFormattable)v).ToString(null, CultureInfo.InvariantCulture)); return; }
            Type element = ElementType(t);
            if (element != null)
            {
                var items = (IList)v;
                sb.Append('[');
                int count = items?.Count ?? 0;
                for (int i = 0; i < count; i++)
                {
                    if (i > 0) sb.Append(',');
                    WriteValue(sb, items[i], element, classDepth);
                }
                sb.Append(']');
                return;
            }
            if (v == null) v = NewInstance(t);
            WriteObject(sb, v, t, t.IsValueType ? classDepth : classDepth + 1);
        }

        /// <summary>Whole numbers get ".0" so a float reads as one (1 becomes 1.0).</summary>
        static string FormatReal(string text)
        {
            foreach (char c in text) if (c != '-' && !char.IsAsciiDigit(c)) return text;
            return text + ".0";
        }

        // ---- Reading ----

        /// <summary>Fills the fields named in the map; missing keys and values of the wrong kind keep the field's default.</summary>
        static object ReadObject(Dictionary<string, object> map, Type t, object target)
        {
            target ??= NewInstance(t);
            foreach (FieldInfo f in SerializedFields(t))
            {
                if (!map.TryGetValue(f.Name, out object json)) continue;
                if (TryConvert(json, f.FieldType, f.GetValue(target), out object value)) f.SetValue(target, value);
            }
            return target;
        }

        static bool TryConvert(object json, Type t, object existing, out object value)
        {
            value = null;
            if (t == typeof(string)) { value = json as string; return value != null; }
            if (t == typeof(bool)) { if (json is bool b) { value = b; return true; } return false; }
            if (t.IsPrimitive || t.IsEnum)
            {
                if (!(json is JsonNumber n)) return false;
                Type target = t.IsEnum ? Enum.GetUnderlyingType(t) : t == typeof(char) ? typeof(ushort) : t;
                if (!TryNumber(n.Text, target, out value)) return false;
                if (t.IsEnum) value = Enum.ToObject(t, value);
                else if (t == typeof(char)) value = (char)(ushort)value;
                return true;
            }
            Type element = ElementType(t);
            if (element != null)
            {
                if (!(json is List<object> items)) return false;
                IList list = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = TryConvert(items[i], element, null, out object converted) ? converted
                        : element.IsValueType ? Activator.CreateInstance(element) : element == typeof(string) ? "" : NewInstance(element);
                    if (t.IsArray) list[i] = item; else list.Add(item);
                }
                value = list;
                return true;
            }
            if (!(json is Dictionary<string, object> map)) return false;
            // Structs are filled in a boxed copy of the current value; classes reuse the instance their constructor made.
            value = ReadObject(map, t, existing);
            return true;
        }

        static bool TryNumber(string text, Type t, out object value)
        {
            value = null;
            var inv = CultureInfo.InvariantCulture;
            if (t == typeof(float)) { value = float.Parse(text, NumberStyles.Float, inv); return true; }
            if (t == typeof(double)) { value = double.Parse(text, NumberStyles.Float, inv); return true; }
            // Integers: exact text first; a fractional or exponent form is truncated if it fits.
            decimal d;
            if (long.TryParse(text, NumberStyles.AllowLeadingSign, inv, out long l)) d = l;
            else if (ulong.TryParse(text, NumberStyles.None, inv, out ulong ul)) d = ul;
            else if (!decimal.TryParse(text, NumberStyles.Float, inv, out d)) return false;
            d = decimal.Truncate(d);
            try { value = Convert.ChangeType(d, t, inv); return true; }
            catch (OverflowException) { return false; }
        }
    }
}
