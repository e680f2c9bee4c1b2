// Stands in for Unity's serializer, as far as the scripts feel it: the empty values a new component's
// serialized fields get, the copies Instantiate makes, and the fields a ScriptableObject reads from JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    internal static class Serialized
    {
        /// <summary>
        /// Serialized fields: public or [SerializeField], not readonly or [NonSerialized], of a serializable type.
        /// Fields of the stand-ins' own types count in full (they hold what Unity keeps natively).
        /// </summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (t.Assembly == typeof(Object).Assembly
                        || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && CanSerialize(f.FieldType)))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool CanSerialize(Type t)
        {
            if (t.IsArray)
            {
                // Multi-dimensional arrays, arrays of arrays and lists of lists all pass this
                // check, though Unity does not serialize such nested collections.
                return CanSerialize(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return CanSerialize(t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.Namespace?.StartsWith("UnityEngine") == true || IsPlainClass(t) || (t.IsValueType && (t.Attributes & TypeAttributes.Serializable) != 0);
        }

        private static bool IsPlainClass(Type t) =>
            t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Object).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

        /// <summary>Gives null strings, lists, arrays and [Serializable] class fields their empty values.</summary>
        internal static void FillDefaults(object o, int depth)
        {
            // Nesting stops after eight levels here (depths 0 to 7), so deeper plain-class fields
            // stay null, while Unity's serializer allows ten levels.
            if (depth > 7)
            {
                return;
            }
            foreach (var f in Fields(o.GetType()).Where(f => f.DeclaringType.Assembly != typeof(Object).Assembly))
            {
                var t = f.FieldType;
                var value = f.GetValue(o);
                if (value == null)
                {
                    if (t == typeof(string))
                    {
                        value = "";
                    }
                    else if (t.IsArray)
                    {
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    }
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || IsPlainClass(t))
                    {
                        value = Activator.CreateInstance(t);
                    }
                    f.SetValue(o, value);
                }
                if (value != null && IsPlainClass(value.GetType()))
                {
                    FillDefaults(value, depth + 1);
                }
            }
        }

        /// <summary>Copies the serialized fields; references to objects in the map point at their copies.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                f.SetValue(to, Clone(f.GetValue(from), map));
            }
        }

        private static object Clone(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case string _:
                    return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                    {
                        array.SetValue(Clone(a.GetValue(i), map), i);
                    }
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                    {
                        newList.Add(Clone(item, map));
                    }
                    return newList;
                case IDictionary dict:
                    var newDict = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dict)
                    {
                        newDict[e.Key] = Clone(e.Value, map);
                    }
                    return newDict;
            }
            var type = value.GetType();
            if (type.IsValueType || !(IsPlainClass(type) || type.Assembly == typeof(Object).Assembly && type.GetConstructor(Type.EmptyTypes) != null))
            {
                return value;
            }
            var clone = Activator.CreateInstance(type);
            CopyFields(value, clone, map);
            return clone;
        }

        /// <summary>Lets Newtonsoft read and write exactly the serialized fields.</summary>
        internal sealed class Resolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Fields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = true;
                p.Writable = true;
                return p;
            }
        }
    }
}
