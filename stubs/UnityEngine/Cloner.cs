// Stand-in for the engine's Instantiate: clones a whole object tree with its components. Serialized
// fields (public or [SerializeField], not readonly) are copied, lists and [Serializable] classes deep;
// references into the cloned tree point at the clone's own parts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    static class Cloner
    {
        static readonly object Skip = new object();

        public static T Clone<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                // Unity's Instantiate also copies other objects, such as a ScriptableObject, but
                // this stub throws for anything that is not a GameObject or a Component.
                throw new ArgumentException("Instantiate takes a GameObject or a Component");
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject cloneRoot = CloneTree(sourceRoot, null, map);
            cloneRoot.name = sourceRoot.name + "(Clone)";
            cloneRoot.sourcePrefab = sourceRoot.isAsset ? sourceRoot : sourceRoot.sourcePrefab;
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(pair.Key is Transform))
                {
                    CopyFields(from, pair.Value, map, 0);
                }
            }
            cloneRoot.transform.localPosition = sourceRoot.transform.position;
            if (parent != null)
            {
                cloneRoot.transform.SetParent(parent, worldPositionStays);
                if (!worldPositionStays)
                {
                    cloneRoot.transform.localPosition = sourceRoot.transform.localPosition;
                }
            }
            else
            {
                EngineLoop.AddRoot(cloneRoot);
            }
            cloneRoot.isAsset = false;
            if (cloneRoot.activeInHierarchy)
            {
                EngineLoop.Activate(cloneRoot);
            }
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name);
            clone.isAsset = true;
            EngineLoop.RemoveRoot(clone);
            clone.tag = source.tag;
            if (!source.activeSelf)
            {
                clone.SetActive(false);
            }
            map[source] = clone;
            map[source.transform] = clone.transform;
            CopyTransform(source.transform, clone.transform);
            if (parent != null)
            {
                clone.transform.parentTransform = parent;
                parent.children.Add(clone.transform);
            }
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component copy = (Component)Activator.CreateInstance(c.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                if (copy is Behaviour b)
                {
                    b.enabled = ((Behaviour)c).enabled;
                    EngineLoop.Register(b);
                }
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                if (!child.destroyed)
                {
                    CloneTree(child.gameObject, clone.transform, map);
                }
            }
            return clone;
        }

        static void CopyTransform(Transform from, Transform to)
        {
            to.localPosition = from.localPosition;
            to.rotation = from.rotation;
            to.localScale = from.localScale;
            if (from is RectTransform rf && to is RectTransform rt)
            {
                rt.sizeDelta = rf.sizeDelta;
                rt.pivot = rf.pivot;
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
            {
                return false;
            }
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object copy = IsSerialized(f) ? CopyValue(f.GetValue(from), f.FieldType, map, depth) : Skip;
                    if (copy != Skip)
                    {
                        f.SetValue(to, copy);
                    }
                }
            }
        }

        static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a [Serializable] class type stays null here, while Unity's
            // serializer fills it with a new instance.
            if (value == null || depth > 10)
            {
                return value;
            }
            Type type = value.GetType();
            // Any struct is copied whole here, private fields included, whereas Unity's copy
            // carries only a struct's serialized fields.
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType)
            {
                return value;
            }
            if (value is Object obj)
            {
                return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object item = CopyValue(array.GetValue(i), type.GetElementType(), map, depth + 1);
                    copy.SetValue(item == Skip ? null : item, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object itemCopy = CopyValue(item, type.GetGenericArguments()[0], map, depth + 1);
                    copy.Add(itemCopy == Skip ? null : itemCopy);
                }
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
                ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
                if (ctor != null)
                {
                    copy = ctor.Invoke(null);
                }
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return Skip;
        }
    }
}
