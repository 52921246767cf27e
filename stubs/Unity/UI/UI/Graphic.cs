// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Something on a canvas: colour and raycast target. Nothing is drawn.</summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] private Material m_Material;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public virtual Material material
        {
            get { return m_Material; }
            set { m_Material = value; }
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest enabled Canvas above (or on) this object.</summary>
        public Canvas canvas => Canvas.NearestCanvas(transform);

        /// <summary>
        /// Whether a screen point hits this graphic given the filters above it (up to an overriding canvas):
        /// CanvasGroups (blocksRaycasts) and Masks / RectMask2Ds (point inside their rect).
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
                return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Component c in t.GetComponents<Component>())
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.enabled)
                        continue;
                    CanvasGroup group = c as CanvasGroup;
                    if (group != null)
                    {
                        if (!group.blocksRaycasts)
                            return false;
                        continue;
                    }
                    if ((c is Mask || c is RectMask2D)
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
