// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Clips raycasts (and, in Unity, drawing) to its rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour
    {
        public bool showMaskGraphic { get; set; } = true;
    }

    /// <summary>Clips raycasts (and, in Unity, drawing) to its rect.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }

    /// <summary>An outline around a Graphic (kept as set; nothing is drawn).</summary>
    public class Outline : UIBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }
}
