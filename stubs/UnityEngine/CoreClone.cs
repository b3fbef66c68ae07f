// Stand-in for UnityEngine's Object.Instantiate (Unity engine; not rebuilt here): clones a whole hierarchy with
// every component, copying the fields Unity serializes (public or [SerializeField], not readonly or [NonSerialized],
// in game classes; every field not marked [NonSerialized] in stand-in classes) and remapping references that point
// inside the cloned hierarchy; arrays, List<T> and [Serializable] classes and structs are copied deeply. Delegates
// (runtime event listeners) and other unserializable values keep the clone's own initial value. The clone goes into
// its parent's scene (or the active one), and then its lifecycle runs if it is active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly object Skip = new();
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

        public static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is not GameObject && original is not Component)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy._name = original._name + "(Clone)";
                return (T)copy;
            }

            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clone = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
            clone._name = source._name + "(Clone)";

            var scene = parent != null ? parent.gameObject.scene : Scenes.SceneForNewObject();
            foreach (var go in GameObject.Hierarchy(clone, false)) go.scene = scene;
            if (parent != null)
            {
                clone.transform._parent = parent;
                parent._children.Add(clone.transform);
            }
            else scene.roots.Add(clone);
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            if (clone.Live) Lifecycle.Activate(clone);
            return (T)map[original];
        }

        // New objects and components (field initializers run), outside every scene, mirroring the source hierarchy.
        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source._name, null) { _activeSelf = source._activeSelf };
            map[source] = go;
            foreach (var c in source.components)
            {
                Component copy;
                if (c is Transform)
                {
                    if (c.GetType() != typeof(Transform)) go.AddComponent(c.GetType());
                    copy = go.transform;
                }
                else
                {
                    copy = (Component)New(c.GetType());
                    copy._gameObject = go;
                    go.components.Add(copy);
                }
                map[c] = copy;
            }
            foreach (var child in source.transform._children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.transform._parent = go.transform;
                go.transform._children.Add(childClone.transform);
            }
            return go;
        }

        static object New(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        public static T WithEmptyCollections<T>(T obj)
        {
            foreach (var f in SerializedFields(obj.GetType()))
                if (f.GetValue(obj) == null && (f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)))
                    f.SetValue(obj, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
            return obj;
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                bool stub = t.Assembly == stubs;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    if (!stub && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                    list.Add(f);
                }
            }
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                var value = CopyValue(f.GetValue(source), map, depth);
                if (value != Skip) f.SetValue(target, value);
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // A null field stays null in the clone here, whereas Unity's serializer has no null
            // for serialized arrays, lists or [Serializable] class fields, so after Instantiate in
            // Unity they come back empty or as new default instances.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (depth > 10 || value is Delegate) return Skip;
            if (type.IsArray)
            {
                if (type.GetArrayRank() != 1) return Skip;
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    var item = CopyValue(array.GetValue(i), map, depth + 1);
                    if (item == Skip) return Skip;
                    copy.SetValue(item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var element in (IList)value)
                {
                    var item = CopyValue(element, map, depth + 1);
                    if (item == Skip) return Skip;
                    copy.Add(item);
                }
                return copy;
            }
            if (type.IsValueType)
            {
                var copy = RuntimeHelpers.GetObjectValue(value);   // a new box holding a copy
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            bool framework = type.Assembly == typeof(object).Assembly || (type.Namespace ?? "").StartsWith("System");
            if (framework || !(type.Assembly == stubs || type.IsDefined(typeof(SerializableAttribute), false))) return Skip;
            var instance = New(type);
            CopyFields(value, instance, map, depth + 1);
            return instance;
        }
    }
}
