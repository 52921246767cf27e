/*
 * Builds and drives a screen-space overlay that lists active competitions with playable tasks and
 * lets the player start one, cancel it, or leave its tournament. The UI is created once, lazily,
 * by EnsureBuilt and BuildUi under its own canvas. Show then lays it out, fills its labels,
 * rebuilds the rows from CompetitionMailboxService.ActiveItems, hides three message bars and
 * activates the input scope; Hide undoes this. All sizes come from dialogMetrics, which
 * ApplyChromeLayout recomputes, and TickLayout reapplies when the screen size changes. Row buttons
 * start coroutines on coroutineHost that call CompetitionApi, refresh the competition UI and
 * rebuild the list, while row tooltips share one lazily built panel and one hide timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Assets.Scripts.Auth.CompetitionApi;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Plain class with no Unity component of its own, so every coroutine it needs runs on the
    /// MonoBehaviour passed to the constructor.
    /// </summary>
    public class CompetitionMailboxOverlayPresenter
    {
        private readonly RectTransform parent;
        private readonly DispatcherScript disp;
        /// <summary>
        /// Runs all coroutines. When not null, its transform is also where the overlay root is
        /// mounted, in place of parent.
        /// </summary>
        private readonly MonoBehaviour coroutineHost;
        private readonly CompetitionSessionController session;

        /// <summary>
        /// Stays null until EnsureBuilt runs, and the null check on it is what marks the UI as
        /// built.
        /// </summary>
        private GameObject root;
        private RectTransform rootRt;
        private RectTransform contentRt;
        private RectTransform titleRt;
        private RectTransform emptyRt;
        private RectTransform footerRt;
        private Transform listContent;
        private RectTransform scrollHostRt;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI emptyLabel;
        private LayoutElement emptyLayoutElement;
        private Button closeButton;
        /// <summary>
        /// Recomputed by BuildUi and ApplyChromeLayout. Rows read their sizes from it only when
        /// they are created, so existing rows keep old sizes until RebuildList runs again.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private GameObject tooltipRoot;
        private TextMeshProUGUI tooltipLabel;
        /// <summary>
        /// Pending auto-hide coroutine for the tooltip; ShowTooltip stops it before it starts a new
        /// one, so only one timer is running at a time.
        /// </summary>
        private Coroutine tooltipHideRoutine;
        /// <summary>
        /// Screen size recorded by the last ApplyChromeLayout; TickLayout compares it with the
        /// current screen to spot a resize.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;

        public CompetitionMailboxOverlayPresenter(
            RectTransform parent,
            DispatcherScript dispatcher,
            MonoBehaviour coroutineHost,
            CompetitionSessionController sessionController)
        {
            this.parent = parent;
            disp = dispatcher;
            this.coroutineHost = coroutineHost;
            session = sessionController;
        }

        /// <summary>
        /// Idempotent: after the first call, later calls return at once and the same hierarchy is
        /// reused.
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
        /// Order matters: building must come first because the later steps skip null fields, and
        /// the layout must come before RebuildList so the new rows are sized from current metrics.
        /// </summary>
        public void Show()
        {
            EnsureBuilt();
            ApplyChromeLayout();
            RefreshLocalizedLabels();
            RebuildList();
            AwardsBarController.SetBarVisible(disp, false);
            GameMessageBarController.SetBarVisible(disp, false);
            TargetInfoBarController.SetBarVisible(disp, false);
            root.SetActive(true);
            // Moves the root to the end of its parent's children so it draws after its siblings.
            root.transform.SetAsLastSibling();
            inputScope?.Activate();
        }

        /// <summary>
        /// Meant to be polled often; it costs only two comparisons when the overlay is hidden or
        /// the screen size is unchanged. A full RebuildList is needed because row sizes are fixed
        /// when the rows are created.
        /// </summary>
        public void TickLayout()
        {
            if (root == null || !root.activeSelf)
            {
                return;
            }

            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight)
            {
                return;
            }

            ApplyChromeLayout();
            RebuildList();
        }

        /// <summary>
        /// Does nothing before the UI is built. The three bars that Show hid are made visible again
        /// here.
        /// </summary>
        public void Hide()
        {
            if (root == null)
            {
                return;
            }

            HideTooltip();
            inputScope?.Deactivate();
            root.SetActive(false);
            AwardsBarController.SetBarVisible(disp, true);
            GameMessageBarController.SetBarVisible(disp, true);
            TargetInfoBarController.SetBarVisible(disp, true);
            // While a competition session runs, the message bar gets its status line back from the
            // session.
            if (session.IsActive)
            {
                GameMessageBarController.EnsureOn(disp)?.SetCompetitionStatus(session.FormatStatusLine());
            }
        }

        /// <summary>
        /// Labels that do not exist yet are skipped, so this can be called at any time, for example
        /// after a language change.
        /// </summary>
        public void RefreshLocalizedLabels()
        {
            if (titleLabel != null)
            {
                titleLabel.text = HexLocalization.Get("messages.title");
            }

            if (emptyLabel != null)
            {
                emptyLabel.text = HexLocalization.Get("messages.empty");
            }

            if (closeButton != null)
            {
                SelleRixUgUiDialogScaffold.SetButtonLabel(closeButton, HexLocalization.Get("dialog.close"));
            }
        }

        /// <summary>
        /// Clears the rows, counts competitions with playable tasks, sets the empty-state label and
        /// its height, recomputes the scroll insets, then creates one row for each playable item.
        /// Null items and items without playable tasks are skipped in both passes.
        /// </summary>
        private void RebuildList()
        {
            if (listContent == null)
            {
                return;
            }

            // Walks backwards over the children. Unity's Destroy only takes effect at the end of
            // the frame, so the old rows are still counted during this loop.
            for (int i = listContent.childCount - 1; i >= 0; i--)
            {
                UnityEngine.Object.Destroy(listContent.GetChild(i).gameObject);
            }

            IReadOnlyList<ActiveCompetition> items = CompetitionMailboxService.ActiveItems;
            int playableCount = 0;
            if (items != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] != null && items[i].HasPlayableTasks)
                    {
                        playableCount++;
                    }
                }
            }
            bool showEmpty = playableCount == 0;
            if (emptyLabel != null)
            {
                emptyLabel.gameObject.SetActive(showEmpty);
            }

            if (emptyLayoutElement != null)
            {
                // The empty row's height falls to zero when there are items, which
                // ApplyScrollInsets uses to move the list up. For example, with LabelRowHeight 40
                // and Spacing 10, the list moves up by 50 when the label is hidden.
                float emptyHeight = showEmpty ? dialogMetrics.LabelRowHeight : 0f;
                emptyLayoutElement.minHeight = emptyHeight;
                emptyLayoutElement.preferredHeight = emptyHeight;
            }

            // Must run after the emptyLayoutElement heights above are set, because it reads
            // preferredHeight to place the scroll area.
            ApplyScrollInsets();

            if (items == null)
            {
                return;
            }

            foreach (ActiveCompetition item in items)
            {
                if (item == null || !item.HasPlayableTasks)
                {
                    continue;
                }

                CreateCompetitionRow(item);
            }
        }

        /// <summary>
        /// The whole row is a Button that starts the competition. It holds, from left to right, the
        /// prize icon, a text column with a title and a detail line, and two small action buttons.
        /// </summary>
        private void CreateCompetitionRow(ActiveCompetition item)
        {
            var go = new GameObject(
                $"CompetitionRow_{item.id}",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image),
                typeof(Button));
            go.transform.SetParent(listContent, false);

            var rowLayout = go.AddComponent<LayoutElement>();
            float rowHeight = CompetitionMailboxOverlayLayout.RowHeight(dialogMetrics);
            rowLayout.minHeight = rowHeight;
            rowLayout.preferredHeight = rowHeight;
            rowLayout.flexibleHeight = 0f;
            // Clips the row's children to the row rect, so long content cannot draw outside it.
            var rowMask = go.AddComponent<RectMask2D>();

            var image = go.GetComponent<Image>();
            image.color = GetRowBackgroundColor(item);
            var button = go.GetComponent<Button>();
            button.targetGraphic = image;
            // The id is copied into a local so the click lambda holds this value and not the item
            // object.
            int competitionId = item.id;
            button.onClick.AddListener(() => coroutineHost.StartCoroutine(StartCompetitionRoutine(competitionId)));

            // Rounded because RectOffset takes integers; the same padding is used on all four
            // sides.
            int pad = Mathf.RoundToInt(CompetitionMailboxOverlayLayout.RowPadding(dialogMetrics));
            var row = go.AddComponent<HorizontalLayoutGroup>();
            row.padding = new RectOffset(pad, pad, pad, pad);
            row.spacing = dialogMetrics.Spacing;
            row.childAlignment = TextAnchor.MiddleLeft;
            row.childControlWidth = true;
            row.childControlHeight = true;
            row.childForceExpandWidth = false;
            row.childForceExpandHeight = false;

            CreatePrizeIcon(go.transform, item.prize_collectible_code);

            var textCol = new GameObject("TextCol", typeof(RectTransform));
            textCol.transform.SetParent(go.transform, false);
            var textLayout = textCol.AddComponent<LayoutElement>();
            textLayout.flexibleWidth = 1f;
            // The text column's height is the row height minus the top and bottom padding. For
            // example, a row height of 120 with pad 12 gives 96. Its minimum width comes from the
            // layout's longest-title width.
            textLayout.minWidth = CompetitionMailboxOverlayLayout.LongestTitleWidth(dialogMetrics);
            textLayout.minHeight = rowHeight - (pad * 2f);
            textLayout.preferredHeight = rowHeight - (pad * 2f);
            var textStack = textCol.AddComponent<VerticalLayoutGroup>();
            textStack.childAlignment = TextAnchor.MiddleLeft;
            textStack.childControlHeight = true;
            textStack.childControlWidth = true;
            textStack.childForceExpandHeight = false;
            textStack.childForceExpandWidth = true;
            textStack.spacing = dialogMetrics.Spacing * 0.25f;

            CreateRowLabel(
                textCol.transform,
                FormatTitleLine(item),
                bold: true,
                fontSize: CompetitionMailboxOverlayLayout.RowTitleFontSize(dialogMetrics));
            var detail = CreateRowLabel(
                textCol.transform,
                FormatDetailLine(item),
                bold: false,
                fontSize: CompetitionMailboxOverlayLayout.RowDetailFontSize(dialogMetrics));
            // The detail line gets a dark, slightly transparent colour in place of the theme text
            // colour used for the title.
            detail.color = new Color(0.2f, 0.22f, 0.18f, 0.9f);

            // "X" cancels this competition by its id, and "XX" leaves its tournament. The
            // unsubscribe routine ignores tournament ids of zero or less.
            CreateActionButton(go.transform, "X", HexLocalization.Get("messages.cancel_competition_tooltip"), () =>
                coroutineHost.StartCoroutine(CancelCompetitionRoutine(item.id)));
            CreateActionButton(go.transform, "XX", HexLocalization.Get("messages.leave_tournament_tooltip"), () =>
                coroutineHost.StartCoroutine(UnsubscribeTournamentRoutine(item.tournament_id)));
        }

        /// <summary>
        /// Makes a one-line label of fixed size, with no wrapping and ellipsis on overflow. Min,
        /// max and current font size are all set to fontSize, and the height is 1.4 times the font
        /// size, so a size of 30 gives a height of 42.
        /// </summary>
        private TextMeshProUGUI CreateRowLabel(Transform parentTf, string text, bool bold, float fontSize)
        {
            var go = new GameObject(bold ? "Title" : "Detail", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            go.transform.SetParent(parentTf, false);
            var layout = go.AddComponent<LayoutElement>();
            layout.minHeight = fontSize * 1.4f;
            layout.preferredHeight = fontSize * 1.4f;
            layout.flexibleWidth = 1f;

            var label = go.GetComponent<TextMeshProUGUI>();
            // A new TextMeshProUGUI may have no font asset assigned; TMP's default font is used
            // then, if one is configured.
            if (label.font == null && TMP_Settings.defaultFontAsset != null)
            {
                label.font = TMP_Settings.defaultFontAsset;
            }

            label.text = text;
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.fontStyle = bold ? FontStyles.Bold : FontStyles.Normal;
            label.color = SelleRixUiTheme.ButtonText;
            label.raycastTarget = false;
            label.enableAutoSizing = false;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.fontSize = fontSize;
            label.fontSizeMin = fontSize;
            label.fontSizeMax = fontSize;
            return label;
        }

        /// <summary>
        /// Builds a square button of RowControlSize whose caption is inset by 12% of that size, but
        /// at least 2 units; a 60-unit control gives an inset of 7.2.
        /// </summary>
        private void CreateActionButton(Transform row, string caption, string tooltip, System.Action onClick)
        {
            float controlSize = CompetitionMailboxOverlayLayout.RowControlSize(dialogMetrics);
            var go = new GameObject(
                "Action_" + caption,
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image),
                typeof(Button));
            go.transform.SetParent(row, false);

            var layout = go.AddComponent<LayoutElement>();
            layout.minWidth = controlSize;
            layout.preferredWidth = controlSize;
            layout.minHeight = controlSize;
            layout.preferredHeight = controlSize;
            layout.flexibleWidth = 0f;

            var image = go.GetComponent<Image>();
            image.color = new Color(1f, 1f, 1f, 0.55f);
            var button = go.GetComponent<Button>();
            button.targetGraphic = image;
            // Wrapped so that a null onClick does nothing when clicked.
            button.onClick.AddListener(() => onClick?.Invoke());

            var labelGo = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            labelGo.transform.SetParent(go.transform, false);
            var labelRt = labelGo.GetComponent<RectTransform>();
            StretchFullScreen(labelRt);
            float inset = Mathf.Max(2f, controlSize * 0.12f);
            labelRt.offsetMin = new Vector2(inset, inset);
            labelRt.offsetMax = new Vector2(-inset, -inset);
            var label = labelGo.GetComponent<TextMeshProUGUI>();
            label.text = caption;
            label.alignment = TextAlignmentOptions.Center;
            label.color = SelleRixUiTheme.ButtonText;
            label.raycastTarget = false;
            float actionFontSize = CompetitionMailboxOverlayLayout.ActionFontSize(dialogMetrics);
            if (label.font == null && TMP_Settings.defaultFontAsset != null)
            {
                label.font = TMP_Settings.defaultFontAsset;
            }

            label.enableAutoSizing = false;
            label.fontSize = actionFontSize;
            label.fontSizeMin = actionFontSize;
            label.fontSizeMax = actionFontSize;

            var tooltipRt = go.GetComponent<RectTransform>();
            var trigger = go.AddComponent<EventTrigger>();
            // Hover shows the tooltip for 2.5 seconds, and a press shows it for 3.5 seconds, which
            // covers touch input where no hover occurs. Pointer exit hides it at once.
            AddTrigger(trigger, EventTriggerType.PointerEnter, _ => ShowTooltip(tooltip, tooltipRt));
            AddTrigger(trigger, EventTriggerType.PointerDown, _ => ShowTooltip(tooltip, tooltipRt, sticky: true));
            AddTrigger(trigger, EventTriggerType.PointerExit, _ => HideTooltip());
        }

        /// <summary>
        /// Fixed-size square icon that keeps its aspect ratio and ignores raycasts, so clicks reach
        /// the row button. The cache returns a sprite now and takes a callback that assigns a later
        /// one.
        /// </summary>
        private void CreatePrizeIcon(Transform row, string prizeCode)
        {
            float iconSize = CompetitionMailboxOverlayLayout.PrizeIconSize(dialogMetrics);
            var go = new GameObject("PrizeIcon", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            go.transform.SetParent(row, false);
            var layout = go.AddComponent<LayoutElement>();
            layout.minWidth = iconSize;
            layout.preferredWidth = iconSize;
            layout.minHeight = iconSize;
            layout.preferredHeight = iconSize;
            layout.flexibleWidth = 0f;
            layout.flexibleHeight = 0f;

            var iconImg = go.GetComponent<Image>();
            iconImg.preserveAspect = true;
            iconImg.raycastTarget = false;
            string url = PrizeImageUrl(prizeCode);
            iconImg.sprite = CollectibleImageCache.GetSprite(url, prizeCode, refreshed =>
            {
                // Unity's overloaded null check is also true for an Image destroyed by a
                // RebuildList before the callback arrives.
                if (iconImg != null)
                {
                    iconImg.sprite = refreshed;
                }
            });
        }

        /// <summary>
        /// Returns a relative path built from the lower-cased code, so "GoldStar" maps to
        /// "/static/collectibles/goldstar.png". A null or empty code gives null.
        /// </summary>
        private static string PrizeImageUrl(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return null;
            }

            return "/static/collectibles/" + code.ToLowerInvariant() + ".png";
        }

        /// <summary>
        /// Adds one listener to a new EventTrigger entry for the given event type; each call adds a
        /// separate entry.
        /// </summary>
        private static void AddTrigger(
            EventTrigger trigger,
            EventTriggerType type,
            UnityEngine.Events.UnityAction<BaseEventData> action)
        {
            var entry = new EventTrigger.Entry { eventID = type };
            entry.callback.AddListener(action);
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// Reuses the single tooltip panel, sets its text, draws it above its siblings and places
        /// it 40 units above the button's pivot in world space. Any running hide timer is stopped
        /// and replaced, so the newest call decides when the tooltip hides.
        /// </summary>
        private void ShowTooltip(string text, RectTransform near, bool sticky = false)
        {
            EnsureTooltip();
            tooltipLabel.text = text;
            tooltipRoot.SetActive(true);
            tooltipRoot.transform.SetAsLastSibling();
            var tip = tooltipRoot.GetComponent<RectTransform>();
            tip.position = near.position + new Vector3(0f, 40f, 0f);
            if (tooltipHideRoutine != null)
            {
                coroutineHost.StopCoroutine(tooltipHideRoutine);
            }

            float hideDelay = sticky ? 3.5f : 2.5f;
            tooltipHideRoutine = coroutineHost.StartCoroutine(HideTooltipAfterDelay(hideDelay));
        }

        /// <summary>
        /// Uses real time, so the tooltip still hides when Time.timeScale is zero.
        /// </summary>
        private IEnumerator HideTooltipAfterDelay(float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            HideTooltip();
        }

        private void HideTooltip()
        {
            if (tooltipRoot != null)
            {
                tooltipRoot.SetActive(false);
            }

            tooltipHideRoutine = null;
        }

        /// <summary>
        /// Built once, under the panel so it hides along with it. Its size is taken from the
        /// metrics at creation time only: at least 240 by 48, or 4 and 0.7 button heights. A
        /// ButtonHeight of 80 gives 320 by 56.
        /// </summary>
        private void EnsureTooltip()
        {
            if (tooltipRoot != null)
            {
                return;
            }

            tooltipRoot = new GameObject("MessagesTooltip", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            tooltipRoot.transform.SetParent(contentRt != null ? contentRt : root.transform, false);
            var tipRt = tooltipRoot.GetComponent<RectTransform>();
            tipRt.sizeDelta = new Vector2(
                Mathf.Max(240f, dialogMetrics.ButtonHeight * 4f),
                Mathf.Max(48f, dialogMetrics.ButtonHeight * 0.7f));
            var tipBg = tooltipRoot.GetComponent<Image>();
            tipBg.color = new Color(0.12f, 0.14f, 0.18f, 0.95f);
            tipBg.raycastTarget = false;

            var labelGo = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            labelGo.transform.SetParent(tooltipRoot.transform, false);
            var labelRt = labelGo.GetComponent<RectTransform>();
            StretchFullScreen(labelRt);
            labelRt.offsetMin = new Vector2(8f, 4f);
            labelRt.offsetMax = new Vector2(-8f, -4f);
            tooltipLabel = labelGo.GetComponent<TextMeshProUGUI>();
            if (tooltipLabel.font == null && TMP_Settings.defaultFontAsset != null)
            {
                tooltipLabel.font = TMP_Settings.defaultFontAsset;
            }

            tooltipLabel.alignment = TextAlignmentOptions.Center;
            tooltipLabel.fontSize = dialogMetrics.BodyFontSize;
            tooltipLabel.textWrappingMode = TextWrappingModes.Normal;
            tooltipLabel.color = Color.white;
            tooltipLabel.raycastTarget = false;
            tooltipRoot.SetActive(false);
        }

        /// <summary>
        /// Uses the tournament name when there is one, otherwise a localized name for the item's
        /// period_kind.
        /// </summary>
        private static string FormatTitleLine(ActiveCompetition item)
        {
            if (!string.IsNullOrEmpty(item.tournament_name))
            {
                return item.tournament_name;
            }

            return HexLocalization.Get("competition.period." + item.period_kind);
        }

        /// <summary>
        /// Fills the localized detail template with the period key (empty when null), the progress
        /// status and the countdown.
        /// </summary>
        private static string FormatDetailLine(ActiveCompetition item)
        {
            string countdown = FormatCountdown(item.ends_at);
            return HexLocalization.Format(
                "messages.item_detail",
                "key", item.period_key ?? "",
                "status", FormatProgressStatus(item),
                "countdown", countdown);
        }

        /// <summary>
        /// A games_total of zero or less is treated as 3. The number of games answered is next_seq
        /// minus 1, never below zero, so next_seq 3 with total 3 gives "2 of 3". The not-started
        /// check comes first, and a started item with nothing answered gets its own message.
        /// </summary>
        public static string FormatProgressStatus(ActiveCompetition item)
        {
            int total = item.games_total > 0 ? item.games_total : 3;
            if (!item.started_at.HasValue)
            {
                return HexLocalization.Get("messages.status_not_started");
            }

            int answered = Math.Max(0, item.next_seq - 1);
            if (answered <= 0)
            {
                return HexLocalization.Get("messages.status_started");
            }

            return HexLocalization.Format(
                "messages.status_finished",
                "done", answered.ToString(),
                "total", total.ToString());
        }

        /// <summary>
        /// Not started uses the theme background. Started with no answers gives a light green.
        /// Otherwise the colour moves toward a darker green by answered over total; 1 of 3 gives t
        /// = 0.333, and Unity's Color.Lerp clamps t to between 0 and 1.
        /// </summary>
        private static Color GetRowBackgroundColor(ActiveCompetition item)
        {
            Color baseColor = SelleRixUiTheme.ButtonBackground;
            if (!item.started_at.HasValue)
            {
                return baseColor;
            }

            int answered = Math.Max(0, item.next_seq - 1);
            int total = item.games_total > 0 ? item.games_total : 3;
            if (answered <= 0)
            {
                return new Color(0.82f, 0.98f, 0.82f, 1f);
            }

            float progress = total > 0 ? (float)answered / total : 0f;
            return Color.Lerp(
                new Color(0.78f, 0.95f, 0.72f, 1f),
                new Color(0.7f, 0.9f, 0.62f, 1f),
                progress);
        }

        /// <summary>
        /// A null end time gives an empty string. Past end times are clamped to zero, and the
        /// minutes form never shows less than 1. For example, 1 day 5 hours left gives days 1 and
        /// hours 5, 50 minutes gives minutes 50, and 20 seconds gives minutes 1. ToUniversalTime
        /// treats a DateTime of Unspecified kind as local time.
        /// </summary>
        public static string FormatCountdown(DateTime? endsAt)
        {
            if (!endsAt.HasValue)
            {
                return "";
            }

            TimeSpan remaining = endsAt.Value.ToUniversalTime() - DateTime.UtcNow;
            if (remaining.TotalSeconds < 0)
            {
                remaining = TimeSpan.Zero;
            }

            if (remaining.TotalDays >= 1d)
            {
                return HexLocalization.Format(
                    "messages.countdown_days",
                    "days", ((int)remaining.TotalDays).ToString(),
                    "hours", remaining.Hours.ToString());
            }

            if (remaining.TotalHours >= 1d)
            {
                return HexLocalization.Format(
                    "messages.countdown_hours",
                    "hours", ((int)remaining.TotalHours).ToString(),
                    "minutes", remaining.Minutes.ToString());
            }

            return HexLocalization.Format(
                "messages.countdown_minutes",
                "minutes", Math.Max(1, (int)remaining.TotalMinutes).ToString());
        }

        /// <summary>
        /// Does nothing while offline. The tutorial is aborted and the overlay hidden before the
        /// request, so the overlay stays closed even if the start fails. Success needs a result, a
        /// Success flag and a task in the response; only then does the session begin, the task
        /// become the preset game and the game state switch.
        /// </summary>
        private IEnumerator StartCompetitionRoutine(int competitionId)
        {
            if (!GServerConnectivityService.IsOnline)
            {
                yield break;
            }

            disp.AbortTutorialSession(true);
            Hide();

            ApiResult result = null;
            CompetitionApi.StartResult start = null;
            // The callback's values are only read after the yielded request has finished.
            yield return CompetitionApi.Start(competitionId, (r, parsed) =>
            {
                result = r;
                start = parsed;
            });

            if (result == null || !result.Success || start?.game?.task == null)
            {
                Debug.LogWarning("Competition start failed: " + (result?.ErrorDetail ?? "unknown"));
                yield break;
            }

            session.Begin(
                competitionId,
                start.game.seq,
                start.tournament_name,
                start.period_key,
                start.games_total);
            disp.PendingPresetGame = start.game.task;
            EndOfGameOverlayController.HideHostedUnder(disp.transform);
            disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);
            yield return CompetitionSessionController.RefreshUiRoutine(disp);
        }

        /// <summary>
        /// Does nothing while offline and only logs a warning when the request fails. After a
        /// successful cancel, the UI refresh finishes before the list is rebuilt from ActiveItems.
        /// </summary>
        private IEnumerator CancelCompetitionRoutine(int competitionId)
        {
            if (!GServerConnectivityService.IsOnline)
            {
                yield break;
            }

            ApiResult result = null;
            yield return CompetitionApi.Cancel(competitionId, r => result = r);
            if (result == null || !result.Success)
            {
                Debug.LogWarning("Cancel competition failed: " + (result?.ErrorDetail ?? "unknown"));
                yield break;
            }

            yield return CompetitionSessionController.RefreshUiRoutine(disp);
            RebuildList();
        }

        /// <summary>
        /// Same flow as cancel, but for leaving a tournament; ids of zero or less and offline state
        /// end it at once.
        /// </summary>
        private IEnumerator UnsubscribeTournamentRoutine(int tournamentId)
        {
            if (!GServerConnectivityService.IsOnline || tournamentId <= 0)
            {
                yield break;
            }

            ApiResult result = null;
            yield return CompetitionApi.UnsubscribeTournament(tournamentId, r => result = r);
            if (result == null || !result.Success)
            {
                Debug.LogWarning("Unsubscribe tournament failed: " + (result?.ErrorDetail ?? "unknown"));
                yield break;
            }

            yield return CompetitionSessionController.RefreshUiRoutine(disp);
            RebuildList();
        }

        /// <summary>
        /// Reads the width percent from the user's game settings, or from the standard settings
        /// when any link in that chain is null, and records the screen size for TickLayout. It then
        /// places the title and empty rows down from the top edge and the footer up from the bottom
        /// edge.
        /// </summary>
        private void ApplyChromeLayout()
        {
            float widthPercent = disp.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent
                ?? GameSettings.Standard().MinimalYXRatioPercent;
            dialogMetrics = DialogLayoutMetrics.Compute(widthPercent);
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            if (contentRt != null)
            {
                VirtualScreenUiLayout.ApplyHorizontalBounds(contentRt, 0f, 1f, widthPercent);
            }

            float pad = dialogMetrics.PanelPaddingHorizontal;
            float top = dialogMetrics.PanelPaddingTop;
            float footerH = CompetitionMailboxOverlayLayout.FooterHeight(dialogMetrics);

            if (titleRt != null)
            {
                // Anchored to the top, so the offsets are negative downwards. With top 20 and
                // TitleRowHeight 60, the title spans from 80 to 20 below the panel's top.
                titleRt.offsetMin = new Vector2(pad, -(top + dialogMetrics.TitleRowHeight));
                titleRt.offsetMax = new Vector2(-pad, -top);
            }

            if (titleLabel != null)
            {
                titleLabel.fontSize = CompetitionMailboxOverlayLayout.TitleFontSize(dialogMetrics);
            }

            if (emptyRt != null)
            {
                // The empty row sits one Spacing below the title and is LabelRowHeight tall.
                emptyRt.offsetMin = new Vector2(pad, -(top + dialogMetrics.TitleRowHeight + dialogMetrics.Spacing + dialogMetrics.LabelRowHeight));
                emptyRt.offsetMax = new Vector2(-pad, -(top + dialogMetrics.TitleRowHeight + dialogMetrics.Spacing));
            }

            if (emptyLabel != null)
            {
                emptyLabel.fontSize = dialogMetrics.BodyFontSize;
            }

            if (footerRt != null)
            {
                // The footer reuses the top padding as its bottom gap. With top 20 and footer
                // height 100, it spans from 20 to 120 above the bottom.
                footerRt.offsetMin = new Vector2(pad, top);
                footerRt.offsetMax = new Vector2(-pad, top + footerH);
                SelleRixUgUiDialogScaffold.ApplyDialogMetrics(footerRt, dialogMetrics);
            }

            ApplyScrollInsets();
        }

        /// <summary>
        /// Fits the scroll area between the title (plus the empty row when its height is above
        /// zero) and the footer. With top 20, title 60, Spacing 10 and empty height 40, scrollTop
        /// is 20+60+10+40+10 = 140, or 90 with no empty row. A footer of 100 gives scrollBottom
        /// 130.
        /// </summary>
        private void ApplyScrollInsets()
        {
            if (scrollHostRt == null)
            {
                return;
            }

            float pad = dialogMetrics.PanelPaddingHorizontal;
            float top = dialogMetrics.PanelPaddingTop;
            float footerH = CompetitionMailboxOverlayLayout.FooterHeight(dialogMetrics);
            float emptyH = emptyLayoutElement != null ? emptyLayoutElement.preferredHeight : 0f;
            float scrollTop = top + dialogMetrics.TitleRowHeight + (emptyH > 0f ? dialogMetrics.Spacing + emptyH : 0f) + dialogMetrics.Spacing;
            float scrollBottom = footerH + dialogMetrics.Spacing + top;
            scrollHostRt.offsetMin = new Vector2(pad, scrollBottom);
            scrollHostRt.offsetMax = new Vector2(-pad, -scrollTop);
        }

        /// <summary>
        /// Creates the root on layer 5, Unity's built-in UI layer, with its own screen-space
        /// overlay canvas at sorting order 110. A scaler with a 1080x1920 reference resolution
        /// weighs width and height equally, and a raycaster is added if the root lacks one so its
        /// buttons receive clicks.
        /// </summary>
        private GameObject BuildUi(RectTransform parentRt)
        {
            float widthPercent = disp.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent
                ?? GameSettings.Standard().MinimalYXRatioPercent;
            dialogMetrics = DialogLayoutMetrics.Compute(widthPercent);

            var rootGo = new GameObject("CompetitionMailboxRoot", typeof(RectTransform))
            {
                layer = 5
            };
            rootRt = rootGo.GetComponent<RectTransform>();
            Transform mountParent = coroutineHost != null ? coroutineHost.transform : parent;
            rootRt.SetParent(mountParent, false);
            StretchFullScreen(rootRt);
            var canvas = rootGo.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.overrideSorting = true;
            canvas.sortingOrder = 110;
            var scaler = rootGo.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            scaler.matchWidthOrHeight = 0.5f;
            if (rootGo.GetComponent<GraphicRaycaster>() == null)
            {
                rootGo.AddComponent<GraphicRaycaster>();
            }

            contentRt = SelleRixUgUiDialogScaffold.CreatePanelRoot(rootRt, "CompetitionMailboxPanel");
            // The input scope's cancel action closes the overlay like the Close button does. The
            // same scope is passed to the scroll area and the Close button.
            inputScope = SelleRixDialogInputScope.Attach(contentRt);
            inputScope.SetCancelAction(Hide);

            var titleGo = new GameObject("Title", typeof(RectTransform));
            titleGo.transform.SetParent(contentRt, false);
            titleRt = titleGo.GetComponent<RectTransform>();
            titleRt.anchorMin = new Vector2(0f, 1f);
            titleRt.anchorMax = new Vector2(1f, 1f);
            titleRt.pivot = new Vector2(0.5f, 1f);
            titleLabel = titleGo.AddComponent<TextMeshProUGUI>();
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            var emptyGo = new GameObject("Empty", typeof(RectTransform));
            emptyGo.transform.SetParent(contentRt, false);
            emptyRt = emptyGo.GetComponent<RectTransform>();
            emptyRt.anchorMin = new Vector2(0f, 1f);
            emptyRt.anchorMax = new Vector2(1f, 1f);
            emptyRt.pivot = new Vector2(0.5f, 1f);
            emptyLayoutElement = emptyGo.AddComponent<LayoutElement>();
            emptyLayoutElement.minHeight = dialogMetrics.LabelRowHeight;
            emptyLayoutElement.preferredHeight = dialogMetrics.LabelRowHeight;
            emptyLabel = emptyGo.AddComponent<TextMeshProUGUI>();
            emptyLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyBodyLabel(emptyLabel);

            var scrollHostGo = new GameObject("ScrollHost", typeof(RectTransform));
            scrollHostGo.transform.SetParent(contentRt, false);
            scrollHostRt = scrollHostGo.GetComponent<RectTransform>();
            scrollHostRt.anchorMin = Vector2.zero;
            scrollHostRt.anchorMax = Vector2.one;

            var scrollParts = SelleRixUgUiDialogScaffold.CreateScrollArea(
                scrollHostRt, dialogMetrics, "CompetitionListScroll", false, inputScope);
            listContent = scrollParts.Content;

            var footerGo = new GameObject("Footer", typeof(RectTransform));
            footerGo.transform.SetParent(contentRt, false);
            footerRt = footerGo.GetComponent<RectTransform>();
            footerRt.anchorMin = new Vector2(0f, 0f);
            footerRt.anchorMax = new Vector2(1f, 0f);
            footerRt.pivot = new Vector2(0.5f, 0f);
            closeButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                footerGo.transform,
                "CloseMailbox",
                HexLocalization.Get("dialog.close"),
                Hide,
                dialogMetrics,
                inputScope);
            StretchFullScreen(closeButton.GetComponent<RectTransform>());

            // Lays out the rects once they all exist; the root is then returned inactive, and Show
            // activates it.
            ApplyChromeLayout();
            rootGo.SetActive(false);
            return rootGo;
        }

        /// <summary>
        /// Makes the rect fill its parent exactly: anchors at the corners and zero offsets.
        /// </summary>
        private static void StretchFullScreen(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }
    }
}
