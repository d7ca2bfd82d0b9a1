/*
 * Turns the data files under the Resources folder beside the executable into live objects by
 * reflection. Read and List find and parse the files, and LoadAsset creates an Object, fills it
 * through Overwrite and registers it. Overwrite matches each JSON key to a field or writable
 * property with Member, then converts the value with Value, which recurses into arrays, lists,
 * nested plain objects and prefab trees. Prefab builds a tree in three passes: every GameObject,
 * then every component, then all fields. That order lets Reference resolve "/..." paths to any
 * object in the tree, even one declared later. Only Prefab supplies a Tree; every other caller
 * passes null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RollerCoaster.Host
{
    // Reads the game's data files in src/Resources: plain JSON of the serialized fields of a class, in the form
    // Unity's JsonUtility writes (vectors as {"x":..,"y":..,"z":..}, enums as numbers). A field that holds a
    // GameObject may hold a prefab tree: {"name", "tag", "active", "position", "euler", "scale",
    // "components": [{"type": "Namespace.Class", field: value...}], "children": [tree...]}. Inside a tree a
    // string "/" or "/Child/Grandchild" points at an object of the same tree (a component of the field's type
    // on it); any other string names an asset for Resources.Load, or a blank placeholder where there is none.
    public static class JsonFields
    {
        /// <summary>
        /// Public and writable, so the data root can be moved before the first Read or List; by
        /// default it is the Resources folder next to the running program.
        /// </summary>
        public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Searched in this order, so a short name that exists in both assemblies resolves to the
        /// game's type.
        /// </summary>
        static readonly Assembly[] assemblies = { typeof(Rollercoaster.Level).Assembly, typeof(GameObject).Assembly };

        public static JsonElement Read(string resourcePath)
        {
            // The root is cloned because the document is disposed when the using block ends, and
            // the clone stays valid after that; a missing file throws from File.ReadAllText.
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(Path.Combine(ResourcesFolder, resourcePath + ".json"))))
                return doc.RootElement.Clone();
        }

        public static IEnumerable<string> List(string folder)
        {
            string dir = Path.Combine(ResourcesFolder, folder);
            // A missing folder yields no names, so registering levels or pieces from it simply
            // registers nothing.
            if (!Directory.Exists(dir))
                return new string[0];
            // Ordinal sorting gives the same order on every file system and culture; for example
            // "Level1", "Level10", "Level2", because '0' sorts before '2'.
            return Directory.GetFiles(dir, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal);
        }

        // A ScriptableObject (or any Object) read from a data file and registered where Resources.Load finds it
        public static T LoadAsset<T>(string resourcePath) where T : Object, new()
        {
            T asset = new T();
            // The asset takes the last path segment as its name: "SpecialPieces/Loop" is named
            // "Loop".
            asset.name = Path.GetFileName(resourcePath);
            // No tree here, so a "/..." reference string is only valid inside a prefab tree, not
            // at the top level of an asset file.
            Overwrite(asset, Read(resourcePath), null);
            Resources.Register(resourcePath, asset);
            return asset;
        }

        public static Type FindType(string name)
        {
            foreach (Assembly a in assemblies)
            {
                // Tries the full name first, then any type whose simple name matches; if two
                // namespaces share that name, the first one in the assembly's type list wins.
                Type t = a.GetType(name) ?? a.GetTypes().FirstOrDefault(x => x.Name == name);
                if (t != null)
                    return t;
            }
            throw new ArgumentException("unknown type " + name);
        }

        public static void Overwrite(object target, JsonElement json, Tree tree)
        {
            foreach (JsonProperty p in json.EnumerateObject())
            {
                // In a component's JSON, "type" names the class that Prefab adds, not a field to
                // set.
                if (p.NameEquals("type"))
                    continue;
                // Keys must match member names exactly, and an unknown key throws instead of being
                // skipped, so a misspelled key stops loading.
                MemberInfo member = Member(target.GetType(), p.Name);
                if (member is FieldInfo f)
                    f.SetValue(target, Value(f.FieldType, p.Value, tree));
                else if (member is PropertyInfo pr)
                    pr.SetValue(target, Value(pr.PropertyType, p.Value, tree));
                else
                    throw new ArgumentException(target.GetType().Name + " has no field " + p.Name);
            }
        }

        static MemberInfo Member(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Each base type is searched with DeclaredOnly, because a lookup on the derived type
            // does not return private fields declared in a base class. At each level a field wins
            // over a property, and a read-only property is passed over so the search goes on to
            // the base.
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags | BindingFlags.DeclaredOnly);
                if (f != null)
                    return f;
                PropertyInfo p = t.GetProperty(name, flags | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite)
                    return p;
            }
            return null;
        }

        public static object Value(Type type, JsonElement json, Tree tree)
        {
            if (json.ValueKind == JsonValueKind.Null)
                return null;
            if (type == typeof(string))
                return json.GetString();
            if (type == typeof(bool))
                return json.GetBoolean();
            // Enums accept either a member name or a number; 2 becomes whichever member has the
            // value 2.
            if (type.IsEnum)
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString()) : Enum.ToObject(type, json.GetInt32());
            // Numbers are read as double and then converted, so a fractional value in an int field
            // is rounded to the nearest even integer: 2.5 gives 2 and 3.5 gives 4.
            if (type.IsPrimitive)
                return Convert.ChangeType(json.GetDouble(), type);
            // Only a JSON object becomes a new prefab; a string in a GameObject field is handled
            // as a reference below.
            if (type == typeof(GameObject) && json.ValueKind == JsonValueKind.Object)
                return Prefab(json);
            if (typeof(Object).IsAssignableFrom(type))
                return Reference(type, json.GetString(), tree);
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, json.GetArrayLength());
                int i = 0;
                foreach (JsonElement e in json.EnumerateArray())
                    array.SetValue(Value(element, e, tree), i++);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement e in json.EnumerateArray())
                    list.Add(Value(type.GetGenericArguments()[0], e, tree));
                return list;
            }
            // Everything else, such as Vector3 or a serializable class, is created even without a
            // public constructor and then filled key by key. A struct is filled inside its box, so
            // {"x":1,"y":2,"z":3} sets all three fields of the returned value.
            object value = Activator.CreateInstance(type, true);
            Overwrite(value, json, tree);
            return value;
        }

        static Object Reference(Type type, string path, Tree tree)
        {
            // "/" alone is the tree's root, because splitting it leaves no parts. The object found
            // must carry a component of the field's type, or First throws.
            if (path.StartsWith("/"))
            {
                GameObject go = tree.Find(path);
                if (type == typeof(GameObject))
                    return go;
                if (type == typeof(Transform))
                    return go.transform;
                return go.GetComponents<Component>().First(c => type.IsInstanceOfType(c));
            }
            Object asset = Resources.Load(path, type);
            if (asset == null)
            {
                // When nothing is registered at that path, a blank object of the field's type is
                // made, named after the last segment and registered under the same path, the same
                // way LoadAsset registers its assets.
                asset = (Object)Activator.CreateInstance(type, true);
                asset.name = Path.GetFileName(path);
                Resources.Register(path, asset);
            }
            return asset;
        }

        // The objects of one prefab tree, by path from its root
        public class Tree
        {
            public GameObject root;

            public GameObject Find(string path)
            {
                Transform t = root.transform;
                // Each segment steps one level down through direct children: "/Arm/Hand" goes from
                // the root to Arm, then to Hand.
                foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                    t = t.FindChild(part);
                return t.gameObject;
            }
        }

        // A prefab: an asset GameObject tree, built whole before its fields are set so that they can point inside it
        public static GameObject Prefab(JsonElement json)
        {
            Tree tree = new Tree();
            List<(GameObject, JsonElement)> objects = new List<(GameObject, JsonElement)>();
            tree.root = Objects(json, null, objects);
            EngineLoop.Asset(tree.root);
            List<(Component, JsonElement)> components = new List<(Component, JsonElement)>();
            // Components are added in pre-order tree order, and only after every object exists, so
            // each one gets a live GameObject.
            foreach ((GameObject go, JsonElement j) in objects)
                if (j.TryGetProperty("components", out JsonElement list))
                    foreach (JsonElement c in list.EnumerateArray())
                        components.Add((go.AddComponent(FindType(c.GetProperty("type").GetString())), c));
            // Fields are set only after every component exists, so a reference to a component
            // declared later in the JSON still resolves.
            foreach ((Component c, JsonElement j) in components)
                Overwrite(c, j, tree);
            // The active state is applied last, once every component and field is in place.
            foreach ((GameObject go, JsonElement j) in objects)
                if (j.TryGetProperty("active", out JsonElement active))
                    go.SetActive(active.GetBoolean());
            return tree.root;
        }

        static GameObject Objects(JsonElement json, Transform parent, List<(GameObject, JsonElement)> objects)
        {
            GameObject go = new GameObject(json.TryGetProperty("name", out JsonElement name) ? name.GetString() : "GameObject");
            // Passing false keeps the values given below local to the parent instead of the world.
            if (parent != null)
                go.transform.SetParent(parent, false);
            if (json.TryGetProperty("tag", out JsonElement tag))
                go.tag = tag.GetString();
            if (json.TryGetProperty("position", out JsonElement position))
                go.transform.localPosition = (Vector3)Value(typeof(Vector3), position, null);
            if (json.TryGetProperty("euler", out JsonElement euler))
                go.transform.localRotation = Quaternion.Euler((Vector3)Value(typeof(Vector3), euler, null));
            if (json.TryGetProperty("scale", out JsonElement scale))
                go.transform.localScale = (Vector3)Value(typeof(Vector3), scale, null);
            // Each object is recorded before its children, so the list runs parent first. Prefab's
            // component and field passes follow this order.
            objects.Add((go, json));
            if (json.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray())
                    Objects(child, go.transform, objects);
            return go;
        }
    }
}
