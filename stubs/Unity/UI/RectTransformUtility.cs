// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine
{
    /// <summary>Screen/rect conversions for screen-space-overlay canvases (world space is screen pixels there).</summary>
    public static class RectTransformUtility
    {
        private static Vector3 ScreenToWorld(Camera cam, Vector2 screenPoint)
        {
            if (cam == null)
                return new Vector3(screenPoint.x, screenPoint.y, 0f);
            return cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
                return false;
            // Unity casts a ray from the camera (or straight in, without one) onto the rect's
            // plane and returns false when it misses; this stub maps the screen point at depth 0
            // straight into local space, so a non-null rect always gives true.
            Vector3 local = rect.InverseTransformPoint(ScreenToWorld(cam, screenPoint));
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            if (!ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local))
                return false;
            return rect.rect.Contains(local);
        }

        /// <summary>Bounds of child's rect corners in root's local space.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0)
                return new Bounds(Vector3.zero, Vector3.zero);
            Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3[] corners = new Vector3[4];
            foreach (RectTransform rt in rects)
            {
                rt.GetWorldCorners(corners);
                for (int j = 0; j < 4; j++)
                {
                    Vector3 v = root.InverseTransformPoint(corners[j]);
                    vMin = new Vector3(Mathf.Min(v.x, vMin.x), Mathf.Min(v.y, vMin.y), Mathf.Min(v.z, vMin.z));
                    vMax = new Vector3(Mathf.Max(v.x, vMax.x), Mathf.Max(v.y, vMax.y), Mathf.Max(v.z, vMax.z));
                }
            }
            Bounds b = new Bounds(vMin, Vector3.zero);
            b.Encapsulate(vMax);
            return b;
        }
    }
}
