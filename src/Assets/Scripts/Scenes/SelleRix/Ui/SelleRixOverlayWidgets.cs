/*
 * Builds a vertically scrolling, read-only text body for overlay dialogs and keeps it sized to its
 * text. It also relabels a row of overlay buttons. CreateScrollableBody assembles a ScrollRect
 * with a masked viewport, a 12-unit scrollbar on the right and a top-anchored content object, and
 * returns the TextMeshPro label inside it. RefreshScrollableBody starts from that label and walks
 * up to the content and the ScrollRect. It measures the label's current text at the viewport
 * width, then sizes the text and content and forces layout, so the scroll range matches the text.
 * RefreshOverlayButtonLabels sets each button's text from a localization key taken from the
 * button's object name.
 */
using Assets.Scripts.Conf;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix.Ui
{
    public static class SelleRixOverlayWidgets
    {
        /// <summary>
        /// Takes the minimum height from the metrics' percentage of layout height and uses a fixed
        /// flexible-height weight of 8.
        /// </summary>
        public static TextMeshProUGUI CreateScrollableBody(Transform layoutParent, DialogLayoutMetrics metrics, SelleRixDialogInputScope inputScope = null)
        {
            var minHeight = metrics.HeightLayoutUnits(SelleRixUiTheme.DialogScrollBodyHeightPercent);
            return CreateScrollableBody(layoutParent, minHeight, 8f, metrics, inputScope);
        }

        /// <summary>
        /// Builds BodyScroll &gt; Viewport &gt; Content &gt; Text, with BodyScroll &gt; Scrollbar
        /// &gt; Handle beside the viewport. Only the label is returned, so RefreshScrollableBody
        /// later finds the rest through the label's parents.
        /// </summary>
        public static TextMeshProUGUI CreateScrollableBody(Transform layoutParent, float minHeight = 200f, float heightWeight = 8f, DialogLayoutMetrics metrics = default, SelleRixDialogInputScope inputScope = null)
        {
            var scrollRoot = new GameObject("BodyScroll", typeof(RectTransform));
            scrollRoot.transform.SetParent(layoutParent, false);
            var scrollElement = scrollRoot.AddComponent<LayoutElement>();
            // The weight shares spare height among siblings in the parent layout, and minHeight
            // stops the body from shrinking below that size.
            scrollElement.flexibleHeight = heightWeight;
            scrollElement.minHeight = minHeight;
            var scroll = scrollRoot.AddComponent<ScrollRect>();
            scroll.horizontal = false;
            scroll.vertical = true;
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.scrollSensitivity = SelleRixUgUiDialogScaffold.DialogScrollWheelSensitivity;

            var viewportRoot = new GameObject("Viewport", typeof(RectTransform));
            var viewportRt = viewportRoot.GetComponent<RectTransform>();
            viewportRoot.transform.SetParent(scrollRoot.transform, false);
            viewportRt.anchorMin = Vector2.zero;
            viewportRt.anchorMax = Vector2.one;
            viewportRt.offsetMin = Vector2.zero;
            // The 12-unit right inset leaves room for the scrollbar, which is also 12 wide. If one
            // width changes, the other must change with it.
            viewportRt.offsetMax = new Vector2(-12f, 0f);
            var viewportImg = viewportRoot.AddComponent<Image>();
            viewportImg.color = SelleRixUiTheme.FieldBackground;
            // The raycast-enabled Image gives the Mask its shape and lets drags and wheel input
            // land on the body even over empty space.
            viewportImg.raycastTarget = true;
            viewportRoot.AddComponent<Mask>().showMaskGraphic = true;

            var scrollbarRoot = new GameObject("Scrollbar", typeof(RectTransform));
            scrollbarRoot.transform.SetParent(scrollRoot.transform, false);
            var scrollbarRt = scrollbarRoot.GetComponent<RectTransform>();
            scrollbarRt.anchorMin = new Vector2(1f, 0f);
            scrollbarRt.anchorMax = new Vector2(1f, 1f);
            scrollbarRt.pivot = new Vector2(1f, 0.5f);
            scrollbarRt.offsetMin = new Vector2(-12f, 0f);
            scrollbarRt.offsetMax = Vector2.zero;
            scrollbarRoot.AddComponent<Image>().color = SelleRixUiTheme.FieldBackground;

            var handleRoot = new GameObject("Handle", typeof(RectTransform));
            handleRoot.transform.SetParent(scrollbarRoot.transform, false);
            var handleRt = handleRoot.GetComponent<RectTransform>();
            handleRt.anchorMin = Vector2.zero;
            handleRt.anchorMax = Vector2.one;
            handleRt.offsetMin = Vector2.zero;
            handleRt.offsetMax = Vector2.zero;
            var handleImg = handleRoot.AddComponent<Image>();
            handleImg.color = SelleRixUiTheme.ButtonBackground;

            var scrollbar = scrollbarRoot.AddComponent<Scrollbar>();
            // BottomToTop matches ScrollRect's vertical normalized position, where 1 is the top of
            // the content.
            scrollbar.direction = Scrollbar.Direction.BottomToTop;
            scrollbar.handleRect = handleRt;
            scrollbar.targetGraphic = handleImg;

            var contentRoot = new GameObject("Content", typeof(RectTransform));
            var contentRt = contentRoot.GetComponent<RectTransform>();
            contentRoot.transform.SetParent(viewportRt, false);
            // The content is anchored to the top and stretches across the width. Its top pivot
            // makes any extra height grow downward, so position 1 shows the start of the text.
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.offsetMin = Vector2.zero;
            contentRt.offsetMax = Vector2.zero;

            var fitter = contentRoot.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var vlg = contentRoot.AddComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(8, 8, 8, 8);
            vlg.childAlignment = TextAnchor.UpperLeft;
            vlg.childControlWidth = true;
            // The layout group controls width only, so text height is never set by the group.
            // RefreshScrollableBody writes it explicitly.
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;

            var textRoot = new GameObject("Text", typeof(RectTransform));
            textRoot.transform.SetParent(contentRoot.transform, false);
            var label = textRoot.AddComponent<TextMeshProUGUI>();
            // If metrics carry no positive body font size, a base size of 22 is scaled for mobile
            // instead.
            var scaledFont = metrics.BodyFontSize > 0f ? metrics.BodyFontSize : MobileUiFontScale.ScaledTmpFontSize(22f);
            label.fontSize = scaledFont;
            label.alignment = TextAlignmentOptions.TopLeft;
            SelleRixUgUiStyles.SetWordWrapping(label, true);
            // With rich text off, any markup in the body text is shown literally instead of being
            // parsed.
            label.richText = false;
            SelleRixUgUiStyles.ApplyBodyLabel(label);

            var textRt = textRoot.GetComponent<RectTransform>();
            textRt.anchorMin = new Vector2(0f, 1f);
            textRt.anchorMax = new Vector2(1f, 1f);
            textRt.pivot = new Vector2(0.5f, 1f);
            textRt.offsetMin = Vector2.zero;
            textRt.offsetMax = Vector2.zero;

            var textElement = textRoot.AddComponent<LayoutElement>();
            textElement.flexibleWidth = 1f;

            scroll.viewport = viewportRt;
            scroll.content = contentRt;
            scroll.verticalScrollbar = scrollbar;
            // Permanent keeps the scrollbar drawn even when the text fits, so the 12-unit inset
            // never shows as a gap.
            scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.Permanent;
            // The input scope may be null; it is passed through unchanged together with the scroll
            // rect.
            SelleRixUgUiDialogScaffold.RegisterScrollRect(inputScope, scroll);

            return label;
        }

        /// <summary>
        /// Call this after changing label.text. It expects the hierarchy built above, but falls
        /// back to zero padding and skips the content and scroll steps when those parents are
        /// missing.
        /// </summary>
        public static void RefreshScrollableBody(TextMeshProUGUI label, bool resetToTop = false)
        {
            if (label == null)
            {
                return;
            }

            var scroll = label.GetComponentInParent<ScrollRect>();
            var contentRt = label.transform.parent as RectTransform;
            var textRt = label.rectTransform;
            var vlg = contentRt != null ? contentRt.GetComponent<VerticalLayoutGroup>() : null;
            // With the default 8-unit padding on every side, both the horizontal and the vertical
            // pad are 16.
            var horizontalPad = vlg != null ? vlg.padding.horizontal : 0f;
            var verticalPad = vlg != null ? vlg.padding.vertical : 0f;
            var textWidth = ResolveScrollableBodyTextWidth(scroll, textRt, horizontalPad);

            textRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textWidth);

            // The mesh is regenerated only once both the requested width and the applied rect
            // width exceed 1 unit.
            if (textWidth > 1f && textRt.rect.width > 1f)
            {
                label.ForceMeshUpdate(true);
            }

            // Takes the larger of two heights: the text measured at the fixed width with unbounded
            // height, and the label's own preferred height.
            var preferredHeight = Mathf.Max(
                label.GetPreferredValues(label.text, textWidth, float.PositiveInfinity).y,
                label.preferredHeight);
            textRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferredHeight);

            var textLayout = label.GetComponent<LayoutElement>();
            if (textLayout != null)
            {
                textLayout.preferredHeight = preferredHeight;
            }

            if (contentRt != null)
            {
                // The content height is the text height plus vertical padding, for example 300 +
                // 16 = 316. The rebuild then applies this before the canvas update.
                contentRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferredHeight + verticalPad);
                LayoutRebuilder.ForceRebuildLayoutImmediate(contentRt);
            }

            // The canvases are updated before the scroll position is set, so the ScrollRect sees
            // the new content size. A position of 1 shows the top.
            Canvas.ForceUpdateCanvases();
            if (scroll != null && resetToTop)
            {
                scroll.verticalNormalizedPosition = 1f;
            }
        }

        /// <summary>
        /// Resolves the width in stages, stopping once it exceeds 1: read the viewport (or text)
        /// width, retry after a canvas update, retry after rebuilding the scroll rect's layout,
        /// then use 82% of the canvas or screen width. Example: a viewport of 0 on a 1000-wide
        /// canvas gives 820, minus 16 padding, which is 804. The result is never below 1.
        /// </summary>
        private static float ResolveScrollableBodyTextWidth(ScrollRect scroll, RectTransform textRt, float horizontalPadding)
        {
            var viewportWidth = scroll != null && scroll.viewport != null ? scroll.viewport.rect.width : textRt.rect.width;
            if (viewportWidth <= 1f)
            {
                Canvas.ForceUpdateCanvases();
                viewportWidth = scroll != null && scroll.viewport != null ? scroll.viewport.rect.width : textRt.rect.width;
            }

            if (viewportWidth <= 1f && scroll != null)
            {
                var scrollRt = scroll.transform as RectTransform;
                if (scrollRt != null)
                {
                    LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRt);
                    viewportWidth = scroll.viewport != null ? scroll.viewport.rect.width : viewportWidth;
                }
            }

            if (viewportWidth <= 1f && scroll != null)
            {
                var canvas = scroll.GetComponentInParent<Canvas>();
                if (canvas != null && canvas.pixelRect.width > 1f)
                {
                    viewportWidth = canvas.pixelRect.width * 0.82f;
                }
                else if (Screen.width > 1f)
                {
                    viewportWidth = Screen.width * 0.82f;
                }
            }

            return Mathf.Max(1f, viewportWidth - horizontalPadding);
        }

        /// <summary>
        /// Each child of buttonRow that has a TextMeshPro label gets localized text. The key comes
        /// from the child's name with underscores turned into dots, so "menu_ok" looks up
        /// "menu.ok". Children without a label are skipped.
        /// </summary>
        public static void RefreshOverlayButtonLabels(Transform buttonRow, DialogLayoutMetrics metrics = default)
        {
            if (buttonRow == null)
            {
                return;
            }

            // A non-positive button height means no usable metrics were passed, so they are
            // computed from the standard settings' minimal Y/X ratio.
            if (metrics.ButtonHeight <= 0f)
            {
                metrics = DialogLayoutMetrics.Compute(Assets.Scripts.Conf.GameSettings.Standard().MinimalYXRatioPercent);
            }

            foreach (Transform btn in buttonRow)
            {
                var label = btn.GetComponentInChildren<TextMeshProUGUI>();
                if (label == null)
                {
                    continue;
                }

                var key = btn.name.Replace('_', '.');
                label.text = HexLocalization.Get(key);
                var button = btn.GetComponent<Button>();
                if (button != null)
                {
                    MobileUiFontScale.ApplyMenuActionButton(button, metrics);
                }
            }
        }
    }
}
