// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    /// <summary>Base of every engine object: name, destroy state and Unity's "== null after Destroy".</summary>
    public class Object
    {
        private static int nextInstanceId = 1;

        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool destroyQueued;
        [NonSerialized] private readonly int instanceId;
        [NonSerialized] private string objectName = "";

        public Object()
        {
            instanceId = nextInstanceId++;
        }

        public virtual string name
        {
            // This getter does not check whether the object was destroyed, so the stored name is
            // still returned after Destroy, whereas Unity throws MissingReferenceException when
            // name is read on a destroyed object.
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return CompareObjects(this, (Object)other);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        private static bool IsNullOrDestroyed(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        private static bool CompareObjects(Object a, Object b)
        {
            bool aNull = IsNullOrDestroyed(a);
            bool bNull = IsNullOrDestroyed(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            return CompareObjects(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !CompareObjects(a, b);
        }

        public static implicit operator bool(Object o)
        {
            return !IsNullOrDestroyed(o);
        }

        // ---------- destroy ----------

        /// <summary>Destroys the object at the end of the frame (== null from then on).</summary>
        public static void Destroy(Object obj)
        {
            if (IsNullOrDestroyed(obj)) return;
            Engine.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNullOrDestroyed(obj)) return;
            Engine.DestroyNow(obj);
        }

        // ---------- instantiate ----------

        public static Object Instantiate(Object original)
        {
            return Cloner.Instantiate(original, null, false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Cloner.Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Cloner.Instantiate(original, parent, instantiateInWorldSpace);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        // ---------- find ----------

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectOfType<T>(false);
        }

        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            foreach (Object o in Engine.FindObjects(typeof(T), includeInactive))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>(false);
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> list = new List<T>();
            foreach (Object o in Engine.FindObjects(typeof(T), includeInactive))
            {
                list.Add((T)o);
            }
            return list.ToArray();
        }
    }
}
