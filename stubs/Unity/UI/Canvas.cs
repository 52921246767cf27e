// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    [System.Flags]
    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2,
        TexCoord3 = 4,
        Normal = 8,
        Tangent = 16
    }

    /// <summary>
    /// Root of UI. A root screen-space canvas is sized to the screen and centred on it (as Unity drives it);
    /// nested canvases inherit the sorting order unless they override it. Nothing is drawn.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static Canvas()
        {
            UnityEngine.StandIn.Player.LateFrame += LateFrameLayout;
        }

        /// <summary>Once a frame after LateUpdate (Unity: before the canvases render): the layout pass.</summary>
        private static void LateFrameLayout()
        {
            try
            {
                UnityEngine.UI.LayoutRebuilder.RebuildAll();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private bool m_OverrideSorting;

        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set
            {
                m_RenderMode = value;
                DriveRootRect();
            }
        }

        internal bool isRootCanvas => ParentCanvas() == null;

        public bool overrideSorting
        {
            get { return m_OverrideSorting; }
            set { m_OverrideSorting = value; }
        }

        /// <summary>Own order on a root or overriding canvas, else the order of the canvas above.</summary>
        public int sortingOrder
        {
            get
            {
                if (m_OverrideSorting)
                    return m_SortingOrder;
                Canvas parent = ParentCanvas();
                return parent != null ? parent.sortingOrder : m_SortingOrder;
            }
            set { m_SortingOrder = value; }
        }

        public float scaleFactor => 1f;

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        /// <summary>Runs the layout pass (layout groups, content size fitters) over every canvas now.</summary>
        public static void ForceUpdateCanvases()
        {
            UnityEngine.UI.LayoutRebuilder.RebuildAll();
        }

        private Canvas ParentCanvas()
        {
            Transform t = transform != null ? transform.parent : null;
            return t != null ? NearestCanvas(t) : null;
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

        /// <summary>A root screen-space canvas covers the screen: size, centre, unit scale.</summary>
        internal void DriveRootRect()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas)
                return;
            Vector2 half = new Vector2(0.5f, 0.5f);
            if (rt.anchorMin != half) rt.anchorMin = half;
            if (rt.anchorMax != half) rt.anchorMax = half;
            if (rt.pivot != half) rt.pivot = half;
            Vector2 size = new Vector2(Screen.width, Screen.height);
            if (rt.sizeDelta != size) rt.sizeDelta = size;
            if (rt.localScale != Vector3.one) rt.localScale = Vector3.one;
            Vector3 centre = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, rt.position.z);
            if ((rt.position - centre).sqrMagnitude > 0.0001f)
                rt.position = centre;
        }
    }

    /// <summary>Draws a Graphic in Unity; here it only exists.</summary>
    public sealed class CanvasRenderer : Component
    {
    }

    /// <summary>Fades and gates interaction/raycasts of everything below it.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = Mathf.Clamp01(value); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }
    }
}
