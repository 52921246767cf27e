/*
 * Shows a four-step localized tutorial as a modal panel over a full-screen backdrop. Both are
 * built once, on first use, under the given parent and then switched active or inactive. Show
 * resets to the first step, activates the dialog input scope and writes the texts. Next advances
 * through TutorialStepKeys and hides the panel after the last step, while Skip and the scope's
 * cancel action hide it at once. stepIndex, the labels and the input scope are shared between the
 * click handlers and UpdateStep. BuildTutorialPanel must set dialogMetrics and inputScope before
 * any button is created.
 */
using System.Collections;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Canned placeholder tutorial: four localized steps, Skip closes at any time.
    /// </summary>
    public class TutorialOverlayPresenter
    {
        /// <summary>
        /// Body keys in display order. Reaching the last index also switches the Next caption to
        /// "tutorial.done".
        /// </summary>
        private static readonly string[] TutorialStepKeys =
        {
            "tutorial.step1",
            "tutorial.step2",
            "tutorial.step3",
            "tutorial.step4",
        };

        /// <summary>
        /// Container for both the backdrop and the panel. The constructor only stores it, so
        /// nothing is built until EnsureBuilt or Show runs.
        /// </summary>
        private readonly RectTransform parent;
        private GameObject panel;
        private GameObject backdrop;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI bodyLabel;
        private TextMeshProUGUI skipLabel;
        private TextMeshProUGUI nextLabel;
        /// <summary>
        /// Index into TutorialStepKeys. OnNext keeps it between 0 and the last index, and Show
        /// resets it.
        /// </summary>
        private int stepIndex;
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private Button skipButton;
        private Button nextButton;

        public TutorialOverlayPresenter(RectTransform parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// False before the panel is built and after Hide.
        /// </summary>
        public bool IsVisible => panel != null && panel.activeSelf;

        public void EnsureBuilt()
        {
            // Builds only once; later calls reuse the same objects.
            if (panel != null) return;
            panel = BuildTutorialPanel(parent);
        }

        public void Show()
        {
            EnsureBuilt();
            stepIndex = 0;
            // Recomputes the shared dialog metrics from the current standard settings each time
            // the tutorial is shown.
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);
            if (backdrop != null) backdrop.SetActive(true);
            panel.SetActive(true);
            inputScope?.Activate();
            // Writes the texts for step 0 after the panel becomes active.
            UpdateStep();
        }

        public void Hide()
        {
            // Safe to call before the panel exists, because each reference is checked for null
            // first.
            inputScope?.Deactivate();
            if (panel != null) panel.SetActive(false);
            if (backdrop != null) backdrop.SetActive(false);
        }

        public IEnumerator RunUntilClosed()
        {
            Show();
            // Yields one frame at a time until Skip, cancel or a final Next hides the panel.
            while (IsVisible)
            {
                yield return null;
            }
        }

        public void RefreshLocalizedLabels()
        {
            // Does nothing until the panel is built. Otherwise it re-reads every label for the
            // current step.
            if (panel == null) return;
            UpdateStep();
        }

        private void OnSkip()
        {
            Hide();
        }

        private void OnNext()
        {
            // On the last step (index 3), Next closes the tutorial instead of advancing. stepIndex
            // stays there until the next Show resets it.
            if (stepIndex >= TutorialStepKeys.Length - 1)
            {
                Hide();
                return;
            }

            stepIndex++;
            UpdateStep();
        }

        private void UpdateStep()
        {
            // Every label is rewritten on each step, which replaces the Skip and Next captions set
            // by the button factory with the current localization.
            if (titleLabel != null)
                titleLabel.text = HexLocalization.Get("tutorial.title");
            if (bodyLabel != null)
                bodyLabel.text = HexLocalization.Get(TutorialStepKeys[stepIndex]);
            if (skipLabel != null)
                skipLabel.text = HexLocalization.Get("tutorial.skip");
            if (nextLabel != null)
            {
                bool isLast = stepIndex >= TutorialStepKeys.Length - 1;
                nextLabel.text = HexLocalization.Get(isLast ? "tutorial.done" : "tutorial.next");
            }
        }

        private GameObject BuildTutorialPanel(RectTransform parentRt)
        {
            // The metrics must exist before CreateOverlayButton reads ButtonHeight below.
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);
            // The backdrop is created before the panel, so it is the earlier sibling and draws
            // underneath. As a raycast target it absorbs clicks meant for UI behind it.
            GameObject bd = new GameObject("TutorialBackdrop", typeof(RectTransform));
            RectTransform bdRt = bd.GetComponent<RectTransform>();
            bdRt.SetParent(parentRt, false);
            bdRt.anchorMin = Vector2.zero;
            bdRt.anchorMax = Vector2.one;
            bdRt.offsetMin = Vector2.zero;
            bdRt.offsetMax = Vector2.zero;
            Image bdImg = bd.AddComponent<Image>();
            bdImg.color = SelleRixUiTheme.ModalOverlay;
            bdImg.raycastTarget = true;
            backdrop = bd;
            bd.SetActive(false);

            GameObject panelGo = new GameObject("TutorialPanel", typeof(RectTransform));
            RectTransform panelRt = panelGo.GetComponent<RectTransform>();
            panelRt.SetParent(parentRt, false);
            // The panel covers the middle 84% of the parent's width and 76% of its height.
            panelRt.anchorMin = new Vector2(0.08f, 0.12f);
            panelRt.anchorMax = new Vector2(0.92f, 0.88f);
            panelRt.offsetMin = Vector2.zero;
            panelRt.offsetMax = Vector2.zero;
            // The input scope is attached before the buttons because CreateOverlayButton registers
            // each button with it. Cancel input runs the same path as Skip.
            inputScope = SelleRixDialogInputScope.Attach(panelRt);
            inputScope.SetCancelAction(OnSkip);
            Image panelImg = panelGo.AddComponent<Image>();
            panelImg.color = SelleRixUiTheme.PanelBackground;

            VerticalLayoutGroup vlg = panelGo.AddComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(24, 24, 24, 24);
            vlg.spacing = 16f;
            vlg.childAlignment = TextAnchor.UpperCenter;
            vlg.childControlWidth = true;
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = true;

            GameObject titleGo = new GameObject("Title", typeof(RectTransform));
            titleGo.transform.SetParent(panelGo.transform, false);
            titleLabel = titleGo.AddComponent<TextMeshProUGUI>();
            titleLabel.fontSize = MobileUiFontScale.ScaledTmpFontSize(36f);
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            GameObject bodyGo = new GameObject("Body", typeof(RectTransform));
            bodyGo.transform.SetParent(panelGo.transform, false);
            LayoutElement bodyLe = bodyGo.AddComponent<LayoutElement>();
            bodyLe.flexibleHeight = 1f;
            bodyLe.minHeight = 240f;
            bodyLabel = bodyGo.AddComponent<TextMeshProUGUI>();
            bodyLabel.fontSize = MobileUiFontScale.ScaledTmpFontSize(22f);
            bodyLabel.alignment = TextAlignmentOptions.TopLeft;
            SelleRixUgUiStyles.SetWordWrapping(bodyLabel, true);
            SelleRixUgUiStyles.ApplyBodyLabel(bodyLabel);

            GameObject row = new GameObject("Buttons", typeof(RectTransform));
            row.transform.SetParent(panelGo.transform, false);
            HorizontalLayoutGroup hlg = row.AddComponent<HorizontalLayoutGroup>();
            hlg.spacing = 16f;
            hlg.childAlignment = TextAnchor.MiddleCenter;
            hlg.childControlWidth = true;
            hlg.childForceExpandWidth = true;

            skipButton = CreateOverlayButton(row, "tutorial.skip", OnSkip, out skipLabel);
            nextButton = CreateOverlayButton(row, "tutorial.next", OnNext, out nextLabel);
            // Initial focus goes to Next, and the panel starts hidden until Show.
            inputScope.SetFirstFocus(nextButton);
            panelGo.SetActive(false);
            return panelGo;
        }

        private Button CreateOverlayButton(GameObject parent, string labelKey, UnityEngine.Events.UnityAction onClick,
            out TextMeshProUGUI labelOut)
        {
            Button btn = CreateOverlayButton(parent, labelKey, onClick);
            // Takes the first TextMeshProUGUI under the button, which is the Label child created
            // by the other overload.
            labelOut = btn.GetComponentInChildren<TextMeshProUGUI>();
            return btn;
        }

        private Button CreateOverlayButton(GameObject parent, string labelKey, UnityEngine.Events.UnityAction onClick)
        {
            // The object name is the key with dots replaced, for example "tutorial_skip".
            GameObject go = new GameObject(labelKey.Replace('.', '_'), typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            LayoutElement le = go.AddComponent<LayoutElement>();
            le.minHeight = dialogMetrics.ButtonHeight;
            le.preferredHeight = dialogMetrics.ButtonHeight;
            le.flexibleWidth = 1f;

            Image img = go.AddComponent<Image>();
            Button btn = go.AddComponent<Button>();
            btn.targetGraphic = img;

            GameObject textGo = new GameObject("Label", typeof(RectTransform));
            textGo.transform.SetParent(go.transform, false);
            RectTransform textRt = textGo.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = Vector2.zero;
            textRt.offsetMax = Vector2.zero;
            TextMeshProUGUI label = textGo.AddComponent<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            // Sets the initial text from the key; UpdateStep later overwrites the Skip and Next
            // captions.
            label.text = HexLocalization.Get(labelKey);
            MobileUiFontScale.ApplyMenuActionButton(btn, dialogMetrics);
            btn.onClick.AddListener(onClick);
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, btn);
            return btn;
        }
    }
}
