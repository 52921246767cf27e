/*
 * Shows a full-screen, first-run language picker and blocks a coroutine until the user taps a
 * language. The UI is built lazily on first use and kept hidden between runs. RunUntilSelected
 * activates it and a dialog input scope, then yields each frame until a button handler sets
 * resolved. Picking a language stores and saves it in the game settings, marks the first-run
 * choice as done and applies it through the dispatcher. There is no cancel path: the loop ends
 * only through a language button.
 */
using System.Collections;
using Assets.Scripts.App;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// First-run language picker — scrollable language list.
    /// </summary>
    public class LanguageSelectionOverlayPresenter
    {
        /// <summary>
        /// Codes are normalized before they are stored. Labels are shown untranslated and also name
        /// the button objects. Array order is the on-screen order, and the first entry receives
        /// initial focus.
        /// </summary>
        private static readonly (string code, string label)[] LanguageOptions =
        {
            ("en", "English"),
            ("de", "Deutsch"),
            ("it", "Italiano"),
            ("ru", "Русский"),
            ("fr", "Français"),
            ("es", "Español"),
        };

        private readonly RectTransform parent;
        private readonly DispatcherScript disp;

        private GameObject root;
        private GameObject panel;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI hintLabel;
        /// <summary>
        /// Set only by OnLanguageChosen; it ends the wait loop in RunUntilSelected.
        /// </summary>
        private bool resolved;
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private Button firstLanguageButton;
        private ScrollRect languageScrollRect;

        public LanguageSelectionOverlayPresenter(RectTransform parent, DispatcherScript dispatcher)
        {
            this.parent = parent;
            disp = dispatcher;
        }

        /// <summary>
        /// Builds on first call, then resets resolved so a repeated run waits for a new choice.
        /// Yielding null checks once per frame. The overlay is hidden and the input scope released
        /// only after a selection.
        /// </summary>
        public IEnumerator RunUntilSelected()
        {
            EnsureBuilt();
            resolved = false;
            dialogMetrics = DialogLayoutMetrics.Compute(disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent);
            RefreshLocalizedLabels();
            root.SetActive(true);
            inputScope?.Activate();
            while (!resolved)
                yield return null;
            root.SetActive(false);
            inputScope?.Deactivate();
        }

        /// <summary>
        /// Null checks let this be called before the UI exists; it only rewrites the title and hint
        /// text.
        /// </summary>
        public void RefreshLocalizedLabels()
        {
            if (titleLabel != null)
            {
                titleLabel.text = HexLocalization.Get("language_select.title");
            }
            if (hintLabel != null)
            {
                hintLabel.text = HexLocalization.Get("language_select.hint");
            }
        }

        /// <summary>
        /// Idempotent: the hierarchy is created once and reused by every later run.
        /// </summary>
        public void EnsureBuilt()
        {
            if (root != null)
            {
                return;
            }
            root = BuildUi(parent);
        }

        /// <summary>
        /// Stores and persists the choice, and marks first-run selection as done, before applying
        /// the language. Setting resolved last lets the waiting coroutine exit on its next frame.
        /// </summary>
        private void OnLanguageChosen(string languageCode)
        {
            languageCode = GameSettings.NormalizeLanguageCode(languageCode);
            disp.MyUserConf.MyGameSettings.LanguageCode = languageCode;
            disp.MyUserConf.SaveGameSettings();
            FirstRunLanguageService.MarkSelected();
            disp.ApplyLanguage(languageCode, false);
            resolved = true;
        }

        /// <summary>
        /// Layout sizes come from metrics computed here, at build time.
        /// </summary>
        private GameObject BuildUi(RectTransform parentRt)
        {
            dialogMetrics = DialogLayoutMetrics.Compute(disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent);

            var overlay = new GameObject("LanguageSelectionRoot", typeof(RectTransform));
            var overlayRt = overlay.GetComponent<RectTransform>();
            overlayRt.SetParent(parentRt, false);
            StretchFullScreen(overlayRt);

            // The input scope lives on the overlay. The empty cancel action means cancel input
            // leaves the picker open.
            inputScope = SelleRixDialogInputScope.Attach(overlayRt);
            inputScope.SetCancelAction(() => { /* first-run: no cancel */ });

            // A raycast-target image over the whole parent catches pointer input, so UI beneath
            // the overlay cannot be clicked.
            var overlayImg = overlay.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(overlayImg, SelleRixUiTheme.PanelBackground);
            overlayImg.raycastTarget = true;

            var panelObj = new GameObject("LanguageSelectionPanel", typeof(RectTransform));
            var panelRt = panelObj.GetComponent<RectTransform>();
            panelRt.SetParent(overlayRt, false);
            StretchFullScreen(panelRt);
            panel = panelObj;

            var vlg = panelObj.AddComponent<VerticalLayoutGroup>();
            // RectOffset takes whole pixels, so the float metrics are rounded.
            vlg.padding = new RectOffset(
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingTop),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingBottom));
            vlg.spacing = dialogMetrics.Spacing;
            vlg.childAlignment = TextAnchor.UpperCenter;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true;
            // Children keep their own heights, so only the list, with flexibleHeight 1, takes up
            // the space left after the title and hint.
            vlg.childForceExpandHeight = false;

            var titleGo = new GameObject("Title", typeof(RectTransform));
            titleGo.transform.SetParent(panelObj.transform, false);
            var titleLe = titleGo.AddComponent<LayoutElement>();
            titleLe.minHeight = dialogMetrics.TitleRowHeight;
            titleLe.flexibleHeight = 0f;
            titleLabel = titleGo.AddComponent<TextMeshProUGUI>();
            titleLabel.fontSize = dialogMetrics.TitleFontSize;
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            var hintGo = new GameObject("Hint", typeof(RectTransform));
            hintGo.transform.SetParent(panelObj.transform, false);
            var hintLe = hintGo.AddComponent<LayoutElement>();
            hintLe.minHeight = dialogMetrics.LabelRowHeight;
            hintLe.flexibleHeight = 0f;
            hintLabel = hintGo.AddComponent<TextMeshProUGUI>();
            hintLabel.fontSize = dialogMetrics.BodyFontSize;
            hintLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.SetWordWrapping(hintLabel, true);
            SelleRixUgUiStyles.ApplyBodyLabel(hintLabel);

            // The scroll rect is registered with the input scope, together with the focusable
            // buttons, for dialog navigation.
            var listContent = CreateScrollableLanguageList(panelObj.transform, dialogMetrics, out languageScrollRect);
            SelleRixUgUiDialogScaffold.RegisterScrollRect(inputScope, languageScrollRect);

            foreach (var opt in LanguageOptions)
            {
                // Each lambda binds to its own copy of the code, so each button reports its own
                // language.
                var capturedCode = opt.code;
                var btn = CreateLanguageButton(listContent.gameObject, opt.label, () => OnLanguageChosen(capturedCode), dialogMetrics);
                if (firstLanguageButton == null)
                {
                    firstLanguageButton = btn;
                }
            }

            // Focus starts on the first option in LanguageOptions.
            inputScope.SetFirstFocus(firstLanguageButton);
            // Created hidden; RunUntilSelected turns it on.
            overlay.SetActive(false);
            return overlay;
        }

        /// <summary>
        /// Anchors at the parent's corners with zero offsets, so the rect always fills its parent
        /// at unit scale.
        /// </summary>
        private static void StretchFullScreen(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localScale = Vector3.one;
        }

        private static RectTransform CreateScrollableLanguageList(
            Transform parent,
            DialogLayoutMetrics metrics,
            out ScrollRect scrollRectOut)
        {
            // The list grows to fill the free height but never shrinks below the tree viewport
            // height. A preferredHeight of -1 leaves the preferred size unset.
            var scrollGo = new GameObject("LanguageListScroll", typeof(RectTransform));
            scrollGo.transform.SetParent(parent, false);
            var scrollLe = scrollGo.AddComponent<LayoutElement>();
            scrollLe.flexibleHeight = 1f;
            scrollLe.minHeight = metrics.TreeViewportHeight;
            scrollLe.preferredHeight = -1f;

            var scrollRect = scrollGo.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = SelleRixUgUiDialogScaffold.DialogScrollWheelSensitivity;
            scrollRectOut = scrollRect;

            var viewport = new GameObject("Viewport", typeof(RectTransform));
            var viewportRt = viewport.GetComponent<RectTransform>();
            viewport.transform.SetParent(scrollGo.transform, false);
            viewportRt.anchorMin = Vector2.zero;
            viewportRt.anchorMax = Vector2.one;
            viewportRt.offsetMin = Vector2.zero;
            viewportRt.offsetMax = Vector2.zero;
            // The mask clips the buttons to the viewport. showMaskGraphic false keeps its image
            // from drawing, so it acts only as the mask shape.
            viewport.AddComponent<Mask>().showMaskGraphic = false;
            var viewportImg = viewport.AddComponent<Image>();
            viewportImg.color = SelleRixUiTheme.PanelBackground;

            var content = new GameObject("Content", typeof(RectTransform));
            var contentRt = content.GetComponent<RectTransform>();
            content.transform.SetParent(viewport.transform, false);
            // Top-anchored band; pivot at top-center so height grows downward and scrolls.
            contentRt.anchorMin = new Vector2(0f, 1f);
            contentRt.anchorMax = new Vector2(1f, 1f);
            contentRt.pivot = new Vector2(0.5f, 1f);
            contentRt.offsetMin = Vector2.zero;
            contentRt.offsetMax = Vector2.zero;

            var vlg = content.AddComponent<VerticalLayoutGroup>();
            vlg.spacing = metrics.Spacing;
            vlg.childAlignment = TextAnchor.UpperCenter;
            vlg.childControlWidth = true;
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;

            // The content height follows its children, which gives the scroll rect something to
            // scroll once the list is taller than the viewport.
            var fitter = content.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            scrollRect.viewport = viewportRt;
            scrollRect.content = contentRt;

            return contentRt;
        }

        /// <summary>
        /// Uses the instance inputScope, so this only works after BuildUi has attached the scope.
        /// </summary>
        private Button CreateLanguageButton(
            GameObject parent, string label, UnityEngine.Events.UnityAction onClick, DialogLayoutMetrics metrics)
        {
            // Objects are named from the label, so buttons are told apart by language name in the
            // hierarchy.
            var go = new GameObject("Lang_" + label, typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            var le = go.AddComponent<LayoutElement>();
            le.minHeight = metrics.ButtonHeight;
            le.preferredHeight = metrics.ButtonHeight;
            var img = go.AddComponent<Image>();
            // The Image gives the button a graphic to tint for its pressed and highlighted states.
            var btn = go.AddComponent<Button>();
            btn.targetGraphic = img;

            var labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(go.transform, false);
            var rt = labelGo.GetComponent<RectTransform>();
            // The label fills the button rect.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            var tmp = labelGo.AddComponent<TextMeshProUGUI>();
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.text = label;

            // Applies menu button styling and font scale from the metrics after the label exists.
            MobileUiFontScale.ApplyMenuActionButton(btn, metrics);
            btn.onClick.AddListener(onClick);

            // Registration makes the button reachable by dialog navigation as well as by pointer.
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, btn);
            return btn;
        }
    }
}
