// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// The player loop of the Unity stand-in, for the host program and the tests.
    /// <para>Reset() destroys every object and clears coroutines, time, input, the prefab registry,
    /// the clipboard and the in-memory PlayerPrefs cache (test isolation; the PlayerPrefs file stays).</para>
    /// <para>Step(delta) runs one frame: this frame's input edges, Start of behaviours not yet started (in the first frame
    /// after Reset also OnApplicationFocus(true), as the player sends at start), Update,
    /// coroutines, LateUpdate, the LateFrame event, the destroy queue, web-request completion,
    /// then time advances by delta (scaled by Time.timeScale for Time.time/deltaTime).</para>
    /// <para>RunFrames/RunSeconds/RunUntil repeat Step. RunUntil returns true as soon as the condition holds
    /// (checked before each frame), false when maxSeconds of frames have run without it.</para>
    /// <para>RunInitializeOnLoadMethods(assembly) calls the static [RuntimeInitializeOnLoadMethod] methods:
    /// BeforeSceneLoad (and earlier load types) first, then the others.</para>
    /// <para>QuitRequested is set by Application.Quit. SetPersistentDataPath, SetAbsoluteUrl and SetScreenSize set what
    /// Application.persistentDataPath, Application.absoluteURL and Screen.width/height return. ResourcesRoot is the folder
    /// Resources.Load reads (default: src/Assets/Resources found upwards from the current directory or the program's folder).</para>
    /// <para>RegisterPrefab(path, prefab) makes Resources.Load&lt;GameObject&gt;(path) return the prefab. The prefab leaves
    /// the scene (as a Unity asset: Find and FindObjectsOfType do not see it, its scripts get no messages); its activeSelf
    /// is what clones get. Build it with SetActive(false) at the root so that no Awake runs on it, register it, then
    /// SetActive(true) if clones should start active.</para>
    /// <para>Lifecycle as Unity: AddComponent on an active object runs Awake and OnEnable at once; on an inactive one they
    /// wait for its activation. To get Unity's scene-load order (the whole scene exists before the first Awake), build the
    /// scene under roots set inactive and then SetActive(true) them: Awake/OnEnable then run parent first, in child order.</para>
    /// </summary>
    public static class Player
    {
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.Ordinal);

        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised once a frame right after LateUpdate (Unity's "canvases will render" moment); the UI lays out here.</summary>
        public static event Action LateFrame;

        public static void Reset()
        {
            Networking.UnityWebRequest.AbortAll();
            Engine.ResetAll();
            foreach (GameObject p in prefabs.Values)
            {
                Engine.DestroyNow(p);
            }
            prefabs.Clear();
            Time.ResetAll();
            Input.ResetAll();
            HostInput.ResetAll();
            PlayerPrefs.ResetCache();
            Resources.ClearCache();
            AudioListener.pause = false;
            GUIUtility.systemCopyBuffer = "";
            QuitRequested = false;
        }

        public static void Step(float deltaSeconds)
        {
            Engine.tick++;
            Time.unscaledDeltaTimeValue = deltaSeconds;
            Time.deltaTimeValue = deltaSeconds * Time.timeScale;
            HostInput.ApplyFrame();
            Engine.StartPhase();
            if (Engine.tick == 1) Engine.SendFocus(true);
            Engine.UpdatePhase("Update");
            Engine.CoroutinePhase();
            Engine.UpdatePhase("LateUpdate");
            Action lateFrame = LateFrame;
            if (lateFrame != null) lateFrame();
            Engine.DestroyPhase();
            Networking.UnityWebRequest.CompleteFinished(deltaSeconds);
            Time.timeValue += Time.deltaTimeValue;
            Time.unscaledTimeValue += deltaSeconds;
            Time.realtimeValue += deltaSeconds;
            Time.frameCountValue++;
        }

        public static void RunFrames(int count, float deltaSeconds)
        {
            for (int i = 0; i < count; i++)
            {
                Step(deltaSeconds);
            }
        }

        public static void RunSeconds(float seconds, float deltaSeconds = 1f / 30f)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / deltaSeconds - 1e-4));
            RunFrames(frames, deltaSeconds);
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaSeconds = 1f / 30f)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(maxSeconds / deltaSeconds - 1e-4));
            for (int i = 0; i < frames; i++)
            {
                if (condition()) return true;
                Step(deltaSeconds);
            }
            return condition();
        }

        public static void RunInitializeOnLoadMethods(Assembly assembly)
        {
            List<MethodInfo> early = new List<MethodInfo>();
            List<MethodInfo> late = new List<MethodInfo>();
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = Array.FindAll(e.Types, t => t != null);
            }
            foreach (Type t in types)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a == null || m.GetParameters().Length != 0) continue;
                    if (a.loadType == RuntimeInitializeLoadType.AfterSceneLoad) late.Add(m);
                    else early.Add(m);
                }
            }
            foreach (MethodInfo m in early)
            {
                Call(m);
            }
            foreach (MethodInfo m in late)
            {
                Call(m);
            }
        }

        private static void Call(MethodInfo m)
        {
            try
            {
                m.Invoke(null, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        public static void SetPersistentDataPath(string path)
        {
            Application.persistentDataPathValue = path;
            PlayerPrefs.ResetCache();
            Resources.ClearCache();
            AudioListener.pause = false;
        }

        public static void SetAbsoluteUrl(string url)
        {
            Application.absoluteURLValue = url ?? "";
        }

        public static void SetScreenSize(int w, int h)
        {
            Screen.widthValue = w;
            Screen.heightValue = h;
        }

        public static string ResourcesRoot
        {
            get { return Resources.Root; }
            set { Resources.Root = value; }
        }

        public static void RegisterPrefab(string resourcesPath, GameObject prefab)
        {
            GameObject old;
            if (prefabs.TryGetValue(resourcesPath, out old) && !ReferenceEquals(old, prefab)) Engine.DestroyNow(old);
            Transform t = prefab.transformRef;
            bool wasActive = prefab.activeInHierarchy;
            if (t.parentRef != null) t.parentRef.children.Remove(t);
            else Engine.roots.Remove(prefab);
            t.parentRef = null;
            prefab.isAssetRoot = true;
            if (wasActive) Engine.Refresh(prefab);
            prefabs[resourcesPath] = prefab;
        }

        internal static GameObject GetPrefab(string resourcesPath)
        {
            GameObject p;
            if (prefabs.TryGetValue(resourcesPath, out p) && p) return p;
            return null;
        }

        internal static IEnumerable<KeyValuePair<string, GameObject>> Prefabs
        {
            get { return prefabs; }
        }
    }
}
