// Stand-in for what Unity's Object.Instantiate does: clones an object (a whole GameObject hierarchy) and points references inside it at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Dictionary<(Type, Type), FieldInfo[]> s_Fields = new Dictionary<(Type, Type), FieldInfo[]>();

        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
            if (source == null)
            {
                // An asset (material, scriptable object...): a copy of its fields.
                object copy = CreateBlank(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, typeof(Object), map);
                ((Object)copy).name = original.name + "(Clone)";
                return (Object)copy;
            }
            EngineLoop.s_DeferDepth++;
            try
            {
                var components = new List<Component>();
                GameObject root = CloneTree(source, null, map, components);
                // Every clone exists before any field is copied, so references inside the hierarchy find their clones.
                foreach (Component c in components) CopyFields(c, map[c], typeof(Component), map);
                root.name = source.name + "(Clone)";
                root.transform.position = place ? position : source.transform.position;
                root.transform.rotation = place ? rotation : source.transform.rotation;
                return (Object)map[original];
            }
            finally
            {
                EngineLoop.EndDefer();
            }
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map, List<Component> components)
        {
            var go = new GameObject(source.name);
            if (source.transform is RectTransform) go.AddComponent<RectTransform>();
            go.m_Active = source.m_Active;
            go.tag = source.tag;
            map[source] = go;
            if ((object)parent != null)
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            foreach (Component c in source.m_Components.ToArray())
            {
                Component copy = c is Transform ? go.transform : go.AddComponentInternal(c.GetType());
                map[c] = copy;
                components.Add(c);
            }
            foreach (Transform child in source.transform.m_Children.ToArray())
                CloneTree(child.m_GameObject, go.transform, map, components);
            return go;
        }

        static object CreateBlank(Type t)
        {
            object o = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            if (o is Object obj && obj.m_InstanceID == 0) obj.m_InstanceID = new Object().m_InstanceID;
            return o;
        }

        // Engine types copy all their fields; the game's types copy the fields Unity serializes.
        static void CopyFields(object from, object to, Type stopAt, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in FieldsOf(from.GetType(), stopAt))
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static FieldInfo[] FieldsOf(Type type, Type stopAt)
        {
            if (s_Fields.TryGetValue((type, stopAt), out FieldInfo[] cached)) return cached;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != stopAt && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = t.Assembly == s_Engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) continue;
                    if (!engine && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serialized(f.FieldType)))
                        continue;
                    list.Add(f);
                }
            }
            return s_Fields[(type, stopAt)] = list.ToArray();
        }

        static bool IsSystem(Type t) => t.Assembly == typeof(object).Assembly || (t.Namespace ?? "").StartsWith("System");

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // The field types Unity serializes: simple values, Object references, engine structs and classes,
        // [Serializable] types of the game, and arrays or lists of these.
        static bool Serialized(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializedElement(t.GetElementType());
            if (IsList(t)) return SerializedElement(t.GetGenericArguments()[0]);
            return SerializedElement(t);
        }

        static bool SerializedElement(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || IsList(t) || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t) || IsSystem(t)) return false;
            return t.Assembly == s_Engine || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object clone) ? clone : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate || value is Type) return value;
            if (t.IsValueType)
            {
                // value is already a boxed copy; its own references are pointed at the clones.
                if (!IsSystem(t) && t.Assembly != s_Engine) CopyFields(value, value, typeof(object), map);
                return value;
            }
            // Here a plain class instance reached twice in the hierarchy is copied once, and both
            // fields of the clone share that copy. Unity's serialization copies such instances by
            // value, so each field of the clone gets its own copy.
            if (map.TryGetValue(value, out object done)) return done;
            if (value is Array array)
            {
                if (array.Rank != 1) return array.Clone();
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in list) copy.Add(Copy(item, map));
                return copy;
            }
            if (value is IDictionary dict && t.IsGenericType)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry e in dict) copy[Copy(e.Key, map)] = Copy(e.Value, map);
                return copy;
            }
            if (IsSystem(t)) return value;
            object deep = CreateBlank(t);
            map[value] = deep;
            CopyFields(value, deep, typeof(object), map);
            return deep;
        }
    }
}
