/*
 * Builds and runs a full-screen modal overlay that asks whether locally cached offline preferences
 * should be pushed to the server or discarded. A caller runs RunUntilResolved as a coroutine: it
 * builds the panel on first use, resets the result flags, shows the panel, then yields each frame
 * until one of the two button handlers finishes its asynchronous work. Yes pushes the offline
 * cache and records whether that succeeded in WasAccepted. No clears the cache for a signed-in
 * user, pulls the server preferences, and leaves WasAccepted false. The busy flag lets only the
 * first click count, and the panel hides and releases its input scope once resolved.
 */
using System;
using System.Collections;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Copycat anonymous-online gate body with Yes / No push-or-discard choice.</summary>
    public class OfflineSyncPromptPresenter
    {
        /* ##### Fields ##### */

        private readonly RectTransform parent;
        /// <summary>
        /// Hosts YesRoutine and NoRoutine. It must stay active until a choice completes, or
        /// resolved is never set and RunUntilResolved keeps waiting.
        /// </summary>
        private readonly MonoBehaviour coroutineHost;
        private readonly DispatcherScript dispatcher;

        private GameObject panel;
        private TextMeshProUGUI bodyLabel;
        private Transform buttonRow;
        private RectTransform panelRect;
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private Button yesButton;
        private Button noButton;
        /// <summary>
        /// These three flags are reset at the start of every run. After a click, busy stays true
        /// until the next run, so later clicks in the same run are ignored.
        /// </summary>
        private bool resolved;
        private bool accepted;
        private bool busy;

        /* ##### Properties ##### */

        public bool WasAccepted => accepted;

        /* ##### Constructors ##### */

        public OfflineSyncPromptPresenter(RectTransform parent, MonoBehaviour coroutineHost, DispatcherScript dispatcher)
        {
            this.parent = parent;
            this.coroutineHost = coroutineHost;
            this.dispatcher = dispatcher;
        }

        /* ##### Methods ##### */

        public void EnsureBuilt()
        {
            // The panel is built only once and reused by later runs. RefreshLocalizedLabels and
            // ApplyOverlayLayout update it instead of rebuilding it.
            if (panel != null)
            {
                return;
            }

            panel = BuildPanel(parent);
        }

        public IEnumerator RunUntilResolved()
        {
            EnsureBuilt();
            // Resetting here keeps the result of an earlier run from ending this run's wait loop
            // at once.
            resolved = false;
            busy = false;
            accepted = false;
            // Layout metrics are computed again for each showing, so a change in screen ratio
            // since the build is applied before the panel appears.
            ApplyOverlayLayout();
            RefreshLocalizedLabels();
            panel.SetActive(true);
            if (inputScope != null)
            {
                inputScope.Activate();
            }

            // Polls once per frame. Only YesRoutine or NoRoutine sets resolved.
            while (!resolved)
            {
                yield return null;
            }

            panel.SetActive(false);
            if (inputScope != null)
            {
                inputScope.Deactivate();
            }
        }

        public void RefreshLocalizedLabels()
        {
            if (bodyLabel != null)
            {
                bodyLabel.text = HexLocalization.Get("offline_sync.prompt");
            }

            SelleRixOverlayWidgets.RefreshOverlayButtonLabels(buttonRow, dialogMetrics);
        }

        /* ##### PrivateMethods ##### */

        private void ApplyOverlayLayout()
        {
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);
            if (panelRect != null)
            {
                SelleRixUgUiDialogScaffold.ApplyOverlayPanelMetrics(panelRect, dialogMetrics);
            }
        }

        private void OnYes()
        {
            if (busy)
            {
                return;
            }

            busy = true;
            coroutineHost.StartCoroutine(YesRoutine());
        }

        private IEnumerator YesRoutine()
        {
            // With no current user the id becomes 0, and that value is passed to the push
            // unchanged.
            int userId = AuthSession.Instance.CurrentUser?.id ?? 0;
            bool done = false;
            bool ok = false;
            // The callback only copies the success flag and marks completion. The error argument
            // is not used.
            UserPrefsSyncService.PushOfflineCache(dispatcher.MyUserConf, userId,
                (success, error) =>
                {
                    ok = success;
                    done = true;
                });

            while (!done)
            {
                yield return null;
            }

            // A failed push leaves WasAccepted false, the same result the caller sees after
            // choosing No.
            accepted = ok;
            resolved = true;
        }

        private void OnNo()
        {
            if (busy)
            {
                return;
            }

            busy = true;
            coroutineHost.StartCoroutine(NoRoutine());
        }

        private IEnumerator NoRoutine()
        {
            int userId = AuthSession.Instance.CurrentUser?.id ?? 0;
            // The cache is cleared only for a positive id. With no user (id 0) clearing is
            // skipped, but the pull still runs.
            if (userId > 0)
            {
                UserOfflinePrefsCache.Clear(userId);
            }

            bool done = false;
            bool ok = false;
            UserPrefsSyncService.PullAndApply(dispatcher.MyUserConf,
                (success, error) =>
                {
                    ok = success;
                    done = true;
                });

            while (!done)
            {
                yield return null;
            }

            // Stays false whether or not the pull succeeded. The outcome of the pull only decides
            // when resolved is set.
            accepted = false;
            resolved = true;
        }

        private GameObject BuildPanel(RectTransform parentRt)
        {
            var root = new GameObject("OfflineSyncPromptPanel", typeof(RectTransform));
            RectTransform rt = root.GetComponent<RectTransform>();
            // With worldPositionStays false, plus stretched anchors and zero offsets, the panel
            // exactly covers the parent.
            rt.SetParent(parentRt, false);
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            panelRect = rt;
            // The input scope must exist before the buttons are created, because
            // CreateOverlayButton registers each button with it.
            inputScope = SelleRixDialogInputScope.Attach(rt);

            // Computed during the build because CreateOverlayButton reads ButtonHeight while
            // creating the buttons. ApplyOverlayLayout computes it again when the panel is shown.
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);

            Image bg = root.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(bg, SelleRixUiTheme.PanelBackground);
            // With raycasts enabled on the background, clicks on the overlay do not reach UI
            // elements behind it.
            bg.raycastTarget = true;

            VerticalLayoutGroup col = root.AddComponent<VerticalLayoutGroup>();
            col.padding = new RectOffset(
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingTop),
                Mathf.RoundToInt(dialogMetrics.PanelPaddingBottom));
            col.spacing = dialogMetrics.Spacing;
            col.childAlignment = TextAnchor.UpperCenter;
            col.childControlWidth = true;
            col.childControlHeight = true;
            col.childForceExpandWidth = true;

            bodyLabel = SelleRixOverlayWidgets.CreateScrollableBody(root.transform, dialogMetrics, null);

            var buttons = new GameObject("Buttons", typeof(RectTransform));
            buttons.transform.SetParent(root.transform, false);
            LayoutElement le = buttons.AddComponent<LayoutElement>();
            // The button row keeps at least one button height and takes any spare vertical space
            // in the column.
            le.flexibleHeight = 1f;
            le.preferredHeight = dialogMetrics.ButtonHeight;
            le.minHeight = dialogMetrics.ButtonHeight;
            HorizontalLayoutGroup row = buttons.AddComponent<HorizontalLayoutGroup>();
            row.spacing = dialogMetrics.Spacing;
            row.childAlignment = TextAnchor.MiddleCenter;
            row.childControlWidth = true;
            row.childForceExpandWidth = true;

            yesButton = CreateOverlayButton(buttons, "offline_sync.yes", OnYes);
            noButton = CreateOverlayButton(buttons, "offline_sync.no", OnNo);
            // Yes receives first focus, so a keyboard or controller starts on the push option.
            inputScope.SetFirstFocus(yesButton);
            buttonRow = buttons.transform;

            // Built hidden; only RunUntilResolved makes the panel visible.
            root.SetActive(false);
            return root;
        }

        private Button CreateOverlayButton(GameObject parentGo, string labelKey, UnityAction onClick)
        {
            // The object is named after the key with dots replaced, so "offline_sync.yes" gives
            // "offline_sync_yes".
            var go = new GameObject(labelKey.Replace('.', '_'), typeof(RectTransform));
            go.transform.SetParent(parentGo.transform, false);
            LayoutElement le = go.AddComponent<LayoutElement>();
            le.minHeight = dialogMetrics.ButtonHeight;
            le.preferredHeight = dialogMetrics.ButtonHeight;
            le.flexibleWidth = 1f;
            Image bg = go.AddComponent<Image>();
            Button btn = go.AddComponent<Button>();
            btn.targetGraphic = bg;

            var textGo = new GameObject("Label", typeof(RectTransform));
            textGo.transform.SetParent(go.transform, false);
            // The label fills the whole button rect, and its text is centred within it.
            RectTransform trt = textGo.GetComponent<RectTransform>();
            trt.anchorMin = Vector2.zero;
            trt.anchorMax = Vector2.one;
            trt.offsetMin = Vector2.zero;
            trt.offsetMax = Vector2.zero;
            TextMeshProUGUI tmp = textGo.AddComponent<TextMeshProUGUI>();
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.text = HexLocalization.Get(labelKey);
            MobileUiFontScale.ApplyMenuActionButton(btn, dialogMetrics);
            // The click handler is attached before registration, so the focus scope gets a button
            // that already works.
            btn.onClick.AddListener(onClick);
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, btn);
            return btn;
        }
    }
}
