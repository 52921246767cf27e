/*
 * Builds and maintains the top bar of a Unity UI canvas: it looks up or creates the bar's buttons,
 * icons, user label, game logo and logo tooltip, then keeps their layout and state current. Init
 * must run first. It stores the dispatcher, finds the "UpperPanel" rect and its parent canvas, and
 * records the panel's authored vertical anchors. It then creates the controls and performs the
 * first layout and refresh. Update re-runs the layout whenever the screen size changes.
 * ApplyPortraitOrLandscapeLayout decides whether the five action buttons sit in the bar or are
 * moved into a dropdown opened by a toggle. The portraitModeActive and portraitDropdownOpen flags
 * drive which objects are active. The click handlers close that dropdown and then switch which
 * controller GameObject on the dispatcher is active.
 */
using System.Collections;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Wires the top bar of the SelleRix scene: settings, login/profile, mailbox, game manager,
    /// online status, user label and game logo, plus a dropdown menu in portrait layout.
    /// </summary>
    public class UpperMenuControllerScript : MonoBehaviour
    {
        /// <summary>
        /// Default vertical anchor band for bar icons: 10% to 90% of the bar height, leaving a 10%
        /// margin above and below.
        /// </summary>
        private const float IconMinY = 0.1f;
        private const float IconMaxY = 0.9f;
        /// <summary>
        /// Right edge of the online icon's first horizontal slot, as a fraction of bar width.
        /// LayoutGameLogo later replaces this slot with UpperMenuLevelLayout.OnlineSlot.
        /// </summary>
        private const float OnlineSlotRight = 0.05f;

        [SerializeField] private Sprite onlineStatusOnlineSprite;
        [SerializeField] private Sprite onlineStatusOfflineSprite;
        [SerializeField] private Sprite scoreIconSprite;
        [SerializeField] private Sprite gameManagerSprite;
        [SerializeField] private Sprite emptyMailboxSprite;
        [SerializeField] private Sprite fullMailboxSprite;
        [SerializeField] private Sprite portraitMenuBarSprite;
        [SerializeField] private Sprite arcohexGameLogoSprite;
        [SerializeField] private Sprite arcotetGameLogoSprite;
        [SerializeField] private Sprite arcoringGameLogoSprite;

        private DispatcherScript disp;
        private RectTransform upperPanelRect;
        private Transform canvasTransform;
        private Image onlineStatusIcon;
        private Image mailboxIcon;
        private Button mailboxButton;
        private Image gameManagerIcon;
        private Button gameManagerButton;
        private Image gameLogoIcon;
        private Button gameLogoButton;
        private RectTransform gameLogoRt;
        private GameObject gameLogoTooltipRoot;
        private TextMeshProUGUI gameLogoTooltipLabel;
        private Coroutine gameLogoTooltipHideRoutine;
        private TextMeshProUGUI userLabel;
        /// <summary>
        /// Authored vertical anchors of the upper panel, captured once in Init. Each virtual screen
        /// layout pass starts from these values instead of the panel's current anchors.
        /// </summary>
        private float originalAnchorMinY;
        private float originalAnchorMaxY;
        /// <summary>
        /// Screen size at the last layout pass. Update compares against it so the layout runs only
        /// when the size changes.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;

        private GameObject portraitOutsideCatcher;
        private GameObject portraitToggleButton;
        private GameObject portraitDropdown;
        private RectTransform portraitToggleRt;
        private RectTransform portraitDropdownRt;
        /// <summary>
        /// True while the bar is in dropdown mode. It decides whether closing the dropdown also
        /// hides the action buttons.
        /// </summary>
        private bool portraitModeActive;
        private bool portraitDropdownOpen;

        /// <summary>
        /// Buttons moved into the portrait dropdown. Their array index is both the sibling index
        /// and the row, with index 0 as the top row.
        /// </summary>
        private static readonly string[] PortraitButtonNames =
        {
            "MenuButton",
            "GameManagerButton",
            "SettingsButton",
            "LoginProfileButton",
            "MailboxButton",
        };

        private static readonly Color GameLogoTooltipBackground =
            new Color(0.94f, 0.98f, 0.94f, 0.98f);

        /// <summary>
        /// Horizontal slots (x = left anchor, y = right anchor) copied once from
        /// UpperMenuActionLayout when the type initialises.
        /// </summary>
        private static readonly Vector2 MailboxSlot = UpperMenuActionLayout.MailboxSlot;
        private static readonly Vector2 LoginSlot = UpperMenuActionLayout.LoginSlot;
        private static readonly Vector2 SettingsSlot = UpperMenuActionLayout.SettingsSlot;
        private static readonly Vector2 GameManagerSlot = UpperMenuActionLayout.GameManagerSlot;
        private static readonly Vector2 MenuSlot = UpperMenuActionLayout.MenuSlot;

        public Sprite ScoreIconSprite => scoreIconSprite;

        /// <summary>
        /// Setup entry point. It returns early if "UpperPanel" or its RectTransform is missing, and
        /// then every later layout method sees a null upperPanelRect and does nothing. The first
        /// ApplyVirtualScreenLayout runs before the icons and portrait controls exist. The second
        /// layout pass at the end is what places them.
        /// </summary>
        public void Init(DispatcherScript disp)
        {
            this.disp = disp;

            var panel = HierarchyUtil.FindByNameInHierarchy(gameObject, "UpperPanel");
            if (panel == null)
            {
                return;
            }

            upperPanelRect = panel.GetComponent<RectTransform>();
            if (upperPanelRect == null)
            {
                return;
            }

            // The tooltip and portrait controls are parented to this canvas rather than the bar,
            // so they are positioned in canvas space.
            canvasTransform = upperPanelRect.parent;
            originalAnchorMinY = upperPanelRect.anchorMin.y;
            originalAnchorMaxY = upperPanelRect.anchorMax.y;
            ApplyVirtualScreenLayout();

            var panelImage = panel.GetComponent<Image>();
            if (panelImage != null)
            {
                panelImage.color = FieldBackgroundConfig.UpperMenuBar;
            }

            // Settings and login are found by name anywhere under this object. A missing one only
            // logs a warning.
            WireUpperBarButton("SettingsButton", SettingsButtonClick);
            WireUpperBarButton("LoginProfileButton", LoginProfileButtonClick);

            EnsureOnlineStatusIcon(panel);
            EnsureMailboxIcon(panel);
            EnsureGameManagerIcon(panel);
            // Level, score and level-letter children are hidden, not destroyed. They remain in the
            // hierarchy but never show.
            HideChild(panel, "LevelIcon");
            HideChild(panel, "LevelLetter");
            HideChild(panel, "LevelValue");
            HideUpperBarScore(panel);
            EnsureInfoLabels(panel);
            EnsureGameLogo(panel);
            // EnsurePortraitUi must run before ApplyPortraitOrLandscapeLayout. The portrait branch
            // calls SetActive on the toggle and dropdown, and those objects have to exist by then.
            EnsurePortraitUi();
            ApplyPortraitOrLandscapeLayout();
            RefreshLevelInfo();
            RefreshOnlineStatusIcon();
            RefreshMailboxIcon();
        }

        /// <summary>
        /// Hides the tooltip and clears its timer handle, so a later ShowGameLogoTooltip does not
        /// try to stop a stale coroutine.
        /// </summary>
        private void OnDisable()
        {
            HideGameLogoTooltip();
        }

        /// <summary>
        /// Refreshes everything that depends on user state. It does nothing until the dispatcher,
        /// its user configuration and game settings all exist.
        /// </summary>
        public void RefreshLevelInfo()
        {
            if (disp?.MyUserConf?.MyGameSettings == null)
            {
                return;
            }

            // Level defaults are applied before the awards and target bars refresh below, so those
            // bars read settled values.
            disp.MyUserConf.MyGameSettings.ApplyLevelDefaults();
            if (userLabel != null)
            {
                // UpperMenuUserDisplay.Resolve chooses the label text and font style from login
                // state, username and anonymous-user names. A null AuthSession counts as logged
                // out with no username.
                UpperMenuUserDisplay.Resolve(
                    AuthSession.Instance != null && AuthSession.Instance.IsLoggedIn,
                    AuthSession.Instance?.CurrentUser?.username,
                    AnonymousUserService.IsAnonymousActive(),
                    AnonymousUserService.LongName,
                    AnonymousUserService.ShortName,
                    out var displayText,
                    out var fontStyle);
                userLabel.fontStyle = fontStyle;
                userLabel.text = displayText;
            }

            RefreshOnlineStatusIcon();
            RefreshMailboxIcon();
            // EnsureOn may return null, and then that bar is skipped.
            AwardsBarController.EnsureOn(disp)?.RefreshDisplay();
            TargetInfoBarController.EnsureOn(disp)?.RefreshLevelExpression();
        }

        /// <summary>
        /// Unity can enable this component before Init has set disp. The guard skips the refresh
        /// until then, and Init performs its own refresh.
        /// </summary>
        private void OnEnable()
        {
            if (disp != null)
            {
                RefreshLevelInfo();
            }
        }

        /// <summary>
        /// Shows the online or offline status icon depending on server connectivity.
        /// </summary>
        public void RefreshOnlineStatusIcon()
        {
            if (onlineStatusIcon == null)
            {
                return;
            }

            var online = GServerConnectivityService.IsOnline;
            // A missing sprite for the current state disables the image instead of showing a blank
            // square.
            onlineStatusIcon.sprite = online ? onlineStatusOnlineSprite : onlineStatusOfflineSprite;
            onlineStatusIcon.enabled = onlineStatusIcon.sprite != null;
        }

        /// <summary>
        /// Mailbox icon in <see cref="UpperMenuActionLayout.MailboxSlot"/>.
        /// Full while there are unread items, empty otherwise. The box is only
        /// interactable while online.
        /// </summary>
        public void RefreshMailboxIcon()
        {
            if (mailboxIcon == null)
            {
                return;
            }

            // The icon reflects unread items only. Whether the button is clickable depends only on
            // connectivity, so a full mailbox can show while the button is disabled.
            var hasUnread = CompetitionMailboxService.HasUnreadMailboxItems;

            mailboxIcon.sprite = hasUnread ? fullMailboxSprite : emptyMailboxSprite;
            mailboxIcon.enabled = mailboxIcon.sprite != null;

            if (mailboxButton != null)
            {
                mailboxButton.interactable = GServerConnectivityService.IsOnline;
            }
        }

        /// <summary>
        /// Reuses a "MailboxButton" found anywhere under this object, or creates one directly under
        /// the panel. Both paths slot and wire the button the same way. Only the created one gets
        /// targetGraphic set and an immediate refresh. For a reused button, Init's final
        /// RefreshMailboxIcon sets the sprite.
        /// </summary>
        private void EnsureMailboxIcon(GameObject upperPanelGO)
        {
            var existing = HierarchyUtil.FindByNameInHierarchy(gameObject, "MailboxButton")?.transform;
            if (existing != null)
            {
                mailboxIcon = existing.GetComponent<Image>();
                mailboxButton = existing.GetComponent<Button>();
                if (mailboxIcon != null)
                {
                    mailboxIcon.preserveAspect = true;
                    // With useSpriteMesh off the image is drawn as a quad. With preserveAspect on,
                    // the sprite keeps its proportions inside the slot.
                    mailboxIcon.useSpriteMesh = false;
                }

                ApplyButtonSlot("MailboxButton", MailboxSlot);
                WireMailboxButton();
                return;
            }

            var go = new GameObject("MailboxButton", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            go.transform.SetParent(upperPanelGO.transform, false);

            mailboxIcon = go.GetComponent<Image>();
            mailboxIcon.preserveAspect = true;
            mailboxIcon.useSpriteMesh = false;
            mailboxButton = go.GetComponent<Button>();
            mailboxButton.targetGraphic = mailboxIcon;

            ApplyButtonSlot("MailboxButton", MailboxSlot);
            WireMailboxButton();
            RefreshMailboxIcon();
        }

        private void WireMailboxButton()
        {
            if (mailboxButton == null)
            {
                return;
            }

            // RemoveAllListeners clears listeners added at runtime first, so calling Init again
            // does not stack duplicate click handlers.
            mailboxButton.onClick.RemoveAllListeners();
            mailboxButton.onClick.AddListener(MailboxButtonClick);
        }

        /// <summary>
        /// Same find-or-create pattern as the mailbox. The serialized sprite replaces the current
        /// one only when it is assigned, so a reused button keeps its own sprite if the field is
        /// empty.
        /// </summary>
        private void EnsureGameManagerIcon(GameObject upperPanelGO)
        {
            var existing = HierarchyUtil.FindByNameInHierarchy(gameObject, "GameManagerButton")?.transform;
            if (existing != null)
            {
                gameManagerIcon = existing.GetComponent<Image>();
                gameManagerButton = existing.GetComponent<Button>();
                if (gameManagerIcon != null)
                {
                    gameManagerIcon.preserveAspect = true;
                    gameManagerIcon.useSpriteMesh = false;
                    if (gameManagerSprite != null)
                    {
                        gameManagerIcon.sprite = gameManagerSprite;
                        gameManagerIcon.enabled = true;
                    }
                }

                ApplyButtonSlot("GameManagerButton", GameManagerSlot);
                WireGameManagerButton();
                return;
            }

            var go = new GameObject("GameManagerButton", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image), typeof(Button));
            go.transform.SetParent(upperPanelGO.transform, false);

            gameManagerIcon = go.GetComponent<Image>();
            gameManagerIcon.preserveAspect = true;
            gameManagerIcon.useSpriteMesh = false;
            if (gameManagerSprite != null)
            {
                gameManagerIcon.sprite = gameManagerSprite;
                gameManagerIcon.enabled = true;
            }

            gameManagerButton = go.GetComponent<Button>();
            gameManagerButton.targetGraphic = gameManagerIcon;

            ApplyButtonSlot("GameManagerButton", GameManagerSlot);
            WireGameManagerButton();
        }

        private void WireGameManagerButton()
        {
            if (gameManagerButton == null)
            {
                return;
            }

            gameManagerButton.onClick.RemoveAllListeners();
            gameManagerButton.onClick.AddListener(GameManagerButtonClick);
        }

        /// <summary>
        /// The logo sprite comes from UpperMenuGameLogoLayout.SelectSprite, which receives the
        /// literal key and all three logo sprites. A null result hides the image and makes the
        /// button non-interactable.
        /// </summary>
        private void EnsureGameLogo(GameObject upperPanelGO)
        {
            var logo = UpperMenuGameLogoLayout.SelectSprite(
                "arcoring",
                arcohexGameLogoSprite,
                arcotetGameLogoSprite,
                arcoringGameLogoSprite);

            // transform.Find with a plain name searches direct children only. An existing logo
            // must be an immediate child of the panel, or a second one is created.
            var existing = upperPanelGO.transform.Find("GameLogoButton");
            if (existing != null)
            {
                gameLogoRt = existing.GetComponent<RectTransform>();
                gameLogoIcon = existing.GetComponent<Image>();
                gameLogoButton = existing.GetComponent<Button>();
            }
            else
            {
                var go = new GameObject(
                    "GameLogoButton",
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image),
                    typeof(Button));
                go.transform.SetParent(upperPanelGO.transform, false);
                gameLogoRt = go.GetComponent<RectTransform>();
                gameLogoIcon = go.GetComponent<Image>();
                gameLogoButton = go.GetComponent<Button>();
            }

            if (gameLogoIcon != null)
            {
                gameLogoIcon.preserveAspect = true;
                gameLogoIcon.useSpriteMesh = false;
                gameLogoIcon.color = Color.white;
                gameLogoIcon.raycastTarget = true;
                gameLogoIcon.sprite = logo;
                gameLogoIcon.enabled = logo != null;
            }

            if (gameLogoButton != null)
            {
                gameLogoButton.targetGraphic = gameLogoIcon;
                // Transition.None keeps the logo from tinting on hover or press. The click only
                // toggles the tooltip.
                gameLogoButton.transition = Selectable.Transition.None;
                gameLogoButton.onClick.RemoveAllListeners();
                gameLogoButton.onClick.AddListener(OnGameLogoClicked);
                gameLogoButton.interactable = logo != null;
            }

            // The tooltip is created here so it exists before the first click. LayoutGameLogo then
            // places the logo, online icon and user label for the current bar size.
            EnsureGameLogoTooltip();
            LayoutGameLogo();
        }

        /// <summary>
        /// Builds the tooltip once, as an inactive canvas child holding a background image, an
        /// outline and a TextMeshPro label. It returns immediately if there is no canvas or the
        /// tooltip already exists. The top-left pivot means anchoredPosition names the tooltip's
        /// top-left corner.
        /// </summary>
        private void EnsureGameLogoTooltip()
        {
            if (canvasTransform == null)
            {
                return;
            }

            if (gameLogoTooltipRoot != null)
            {
                return;
            }

            var go = new GameObject(
                "GameLogoTooltip",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(Image),
                typeof(Outline));
            go.transform.SetParent(canvasTransform, false);
            gameLogoTooltipRoot = go;

            var rect = go.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(280f, 40f);

            var background = go.GetComponent<Image>();
            background.color = GameLogoTooltipBackground;
            // Neither the background nor the label is a raycast target, so the tooltip never
            // blocks clicks on whatever lies beneath it.
            background.raycastTarget = false;

            var outline = go.GetComponent<Outline>();
            outline.effectColor = SelleRixUiTheme.ButtonBorder;
            outline.effectDistance = new Vector2(1f, -1f);

            var labelGo = new GameObject("Label", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
            labelGo.transform.SetParent(go.transform, false);
            var labelRect = labelGo.GetComponent<RectTransform>();
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            // Insets the label 8 units horizontally and 6 vertically inside the background.
            // ShowGameLogoTooltip's +24 width and +12 height padding leave room for these insets.
            labelRect.offsetMin = new Vector2(8f, 6f);
            labelRect.offsetMax = new Vector2(-8f, -6f);

            gameLogoTooltipLabel = labelGo.GetComponent<TextMeshProUGUI>();
            gameLogoTooltipLabel.raycastTarget = false;
            // Falls back to the TMP default font only when the new label has none.
            if (gameLogoTooltipLabel.font == null && TMP_Settings.defaultFontAsset != null)
            {
                gameLogoTooltipLabel.font = TMP_Settings.defaultFontAsset;
            }

            gameLogoTooltipLabel.color = SelleRixUiTheme.ButtonText;
            gameLogoTooltipLabel.alignment = TextAlignmentOptions.TopLeft;
            gameLogoTooltipLabel.textWrappingMode = TextWrappingModes.NoWrap;
            gameLogoTooltipLabel.overflowMode = TextOverflowModes.Overflow;
            gameLogoTooltipLabel.enableAutoSizing = false;
            gameLogoTooltipLabel.fontSize =
                GameMessageBarTextFit.RepresentationTooltipFontSize();

            go.SetActive(false);
        }

        /// <summary>
        /// Places the logo, online icon and user label from the bar's current size. Width and
        /// height are floored at 1 so the layout helpers never receive zero, for example before the
        /// first canvas layout pass. An open tooltip is moved to follow the logo.
        /// </summary>
        private void LayoutGameLogo()
        {
            if (upperPanelRect == null)
            {
                return;
            }

            var barWidth = Mathf.Max(1f, upperPanelRect.rect.width);
            var barHeight = Mathf.Max(1f, upperPanelRect.rect.height);

            if (gameLogoRt != null)
            {
                UpperMenuGameLogoLayout.Apply(
                    gameLogoRt,
                    UpperMenuGameLogoLayout.Slot(barWidth, barHeight));
            }

            if (onlineStatusIcon != null)
            {
                // The online icon uses a tighter band than IconMinY/IconMaxY: 0.21 to 0.79 of bar
                // height.
                var yInset = 0.21f;
                ApplyHorizontalSlot(
                    onlineStatusIcon.rectTransform,
                    UpperMenuLevelLayout.OnlineSlot(barWidth, barHeight),
                    yInset,
                    1f - yInset);
            }

            ApplyUserLabel(barWidth, barHeight);

            if (gameLogoTooltipRoot != null && gameLogoTooltipRoot.activeSelf)
            {
                PositionGameLogoTooltip();
            }
        }

        /// <summary>
        /// Clicking the logo toggles the tooltip. A click while the tooltip is visible hides it at
        /// once instead of restarting its timer.
        /// </summary>
        private void OnGameLogoClicked()
        {
            if (gameLogoTooltipRoot != null && gameLogoTooltipRoot.activeSelf)
            {
                HideGameLogoTooltip();
                return;
            }

            ShowGameLogoTooltip();
        }

        /// <summary>
        /// Sets the text, then sizes, shows, positions and re-stacks the tooltip, and restarts the
        /// auto-hide timer. It returns if the tooltip cannot be built, for example when there is no
        /// canvas.
        /// </summary>
        private void ShowGameLogoTooltip()
        {
            EnsureGameLogoTooltip();
            if (gameLogoTooltipRoot == null || gameLogoTooltipLabel == null)
            {
                return;
            }

            var barWidth = Mathf.Max(
                1f,
                upperPanelRect != null ? upperPanelRect.rect.width : Screen.width);
            gameLogoTooltipLabel.text = "ARCORING";
            gameLogoTooltipLabel.fontSize =
                GameMessageBarTextFit.RepresentationTooltipFontSize();
            // Forces a mesh rebuild so preferredWidth and preferredHeight reflect the new text and
            // font size before they are used for sizing.
            gameLogoTooltipLabel.ForceMeshUpdate(true, false);
            var maxWidth = GameMessageBarTextFit.RepresentationTooltipMaxWidth(barWidth);
            // Width is the text width plus 24, at least min(160, maxWidth) and at most maxWidth.
            // Example: a preferred width of 100 with maxWidth 300 gives clamp(124, 160, 300) =
            // 160. If maxWidth is 120, the floor becomes 120 and the width is 120.
            var width = Mathf.Clamp(
                gameLogoTooltipLabel.preferredWidth + 24f,
                Mathf.Min(160f, maxWidth),
                maxWidth);
            // Height is the text height plus 12, but never less than 32.
            var height = Mathf.Max(32f, gameLogoTooltipLabel.preferredHeight + 12f);
            gameLogoTooltipRoot.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);

            gameLogoTooltipRoot.SetActive(true);
            PositionGameLogoTooltip();
            // Positioning happens after SetActive(true). LayoutGameLogo only repositions the
            // tooltip while it is active, and re-stacking needs it in the sibling list.
            PlaceGameLogoTooltipAboveAwards();

            // An earlier timer is stopped first, so repeated shows do not let an older coroutine
            // hide the new tooltip early.
            if (gameLogoTooltipHideRoutine != null)
            {
                StopCoroutine(gameLogoTooltipHideRoutine);
            }

            gameLogoTooltipHideRoutine = StartCoroutine(HideGameLogoTooltipAfterDelay());
        }

        private IEnumerator HideGameLogoTooltipAfterDelay()
        {
            // Realtime waiting means the hide delay is not affected by Time.timeScale, for example
            // while the game is paused with timescale 0.
            yield return new WaitForSecondsRealtime(GameMessageBarTextFit.InfoTooltipVisibleSeconds);
            gameLogoTooltipHideRoutine = null;
            if (gameLogoTooltipRoot != null)
            {
                gameLogoTooltipRoot.SetActive(false);
            }
        }

        /// <summary>
        /// Anchors the tooltip at the canvas centre and converts the logo's corner into
        /// canvas-local coordinates. It keeps the tooltip horizontally inside the canvas.
        /// </summary>
        private void PositionGameLogoTooltip()
        {
            if (gameLogoTooltipRoot == null || gameLogoRt == null || canvasTransform == null)
            {
                return;
            }

            var canvasRect = canvasTransform as RectTransform;
            var tooltipRect = gameLogoTooltipRoot.GetComponent<RectTransform>();
            if (canvasRect == null || tooltipRect == null)
            {
                return;
            }

            var corners = new Vector3[4];
            gameLogoRt.GetWorldCorners(corners);
            // GetWorldCorners fills corners in the order bottom-left, top-left, top-right,
            // bottom-right. corners[0] is therefore the logo's bottom-left, and the tooltip's top
            // edge hangs 4 units below the logo's lower edge. A null camera converts as a
            // screen-space overlay canvas.
            var logoTopLeft = RectTransformUtility.WorldToScreenPoint(null, corners[0]);

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    canvasRect,
                    logoTopLeft,
                    null,
                    out var localTopLeft))
            {
                return;
            }

            tooltipRect.anchorMin = new Vector2(0.5f, 0.5f);
            tooltipRect.anchorMax = new Vector2(0.5f, 0.5f);
            tooltipRect.pivot = new Vector2(0f, 1f);

            // Clamping is done in centre-anchored coordinates, where the canvas spans -halfW to
            // +halfW. Example: a 1080-wide canvas gives halfW 540. With x 450 and a 200-wide
            // tooltip, 650 > 540, so x becomes 340.
            var halfW = canvasRect.rect.width * 0.5f;
            var x = localTopLeft.x;
            var tooltipW = tooltipRect.sizeDelta.x;
            if (x + tooltipW > halfW)
            {
                x = halfW - tooltipW;
            }

            // The left clamp runs after the right clamp. A tooltip wider than the canvas ends up
            // flush with the left edge and overflows on the right.
            if (x < -halfW)
            {
                x = -halfW;
            }

            tooltipRect.anchoredPosition = new Vector2(x, localTopLeft.y - 4f);
        }

        /// <summary>
        /// Moves the tooltip to the end of the canvas's children. It then moves each listed
        /// overlay, gallery, mailbox and portrait-menu root it meets to the end as well, so those
        /// roots draw above the tooltip while other canvas children stay below it.
        /// </summary>
        private void PlaceGameLogoTooltipAboveAwards()
        {
            if (gameLogoTooltipRoot == null || canvasTransform == null)
            {
                return;
            }

            gameLogoTooltipRoot.transform.SetAsLastSibling();
            for (var i = 0; i < canvasTransform.childCount; i++)
            {
                var child = canvasTransform.GetChild(i);
                if (child == null || child == gameLogoTooltipRoot.transform)
                {
                    continue;
                }

                var name = child.name;
                if (name == "UiOverlayRoot"
                    || name == "AwardsGalleryRoot"
                    || name == "CompetitionMailboxRoot"
                    || name == "PortraitMenuOutsideCatcher"
                    || name == "PortraitMenuDropdown"
                    || name == "PortraitMenuToggle")
                {
                    child.SetAsLastSibling();
                }
            }
        }

        /// <summary>
        /// Stops any pending auto-hide and deactivates the tooltip. This is safe to call when
        /// neither exists.
        /// </summary>
        private void HideGameLogoTooltip()
        {
            if (gameLogoTooltipHideRoutine != null)
            {
                StopCoroutine(gameLogoTooltipHideRoutine);
                gameLogoTooltipHideRoutine = null;
            }

            if (gameLogoTooltipRoot != null)
            {
                gameLogoTooltipRoot.SetActive(false);
            }
        }

        private void EnsureOnlineStatusIcon(GameObject upperPanelGO)
        {
            // No sprite is passed. RefreshOnlineStatusIcon assigns the online or offline sprite
            // afterwards.
            onlineStatusIcon = EnsureIcon(upperPanelGO, "OnlineStatusIcon", new Vector2(0f, OnlineSlotRight), null);
        }

        private static void HideUpperBarScore(GameObject upperPanelGO)
        {
            HideChild(upperPanelGO, "ScoreIcon");
            HideChild(upperPanelGO, "ScoreValue");
        }

        private static void HideChild(GameObject upperPanelGO, string name)
        {
            var child = upperPanelGO.transform.Find(name);
            if (child != null)
            {
                child.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns the Image of a direct panel child with this name, creating one if absent. Either
        /// way the child is anchored to xSlot horizontally and IconMinY..IconMaxY vertically. Only
        /// a newly created icon is set to preserve aspect and ignore raycasts. A reused one keeps
        /// its own settings. A non-null sprite is assigned and enables the image.
        /// </summary>
        private Image EnsureIcon(GameObject upperPanelGO, string name, Vector2 xSlot, Sprite sprite)
        {
            var existing = upperPanelGO.transform.Find(name);
            Image img;
            if (existing != null)
            {
                img = existing.GetComponent<Image>();
                ApplyHorizontalSlot(existing.GetComponent<RectTransform>(), xSlot, IconMinY, IconMaxY);
            }
            else
            {
                var go = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
                go.transform.SetParent(upperPanelGO.transform, false);
                ApplyHorizontalSlot(go.GetComponent<RectTransform>(), xSlot, IconMinY, IconMaxY);
                img = go.GetComponent<Image>();
                img.preserveAspect = true;
                img.raycastTarget = false;
            }

            if (sprite != null)
            {
                img.sprite = sprite;
                img.enabled = true;
            }

            return img;
        }

        /// <summary>
        /// Looks up "LevelInfo" under the dispatcher's hierarchy and renames it "UserInfo". A later
        /// call will not find it again and leaves userLabel as it was.
        /// </summary>
        private void EnsureInfoLabels(GameObject upperPanelGO)
        {
            HideChild(upperPanelGO, "LevelLetter");
            HideChild(upperPanelGO, "LevelValue");

            var userInfoGO = HierarchyUtil.FindByNameInHierarchy(disp.gameObject, "LevelInfo");
            if (userInfoGO != null)
            {
                userLabel = userInfoGO.GetComponent<TextMeshProUGUI>();
                ConfigureInfoLabel(userLabel, TextAlignmentOptions.Right);
                userInfoGO.name = "UserInfo";
            }
        }

        /// <summary>
        /// Right-aligned white label that auto-sizes between 5 and 72 points on one line and
        /// truncates with an ellipsis when even 5 points does not fit.
        /// </summary>
        private static void ConfigureInfoLabel(TextMeshProUGUI label, TextAlignmentOptions alignment)
        {
            if (label == null)
            {
                return;
            }

            label.raycastTarget = false;
            label.enableAutoSizing = true;
            label.fontSizeMin = 5f;
            label.fontSizeMax = 72f;
            label.alignment = alignment;
            label.color = Color.white;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
        }

        /// <summary>
        /// Re-slots the user label for the current mode. Portrait caps the font size from the bar
        /// height, while landscape allows up to 72. fontSize is set to the cap so auto-sizing
        /// starts from the largest size and shrinks to fit.
        /// </summary>
        private void ApplyUserLabel(float barWidth, float barHeight)
        {
            if (userLabel == null)
            {
                return;
            }

            ApplyHorizontalSlot(
                userLabel.rectTransform,
                UpperMenuLevelLayout.UserSlot(barWidth, barHeight, portraitModeActive));
            userLabel.enableAutoSizing = true;

            if (portraitModeActive)
            {
                userLabel.fontSizeMin = 5f;
                userLabel.fontSizeMax =
                    UpperMenuLevelLayout.PortraitUserFontSizeMax(barHeight);
            }
            else
            {
                userLabel.fontSizeMin = 5f;
                userLabel.fontSizeMax = 72f;
            }

            userLabel.fontSize = userLabel.fontSizeMax;
        }

        /// <summary>
        /// Puts each action button into its fixed horizontal slot. Buttons that cannot be found are
        /// skipped.
        /// </summary>
        private void LayoutActionButtons()
        {
            ApplyButtonSlot("MailboxButton", MailboxSlot);
            ApplyButtonSlot("LoginProfileButton", LoginSlot);
            ApplyButtonSlot("SettingsButton", SettingsSlot);
            ApplyButtonSlot("GameManagerButton", GameManagerSlot);
            ApplyButtonSlot("MenuButton", MenuSlot);
        }

        /// <summary>
        /// Stretches the button over the full bar height, between normalized x anchors xSlot.x and
        /// xSlot.y. Zeroing the offsets and size makes the rect exactly match its anchors. Example:
        /// slot (0.8, 0.9) spans 80% to 90% of the bar width.
        /// </summary>
        private void ApplyButtonSlot(string buttonName, Vector2 xSlot)
        {
            var buttonGO = HierarchyUtil.FindByNameInHierarchy(gameObject, buttonName);
            if (buttonGO == null)
            {
                return;
            }

            var rt = buttonGO.GetComponent<RectTransform>();
            if (rt == null)
            {
                return;
            }

            rt.anchorMin = new Vector2(xSlot.x, 0f);
            rt.anchorMax = new Vector2(xSlot.y, 1f);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Same stretch as ApplyButtonSlot, except the vertical band is yMin..yMax instead of 0..1.
        /// A null rect is ignored.
        /// </summary>
        private static void ApplyHorizontalSlot(
            RectTransform rt,
            Vector2 xSlot,
            float yMin = IconMinY,
            float yMax = IconMaxY)
        {
            if (rt == null)
            {
                return;
            }

            rt.anchorMin = new Vector2(xSlot.x, yMin);
            rt.anchorMax = new Vector2(xSlot.y, yMax);
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.anchoredPosition = Vector2.zero;
            rt.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Wires a click handler to a named button. If the object has no Button, one is added and
        /// pointed at its Image as the target graphic.
        /// </summary>
        private void WireUpperBarButton(string buttonName, UnityEngine.Events.UnityAction handler)
        {
            var buttonGO = HierarchyUtil.FindByNameInHierarchy(gameObject, buttonName);
            if (buttonGO == null)
            {
                Debug.LogWarning($"UpperMenuController: button not found: {buttonName}");
                return;
            }

            var btn = buttonGO.GetComponent<Button>();
            if (btn == null)
            {
                btn = buttonGO.AddComponent<Button>();
                var img = buttonGO.GetComponent<Image>();
                if (img != null)
                {
                    btn.targetGraphic = img;
                }
            }

            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(handler);
        }

        /// <summary>
        /// Polls the screen size every frame but lays out only when it differs from the last
        /// recorded size. The null check keeps it idle before Init or after Init failed to find the
        /// panel.
        /// </summary>
        private void Update()
        {
            if (upperPanelRect == null)
            {
                return;
            }

            var screenWidth = Screen.width;
            var screenHeight = Screen.height;
            if (screenWidth == lastScreenWidth && screenHeight == lastScreenHeight)
            {
                return;
            }

            ApplyVirtualScreenLayout();
        }

        /// <summary>
        /// Records the screen size first so Update will not repeat this work until the size changes
        /// again. It then adjusts the panel's horizontal bounds from the user's minimal Y/X ratio,
        /// using the authored vertical anchors, and re-picks portrait or landscape layout.
        /// </summary>
        private void ApplyVirtualScreenLayout()
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            var minimalRatio = disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent;
            VirtualScreenUiLayout.ApplyHorizontalBounds(
                upperPanelRect,
                originalAnchorMinY,
                originalAnchorMaxY,
                minimalRatio);
            ApplyPortraitOrLandscapeLayout();
        }

        /// <summary>
        /// Creates each of the three portrait objects only if it is missing, so repeated calls are
        /// harmless. All start inactive. The catcher is a full-canvas transparent button that still
        /// receives raycasts, so a tap anywhere outside the dropdown closes it.
        /// </summary>
        private void EnsurePortraitUi()
        {
            if (canvasTransform == null)
            {
                return;
            }

            if (portraitOutsideCatcher == null)
            {
                portraitOutsideCatcher = new GameObject(
                    "PortraitMenuOutsideCatcher",
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image),
                    typeof(Button));
                portraitOutsideCatcher.transform.SetParent(canvasTransform, false);
                var catcherRt = portraitOutsideCatcher.GetComponent<RectTransform>();
                catcherRt.anchorMin = Vector2.zero;
                catcherRt.anchorMax = Vector2.one;
                catcherRt.offsetMin = Vector2.zero;
                catcherRt.offsetMax = Vector2.zero;
                var catcherImage = portraitOutsideCatcher.GetComponent<Image>();
                catcherImage.color = new Color(0f, 0f, 0f, 0f);
                catcherImage.raycastTarget = true;
                var catcherBtn = portraitOutsideCatcher.GetComponent<Button>();
                catcherBtn.targetGraphic = catcherImage;
                catcherBtn.transition = Selectable.Transition.None;
                catcherBtn.onClick.AddListener(ClosePortraitDropdown);
                portraitOutsideCatcher.SetActive(false);
            }

            if (portraitDropdown == null)
            {
                portraitDropdown = new GameObject(
                    "PortraitMenuDropdown",
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image));
                portraitDropdown.transform.SetParent(canvasTransform, false);
                portraitDropdownRt = portraitDropdown.GetComponent<RectTransform>();
                var panelImage = portraitDropdown.GetComponent<Image>();
                panelImage.color = FieldBackgroundConfig.UpperMenuBar;
                panelImage.raycastTarget = true;
                portraitDropdown.SetActive(false);
            }

            if (portraitToggleButton == null)
            {
                portraitToggleButton = new GameObject(
                    "PortraitMenuToggle",
                    typeof(RectTransform),
                    typeof(CanvasRenderer),
                    typeof(Image),
                    typeof(Button));
                portraitToggleButton.transform.SetParent(canvasTransform, false);
                portraitToggleRt = portraitToggleButton.GetComponent<RectTransform>();

                var toggleImage = portraitToggleButton.GetComponent<Image>();
                toggleImage.sprite = portraitMenuBarSprite;
                toggleImage.preserveAspect = false;
                toggleImage.color = Color.white;
                toggleImage.raycastTarget = true;
                toggleImage.enabled = portraitMenuBarSprite != null;

                var toggleBtn = portraitToggleButton.GetComponent<Button>();
                toggleBtn.targetGraphic = toggleImage;
                toggleBtn.onClick.AddListener(TogglePortraitDropdown);
                portraitToggleButton.SetActive(false);
            }
            else if (portraitToggleRt != null)
            {
                var toggleImage = portraitToggleButton.GetComponent<Image>();
                if (toggleImage != null && portraitMenuBarSprite != null)
                {
                    toggleImage.sprite = portraitMenuBarSprite;
                    toggleImage.enabled = true;
                }
            }
        }

        /// <summary>
        /// In landscape it leaves dropdown mode if needed by closing the dropdown and moving the
        /// buttons back into the bar. It then hides the portrait objects, shows and re-slots the
        /// buttons, and lays out the bar. In portrait the buttons move into the dropdown and are
        /// visible only while it is open. Because of the guard, RestoreActionButtonsToBar runs only
        /// when leaving portrait mode or an open dropdown.
        /// </summary>
        private void ApplyPortraitOrLandscapeLayout()
        {
            if (!UpperMenuPortraitLayout.ShouldUsePortraitDropdownNow())
            {
                if (portraitModeActive || portraitDropdownOpen)
                {
                    ClosePortraitDropdown();
                    RestoreActionButtonsToBar();
                }

                portraitModeActive = false;
                if (portraitToggleButton != null)
                {
                    portraitToggleButton.SetActive(false);
                }

                if (portraitDropdown != null)
                {
                    portraitDropdown.SetActive(false);
                }

                if (portraitOutsideCatcher != null)
                {
                    portraitOutsideCatcher.SetActive(false);
                }

                SetActionButtonsActive(true);
                LayoutActionButtons();
                LayoutGameLogo();
                return;
            }

            // The flag is set before the helpers below run, so anything they trigger already sees
            // portrait mode.
            portraitModeActive = true;
            EnsurePortraitUi();
            MoveActionButtonsIntoDropdown();
            LayoutPortraitChrome();
            portraitToggleButton.SetActive(true);
            portraitDropdown.SetActive(portraitDropdownOpen);
            if (portraitOutsideCatcher != null)
            {
                portraitOutsideCatcher.SetActive(portraitDropdownOpen);
            }

            // The dropdown keeps its open or closed state across resizes. A screen change while it
            // is open re-lays it out and leaves it open.
            SetActionButtonsActive(portraitDropdownOpen);
            LayoutGameLogo();
            if (portraitDropdownOpen)
            {
                BringPortraitChromeToFront();
            }
        }

        /// <summary>
        /// Pins the toggle to the top edge of the canvas at the virtual screen's right edge, with a
        /// top-right pivot. The dropdown hangs directly beneath it, offset down by the toggle
        /// height. The dropdown is as wide as the wider of the toggle and a button. If the
        /// dispatcher settings are missing, the standard settings supply the ratio.
        /// </summary>
        private void LayoutPortraitChrome()
        {
            if (upperPanelRect == null || portraitToggleRt == null || portraitDropdownRt == null)
            {
                return;
            }

            var gs = disp?.MyUserConf?.MyGameSettings;
            var virtualRect = VirtualScreen.ComputeCurrent(
                gs != null
                    ? gs.MinimalYXRatioPercent
                    : GameSettings.Standard().MinimalYXRatioPercent);
            var barH = upperPanelRect.rect.height;
            var toggleSize = UpperMenuPortraitLayout.ToggleButtonSize(barH);
            var buttonSize = UpperMenuPortraitLayout.ButtonSize(upperPanelRect.rect.width, barH);
            var pivotX = virtualRect.NormalizedRight;

            portraitToggleRt.anchorMin = new Vector2(pivotX, 1f);
            portraitToggleRt.anchorMax = new Vector2(pivotX, 1f);
            portraitToggleRt.pivot = new Vector2(1f, 1f);
            portraitToggleRt.sizeDelta = toggleSize;
            portraitToggleRt.anchoredPosition = Vector2.zero;

            var dropdownWidth = Mathf.Max(toggleSize.x, buttonSize.x);
            portraitDropdownRt.anchorMin = new Vector2(pivotX, 1f);
            portraitDropdownRt.anchorMax = new Vector2(pivotX, 1f);
            portraitDropdownRt.pivot = new Vector2(1f, 1f);
            portraitDropdownRt.sizeDelta = new Vector2(
                dropdownWidth,
                UpperMenuPortraitLayout.DropdownHeight(buttonSize.y));
            portraitDropdownRt.anchoredPosition =
                new Vector2(0f, -toggleSize.y);

            LayoutDropdownButtons();
        }

        /// <summary>
        /// Reparents each named button under the dropdown and gives it sibling index i.
        /// LayoutDropdownButtons then assigns the rows. SetParent with false keeps local values,
        /// but the later re-anchoring overwrites them.
        /// </summary>
        private void MoveActionButtonsIntoDropdown()
        {
            if (portraitDropdown == null || upperPanelRect == null)
            {
                return;
            }

            for (var i = 0; i < PortraitButtonNames.Length; i++)
            {
                var go = HierarchyUtil.FindByNameInHierarchy(gameObject, PortraitButtonNames[i]);
                if (go == null)
                {
                    continue;
                }

                if (go.transform.parent != portraitDropdown.transform)
                {
                    go.transform.SetParent(portraitDropdown.transform, false);
                }

                go.transform.SetSiblingIndex(i);
            }

            LayoutDropdownButtons();
        }

        /// <summary>
        /// Splits the dropdown into equal rows by PortraitButtonNames index, not by how many
        /// buttons exist. With 5 names, index 0 spans 0.8..1.0 and index 4 spans 0..0.2. A missing
        /// button leaves an empty row.
        /// </summary>
        private void LayoutDropdownButtons()
        {
            if (portraitDropdown == null)
            {
                return;
            }

            var count = PortraitButtonNames.Length;
            for (var i = 0; i < count; i++)
            {
                var child = portraitDropdown.transform.Find(PortraitButtonNames[i]);
                if (child == null)
                {
                    continue;
                }

                var rt = child.GetComponent<RectTransform>();
                if (rt == null)
                {
                    continue;
                }

                var slotTop = 1f - (float)i / count;
                var slotBottom = 1f - (float)(i + 1) / count;
                rt.anchorMin = new Vector2(0f, slotBottom);
                rt.anchorMax = new Vector2(1f, slotTop);
                rt.pivot = new Vector2(0.5f, 0.5f);
                rt.offsetMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                rt.anchoredPosition = Vector2.zero;
                rt.sizeDelta = Vector2.zero;
                // Resets scale in case the button carried a different scale from its previous
                // parent.
                rt.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Moves each named button back under the upper panel and re-slots all of them
        /// horizontally.
        /// </summary>
        private void RestoreActionButtonsToBar()
        {
            if (upperPanelRect == null)
            {
                return;
            }

            for (var i = 0; i < PortraitButtonNames.Length; i++)
            {
                var go = HierarchyUtil.FindByNameInHierarchy(gameObject, PortraitButtonNames[i]);
                if (go == null)
                {
                    continue;
                }

                if (go.transform.parent != upperPanelRect)
                {
                    go.transform.SetParent(upperPanelRect, false);
                }
            }

            LayoutActionButtons();
        }

        /// <summary>
        /// Shows or hides every named button found. In portrait this is how the dropdown's contents
        /// appear and disappear together with it.
        /// </summary>
        private void SetActionButtonsActive(bool active)
        {
            for (var i = 0; i < PortraitButtonNames.Length; i++)
            {
                var go = HierarchyUtil.FindByNameInHierarchy(gameObject, PortraitButtonNames[i]);
                if (go != null)
                {
                    go.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Ignored in landscape. Otherwise it flips between open and closed.
        /// </summary>
        private void TogglePortraitDropdown()
        {
            if (!portraitModeActive)
            {
                return;
            }

            if (portraitDropdownOpen)
            {
                ClosePortraitDropdown();
                return;
            }

            OpenPortraitDropdown();
        }

        /// <summary>
        /// Rebuilds and re-lays the portrait objects before opening, so the dropdown matches the
        /// current bar size. It brings the catcher, dropdown and toggle to the front, and refreshes
        /// the mailbox so its clickability reflects the current connectivity.
        /// </summary>
        private void OpenPortraitDropdown()
        {
            if (!portraitModeActive)
            {
                return;
            }

            EnsurePortraitUi();
            MoveActionButtonsIntoDropdown();
            LayoutPortraitChrome();
            portraitDropdownOpen = true;
            portraitDropdown.SetActive(true);
            portraitOutsideCatcher.SetActive(true);
            SetActionButtonsActive(true);
            BringPortraitChromeToFront();
            RefreshMailboxIcon();
        }

        /// <summary>
        /// Safe in either mode. The buttons are hidden only in portrait, because in landscape they
        /// live in the bar and must stay visible.
        /// </summary>
        private void ClosePortraitDropdown()
        {
            portraitDropdownOpen = false;
            if (portraitDropdown != null)
            {
                portraitDropdown.SetActive(false);
            }

            if (portraitOutsideCatcher != null)
            {
                portraitOutsideCatcher.SetActive(false);
            }

            if (portraitModeActive)
            {
                SetActionButtonsActive(false);
            }
        }

        /// <summary>
        /// Order matters. The catcher goes to the end first, then the dropdown, then the toggle, so
        /// the toggle draws and receives clicks above the dropdown, and both sit above the catcher.
        /// </summary>
        private void BringPortraitChromeToFront()
        {
            if (portraitOutsideCatcher != null)
            {
                portraitOutsideCatcher.transform.SetAsLastSibling();
            }

            if (portraitDropdown != null)
            {
                portraitDropdown.transform.SetAsLastSibling();
            }

            if (portraitToggleButton != null)
            {
                portraitToggleButton.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Each screen-switch handler closes the dropdown, dismisses the end-of-game UI, stops
        /// sound effects, deactivates the other controller objects and activates its own.
        /// </summary>
        public void MenuButtonClick()
        {
            ClosePortraitDropdown();
            disp.DismissEndOfGameUi();
            disp.GameAudioSCR?.StopSfx();
            disp.GameControllerGO.SetActive(false);
            disp.SettingsControllerGO.SetActive(false);
            disp.LoginProfileControllerGO.SetActive(false);
            disp.MenuControllerGO.SetActive(true);
        }

        public void SettingsButtonClick()
        {
            ClosePortraitDropdown();
            disp.DismissEndOfGameUi();
            disp.GameAudioSCR?.StopSfx();
            disp.GameControllerGO.SetActive(false);
            disp.MenuControllerGO.SetActive(false);
            disp.LoginProfileControllerGO.SetActive(false);
            disp.SettingsControllerGO.SetActive(true);
            // The settings labels are re-localized each time the screen opens.
            disp.SettingsControllerSCR?.ApplyLocalizedLabels();
        }

        public void LoginProfileButtonClick()
        {
            ClosePortraitDropdown();
            disp.DismissEndOfGameUi();
            disp.GameAudioSCR?.StopSfx();
            disp.GameControllerGO.SetActive(false);
            disp.MenuControllerGO.SetActive(false);
            disp.SettingsControllerGO.SetActive(false);
            disp.LoginProfileControllerGO.SetActive(true);
        }

        /// <summary>
        /// The dropdown closes even when offline, and then the click does nothing. This guard backs
        /// up the button's interactable flag set in RefreshMailboxIcon.
        /// </summary>
        public void MailboxButtonClick()
        {
            ClosePortraitDropdown();
            if (!GServerConnectivityService.IsOnline)
            {
                return;
            }

            disp.OpenCompetitionMailbox();
        }

        /// <summary>
        /// Unlike the other screen handlers, this one leaves the controller objects' active states
        /// alone and hands off to the menu controller's ManageGames, if that controller exists.
        /// </summary>
        public void GameManagerButtonClick()
        {
            ClosePortraitDropdown();
            disp.DismissEndOfGameUi();
            disp.GameAudioSCR?.StopSfx();
            disp.MenuControllerSCR?.ManageGames();
        }
    }
}
