/*
 * Keeps a tutorial text band near the top of the upper menu canvas. EnsureOn reuses a bar found
 * under the dispatcher or builds a new one. Layout sizes it through TutorialTextBarLayout with the
 * user's minimal Y/X ratio and refits the font. Update re-lays out after a screen-size change.
 * ShowText passes marked text through TutorialRichText so mark content keeps the label's color.
 */
namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    using Assets.Scripts.Conf;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Assets.Scripts.Scenes.SelleRix.Ui;

    /// <summary>
    /// Top tutorial text band: 79% to 91% height.
    /// </summary>
    public sealed class TutorialTextBarController : MonoBehaviour
    {
        /// <summary>
        /// The vertical band in percent of height, handed to TutorialTextBarLayout.
        /// </summary>
        public const float FromYPercent = 79f;
        public const float ToYPercent = 91f;
        public const float HorizontalFromFraction = 0.03f;
        public const float HorizontalToFraction = 0.97f;
        /// <summary>
        /// Upper and lower base font sizes for TutorialTextBarTextFit.
        /// </summary>
        public const float FontSizeMaxBase = 18f;
        public const float FontSizeMinBase = 9f;
        /// <summary>
        /// A near-white, slightly translucent band color.
        /// </summary>
        private static readonly Color BarColor = new Color(0.92f, 0.97f, 1f, 0.96f);

        private DispatcherScript dispatcher;
        private TextMeshProUGUI label;
        private RectTransform barRect;
        /// <summary>
        /// The screen size from the last Layout, which Update checks against.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;

        /// <summary>
        /// Null for a missing dispatcher or canvas. Only the dispatcher's hierarchy, inactive
        /// objects included, is searched, so a bar outside it leads to a new one. A reused bar is
        /// reparented if needed, rebound to this dispatcher and laid out again.
        /// </summary>
        public static TutorialTextBarController EnsureOn(DispatcherScript dispatcher)
        {
            if (dispatcher == null)
                return null;

            RectTransform menuCanvas = FindMenuCanvasRect(dispatcher);
            if (menuCanvas == null)
                return null;

            TutorialTextBarController existing =
                dispatcher.GetComponentInChildren<TutorialTextBarController>(true);
            if (existing != null)
            {
                if (existing.transform.parent != menuCanvas)
                    existing.transform.SetParent(menuCanvas, false);
                existing.dispatcher = dispatcher;
                existing.Layout();
                // The last sibling draws over the other canvas children.
                existing.transform.SetAsLastSibling();
                return existing;
            }

            GameObject go = new GameObject(
                "TutorialTextBar",
                typeof(RectTransform));
            go.transform.SetParent(menuCanvas, false);

            TutorialTextBarController ctrl =
                go.AddComponent<TutorialTextBarController>();
            ctrl.dispatcher = dispatcher;
            ctrl.Build();
            ctrl.Layout();
            ctrl.transform.SetAsLastSibling();
            return ctrl;
        }

        public void ShowText(string text)
        {
            // Shows and lays out the bar first. Null text is treated as empty.
            Show();
            if (label != null)
            {
                label.text = TutorialRichText.KeepStandardFontInsideMark(
                    text ?? string.Empty, label.color);
                ApplyAutoSize();
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
            transform.SetAsLastSibling();
            Layout();
        }

        public void ClearText()
        {
            if (label != null)
                label.text = string.Empty;
        }

        /// <summary>
        /// Clears the text before deactivating, so a later Show alone gives an empty band.
        /// </summary>
        public void Hide()
        {
            ClearText();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Called only on creation. The background and label ignore raycasts so clicks reach what
        /// lies below. The label is inset 12 px horizontally and 6 px vertically.
        /// </summary>
        private void Build()
        {
            barRect = GetComponent<RectTransform>();

            Image bg = gameObject.AddComponent<Image>();
            bg.color = BarColor;
            bg.raycastTarget = false;

            GameObject labelGO = new GameObject("Label", typeof(RectTransform));
            labelGO.transform.SetParent(transform, false);
            RectTransform labelRect = labelGO.GetComponent<RectTransform>();
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = new Vector2(12f, 6f);
            labelRect.offsetMax = new Vector2(-12f, -6f);

            label = labelGO.AddComponent<TextMeshProUGUI>();
            label.color = SelleRixUiTheme.ButtonText;
            label.raycastTarget = false;
            // Uses the TMP default font asset when the label has none.
            if (label.font == null && TMPro.TMP_Settings.defaultFontAsset != null)
                label.font = TMPro.TMP_Settings.defaultFontAsset;
            ApplyAutoSize();
        }

        private void Layout()
        {
            if (barRect == null)
                barRect = GetComponent<RectTransform>();

            // Stored before layout, so Update waits for the next size change.
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            TutorialTextBarLayout.Apply(
                barRect,
                FromYPercent,
                ToYPercent,
                ResolveMinimalYXRatioPercent());
            ApplyAutoSize();
        }

        private void Update()
        {
            // Skips until barRect exists and when the screen size is unchanged.
            if (barRect == null)
                return;
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight)
                return;
            Layout();
        }

        private float ResolveMinimalYXRatioPercent()
        {
            float? pct = dispatcher?.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent;
            // The user's ratio when available, otherwise the standard settings' ratio.
            return pct ?? GameSettings.Standard().MinimalYXRatioPercent;
        }

        private void ApplyAutoSize()
        {
            TutorialTextBarTextFit.Apply(label, FontSizeMaxBase, FontSizeMinBase);
        }

        private static RectTransform FindMenuCanvasRect(DispatcherScript dispatcher)
        {
            // Searches the upper menu's children, inactive included, for a canvas, then its
            // parents.
            if (dispatcher?.UpperMenuControllerGO == null)
                return null;
            Canvas canvas = dispatcher.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
            if (canvas == null)
                canvas = dispatcher.UpperMenuControllerGO.GetComponentInParent<Canvas>();
            return canvas != null ? canvas.GetComponent<RectTransform>() : null;
        }
    }
}
