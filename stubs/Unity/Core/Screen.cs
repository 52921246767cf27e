// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
namespace UnityEngine
{
    /// <summary>The screen: 1080x1920 unless the host sets another size.</summary>
    public static class Screen
    {
        internal static int widthValue = 1080;
        internal static int heightValue = 1920;

        public static int width { get { return widthValue; } }
        public static int height { get { return heightValue; } }
        public static float dpi { get { return 96f; } }
    }
}
