// Stand-in for the Unity engine's serializer, the host's part: fills the null fields it would serialize, and copies serialized fields for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Fields Unity would serialize: public or [SerializeField], not static, const, readonly or [NonSerialized].
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false))));
            // the stand-ins' own public fields count too (e.g. a stand-in component's Inspector fields)
            if (type.Assembly == typeof(Object).Assembly || list.Count == 0)
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    if (t.Assembly == typeof(Object).Assembly)
                        list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly).Where(f => !f.IsInitOnly && !f.IsNotSerialized));
            return fieldCache[type] = list.Distinct().ToArray();
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null;

        internal static void FillDefaults(object obj) => Fill(obj, 0);

        static void Fill(object obj, int depth)
        {
            // Nesting stops after 7 levels here, while Unity's serializer allows 10.
            if (depth > 7) return;
            foreach (var f in SerializedFields(obj.GetType()))
            {
                var current = f.GetValue(obj);
                if (current != null)
                {
                    if (depth >= 7) continue;
                    if (IsSerializableClass(f.FieldType)) Fill(current, depth + 1);
                    else if (current is IList items && !(current is string))
                        foreach (var item in items) if (item != null && IsSerializableClass(item.GetType())) Fill(item, depth + 1);
                    continue;
                }
                var v = DefaultFor(f.FieldType, depth);
                if (v != null) f.SetValue(obj, v);
            }
        }

        static object DefaultFor(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray && t.GetArrayRank() == 1) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            if (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) return Activator.CreateInstance(t, true);
            // A null field of a [Serializable] class type gets a new instance here even when it is
            // marked [SerializeReference]; Unity leaves a null [SerializeReference] field null.
            if (IsSerializableClass(t) && depth < 7)
            {
                var v = Activator.CreateInstance(t);
                Fill(v, depth + 1);
                return v;
            }
            return null;
        }

        internal static object ShallowClone(object o) =>
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);

        // Copies the serialized fields of src into dst, pointing references inside the cloned hierarchy at their clones.
        internal static void CopySerialized(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
        }

        static object CopyValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (v is UnityEventBase e) return e.HostClone();
            if (depth > 7) return v;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            // Each [Serializable] object reached is cloned separately, so two fields that share
            // one [SerializeReference] instance end up with separate copies; Unity keeps such
            // shared references shared within an object.
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
            {
                var c = ShallowClone(v);
                foreach (var f in SerializedFields(t)) f.SetValue(c, CopyValue(f.GetValue(v), map, depth + 1));
                return c;
            }
            return v;
        }
    }
}
