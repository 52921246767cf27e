// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera
    }

    [System.Flags]
    public enum AdditionalCanvasShaderChannels
    {
        TexCoord1 = 1,
        Normal = 2,
        Tangent = 4
    }

    /// <summary>
    /// Root of UI. A root canvas covers the screen (size, centre, unit scale), as Unity keeps it; a nested canvas
    /// takes the sorting order of the one above unless it overrides it. Nothing is drawn. The layout pass over
    /// every canvas runs once a frame after LateUpdate (Unity: before the canvases render).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static Canvas()
        {
            UnityEngine.StandIn.Player.LateFrame += () =>
            {
                try
                {
                    UnityEngine.UI.LayoutRebuilder.RebuildAll();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            };
        }

        private RenderMode mode;
        private int order;

        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; }
        public bool pixelPerfect { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor => 1f;
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        public RenderMode renderMode
        {
            get { return mode; }
            set { mode = value; DriveRootRect(); }
        }

        public int sortingOrder
        {
            get
            {
                Canvas above = transform.parent != null ? NearestCanvas(transform.parent) : null;
                return overrideSorting || above == null ? order : above.sortingOrder;
            }
            set { order = value; }
        }

        internal bool isRootCanvas => transform.parent == null || NearestCanvas(transform.parent) == null;

        public static void ForceUpdateCanvases()
        {
            UnityEngine.UI.LayoutRebuilder.RebuildAll();
        }

        /// <summary>The nearest enabled Canvas on t or above it.</summary>
        internal static Canvas NearestCanvas(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                Canvas c = t.GetComponent<Canvas>();
                if (c != null && c.enabled)
                    return c;
            }
            return null;
        }

        internal void DriveRootRect()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || !isRootCanvas)
                return;
            Vector2 half = new Vector2(0.5f, 0.5f);
            Vector2 size = new Vector2(Screen.width, Screen.height);
            Vector3 centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, rt.position.z);
            if (rt.anchorMin != half || rt.anchorMax != half || rt.pivot != half || rt.sizeDelta != size)
            {
                rt.anchorMin = rt.anchorMax = rt.pivot = half;
                rt.sizeDelta = size;
            }
            if (rt.localScale != Vector3.one)
                rt.localScale = Vector3.one;
            if ((rt.position - centre).sqrMagnitude > 0.0001f)
                rt.position = centre;
        }
    }

    /// <summary>Draws a Graphic in Unity; here it only exists.</summary>
    public sealed class CanvasRenderer : Component
    {
    }

    /// <summary>Fades what is below it (kept as set; nothing is drawn).</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }
}
