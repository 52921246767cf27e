/*
 * Shows a modal user-agreement panel with a newsletter opt-in toggle and Agree/Cancel buttons,
 * built on first use under the given parent. A caller yields on RunUntilResolved, which resets the
 * result, recomputes layout, relabels, shows the panel and activates its input scope, then polls
 * every frame until the resolved flag is set. Agree starts a coroutine on the host that waits for
 * UserAgreementService.AcceptAndSync to report success and stores it in accepted. Cancel resolves
 * at once with accepted false and then invokes the caller's callback. WasAccepted is meant to be
 * read after the run ends, when the panel is hidden again.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.App;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Overlay пользовательского соглашения с подпиской на рассылку.
    /// </summary>
    public class AccountAgreementOverlayPresenter
    {
        private readonly RectTransform parent;
        /// <summary>
        /// Must be an active MonoBehaviour, because the accept coroutine is started on it rather
        /// than on this plain class.
        /// </summary>
        private readonly MonoBehaviour coroutineHost;
        private readonly Action onCancel;
        /// <summary>
        /// Stays null until EnsureBuilt runs, so it doubles as the "already built" flag.
        /// </summary>
        private GameObject panel;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI bodyLabel;
        private TextMeshProUGUI newsletterLabel;
        private Toggle newsletterToggle;
        private Transform agreementButtonRow;
        private RectTransform panelRect;
        /// <summary>
        /// Shared by building, layout and relabelling; computed once during the build and again at
        /// the start of each run.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private Button agreeButton;
        private Button cancelButton;
        /// <summary>
        /// Ends the polling loop in RunUntilResolved; reset to false at the start of each run.
        /// </summary>
        private bool resolved;
        private bool accepted;

        /// <summary>
        /// Only stores its arguments; no UI objects exist until EnsureBuilt or RunUntilResolved is
        /// called.
        /// </summary>
        public AccountAgreementOverlayPresenter(RectTransform parent, MonoBehaviour coroutineHost, Action onCancel)
        {
            this.parent = parent;
            this.coroutineHost = coroutineHost;
            this.onCancel = onCancel;
        }

        /// <summary>
        /// Reset to false when a run starts, so it is meaningful only after RunUntilResolved has
        /// finished.
        /// </summary>
        public bool WasAccepted => accepted;

        /// <summary>
        /// Idempotent: a second call returns immediately and keeps the existing hierarchy.
        /// </summary>
        public void EnsureBuilt()
        {
            if (panel != null) return;
            panel = BuildPanel(parent);
        }

        /// <summary>
        /// Each run clears resolved, accepted and the toggle, so a choice from a previous showing
        /// never carries over.
        /// </summary>
        public IEnumerator RunUntilResolved()
        {
            EnsureBuilt();
            resolved = false;
            accepted = false;
            if (newsletterToggle != null) newsletterToggle.isOn = false;
            // Layout and labels are reapplied before showing, so metric or language changes made
            // since the last showing take effect.
            ApplyOverlayLayout();
            RefreshLocalizedLabels();
            panel.SetActive(true);
            inputScope?.Activate();

            while (!resolved)
            {
                // Waits one frame per check; the result is set from button handlers or the accept
                // coroutine.
                yield return null;
            }

            // Hiding and deactivating the input scope happen here, one frame or more after
            // resolution, and only if this enumerator keeps running.
            panel.SetActive(false);
            inputScope?.Deactivate();
        }

        /// <summary>
        /// Every label field is null-guarded, so the text labels are updated only once they have
        /// been built.
        /// </summary>
        public void RefreshLocalizedLabels()
        {
            if (titleLabel != null) titleLabel.text = HexLocalization.Get("user_agreement.title");
            if (bodyLabel != null) bodyLabel.text = HexLocalization.Get("user_agreement.body");
            if (newsletterLabel != null) newsletterLabel.text = HexLocalization.Get("user_agreement.newsletter_label");
            SelleRixOverlayWidgets.RefreshOverlayButtonLabels(agreementButtonRow, dialogMetrics);
        }

        private void ApplyOverlayLayout()
        {
            // Recomputed from the current settings ratio, then pushed onto the panel's
            // RectTransform if it has been built.
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);
            if (panelRect != null)
            {
                SelleRixUgUiDialogScaffold.ApplyOverlayPanelMetrics(panelRect, dialogMetrics);
            }
        }

        private void OnAgree()
        {
            // Runs on coroutineHost, so the accept request lives as long as that host is active.
            coroutineHost.StartCoroutine(AcceptRoutine());
        }

        private IEnumerator AcceptRoutine()
        {
            // Locals captured by the callback; the loop below waits until the callback has
            // actually fired, whatever the yielded value does.
            bool done = false;
            bool ok = false;
            // The newsletter choice is read at the moment Agree is processed and sent along with
            // the acceptance.
            yield return UserAgreementService.AcceptAndSync("1.0", success =>
            {
                ok = success;
                done = true;
            }, newsletterToggle.isOn);
            while (!done) yield return null;
            // accepted is written before resolved, so the polling loop never sees resolution with
            // a stale result.
            accepted = ok;
            resolved = true;
        }

        /// <summary>
        /// Reached both from the Cancel button and from the input scope's cancel action set in
        /// BuildPanel.
        /// </summary>
        private void OnCancel()
        {
            accepted = false;
            resolved = true;
            // The callback runs while the panel is still visible; it is hidden on the next poll of
            // RunUntilResolved.
            onCancel?.Invoke();
        }

        private GameObject BuildPanel(RectTransform parentRt)
        {
            // The hierarchy is built once: a stretched panel with a title, a scrollable body, a
            // toggle row and a button row, with references kept in fields for later relabelling.
            var panel = new GameObject("AccountAgreementPanel", typeof(RectTransform));
            var rt = panel.GetComponent<RectTransform>();
            // Anchors 0..1 with zero offsets stretch the panel to fill the parent exactly.
            rt.SetParent(parentRt, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            panelRect = rt;
            // The input scope must exist before focusables are registered and first focus is set
            // below.
            inputScope = SelleRixDialogInputScope.Attach(rt);
            inputScope.SetCancelAction(OnCancel);
            // Computed here because the padding, rows and CreateOverlayButton all read the metrics
            // before any ApplyOverlayLayout.
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);

            var panelImage = panel.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(panelImage, SelleRixUiTheme.PanelBackground);
            // A raycast-target image over the whole stretched area catches clicks there instead of
            // letting them reach what lies beneath.
            panelImage.raycastTarget = true;

            var panelLayout = panel.AddComponent<VerticalLayoutGroup>();
            // RectOffset takes integers in left, right, top, bottom order, so the float metrics
            // are rounded first.
            panelLayout.padding = new RectOffset(
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingTop),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingBottom));
            panelLayout.spacing = dialogMetrics.Spacing;
            panelLayout.childAlignment = TextAnchor.UpperCenter;
            panelLayout.childControlWidth = true;
            panelLayout.childControlHeight = true;
            panelLayout.childForceExpandWidth = true;

            // Title
            var titleObj = new GameObject("Title", typeof(RectTransform));
            titleObj.transform.SetParent(panel.transform, false);
            var titleLe = titleObj.AddComponent<LayoutElement>();
            // Title, toggle row and button row all have flexibleHeight 1, so they share any spare
            // vertical space.
            titleLe.flexibleHeight = 1f;
            titleLe.minHeight = dialogMetrics.TitleRowHeight;
            titleLabel = titleObj.AddComponent<TextMeshProUGUI>();
            titleLabel.text = HexLocalization.Get("user_agreement.title");
            titleLabel.fontSize = dialogMetrics.TitleFontSize;
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            // Body (scrollable)
            bodyLabel = SelleRixOverlayWidgets.CreateScrollableBody(panel.transform, dialogMetrics, null);

            // Newsletter toggle row
            var toggleRow = new GameObject("NewsletterToggle", typeof(RectTransform));
            toggleRow.transform.SetParent(panel.transform, false);
            var rowLe = toggleRow.AddComponent<LayoutElement>();
            rowLe.flexibleHeight = 1f;
            rowLe.preferredHeight = dialogMetrics.LabelRowHeight;
            var rowLayout = toggleRow.AddComponent<HorizontalLayoutGroup>();
            rowLayout.spacing = 12f;
            rowLayout.childAlignment = TextAnchor.MiddleLeft;
            rowLayout.childControlWidth = true;
            rowLayout.childForceExpandWidth = true;

            var toggleObj = new GameObject("Toggle", typeof(RectTransform));
            toggleObj.transform.SetParent(toggleRow.transform, false);
            var toggleLe = toggleObj.AddComponent<LayoutElement>();
            // Fixed width keeps the toggle square from being stretched by the row's forced width
            // expansion.
            toggleLe.preferredWidth = dialogMetrics.RadioButtonSize;
            toggleLe.minWidth = dialogMetrics.RadioButtonSize;
            newsletterToggle = toggleObj.AddComponent<Toggle>();
            newsletterToggle.isOn = false;
            var toggleBg = toggleObj.AddComponent<Image>();
            toggleBg.color = SelleRixUiTheme.FieldBackground;
            newsletterToggle.targetGraphic = toggleBg;
            var checkObj = new GameObject("Checkmark", typeof(RectTransform));
            checkObj.transform.SetParent(toggleObj.transform, false);
            var checkRt = checkObj.GetComponent<RectTransform>();
            checkRt.anchorMin = Vector2.zero;
            checkRt.anchorMax = Vector2.one;
            // The check image is inset 6 units on every side inside the toggle; Toggle shows or
            // hides it according to isOn.
            checkRt.offsetMin = new Vector2(6f, 6f);
            checkRt.offsetMax = new Vector2(-6f, -6f);
            var checkImg = checkObj.AddComponent<Image>();
            checkImg.color = SelleRixUiTheme.ButtonBackground;
            newsletterToggle.graphic = checkImg;

            var labelObj = new GameObject("Label", typeof(RectTransform));
            labelObj.transform.SetParent(toggleRow.transform, false);
            var labelLe = labelObj.AddComponent<LayoutElement>();
            labelLe.flexibleWidth = 1f;
            var tmp = labelObj.AddComponent<TextMeshProUGUI>();
            newsletterLabel = tmp;
            tmp.text = HexLocalization.Get("user_agreement.newsletter_label");
            tmp.fontSize = dialogMetrics.BodyFontSize;
            tmp.alignment = TextAlignmentOptions.Left;
            SelleRixUgUiStyles.SetWordWrapping(tmp, true);
            SelleRixUgUiStyles.ApplyBodyLabel(tmp);

            // Registered so the toggle can be reached through the dialog input scope, not only by
            // pointer.
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, newsletterToggle);

            // Bottom row: Agree + Cancel
            var btnRow = new GameObject("Buttons", typeof(RectTransform));
            btnRow.transform.SetParent(panel.transform, false);
            var rowLe2 = btnRow.AddComponent<LayoutElement>();
            rowLe2.flexibleHeight = 1f;
            rowLe2.preferredHeight = dialogMetrics.ButtonHeight;
            rowLe2.minHeight = dialogMetrics.ButtonHeight;
            var rowLayout2 = btnRow.AddComponent<HorizontalLayoutGroup>();
            rowLayout2.spacing = dialogMetrics.Spacing;
            rowLayout2.childAlignment = TextAnchor.MiddleCenter;
            rowLayout2.childControlWidth = true;
            rowLayout2.childForceExpandWidth = true;

            agreeButton = CreateOverlayButton(btnRow, "agreement.agree", OnAgree);
            cancelButton = CreateOverlayButton(btnRow, "agreement.cancel", OnCancel);
            // Agree receives focus first when the scope activates.
            inputScope.SetFirstFocus(agreeButton);
            // Kept so RefreshLocalizedLabels can relabel the buttons after a language change.
            agreementButtonRow = btnRow.transform;
            // Left hidden; only RunUntilResolved shows it.
            panel.SetActive(false);
            return panel;
        }

        private Button CreateOverlayButton(GameObject parent, string labelKey, UnityEngine.Events.UnityAction onClick)
        {
            // The object name comes from the key with dots swapped for underscores, e.g.
            // "agreement.agree" becomes "agreement_agree".
            var btnObj = new GameObject(labelKey.Replace('.', '_'), typeof(RectTransform));
            btnObj.transform.SetParent(parent.transform, false);
            var btnLe = btnObj.AddComponent<LayoutElement>();
            btnLe.minHeight = dialogMetrics.ButtonHeight;
            btnLe.preferredHeight = dialogMetrics.ButtonHeight;
            btnLe.flexibleWidth = 1f;
            var btnImg = btnObj.AddComponent<Image>();
            var btn = btnObj.AddComponent<Button>();
            btn.targetGraphic = btnImg;

            var textObj = new GameObject("Label", typeof(RectTransform));
            textObj.transform.SetParent(btnObj.transform, false);
            var textRt = textObj.GetComponent<RectTransform>();
            // The label fills the whole button area so centered text stays centered.
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = Vector2.zero;
            textRt.offsetMax = Vector2.zero;
            var label = textObj.AddComponent<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            label.text = HexLocalization.Get(labelKey);
            // Font scaling is applied after the text and the button exist, using the same metrics
            // as the rest of the dialog.
            MobileUiFontScale.ApplyMenuActionButton(btn, dialogMetrics);
            btn.onClick.AddListener(onClick);
            // Each button is also registered with the input scope so it takes part in dialog
            // focus.
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, btn);
            return btn;
        }
    }
}
