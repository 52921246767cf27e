// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Settings only: the stand-in keeps canvas units equal to screen pixels (scale factor 1).</summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize,
            ScaleWithScreenSize
        }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1;
    }
}
