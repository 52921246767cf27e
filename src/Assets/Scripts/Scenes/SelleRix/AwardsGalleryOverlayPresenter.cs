/*
 * Builds a full-screen awards overlay on first use and lists the coin row first, then the earned
 * awards from AwardsBarController's cached entries. The overlay has its own screen-space canvas,
 * and the root stays inactive until Show. Show lays out the chrome from the current settings,
 * refreshes the localized texts, rebuilds every row, then activates the root and the input scope.
 * ApplyChromeLayout records the screen size; TickLayout redoes the layout and the rows only while
 * visible and only when that size has changed. Hide turns off the input scope and then the root.
 */
using System;
using static Assets.Scripts.Auth.CollectibleApi;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Awards quantities gallery overlay in SelleRix (hidden until the awards bar is clicked).
    /// Coins are always the first row; earned non-coin awards follow.
    /// </summary>
    public class AwardsGalleryOverlayPresenter
    {
        /// <summary>
        /// Transform the overlay root is attached under in BuildUi.
        /// </summary>
        private readonly Transform parent;
        /// <summary>
        /// Supplies the user configuration, which gives both the total score for the coin row and
        /// the minimal Y/X ratio that drives the dialog metrics.
        /// </summary>
        private readonly DispatcherScript disp;

        /// <summary>
        /// Null until EnsureBuilt. Its activeSelf is what IsVisible and TickLayout read as
        /// visibility.
        /// </summary>
        private GameObject root;
        private RectTransform contentRt;
        private RectTransform titleRt;
        private RectTransform footerRt;
        private RectTransform scrollHostRt;
        private Transform listContent;
        private TextMeshProUGUI titleLabel;
        private Button closeButton;
        /// <summary>
        /// Recomputed in BuildUi and in every ApplyChromeLayout. CreateRow reads it, so rows built
        /// after a resize use the new sizes.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;

        /// <summary>
        /// Screen size seen by the last ApplyChromeLayout. TickLayout compares against it to detect
        /// a resize.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;

        public AwardsGalleryOverlayPresenter(Transform parent, DispatcherScript dispatcher)
        {
            this.parent = parent;
            this.disp = dispatcher;
        }

        public bool IsVisible => root != null && root.activeSelf;

        /// <summary>
        /// Idempotent: after the first call the existing root is kept. BuildUi returns the root
        /// inactive, so building alone shows nothing.
        /// </summary>
        public void EnsureBuilt()
        {
            if (root != null) return;
            root = BuildUi();
        }

        public void Show()
        {
            EnsureBuilt();
            // Layout runs before RebuildList so the new rows take their height and icon size from
            // freshly computed metrics.
            ApplyChromeLayout();
            if (titleLabel != null)
            {
                // The title and close label are re-read from HexLocalization on every Show, so a
                // language change takes effect the next time the overlay opens.
                titleLabel.text = HexLocalization.Get("awards.gallery_title");
            }

            if (closeButton != null)
            {
                SelleRixUgUiDialogScaffold.SetButtonLabel(closeButton, HexLocalization.Get("dialog.close"));
            }

            RebuildList();
            root.SetActive(true);
            // Moves the root to the end of its parent's children, so among those siblings it is
            // drawn last.
            root.transform.SetAsLastSibling();
            // Activated only after the root is visible, so cancel and focus handling start with
            // the overlay on screen.
            inputScope?.Activate();
        }

        public void Hide()
        {
            // Hiding an overlay that was never built does nothing. Otherwise input is released
            // before the root is deactivated.
            if (root == null) return;
            inputScope?.Deactivate();
            root.SetActive(false);
        }

        public void TickLayout()
        {
            if (root == null || !root.activeSelf) return;
            // For example, rotating from 1080x1920 to 1920x1080 changes the size, which triggers a
            // full layout and list rebuild. With no change, each call costs only this comparison.
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight) return;

            ApplyChromeLayout();
            RebuildList();
        }

        private void RebuildList()
        {
            if (listContent == null) return;

            // Walks the children backwards by index. Object.Destroy is deferred until the end of
            // the frame, so the old rows still exist while the new ones are added.
            for (int i = listContent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(listContent.GetChild(i).gameObject);
            }

            // Without a user configuration the coin row shows 0. AwardsDisplayList.Build clamps
            // the score into int range and always puts the coin row first.
            long totalScore = disp?.MyUserConf != null
                ? disp.MyUserConf.GetTotalScoreValue()
                : 0L;

            foreach (var entry in AwardsDisplayList.Build(AwardsBarController.CachedEntries, totalScore))
            {
                CreateRow(entry);
            }
        }

        /// <summary>
        /// Each row is a horizontal layout with a fixed-size icon on the left and a label that
        /// takes the remaining width.
        /// </summary>
        private void CreateRow(CollectibleEntry entry)
        {
            float rowHeight = AwardsGalleryOverlayLayout.RowHeight(dialogMetrics);
            float iconSize = AwardsGalleryOverlayLayout.RowIconSize(dialogMetrics);

            var row = new GameObject("AwardRow_" + entry.code, typeof(RectTransform));
            row.transform.SetParent(listContent, false);

            var rowLayout = row.AddComponent<HorizontalLayoutGroup>();
            rowLayout.spacing = dialogMetrics.Spacing;
            rowLayout.childAlignment = TextAnchor.MiddleLeft;
            rowLayout.childControlWidth = true;
            rowLayout.childControlHeight = true;
            rowLayout.childForceExpandWidth = false;
            rowLayout.childForceExpandHeight = false;

            // The same minimum and preferred height give every row exactly the row height from the
            // current metrics.
            var rowElement = row.AddComponent<LayoutElement>();
            rowElement.minHeight = rowHeight;
            rowElement.preferredHeight = rowHeight;

            var icon = new GameObject("Icon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            icon.transform.SetParent(row.transform, false);
            var iconLayout = icon.AddComponent<LayoutElement>();
            iconLayout.minWidth = iconSize;
            iconLayout.minHeight = iconSize;
            iconLayout.preferredWidth = iconSize;
            iconLayout.preferredHeight = iconSize;
            var iconImage = icon.GetComponent<Image>();
            iconImage.preserveAspect = true;
            iconImage.color = Color.white;

            if (AwardsDisplayList.IsCoin(entry))
            {
                // Coin rows use the awards bar's coin sprite. Other rows take the cached sprite
                // now, and the callback may swap in a refreshed one later.
                iconImage.sprite = AwardsBarController.LoadCoinSprite(disp);
            }
            else
            {
                iconImage.sprite = CollectibleImageCache.GetSprite(
                    entry.image_url,
                    entry.code,
                    refreshedSprite =>
                    {
                        // Unity reports destroyed objects as null, so a refresh that arrives after
                        // RebuildList has destroyed this row is ignored.
                        if (iconImage != null)
                        {
                            iconImage.sprite = refreshedSprite;
                        }
                    });
            }

            var labelObj = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            labelObj.transform.SetParent(row.transform, false);

            var labelElement = labelObj.AddComponent<LayoutElement>();
            labelElement.flexibleWidth = 1f;
            labelElement.minHeight = rowHeight;

            var label = labelObj.GetComponent<TextMeshProUGUI>();
            // Falls back to the TMP default font asset when the new component has none assigned.
            if (label.font == null && TMP_Settings.defaultFontAsset != null)
            {
                label.font = TMP_Settings.defaultFontAsset;
            }

            // A coin quantity of 250 reads as the localized coins word followed by "  x250". Other
            // awards show their own name with the same suffix.
            label.text = AwardsDisplayList.IsCoin(entry)
                ? HexLocalization.Get("awards.coins") + "  x" + entry.quantity
                : entry.name + "  x" + entry.quantity;
            // Auto-sizing shrinks long labels, from the body font size down to 12 at the smallest.
            label.enableAutoSizing = true;
            label.fontSizeMin = 12f;
            label.fontSizeMax = dialogMetrics.BodyFontSize;
            label.alignment = TextAlignmentOptions.Left;
            SelleRixUgUiStyles.ApplyBodyLabel(label);
        }

        private void ApplyChromeLayout()
        {
            // Uses the user's minimal Y/X ratio and falls back to the standard game settings when
            // the configuration or its settings are missing.
            float minYxRatio = disp.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent
                ?? GameSettings.Standard().MinimalYXRatioPercent;
            dialogMetrics = DialogLayoutMetrics.Compute(minYxRatio);

            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            if (contentRt != null)
            {
                VirtualScreenUiLayout.ApplyHorizontalBounds(contentRt, 0f, 1f, minYxRatio);
            }

            float horizontalPad = dialogMetrics.PanelPaddingHorizontal;
            float topPad = dialogMetrics.PanelPaddingTop;
            float footerH = AwardsGalleryOverlayLayout.CloseButtonHeight(dialogMetrics);
            float footerBottom = dialogMetrics.PanelPaddingBottom;

            if (titleRt != null)
            {
                // With a top padding of 20 and a title height of 60, the title spans from 80 to 20
                // below the panel's top edge, inset horizontally on both sides.
                titleRt.offsetMin = new Vector2(horizontalPad, -(topPad + AwardsGalleryOverlayLayout.TitleHeight(dialogMetrics)));
                titleRt.offsetMax = new Vector2(-horizontalPad, -topPad);
            }

            if (titleLabel != null)
            {
                titleLabel.fontSize = dialogMetrics.TitleFontSize;
            }

            if (footerRt != null)
            {
                footerRt.offsetMin = new Vector2(horizontalPad, footerBottom);
                footerRt.offsetMax = new Vector2(-horizontalPad, footerBottom + footerH);
                SelleRixUgUiDialogScaffold.ApplyDialogMetrics(footerRt, dialogMetrics);
            }

            if (scrollHostRt != null)
            {
                // The scroll host's anchors stretch over the whole panel. These offsets lift its
                // bottom above the footer block and drop its top below the header block.
                scrollHostRt.offsetMin = new Vector2(
                    horizontalPad,
                    AwardsGalleryOverlayLayout.FooterBlock(dialogMetrics));
                scrollHostRt.offsetMax = new Vector2(
                    -horizontalPad,
                    -AwardsGalleryOverlayLayout.HeaderBlock(dialogMetrics));
            }
        }

        private GameObject BuildUi()
        {
            float minYxRatio = disp.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent
                ?? GameSettings.Standard().MinimalYXRatioPercent;
            dialogMetrics = DialogLayoutMetrics.Compute(minYxRatio);

            var root = new GameObject("AwardsGalleryRoot", typeof(RectTransform));
            // Layer 5 is Unity's built-in UI layer.
            root.layer = 5;
            var rootRt = root.GetComponent<RectTransform>();
            rootRt.SetParent(parent, false);
            StretchFullScreen(rootRt);

            // An opaque full-screen image that is a raycast target takes clicks, so UI behind the
            // overlay cannot be clicked while it is open.
            var rootBg = root.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(rootBg, SelleRixUiTheme.PanelBackground);
            rootBg.raycastTarget = true;

            // An overriding canvas with sort order 120 draws the overlay above canvases with lower
            // sorting orders, whatever its position in the hierarchy.
            var overlayCanvas = root.AddComponent<Canvas>();
            overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            overlayCanvas.overrideSorting = true;
            overlayCanvas.sortingOrder = AwardsGalleryOverlayLayout.OverlaySortingOrder;

            var scaler = root.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            // A match value of 0.5 weighs width and height equally when scaling from the 1080x1920
            // reference.
            scaler.matchWidthOrHeight = 0.5f;

            if (root.GetComponent<GraphicRaycaster>() == null)
            {
                root.AddComponent<GraphicRaycaster>();
            }

            contentRt = SelleRixUgUiDialogScaffold.CreatePanelRoot(rootRt, "AwardsGalleryPanel");
            // The input scope lives on the panel, and cancel input closes the overlay the same way
            // the close button does.
            inputScope = SelleRixDialogInputScope.Attach(contentRt);
            inputScope.SetCancelAction(Hide);

            var titleObj = new GameObject("Title", typeof(RectTransform));
            titleObj.transform.SetParent(contentRt, false);
            titleRt = titleObj.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 1f);
            titleRt.anchorMax = new Vector2(1f, 1f);
            titleRt.pivot = new Vector2(0.5f, 1f);
            titleLabel = titleObj.AddComponent<TextMeshProUGUI>();
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Top;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            var scrollObj = new GameObject("ScrollHost", typeof(RectTransform));
            scrollObj.transform.SetParent(contentRt, false);
            scrollHostRt = scrollObj.GetComponent<RectTransform>();
            scrollHostRt.anchorMin = Vector2.zero;
            scrollHostRt.anchorMax = Vector2.one;

            var scrollResult = SelleRixUgUiDialogScaffold.CreateScrollArea(
                scrollHostRt,
                dialogMetrics,
                "AwardsScroll",
                useSettingsPadding: false,
                inputScope: inputScope);
            // Rows are added under this scroll content and cleared again by RebuildList.
            listContent = scrollResult.Content;

            var footerObj = new GameObject("Footer", typeof(RectTransform));
            footerObj.transform.SetParent(contentRt, false);
            footerRt = footerObj.GetComponent<RectTransform>();
            footerRt.anchorMin = new Vector2(0f, 0f);
            footerRt.anchorMax = new Vector2(1f, 0f);
            footerRt.pivot = new Vector2(0.5f, 0f);

            closeButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                footerObj.transform,
                "CloseAwardsGallery",
                HexLocalization.Get("dialog.close"),
                Hide,
                dialogMetrics,
                inputScope);
            // The close button fills the footer, whose height ApplyChromeLayout sets to the button
            // height.
            StretchFullScreen(closeButton.GetComponent<RectTransform>());
            inputScope.SetFirstFocus(closeButton);

            // Layout runs once before the root is deactivated. Show applies it again before the
            // overlay becomes visible.
            ApplyChromeLayout();
            root.SetActive(false);
            return root;
        }

        private static void StretchFullScreen(RectTransform rt)
        {
            // Despite the name, this fills the parent rect, not the screen itself.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
