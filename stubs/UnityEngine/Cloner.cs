// Stand-in for Unity's Object.Instantiate: a deep copy of a GameObject tree with its components'
// serialized field values; references into the copied tree point into the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Tuple<Vector3, Quaternion> placement)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = null;
            EngineLoop.BuildScene(() =>
            {
                copy = CopyTree(source, map);
                copy.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Transform from) CopyFields(from, (Component)pair.Value, map);
                if (placement != null)
                {
                    copy.transform.SetParent(parent, false);
                    copy.transform.position = placement.Item1;
                    copy.transform.rotation = placement.Item2;
                }
                else if (parent != null)
                {
                    if (worldPositionStays)
                    {
                        copy.transform.localPosition = source.transform.position;
                        copy.transform.localRotation = source.transform.rotation;
                    }
                    copy.transform.SetParent(parent, worldPositionStays);
                }
                else if (source.transform.parent != null)
                {
                    copy.transform.localPosition = source.transform.position;
                    copy.transform.localRotation = source.transform.rotation;
                    copy.transform.localScale = source.transform.lossyScale;
                }
            });
            return original is GameObject ? copy : (Object)map[original];
        }

        static Object CloneAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, CopyValue(f.GetValue(original), map, true));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map)
        {
            Type[] rect = source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0];
            var go = new GameObject(source.name, rect) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf) go.SetActive(false);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                go.AddComponentInternal(nc);
                map[c] = nc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map);
                childCopy.transform.SetParent(go.transform, false);
            }
            foreach (Component c in go.components.Skip(1)) EngineLoop.Added(c);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            bool engineType;
            for (Type t = from.GetType(); t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                engineType = t.Assembly == engine;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly && !engineType || t == typeof(Transform) && !f.Name.StartsWith("local")) continue;
                    if (!engineType && !IsSerialized(f)) continue;
                    if (f.IsInitOnly && f.FieldType.IsGenericType) { CopyInto(f.GetValue(from), f.GetValue(to), map); continue; }
                    if (f.IsInitOnly) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, engineType));
                }
            }
        }

        static void CopyInto(object from, object to, Dictionary<object, object> map)
        {
            if (from is IList src && to is IList dst)
            {
                dst.Clear();
                foreach (object o in src) dst.Add(CopyValue(o, map, true));
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.Assembly == engine && !typeof(Delegate).IsAssignableFrom(t)) return true;
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
        }

        static object CopyValue(object value, Dictionary<object, object> map, bool engineType)
        {
            // A null field of a serializable class stays null in the copy, whereas Unity's
            // serializer gives the copy a new default instance for it.
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum || value is Delegate) return value;
            // Through the map, two fields that share one plain object still share one copy. Unity
            // serializes such objects by value, so its copies would be separate objects.
            if (map.TryGetValue(value, out object mapped)) return mapped;
            if (value is Object) return value;
            Type t = value.GetType();
            if (t.IsValueType) return value;
            if (value is Array arr)
            {
                var copy = (Array)arr.Clone();
                map[value] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, engineType), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object o in list) copy.Add(CopyValue(o, map, engineType));
                return copy;
            }
            // Dictionaries nested inside copied objects are carried over here, but Unity's
            // serializer does not serialize Dictionary fields, so in Unity they would not reach
            // the copy.
            if (value is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) copy[e.Key] = CopyValue(e.Value, map, engineType);
                return copy;
            }
            if (!t.IsSerializable && t.Assembly != engine) return value;
            object obj = Activator.CreateInstance(t, true);
            map[value] = obj;
            // Every instance field of a nested serializable object is copied here, private and
            // NonSerialized ones included. Unity applies its public-or-SerializeField rule at
            // every depth, so such fields would be left at their defaults.
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly || engineType) f.SetValue(obj, CopyValue(f.GetValue(value), map, engineType));
            return obj;
        }
    }
}
