// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>The scene, the lifecycle, coroutines and the destroy queue behind the object model.</summary>
    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

        /// <summary>Counts player-loop steps; a coroutine step records it so "yield return null" waits for the next step.</summary>
        internal static int tick;

        // ---------- scene registry ----------

        internal static void RegisterGameObject(GameObject go)
        {
            roots.Add(go);
        }

        internal static int RootIndex(GameObject go)
        {
            return Math.Max(0, roots.IndexOf(go));
        }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (!roots.Remove(go)) return;
            if (index < 0) index = 0;
            if (index > roots.Count) index = roots.Count;
            roots.Insert(index, go);
        }

        /// <summary>Scene objects depth-first in hierarchy order; inactive subtrees only when asked.</summary>
        internal static IEnumerable<GameObject> SceneObjects(bool includeInactive)
        {
            foreach (GameObject r in roots.ToArray())
            {
                foreach (GameObject g in Subtree(r, includeInactive))
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<GameObject> Subtree(GameObject go, bool includeInactive)
        {
            if (go.destroyed || (!includeInactive && !go.activeSelfFlag)) yield break;
            yield return go;
            foreach (Transform c in go.transformRef.children.ToArray())
            {
                foreach (GameObject g in Subtree(c.gameObjectRef, includeInactive))
                {
                    yield return g;
                }
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (GameObject g in SceneObjects(includeInactive))
            {
                if (type.IsInstanceOfType(g))
                {
                    yield return g;
                    continue;
                }
                foreach (Component c in g.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        internal static GameObject FindActive(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject g in SceneObjects(false))
                {
                    if (g.name == name) return g;
                }
                return null;
            }
            bool rooted = name.StartsWith("/", StringComparison.Ordinal);
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject g in SceneObjects(false))
            {
                Transform t = g.transformRef;
                int i = parts.Length - 1;
                while (i >= 0 && t != null && t.gameObjectRef.name == parts[i])
                {
                    t = t.parentRef;
                    i--;
                }
                if (i < 0 && (!rooted || t == null)) return g;
            }
            return null;
        }

        // ---------- components ----------

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (go.destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + (type == null ? "null" : type.FullName));
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.transformRef is RectTransform)) ReplaceTransform(go);
                return go.transformRef is RectTransform || type == typeof(Transform) ? go.transformRef : null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because it doesn't allow multiple instances of the same type.");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && go.GetComponent(t) == null) AddComponent(go, t);
                }
            }
            Component c = CreateComponent(go, type);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && go.activeInHierarchy) ActivateBehaviour(mb);
            return c;
        }

        /// <summary>A new component on the object, without lifecycle calls.</summary>
        internal static Component CreateComponent(GameObject go, Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectRef = go;
            go.components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) behaviours.Add(mb);
            return c;
        }

        private static void ReplaceTransform(GameObject go)
        {
            Transform old = go.transformRef;
            RectTransform rt = new RectTransform();
            rt.gameObjectRef = go;
            rt.parentRef = old.parentRef;
            if (old.parentRef != null)
            {
                int i = old.parentRef.children.IndexOf(old);
                old.parentRef.children[i] = rt;
            }
            foreach (Transform c in old.children)
            {
                c.parentRef = rt;
                rt.children.Add(c);
            }
            old.children.Clear();
            Vector3 lp = old.localPosition;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.localPosition = lp;
            go.components[go.components.IndexOf(old)] = rt;
            go.transformRef = rt;
            old.destroyed = true;
        }

        internal static void SetParent(Transform child, Transform parent, bool worldPositionStays)
        {
            GameObject go = child.gameObjectRef;
            if (ReferenceEquals(child.parentRef, parent)) return;
            if (parent != null && parent.IsChildOf(child))
            {
                Debug.LogError("SetParent: the new parent is a child of the object.");
                return;
            }
            bool wasActive = go.activeInHierarchy;
            Vector3 pos = child.position;
            Quaternion rot = child.rotation;
            Vector3 scale = child.lossyScale;
            if (child.parentRef != null) child.parentRef.children.Remove(child);
            else roots.Remove(go);
            child.parentRef = parent;
            if (parent != null) parent.children.Add(child);
            else if (!go.isAssetRoot) roots.Add(go);
            if (worldPositionStays)
            {
                child.rotation = rot;
                Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                child.localScale = new Vector3(ps.x == 0f ? 0f : scale.x / ps.x, ps.y == 0f ? 0f : scale.y / ps.y, ps.z == 0f ? 0f : scale.z / ps.z);
                child.position = pos;
            }
            // After a reparent Unity sends OnTransformParentChanged to the moved object's scripts
            // and OnTransformChildrenChanged to the old and new parents. This stub sends neither
            // and only re-runs the activation lifecycle when activity changed.
            if (wasActive != go.activeInHierarchy) Refresh(go);
        }

        // ---------- activation and lifecycle ----------

        /// <summary>Brings a subtree's behaviours in line with its activity: Awake/OnEnable or OnDisable and coroutine stop.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed) return;
            if (go.activeInHierarchy)
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed && go.activeInHierarchy) ActivateBehaviour(mb);
                }
                foreach (Transform t in go.transformRef.children.ToArray())
                {
                    if (t.gameObjectRef.activeSelfFlag && go.activeInHierarchy) Refresh(t.gameObjectRef);
                }
            }
            else
            {
                foreach (Component c in go.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.destroyed) continue;
                    StopAllCoroutines(mb);
                    if (mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        CallMessage(mb, "OnDisable");
                    }
                }
                foreach (Transform t in go.transformRef.children.ToArray())
                {
                    Refresh(t.gameObjectRef);
                }
            }
        }

        private static void ActivateBehaviour(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                CallMessage(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabledFlag && !mb.enableCalled && mb.gameObjectRef.activeInHierarchy)
            {
                mb.enableCalled = true;
                CallMessage(mb, "OnEnable");
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.enabledFlag == value) return;
            b.enabledFlag = value;
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.awoken || mb.gameObjectRef == null || !mb.gameObjectRef.activeInHierarchy) return;
            if (value && !mb.enableCalled)
            {
                mb.enableCalled = true;
                CallMessage(mb, "OnEnable");
            }
            else if (!value && mb.enableCalled)
            {
                mb.enableCalled = false;
                CallMessage(mb, "OnDisable");
            }
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.AssemblyQualifiedName + "::" + name;
            MethodInfo m;
            if (methodCache.TryGetValue(key, out m)) return m;
            m = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) break;
            }
            methodCache[key] = m;
            return m;
        }

        internal static void CallScriptableMessage(ScriptableObject so, string name)
        {
            for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(so, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                return;
            }
        }

        /// <summary>Calls a parameterless message method if the script declares it; exceptions are logged, as Unity does.</summary>
        internal static object CallMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---------- frame phases ----------

        private static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.enabledFlag && mb.gameObjectRef.activeInHierarchy;
        }

        internal static void StartPhase()
        {
            for (int round = 0; round < 16; round++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !Runs(mb)) continue;
                    any = true;
                    mb.started = true;
                    IEnumerator routine = CallMessage(mb, "Start") as IEnumerator;
                    if (routine != null && !mb.destroyed) StartCoroutine(mb, routine);
                }
                if (!any) break;
            }
        }

        internal static void UpdatePhase(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && Runs(mb)) CallMessage(mb, message);
            }
        }

        /// <summary>OnApplicationFocus(hasFocus) to every running behaviour that declares it.</summary>
        internal static void SendFocus(bool hasFocus)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!Runs(mb)) continue;
                for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod("OnApplicationFocus", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, new[] { typeof(bool) }, null);
                    if (m == null) continue;
                    try
                    {
                        m.Invoke(mb, new object[] { hasFocus });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e);
                    }
                    break;
                }
            }
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || owner.gameObjectRef == null || !owner.gameObjectRef.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner.gameObjectRef == null ? "" : owner.gameObjectRef.name) + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine();
            co.owner = owner;
            co.routine = routine;
            co.stack.Push(routine);
            owner.coroutines.Add(co);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Finish(Coroutine co)
        {
            co.done = true;
            co.stack.Clear();
            co.waitingOn = null;
            co.owner.coroutines.Remove(co);
            coroutines.Remove(co);
        }

        /// <summary>Runs the coroutine until its next wait (nested IEnumerators run in place).</summary>
        private static void Advance(Coroutine co)
        {
            co.lastTick = tick;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        Finish(co);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                IEnumerator nested = current as IEnumerator;
                if (nested != null)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (current is WaitForSeconds)
                {
                    co.resumeAt = Time.time + ((WaitForSeconds)current).seconds;
                    co.waitingOn = current;
                }
                else if (current is Coroutine || current is AsyncOperation)
                {
                    co.waitingOn = current;
                }
                // Any other yielded value waits one step, exactly like null. In Unity,
                // WaitForEndOfFrame and WaitForFixedUpdate resume at the end of the frame or after
                // the physics step instead.
                return;
            }
        }

        private static bool Ready(Coroutine co)
        {
            object w = co.waitingOn;
            if (w == null) return co.lastTick < tick;
            if (w is WaitForSeconds) return Time.time >= co.resumeAt && co.lastTick < tick;
            Coroutine other = w as Coroutine;
            if (other != null) return other.done;
            AsyncOperation op = w as AsyncOperation;
            if (op != null) return op.isDone;
            return true;
        }

        internal static void CoroutinePhase()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.gameObjectRef.activeInHierarchy)
                {
                    Finish(co);
                    continue;
                }
                if (!Ready(co)) continue;
                co.waitingOn = null;
                Advance(co);
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co == null || co.done || !ReferenceEquals(co.owner, owner)) return;
            Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in owner.coroutines.ToArray())
            {
                if (ReferenceEquals(co.routine, routine)) Finish(co);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in owner.coroutines.ToArray())
            {
                Finish(co);
            }
        }

        // ---------- destroy ----------

        internal static void QueueDestroy(Object obj)
        {
            if (obj.destroyQueued) return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }

        /// <summary>End of frame: destroys what Destroy queued (also what OnDestroy queues meanwhile).</summary>
        internal static void DestroyPhase()
        {
            for (int round = 0; round < 16 && destroyQueue.Count > 0; round++)
            {
                Object[] due = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in due)
                {
                    DestroyNow(o);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Transform tr = obj as Transform;
            if (tr != null)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                DestroyComponent(c);
                return;
            }
            // Other objects, such as a ScriptableObject, are only flagged as destroyed. Unity
            // calls a ScriptableObject's OnDisable and OnDestroy when it is destroyed, and this
            // stub calls neither.
            obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopAllCoroutines(mb);
                if (mb.enableCalled)
                {
                    mb.enableCalled = false;
                    CallMessage(mb, "OnDisable");
                }
                if (mb.awoken) CallMessage(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            if (c.gameObjectRef != null) c.gameObjectRef.components.Remove(c);
            c.destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            List<GameObject> all = new List<GameObject>(Subtree(go, true));
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb == null || mb.destroyed) continue;
                    StopAllCoroutines(mb);
                        if (mb.enableCalled)
                    {
                        mb.enableCalled = false;
                        CallMessage(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.destroyed && mb.awoken) CallMessage(mb, "OnDestroy");
                }
            }
            Transform t = go.transformRef;
            if (t.parentRef != null) t.parentRef.children.Remove(t);
            else roots.Remove(go);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components)
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null) behaviours.Remove(mb);
                    c.destroyed = true;
                }
                g.destroyed = true;
            }
        }

        // ---------- reset ----------

        internal static void ResetAll()
        {
            foreach (GameObject r in roots.ToArray())
            {
                DestroyNow(r);
            }
            roots.Clear();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                mb.destroyed = true;
            }
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            tick = 0;
        }
    }
}
