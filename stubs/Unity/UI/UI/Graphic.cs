// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Something on a canvas: colour and raycast target. Nothing is drawn.</summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest enabled Canvas above (or on) this object.</summary>
        public Canvas canvas => Canvas.NearestCanvas(transform);

        /// <summary>False when an enabled Mask or RectMask2D above it (up to an overriding canvas) does not hold the point.</summary>
        internal bool Raycast(Vector2 sp, Camera eventCamera)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    if ((c is Mask || c is RectMask2D) && ((Behaviour)c).enabled
                        && !RectTransformUtility.RectangleContainsScreenPoint(t as RectTransform, sp, eventCamera))
                        return false;
                }
                Canvas canvasHere = t.GetComponent<Canvas>();
                if (canvasHere != null && canvasHere.enabled && canvasHere.overrideSorting)
                    break;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
