/*
 * Builds the main menu's UGUI at runtime on this object's overlay canvas and hides the older
 * scene-authored canvas and buttons. It turns each button into dispatcher state changes: it sets a
 * main state and game mode, activates the game controller object and deactivates the menu,
 * settings and login objects. It also drives the user games panel for saving and loading. For
 * saving, it picks which save kinds are allowed and serializes the field from one of three
 * sources: an active list session, the editor's working list buffer, or the single current game.
 * Init must run first, because nearly every handler dereferences the dispatcher it stores. After
 * that, OnEnable and Update keep the layout, labels and button states current.
 */
using System;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Главное меню игры (UGUI).
    /// Размещается на виртуальном экране (<see cref="Util.VirtualScreenUiLayout"/>).
    /// </summary>
    public class MenuControllerScript : MonoBehaviour
    {
        public const bool UserInitiatedLoadLeavesCompetition = true;

        /// <summary>
        /// Dispatcher stored by Init; the handlers read game state from it and switch scenes
        /// through it, so they throw if it was never set.
        /// </summary>
        private DispatcherScript Disp;

        /// <summary>
        /// Taken from the user config in Init; MinimalYXRatioPercent drives every layout
        /// computation and arrangeButtons calls ApplyLevelDefaults on it.
        /// </summary>
        public GameSettings gamset;
        /// <summary>
        /// Level buttons are looked up in the scene and hidden in Init; the rest are replaced by
        /// the buttons BuildUiIfNeeded creates.
        /// </summary>
        public Button NewGameButton, LevelDownButton, LevelUpButton, BackToGameButton,
                      ShowSolutionButton, CreatorPlayerButton;
        /// <summary>
        /// Created only by BuildUiIfNeeded; they stay null until the UI is built.
        /// </summary>
        private Button quitButton, aboutButton, tutorialButton;
        private AboutOverlayController aboutOverlay;
        private TutorialOverlayPresenter menuTutorialPresenter;
        /// <summary>
        /// Separate screen-space canvas under the dispatcher, drawn at sorting order 250; its
        /// full-screen root hosts the menu tutorial presenter.
        /// </summary>
        private Canvas menuOverlayCanvas;
        private RectTransform menuOverlayRoot;

        /// <summary>
        /// Created lazily by EnsureUserGamesPanel and reused for every later save, load or confirm
        /// request.
        /// </summary>
        public UserGamesTreePanelController userGamesPanel;

        private const string ContentRootName = "VirtualScreenMenuContent";

        private Canvas menuCanvas;
        private RectTransform contentRoot;
        private RectTransform scrollContent;
        /// <summary>
        /// Guards BuildUiIfNeeded, so the Init and OnEnable paths both call it without creating a
        /// second set of buttons.
        /// </summary>
        private bool uiBuilt;
        private Transform menuPanelTransform;
        /// <summary>
        /// Last screen size the layout was applied for; Update compares against it and the pair to
        /// re-layout only on change.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;
        private TextMeshProUGUI menuTitleLabel;

        /// <summary>
        /// The order matters: the legacy UI is hidden before the runtime buttons exist, the UI is
        /// built before labels are set, and overlays are created under the dispatcher transform,
        /// which needs Disp. Buttons are then labelled and their states arranged before the first
        /// layout pass.
        /// </summary>
        public void Init(DispatcherScript argDisp)
        {
            Disp = argDisp;
            gamset = Disp.MyUserConf.MyGameSettings;

            var legacyLdGo = HierarchyUtil.FindByNameInHierarchy(gameObject, "B_LevelDown");
            var legacyLuGo = HierarchyUtil.FindByNameInHierarchy(gameObject, "B_LevelUp");
            // The legacy level buttons stay referenced even though they are deactivated just
            // below.
            LevelDownButton = legacyLdGo != null ? legacyLdGo.GetComponent<Button>() : null;
            LevelUpButton = legacyLuGo != null ? legacyLuGo.GetComponent<Button>() : null;
            if (legacyLdGo != null) legacyLdGo.SetActive(false);
            if (legacyLuGo != null) legacyLuGo.SetActive(false);

            HideLegacySceneUi();
            // Paired with the unsubscribe in OnDestroy, so a destroyed menu no longer receives
            // theme changes.
            SelleRixUiStyleProvider.ThemeChanged += OnThemeChanged;
            BuildUiIfNeeded();
            EnsureMenuOverlays();
            ApplyLocalizedMenuLabels();
            arrangeButtons();
            ApplyVirtualScreenMenuLayout();
        }

        /// <summary>
        /// Every label comes from HexLocalization, so calling this again after a language change
        /// relabels the menu in place. The creator/player button is labelled separately in
        /// arrangeButtons, because its text depends on the game mode.
        /// </summary>
        public void ApplyLocalizedMenuLabels()
        {
            if (menuTitleLabel != null)
                menuTitleLabel.text = HexLocalization.Get("menu.title");
            SelleRixUgUiDialogScaffold.SetButtonLabel(NewGameButton, HexLocalization.Get("menu.new_game"));
            SelleRixUgUiDialogScaffold.SetButtonLabel(BackToGameButton, HexLocalization.Get("menu.back_to_game"));
            SelleRixUgUiDialogScaffold.SetButtonLabel(ShowSolutionButton, HexLocalization.Get("menu.show_solution"));
            SelleRixUgUiDialogScaffold.SetButtonLabel(tutorialButton, HexLocalization.Get("menu.tutorial"));
            SelleRixUgUiDialogScaffold.SetButtonLabel(aboutButton, HexLocalization.Get("menu.about"));
            SelleRixUgUiDialogScaffold.SetButtonLabel(quitButton, HexLocalization.Get("menu.quit"));
            aboutOverlay?.RefreshLocalizedLabels();
        }

        /// <summary>
        /// ApplyVirtualScreenMenuLayout records the new size, so a resize from 1080x1920 to
        /// 1920x1080 triggers exactly one re-layout, and later frames return early.
        /// </summary>
        private void Update()
        {
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight)
                return;
            ApplyVirtualScreenMenuLayout();
        }

        /// <summary>
        /// Creates the scroll area, the title and seven action buttons under a panel root on this
        /// object's canvas, all sharing one input scope and one set of layout metrics.
        /// </summary>
        private void BuildUiIfNeeded()
        {
            if (uiBuilt)
                return;

            // EnsureOverlayCanvas is called first so that GetComponent<Canvas> on the next line
            // finds a canvas to parent the panel root to.
            SelleRixUgUiDialogScaffold.EnsureOverlayCanvas(this, 100);
            menuCanvas = GetComponent<Canvas>();
            contentRoot = SelleRixUgUiDialogScaffold.CreatePanelRoot(menuCanvas.transform, ContentRootName);
            inputScope = SelleRixUgUiDialogScaffold.EnsureInputScope(contentRoot);
            // The cancel input in this scope acts like the Back to game button.
            inputScope.SetCancelAction(BackToGame);

            dialogMetrics = DialogLayoutMetrics.Compute(gamset.MinimalYXRatioPercent);
            var scroll = SelleRixUgUiDialogScaffold.CreateScrollArea(
                contentRoot,
                dialogMetrics,
                "MenuScroll",
                true,
                inputScope);
            scrollContent = scroll.Content;

            // Title text starts empty; ApplyLocalizedMenuLabels fills it in after the build.
            menuTitleLabel = SelleRixUgUiDialogScaffold.CreateTitle(
                scrollContent,
                "MenuTitle",
                "",
                dialogMetrics);

            NewGameButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent, "B_NewGame",
                NewGame, dialogMetrics, inputScope);

            BackToGameButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent, "B_BackToGame",
                BackToGame, dialogMetrics, inputScope);

            ShowSolutionButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent, "B_ShowSolution",
                ShowSolution, dialogMetrics, inputScope);

            CreatorPlayerButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent, "B_CreatorPlayer",
                ToCreatorPlayer, dialogMetrics, inputScope);

            tutorialButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent, "B_Tutorial",
                OnTutorialClicked, dialogMetrics, inputScope);

            aboutButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent, "B_About",
                OnAboutClicked, dialogMetrics, inputScope);

            quitButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent, "B_Quit",
                OnQuitClicked, dialogMetrics, inputScope);

            // The initial focus in the input scope goes to New game.
            inputScope.SetFirstFocus(NewGameButton);

            // The old MenuPanel sprite is hidden but its transform is kept, so
            // ApplyVirtualScreenMenuLayout can still fit it to the virtual screen.
            if (menuPanelTransform == null)
            {
                var panelGo = HierarchyUtil.FindByNameInHierarchy(gameObject, "MenuPanel");
                if (panelGo != null)
                {
                    menuPanelTransform = panelGo.transform;
                    var panelRenderer = menuPanelTransform.GetComponent<SpriteRenderer>();
                    if (panelRenderer != null)
                        panelRenderer.enabled = false;
                }
            }

            uiBuilt = true;
        }

        /// <summary>
        /// Runs before BuildUiIfNeeded in Init. The runtime buttons reuse names such as B_NewGame
        /// under this same GameObject, so this order keeps the name lookups from reaching the new
        /// buttons.
        /// </summary>
        private void HideLegacySceneUi()
        {
            var legacyCanvas = HierarchyUtil.FindByNameInHierarchy(gameObject, "Canvas");
            if (legacyCanvas != null)
                legacyCanvas.SetActive(false);

            // Each name is looked up separately; a name that is not present in the hierarchy is
            // simply skipped.
            foreach (var legacyName in new[]
                     {
                         "B_NewGame", "B_LoadGame", "B_BackToGame",
                         "B_CreatorPlayer", "B_SaveGame", "B_ManageGames",
                         "B_About", "B_Tutorial", "B_Quit"
                     })
            {
                var go = HierarchyUtil.FindByNameInHierarchy(gameObject, legacyName);
                if (go != null)
                    go.SetActive(false);
            }
        }

        /// <summary>
        /// The size is recorded before anything else, so Update stops firing even when contentRoot
        /// or gamset is still missing.
        /// </summary>
        private void ApplyVirtualScreenMenuLayout()
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            if (contentRoot != null && gamset != null)
            {
                // Metrics are recomputed from the aspect setting each time and pushed to the
                // scroll content, so the button and title sizing follows the new screen.
                dialogMetrics = DialogLayoutMetrics.Compute(gamset.MinimalYXRatioPercent);
                VirtualScreenUiLayout.ApplyHorizontalBounds(
                    contentRoot, 0f, 1f, gamset.MinimalYXRatioPercent);
                if (scrollContent != null)
                    SelleRixUgUiDialogScaffold.ApplyDialogMetrics(scrollContent, dialogMetrics);
            }

            if (menuPanelTransform != null)
            {
                VirtualScreenWorldLayout.FitSpriteToVirtualScreen(
                    menuPanelTransform, gamset.MinimalYXRatioPercent);
            }
        }

        /// <summary>
        /// Each part is created only while its reference is null, so repeated calls are harmless.
        /// The canvas block must come first, because the tutorial presenter is built on
        /// menuOverlayRoot.
        /// </summary>
        private void EnsureMenuOverlays()
        {
            if (menuOverlayCanvas == null)
            {
                var overlaysGo = new GameObject("MenuOverlays");
                overlaysGo.transform.SetParent(Disp.transform, false);
                menuOverlayCanvas = overlaysGo.AddComponent<Canvas>();
                menuOverlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                menuOverlayCanvas.sortingOrder = 250;
                var scaler = overlaysGo.AddComponent<CanvasScaler>();
                // Scales against a 1080x1920 portrait reference; a match of 0.5 weighs width and
                // height equally.
                scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                scaler.referenceResolution = new Vector2(1080f, 1920f);
                scaler.matchWidthOrHeight = 0.5f;
                overlaysGo.AddComponent<GraphicRaycaster>();

                var rootGo = new GameObject("MenuOverlayRoot", typeof(RectTransform));
                menuOverlayRoot = rootGo.GetComponent<RectTransform>();
                menuOverlayRoot.SetParent(overlaysGo.transform, false);
                // Zero anchors-to-one and zero offsets stretch the root over the whole overlay
                // canvas.
                menuOverlayRoot.anchorMin = Vector2.zero;
                menuOverlayRoot.anchorMax = Vector2.one;
                menuOverlayRoot.offsetMin = Vector2.zero;
                menuOverlayRoot.offsetMax = Vector2.zero;
            }

            if (aboutOverlay == null)
            {
                // The about overlay gets its own GameObject under the dispatcher and builds itself
                // against the dispatcher transform.
                var aboutGo = new GameObject("AboutOverlay");
                aboutGo.transform.SetParent(Disp.transform, false);
                aboutOverlay = aboutGo.AddComponent<AboutOverlayController>();
                aboutOverlay.EnsureBuilt(Disp.transform);
            }

            if (menuTutorialPresenter == null)
            {
                menuTutorialPresenter = new TutorialOverlayPresenter(menuOverlayRoot);
                menuTutorialPresenter.EnsureBuilt();
            }
        }

        private void OnAboutClicked()
        {
            aboutOverlay?.Show();
        }

        /// <summary>
        /// Closes the panel and aborts any running tutorial first. The tutorial name is stored
        /// before the mode switch and activation, so it is in place when the game controller starts
        /// the tutorial.
        /// </summary>
        private void OnTutorialClicked()
        {
            CloseUserGamesPanelIfOpen();
            StopTutorialIfRunning();
            Disp.PendingTutorialName = "START";
            Disp.GameAudioSCR?.StopSfx();
            Disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Tutorial);
            Disp.GameControllerGO.SetActive(true);
            Disp.MenuControllerGO.SetActive(false);
            Disp.SettingsControllerGO.SetActive(false);
            Disp.LoginProfileControllerGO.SetActive(false);
        }

        private void OnQuitClicked()
        {
            Disp.RequestQuit();
        }

        /// <summary>
        /// Called from Init and OnEnable, so button states reflect the dispatcher state each time
        /// the menu appears. Back to game is interactable only while a game is in progress
        /// (MainState InGame).
        /// </summary>
        public void arrangeButtons()
        {
            gamset.ApplyLevelDefaults();
            Disp.UpperMenuControllerSCR?.RefreshLevelInfo();

            if (Disp.MainState == MainStateType.InGame)
                BackToGameButton.interactable = true;
            else
                BackToGameButton.interactable = false;

            if (ShowSolutionButton != null)
                ShowSolutionButton.interactable = EvaluateCanShowSolution();

            // The same button toggles direction: in the editor it reads to player, otherwise to
            // creator, matching what ToCreatorPlayer does.
            if (Disp.GameMode == GameModeType.Hexcreator)
                SelleRixUgUiDialogScaffold.SetButtonLabel(CreatorPlayerButton, HexLocalization.Get("menu.to_player"));
            else
                SelleRixUgUiDialogScaffold.SetButtonLabel(CreatorPlayerButton, HexLocalization.Get("menu.to_creator"));
        }

        /// <summary>В «ручной игре» (hexplayer + рандомная игра): оппонент или просмотр алгоритмического решения.
        /// В редакторе (creator) кнопкой не пользуемся.</summary>
        public static bool CanShowSolution(
            GameModeType gameMode,
            FieldSessionMode sessionMode,
            MainStateType mainState,
            bool hasSolution,
            bool showSolutionMode)
        {
            // All five inputs must line up. For example, Hexplayer with GeneratedPlay while InGame
            // and with a solution returns true; the same inputs while already showing the solution
            // return false.
            if (showSolutionMode) return false;
            if (gameMode != GameModeType.Hexplayer) return false;
            if (sessionMode != FieldSessionMode.GeneratedPlay) return false;
            if (mainState != MainStateType.InGame) return false;
            return hasSolution;
        }

        /// <summary>
        /// A solution counts only if sol is non-null and non-empty. When no game controller exists,
        /// the session mode falls back to OwnPlay, which makes CanShowSolution return false.
        /// </summary>
        private bool EvaluateCanShowSolution()
        {
            var gl = Disp?.GameControllerSCR?.MyGameLogic;
            var game = gl?.CurrentGame;
            bool hasSolution = game?.sol != null && game.sol.Length > 0;
            var sessionMode = Disp?.GameControllerSCR?.CurrentFieldSessionMode
                              ?? FieldSessionMode.OwnPlay;
            return CanShowSolution(
                Disp.GameMode,
                sessionMode,
                Disp.MainState,
                hasSolution,
                gl != null && gl.IsShowSolutionMode);
        }

        /// <summary>
        /// Checks the same rule again as the button's interactable state, so a direct call does
        /// nothing when it does not hold.
        /// </summary>
        public void ShowSolution()
        {
            if (!EvaluateCanShowSolution()) return;
            var gl = Disp.GameControllerSCR?.MyGameLogic;
            if (gl == null) return;

            gl.EnterShowSolutionMode();
            CloseUserGamesPanelIfOpen();
            Disp.GameControllerGO.SetActive(true);
            Disp.MenuControllerGO.SetActive(false);
            Disp.SettingsControllerGO.SetActive(false);
            Disp.LoginProfileControllerGO.SetActive(false);
        }

        /// <summary>
        /// The editor can always save. The player can save only in InGame or OuterGame, and only
        /// when the current game has a target or the field holds state cells.
        /// </summary>
        private bool CanSaveCurrentGame()
        {
            if (Disp.GameMode == GameModeType.Hexcreator)
                return true;
            if (Disp.GameMode == GameModeType.Hexplayer
                && AllowsHexplayerSave(Disp.MainState))
            {
                var gl = Disp.GameControllerSCR?.MyGameLogic;
                var game = gl?.CurrentGame;
                return game != null
                       && (game.TargetExists()
                           || (gl != null && gl.HasStateCellsOnField()));
            }
            return false;
        }

        public static bool AllowsHexplayerSave(MainStateType mainState)
        {
            return mainState == MainStateType.InGame
                   || mainState == MainStateType.OuterGame;
        }

        /// <summary>Default radio in save dialog: final answer when solved, else config only.</summary>
        public static GameSaveKind DefaultSaveKind(
            MainStateType mainState,
            bool hasValidSolutionOnField)
        {
            if (mainState == MainStateType.OuterGame || hasValidSolutionOnField)
                return GameSaveKind.WithSolution;
            return GameSaveKind.TaskOnly;
        }

        /// <summary>
        /// All three kinds are offered; the two predicates differ only in whether they judge the
        /// whole list or the current game alone.
        /// </summary>
        private SaveGameOptions BuildSaveGameOptions(GameLogic gl)
        {
            bool hasSolutionOnField = gl != null && gl.HasCompleteSolutionOnField();
            return new SaveGameOptions
            {
                showTaskOnly = true,
                showWithSolution = true,
                showWithState = true,
                defaultKind = DefaultSaveKind(Disp.MainState, hasSolutionOnField),
                canSelect = kind => CanSelectSaveKind(kind, wholeList: true),
                canSelectCurrentGame = kind => CanSelectSaveKind(kind, wholeList: false),
            };
        }

        /// <summary>
        /// Without game logic only TaskOnly is selectable. TaskOnly is always allowed otherwise.
        /// When no list exists or the list has one game, the field decides. For example, a
        /// five-game list at index 2 is judged through the list helpers instead.
        /// </summary>
        private bool CanSelectSaveKind(GameSaveKind kind, bool wholeList)
        {
            var gl = Disp.GameControllerSCR?.MyGameLogic;
            if (gl == null)
                return kind == GameSaveKind.TaskOnly;

            if (kind == GameSaveKind.TaskOnly)
                return true;

            bool hasSolutionOnField = gl.HasCompleteSolutionOnField();
            bool hasStateOnField = gl.HasStateCellsOnField();

            // ResolveActiveListCountForSave returns 0 when there is no list, which sends the check
            // down this single-game branch.
            if (!wholeList || ResolveActiveListCountForSave() <= 1)
            {
                if (kind == GameSaveKind.WithSolution)
                    return hasSolutionOnField;
                // WithState is delegated to the single-game helper; any other kind not handled
                // above is allowed.
                return kind != GameSaveKind.WithState
                       || GameSaveKindSupport.CanSelectStateForSingleGame(
                           hasSolutionOnField, hasStateOnField);
            }

            var list = ResolveActiveListForSaveKind();
            int index = ResolveActiveListIndex();
            if (kind == GameSaveKind.WithSolution)
                return GameSaveKindSupport.CanSelectSolutionForWholeList(
                    list, index, hasSolutionOnField);

            return kind != GameSaveKind.WithState
                   || GameSaveKindSupport.CanSelectStateForWholeList(
                       list, index, hasSolutionOnField, hasStateOnField);
        }

        /// <summary>
        /// The three resolvers share one precedence: an active list session first, then the
        /// editor's working buffer, else none (null, 0 or -1).
        /// </summary>
        private GameList ResolveActiveListForSaveKind()
        {
            var session = Disp?.GameListSessionSCR;
            if (session != null && session.IsActive)
                return session.List;
            if (Disp?.GameMode == GameModeType.Hexcreator)
                return Disp.GameListWorking?.List;
            return null;
        }

        private int ResolveActiveListCountForSave()
        {
            var session = Disp?.GameListSessionSCR;
            if (session != null && session.IsActive)
                return session.GamesTotal;
            if (Disp?.GameMode == GameModeType.Hexcreator && Disp.GameListWorking != null)
                return Disp.GameListWorking.Count;
            return 0;
        }

        private int ResolveActiveListIndex()
        {
            var session = Disp?.GameListSessionSCR;
            if (session != null && session.IsActive)
                return session.CurrentIndex;
            if (Disp?.GameMode == GameModeType.Hexcreator && Disp.GameListWorking != null)
                return Disp.GameListWorking.SelectedIndex;
            return -1;
        }

        /// <summary>
        /// Returns null whenever the requested kind cannot be produced, which the panel receives in
        /// place of text. Three sources are tried in order: an active list session, the editor
        /// working buffer, then the plain current game.
        /// </summary>
        private string SerializeGameForSave(
            GameSaveKind kind, GameLogic gl, string msg, bool currentGameOnly = false)
        {
            if (gl == null)
                return null;

            var share = Disp.MyUserConf.MyGameSettings.ShareFormat;
            var session = Disp.GameListSessionSCR;
            if (session != null && session.IsActive)
            {
                if (currentGameOnly)
                {
                    var game = session.CaptureCurrentGameForSave(gl, kind, msg);
                    if (game == null)
                        return null;
                    // State cells are passed to the serializer only for WithState saves.
                    int[][] stCell = kind == GameSaveKind.WithState ? game.st : null;
                    return GameRecordIo.Serialize(game, kind, stCell, msg, share);
                }
                var list = session.CaptureListForSave(gl, kind, msg);
                if (list == null)
                    return null;
                return GameRecordIo.SerializeList(list, share);
            }

            if (Disp.GameMode == GameModeType.Hexcreator)
            {
                // Field edits are synced into the current game and written back as the buffer's
                // selected entry before anything is serialized, so both a single-game save and a
                // whole-list save include them.
                if (Disp.GameListWorking == null)
                    Disp.GameListWorking = new GameListWorkingBuffer();
                Disp.GameListWorking.EnsureStarted();
                gl.SyncGameFromPlayField();
                // Solution or state is captured into the game only for those kinds, so a TaskOnly
                // save does not pull field contents into it.
                if (kind == GameSaveKind.WithSolution || kind == GameSaveKind.WithState)
                    gl.CaptureSolutionOrStateIntoCurrentGame();
                var working = gl.CurrentGame;
                if (working == null)
                    return null;
                Disp.GameListWorking.ReplaceSelected(working);

                if (currentGameOnly)
                {
                    var single = new Game(working);
                    // A single game saved WithSolution must carry a solution, and one saved
                    // WithState must pass the same state rule used when the kind is offered.
                    if (kind == GameSaveKind.WithSolution && !GameSaveKindSupport.HasSolution(single))
                        return null;
                    if (kind == GameSaveKind.WithState
                        && !GameSaveKindSupport.CanSelectStateForSingleGame(
                            GameSaveKindSupport.HasSolution(single),
                            GameSaveKindSupport.HasState(single)))
                        return null;
                    single.ApplyLoadSaveKind(kind);
                    // The message is clamped by GameMessage before it is stored on the game.
                    if (!string.IsNullOrEmpty(msg))
                        single.msg = GameMessage.Clamp(msg);
                    int[][] stCell = kind == GameSaveKind.WithState ? single.st : null;
                    return GameRecordIo.Serialize(single, kind, stCell, msg, share);
                }

                // The whole-list path requires a solved list for WithSolution, and for WithState
                // an unsolved list that shows progress.
                var wholeList = Disp.GameListWorking.BuildForSave(null, msg);
                if (wholeList == null)
                    return null;
                // Одна игра в списке = «вся игра».
                if (kind == GameSaveKind.WithSolution && !wholeList.IsSolved)
                    return null;
                if (kind == GameSaveKind.WithState)
                {
                    if (wholeList.IsSolved || !GameSaveKindSupport.HasProgress(wholeList))
                        return null;
                }
                wholeList.ApplyLoadSaveKind(kind);
                return GameRecordIo.SerializeList(wholeList, share);
            }

            var game1 = gl.CurrentGame;
            if (game1 == null)
                return null;

            // CheckSolutionAndWriteToGame must succeed for a WithSolution save; the current game
            // is read again afterwards so the serialized game is the one that method leaves.
            if (kind == GameSaveKind.WithSolution)
            {
                if (!gl.CheckSolutionAndWriteToGame())
                    return null;
                game1 = gl.CurrentGame;
            }

            int[][] st = null;
            // A state save is refused when the field already holds a complete solution or has no
            // state cells.
            if (kind == GameSaveKind.WithState)
            {
                if (gl.HasCompleteSolutionOnField())
                    return null;

                st = gl.CollectStateCellsFromPlayField();
                if (st == null || st.Length == 0)
                    return null;
                game1 = gl.CurrentGame;
            }

            return GameRecordIo.Serialize(game1, kind, st, msg, share);
        }

        /// <summary>
        /// Created once under the dispatcher and initialized with it; later calls return the
        /// existing panel.
        /// </summary>
        private void EnsureUserGamesPanel()
        {
            if (userGamesPanel != null) return;
            var go = new GameObject("UserGamesTreePanel");
            go.transform.SetParent(Disp.transform, false);
            userGamesPanel = go.AddComponent<UserGamesTreePanelController>();
            userGamesPanel.Init(Disp);
        }

        /// <summary>
        /// Before the dialog opens, a field solution is written into the game only in OuterGame or
        /// when the field is completely solved. The suggested file name is a local timestamp in
        /// yyyyMMdd_HHmmss form.
        /// </summary>
        public void ManageGames()
        {
            EnsureUserGamesPanel();
            var gl = Disp.GameControllerSCR?.MyGameLogic;

            if (CanSaveCurrentGame() && gl != null && gl.CurrentGame != null)
            {
                // Перед открытием диалога сохранения подтягиваем достоверное
                // решение на поле (в том числе в ручной игре/редакторе), не перезаписывая известное
                // стартовое решение. В outer-mode всегда перезаписываем как верное.
                if (Disp.MainState == MainStateType.OuterGame || gl.HasCompleteSolutionOnField())
                    gl.CheckSolutionAndWriteToGame();
            }

            string suggestedStamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string listMsg = null;
            // In the editor a non-empty list message takes priority; otherwise the current game's
            // message, possibly null, pre-fills the dialog.
            if (Disp.GameMode == GameModeType.Hexcreator
                && Disp.GameListWorking?.List != null
                && !string.IsNullOrEmpty(Disp.GameListWorking.List.msg))
            {
                listMsg = Disp.GameListWorking.List.msg;
            }
            else
            {
                listMsg = gl?.CurrentGame?.msg;
            }

            var saveOptions = BuildSaveGameOptions(gl);

            userGamesPanel.Open(
                onLoaded: OnGameLoadedFromPanel,
                jsonProvider: (kind, msg, currentGameOnly) =>
                {
                    // The provider re-checks saveability and re-reads the game logic at save time,
                    // since the field can change while the panel is open.
                    if (!CanSaveCurrentGame()) return null;
                    var currentGl = Disp.GameControllerSCR?.MyGameLogic;
                    return SerializeGameForSave(kind, currentGl, msg, currentGameOnly);
                },
                options: saveOptions,
                defaultName: suggestedStamp,
                initialMsg: listMsg,
                onSaved: _ => { },
                onClosed: null,
                canSaveCurrentField: CanSaveCurrentGame,
                onListLoaded: OnGameListLoadedFromPanel);
        }

        /// <summary>Редактор: подтверждение поддера «удалить» в буфере открытого списка.</summary>

        public void ConfirmRemoveWorkingListGame(string message, Action onConfirmed)
        {
            if (onConfirmed == null) return;
            EnsureUserGamesPanel();
            userGamesPanel.RequestConfirm(
                string.IsNullOrEmpty(message) ? HexLocalization.Get("gamelist.confirm_remove_game") : message,
                onConfirmed);
        }


        /// <summary>Режим «показ решения»: сверка с эталоном и сохранение
        /// с решением; стартовое решение перезаписывается.</summary>
        public void SaveCurrentGameWithSolution()
        {
            var gl = Disp.GameControllerSCR?.MyGameLogic;
            if (gl == null) return;

            var game = gl.CurrentGame;
            if (game == null) return;

            // The field is checked and written into the game before the dialog opens, as the
            // summary describes.
            gl.CheckSolutionAndWriteToGame();

            EnsureUserGamesPanel();
            string suggested = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            string listMsg = null;
            // An active list session's display message is preferred; otherwise the game's own
            // message is shown.
            var session = Disp.GameListSessionSCR;
            if (session != null && session.IsActive
                && !string.IsNullOrEmpty(session.ListMessageForDisplay()))
                listMsg = session.ListMessageForDisplay();
            else
                listMsg = game.msg;

            // The provider ignores the kind passed to it and always serializes WithSolution with
            // the game logic captured above. Closing the panel leaves the end-of-game screen for
            // the main menu.
            userGamesPanel.Open(
                onLoaded: OnGameLoadedFromPanel,
                jsonProvider: (kind, msg, currentGameOnly) =>
                    SerializeGameForSave(GameSaveKind.WithSolution,
                        gl, msg, currentGameOnly),
                options: SaveGameOptions.ForcedKind(GameSaveKind.WithSolution),
                defaultName: suggested,
                initialMsg: listMsg,
                onSaved: _ => { },
                onClosed: GoToMainMenuFromEndOfGame,
                canSaveCurrentField: () => true,
                onListLoaded: null);
        }

        /// <summary>
        /// Dismisses the end-of-game UI and makes the menu the only active controller.
        /// </summary>
        private void GoToMainMenuFromEndOfGame()
        {
            Disp.DismissEndOfGameUi();
            Disp.GameControllerGO.SetActive(false);
            Disp.MenuControllerGO.SetActive(true);
            Disp.SettingsControllerGO.SetActive(false);
            Disp.LoginProfileControllerGO.SetActive(false);
        }

        /// <summary>
        /// Null loads are ignored. The load mode comes from ResolveLoadGameMode: the editor stays
        /// in the editor, and any other mode becomes Hexplayer.
        /// </summary>
        private void OnGameLoadedFromPanel(Game loaded, string path)
        {
            if (loaded == null) return;

            CloseUserGamesPanelIfOpen();
            StopTutorialIfRunning();
            GameModeType loadMode = ResolveLoadGameMode(Disp.GameMode);

            // A solution is stripped only when the show-solution check is false. Once stripped,
            // HasSolution is false, so the flag computed next gives the same answer as before the
            // strip.
            ApplyLoadedGameForPlayMode(loadMode, loaded);

            Disp.PendingEnterShowSolutionMode =
                ShouldEnterShowSolutionAfterLoad(loadMode, loaded);

            Disp.GameAudioSCR?.StopSfx();
            // Any competition or list session is cleared, so a loaded file becomes a standalone
            // user session.
            LeaveCompetitionForUserSession();

            // Редактор: та же модель «список + буфер», что у новой игры в хексклеткере.
            if (loadMode == GameModeType.Hexcreator)
            {
                // The loaded game becomes the selected entry of the editor buffer, creating and
                // starting the buffer if it is missing.
                if (Disp.GameListWorking == null)
                    Disp.GameListWorking = new GameListWorkingBuffer();
                Disp.GameListWorking.EnsureStarted();
                Disp.GameListWorking.ReplaceSelected(new Game(loaded));
                // «Собираю список» — как после «Новой игры» в хексклеткере.
                AwardsBarController.SyncListMessage(Disp);
            }

            // The loaded game is handed over as a pending preset before the mode switch, and the
            // game controller is then activated.
            Disp.PendingPresetGame = loaded;
            Disp.SetMainStateGameMode(MainStateType.NewGame, loadMode);
            Disp.GameControllerGO.SetActive(true);
            Disp.MenuControllerGO.SetActive(false);
            Disp.SettingsControllerGO.SetActive(false);
            Disp.LoginProfileControllerGO.SetActive(false);
        }

        /// <summary>Список из файла (hcl / json-list) без показа в панели:
        /// старт прямо с первой игры.</summary>
        private void OnGameListLoadedFromPanel(GameList list, string path)
        {
            if (list == null || list.Count == 0) return;
            CloseUserGamesPanelIfOpen();

            // Редактор: список заполняет буфер и строку сообщения,
            // переход на поле — кнопка «версия игры».
            if (Disp.GameMode == GameModeType.Hexcreator)
            {
                LoadGameListIntoWorkingBuffer(list, path);
                return;
            }

            StartGameListPlay(list, path);
        }

        /// <summary>
        /// Режим, в который переходит кнопка «играть» в окне загрузки:
        /// hexcreator остаётся в редакторе, иначе — ручная игра.
        /// </summary>
        public static GameModeType ResolveLoadGameMode(GameModeType currentMode)
        {
            return currentMode == GameModeType.Hexcreator
                ? GameModeType.Hexcreator
                : GameModeType.Hexplayer;
        }

        /// <summary>Игру с эталонным решением (без решения на поле) грузим
        /// сразу в режим показа решения: сразу видно, как расставить
        /// фигуры. Только ручная игра (hexplayer) — состояние и решение
        /// в загрузке/редакторе это не трогает.</summary>
        public static bool ShouldEnterShowSolutionAfterLoad(GameModeType loadMode, Game loaded)
        {
            // Example: a player load holding a solution and no state enters show-solution mode;
            // the same game with state does not.
            return loadMode == GameModeType.Hexplayer
                   && GameSaveKindSupport.HasSolution(loaded)
                   && !GameSaveKindSupport.HasState(loaded);
        }

        /// <summary>Приоритеты для ручной игры: state → показ решения →
        /// область стартового preset → полное решение в редакторе.</summary>
        public static ReceivedBoardAction ResolveReceivedBoardAction(
            GameModeType mode,
            Game game,
            bool receivedPreset,
            bool requestShowSolution)
        {
            bool hasState = GameSaveKindSupport.HasState(game);
            bool hasSolution = GameSaveKindSupport.HasSolution(game);

            if (mode == GameModeType.Hexplayer && hasSolution && requestShowSolution)
                return ReceivedBoardAction.ShowSolutionReadOnly;

            if (hasState)
                return ReceivedBoardAction.ApplyState;

            if (hasSolution && mode == GameModeType.Hexplayer && receivedPreset)
                return ReceivedBoardAction.ShowSolutionReadOnly;

            if (hasSolution && mode == GameModeType.Hexcreator)
                return ReceivedBoardAction.ApplySolutionEditable;

            return ReceivedBoardAction.None;
        }

        /// <summary>Загрузка с классификацией полей: state и solution independent;
        /// для hexplayer в boardLogic попадают только стартовые клетки solution.</summary>
        public static void ApplyLoadedGameForPlayMode(GameModeType loadMode, Game loaded)
        {
            // Changes the passed game itself; Hexcreator loads and show-solution loads are left
            // untouched.
            if (loaded == null) return;

            if (ShouldEnterShowSolutionAfterLoad(loadMode, loaded))
                return;

            if (loadMode == GameModeType.Hexplayer)
                loaded.StripSolution();
        }

        /// <summary>
        /// Clears both sessions and then starts a UI refresh on Disp. A coroutine started on this
        /// component would stop if its GameObject were deactivated.
        /// </summary>
        private void LeaveCompetitionForUserSession()
        {
            Disp.CompetitionSessionSCR?.Clear();
            Disp.GameListSessionSCR?.Clear();
            Disp.StartCoroutine(Disp.RefreshCompetitionUiRoutine());
        }

        /// <summary>Ручная игра по списку: первая игра из файла/собранного списка.</summary>
        public void StartGameListPlay(GameList list, string path = null)
        {
            if (list == null || list.Count == 0) return;
            StopTutorialIfRunning();
            Disp.GameAudioSCR?.StopSfx();
            LeaveCompetitionForUserSession();
            if (Disp.GameListSessionSCR == null)
            {
                Disp.GameListSessionSCR = Disp.gameObject
                    .AddComponent<GameListSessionController>();
                Disp.GameListSessionSCR.Init(Disp);
            }
            Disp.GameListSessionSCR.Begin(list, path);
            Disp.GameControllerGO.SetActive(true);
            Disp.MenuControllerGO.SetActive(false);
            Disp.SettingsControllerGO.SetActive(false);
            Disp.LoginProfileControllerGO.SetActive(false);
        }

        /// <summary>Редактор: загрузить HCL в буфер создания (строка сообщения и «собранный список»).</summary>
        public void LoadGameListIntoWorkingBuffer(GameList list, string path = null)
        {
            if (list == null) return;
            if (Disp.GameListWorking == null)
                Disp.GameListWorking = new GameListWorkingBuffer();
            Disp.GameListWorking.Load(list, path);
            AwardsBarController.SyncListMessage(Disp);
            var game = Disp.GameListWorking.GetSelected();
            if (game != null)
                OnGameLoadedFromPanel(new Game(game), path);
        }

        /// <summary>
        /// Also the input scope's cancel action; it switches back without changing any mode or
        /// state.
        /// </summary>
        public void BackToGame()
        {
            CloseUserGamesPanelIfOpen();
            Disp.GameControllerGO.SetActive(true);
            Disp.MenuControllerGO.SetActive(false);
            Disp.SettingsControllerGO.SetActive(false);
            Disp.LoginProfileControllerGO.SetActive(false);
        }

        private void CloseUserGamesPanelIfOpen()
        {
            userGamesPanel?.ClosePanel();
        }

        private void StopTutorialIfRunning()
        {
            Disp?.AbortTutorialSession(markCompleted: false);
        }

        /// <summary>
        /// Toggles between the editor and the player. Leaving the editor clears the list session;
        /// entering it starts an empty working list. BackToGame then shows the field.
        /// </summary>
        public void ToCreatorPlayer()
        {
            StopTutorialIfRunning();
            if (Disp.GameMode == GameModeType.Hexcreator)
            {
                Disp.GameListSessionSCR?.Clear();
                Disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);
            }
            else
            {
                StartFreshEditorSession();
                Disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexcreator);
            }

            BackToGame();
        }

        /// <summary>
        /// Clears panels, the tutorial, end-of-game UI, sound and sessions before choosing the
        /// mode, so the new game starts without leftovers from the previous one.
        /// </summary>
        public void NewGame()
        {
            CloseUserGamesPanelIfOpen();
            StopTutorialIfRunning();
            Disp.DismissEndOfGameUi();
            Disp.GameAudioSCR?.StopSfx();
            LeaveCompetitionForUserSession();

            // В hexcreator кнопкой «Новая игра» пользуются как «новое сс» (N) —
            // уйти на неразгаданную коробочку. На ручной игре не сказывается:
            // там пустого списка нет, генерится одна игра.
            GameModeType newGameMode = ResolveNewGameMode(Disp.GameMode);
            if (newGameMode == GameModeType.Hexcreator)
                StartFreshEditorSession();
            else
            {
                // For the player, any pending preset or show-solution request is dropped.
                Disp.GameListSessionSCR?.Clear();
                Disp.PendingPresetGame = null;
                Disp.PendingEnterShowSolutionMode = false;
            }

            Disp.SetMainStateGameMode(MainStateType.NewGame, newGameMode);
            Disp.GameControllerGO.SetActive(true);
            Disp.MenuControllerGO.SetActive(false);
            Disp.SettingsControllerGO.SetActive(false);
            Disp.LoginProfileControllerGO.SetActive(false);
        }

        /// <summary>
        /// В hexcreator «Новая игра» начинает новый список с триггерной строкой,
        /// в hexplayer остаётся ручной игрой (без смены режима).
        /// </summary>
        public static GameModeType ResolveNewGameMode(GameModeType currentMode)
        {
            return currentMode == GameModeType.Hexcreator
                ? GameModeType.Hexcreator
                : GameModeType.Hexplayer;
        }

        /// <summary>Редактор: список из триггера (машинка «сырые» → «собранный список»).</summary>
        public void StartFreshEditorSession()
        {
            if (Disp.GameListWorking == null)
                Disp.GameListWorking = new GameListWorkingBuffer();
            Disp.GameListWorking.Clear();
            Disp.GameListWorking.EnsureStarted();
            Disp.GameListSessionSCR?.Clear();
            Disp.PendingPresetGame = new Game();
            Disp.PendingEnterShowSolutionMode = false;
            AwardsBarController.SyncListMessage(Disp);
            GameListBarController.EnsureOn(Disp)?.gameObject.SetActive(true);
        }

        /// <summary>
        /// Update does not run while this component is disabled, so the layout, labels and button
        /// states are refreshed here on each activation before input is enabled.
        /// </summary>
        public void OnEnable()
        {
            Disp?.GameAudioSCR?.StopSfx();
            if (!uiBuilt)
                BuildUiIfNeeded();
            ApplyVirtualScreenMenuLayout();
            ApplyLocalizedMenuLabels();
            arrangeButtons();
            inputScope?.Activate();
        }

        /// <summary>
        /// Turns off the input scope while the menu is hidden.
        /// </summary>
        private void OnDisable()
        {
            inputScope?.Deactivate();
        }

        private void OnDestroy()
        {
            SelleRixUiStyleProvider.ThemeChanged -= OnThemeChanged;
        }

        private void OnThemeChanged()
        {
            RefreshTheme();
        }

        /// <summary>
        /// Returns early until the UI exists. Otherwise it reapplies the panel background, the
        /// title style and the action-button font scaling after a theme change.
        /// </summary>
        public void RefreshTheme()
        {
            if (!uiBuilt || contentRoot == null)
                return;
            SelleRixUgUiStyles.ApplyPanelBackground(contentRoot.GetComponent<Image>());
            SelleRixUgUiStyles.ApplyTitleLabel(menuTitleLabel);
            MobileUiFontScale.ApplyMenuActionButton(NewGameButton);
            MobileUiFontScale.ApplyMenuActionButton(BackToGameButton);
            MobileUiFontScale.ApplyMenuActionButton(CreatorPlayerButton);
            MobileUiFontScale.ApplyMenuActionButton(tutorialButton);
            MobileUiFontScale.ApplyMenuActionButton(aboutButton);
            MobileUiFontScale.ApplyMenuActionButton(quitButton);
        }
    }
}
