// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Hits the raycast-target Graphics below its canvas (not those below a deeper canvas with its own
    /// raycaster) whose rect holds the screen point; depth = hierarchy order, later siblings on top.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        internal static readonly List<GraphicRaycaster> enabledRaycasters = new List<GraphicRaycaster>();

        protected override void OnEnable()
        {
            enabledRaycasters.Add(this);
        }

        protected override void OnDisable()
        {
            enabledRaycasters.Remove(this);
        }

        internal void Raycast(PointerEventData eventData, List<RaycastResult> hits)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled)
                return;
            int depth = 0;
            Collect(transform, true, eventData.position, hits, ref depth);
        }

        private static void Collect(Transform t, bool isRoot, Vector2 point, List<RaycastResult> hits, ref int depth)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            if (!isRoot)
            {
                GraphicRaycaster other = t.GetComponent<GraphicRaycaster>();
                Canvas otherCanvas = t.GetComponent<Canvas>();
                if (other != null && other.isActiveAndEnabled && otherCanvas != null && otherCanvas.isActiveAndEnabled)
                    return;
            }
            foreach (Graphic graphic in t.GetComponents<Graphic>())
            {
                depth++;
                // The camera passed here is always null, so every canvas is hit-tested as a
                // screen-space overlay; Unity instead tests with the canvas's event camera, which
                // matters for camera and world-space canvases.
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget
                    || !RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, point, null) || !graphic.Raycast(point, null))
                    continue;
                Canvas graphicCanvas = graphic.canvas;
                hits.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    depth = depth,
                    sortingOrder = graphicCanvas != null ? graphicCanvas.sortingOrder : 0
                });
            }
            for (int i = 0; i < t.childCount; i++)
                Collect(t.GetChild(i), false, point, hits, ref depth);
        }
    }
}
