/*
 * Shows a full-screen overlay under the given parent and keeps a coroutine running until
 * GServerConnectivityService.IsOnline becomes true. EnsureBuilt builds the UI once and leaves it
 * hidden. RunUntilOnline then localizes the labels, shows the overlay, starts connectivity
 * monitoring through the dispatcher, probes once and polls every frame. The retry button only asks
 * for another probe, so the polling loop is what notices success and hides the overlay again.
 * Callers start RunUntilOnline as a coroutine and yield on it.
 */
using System.Collections;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Blocks anonymous play until G-Server reports <see cref="GServerConnectivityService.IsOnline"/>.</summary>
    public class OnlineRequiredOverlayPresenter
    {
        /* ##### Fields ##### */

        private readonly RectTransform parent;
        /// <summary>
        /// Dispatcher that supplies the user's game settings and starts connectivity monitoring.
        /// </summary>
        private readonly DispatcherScript disp;

        /// <summary>
        /// Null until the first EnsureBuilt; EnsureBuilt checks it so the UI is built at most once.
        /// </summary>
        private GameObject root;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI bodyLabel;
        private Button retryButton;
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private bool resolved;

        /* ##### Constructors ##### */

        public OnlineRequiredOverlayPresenter(RectTransform parent, DispatcherScript dispatcher)
        {
            this.parent = parent;
            disp = dispatcher;
        }

        /* ##### Methods ##### */

        public void EnsureBuilt()
        {
            if (root != null)
            {
                return;
            }

            root = BuildUi(parent);
        }

        /// <summary>
        /// Each label is null-checked, so this can run before the UI exists without throwing. The
        /// retry text is the first TextMeshProUGUI found under the button.
        /// </summary>
        public void RefreshLocalizedLabels()
        {
            if (titleLabel != null)
            {
                titleLabel.text = HexLocalization.Get("anonymous_online.title");
            }

            if (bodyLabel != null)
            {
                bodyLabel.text = HexLocalization.Get("anonymous_online.body");
            }

            if (retryButton != null)
            {
                TextMeshProUGUI label = retryButton.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = HexLocalization.Get("anonymous_online.retry");
                }
            }
        }

        public IEnumerator RunUntilOnline()
        {
            EnsureBuilt();
            resolved = false;
            // Uses the user's minimal Y/X ratio when the dispatcher's user conf and game settings
            // are both present, otherwise the standard default.
            dialogMetrics = DialogLayoutMetrics.Compute(
                disp.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent
                ?? GameSettings.Standard().MinimalYXRatioPercent);
            // Labels are refreshed on every run, so a language change since the last run is picked
            // up.
            RefreshLocalizedLabels();
            root.SetActive(true);
            inputScope?.Activate();
            inputScope?.SetFirstFocus(retryButton);
            disp.StartConnectivityMonitoring();
            // Requests a check now instead of relying on the monitor alone.
            GServerConnectivityService.ProbeNow();

            // Polls once per frame with no timeout, so the overlay stays up for as long as the
            // server is not reported online.
            while (!GServerConnectivityService.IsOnline)
            {
                yield return null;
            }

            resolved = true;
            root.SetActive(false);
            inputScope?.Deactivate();
        }

        /* ##### PrivateMethods ##### */

        private void OnRetry()
        {
            // The probe result is not read here; RunUntilOnline's loop sees IsOnline change and
            // closes the overlay.
            GServerConnectivityService.ProbeNow();
        }

        private GameObject BuildUi(RectTransform parentRt)
        {
            // The layout is sized from the standard ratio because user settings are not read here;
            // RunUntilOnline recomputes dialogMetrics on each run.
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);
            GameObject rootGo = new GameObject("OnlineRequiredRoot", typeof(RectTransform));
            RectTransform rootRect = rootGo.GetComponent<RectTransform>();
            rootRect.SetParent(parentRt, false);
            StretchFullScreen(rootRect);
            inputScope = SelleRixDialogInputScope.Attach(rootRect);
            // A no-op cancel action means cancel input cannot dismiss the overlay; only going
            // online does.
            inputScope.SetCancelAction(() => { });

            Image bg = rootGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(bg, SelleRixUiTheme.PanelBackground);
            // As a raycast target, the full-screen background catches clicks, so controls
            // underneath cannot be reached.
            bg.raycastTarget = true;

            VerticalLayoutGroup col = rootGo.AddComponent<VerticalLayoutGroup>();
            col.padding = new RectOffset(
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingTop),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingBottom));
            col.spacing = dialogMetrics.Spacing;
            col.childAlignment = TextAnchor.MiddleCenter;
            // Children stretch to the column's width but keep their preferred heights, with each
            // LayoutElement minHeight as the floor.
            col.childControlWidth = true;
            col.childControlHeight = true;
            col.childForceExpandWidth = true;
            col.childForceExpandHeight = false;

            var titleGo = new GameObject("Title", typeof(RectTransform));
            titleGo.transform.SetParent(rootGo.transform, false);
            titleGo.AddComponent<LayoutElement>().minHeight = dialogMetrics.TitleRowHeight;
            titleLabel = titleGo.AddComponent<TextMeshProUGUI>();
            titleLabel.fontSize = dialogMetrics.TitleFontSize;
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            var bodyGo = new GameObject("Body", typeof(RectTransform));
            bodyGo.transform.SetParent(rootGo.transform, false);
            // Reserves room for about three rows of wrapped body text.
            bodyGo.AddComponent<LayoutElement>().minHeight = dialogMetrics.LabelRowHeight * 3f;
            bodyLabel = bodyGo.AddComponent<TextMeshProUGUI>();
            bodyLabel.fontSize = dialogMetrics.BodyFontSize;
            bodyLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.SetWordWrapping(bodyLabel, true);
            SelleRixUgUiStyles.ApplyBodyLabel(bodyLabel);

            retryButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                rootGo.transform,
                "RetryOnline",
                HexLocalization.Get("anonymous_online.retry"),
                OnRetry,
                dialogMetrics,
                inputScope);

            // Starts hidden; within this class, only RunUntilOnline shows it.
            rootGo.SetActive(false);
            return rootGo;
        }

        /// <summary>
        /// Anchors to both corners with zero offsets, so the rect fills the parent at any
        /// resolution.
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
    }
}
