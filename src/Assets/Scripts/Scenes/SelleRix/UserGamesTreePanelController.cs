/*
 * Builds and runs a modal Manage Games panel in Unity UI. The panel shows a scrollable tree of
 * stored games and folders, plus drop zones for the sharing clipboard, a QR code and the playfield
 * content, and items move between them by press, hold and drag. The UI is built in code once per
 * build version. A presenter owns the data and the game operations, and this controller sets its
 * delegates so it can show messages, refresh the tree, hide the panel or ask for confirmation.
 * Pointer input runs through OnHoldPressBegan, then per-frame classification in Update (scroll,
 * tap or armed drag), then a release that is queued in fields and applied in LateUpdate, after the
 * event system's own pointer-up handling. Init must run before Open, and OnDestroy removes the
 * theme handler.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Conf;
using TMPro;
using Assets.Scripts.Scenes.SelleRix.Ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    public class UserGamesTreePanelController : MonoBehaviour, IUserGamesDragHost
    {
        /// <summary>
        /// Name of the generated panel root; every dialog widget, the context overlay and the drag
        /// ghost live under it.
        /// </summary>
        private const string ContentRootName = "VirtualScreenUserGamesContent";
        /// <summary>
        /// BuildUiIfNeeded compares this with builtUiVersion; changing this value makes an already
        /// built panel destroy and rebuild its content root the next time a build is requested.
        /// </summary>
        private const int UiBuildVersion = 15;

        /// <summary>
        /// Holds the store, the selection and all game operations; this controller only renders and
        /// routes input into it.
        /// </summary>
        private readonly UserGamesTreePresenter presenter = new UserGamesTreePresenter();
        private DispatcherScript disp;
        private Canvas panelCanvas;
        private RectTransform contentRoot;
        private RectTransform scrollContent;
        private bool uiBuilt;
        /// <summary>
        /// Version the current widgets were built with; together with uiBuilt it decides whether
        /// BuildUiIfNeeded does anything.
        /// </summary>
        private int builtUiVersion;
        private bool isOpen;
        /// <summary>
        /// Screen size at the last layout pass; Update compares it with Screen.width and
        /// Screen.height to reapply layout after a resize or rotation.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;
        private DialogLayoutMetrics dialogMetrics;

        private TextMeshProUGUI headerLabel;
        private UserGamesTreeListView treeListView;
        private RectTransform treeListRoot;
        private TextMeshProUGUI messageLabel;
        private Button cancelButton;
        private Button treeFocusButton;
        private ScrollRect outerScrollRect;
        private ScrollRect treeScrollRect;
        /// <summary>
        /// Vertical-scroll flags captured when SetScrollRectsEnabled freezes scrolling and written
        /// back when it unfreezes.
        /// </summary>
        private bool treeScrollVerticalSaved = true;
        private bool outerScrollVerticalSaved = true;
        private UserGamesDropTarget sharingDrop;
        private UserGamesDropTarget fieldDrop;
        private UserGamesDropTarget qrDrop;
        private Image sharingImage;
        private Image fieldImage;
        private Image qrImage;
        private TextMeshProUGUI sharingLabel;
        private TextMeshProUGUI fieldLabel;
        private TextMeshProUGUI qrLabel;
        private CanvasGroup fieldCanvasGroup;
        private SelleRixDialogInputScope inputScope;
        private UserGamesContextOverlay contextOverlay;
        private UserGamesQrOverlay qrOverlay;
        private RectTransform dragGhost;
        private TextMeshProUGUI dragGhostLabel;

        /// <summary>
        /// Transfer state between BeginTransfer and EndTransfer; activeFilePath is the dragged
        /// storage path and stays null for clipboard and field sources.
        /// </summary>
        private UserGamesTransferSourceKind activeSource;
        private string activeFilePath;
        private bool transferActive;
        /// <summary>
        /// Set once a drop has been applied, so FinishTransferFromScreen does not raycast and apply
        /// a second drop for the same release.
        /// </summary>
        private bool dropHandled;
        /// <summary>
        /// The one drop target currently tinted; SetDropHover keeps at most one highlighted at a
        /// time.
        /// </summary>
        private UserGamesDropTarget hoveredDrop;
        /// <summary>
        /// Read and reset together in OnWebClipboardPasteResult when an asynchronous clipboard read
        /// returns.
        /// </summary>
        private PendingClipboardDrop pendingClipboardDrop;
        private string pendingClipboardFolder;

        /// <summary>
        /// Press state from OnHoldPressBegan until release: start point and time, the node under
        /// it, whether it may still arm a drag, whether it became a scroll, and the tinted image
        /// with its original color.
        /// </summary>
        private bool holdPointerDown;
        private bool holdCanArm;
        private bool holdScrollStarted;
        private UserGamesTransferSourceKind holdSource;
        private string holdFilePath;
        private NodeInfo holdNode;
        private Vector2 holdDownPos;
        private float holdStartTime;
        private Image holdHighlight;
        private Color holdHighlightRest;
        /// <summary>
        /// True while scrolling is frozen; it makes freeze and unfreeze idempotent, so the saved
        /// vertical flags are never overwritten with the already frozen values.
        /// </summary>
        private bool scrollAxesFrozen;

        /// <summary>
        /// Release recorded by pointer events or by polling and processed in LateUpdate;
        /// pendingDrop carries a drop reported through CompleteDrop and is handled first.
        /// </summary>
        private bool pendingPhysicalRelease;
        private Vector2 pendingReleasePos;
        private bool pendingDrop;
        private UserGamesTransferTargetKind pendingDropTarget;
        private string pendingDropFolder;

        // ------------------------------------------------------------------
        // IUserGamesDragHost
        // ------------------------------------------------------------------

        public bool IsTransferActive
        {
            get { return transferActive; }
        }

        public UserGamesTransferSourceKind ActiveSource
        {
            get { return activeSource; }
        }

        /// <summary>
        /// A field-content drag is only offered when the presenter has something to save;
        /// UpdateDropZoneStates uses the same test to dim the field zone.
        /// </summary>
        public bool CanBeginFieldDrag
        {
            get { return presenter.CanSave(); }
        }

        // ------------------------------------------------------------------

        public void Init(DispatcherScript dispatcher)
        {
            // The dispatcher also supplies audio and the user's layout settings later on.
            disp = dispatcher;
            presenter.Init(dispatcher);
            WirePresenter();
            // Paired with the removal in OnDestroy, so a destroyed panel does not keep receiving
            // theme events.
            SelleRixUiStyleProvider.ThemeChanged += OnThemeChanged;
            // Builds the widgets at once so overlays exist for RequestConfirm before any Open;
            // HidePanel then starts the panel closed, and because IsPanelOpen is still false it
            // fires no closed callback here.
            BuildUiIfNeeded();
            HidePanel();
        }

        private void OnDestroy()
        {
            SelleRixUiStyleProvider.ThemeChanged -= OnThemeChanged;
        }

        private void OnThemeChanged()
        {
            // A closed panel skips restyling because OpenPanel calls ApplyUnifiedUi each time it
            // opens.
            if (!isOpen) return;
            ApplyUnifiedUi();
        }

        // ------------------------------------------------------------------
        // Hold / tap / drag lifecycle
        // ------------------------------------------------------------------

        public void OnHoldPressBegan(
            UserGamesTransferSourceKind source,
            string storageFilePath,
            NodeInfo node,
            Vector2 screenPos,
            bool canArm,
            Image highlight)
        {
            // Presses are ignored while the context overlay is visible, so no drag can start
            // underneath a menu, prompt or confirmation.
            if (contextOverlay != null && contextOverlay.IsVisible)
            {
                return;
            }

            // Queued releases and drops, and any leftover transfer, are cleared before the new
            // press is recorded, so a stale LateUpdate action cannot act on this press.
            pendingPhysicalRelease = false;
            pendingDrop = false;
            CleanupTransfer();
            holdPointerDown = true;
            holdCanArm = canArm;
            holdScrollStarted = false;
            holdSource = source;
            holdFilePath = storageFilePath;
            holdNode = node;
            holdDownPos = screenPos;
            // Unscaled time keeps hold duration measurable even when the game's time scale is
            // changed or zero.
            holdStartTime = Time.unscaledTime;
            holdHighlight = highlight;
            // The rest color is stored so ClearHoldPress can undo the armed tint; without a
            // highlight, white is stored and never applied.
            holdHighlightRest = highlight != null ? highlight.color : Color.white;
        }

        public void OnHoldPressEnded(Vector2 screenPos)
        {
            // Ignored while the classifier says pointer end should not count yet; Update checks
            // the same condition each frame and queues the release itself once it holds.
            if (!UserGamesTapDragClassifier.ShouldHonorPointerEnd())
            {
                return;
            }

            QueuePhysicalRelease(screenPos);
        }

        public void OnHoldPressCancelled()
        {
            if (!UserGamesTapDragClassifier.ShouldHonorPointerEnd())
            {
                return;
            }

            // A cancel carries no position, so the current touch or mouse position stands in as
            // the release point.
            QueuePhysicalRelease(CurrentScreenPointer());
        }

        private void QueuePhysicalRelease(Vector2 screenPos)
        {
            // Nothing to release when neither a press nor a transfer is in progress.
            if (!holdPointerDown && !transferActive)
            {
                return;
            }

            // Only recorded here; LateUpdate performs the release, so a CompleteDrop raised in the
            // same frame wins.
            pendingPhysicalRelease = true;
            pendingReleasePos = screenPos;
        }

        private void EndHoldFromPhysicalRelease(Vector2 screenPos)
        {
            if (!holdPointerDown && !transferActive)
            {
                return;
            }

            // With a transfer armed, a release is a drop attempt at the release point, never a
            // tap.
            if (transferActive)
            {
                FinishTransferFromScreen(screenPos);
                return;
            }

            // A tap needs a press still down, a tree node under it (zone presses pass none), no
            // scroll during the hold, and a release the classifier counts as close to the press
            // point.
            bool tapQualifies =
                holdPointerDown
                && holdNode != null
                && !holdScrollStarted
                && UserGamesTapDragClassifier.IsTapOnRelease(holdDownPos, screenPos);

            // The node is copied out before ClearHoldPress nulls holdNode, and the press is
            // cleared before the menu opens so no press state stays pending behind it.
            NodeInfo node = holdNode;
            ClearHoldPress(true);

            if (tapQualifies)
            {
                OnRowTapped(node);
            }
        }

        // ------------------------------------------------------------------

        private void WirePresenter()
        {
            // Null messages are shown as empty text, which clears the label.
            presenter.ShowMessage = delegate(string msg)
            {
                if (messageLabel != null)
                {
                    messageLabel.text = msg ?? "";
                }
            };
            presenter.RequestTreeRefresh = RefreshTree;
            presenter.RequestHide = HidePanel;
            // Presenter confirmations reuse the context overlay and pass no action for the decline
            // path.
            presenter.RequestConfirm = delegate(string message, Action onYes)
            {
                if (contextOverlay != null)
                {
                    contextOverlay.ShowConfirm(message, onYes, null);
                }
            };
            // The QR overlay is created on first use rather than at build time.
            presenter.ShowQrOverlay = delegate(Texture2D texture, string url)
            {
                EnsureQrOverlay();
                qrOverlay.Show(texture, url);
            };
            // This panel has no name or message input widgets: the getters return the default game
            // name and the playfield message, and the setters discard their value.
            presenter.GetNameFieldValue = delegate { return UserGamesTreePresenter.DefaultGameName(); };
            presenter.SetNameFieldValue = delegate { };
            presenter.GetMsgFieldValue = delegate { return presenter.PeekPlayfieldMessage(); };
            presenter.SetMsgFieldValue = delegate { };
        }

        public void Open(
            Action<Game, string> onLoaded,
            Func<GameSaveKind, string, bool, string> jsonProvider = null,
            SaveGameOptions options = null,
            string defaultName = null,
            string initialMsg = null,
            Action<string> onSaved = null,
            Action onClosed = null,
            Func<bool> canSaveCurrentField = null,
            Action<GameList, string> onListLoaded = null)
        {
            // Both load callbacks are wrapped so drop-zone state refreshes after a game or list
            // loads, since the presenter's CanSave result may have changed.
            presenter.Open(
                delegate(Game game, string path)
                {
                    if (onLoaded != null)
                    {
                        onLoaded(game, path);
                    }

                    UpdateDropZoneStates();
                },
                jsonProvider,
                options,
                defaultName,
                initialMsg,
                onSaved,
                onClosed,
                canSaveCurrentField,
                delegate(GameList list, string path)
                {
                    if (onListLoaded != null)
                    {
                        onListLoaded(list, path);
                    }

                    UpdateDropZoneStates();
                });
            // The presenter is opened first, so the tree rebuild inside OpenPanel reads the new
            // store and selection.
            OpenPanel();
        }

        /// <summary> Confirmation that does not require Manage Games open.
        /// When the panel is closed, only the overlay is shown (list hidden).</summary>
        public void RequestConfirm(string message, Action onYes)
        {
            // The UI is built first so the context overlay exists even if the panel has never been
            // opened.
            BuildUiIfNeeded();
            // When the panel is closed, the object and canvas are shown only for the overlay and
            // put back afterwards; when it is open, nothing around the confirmation changes.
            bool transient = !isOpen;
            if (transient)
            {
                gameObject.SetActive(true);
                if (panelCanvas != null)
                {
                    panelCanvas.enabled = true;
                }

                // Hides the list, zones and buttons and keeps overlay children, so only the
                // confirmation appears.
                SetManageContentVisible(false);
            }

            if (contextOverlay != null)
            {
                contextOverlay.ShowConfirm(message, delegate
                {
                    if (onYes != null)
                    {
                        onYes();
                    }

                    // After a yes in the transient case, content is made visible again for the
                    // next Open and the canvas and object are hidden again.
                    if (transient)
                    {
                        SetManageContentVisible(true);
                        if (panelCanvas != null)
                        {
                            panelCanvas.enabled = false;
                        }

                        gameObject.SetActive(false);
                    }
                }, delegate
                {
                    // A decline on an already open panel leaves it as it is.
                    if (!transient)
                    {
                        return;
                    }

                    SetManageContentVisible(true);
                    if (panelCanvas != null)
                    {
                        panelCanvas.enabled = false;
                    }

                    gameObject.SetActive(false);
                });
            }
        }

        private void SetManageContentVisible(bool visible)
        {
            if (contentRoot == null) return;
            // Matching is by child name substring, so any child whose name contains "Context" or
            // "Overlay" keeps its own visibility.
            for (int i = 0; i < contentRoot.childCount; i++)
            {
                Transform child = contentRoot.GetChild(i);
                if (child == null) continue;
                // Keep context / QR overlays manageable independently
                if (child.name.Contains("Context") || child.name.Contains("Overlay")) continue;
                child.gameObject.SetActive(visible);
            }
        }

        public void ClosePanel()
        {
            HidePanel();
        }

        public bool IsPanelOpen
        {
            get
            {
                // Requires the flag and a canvas that is actually showing; HidePanel uses this to
                // decide whether the closed callback fires.
                return isOpen && gameObject.activeInHierarchy && panelCanvas != null && panelCanvas.enabled;
            }
        }

        public void ForceHideForQuit()
        {
            // Unlike HidePanel, this skips the input scope, the overlays and the closed callback;
            // it only ends any transfer and hides the canvas and object.
            CleanupTransfer();
            isOpen = false;
            if (panelCanvas != null)
            {
                panelCanvas.enabled = false;
            }

            gameObject.SetActive(false);
        }

        /// <summary> Language change: rebuild visible strings (tree not recreated).</summary>
        public void RefreshLocalizedUi()
        {
            if (!isOpen) return;
            ApplyUnifiedUi();
        }

        public void OnWebClipboardPasteResult(string text)
        {
            // Pending values are read and cleared before use, so a second paste result cannot act
            // on the same request.
            PendingClipboardDrop pending = pendingClipboardDrop;
            string folder = pendingClipboardFolder;
            pendingClipboardDrop = PendingClipboardDrop.None;
            pendingClipboardFolder = null;

            // A folder paste first prompts for a name and then stores the text in that folder;
            // every other pending state treats the text as game JSON pasted onto the playfield.
            if (pending == PendingClipboardDrop.ToFolder)
            {
                contextOverlay.ShowNamePrompt(HexLocalization.Get("panel.name_label"),
                    UserGamesTreePresenter.DefaultGameName(), delegate(string name)
                    {
                        presenter.PasteClipboardToFolder(folder, name, text);
                    });
                return;
            }

            presenter.HandlePastedGameJson(text);
        }

        private void OpenPanel()
        {
            if (disp != null && disp.GameAudioSCR != null) disp.GameAudioSCR.StopSfx();  // sound effects stop when this panel is shown
            // Order: build, set the localized strings, rebuild the tree, then lay out; the layout
            // step recomputes metrics and rebuilds the tree once more with them.
            BuildUiIfNeeded();
            ApplyUnifiedUi();
            RefreshTree();
            ApplyVirtualScreenLayout();
            // isOpen is set before the canvas is enabled, so Update and LateUpdate start handling
            // input from the next frame.
            isOpen = true;
            if (panelCanvas != null)
            {
                panelCanvas.enabled = true;
            }

            gameObject.SetActive(true);
            if (inputScope != null)
            {
                inputScope.Activate();
            }
        }

        // ------------------------------------------------------------------

        private void BuildUiIfNeeded()
        {
            // Nothing happens once the current build version exists.
            if (uiBuilt && builtUiVersion == UiBuildVersion)
            {
                return;
            }

            if (contentRoot != null)
            {
                // The old root is destroyed at once rather than at frame end, so it is gone before
                // the new root with the same name is created; tree references are dropped because
                // they pointed into it.
                UnityEngine.Object.DestroyImmediate(contentRoot.gameObject);
                contentRoot = null;
                treeListView = null;
                treeListRoot = null;
            }

            uiBuilt = false;
            // Metrics come from the minimum Y/X ratio setting and are computed before any widget,
            // since every size below reads them.
            dialogMetrics = DialogLayoutMetrics.Compute(GetMinimalYXRatioPercent());
            SelleRixUgUiDialogScaffold.EnsureOverlayCanvas(this, 200);
            panelCanvas = GetComponent<Canvas>();

            contentRoot = SelleRixUgUiDialogScaffold.CreatePanelRoot(transform, ContentRootName);
            inputScope = SelleRixUgUiDialogScaffold.EnsureInputScope(contentRoot);
            // The cancel key goes to presenter.OnCancel, the same handler the Cancel button uses.
            inputScope.SetCancelAction(presenter.OnCancel);

            SelleRixUgUiDialogScaffold.ScrollAreaResult scroll =
                SelleRixUgUiDialogScaffold.CreateScrollArea(contentRoot, dialogMetrics, "UserGamesScroll",
                    true, inputScope);
            scrollContent = scroll.Content;
            outerScrollRect = scroll.ScrollRect;

            headerLabel = SelleRixUgUiDialogScaffold.CreateTitle(scrollContent, "Header", "", dialogMetrics);

            SelleRixUgUiDialogScaffold.InsetScrollListResult tree =
                SelleRixUgUiDialogScaffold.CreateInsetScrollList(scrollContent, "TreeList", dialogMetrics, inputScope);
            treeListRoot = tree.Root;
            treeScrollRect = tree.ScrollRect;
            // The tree view gets this controller as its drag host and receives arrow keys through
            // the input scope.
            treeListView = new UserGamesTreeListView(tree.Content, tree.ScrollRect);
            treeListView.DragHost = this;
            treeListView.SetLayoutMetrics(dialogMetrics);
            inputScope.SetDirectionalKeyHandler(treeListView.TryHandleDirectionalKey);

            // Focusable stand-in for the tree list so directional keys reach it.
            Image treeFocusImage = treeListRoot.GetComponent<Image>();
            // A Button with no transition is added on the list root around its image and
            // registered as first focus, so keyboard focus can rest on the list.
            treeFocusButton = treeListRoot.gameObject.AddComponent<Button>();
            treeFocusButton.targetGraphic = treeFocusImage;
            treeFocusButton.transition = Selectable.Transition.None;
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, treeFocusButton);
            inputScope.SetFirstFocus(treeFocusButton);
            // Selection is forwarded to the presenter; the tree only marks the path when it is
            // non-empty.
            treeListView.SelectionChanged += delegate(NodeInfo node)
            {
                presenter.OnTreeNodeSelected(node);
                if (!string.IsNullOrEmpty(node.FullPath))
                {
                    treeListView.SetSelectedPath(node.FullPath);
                }
            };
            // Expanding or collapsing a node rebuilds the whole visible tree.
            treeListView.ExpandToggled += delegate { RefreshTree(); };

            // The sharing and field zones are both drag sources and drop targets; the QR zone only
            // accepts drops.
            sharingDrop = CreateDropZone(scrollContent, "SharingZone", UserGamesTransferTargetKind.SharingClipboard,
                UserGamesTransferSourceKind.SharingClipboard, out sharingImage, out sharingLabel);
            qrDrop = CreateDropOnlyZone(scrollContent, "QrZone", UserGamesTransferTargetKind.QrCode, out qrImage, out qrLabel);
            fieldDrop = CreateDropZone(scrollContent, "FieldZone", UserGamesTransferTargetKind.FieldContent,
                UserGamesTransferSourceKind.FieldContent, out fieldImage, out fieldLabel);
            // The canvas group lets UpdateDropZoneStates fade the field zone as a whole.
            fieldCanvasGroup = fieldDrop.gameObject.AddComponent<CanvasGroup>();

            messageLabel = SelleRixUgUiDialogScaffold.CreateLabel(scrollContent, "Message", dialogMetrics, FontStyles.Normal,
                TextAlignmentOptions.TopLeft);
            SelleRixUgUiStyles.ApplyWarningLabel(messageLabel);
            MobileUiFontScale.ApplyTmpLabel(messageLabel, dialogMetrics, SelleRixUiStyleProvider.Current.WarningText);
            // Top-aligned so multiline drag/drop hints grow downward from a stable y.
            LayoutElement msgLayout = messageLabel.gameObject.AddComponent<LayoutElement>();
            msgLayout.minHeight = dialogMetrics.MessageHeight;
            msgLayout.preferredHeight = dialogMetrics.MessageHeight;

            cancelButton = SelleRixUgUiDialogScaffold.CreateActionButton(scrollContent, "Cancel", presenter.OnCancel,
                dialogMetrics, inputScope);

            // The overlay calls UpdateDropZoneStates back, so zone state refreshes after overlay
            // actions.
            contextOverlay = new UserGamesContextOverlay(contentRoot, inputScope, dialogMetrics, UpdateDropZoneStates);
            // Built after the other children of contentRoot, so the ghost draws above everything
            // that exists at build time.
            BuildDragGhost();

            // The built flags are set only after every widget exists.
            uiBuilt = true;
            builtUiVersion = UiBuildVersion;
        }

        private UserGamesDropTarget CreateDropZone(Transform parent, string name, UserGamesTransferTargetKind targetKind,
            UserGamesTransferSourceKind sourceKind, out Image image, out TextMeshProUGUI label)
        {
            // A sharing or field zone is a drop-only zone plus a drag source that tints the same
            // image while held.
            UserGamesDropTarget target = CreateDropOnlyZone(parent, name, targetKind, out image, out label);
            UserGamesDragSource dragSource = target.gameObject.AddComponent<UserGamesDragSource>();
            dragSource.SourceKind = sourceKind;
            dragSource.Host = this;
            dragSource.Highlight = image;
            return target;
        }

        private UserGamesDropTarget CreateDropOnlyZone(Transform parent, string name, UserGamesTransferTargetKind targetKind,
            out Image image, out TextMeshProUGUI label)
        {
            // Built as a standard action button for its look and focus registration; the object
            // name is only the initial label, which ApplyUnifiedUi replaces.
            Button zone = SelleRixUgUiDialogScaffold.CreateActionButton(parent, name, name, delegate { }, dialogMetrics, inputScope);
            zone.transition = Selectable.Transition.None;

            // Zones are transfer drop targets; a click does nothing.
            zone.onClick.RemoveAllListeners();
            image = zone.targetGraphic as Image;
            label = zone.GetComponentInChildren<TextMeshProUGUI>();
            // The label does not take raycasts and the image does, so hits land on the zone object
            // carrying the UserGamesDropTarget.
            if (label != null)
            {
                label.raycastTarget = false;
            }

            if (image != null)
            {
                image.raycastTarget = true;
            }

            UserGamesDropTarget target = zone.gameObject.AddComponent<UserGamesDropTarget>();
            target.TargetKind = targetKind;
            target.Host = this;
            target.TargetGraphic = image;
            return target;
        }

        private void BuildDragGhost()
        {
            GameObject ghostObj = new GameObject("DragGhost", typeof(RectTransform));
            dragGhost = ghostObj.GetComponent<RectTransform>();
            dragGhost.SetParent(contentRoot, false);
            dragGhost.anchorMin = new Vector2(0.5f, 0.5f);
            dragGhost.anchorMax = new Vector2(0.5f, 0.5f);
            // The ghost is 280 units wide and as tall as a dialog button.
            dragGhost.sizeDelta = new Vector2(280f, dialogMetrics.ButtonHeight);

            Image bg = ghostObj.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(bg, SelleRixUiStyleProvider.Current.ButtonBackground);
            // The ghost and its text take no raycasts, so RaycastDropTarget sees the target under
            // the pointer rather than the ghost.
            bg.raycastTarget = false;

            GameObject labelObj = new GameObject("Text", typeof(RectTransform));
            labelObj.transform.SetParent(ghostObj.transform, false);
            RectTransform labelRect = labelObj.GetComponent<RectTransform>();
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            labelRect.offsetMin = Vector2.zero;
            labelRect.offsetMax = Vector2.zero;
            dragGhostLabel = labelObj.AddComponent<TextMeshProUGUI>();
            dragGhostLabel.alignment = TextAlignmentOptions.Center;
            dragGhostLabel.raycastTarget = false;
            MobileUiFontScale.ApplyTmpLabel(dragGhostLabel, dialogMetrics, SelleRixUiStyleProvider.Current.ButtonText);

            // Hidden until BeginTransfer shows it.
            ghostObj.SetActive(false);
        }

        public void BeginTransfer(UserGamesTransferSourceKind source, string storageFilePath)
        {
            // No transfer starts while a menu, prompt or confirmation is showing.
            if (contextOverlay != null && contextOverlay.IsVisible)
            {
                return;
            }

            transferActive = true;
            dropHandled = false;
            activeSource = source;
            activeFilePath = storageFilePath;

            if (dragGhost != null)
            {
                dragGhost.gameObject.SetActive(true);
                if (dragGhostLabel != null)
                {
                    dragGhostLabel.text = GhostLabel(source, storageFilePath);
                }
            }

            if (messageLabel != null)
            {
                // The message is cleared so an earlier error does not sit next to the new drag.
                messageLabel.text = "";
            }
        }

        public void UpdateTransfer(PointerEventData eventData)
        {
            if (eventData == null)
            {
                return;
            }

            // Called from drag events; a null event is ignored.
            MoveGhostToScreen(eventData.position);
        }

        public void EndTransfer()
        {
            // Resets only transfer fields, the ghost and highlights; scroll rects and press state
            // are restored by CleanupTransfer.
            transferActive = false;
            activeSource = UserGamesTransferSourceKind.None;
            activeFilePath = null;

            if (dragGhost != null)
            {
                dragGhost.gameObject.SetActive(false);
            }

            ClearDropHover();
            dropHandled = false;
        }

        public void CompleteDrop(UserGamesTransferTargetKind target, string folderPath)
        {
            if (!transferActive)
            {
                return;
            }

            // Defer the drop to LateUpdate so it runs after the pointer release.
            pendingDrop = true;
            // The target and folder are stored; LateUpdate applies them through ApplyDropNow.
            pendingDropTarget = target;
            pendingDropFolder = folderPath;
        }

        private void ApplyDropNow(UserGamesTransferTargetKind target, string folderPath)
        {
            if (!transferActive)
            {
                return;
            }

            // Marked handled before any early return, so the release path never applies a second
            // drop.
            dropHandled = true;
            // Copied to locals because cleanup clears the fields while overlay forms invoke their
            // callbacks later, and those callbacks capture these copies.
            UserGamesTransferSourceKind source = activeSource;
            string filePath = activeFilePath;

            // The planner maps the source and target pair to one operation; None means an invalid
            // pair and shows a message.
            UserGamesTransferOp op = UserGamesTransferPlanner.Plan(source, target);
            if (op == UserGamesTransferOp.None)
            {
                if (messageLabel != null)
                {
                    messageLabel.text = HexLocalization.Get("msg.drop_invalid");
                }

                CleanupTransfer();
                return;
            }

            // Storage moves are checked again at drop time; a rejected move ends the transfer
            // without a message.
            if (op == UserGamesTransferOp.MoveStoredItem
                && !UserGamesTransferPlanner.IsValidStorageMove(filePath, folderPath,
                    source == UserGamesTransferSourceKind.StorageFolder))
            {
                CleanupTransfer();
                return;
            }

            // Most operations only open a form, so the transfer is cleaned up right away and the
            // form works from the captured paths.
            HandleTransferOp(op, filePath, folderPath);
            CleanupTransfer();
        }

        public void SetDropHover(UserGamesDropTarget target, bool hovered)
        {
            if (!transferActive || target == null)
            {
                return;
            }

            // Validity starts from the planner's source and target pair; storage items dropped on
            // a folder must also pass the move check.
            bool valid = UserGamesTransferPlanner.IsValidDrop(activeSource, target.TargetKind);
            if (valid && target.TargetKind == UserGamesTransferTargetKind.Folder)
            {
                if (activeSource == UserGamesTransferSourceKind.StorageFile
                    || activeSource == UserGamesTransferSourceKind.StorageFolder)
                {
                    valid = UserGamesTransferPlanner.IsValidStorageMove(activeFilePath, target.FolderPath,
                        activeSource == UserGamesTransferSourceKind.StorageFolder);
                }
            }
            // For a StorageFile target, FolderPath holds that file's path; dropping a file on its
            // own row is not highlighted.
            if (valid && target.TargetKind == UserGamesTransferTargetKind.StorageFile
                && activeSource == UserGamesTransferSourceKind.StorageFile
                && !string.IsNullOrEmpty(activeFilePath)
                && activeFilePath == target.FolderPath)
            {
                valid = false;
            }

            // Only a valid target gets highlighted; hovering an invalid one leaves the highlight
            // state unchanged.
            if (hovered && valid)
            {
                // Remove the previous tint when another target becomes hovered.
                if (hoveredDrop != null && hoveredDrop != target)
                {
                    hoveredDrop.SetHighlighted(false);
                }

                hoveredDrop = target;
                target.SetHighlighted(true);
                return;
            }

            // Leaving a target clears the tint only when it is the tracked one.
            if (!hovered && hoveredDrop == target)
            {
                target.SetHighlighted(false);
                hoveredDrop = null;
            }
        }

        public void OnRowTapped(NodeInfo node)
        {
            if (node == null)
            {
                return;
            }

            // Selects the node in the presenter and the tree, rebuilds the tree, then opens the
            // action menu the rules give for its path and folder flag.
            presenter.OnTreeNodeSelected(node);
            if (treeListView != null)
            {
                treeListView.SetSelectedPath(node.FullPath);
            }

            RefreshTree();

            UserGamesContextMenuItem[] items = UserGamesContextMenuRules.ForPath(node.FullPath, node.IsFolder);
            // The chosen item goes to HandleContextItem with the tapped node captured.
            contextOverlay.ShowActionMenu(items, delegate(UserGamesContextMenuItem item)
            {
                HandleContextItem(node, item);
            });
        }

        private void ArmHoldTransfer()
        {
            // Disarmed first, so the drag arms only once per press.
            holdCanArm = false;
            if (holdHighlight != null)
            {
                holdHighlight.color = SelleRixUiTheme.DragArmedBackground;
            }

            // Scrolling freezes before the transfer starts, so further pointer movement drags the
            // ghost instead of the lists.
            SetScrollRectsEnabled(false);
            BeginTransfer(holdSource, holdFilePath);
            // The ghost is placed at the pointer right away instead of waiting for the next
            // Update.
            MoveGhostToScreen(CurrentScreenPointer());
        }

        private void FinishTransferFromScreen(Vector2 screenPos)
        {
            // If no target has applied a drop yet, the release point is raycast; a hit applies the
            // drop, which cleans up itself, and a miss falls through to cleanup.
            if (transferActive && !dropHandled)
            {
                UserGamesDropTarget hit = RaycastDropTarget(screenPos);
                if (hit != null)
                {
                    ApplyDropNow(hit.TargetKind, hit.FolderPath);
                    return;
                }
            }

            CleanupTransfer();
        }

        private void CleanupTransfer()
        {
            // Full reset: queued flags, transfer, scroll freeze and press state with the highlight
            // restored. It can run when idle, since unfreezing returns early when not frozen and
            // the other steps only reset fields and tints.
            pendingPhysicalRelease = false;
            pendingDrop = false;
            EndTransfer();
            SetScrollRectsEnabled(true);
            ClearHoldPress(restoreHighlight: true);
        }

        private void ClearHoldPress(bool restoreHighlight)
        {
            // The tint is put back before holdHighlight is dropped.
            if (restoreHighlight && holdHighlight != null)
            {
                holdHighlight.color = holdHighlightRest;
            }

            holdPointerDown = false;
            holdCanArm = false;
            holdScrollStarted = false;
            holdSource = UserGamesTransferSourceKind.None;
            holdFilePath = null;
            holdNode = null;
            holdHighlight = null;
        }

        private void MoveGhostToScreen(Vector2 screenPos)
        {
            if (!transferActive || dragGhost == null || contentRoot == null)
            {
                return;
            }

            Vector2 local;
            // A null camera is passed, the form Unity uses for screen-space overlay canvases.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(contentRoot, screenPos, null, out local);
            dragGhost.anchoredPosition = local;

            // Hover follows the raycast: the previous target is unhovered once the pointer leaves
            // it, and SetDropHover decides whether the new one lights up.
            UserGamesDropTarget hit = RaycastDropTarget(screenPos);
            if (hoveredDrop != null && hoveredDrop != hit)
            {
                SetDropHover(hoveredDrop, false);
            }

            if (hit != null)
            {
                SetDropHover(hit, true);
            }
        }

        private UserGamesDropTarget RaycastDropTarget(Vector2 screenPos)
        {
            if (EventSystem.current == null)
            {
                return null;
            }

            // A fresh PointerEventData at the given position is raycast against all raycasters;
            // EventSystem sorts the hits front to back, so the first hit with a target wins.
            PointerEventData probe = new PointerEventData(EventSystem.current);
            probe.position = screenPos;
            List<RaycastResult> hits = new List<RaycastResult>();
            EventSystem.current.RaycastAll(probe, hits);

            for (int i = 0; i < hits.Count; i++)
            {
                GameObject go = hits[i].gameObject;
                if (go == null)
                {
                    continue;
                }

                // The target may sit on the hit object or an ancestor, since the hit is often a
                // child graphic of a row or zone.
                UserGamesDropTarget target = go.GetComponent<UserGamesDropTarget>() ?? go.GetComponentInParent<UserGamesDropTarget>();
                if (target == null)
                {
                    continue;
                }

                // A folder or file target whose path equals the dragged path is skipped, so the
                // item's own row never catches the drop and hits further back are tried.
                if ((target.TargetKind == UserGamesTransferTargetKind.Folder
                     || target.TargetKind == UserGamesTransferTargetKind.StorageFile)
                    && target.FolderPath == activeFilePath)
                {
                    continue;
                }

                return target;
            }

            return null;
        }

        private void SetScrollRectsEnabled(bool enabled)
        {
            // Freeze horizontal/vertical drags on both scroll layers while a transfer is armed.
            if (enabled)
            {
                // Unfreezing only happens when frozen, so the saved flags are written back exactly
                // once.
                if (!scrollAxesFrozen)
                {
                    return;
                }

                scrollAxesFrozen = false;
                if (treeScrollRect != null)
                {
                    treeScrollRect.vertical = treeScrollVerticalSaved;
                    // Only vertical scrolling is restored; horizontal is always forced off, and
                    // StopMovement drops any leftover inertia.
                    treeScrollRect.horizontal = false;
                    treeScrollRect.StopMovement();
                }

                if (outerScrollRect != null)
                {
                    outerScrollRect.vertical = outerScrollVerticalSaved;
                    outerScrollRect.horizontal = false;
                    outerScrollRect.StopMovement();
                }

                return;
            }

            if (scrollAxesFrozen)
            {
                return;
            }

            // Flags are saved before they are cleared, so unfreezing restores whatever the lists
            // had.
            scrollAxesFrozen = true;
            if (treeScrollRect != null)
            {
                treeScrollVerticalSaved = treeScrollRect.vertical;
                treeScrollRect.StopMovement();
                treeScrollRect.vertical = false;
                treeScrollRect.horizontal = false;
            }

            if (outerScrollRect != null)
            {
                outerScrollVerticalSaved = outerScrollRect.vertical;
                outerScrollRect.StopMovement();
                outerScrollRect.vertical = false;
                outerScrollRect.horizontal = false;
            }
        }

        private static Vector2 CurrentScreenPointer()
        {
            // The first touch wins on touch devices; otherwise the mouse position is used.
            if (Input.touchCount > 0)
            {
                return Input.GetTouch(0).position;
            }

            return (Vector2)Input.mousePosition;
        }

        private void HandleContextItem(NodeInfo node, UserGamesContextMenuItem item)
        {
            // Each item opens a prompt or confirmation, and the presenter acts only when the user
            // confirms; items without a case do nothing.
            switch (item)
            {
                case UserGamesContextMenuItem.CreateFolder:
                    // A new folder starts with an empty name and is created under the tapped
                    // node's path.
                    contextOverlay.ShowNamePrompt(HexLocalization.Get("panel.create_folder"), "",
                        delegate(string name) { presenter.CreateFolderAt(node.FullPath, name); });
                    break;
                case UserGamesContextMenuItem.Rename:
                    // Renaming prefills the node's current name.
                    contextOverlay.ShowNamePrompt(HexLocalization.Get("panel.rename"), node.Name,
                        delegate(string name) { presenter.RenamePath(node.FullPath, name); });
                    break;
                case UserGamesContextMenuItem.Delete:
                    // Folders and games get different confirmation texts before deletion.
                    string confirmMsg = node.IsFolder ? HexLocalization.Get("msg.confirm_delete_folder") : HexLocalization.Get("msg.confirm_delete_game");
                    contextOverlay.ShowConfirm(confirmMsg, delegate { presenter.DeletePath(node.FullPath); }, null);
                    break;
                case UserGamesContextMenuItem.CreateListFromFolder:
                    // The new list is built from the folder's path with the localized default list
                    // name prefilled.
                    contextOverlay.ShowNamePrompt(HexLocalization.Get("panel.create_list"), HexLocalization.Get("gamelist.default_name"),
                        delegate(string name) { presenter.CreateListFromFolder(node.FullPath, name); });
                    break;
            }
        }

        private void HandleTransferOp(UserGamesTransferOp op, string filePath, string folderPath)
        {
            // Maps each planned operation to its form or direct action; operations without a case
            // do nothing.
            switch (op)
            {
                case UserGamesTransferOp.SaveFieldToFolder:
                    // The save form is prefilled with the default name, the playfield messages and
                    // the allowed save kinds, and saves into the captured folder.
                    contextOverlay.ShowSaveForm(UserGamesTreePresenter.DefaultGameName(), presenter.PeekPlayfieldListMessage(),
                        presenter.PeekPlayfieldMessage(), presenter.GetSaveKindUiStateForPlayfield(), presenter.SelectedSaveKind,
                        delegate(string name, string msg, GameSaveKind kind, bool currentGameOnly)
                        {
                            presenter.SaveToFolder(folderPath, name, msg, kind, currentGameOnly);
                        });
                    break;
                case UserGamesTransferOp.ShareField:
                    // The final argument is true for playfield sources and false for stored-file
                    // sources.
                    contextOverlay.ShowShareForm(presenter.PeekPlayfieldListMessage(), presenter.PeekPlayfieldMessage(),
                        presenter.GetSaveKindUiStateForPlayfield(), presenter.SelectedSaveKind,
                        delegate(string msg, GameSaveKind kind, bool currentGameOnly)
                        {
                            presenter.ShareFieldContent(msg, kind, currentGameOnly);
                        }, true);
                    break;
                case UserGamesTransferOp.ShareStoredFile:
                    // A stored file prefills its own message in both message slots, starts at
                    // TaskOnly, and ignores the currentGameOnly choice.
                    contextOverlay.ShowShareForm(
                        presenter.PeekStoredMessage(filePath),
                        presenter.PeekStoredMessage(filePath),
                        presenter.GetSaveKindUiStateForStoredFile(filePath),
                        GameSaveKind.TaskOnly,
                        delegate(string msg, GameSaveKind kind, bool currentGameOnly)
                        {
                            presenter.ShareStoredGame(filePath, msg, kind);
                        }, false);
                    break;
                case UserGamesTransferOp.LoadStoredFile:
                    // The load form preselects the richest kind the file allows, chosen by
                    // PreferredLoadKind.
                    SaveKindUiState loadState = presenter.GetSaveKindUiStateForStoredFile(filePath);
                    contextOverlay.ShowLoadForm(loadState, PreferredLoadKind(loadState),
                        delegate(GameSaveKind kind)
                        {
                            presenter.LoadFromStorage(filePath, kind);
                        });
                    break;
                case UserGamesTransferOp.PasteClipboardToFolder:
                    BeginClipboardToFolder(folderPath);
                    break;
                case UserGamesTransferOp.PasteClipboardToField:
                    BeginClipboardToField();
                    break;
                case UserGamesTransferOp.MoveStoredItem:
                    // Moves run at once with no form; they were already validated in ApplyDropNow.
                    presenter.MovePathToFolder(filePath, folderPath);
                    break;
                case UserGamesTransferOp.UniteIntoGameList:
                    BeginUniteIntoGameList(filePath, folderPath);
                    break;
                case UserGamesTransferOp.GenerateQrFromStoredFile:
                    contextOverlay.ShowShareForm(
                        presenter.PeekStoredMessage(filePath),
                        presenter.PeekStoredMessage(filePath),
                        presenter.GetSaveKindUiStateForStoredFile(filePath),
                        GameSaveKind.TaskOnly,
                        delegate(string msg, GameSaveKind kind, bool currentGameOnly)
                        {
                            presenter.GenerateQrFromStoredFile(filePath, msg, kind);
                        }, false);
                    break;
                case UserGamesTransferOp.GenerateQrFromField:
                    contextOverlay.ShowShareForm(presenter.PeekPlayfieldListMessage(), presenter.PeekPlayfieldMessage(),
                        presenter.GetSaveKindUiStateForPlayfield(), presenter.SelectedSaveKind,
                        delegate(string msg, GameSaveKind kind, bool currentGameOnly)
                        {
                            presenter.GenerateQrFromField(msg, kind, currentGameOnly);
                        }, true);
                    break;
            }
        }

        private static GameSaveKind PreferredLoadKind(SaveKindUiState state)
        {
            // Prefers state, then solution, else task only; for example CanSelectState false and
            // CanSelectSolution true gives WithSolution.
            if (state.CanSelectState)
            {
                return GameSaveKind.WithState;
            }

            if (state.CanSelectSolution)
            {
                return GameSaveKind.WithSolution;
            }

            return GameSaveKind.TaskOnly;
        }

        private void BeginUniteIntoGameList(string sourcePath, string targetPath)
        {
            // Missing paths or a drop onto itself start nothing.
            if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(targetPath))
            {
                return;
            }

            if (sourcePath == targetPath)
            {
                return;
            }

            // The prompt defaults to the target's last path segment and the target's stored
            // message; for example "Lists/Week" gives "Week".
            string defaultName = NodeNameOf(targetPath);
            string defaultMsg = presenter.PeekStoredMessage(targetPath);
            contextOverlay.ShowNameMsgPrompt(HexLocalization.Get("panel.unite_list"), defaultName, defaultMsg,
                delegate(string name, string msg)
                {
                    presenter.UniteStoredLeaves(sourcePath, targetPath, name, msg);
                });
        }

        private static string NodeNameOf(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }

            // Takes the text after the last slash: "a/b/c" gives "c", a path without a slash comes
            // back whole, and a trailing slash gives an empty string.
            int slash = path.LastIndexOf('/');
            if (slash < 0)
            {
                return path;
            }

            return path.Substring(slash + 1);
        }

        private void BeginClipboardToField()
        {
            string text;
            string error;
            // A failed read shows the platform's error text, or the generic denied message when
            // that text is empty.
            if (!PlatformGameIO.TryReadClipboard(out text, out error))
            {
                if (presenter.ShowMessage != null)
                {
                    presenter.ShowMessage(string.IsNullOrEmpty(error) ? HexLocalization.Get("msg.clipboard_denied") : error);
                }

                return;
            }

            presenter.HandlePastedGameJson(text);
        }

        private void BeginClipboardToFolder(string folderPath)
        {
            string text;
            string error;
            // The clipboard is read before the name prompt and the text is captured, so clipboard
            // changes during the prompt do not change what is stored.
            if (!PlatformGameIO.TryReadClipboard(out text, out error))
            {
                if (presenter.ShowMessage != null)
                {
                    presenter.ShowMessage(string.IsNullOrEmpty(error) ? HexLocalization.Get("msg.clipboard_denied") : error);
                }

                return;
            }

            contextOverlay.ShowNamePrompt(HexLocalization.Get("panel.name_label"), UserGamesTreePresenter.DefaultGameName(),
                delegate(string name)
                {
                    presenter.PasteClipboardToFolder(folderPath, name, text);
                });
        }

        private void ClearDropHover()
        {
            if (hoveredDrop != null)
            {
                hoveredDrop.SetHighlighted(false);
                hoveredDrop = null;
            }

            // The sharing and field zones are also cleared explicitly, even when they are not the
            // tracked target.
            if (sharingDrop != null) sharingDrop.SetHighlighted(false);
            if (fieldDrop != null) fieldDrop.SetHighlighted(false);
        }

        private static string GhostLabel(UserGamesTransferSourceKind source, string filePath)
        {
            // Field and clipboard sources get fixed labels; storage items show their last path
            // segment, so "Folder/Game" shows "Game", and an empty path shows the panel title.
            switch (source)
            {
                case UserGamesTransferSourceKind.FieldContent:
                    return HexLocalization.Get("panel.field_content");
                case UserGamesTransferSourceKind.SharingClipboard:
                    return HexLocalization.Get("panel.sharing_clipboard");
                default:
                    if (string.IsNullOrEmpty(filePath))
                    {
                        return HexLocalization.Get("panel.manage_games");
                    }

                    int slash = filePath.LastIndexOf('/');
                    return slash >= 0 ? filePath.Substring(slash + 1) : filePath;
            }
        }

        private void RefreshTree()
        {
            if (treeListView == null)
            {
                return;
            }

            // The root is expanded, the drag host is set again and the selection is pushed before
            // Rebuild, so the new rows reflect all three.
            treeListView.EnsureRootExpanded();
            treeListView.DragHost = this;
            if (!string.IsNullOrEmpty(presenter.SelectedFilePath))
            {
                treeListView.SetSelectedPath(presenter.SelectedFilePath);
            }

            treeListView.Rebuild(presenter.GetStore());
            UpdateDropZoneStates();
        }

        private void ApplyUnifiedUi()
        {
            // Rewrites every visible string from localization; the tree is left as it is.
            if (headerLabel != null)
            {
                headerLabel.text = HexLocalization.Get("panel.manage_games");
            }

            if (sharingLabel != null)
            {
                sharingLabel.text = HexLocalization.Get("panel.sharing_clipboard");
            }

            if (qrLabel != null)
            {
                qrLabel.text = HexLocalization.Get("panel.qr_code");
            }

            if (fieldLabel != null)
            {
                fieldLabel.text = HexLocalization.Get("panel.field_content");
            }

            if (cancelButton != null)
            {
                SelleRixUgUiDialogScaffold.SetButtonLabel(cancelButton, HexLocalization.Get("panel.close"));
            }

            if (messageLabel != null)
            {
                // The message is cleared and any open overlay is closed, so a theme or language
                // change dismisses an open prompt.
                messageLabel.text = "";
            }

            if (contextOverlay != null)
            {
                contextOverlay.Hide();
            }

            UpdateDropZoneStates();
        }

        private void UpdateDropZoneStates()
        {
            bool canSave = presenter.CanSave();
            if (fieldCanvasGroup != null)
            {
                // Without anything to save, the field zone is drawn at 0.45 alpha; dragging from
                // it is still gated by CanBeginFieldDrag.
                fieldCanvasGroup.alpha = canSave ? 1f : 0.45f;
            }

            // Tree scroll height only.
            if (treeListRoot != null)
            {
                // A temporary result carrying only Root is enough for the scaffold to resize the
                // list.
                SelleRixUgUiDialogScaffold.SetInsetScrollListHeight(
                    new SelleRixUgUiDialogScaffold.InsetScrollListResult { Root = treeListRoot },
                    dialogMetrics.TreeViewportHeight);
            }
        }

        private void EnsureQrOverlay()
        {
            if (qrOverlay != null)
            {
                return;
            }

            // Parented to this transform and not to contentRoot, so content rebuilds and
            // SetManageContentVisible leave it alone.
            qrOverlay = new UserGamesQrOverlay(transform);
        }

        private void HidePanel()
        {
            // Captured before isOpen is cleared, so the closed callback fires only on a real
            // open-to-closed change.
            bool wasOpen = IsPanelOpen;
            if (inputScope != null)
            {
                inputScope.Deactivate();
            }

            if (contextOverlay != null)
            {
                contextOverlay.Hide();
            }

            if (qrOverlay != null)
            {
                qrOverlay.Hide();
            }

            isOpen = false;
            // Ends any transfer and restores scrolling and highlights before the object is
            // deactivated.
            CleanupTransfer();

            if (dragGhost != null)
            {
                dragGhost.gameObject.SetActive(false);
            }

            if (panelCanvas != null)
            {
                panelCanvas.enabled = false;
            }

            gameObject.SetActive(false);

            if (wasOpen)
            {
                // Closing a panel that was already hidden does not notify the presenter again.
                presenter.FireClosedCallback();
            }
        }

        private float GetMinimalYXRatioPercent()
        {
            // Falls back to the standard game settings when the dispatcher or its configuration is
            // not available.
            if (disp != null && disp.MyUserConf != null && disp.MyUserConf.MyGameSettings != null)
            {
                return disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent;
            }

            return Conf.GameSettings.Standard().MinimalYXRatioPercent;
        }

        private void ApplyVirtualScreenLayout()
        {
            // The size is stored first, so Update does not run this again until the screen size
            // changes.
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            // Metrics are recomputed and pushed to the overlay, the root's horizontal bounds, the
            // scroll content and the tree, and the tree is then rebuilt at the new sizes.
            dialogMetrics = DialogLayoutMetrics.Compute(GetMinimalYXRatioPercent());
            if (contextOverlay != null)
            {
                contextOverlay.SetMetrics(dialogMetrics);
            }

            if (contentRoot != null)
            {
                Util.VirtualScreenUiLayout.ApplyHorizontalBounds(contentRoot, 0f, 1f,
                    GetMinimalYXRatioPercent());
            }

            if (scrollContent != null)
            {
                SelleRixUgUiDialogScaffold.ApplyDialogMetrics(scrollContent, dialogMetrics);
            }

            if (treeListView != null)
            {
                treeListView.SetLayoutMetrics(dialogMetrics);
                RefreshTree();
            }
        }

        private void Update()
        {
            // A closed panel does no input work.
            if (!isOpen)
            {
                return;
            }

            if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
            {
                ApplyVirtualScreenLayout();
            }

            // Once a release is queued, only ghost tracking continues until LateUpdate handles the
            // release.
            if (pendingPhysicalRelease)
            {
                if (transferActive)
                {
                    MoveGhostToScreen(CurrentScreenPointer());
                }

                return;
            }

            if (!holdPointerDown && !transferActive)
            {
                return;
            }

            Vector2 currentPos = CurrentScreenPointer();

            // Polling covers releases that arrive without a pointer-end event; the release is
            // queued at the current position.
            if (UserGamesTapDragClassifier.ShouldHonorPointerEnd())
            {
                QueuePhysicalRelease(currentPos);
                return;
            }

            if (!transferActive)
            {
                // While held, the classifier uses movement and elapsed time. Scroll turns the
                // press into a scroll and stops it from ever arming, and ArmDrag arms only if
                // arming is still allowed.
                float held = Time.unscaledTime - holdStartTime;
                UserGamesPointerIntent intent =
                    UserGamesTapDragClassifier.ClassifyWhileHeld(holdDownPos, currentPos, held);
                if (intent == UserGamesPointerIntent.Scroll)
                {
                    holdScrollStarted = true;
                    holdCanArm = false;
                }
                else if (intent == UserGamesPointerIntent.ArmDrag && holdCanArm)
                {
                    ArmHoldTransfer();
                }
            }

            // A drag armed in this same frame already moves its ghost here.
            if (transferActive)
            {
                MoveGhostToScreen(currentPos);
            }
        }

        private void LateUpdate()
        {
            if (!isOpen)
            {
                return;
            }

            // A drop reported by a target is applied first, and it also clears the queued release,
            // since the drop finishes the same gesture.
            if (pendingDrop)
            {
                pendingDrop = false;
                pendingPhysicalRelease = false;
                ApplyDropNow(pendingDropTarget, pendingDropFolder);
                return;
            }

            if (!pendingPhysicalRelease)
            {
                return;
            }

            // Otherwise the queued release becomes either a drop at the release point or a tap.
            pendingPhysicalRelease = false;
            EndHoldFromPhysicalRelease(pendingReleasePos);
        }

        /// <summary>
        /// Tells which clipboard paste is waiting for an asynchronous result; only ToFolder gets
        /// its own path in OnWebClipboardPasteResult.
        /// </summary>
        private enum PendingClipboardDrop
        {
            None,
            ToField,
            ToFolder
        }
    }
}
