// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
namespace UnityEngine
{
    /// <summary>Frame time; the stand-in's player loop advances it by each frame's delta.</summary>
    public static class Time
    {
        internal static float timeValue;
        internal static float unscaledTimeValue;
        internal static float deltaTimeValue;
        internal static float unscaledDeltaTimeValue;
        internal static float realtimeValue;
        internal static int frameCountValue;
        private static float timeScaleValue = 1f;

        public static float time { get { return timeValue; } }
        public static float unscaledTime { get { return unscaledTimeValue; } }
        public static float deltaTime { get { return deltaTimeValue; } }
        public static float unscaledDeltaTime { get { return unscaledDeltaTimeValue; } }
        /// <summary>
        /// This returns a stored value that changes only between the engine's updates. Unity reads
        /// the real clock on every call.
        /// </summary>
        public static float realtimeSinceStartup { get { return realtimeValue; } }
        public static int frameCount { get { return frameCountValue; } }

        public static float timeScale
        {
            get { return timeScaleValue; }
            set { timeScaleValue = value < 0f ? 0f : value; }
        }

        internal static void ResetAll()
        {
            timeValue = 0f;
            unscaledTimeValue = 0f;
            deltaTimeValue = 0f;
            unscaledDeltaTimeValue = 0f;
            realtimeValue = 0f;
            frameCountValue = 0;
            timeScaleValue = 1f;
        }
    }
}
