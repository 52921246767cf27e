// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
namespace UnityEngine
{
    public static class GUIUtility
    {
        private static string copyBuffer = "";

        /// <summary>The system clipboard: an in-memory string here.</summary>
        public static string systemCopyBuffer
        {
            get { return copyBuffer; }
            set { copyBuffer = value ?? ""; }
        }
    }
}
