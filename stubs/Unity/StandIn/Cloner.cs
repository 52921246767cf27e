// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Instantiate: a new GameObject tree with new components of the same types. Game scripts get their
    /// public and [SerializeField] fields copied; the stand-in's own engine/UI components (namespaces UnityEngine*,
    /// TMPro) get every field not marked [NonSerialized]. Copied: values, strings, Unity objects (references to objects
    /// inside the original tree point to the clones), lists, arrays and [Serializable] classes (deep). Delegates and
    /// other class references are not copied: the clone keeps what its constructor set.
    /// </summary>
    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays)
        {
            if (ReferenceEquals(original, null) || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null) sourceGo = sourceComponent.gameObjectRef;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(new RefComparer());
            if (sourceGo == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map, true);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            GameObject root = CloneTree(sourceGo, map);
            root.name = sourceGo.name + "(Clone)";
            Engine.roots.Remove(root);
            root.isAssetRoot = true;
            foreach (KeyValuePair<Object, Object> p in new List<KeyValuePair<Object, Object>>(map))
            {
                if (p.Key is Component && !(p.Key is Transform)) CopyFields(p.Key, p.Value, map, IsEngineType(p.Key.GetType()));
            }

            Transform t = root.transformRef;
            root.isAssetRoot = false;
            t.parentRef = null;
            if (parent != null)
            {
                t.parentRef = parent;
                parent.children.Add(t);
                if (worldStays)
                {
                    // Only the world position is carried over here. Unity's
                    // instantiateInWorldSpace also keeps the original's world rotation, while in
                    // this stub the clone keeps the original's local rotation and scale under the
                    // new parent.
                    t.position = sourceGo.transformRef.position;
                }
            }
            else
            {
                Engine.roots.Add(root);
                // Only the world position of a child original is restored here. Unity also gives
                // the clone the original's world rotation, while this stub leaves the local
                // rotation and scale copied from the child as they are.
                if (sourceGo.transformRef.parentRef != null) t.position = sourceGo.transformRef.position;
            }
            if (root.activeInHierarchy) Engine.Refresh(root);
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            bool rect = src.transformRef is RectTransform;
            GameObject go = rect ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            Engine.roots.Remove(go);
            go.isAssetRoot = true;
            go.activeSelfFlag = src.activeSelfFlag;
            go.layer = src.layer;
            go.tag = src.tag;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            Transform st = src.transformRef;
            Transform dt = go.transformRef;
            map[st] = dt;
            CopyFields(st, dt, map, true);
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = Engine.CreateComponent(go, c.GetType());
                Behaviour b = c as Behaviour;
                if (b != null) ((Behaviour)copy).enabledFlag = b.enabledFlag;
                map[c] = copy;
            }
            foreach (Transform child in st.children)
            {
                GameObject cc = CloneTree(child.gameObjectRef, map);
                cc.isAssetRoot = false;
                cc.transformRef.parentRef = dt;
                dt.children.Add(cc.transformRef);
            }
            return go;
        }

        private static bool IsEngineType(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns == "UnityEngine" || ns.StartsWith("UnityEngine.", StringComparison.Ordinal) || ns == "TMPro";
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    yield return f;
                }
            }
        }

        private static bool Serialized(FieldInfo f, bool engine)
        {
#pragma warning disable SYSLIB0050
            if ((f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
#pragma warning restore SYSLIB0050
            if (f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component) || f.DeclaringType == typeof(Behaviour)
                || f.DeclaringType == typeof(MonoBehaviour)) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (engine) return true;
            if (f.IsInitOnly || f.IsLiteral) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool engine)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                bool eng = engine || IsEngineType(f.DeclaringType);
                if (!Serialized(f, eng)) continue;
                object value = CopyValue(f.GetValue(src), map, eng, 0);
                if (!ReferenceEquals(value, Skip)) f.SetValue(dst, value);
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
        {
            if (v == null) return null;
            Object o = v as Object;
            if (o != null)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = v.GetType();
            // Every struct is returned as it is, including structs without [Serializable], which
            // Unity would leave at their default in the clone. Unity object references inside a
            // struct are not remapped to the clones either, so they still point into the original
            // tree.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (depth > 10) return Skip;
            Array arr = v as Array;
            if (arr != null)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    object value = CopyValue(arr.GetValue(i), map, engine, depth + 1);
                    copy.SetValue(ReferenceEquals(value, Skip) ? arr.GetValue(i) : value, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    object value = CopyValue(e, map, engine, depth + 1);
                    list.Add(ReferenceEquals(value, Skip) ? e : value);
                }
                return list;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t))
            {
                object copy;
                try
                {
                    // The copy takes the value's runtime type. Unity's serializer uses the field's
                    // declared type, so a subclass instance in a base-class field comes back as
                    // the base class in Unity but keeps its subclass here.
                    copy = Activator.CreateInstance(t, true);
                }
                catch (MissingMethodException)
                {
                    copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                }
                bool eng = engine || IsEngineType(t);
                foreach (FieldInfo f in Fields(t))
                {
                    if (!Serialized(f, eng)) continue;
                    object value = CopyValue(f.GetValue(v), map, eng, depth + 1);
                    if (!ReferenceEquals(value, Skip)) f.SetValue(copy, value);
                }
                return copy;
            }
            return Skip;
        }

        /// <summary>A value Unity would not serialize (in a field: the clone keeps what its constructor set; in a list: shared).</summary>
        private static readonly object Skip = new object();

        private sealed class RefComparer : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(Object o)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
            }
        }
    }
}
