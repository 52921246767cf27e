/*
 * Builds a full-screen agreement panel at runtime and runs it as a blocking coroutine until the
 * user agrees or cancels. The panel has a title, scrollable legal text with clickable links, and
 * two buttons. RunUntilResolved builds the panel once, resets the outcome flags, sizes and shows
 * the panel, and activates its input scope. It then waits one frame before filling in the
 * localized text and polls each frame until OnAgree or OnCancel sets resolved. Agreeing records
 * acceptance locally before the caller's callback runs, and WasAccepted holds the outcome
 * afterwards.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Assets.Scripts.App;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Blocking overlay for the first-run device agreement (runtime-built).</summary>
    public class DeviceAgreementOverlayPresenter
    {
        private readonly RectTransform parent;
        private readonly Action onAgree;
        private readonly Action onCancel;
        /// <summary>
        /// Optional language source; when it is null, RefreshLocalizedLabels uses
        /// HexLocalization.CurrentLanguageCode.
        /// </summary>
        private readonly Func<string> getLanguageCode;

        private GameObject panel;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI bodyLabel;
        private ScrollRect bodyScrollRect;
        private Transform agreementButtonRow;
        private RectTransform panelRect;
        /// <summary>
        /// Computed in BuildPanel and again by ApplyOverlayLayout on each run; button font scaling
        /// uses whichever value is current.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private Button agreeButton;
        private Button cancelButton;
        /// <summary>
        /// Set only by OnAgree and OnCancel, and polled by RunUntilResolved to end its wait loop.
        /// </summary>
        private bool resolved;
        private bool accepted;

        public DeviceAgreementOverlayPresenter(
            RectTransform parent,
            Func<string> getLanguageCode,
            Action onAgree,
            Action onCancel)
        {
            this.parent = parent;
            this.getLanguageCode = getLanguageCode;
            this.onAgree = onAgree;
            this.onCancel = onCancel;
        }

        public bool WasAccepted => accepted;

        public void EnsureBuilt()
        {
            // The panel is built at most once; later runs reuse the same objects and labels.
            if (panel != null)
            {
                return;
            }

            panel = BuildPanel(parent);
        }

        public IEnumerator RunUntilResolved()
        {
            EnsureBuilt();
            // Resetting the flags lets a reused presenter run again; WasAccepted stays false until
            // the next agree.
            resolved = false;
            accepted = false;
            ApplyOverlayLayout();
            panel.SetActive(true);
            inputScope?.Activate();
            // The one-frame wait means the panel is already shown when RefreshLocalizedLabels
            // checks activeInHierarchy, which is what gates the scroll layout refresh and reset.
            yield return null;
            RefreshLocalizedLabels();
            // There is no timeout, so the coroutine only ends when a button or the input scope's
            // cancel action fires.
            while (!resolved)
            {
                yield return null;
            }

            panel.SetActive(false);
            inputScope?.Deactivate();
        }

        public void RefreshLocalizedLabels()
        {
            if (titleLabel != null)
            {
                titleLabel.text = HexLocalization.Get("device_agreement.title");
            }

            if (bodyLabel != null)
            {
                string langCode = getLanguageCode != null
                    ? getLanguageCode()
                    : HexLocalization.CurrentLanguageCode;
                bodyLabel.text = LegalDocumentLoader.BuildFirstRunLegalBody(langCode);
                // While the panel is hidden only the text changes; layout and scroll position are
                // refreshed once it is visible.
                if (panel != null && panel.activeInHierarchy)
                {
                    RefreshScrollableLayout();
                    ResetScrollPosition();
                }
            }

            RefreshButtonLabels();
        }

        private void RefreshButtonLabels()
        {
            if (agreeButton != null)
            {
                var label = agreeButton.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = HexLocalization.Get("device_agreement.agree");
                }

                // Font scale is applied again because dialogMetrics may have been recomputed since
                // the buttons were built.
                MobileUiFontScale.ApplyMenuActionButton(agreeButton, dialogMetrics);
            }

            if (cancelButton != null)
            {
                var label = cancelButton.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = HexLocalization.Get("agreement.cancel");
                }

                MobileUiFontScale.ApplyMenuActionButton(cancelButton, dialogMetrics);
            }
        }

        private void RefreshScrollableLayout()
        {
            if (bodyLabel == null)
            {
                return;
            }

            SelleRixOverlayWidgets.RefreshScrollableBody(bodyLabel, resetToTop: true);
        }

        private void ApplyOverlayLayout()
        {
            // Metrics are recomputed on each run from the current settings, so the panel follows
            // any change in screen ratio.
            dialogMetrics = DialogLayoutMetrics.Compute(
                GameSettings.Standard().MinimalYXRatioPercent);

            if (panelRect != null)
            {
                SelleRixUgUiDialogScaffold.ApplyOverlayPanelMetrics(panelRect, dialogMetrics);
            }
        }

        private void ResetScrollPosition()
        {
            if (bodyScrollRect != null)
            {
                // In ScrollRect a normalized vertical position of 1 is the top, so the text starts
                // at its first line.
                bodyScrollRect.verticalNormalizedPosition = 1f;
            }
        }

        private void OnAgree()
        {
            // Acceptance is stored with its version string before the flags change, and onAgree is
            // invoked last, so the callback already sees WasAccepted as true.
            DeviceAgreementService.AcceptLocally("2.0");
            accepted = true;
            resolved = true;
            onAgree?.Invoke();
        }

        private void OnCancel()
        {
            // This is also the input scope's cancel action, so a cancel input resolves the dialog
            // the same way the Cancel button does.
            accepted = false;
            resolved = true;
            onCancel?.Invoke();
        }

        private GameObject BuildPanel(RectTransform parentRt)
        {
            var panelGo = new GameObject("DeviceAgreementPanel", typeof(RectTransform));
            var panelRt = panelGo.GetComponent<RectTransform>();
            // SetParent with false keeps the local layout; the zero anchors and offsets then
            // stretch the panel over the whole parent.
            panelRt.SetParent(parentRt, false);
            panelRt.anchorMin = Vector2.zero;
            panelRt.anchorMax = Vector2.one;
            panelRt.offsetMin = Vector2.zero;
            panelRt.offsetMax = Vector2.zero;
            panelRect = panelRt;
            // The input scope is created before any widget, because the scrollable body and each
            // button register with it.
            inputScope = SelleRixDialogInputScope.Attach(panelRt);
            inputScope.SetCancelAction(OnCancel);

            // Metrics are needed here for padding and sizes, because EnsureBuilt runs before the
            // first ApplyOverlayLayout.
            dialogMetrics = DialogLayoutMetrics.Compute(
                GameSettings.Standard().MinimalYXRatioPercent);

            var bg = panelGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(bg, SelleRixUiTheme.PanelBackground);
            // A background that is a raycast target catches pointer events, so clicks do not reach
            // UI behind the overlay.
            bg.raycastTarget = true;

            var layout = panelGo.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingTop),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingBottom));
            layout.spacing = dialogMetrics.Spacing;
            layout.childAlignment = TextAnchor.UpperCenter;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;

            var titleGo = new GameObject("Title", typeof(RectTransform));
            titleGo.transform.SetParent(panelGo.transform, false);
            var titleLayout = titleGo.AddComponent<LayoutElement>();
            titleLayout.flexibleHeight = 0f;
            titleLayout.minHeight = dialogMetrics.TitleRowHeight;
            titleLabel = titleGo.AddComponent<TextMeshProUGUI>();
            // Only the title is filled in at build time; the body text waits for
            // RefreshLocalizedLabels.
            titleLabel.text = HexLocalization.Get("device_agreement.title");
            titleLabel.fontSize = dialogMetrics.TitleFontSize;
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            bodyLabel = SelleRixOverlayWidgets.CreateScrollableBody(
                panelGo.transform,
                dialogMetrics,
                inputScope);
            bodyLabel.richText = true;
            bodyLabel.raycastTarget = true;
            SelleRixUgUiStyles.ApplyBodyLabel(bodyLabel);
            // The ScrollRect is looked up from the body label's parents and used later by
            // ResetScrollPosition.
            bodyScrollRect = bodyLabel.GetComponentInParent<ScrollRect>();
            // The handler resolves taps on link tags in the body text and passes their IDs to
            // OnLegalUrlClicked.
            bodyLabel.gameObject.AddComponent<LegalBodyLinkHandler>().Init(
                bodyLabel,
                OnLegalUrlClicked);

            var buttonRow = new GameObject("Buttons", typeof(RectTransform));
            buttonRow.transform.SetParent(panelGo.transform, false);
            var buttonRowLayout = buttonRow.AddComponent<LayoutElement>();
            buttonRowLayout.flexibleHeight = 0f;
            buttonRowLayout.preferredHeight = dialogMetrics.ButtonHeight;
            buttonRowLayout.minHeight = dialogMetrics.ButtonHeight;
            var buttonRowGroup = buttonRow.AddComponent<HorizontalLayoutGroup>();
            buttonRowGroup.spacing = dialogMetrics.Spacing;
            buttonRowGroup.childAlignment = TextAnchor.MiddleCenter;
            buttonRowGroup.childControlWidth = true;
            buttonRowGroup.childForceExpandWidth = true;

            agreeButton = CreateOverlayButton(
                buttonRow,
                "device_agreement.agree",
                OnAgree);
            cancelButton = CreateOverlayButton(buttonRow, "agreement.cancel", OnCancel);
            // Keyboard or controller focus starts on the agree button.
            inputScope.SetFirstFocus(agreeButton);
            agreementButtonRow = buttonRow.transform;

            // The panel is built hidden; only RunUntilResolved shows it.
            panelGo.SetActive(false);
            return panelGo;
        }

        private Button CreateOverlayButton(GameObject parentGo, string labelKey, UnityAction onClick)
        {
            // The object name comes from the key with dots replaced, so "device_agreement.agree"
            // becomes "device_agreement_agree".
            var buttonGo = new GameObject(labelKey.Replace('.', '_'), typeof(RectTransform));
            buttonGo.transform.SetParent(parentGo.transform, false);
            var layout = buttonGo.AddComponent<LayoutElement>();
            layout.minHeight = dialogMetrics.ButtonHeight;
            layout.preferredHeight = dialogMetrics.ButtonHeight;
            // Both buttons have a flexible width of 1, so the horizontal row splits its width
            // evenly between them.
            layout.flexibleWidth = 1f;

            var image = buttonGo.AddComponent<Image>();
            var button = buttonGo.AddComponent<Button>();
            button.targetGraphic = image;

            var labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(buttonGo.transform, false);
            var labelRt = labelGo.GetComponent<RectTransform>();
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = Vector2.zero;
            labelRt.offsetMax = Vector2.zero;
            var label = labelGo.AddComponent<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            label.text = HexLocalization.Get(labelKey);
            MobileUiFontScale.ApplyMenuActionButton(button, dialogMetrics);

            button.onClick.AddListener(onClick);
            // Registering the button with the input scope lets it take part in that scope's focus
            // navigation.
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, button);
            return button;
        }

        private static void OnLegalUrlClicked(string url)
        {
            // Null or empty URLs are ignored, so nothing is opened.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            Application.OpenURL(url);
        }

        /// <summary>
        /// Because this component implements the drag interfaces, drag events stop here and are not
        /// passed to the parent ScrollRect. It forwards them itself so the body stays scrollable
        /// while its links stay clickable.
        /// </summary>
        private class LegalBodyLinkHandler : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
        {
            private TextMeshProUGUI label;
            private ScrollRect scrollRect;
            private Action<string> onUrlClicked;

            public void Init(TextMeshProUGUI text, Action<string> onUrlClicked)
            {
                label = text;
                scrollRect = text.GetComponentInParent<ScrollRect>();
                this.onUrlClicked = onUrlClicked;
            }

            public void OnPointerClick(PointerEventData eventData)
            {
                if (label == null)
                {
                    return;
                }

                // Returns -1 when no link lies under the pointer, and then the click is ignored.
                int linkIndex = TMP_TextUtilities.FindIntersectingLink(
                    label,
                    eventData.position,
                    eventData.pressEventCamera);
                if (linkIndex < 0)
                {
                    return;
                }

                TMP_LinkInfo linkInfo = label.textInfo.linkInfo[linkIndex];
                // The link's ID is used as the URL to open.
                string url = linkInfo.GetLinkID();
                if (!string.IsNullOrEmpty(url))
                {
                    onUrlClicked?.Invoke(url);
                }
            }

            public void OnBeginDrag(PointerEventData eventData)
            {
                scrollRect?.OnBeginDrag(eventData);
            }

            public void OnDrag(PointerEventData eventData)
            {
                scrollRect?.OnDrag(eventData);
            }

            public void OnEndDrag(PointerEventData eventData)
            {
                scrollRect?.OnEndDrag(eventData);
            }
        }
    }
}
