/*
 * Builds, once, a screen-space overlay canvas that holds a full-screen backdrop and an about panel
 * with a title, a scrollable rich-text body and one close button, and leaves it hidden.
 * EnsureBuilt must run first, because Show and RefreshLocalizedLabels return early until the
 * uiBuilt flag is set at the end of building. Show recomputes dialog metrics from the standard
 * game settings and applies them to the panel. It then rebuilds the layout, activates the root,
 * refills the text and activates the input scope, and Hide undoes the scope and root activation.
 * The nested handler opens link ids clicked in the body and passes drags on to the enclosing
 * scroll view.
 */
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    public class AboutOverlayController : MonoBehaviour
    {
        private Canvas overlayCanvas;
        private GameObject overlayRoot;
        private RectTransform aboutPanel;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI bodyLabel;
        private Transform closeButtonRow;
        /// <summary>
        /// Set to true only at the end of EnsureBuilt; while it is false, Show and
        /// RefreshLocalizedLabels do nothing.
        /// </summary>
        private bool uiBuilt;
        /// <summary>
        /// Computed once in EnsureBuilt and again on every Show, so the panel metrics and the
        /// button-label refresh use the settings current at that time.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private Button closeButton;

        public void EnsureBuilt(Transform parent)
        {
            // Calls after the first return at once, so the parent passed to a later call is
            // ignored.
            if (uiBuilt) return;

            // Reuses a Canvas already on this GameObject instead of adding a second one; the
            // scaler and raycaster below follow the same pattern.
            overlayCanvas = gameObject.GetComponent<Canvas>();
            if (overlayCanvas == null)
                overlayCanvas = gameObject.AddComponent<Canvas>();
            overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sorting order of 300 draws this overlay above overlay canvases that have a lower
            // sorting order.
            overlayCanvas.sortingOrder = 300;

            var scaler = gameObject.GetComponent<CanvasScaler>();
            if (scaler == null)
                scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // The reference resolution is 1080x1920 portrait, and a match of 0.5 weighs width and
            // height scaling equally.
            scaler.referenceResolution = new Vector2(1080, 1920);
            scaler.matchWidthOrHeight = 0.5f;
            // Without a GraphicRaycaster on this canvas, neither the close button nor the link
            // handler would receive pointer events.
            if (gameObject.GetComponent<GraphicRaycaster>() == null)
                gameObject.AddComponent<GraphicRaycaster>();

            transform.SetParent(parent, false);

            overlayRoot = new GameObject("AboutOverlayRoot", typeof(RectTransform));
            var rootRt = overlayRoot.GetComponent<RectTransform>();
            rootRt.SetParent(overlayCanvas.transform, false);
            rootRt.anchorMin = Vector2.zero;
            rootRt.anchorMax = Vector2.one;
            rootRt.offsetMin = Vector2.zero;
            rootRt.offsetMax = Vector2.zero;

            var rootBg = overlayRoot.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(rootBg, SelleRixUiTheme.PanelBackground);
            // A raycast-target backdrop takes the pointer events, so clicks cannot reach UI
            // beneath the open overlay.
            rootBg.raycastTarget = true;

            var settings = GameSettings.Standard();
            dialogMetrics = DialogLayoutMetrics.Compute(settings.MinimalYXRatioPercent);

            var panelGo = new GameObject("AboutPanel", typeof(RectTransform));
            aboutPanel = panelGo.GetComponent<RectTransform>();
            aboutPanel.SetParent(rootRt, false);
            aboutPanel.anchorMin = Vector2.zero;
            aboutPanel.anchorMax = Vector2.one;
            aboutPanel.offsetMin = Vector2.zero;
            aboutPanel.offsetMax = Vector2.zero;
            inputScope = SelleRixUgUiDialogScaffold.EnsureInputScope(aboutPanel);
            // The cancel input closes the overlay through the same Hide that the close button
            // uses.
            inputScope.SetCancelAction(Hide);

            var layout = panelGo.AddComponent<VerticalLayoutGroup>();
            // RectOffset takes ints, so the float paddings from the metrics are rounded.
            layout.padding = new RectOffset(Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal), Mathf.RoundToInt(dialogMetrics.PanelPaddingTop),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingBottom));
            layout.spacing = dialogMetrics.Spacing;
            layout.childAlignment = TextAnchor.UpperCenter;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            // With no forced height expansion, each row keeps its own preferred height instead of
            // sharing the spare space.
            layout.childForceExpandHeight = false;

            var titleGo = new GameObject("Title", typeof(RectTransform));
            titleGo.transform.SetParent(panelGo.transform, false);
            var titleEl = titleGo.AddComponent<LayoutElement>();
            titleEl.flexibleHeight = 0f;
            titleEl.minHeight = dialogMetrics.TitleRowHeight;
            titleEl.preferredHeight = dialogMetrics.TitleRowHeight;
            titleLabel = titleGo.AddComponent<TextMeshProUGUI>();
            titleLabel.fontSize = dialogMetrics.TitleFontSize;
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            var bodyHeight = dialogMetrics.HeightLayoutUnits(SelleRixUiTheme.DialogScrollBodyHeightPercent);
            bodyLabel = SelleRixOverlayWidgets.CreateScrollableBody(panelGo.transform, bodyHeight, 1f, dialogMetrics,
                inputScope);
            // Rich text is needed for link tags to be parsed, and raycastTarget lets clicks on the
            // text reach AboutBodyLinkHandler.
            bodyLabel.richText = true;
            bodyLabel.raycastTarget = true;
            SelleRixUgUiStyles.ApplyBodyLabel(bodyLabel);
            var linkHandler = bodyLabel.gameObject.AddComponent<AboutBodyLinkHandler>();
            linkHandler.Init(bodyLabel);

            var buttonRow = new GameObject("CloseButtons", typeof(RectTransform));
            buttonRow.transform.SetParent(panelGo.transform, false);
            closeButtonRow = buttonRow.transform;
            var rowEl = buttonRow.AddComponent<LayoutElement>();
            rowEl.flexibleHeight = 0f;
            rowEl.preferredHeight = dialogMetrics.ButtonHeight;
            rowEl.minHeight = dialogMetrics.ButtonHeight;
            var rowLayout = buttonRow.AddComponent<HorizontalLayoutGroup>();
            rowLayout.spacing = dialogMetrics.Spacing;
            rowLayout.childAlignment = TextAnchor.MiddleCenter;
            rowLayout.childControlWidth = true;
            rowLayout.childForceExpandWidth = true;

            closeButton = CreateButton(buttonRow, "panel.close", Hide);
            
            // The close button is the only focusable control, so keyboard or gamepad focus starts
            // on it.
            inputScope.SetFirstFocus(closeButton);

            uiBuilt = true;
            // The labels are filled after uiBuilt is set, because RefreshLocalizedLabels returns
            // early before that; the root is then deactivated so the overlay starts hidden.
            RefreshLocalizedLabels();
            overlayRoot.SetActive(false);
        }

        public void Show()
        {
            if (!uiBuilt) return;
            // Metrics are applied and the layout is rebuilt before the root is activated, so the
            // first visible frame already has its final sizes.
            ApplyOverlayLayout();
            if (aboutPanel != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(aboutPanel);
            overlayRoot.SetActive(true);
            // The text is refilled on every Show, so a language change made while the overlay was
            // hidden still appears.
            RefreshLocalizedLabels();
            inputScope?.Activate();
        }

        private void ApplyOverlayLayout()
        {
            var settings = GameSettings.Standard();
            dialogMetrics = DialogLayoutMetrics.Compute(settings.MinimalYXRatioPercent);
            if (aboutPanel != null)
                SelleRixUgUiDialogScaffold.ApplyOverlayPanelMetrics(aboutPanel, dialogMetrics);
        }

        public void Hide()
        {
            // Both steps tolerate a call before EnsureBuilt, because the input scope and the root
            // are still null then.
            inputScope?.Deactivate();
            if (overlayRoot != null)
                overlayRoot.SetActive(false);
        }

        public void RefreshLocalizedLabels()
        {
            if (!uiBuilt) return;
            if (titleLabel != null)
                titleLabel.text = AboutContentFormatter.BuildTitleText();
            if (bodyLabel != null)
            {
                bodyLabel.text = AboutContentFormatter.BuildBodyText();
                SelleRixOverlayWidgets.RefreshScrollableBody(bodyLabel, true);
            }
            // The close button's label is re-read here, while its initial text was set in
            // CreateButton.
            SelleRixOverlayWidgets.RefreshOverlayButtonLabels(closeButtonRow, dialogMetrics);
        }

        private Button CreateButton(GameObject parent, string labelKey, UnityEngine.Events.UnityAction onClick)
        {
            // The GameObject is named after the key with dots replaced, so "panel.close" becomes
            // "panel_close".
            var go = new GameObject(labelKey.Replace('.', '_'), typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            var le = go.AddComponent<LayoutElement>();
            le.minHeight = dialogMetrics.ButtonHeight;
            le.preferredHeight = dialogMetrics.ButtonHeight;
            le.flexibleWidth = 1f;
            var img = go.AddComponent<Image>();
            var btn = go.AddComponent<Button>();
            btn.targetGraphic = img;

            var textGo = new GameObject("Label", typeof(RectTransform));
            textGo.transform.SetParent(go.transform, false);
            var textRt = textGo.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = Vector2.zero;
            textRt.offsetMax = Vector2.zero;
            var label = textGo.AddComponent<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            label.text = HexLocalization.Get(labelKey);
            MobileUiFontScale.ApplyMenuActionButton(btn, dialogMetrics);
            btn.onClick.AddListener(onClick);
            // Registering the button with the input scope lets focus navigation reach it.
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, btn);
            return btn;
        }

        private class AboutBodyLinkHandler : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
        {
            private TextMeshProUGUI label;
            private ScrollRect scrollRect;

            public void Init(TextMeshProUGUI text)
            {
                label = text;
                // The ScrollRect is looked up once, upward from the label; if none is found, the
                // drag forwards below do nothing.
                scrollRect = text.GetComponentInParent<ScrollRect>();
            }

            public void OnPointerClick(PointerEventData eventData)
            {
                if (label == null) return;
                // FindIntersectingLink returns -1 when no link lies under the pointer, and the
                // method returns in that case.
                var linkIndex = TMP_TextUtilities.FindIntersectingLink(label, eventData.position, eventData.pressEventCamera);
                if (linkIndex < 0) return;
                var linkInfo = label.textInfo.linkInfo[linkIndex];
                var linkId = linkInfo.GetLinkID();
                // The link id is passed straight to Application.OpenURL, and an empty id is
                // ignored.
                if (!string.IsNullOrEmpty(linkId))
                    Application.OpenURL(linkId);
            }

            /// <summary>
            /// Because this component handles drags itself, the event system delivers drags that
            /// start on the text here rather than to the parent ScrollRect. Forwarding each phase
            /// keeps the body scrollable.
            /// </summary>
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
