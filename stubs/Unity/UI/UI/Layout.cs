// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Sizes an object offers to a layout group (min, preferred, flexible; negative = none).</summary>
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] private float m_MinWidth = -1;
        [SerializeField] private float m_MinHeight = -1;
        [SerializeField] private float m_PreferredWidth = -1;
        [SerializeField] private float m_PreferredHeight = -1;
        [SerializeField] private float m_FlexibleWidth = -1;
        [SerializeField] private float m_FlexibleHeight = -1;

        public virtual float minWidth { get { return m_MinWidth; } set { m_MinWidth = value; } }
        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
        public virtual float flexibleWidth { get { return m_FlexibleWidth; } set { m_FlexibleWidth = value; } }
        public virtual float flexibleHeight { get { return m_FlexibleHeight; } set { m_FlexibleHeight = value; } }
        public virtual int layoutPriority => 1;
    }

    /// <summary>Reads the layout sizes of an object from its ILayoutElement components, as Unity's LayoutUtility.</summary>
    internal static class LayoutSizes
    {
        private static float GetProperty(RectTransform rect, System.Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
                return 0;
            float min = defaultValue;
            int maxPriority = int.MinValue;
            foreach (Component component in rect.GetComponents<Component>())
            {
                ILayoutElement layoutComp = component as ILayoutElement;
                if (layoutComp == null)
                    continue;
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                    continue;
                int priority = layoutComp.layoutPriority;
                if (priority < maxPriority)
                    continue;
                float prop = property(layoutComp);
                if (prop < 0)
                    continue;
                if (priority > maxPriority)
                {
                    min = prop;
                    maxPriority = priority;
                }
                else if (prop > min)
                {
                    min = prop;
                }
            }
            return min;
        }

        /// <summary>Min, preferred and flexible size along an axis (cached during a layout pass).</summary>
        public static Vector3 GetSizes(RectTransform rect, int axis)
        {
            Vector3 sizes;
            var cache = LayoutRebuilder.s_SizeCache;
            if (cache != null && cache.TryGetValue((rect, axis), out sizes))
                return sizes;
            float min = axis == 0 ? GetProperty(rect, e => e.minWidth, 0) : GetProperty(rect, e => e.minHeight, 0);
            float preferred = axis == 0 ? GetProperty(rect, e => e.preferredWidth, 0) : GetProperty(rect, e => e.preferredHeight, 0);
            float flexible = axis == 0 ? GetProperty(rect, e => e.flexibleWidth, 0) : GetProperty(rect, e => e.flexibleHeight, 0);
            sizes = new Vector3(min, Mathf.Max(min, preferred), flexible);
            if (cache != null)
                cache[(rect, axis)] = sizes;
            return sizes;
        }

        public static float GetMinSize(RectTransform rect, int axis)
        {
            return GetSizes(rect, axis).x;
        }

        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            return GetSizes(rect, axis).y;
        }
    }

    /// <summary>Places its active children inside its rect; sizes computed on demand.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren
        {
            get
            {
                var list = new List<RectTransform>();
                Transform t = transform;
                for (int i = 0; i < t.childCount; i++)
                {
                    RectTransform rect = t.GetChild(i) as RectTransform;
                    if (rect == null || !rect.gameObject.activeInHierarchy)
                        continue;
                    list.Add(rect);
                }
                return list;
            }
        }

        internal abstract void CalcAlongAxis(int axis, out float totalMin, out float totalPreferred, out float totalFlexible);

        internal abstract void SetLayoutAlongAxis(int axis);

        private float Total(int axis, int which)
        {
            Vector3 totals = CachedTotals(axis);
            return which == 0 ? totals.x : which == 1 ? totals.y : totals.z;
        }

        /// <summary>Min, preferred and flexible totals; computed once per layout pass (as Unity's input pass).</summary>
        internal Vector3 CachedTotals(int axis)
        {
            Vector3 totals;
            if (LayoutRebuilder.s_PassCache != null && LayoutRebuilder.s_PassCache.TryGetValue((this, axis), out totals))
                return totals;
            float min, preferred, flexible;
            CalcAlongAxis(axis, out min, out preferred, out flexible);
            totals = new Vector3(min, preferred, flexible);
            if (LayoutRebuilder.s_PassCache != null)
                LayoutRebuilder.s_PassCache[(this, axis)] = totals;
            return totals;
        }

        public virtual float minWidth => Total(0, 0);
        public virtual float preferredWidth => Total(0, 1);
        public virtual float flexibleWidth => Total(0, 2);
        public virtual float minHeight => Total(1, 0);
        public virtual float preferredHeight => Total(1, 1);
        public virtual float flexibleHeight => Total(1, 2);
        public virtual int layoutPriority => 0;

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            float availableSpace = rectTransform.rect.size[axis];
            float surplusSpace = availableSpace - requiredSpace;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);
            return (axis == 0 ? padding.left : padding.top) + surplusSpace * alignmentOnAxis;
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            if (axis == 0)
                return ((int)childAlignment % 3) * 0.5f;
            return ((int)childAlignment / 3) * 0.5f;
        }

        protected static void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
                return;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            SetChildAlongAxis(rect, axis, pos);
        }

        protected static void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            if (rect == null)
                return;
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            float size = rect.sizeDelta[axis];
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0
                ? pos + size * rect.pivot[axis]
                : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchoredPosition;
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        [SerializeField] protected bool m_ChildForceExpandWidth = true;
        [SerializeField] protected bool m_ChildForceExpandHeight = true;
        [SerializeField] protected bool m_ChildControlWidth = true;
        [SerializeField] protected bool m_ChildControlHeight = true;
        [SerializeField] protected bool m_ReverseArrangement;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
        public bool childForceExpandWidth { get { return m_ChildForceExpandWidth; } set { m_ChildForceExpandWidth = value; } }
        public bool childForceExpandHeight { get { return m_ChildForceExpandHeight; } set { m_ChildForceExpandHeight = value; } }
        public bool childControlWidth { get { return m_ChildControlWidth; } set { m_ChildControlWidth = value; } }
        public bool childControlHeight { get { return m_ChildControlHeight; } set { m_ChildControlHeight = value; } }
        public bool reverseArrangement { get { return m_ReverseArrangement; } set { m_ReverseArrangement = value; } }

        internal abstract bool IsVertical { get; }

        private void GetChildSizes(RectTransform child, int axis, bool controlSize, bool childForceExpand,
            out float min, out float preferred, out float flexible)
        {
            if (!controlSize)
            {
                min = child.sizeDelta[axis];
                preferred = min;
                flexible = 0;
            }
            else
            {
                Vector3 sizes = LayoutSizes.GetSizes(child, axis);
                min = sizes.x;
                preferred = sizes.y;
                flexible = sizes.z;
            }
            if (childForceExpand)
                flexible = Mathf.Max(flexible, 1);
        }

        internal override void CalcAlongAxis(int axis, out float totalMin, out float totalPreferred, out float totalFlexible)
        {
            float combinedPadding = axis == 0 ? padding.horizontal : padding.vertical;
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;

            totalMin = combinedPadding;
            totalPreferred = combinedPadding;
            totalFlexible = 0;

            bool alongOtherAxis = IsVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            foreach (RectTransform child in children)
            {
                float min, preferred, flexible;
                GetChildSizes(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);
                if (alongOtherAxis)
                {
                    totalMin = Mathf.Max(min + combinedPadding, totalMin);
                    totalPreferred = Mathf.Max(preferred + combinedPadding, totalPreferred);
                    totalFlexible = Mathf.Max(flexible, totalFlexible);
                }
                else
                {
                    totalMin += min + spacing;
                    totalPreferred += preferred + spacing;
                    totalFlexible += flexible;
                }
            }

            if (!alongOtherAxis && children.Count > 0)
            {
                totalMin -= spacing;
                totalPreferred -= spacing;
            }
            totalPreferred = Mathf.Max(totalMin, totalPreferred);
        }

        internal override void SetLayoutAlongAxis(int axis)
        {
            float size = rectTransform.rect.size[axis];
            bool controlSize = axis == 0 ? m_ChildControlWidth : m_ChildControlHeight;
            bool childForceExpandSize = axis == 0 ? m_ChildForceExpandWidth : m_ChildForceExpandHeight;
            float alignmentOnAxis = GetAlignmentOnAxis(axis);

            bool alongOtherAxis = IsVertical ^ (axis == 1);
            List<RectTransform> children = rectChildren;
            int startIndex = m_ReverseArrangement ? children.Count - 1 : 0;
            int endIndex = m_ReverseArrangement ? 0 : children.Count;
            int increment = m_ReverseArrangement ? -1 : 1;

            if (alongOtherAxis)
            {
                float innerSize = size - (axis == 0 ? padding.horizontal : padding.vertical);
                for (int i = startIndex; m_ReverseArrangement ? i >= endIndex : i < endIndex; i += increment)
                {
                    RectTransform child = children[i];
                    float min, preferred, flexible;
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);
                    float requiredSpace = Mathf.Clamp(innerSize, min, flexible > 0 ? size : preferred);
                    float startOffset = GetStartOffset(axis, requiredSpace);
                    if (controlSize)
                    {
                        SetChildAlongAxis(child, axis, startOffset, requiredSpace);
                    }
                    else
                    {
                        float offsetInCell = (requiredSpace - child.sizeDelta[axis]) * alignmentOnAxis;
                        SetChildAlongAxis(child, axis, startOffset + offsetInCell);
                    }
                }
            }
            else
            {
                Vector3 totals = CachedTotals(axis);
                float totalMin = totals.x, totalPreferred = totals.y, totalFlexible = totals.z;
                float pos = axis == 0 ? padding.left : padding.top;
                float itemFlexibleMultiplier = 0;
                float surplusSpace = size - totalPreferred;

                if (surplusSpace > 0)
                {
                    if (totalFlexible == 0)
                        pos = GetStartOffset(axis, totalPreferred - (axis == 0 ? padding.horizontal : padding.vertical));
                    else if (totalFlexible > 0)
                        itemFlexibleMultiplier = surplusSpace / totalFlexible;
                }

                float minMaxLerp = 0;
                if (totalMin != totalPreferred)
                    minMaxLerp = Mathf.Clamp01((size - totalMin) / (totalPreferred - totalMin));

                for (int i = startIndex; m_ReverseArrangement ? i >= endIndex : i < endIndex; i += increment)
                {
                    RectTransform child = children[i];
                    float min, preferred, flexible;
                    GetChildSizes(child, axis, controlSize, childForceExpandSize, out min, out preferred, out flexible);
                    float childSize = Mathf.Lerp(min, preferred, minMaxLerp);
                    childSize += flexible * itemFlexibleMultiplier;
                    if (controlSize)
                    {
                        SetChildAlongAxis(child, axis, pos, childSize);
                    }
                    else
                    {
                        float offsetInCell = (childSize - child.sizeDelta[axis]) * alignmentOnAxis;
                        SetChildAlongAxis(child, axis, pos + offsetInCell);
                    }
                    pos += childSize + spacing;
                }
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => false;
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override bool IsVertical => true;
    }

    /// <summary>Sets its own size to its preferred (or min) layout size.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            MinSize,
            PreferredSize
        }

        [SerializeField] protected FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] protected FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit { get { return m_HorizontalFit; } set { m_HorizontalFit = value; } }
        public FitMode verticalFit { get { return m_VerticalFit; } set { m_VerticalFit = value; } }

        internal void SetLayoutAlongAxis(int axis)
        {
            RectTransform rect = transform as RectTransform;
            FitMode fitting = axis == 0 ? m_HorizontalFit : m_VerticalFit;
            if (rect == null || fitting == FitMode.Unconstrained)
                return;
            float size = fitting == FitMode.MinSize
                ? LayoutSizes.GetMinSize(rect, axis)
                : LayoutSizes.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }
    }

    /// <summary>
    /// Runs the layout pass: over a subtree, fitters then groups, parents before children, widths before heights.
    /// Unity does it before drawing each frame; here once a frame after LateUpdate (Player.LateFrame) and on
    /// demand (raycasts, ForceUpdateCanvases, ForceRebuildLayoutImmediate).
    /// </summary>
    public static class LayoutRebuilder
    {
        /// <summary>Group totals of the running pass (one axis); null outside a pass.</summary>
        internal static Dictionary<(LayoutGroup, int), Vector3> s_PassCache;

        /// <summary>Element sizes of the running pass; null outside a pass.</summary>
        internal static Dictionary<(RectTransform, int), Vector3> s_SizeCache;

        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null)
                return;
            Rebuild(layoutRoot);
        }

        internal static void RebuildAll()
        {
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
            {
                if (canvas == null || !canvas.isActiveAndEnabled || !canvas.isRootCanvas)
                    continue;
                canvas.DriveRootRect();
                Rebuild(canvas.transform);
            }
        }

        private static void Rebuild(Transform root)
        {
            // Two rounds so that sizes set by fitters below a group reach the group.
            for (int round = 0; round < 2; round++)
            {
                for (int axis = 0; axis < 2; axis++)
                {
                    s_PassCache = new Dictionary<(LayoutGroup, int), Vector3>();
                    s_SizeCache = new Dictionary<(RectTransform, int), Vector3>();
                    try
                    {
                        SetLayout(root, axis);
                    }
                    finally
                    {
                        s_PassCache = null;
                        s_SizeCache = null;
                    }
                }
            }
        }

        private static void SetLayout(Transform t, int axis)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            foreach (ContentSizeFitter fitter in t.GetComponents<ContentSizeFitter>())
            {
                if (fitter.isActiveAndEnabled)
                    fitter.SetLayoutAlongAxis(axis);
            }
            foreach (LayoutGroup group in t.GetComponents<LayoutGroup>())
            {
                if (group.isActiveAndEnabled)
                    group.SetLayoutAlongAxis(axis);
            }
            for (int i = 0; i < t.childCount; i++)
                SetLayout(t.GetChild(i), axis);
        }
    }
}
