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
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled)
                return;
            int depth = 0;
            Collect(transform, true, eventData, resultAppendList, ref depth);
        }

        private void Collect(Transform t, bool isRoot, PointerEventData eventData, List<RaycastResult> results, ref int depth)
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
                if (!graphic.isActiveAndEnabled || !graphic.raycastTarget)
                    continue;
                RectTransform rt = graphic.rectTransform;
                if (rt == null || !RectTransformUtility.RectangleContainsScreenPoint(rt, eventData.position, null))
                    continue;
                if (!graphic.Raycast(eventData.position, null))
                    continue;
                Canvas graphicCanvas = graphic.canvas;
                results.Add(new RaycastResult
                {
                    gameObject = graphic.gameObject,
                    module = this,
                    index = results.Count,
                    depth = depth,
                    sortingOrder = graphicCanvas != null ? graphicCanvas.sortingOrder : 0
                });
            }
            for (int i = 0; i < t.childCount; i++)
                Collect(t.GetChild(i), false, eventData, results, ref depth);
        }
    }
}
