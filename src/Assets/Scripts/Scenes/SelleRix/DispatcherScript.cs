/*
 * Acts as the scene's central MonoBehaviour. Awake finds the upper menu, game, menu, settings and
 * login-profile controllers by child name and initializes each with this dispatcher, then creates
 * the startup flow, the overlay root and the audio controller, and Start hands control to the
 * startup flow. Each frame, Update either consumes a pending main-state change (entering a new
 * game or quitting) or, when no startup step or overlay blocks it, feeds polled input to the game
 * controller. Connectivity changes arrive through a static event. Once startup has been marked
 * complete, they start a reconnect routine that restores the online session, may prompt about
 * offline changes, and refreshes localized and competition UI.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    using System.Collections;
    using UnityEngine;
    using Assets.Scripts.App;
    using Assets.Scripts.Auth;
    using Assets.Scripts.Conf;
    using Assets.Scripts.Scenes.SelleRix.Ui;
    using Assets.Scripts.Util;

	public class DispatcherScript : MonoBehaviour
	{
        public GameObject UpperMenuControllerGO;
        public UpperMenuControllerScript UpperMenuControllerSCR;
        public GameObject GameControllerGO;
        public GameControllerScript GameControllerSCR;
        public GameObject MenuControllerGO;
        public MenuControllerScript MenuControllerSCR;
        public GameObject SettingsControllerGO;
        public SettingsControllerScript SettingsControllerSCR;
        public GameObject LoginProfileControllerGO;
        public LoginProfileControllerScript LoginProfileControllerSCR;
        public GameAudioController GameAudioSCR;
        private StartupFlowController startupFlowControllerSCR;
        private OfflineSyncPromptPresenter offlineSyncPromptPresenter;
        private RectTransform offlineSyncPromptParent;
        /// <summary>
        /// Starts true and is set back to true on every offline report, so the offline-changes
        /// prompt appears at most once per return online.
        /// </summary>
        private bool syncPromptEligible = true;
        private bool wasOnline;
        /// <summary>
        /// Set while HandleReconnectRoutine runs so that overlapping reconnect notifications do not
        /// start a second pass.
        /// </summary>
        private bool reconnectHandling;
        /// <summary>
        /// Stays false until the first OnlineStateChanged notification has been handled, and is
        /// passed with wasOnline to CompetitionHudRefresh.ShouldRefreshOnOnlineChange before being
        /// set.
        /// </summary>
        private bool connectivityInitialized;
        private bool startupComplete;
        private InputState inputState;

        /// <summary>
        /// Assigned here from the singleton and assigned again in Awake just before the game
        /// settings are loaded.
        /// </summary>
        public UserConf MyUserConf = UserConf.Instance;
        public GameListWorkingBuffer GameListWorking = new GameListWorkingBuffer();
        private MainStateType _mainState;

        public bool IsStartupComplete
        {
            get { return startupComplete; }
        }

        public InputState GetInputState() { return inputState; }

        public MainStateType MainState { get => _mainState; }

        private GameModeType _gameMode;
        public GameModeType GameMode { get => _gameMode; }

        /// <summary>
        /// True only for the Normal and Tutorial game modes.
        /// </summary>
        public bool IsPlayLikeMode =>
            _gameMode == GameModeType.Normal || _gameMode == GameModeType.Tutorial;

        public Game PendingPresetGame;
        public bool PendingEnterShowSolutionMode;
        public string PendingTutorialName;
        public Tutorial.TutorialSessionController TutorialSession;
        public CompetitionSessionController CompetitionSessionSCR;
        public GameListSessionController GameListSessionSCR;
        private CompetitionMailboxOverlayPresenter competitionMailboxPresenter;
        private RectTransform uiOverlayRootRt;
        private bool uiOverlaysBuilt;


        /// <summary>
        /// Static, so every DispatcherScript instance shares the pending-change flag.
        /// FireStateChangeEvent sets it and CheckStateChangeEvent clears it on read, so each fired
        /// change is seen by exactly one Update call.
        /// </summary>
        private static bool mainStateChangeEvent = false;

        /// <summary>
        /// Reads and clears the flag in one step: it returns true once per fired change and false
        /// after that.
        /// </summary>
        private static bool CheckStateChangeEvent()
        {
            if (DispatcherScript.mainStateChangeEvent)
            {
                DispatcherScript.mainStateChangeEvent = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        private static void FireStateChangeEvent()
        {
            DispatcherScript.mainStateChangeEvent = true;
        }

        /// <summary>
        /// Order matters here. The upper menu must be found before EnsureUiOverlays resolves its
        /// parent from it. GameController and UpperMenuController are deactivated before the
        /// startup flow is initialized, so game input in Update stays off until something
        /// reactivates them.
        /// </summary>
        private void Awake()
        {
            Debug.Log("DispatcherScript.Awake-1");
            AuthRuntime.CoroutineHost = this;
            MyUserConf = UserConf.Instance;
            MyUserConf.LoadGameSettings();
            Debug.Log("DispatcherScript.Awake-2");
            HexLocalization.Initialize(MyUserConf.MyGameSettings.LanguageCode);
            this.inputState = new InputState(this);
            this.UpperMenuControllerGO = HierarchyUtil.FindByNameInHierarchy(this.gameObject, "UpperMenuController");
            this.UpperMenuControllerSCR = this.UpperMenuControllerGO.GetComponent<UpperMenuControllerScript>();
            this.UpperMenuControllerSCR.Init(this);
            Debug.Log("DispatcherScript.Awake-3");
            this.GameControllerGO = HierarchyUtil.FindByNameInHierarchy(this.gameObject, "GameController");
            this.GameControllerSCR = GameControllerGO.GetComponent<GameControllerScript>();
            this.GameControllerSCR.Init(this);
            Debug.Log("DispatcherScript.Awake-4");
            this.MenuControllerGO = HierarchyUtil.FindByNameInHierarchy(this.gameObject, "MenuController");
            this.MenuControllerSCR = this.MenuControllerGO.GetComponent<MenuControllerScript>();
            this.MenuControllerSCR.Init(this);
            Debug.Log("DispatcherScript.Awake-5");
            this.SettingsControllerGO = HierarchyUtil.FindByNameInHierarchy(this.gameObject, "SettingsController");
            this.SettingsControllerSCR = SettingsControllerGO.GetComponent<SettingsControllerScript>();
            this.SettingsControllerSCR.Init(this);
            Debug.Log("DispatcherScript.Awake-6");
            this.LoginProfileControllerGO = HierarchyUtil.FindByNameInHierarchy(this.gameObject, "LoginProfileController");
            this.LoginProfileControllerSCR = LoginProfileControllerGO.GetComponent<LoginProfileControllerScript>();
            this.LoginProfileControllerSCR.Init(this);

            // Reuses a child named StartupFlowController if one exists and otherwise creates it
            // under this transform; the component is likewise reused or added.
            GameObject startupGo = HierarchyUtil.FindByNameInHierarchy(gameObject, "StartupFlowController");
            if (startupGo == null)
            {
                startupGo = new GameObject("StartupFlowController");
                startupGo.transform.SetParent(transform, false);
            }
            startupFlowControllerSCR = startupGo.GetComponent<StartupFlowController>();
            if (startupFlowControllerSCR == null)
            {
                startupFlowControllerSCR = startupGo.AddComponent<StartupFlowController>();
            }
            Debug.Log("DispatcherScript.Awake-8");

            this.GameControllerGO.SetActive(false);
            this.UpperMenuControllerGO.SetActive(false);

            startupFlowControllerSCR.Init(this);
            EnsureUiOverlays();

            Debug.Log("DispatcherScript.Awake-9");
            // The offline-sync prompt is parented to the upper menu's RectTransform. If that is
            // missing, it falls back to this object's transform, which the cast turns into null
            // when it is not a RectTransform.
            offlineSyncPromptParent = UpperMenuControllerGO.GetComponent<RectTransform>();
            if (offlineSyncPromptParent == null)
            {
                offlineSyncPromptParent = transform as RectTransform;
            };
            Debug.Log("DispatcherScript.Awake-10");
            offlineSyncPromptPresenter = new OfflineSyncPromptPresenter(offlineSyncPromptParent, this, this);
            // Subscribed here and removed in OnDestroy; monitoring itself only starts in
            // MarkStartupComplete or through a direct StartConnectivityMonitoring call.
            GServerConnectivityService.OnlineStateChanged += OnOnlineStateChanged;
            EnsureGameAudioController();
            Debug.Log("DispatcherScript.Awake-11");
        }

        /// <summary>
        /// Reuses a GameAudioController on this object or adds one, then initializes it with this
        /// dispatcher.
        /// </summary>
        private void EnsureGameAudioController()
        {
            GameAudioSCR = GetComponent<GameAudioController>();
            if (GameAudioSCR == null)
            {
                GameAudioSCR = gameObject.AddComponent<GameAudioController>();
            }

            GameAudioSCR.Init(this);
        }

        public void StartConnectivityMonitoring()
        {
            GServerConnectivityService.StartMonitoring(this);
        }

        private void OnDestroy()
        {
            GServerConnectivityService.OnlineStateChanged -= OnOnlineStateChanged;
            GServerConnectivityService.StopMonitoring();
        }

        /// <summary>
        /// Regaining focus triggers an immediate connectivity probe and notifies the audio
        /// controller; losing focus does nothing.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                GServerConnectivityService.ProbeNow();
                GameAudioSCR?.OnHostFocusGained();
            }
        }

        /// <summary>
        /// shouldRestore is computed from the previous connectivityInitialized and wasOnline
        /// values, which is why both are updated only afterwards. Moving those updates above the
        /// call would compare the new state with itself.
        /// </summary>
        private void OnOnlineStateChanged(bool online)
        {
            UpperMenuControllerSCR?.RefreshOnlineStatusIcon();
            LoginProfileControllerSCR?.OnConnectivityChanged();

            bool shouldRestore = CompetitionHudRefresh.ShouldRefreshOnOnlineChange(
                online,
                connectivityInitialized,
                wasOnline,
                startupComplete);

            if (!connectivityInitialized)
            {
                connectivityInitialized = true;
            }

            if (shouldRestore)
            {
                StartCoroutine(HandleReconnectRoutine());
            }

            // Going offline re-arms the offline-changes prompt for the next reconnect.
            if (!online)
            {
                syncPromptEligible = true;
            }

            wasOnline = online;
        }

        /// <summary>
        /// Does nothing before startup is complete or while another pass is running. Otherwise it
        /// waits for the session restore and shows the offline-sync prompt only if it is still
        /// eligible, a user with a positive id is logged in, and the offline cache holds pending
        /// changes for that id. Finally it refreshes level info, localized labels and competition
        /// UI, in that order.
        /// </summary>
        private IEnumerator HandleReconnectRoutine()
        {
            if (!startupComplete || reconnectHandling)
            {
                yield break;
            }
            reconnectHandling = true;

            yield return UserPrefsSyncService.TryRestoreOnlineSessionRoutine(MyUserConf);

            // A missing current user yields 0, which the uid > 0 check rejects.
            int uid = AuthSession.Instance.CurrentUser?.id ?? 0;
            if (syncPromptEligible
                && AuthSession.Instance.IsLoggedIn
                && uid > 0
                && UserOfflinePrefsCache.HasPendingChanges(uid))
            {
                // Cleared before the prompt runs, so a later reconnect in the same online period
                // does not show it again.
                syncPromptEligible = false;
                offlineSyncPromptPresenter.EnsureBuilt();
                yield return offlineSyncPromptPresenter.RunUntilResolved();
            }

            UpperMenuControllerSCR?.RefreshLevelInfo();
            RefreshLocalizedUi();
            yield return RefreshCompetitionUiRoutine();
            reconnectHandling = false;
        }

        void Start()
        {
            startupFlowControllerSCR.Run();
        }

        /// <summary>
        /// Keeps the current game mode and changes only the main state.
        /// </summary>
        public void SetMainState(MainStateType state)
        {
            SetMainStateGameMode(state, _gameMode);
        }

        /// <summary>
        /// Fires the change event only when the state or the mode actually differs; setting the
        /// same pair again does nothing apart from the log line.
        /// </summary>
        public void SetMainStateGameMode(MainStateType state, GameModeType gameMode)
        {
            Debug.Log("DispatcherScript.SetMainStateGameMode, NewState: <state:" + state + ", gameMode:" + gameMode + ">");
            if (state != _mainState || gameMode != _gameMode)
            {
                _mainState = state;
                _gameMode = gameMode;
                DispatcherScript.FireStateChangeEvent();
            }
        }

        public bool isInputEvent()
        {
            return inputState.derClick0 || inputState.derDrag0 || inputState.derDrop0 || inputState.keyDown != KeyCode.None;
        }

        /// <summary>
        /// A frame that consumes a state change performs only the transition and returns. That
        /// frame skips input, tutorial ticking, music refresh and mailbox layout.
        /// </summary>
        void Update()
        {
            if (CheckStateChangeEvent())
            {
                // NewGame is acted on only while the game controller is active: the controller is
                // re-initialized and the state moves to InGame, which fires another change that
                // the next frame consumes with no further action. If the controller is inactive,
                // the event is consumed and the state stays NewGame until another change fires.
                if (_mainState == MainStateType.NewGame)
                {
                    if (GameControllerGO.activeSelf)
                    {
                        GameControllerSCR.Init(this);
                        SetMainState(MainStateType.InGame);
                        GameAudioSCR?.RefreshMusicState();

                        if (!string.IsNullOrEmpty(PendingTutorialName))
                        {
                            StartCoroutine(BeginPendingTutorial());
                        }
                    }
                }
                else if (_mainState == MainStateType.End)
                {
                    this.RequestQuit();
                }
                return;
            }
            else
            {
                // Input is polled only while the game controller is active and neither the startup
                // flow nor an open menu, dialog, panel or end-of-game overlay blocks it. Gestures
                // and auto-confirm tick on every such frame, while ProcessEvent runs only on
                // frames with a click, drag, drop or key press.
                if (GameControllerGO.activeSelf && !IsStartupBlockingGameInput() && !IsBlockingGameInputForOverlay())
                {
                    inputState.Update();
                    GameControllerSCR.TickPlayFieldGestures();
                    if (isInputEvent())
                    {
                        this.GameControllerSCR.ProcessEvent();
                    }

                    GameControllerSCR.TickChangingAutoConfirm();
                }
            }

            if (TutorialSession != null && TutorialSession.IsRunning)
            {
                TutorialSession.Tick(Time.deltaTime);
            }

            GameAudioSCR?.RefreshMusicState();

            competitionMailboxPresenter?.TickLayout();
        }

        /// <summary>
        /// The pending name is copied and cleared before the tutorial starts, so a later NewGame
        /// transition does not start the same tutorial again.
        /// </summary>
        private IEnumerator BeginPendingTutorial()
        {
            string tutorialName = PendingTutorialName;
            PendingTutorialName = null;
            TutorialSession = Tutorial.TutorialSessionController.EnsureOn(this);
            yield return TutorialSession.StartTutorialRoutine(tutorialName);
        }

        public bool IsBlockingOverlayForAudio()
        {
            return IsBlockingGameInputForOverlay();
        }

        /// <summary>
        /// Hides end-of-game celebration UI without changing the persisted level cleared through.
        /// </summary>
        public void DismissEndOfGameUi()
        {
            GameControllerSCR?.MyGameLogic?.StopEndOfGameSequence();
            EndOfGameOverlayController.HideHostedUnder(transform);
            AwardsBarController.HideGallery(this);
        }

        /// <summary>
        /// Stops a running session and discards any pending tutorial so Update will not start it.
        /// Completion is recorded only when markCompleted is true.
        /// </summary>
        public void AbortTutorialSession(bool markCompleted = false)
        {
            if (TutorialSession != null && TutorialSession.IsRunning)
            {
                TutorialSession.Stop();
            }

            PendingTutorialName = null;
            TutorialSession = null;

            if (markCompleted)
            {
                TutorialService.MarkCompleted();
            }
        }

        /// <summary>
        /// Checks, in order, the menu, settings and login-profile objects, any active dialog input
        /// scope, an open user games panel and a visible end-of-game overlay. The !this check
        /// returns false once the component has been destroyed, before transform is touched.
        /// </summary>
        private bool IsBlockingGameInputForOverlay()
        {
            if ((MenuControllerGO != null && MenuControllerGO.activeSelf)
                || (SettingsControllerGO != null && SettingsControllerGO.activeSelf)
                || (LoginProfileControllerGO != null && LoginProfileControllerGO.activeSelf))
            {
                return true;
            }

            if (SelleRixDialogInputHub.HasActiveScope)
            {
                return true;
            }

            if (MenuControllerSCR != null && MenuControllerSCR.userGamesPanel != null
                && MenuControllerSCR.userGamesPanel.IsPanelOpen)
            {
                return true;
            }

            if (!this)
            {
                return false;
            }

            // Transform.Find with a plain name searches only the direct children of this
            // transform.
            Transform endOfGameRoot = transform.Find("EndOfGameOverlay");
            if (endOfGameRoot != null)
            {
                EndOfGameOverlayController endOfGame = endOfGameRoot.GetComponent<EndOfGameOverlayController>();
                if (endOfGame != null && endOfGame.IsVisible)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsStartupBlockingGameInput()
        {
            return startupFlowControllerSCR != null && startupFlowControllerSCR.IsBlockingGameInput;
        }

        /// <summary>
        /// If both the stored setting and the active localization already equal the normalized
        /// code, only the labels are refreshed. Otherwise the setting and the localization are
        /// updated, the settings are saved unless persistSettings is false, and the labels are
        /// refreshed.
        /// </summary>
        public void ApplyLanguage(string languageCode, bool persistSettings = true)
        {
            languageCode = GameSettings.NormalizeLanguageCode(languageCode);
            if (MyUserConf.MyGameSettings.LanguageCode == languageCode
                && HexLocalization.CurrentLanguageCode == languageCode)
            {
                RefreshLocalizedUi();
                return;
            }

            MyUserConf.MyGameSettings.LanguageCode = languageCode;
            HexLocalization.Initialize(languageCode);
            if (persistSettings)
            {
                MyUserConf.SaveGameSettings();
            }
            RefreshLocalizedUi();
        }

        /// <summary>
        /// Sets the flag that HandleReconnectRoutine and OnOnlineStateChanged check, starts
        /// connectivity monitoring and runs a first competition UI refresh.
        /// </summary>
        public void MarkStartupComplete()
        {
            startupComplete = true;
            StartConnectivityMonitoring();
            StartCoroutine(RefreshCompetitionUiRoutine());
        }

        public void OpenCompetitionMailbox()
        {
            EnsureUiOverlays();
            StartCoroutine(OpenCompetitionMailboxRoutine());
        }

        /// <summary>
        /// The mailbox is shown only after the competition data and the awards bar have been
        /// refreshed.
        /// </summary>
        private IEnumerator OpenCompetitionMailboxRoutine()
        {
            yield return RefreshCompetitionUiRoutine();
            competitionMailboxPresenter?.Show();
        }

        public IEnumerator RefreshCompetitionUiRoutine()
        {
            yield return CompetitionMailboxService.RefreshRoutine();
            yield return AwardsBarController.RefreshRoutine(this);
            UpperMenuControllerSCR?.RefreshMailboxIcon();
        }

        /// <summary>
        /// The body runs once per dispatcher, guarded by uiOverlaysBuilt, which is set only at the
        /// end. It creates a full-stretch RectTransform root (anchors 0 to 1, zero offsets) under
        /// the resolved parent and moves it last among its siblings so it draws above them. It then
        /// reuses or adds the competition and game list session controllers, builds the mailbox
        /// presenter on that root, and ensures the awards and target info bars exist.
        /// </summary>
        private void EnsureUiOverlays()
        {
            if (uiOverlaysBuilt)
            {
                return;
            }

            RectTransform parent = ResolveUiOverlayParent();
            GameObject overlayRoot = new GameObject("UiOverlayRoot", typeof(RectTransform));
            overlayRoot.layer = 5;
            uiOverlayRootRt = overlayRoot.GetComponent<RectTransform>();
            uiOverlayRootRt.SetParent(parent, false);
            uiOverlayRootRt.anchorMin = Vector2.zero;
            uiOverlayRootRt.anchorMax = Vector2.one;
            uiOverlayRootRt.offsetMin = Vector2.zero;
            uiOverlayRootRt.offsetMax = Vector2.zero;
            uiOverlayRootRt.SetAsLastSibling();

            CompetitionSessionSCR = gameObject.GetComponent<CompetitionSessionController>();
            if (CompetitionSessionSCR == null)
            {
                CompetitionSessionSCR = gameObject.AddComponent<CompetitionSessionController>();
            }

            CompetitionSessionSCR.Init(this);

            GameListSessionSCR = gameObject.GetComponent<GameListSessionController>();
            if (GameListSessionSCR == null)
            {
                GameListSessionSCR = gameObject.AddComponent<GameListSessionController>();
            }

            GameListSessionSCR.Init(this);

            competitionMailboxPresenter = new CompetitionMailboxOverlayPresenter(
                uiOverlayRootRt,
                this,
                this,
                CompetitionSessionSCR);
            competitionMailboxPresenter.EnsureBuilt();

            AwardsBarController.EnsureOn(this);
            TargetInfoBarController.EnsureOn(this);
            uiOverlaysBuilt = true;
        }

        /// <summary>
        /// Prefers the first Canvas under the upper menu, including inactive ones; this matters
        /// because Awake deactivates the upper menu before the overlays are built. Next comes the
        /// upper menu's own RectTransform, then the dispatcher's transform, which yields null if it
        /// is not a RectTransform.
        /// </summary>
        private static RectTransform ResolveUiOverlayParent(DispatcherScript dispatcher)
        {
            if (dispatcher?.UpperMenuControllerGO != null)
            {
                Canvas canvas = dispatcher.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
                if (canvas != null)
                {
                    return canvas.GetComponent<RectTransform>();
                }

                RectTransform upperRt = dispatcher.UpperMenuControllerGO.GetComponent<RectTransform>();
                if (upperRt != null)
                {
                    return upperRt;
                }
            }

            return dispatcher != null ? dispatcher.transform as RectTransform : null;
        }

        private RectTransform ResolveUiOverlayParent()
        {
            return ResolveUiOverlayParent(this);
        }

        /// <summary>
        /// Reloads settings and user games from local storage and applies the loaded language
        /// without saving it back.
        /// </summary>
        public void ReloadLocalPrefsAndApplyLanguage()
        {
            MyUserConf.LoadGameSettings();
            MyUserConf.LoadUserGames();
            ApplyLanguage(MyUserConf.MyGameSettings.LanguageCode, persistSettings: false);
        }

        /// <summary>
        /// Restores the local snapshot, reapplies the UI style from its settings, then applies its
        /// language without saving.
        /// </summary>
        public void RestoreLocalSnapshotAndApplyLanguage()
        {
            MyUserConf.RestoreLocalSnapshot();
            SelleRixUiStyleProvider.ApplyFromGameSettings(MyUserConf.MyGameSettings);
            SelleRixUiStyleProvider.ApplyAndRefresh();
            ApplyLanguage(MyUserConf.MyGameSettings.LanguageCode, persistSettings: false);
        }

        /// <summary>
        /// Each controller is null-checked, while the target info and message bars are obtained
        /// through EnsureOn. The end-of-game overlay is refreshed only if it exists as a direct
        /// child.
        /// </summary>
        public void RefreshLocalizedUi()
        {
            if (MenuControllerSCR != null)
            {
                MenuControllerSCR.ApplyLocalizedMenuLabels();
                MenuControllerSCR.arrangeButtons();
                if (MenuControllerSCR.userGamesPanel != null)
                {
                    MenuControllerSCR.userGamesPanel.RefreshLocalizedUi();
                }
            }

            if (GameControllerSCR != null)
            {
                GameControllerSCR.RefreshChoiceFieldLabels();
            }

            TargetInfoBarController.EnsureOn(this)?.RefreshMode();
            GameMessageBarController.EnsureOn(this)?.RefreshFromGame();
            AwardsBarController.SyncListMessage(this);

            if (SettingsControllerSCR != null)
            {
                SettingsControllerSCR.ApplyLocalizedLabels();
            }

            if (LoginProfileControllerSCR != null)
            {
                LoginProfileControllerSCR.ApplyLocalizedLabels();
            }

            TutorialSession?.ApplyLocalizedLabels();

            UpperMenuControllerSCR?.RefreshLevelInfo();

            Transform endOfGameRoot = transform.Find("EndOfGameOverlay");
            if (endOfGameRoot != null)
            {
                EndOfGameOverlayController endOfGame = endOfGameRoot.GetComponent<EndOfGameOverlayController>();
                endOfGame?.RefreshLocalizedLabels();
            }
        }

        public void RequestQuit()
        {
            StartCoroutine(QuitAfterHideRoutine());
        }

        public IEnumerator ShowAccountAgreementIfNeeded()
        {
            if (startupFlowControllerSCR == null)
            {
                yield break;
            }

            yield return startupFlowControllerSCR.ShowAccountAgreementIfNeeded();
        }

        /// <summary>
        /// Hides the menus and the upper bar first. With a brand curtain, the quit waits for its
        /// 1.5 second fall and 2 second hold; without one, AppLifecycle.Quit runs in the same frame
        /// the coroutine starts.
        /// </summary>
        private IEnumerator QuitAfterHideRoutine()
        {
            HideAllUiForQuit();
            BrandCurtainOverlay curtain = startupFlowControllerSCR?.BrandCurtain;
            if (curtain != null)
            {
                yield return curtain.FallRoutine(1.5f);
                yield return curtain.HoldAfterFallRoutine(2f);
            }

            AppLifecycle.Quit();
        }

        private void HideAllUiForQuit()
        {
            HideUserGamesPanel();
            if (MenuControllerGO != null) { MenuControllerGO.SetActive(false); }
            if (SettingsControllerGO != null) { SettingsControllerGO.SetActive(false); }
            if (LoginProfileControllerGO != null) { LoginProfileControllerGO.SetActive(false); }
            if (UpperMenuControllerGO != null) { UpperMenuControllerGO.SetActive(false); }
        }

        /// <summary>
        /// Uses the menu controller's panel reference and falls back to a direct child named
        /// UserGamesTreePanel.
        /// </summary>
        private void HideUserGamesPanel()
        {
            UserGamesTreePanelController userGamesPanel = MenuControllerSCR?.userGamesPanel;
            if (userGamesPanel == null)
            {
                Transform panelRoot = transform.Find("UserGamesTreePanel");
                if (panelRoot != null)
                {
                    userGamesPanel = panelRoot.GetComponent<UserGamesTreePanelController>();
                }
            }
            if (userGamesPanel != null)
            {
                userGamesPanel.ForceHideForQuit();
            }
        }
    }
}
