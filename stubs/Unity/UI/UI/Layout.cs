// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
using System.Collections.Generic;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Sizes an object asks of the group it sits in; a negative value is not set.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        public float minWidth { get; set; } = -1;
        public float minHeight { get; set; } = -1;
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }

    /// <summary>What an object needs along one axis: at least Min, Preferred if there is room, a Flexible share of the rest.</summary>
    internal struct LayoutNeed
    {
        public float Min, Preferred, Flexible;

        /// <summary>
        /// From its LayoutElement where set, else from its content (a layout group's children, a text's size);
        /// axis 0 is the width, 1 the height.
        /// </summary>
        public static LayoutNeed Of(RectTransform rt, int axis)
        {
            LayoutNeed need = new LayoutNeed();
            LayoutGroup group = rt.GetComponent<LayoutGroup>();
            TMP_Text text = rt.GetComponent<TMP_Text>();
            if (group != null && group.isActiveAndEnabled)
                need = group.Content(axis);
            else if (text != null && text.isActiveAndEnabled)
                need.Preferred = axis == 0 ? text.preferredWidth : text.preferredHeight;
            LayoutElement e = rt.GetComponent<LayoutElement>();
            if (e != null && e.isActiveAndEnabled)
            {
                float min = axis == 0 ? e.minWidth : e.minHeight;
                float preferred = axis == 0 ? e.preferredWidth : e.preferredHeight;
                float flexible = axis == 0 ? e.flexibleWidth : e.flexibleHeight;
                if (min >= 0) need.Min = min;
                if (preferred >= 0) need.Preferred = preferred;
                if (flexible >= 0) need.Flexible = flexible;
            }
            need.Preferred = Mathf.Max(need.Min, need.Preferred);
            return need;
        }
    }

    /// <summary>
    /// Places its active children one after another (vertical: top down; horizontal: left to right) inside its
    /// padding, spacing apart, and anchors them at its top left corner. Along its axis each child gets its
    /// preferred size; room left over goes to the flexible children in proportion, or, with none, moves the row
    /// by the alignment; too little room takes from each child's preferred-minus-min in proportion. Across, a
    /// child gets the inner size if flexible, else its preferred size up to the inner size, placed by the
    /// alignment. Where the group does not control a child's size, the child keeps it inside its cell.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandWidth { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;
        public bool reverseArrangement { get; set; }

        /// <summary>0: children side by side; 1: stacked.</summary>
        internal abstract int Axis { get; }

        private List<RectTransform> Children()
        {
            List<RectTransform> list = new List<RectTransform>();
            foreach (Transform t in transform)
            {
                if (t is RectTransform && t.gameObject.activeInHierarchy)
                    list.Add((RectTransform)t);
            }
            if (reverseArrangement)
                list.Reverse();
            return list;
        }

        private LayoutNeed ChildNeed(RectTransform child, int axis)
        {
            LayoutNeed need;
            if (axis == 0 ? childControlWidth : childControlHeight)
            {
                need = LayoutNeed.Of(child, axis);
            }
            else
            {
                need = new LayoutNeed();
                need.Min = need.Preferred = child.sizeDelta[axis];
            }
            if (axis == 0 ? childForceExpandWidth : childForceExpandHeight)
                need.Flexible = Mathf.Max(need.Flexible, 1);
            return need;
        }

        /// <summary>The children's needs summed along the axis (with spacing) or the largest across, plus padding.</summary>
        internal LayoutNeed Content(int axis)
        {
            LayoutNeed sum = new LayoutNeed();
            List<RectTransform> children = Children();
            foreach (RectTransform child in children)
            {
                LayoutNeed c = ChildNeed(child, axis);
                if (axis == Axis)
                {
                    sum.Min += c.Min;
                    sum.Preferred += c.Preferred;
                    sum.Flexible += c.Flexible;
                }
                else
                {
                    sum.Min = Mathf.Max(sum.Min, c.Min);
                    sum.Preferred = Mathf.Max(sum.Preferred, c.Preferred);
                    sum.Flexible = Mathf.Max(sum.Flexible, c.Flexible);
                }
            }
            float pad = axis == 0 ? padding.horizontal : padding.vertical;
            float gaps = axis == Axis && children.Count > 1 ? spacing * (children.Count - 1) : 0;
            sum.Min += pad + gaps;
            sum.Preferred += pad + gaps;
            return sum;
        }

        internal void Arrange(int axis)
        {
            RectTransform rt = (RectTransform)transform;
            float inner = rt.rect.size[axis] - (axis == 0 ? padding.horizontal : padding.vertical);
            float start = axis == 0 ? padding.left : padding.top;
            float align = (axis == 0 ? (int)childAlignment % 3 : (int)childAlignment / 3) * 0.5f;
            bool control = axis == 0 ? childControlWidth : childControlHeight;
            List<RectTransform> children = Children();
            if (axis != Axis)
            {
                foreach (RectTransform child in children)
                {
                    LayoutNeed c = ChildNeed(child, axis);
                    float cell = Mathf.Max(c.Min, c.Flexible > 0 ? inner : Mathf.Min(inner, c.Preferred));
                    Place(child, axis, start + (inner - cell) * align, cell, control, align);
                }
                return;
            }
            LayoutNeed total = Content(axis);
            float free = inner - (total.Preferred - (axis == 0 ? padding.horizontal : padding.vertical));
            float shrink = 0, grow = 0;
            if (free < 0 && total.Preferred > total.Min)
                shrink = Mathf.Min(1, -free / (total.Preferred - total.Min));
            else if (free > 0 && total.Flexible > 0)
                grow = free / total.Flexible;
            else if (free > 0)
                start += free * align;
            foreach (RectTransform child in children)
            {
                LayoutNeed c = ChildNeed(child, axis);
                float cell = c.Preferred - (c.Preferred - c.Min) * shrink + c.Flexible * grow;
                Place(child, axis, start, cell, control, align);
                start += cell + spacing;
            }
        }

        /// <summary>Puts the child in the cell that starts at 'at' (from the left or the top) and is 'cell' long.</summary>
        private static void Place(RectTransform child, int axis, float at, float cell, bool control, float align)
        {
            child.anchorMin = child.anchorMax = new Vector2(0f, 1f);
            Vector2 size = child.sizeDelta;
            if (control)
                size[axis] = cell;
            child.sizeDelta = size;
            at += (cell - size[axis]) * align;
            Vector2 pos = child.anchoredPosition;
            pos[axis] = axis == 0 ? at + size.x * child.pivot.x : -at - size.y * (1f - child.pivot.y);
            child.anchoredPosition = pos;
        }
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
        internal override int Axis => 0;
    }

    public class VerticalLayoutGroup : LayoutGroup
    {
        internal override int Axis => 1;
    }

    /// <summary>Sizes its own object to its preferred size (see LayoutNeed) on the axes set to PreferredSize.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            Unconstrained,
            PreferredSize
        }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }

        internal void Fit(int axis)
        {
            if ((axis == 0 ? horizontalFit : verticalFit) == FitMode.PreferredSize)
                ((RectTransform)transform).SetSizeWithCurrentAnchors((RectTransform.Axis)axis, LayoutNeed.Of((RectTransform)transform, axis).Preferred);
        }
    }

    /// <summary>
    /// The layout pass over a tree: widths, then heights (a text's height follows its width), each from the top
    /// down, fitter before group on each object. Run twice, so that a size a fitter sets below a group that
    /// does not size its children reaches that group. Done once a frame after LateUpdate (Canvas), before
    /// raycasts, and when the game asks.
    /// </summary>
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot != null)
                Rebuild(layoutRoot);
        }

        internal static void RebuildAll()
        {
            foreach (Canvas canvas in Object.FindObjectsOfType<Canvas>())
            {
                if (canvas.isActiveAndEnabled && canvas.isRootCanvas)
                {
                    canvas.DriveRootRect();
                    Rebuild(canvas.transform);
                }
            }
        }

        private static void Rebuild(Transform root)
        {
            for (int i = 0; i < 4; i++)
                Arrange(root, i % 2);
        }

        private static void Arrange(Transform t, int axis)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            ContentSizeFitter fitter = t.GetComponent<ContentSizeFitter>();
            if (fitter != null && fitter.isActiveAndEnabled)
                fitter.Fit(axis);
            LayoutGroup group = t.GetComponent<LayoutGroup>();
            if (group != null && group.isActiveAndEnabled)
                group.Arrange(axis);
            foreach (Transform child in t)
                Arrange(child, axis);
        }
    }
}
