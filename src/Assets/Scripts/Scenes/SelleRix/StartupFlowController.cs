/*
 * Runs the game's startup sequence as one coroutine: it builds a screen-space overlay of dialogs,
 * loads local settings and syncs with the server while a brand curtain plays, then gates play
 * behind beta expiry, first-run language choice, device agreement, anonymous identity and an
 * optional first-run tutorial. Init must run before Run, since Init stores the dispatcher and
 * builds every presenter that RunStartupFlow drives. Results pass between steps through the
 * dispatcher, static services and a few controller flags. Deep links captured during loading
 * decide whether the tutorial is skipped and what FinishStartupRoutine opens when it hands control
 * to the game.
 */
using Assets.Scripts.Auth;
using Assets.Scripts.App;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    public partial class StartupFlowController : MonoBehaviour
    {
        /// <summary>
        /// Set by Init and dereferenced by nearly every routine, so calling Run before Init fails
        /// on the first dispatcher access.
        /// </summary>
        private DispatcherScript disp;
        private Canvas overlayCanvas;
        private GameObject overlayRoot;
        private RectTransform overlayRootRt;
        private TextMeshProUGUI statusLabel;
        private BrandCurtainOverlay brandCurtain;
        private LanguageSelectionOverlayPresenter languageSelectionPresenter;
        private DeviceAgreementOverlayPresenter deviceAgreementPresenter;
        private OnlineRequiredOverlayPresenter onlineRequiredPresenter;
        private AnonymousNameOverlayPresenter anonymousNamePresenter;
        private TutorialOverlayPresenter tutorialPresenter;
        private GameObject betaExpiryPanel;
        private TextMeshProUGUI betaExpiryTitleLabel;
        private TextMeshProUGUI betaExpiryBodyLabel;
        /// <summary>
        /// Set only by the beta-expiry close handler; ShowBetaExpiryRoutine polls it once per
        /// frame.
        /// </summary>
        private bool betaExpiryResolved;
        /// <summary>
        /// Guards BuildUiIfNeeded so a second Init call reuses the existing overlay tree instead of
        /// creating another one.
        /// </summary>
        private bool uiBuilt;
        /// <summary>
        /// Set after the tutorial wait; when true, FinishStartupRoutine does not start a new game,
        /// because the player's own choice already started one.
        /// </summary>
        private bool tutorialCutShort;
        /// <summary>
        /// Computed inside BuildDialogPanel and read by CreateOverlayButton, so buttons are only
        /// built after the metrics exist for that panel.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;

        public BrandCurtainOverlay BrandCurtain => brandCurtain;

        /// <summary>
        /// True while the overlay root is active: Init turns it on, and the tutorial branch,
        /// FinishStartupRoutine and HideForQuit turn it off.
        /// </summary>
        public bool IsBlockingGameInput => overlayRoot != null && overlayRoot.activeSelf;

        public void Init(DispatcherScript dispatcher)
        {
            disp = dispatcher;
            // Uses the language from the standard default settings so overlay labels built next
            // have text; LoadAndSyncRoutine re-initializes with the stored language later.
            HexLocalization.Initialize(GameSettings.NormalizeLanguageCode(GameSettings.Standard().LanguageCode));
            BuildUiIfNeeded();
            // Activating the overlay at once makes IsBlockingGameInput true from the start of
            // startup.
            overlayRoot.SetActive(true);
        }

        public void Run()
        {
            StartCoroutine(RunStartupFlow());
        }

        public IEnumerator ShowAccountAgreementIfNeeded()
        {
            // Same silent auto-accept call that RunStartupFlow makes after the anonymous identity
            // step, also passing no callback.
            yield return UserAgreementService.AutoAcceptSilentlyIfNeeded(null);
        }

        private IEnumerator RunStartupFlow()
        {
            tutorialPresenter.Hide();
            SetStatus("");
            var loadDone = false;
            // Load and sync run as a separate coroutine while the curtain plays; the flow later
            // waits on loadDone. Its local-load and post-sync steps catch and log exceptions, so
            // failures there still reach onComplete.
            StartCoroutine(LoadAndSyncRoutine(() => loadDone = true));

            // Browser policy: startup AudioContext usually stays "suspended" until a real gesture
            // inside the WebGL canvas. Do not run the 2.5s synthetic hold in that case.
            if (BrandCurtainOverlay.ShouldWaitForWebGlStartGesture(
                    BrandCurtainOverlay.IsWebGlRuntime(), GameAudioController.IsHostAudioContextRunning()))
            {
                // WebGL path: the curtain stays covering and a start button waits for a real
                // click, which lets the audio context start; only then is the audio controller
                // told audio is unlocked.
                brandCurtain.ShowCovering();
                brandCurtain.SetStartGameButtonVisible(true);
                yield return brandCurtain.WaitUntilRoutine(() => brandCurtain.WasStartButtonClicked);
                disp.GameAudioSCR?.NotifyAudioUnlocked();
                brandCurtain.SetStartGameButtonVisible(false);
            }
            else
            {
                // Non-WebGL or already-running audio: a fixed 2.5 second hold, so the curtain
                // takes 4.5 seconds in total with the 2 second rise below before the load wait
                // starts.
                yield return brandCurtain.HoldRoutine(2.5f);
            }
            // The rise plays even if loading is still running; the next line then waits each frame
            // until LoadAndSyncRoutine reports completion.
            yield return brandCurtain.RiseRoutine(2f);
            while (!loadDone) yield return null;
            // Labels are refreshed after loading because the stored or synced language can differ
            // from the default used in Init.
            RefreshLocalizedLabels();

            // An expired beta ends the flow here: FinishStartupRoutine never runs, so no game
            // starts, and closing the panel requests quit.
            if (BetaLicenseService.IsExpired())
            {
                yield return ShowBetaExpiryRoutine();
                yield break;
            }

            if (FirstRunLanguageService.NeedsSelection())
            {
                yield return languageSelectionPresenter.RunUntilSelected();
                // Refreshed again so the rest of the overlays show the language just chosen.
                RefreshLocalizedLabels();
            }

            if (DeviceAgreementService.NeedsAcceptance())
            {
                yield return ShowDeviceAgreementRoutine();
                // A declined agreement stops the flow without finishing startup; the presenter was
                // built with a callback that requests quit.
                if (!deviceAgreementPresenter.WasAccepted) yield break;
            }

            // Runs for every user; logged-in users only get the connectivity probe, anonymous
            // users may be blocked until online and registered.
            yield return RunAnonymousIdentityRoutine();

            if (UserAgreementService.NeedsAcceptance())
                yield return UserAgreementService.AutoAcceptSilentlyIfNeeded(null);

            // A short ID is resolved before the tutorial decision, while the tutorial check below
            // still counts a pending short ID as a shared link.
            if (GameDeepLinkLoader.HasPendingShortId)
                yield return ResolveUrlShortIntoPendingRoutine();

            if (ShouldLaunchTutorial(TutorialService.ShouldShowAtStartup(), HasPendingSharedDeepLink()))
            {
                // Hidden so the tutorial scene is visible and takes input.
                if (overlayRoot != null) overlayRoot.SetActive(false);

                // PendingTutorialName is set before switching to NewGame/Tutorial; the wait after
                // it ends once the dispatcher clears the name, meaning the tutorial has been
                // picked up.
                disp.PendingTutorialName = "START";
                disp.GameControllerGO.SetActive(true);
                disp.MenuControllerGO.SetActive(false);
                disp.SettingsControllerGO.SetActive(false);
                disp.LoginProfileControllerGO.SetActive(false);
                // Same upper-menu reveal and refresh as FinishStartupRoutine, done here because
                // the tutorial starts before that routine runs.
                RevealUpperMenuForPlay(disp.UpperMenuControllerGO, () =>
                {
                    disp.UpperMenuControllerSCR?.RefreshLevelInfo();
                    disp.StartCoroutine(disp.RefreshCompetitionUiRoutine());
                });
                disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Tutorial);
                while (!string.IsNullOrEmpty(disp.PendingTutorialName)) yield return null;

                // Waits out the running tutorial; a session that becomes null also ends the wait
                // and is treated below as cut short.
                while (disp.TutorialSession != null && disp.TutorialSession.IsRunning)
                    yield return null;

                // Ended without finishing by a player's load, new game or creator: that choice has started its own game.
                tutorialCutShort = disp.TutorialSession == null && TutorialService.ShouldShowAtStartup();
                // Must follow the tutorialCutShort computation, which reads ShouldShowAtStartup
                // before this marks it; it runs whether the tutorial finished or was cut short.
                TutorialService.MarkCompleted();
            }

            // Reached unless beta expiry or a declined device agreement ended the flow earlier.
            yield return FinishStartupRoutine();
        }

        public static bool HasPendingSharedDeepLink()
        {
            // True if any one kind of link is pending, for example a short ID alone that has not
            // been resolved yet.
            return GameDeepLinkLoader.HasPendingGame
                   || GameDeepLinkLoader.HasPendingList
                   || GameDeepLinkLoader.HasPendingHostedListId
                   || GameDeepLinkLoader.HasPendingShortId;
        }

        /// <summary>
        /// Opening <c>/game</c> or <c>/list</c> must not auto-start the first-time tutorial.
        /// The user logs in and uses the TUTORIAL button from the menu when ready.
        /// </summary>
        public static bool ShouldLaunchTutorial(bool tutorialEligible, bool hasPendingSharedGame)
        {
            // Example: eligible true with a pending shared link gives false, so opening a shared
            // game or list never drops the player into the tutorial.
            return tutorialEligible && !hasPendingSharedGame;
        }

        /// <summary>
        /// Tutorial only starts on <c>TUTORIAL</c>; if anything fell through with a tutorial mode
        /// set, normalize to play-hex so the next NEWGAME never auto-starts a tutorial.
        /// </summary>
        public static GameModeType ResolveStartupPlayGameMode(GameModeType currentMode)
        {
            // Tutorial maps to Hexplayer; every other mode passes through unchanged.
            return currentMode == GameModeType.Tutorial
                ? GameModeType.Hexplayer
                : currentMode;
        }

        public static void RevealUpperMenuForPlay(GameObject upperMenuGo, System.Action refreshLevelInfo)
        {
            // A null menu object is skipped but the refresh callback still runs.
            if (upperMenuGo != null)
                upperMenuGo.SetActive(true);
            refreshLevelInfo?.Invoke();
        }

        public static void ApplyLoadedAudioSettings(GameAudioController audio, GameSettings settings)
        {
            // Either argument missing leaves volumes untouched rather than throwing.
            if (audio == null || settings == null)
                return;
            audio.ApplyVolumes(settings.BackgroundMusicVolumePercent, settings.SoundEffectsVolumePercent);
        }

        public static bool ShouldProbeConnectivityBeforePlay(bool isLoggedIn)
        {
            return isLoggedIn || !isLoggedIn;
        }

        private IEnumerator RunAnonymousIdentityRoutine()
        {
            // A null AuthSession instance counts as not logged in.
            var isLoggedIn = AuthSession.Instance != null && AuthSession.Instance.IsLoggedIn;
            if (!isLoggedIn)
                AnonymousUserService.EnsureInstallationId();

            if (ShouldProbeConnectivityBeforePlay(isLoggedIn))
            {
                // Monitoring starts, then an immediate probe; the loop waits up to 2.5 seconds of
                // unscaled time, so a paused timescale cannot stall it, and continues offline
                // after that.
                disp.StartConnectivityMonitoring();
                GServerConnectivityService.ProbeNow();
                var probeWait = 0f;
                while (probeWait < 2.5f && !GServerConnectivityService.IsOnline)
                {
                    probeWait += Time.unscaledDeltaTime;
                    yield return null;
                }
            }

            // Logged-in users need no anonymous registration, so the routine ends after the probe.
            if (isLoggedIn)
                yield break;

            if (AnonymousUserService.IsRegistered)
            {
                // Refreshing the anonymous profile needs the server, so the online-required
                // overlay blocks until connectivity returns.
                if (!GServerConnectivityService.IsOnline)
                    yield return onlineRequiredPresenter.RunUntilOnline();

                var purged = false;
                // The callback reports whether the server no longer knows this installation; in
                // that case local registration is cleared so the loop below prompts for a name
                // again.
                yield return RefreshAnonymousProfileRoutine(p => purged = p);
                if (purged)
                    AnonymousUserService.ClearRegistrationForRePrompt();
            }

            // Repeats until registration is no longer needed; each pass re-checks connectivity
            // before showing the name prompt.
            while (AnonymousUserService.NeedsRegistration())
            {
                if (!GServerConnectivityService.IsOnline)
                    yield return onlineRequiredPresenter.RunUntilOnline();

                yield return anonymousNamePresenter.RunUntilRegistered();
            }
        }

        private IEnumerator RefreshAnonymousProfileRoutine(System.Action<bool> onPurged)
        {
            // Ensures an installation ID exists before calling the API, even though
            // RunAnonymousIdentityRoutine may already have made one.
            var installationId = AnonymousUserService.EnsureInstallationId();
            ApiResult result = null;
            ApiAnonymousUserResponse profile = null;
            yield return AnonymousUserApi.GetMe(installationId, (r, p) => { result = r; profile = p; });

            // Only HTTP 404 counts as purged; a null result or any other failure reports false and
            // keeps the local registration.
            if (result != null && result.StatusCode == 404)
            {
                onPurged?.Invoke(true);
                yield break;
            }

            // Reported before applying the profile so the caller always gets exactly one callback
            // unless purged was already sent.
            onPurged?.Invoke(false);

            if (result != null && result.Success && profile != null)
            {
                AnonymousUserService.ApplyRegistration(profile.short_name, profile.long_name);
                // Server total_score is authoritative for anonymous users (same lifecycle as logged-in).
                if (disp?.MyUserConf?.MyGameSettings != null)
                {
                    // The server's total score replaces the local one, with negatives clamped, for
                    // example -5 becomes 0; then the local total-score key is cleared.
                    disp.MyUserConf.MyGameSettings.TotalScore =
                        profile.total_score < 0 ? 0 : profile.total_score;
                    disp.MyUserConf.ClearLocalTotalScoreKey();
                }
            }
        }

        private IEnumerator LoadAndSyncRoutine(System.Action onComplete)
        {
            try
            {
                // Settings load first because the style provider and localization read them on the
                // next lines.
                Debug.Log("Startup: loading game settings.");
                disp.MyUserConf.LoadGameSettings();
                SelleRixUiStyleProvider.ApplyFromGameSettings(disp.MyUserConf.MyGameSettings);
                HexLocalization.Initialize(disp.MyUserConf.MyGameSettings.LanguageCode);
                Debug.Log("Startup: loading user games tree.");
                disp.MyUserConf.LoadUserGames();
                // Deep links from the page URL are captured here, before the flow checks for
                // pending links or the tutorial.
                GameDeepLinkLoader.TryCaptureFromApplicationUrl();
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Startup: local prefs load failed; continuing. " + ex);
            }

            // Yields one frame between the local load and the network restore.
            yield return null;

            SetStatus(HexLocalization.Get("startup.loading"));
            Debug.Log("Startup: silent auth/prefs restore.");
            // Outside a try block; an exception thrown from this routine stops the coroutine
            // before onComplete runs.
            yield return UserPrefsSyncService.TrySilentRestoreRoutine(disp.MyUserConf);
            try
            {
                // If the synced language differs from the active one it is applied; otherwise
                // existing UI text is just refreshed.
                disp.MyUserConf.ApplyOfflineCacheIfPending();
                // If the sync restored a different language, apply it.
                if (disp.MyUserConf.MyGameSettings != null
                    && HexLocalization.CurrentLanguageCode != disp.MyUserConf.MyGameSettings.LanguageCode)
                {
                    disp.ApplyLanguage(disp.MyUserConf.MyGameSettings.LanguageCode, false);
                }
                else
                {
                    disp.RefreshLocalizedUi();
                }
                SetStatus("");
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Startup: post-sync apply failed; continuing. " + ex);
            }

            Debug.Log("Startup: load/sync finished.");
            // Audio volumes are applied after load and sync and again in FinishStartupRoutine once
            // the game is active.
            ApplyLoadedAudioSettings(disp.GameAudioSCR, disp.MyUserConf?.MyGameSettings);
            // Signals RunStartupFlow that it may stop waiting on loadDone.
            onComplete?.Invoke();
        }

        private IEnumerator ShowDeviceAgreementRoutine()
        {
            tutorialPresenter.Hide();
            SetStatus("");
            yield return deviceAgreementPresenter.RunUntilResolved();
        }

        private IEnumerator ShowBetaExpiryRoutine()
        {
            // Reset so a later showing of the panel waits for a fresh click.
            betaExpiryResolved = false;
            // Refreshed before the panel appears so its title and body use the loaded language.
            RefreshLocalizedLabels();
            betaExpiryPanel.SetActive(true);
            tutorialPresenter.Hide();
            SetStatus("");
            while (!betaExpiryResolved)
                yield return null;
            betaExpiryPanel.SetActive(false);
        }

        private void OnBetaExpiryClose()
        {
            betaExpiryResolved = true;
            // Sets the flag first so the waiting routine can hide the panel, then asks the
            // dispatcher to quit.
            disp.RequestQuit();
        }

        private IEnumerator FinishStartupRoutine()
        {
            // Hiding the overlay makes IsBlockingGameInput false and hands input to the game.
            overlayRoot.SetActive(false);
            RevealUpperMenuForPlay(disp.UpperMenuControllerGO, () =>
            {
                disp.UpperMenuControllerSCR?.RefreshLevelInfo();
                disp.StartCoroutine(disp.RefreshCompetitionUiRoutine());
            });
            disp.GameControllerGO.SetActive(true);
            // Deep links are consumed in priority order: short ID, hosted list ID, inline list,
            // then single game; only the first one present is consumed.
            if (GameDeepLinkLoader.HasPendingShortId)
                yield return ConsumeUrlShortRoutine();
            else if (GameDeepLinkLoader.HasPendingHostedListId)
                yield return ConsumeHostedGameListRoutine();
            else if (!GameDeepLinkLoader.TryConsumePendingList(disp))
                GameDeepLinkLoader.TryConsumePendingGame(disp);
            ApplyLoadedAudioSettings(disp.GameAudioSCR, disp.MyUserConf?.MyGameSettings);
            // Skipped when the tutorial was cut short, because the player's chosen game is already
            // running; otherwise a tutorial mode is replaced by Hexplayer.
            if (!tutorialCutShort)
                disp.SetMainStateGameMode(MainStateType.NewGame, ResolveStartupPlayGameMode(disp.GameMode));
            // Called last, after any deep-link fetch has completed.
            disp.MarkStartupComplete();
        }

        private IEnumerator ResolveUrlShortIntoPendingRoutine()
        {
            var shortId = GameDeepLinkLoader.ConsumePendingShortId();
            // Nothing to resolve when the ID is null or empty.
            if (string.IsNullOrEmpty(shortId)) yield break;

            ApiResult result = null;
            UrlShortsApi.FetchResult fetched = null;
            yield return UrlShortsApi.Get(shortId, (r, parsed) => { result = r; fetched = parsed; });

            // A missing result, failed request, missing payload or empty target is logged and
            // leaves nothing applied.
            if (result == null || !result.Success || fetched == null || string.IsNullOrEmpty(fetched.target))
            {
                Debug.LogWarning("URL short fetch failed: " + (result?.ErrorDetail ?? "unknown"));
                yield break;
            }

            // The fetched target is handed to the loader, which decides which pending link kind it
            // becomes; a rejected target is only logged.
            if (!GameDeepLinkLoader.TryApplyResolvedTarget(fetched.target))
                Debug.LogWarning("URL short target could not be applied: " + fetched.target);
        }

        private IEnumerator ConsumeUrlShortRoutine()
        {
            // After resolution a hosted list takes priority; otherwise an inline list, then a
            // single game, is consumed.
            yield return ResolveUrlShortIntoPendingRoutine();

            if (GameDeepLinkLoader.HasPendingHostedListId)
            {
                yield return ConsumeHostedGameListRoutine();
                yield break;
            }

            if (!GameDeepLinkLoader.TryConsumePendingList(disp))
                GameDeepLinkLoader.TryConsumePendingGame(disp);
        }

        private IEnumerator ConsumeHostedGameListRoutine()
        {
            // Nothing to fetch when the ID is null or empty.
            var listId = GameDeepLinkLoader.ConsumePendingHostedListId();
            if (string.IsNullOrEmpty(listId)) yield break;

            ApiResult result = null;
            GameListApi.FetchResult fetched = null;
            yield return GameListApi.Get(listId, (r, parsed) => { result = r; fetched = parsed; });

            // A failed fetch or a payload without a list is logged and no list session starts.
            if (result == null || !result.Success || fetched?.list == null)
            {
                Debug.LogWarning("Hosted game list fetch failed: " + (result?.ErrorDetail ?? "unknown"));
                yield break;
            }

            // Any competition session is cleared before the list session begins.
            disp.CompetitionSessionSCR?.Clear();
            // The list session controller is added lazily to the dispatcher's GameObject and
            // initialized only when first created.
            if (disp.GameListSessionSCR == null)
            {
                disp.GameListSessionSCR = disp.gameObject.AddComponent<GameListSessionController>();
                disp.GameListSessionSCR.Init(disp);
            }
            disp.GameListSessionSCR.Begin(fetched.list);
        }

        public void HideForQuit()
        {
            // Both the overlay root and the canvas object are hidden, each null-checked because
            // quit can happen before the UI is built.
            if (overlayRoot != null)
                overlayRoot.SetActive(false);
            if (overlayCanvas != null)
                overlayCanvas.gameObject.SetActive(false);
        }

        private void SetStatus(string text)
        {
            // Null-safe because the flow and load coroutines call it on every path.
            if (statusLabel != null)
                statusLabel.text = text;
        }

        private void BuildUiIfNeeded()
        {
            // Returns at once after the first build, so nothing is duplicated.
            if (uiBuilt) return;

            // Existing Canvas, CanvasScaler and GraphicRaycaster components on this object are
            // reused rather than added again.
            overlayCanvas = gameObject.GetComponent<Canvas>();
            if (overlayCanvas == null)
                overlayCanvas = gameObject.AddComponent<Canvas>();
            overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Screen-space overlay with sortingOrder 200 draws above overlay canvases with a lower
            // order.
            overlayCanvas.sortingOrder = 200;

            var scaler = gameObject.GetComponent<CanvasScaler>();
            if (scaler == null)
                scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1080f, 1920f);
            // Scales with screen size against the reference resolution, weighting width and height
            // equally.
            scaler.matchWidthOrHeight = 0.5f;

            if (gameObject.GetComponent<GraphicRaycaster>() == null)
                gameObject.AddComponent<GraphicRaycaster>();

            // The root stretches over the whole canvas; every presenter and the beta panel are
            // parented under it, so toggling it shows or hides them all.
            overlayRoot = new GameObject("StartupOverlayRoot", typeof(RectTransform));
            overlayRootRt = overlayRoot.GetComponent<RectTransform>();
            overlayRootRt.SetParent(overlayCanvas.transform, false);
            overlayRootRt.anchorMin = Vector2.zero;
            overlayRootRt.anchorMax = Vector2.one;
            overlayRootRt.offsetMin = Vector2.zero;
            overlayRootRt.offsetMax = Vector2.zero;

            var statusGo = new GameObject("Status", typeof(RectTransform));
            var statusRt = statusGo.GetComponent<RectTransform>();
            statusRt.SetParent(overlayRootRt, false);
            // The status label spans 10% to 90% of the width and 20% to 30% of the height of the
            // overlay root.
            statusRt.anchorMin = new Vector2(0.1f, 0.2f);
            statusRt.anchorMax = new Vector2(0.9f, 0.3f);
            statusRt.offsetMin = Vector2.zero;
            statusRt.offsetMax = Vector2.zero;
            statusLabel = statusGo.AddComponent<TextMeshProUGUI>();
            statusLabel.fontSize = MobileUiFontScale.ScaledTmpFontSize(22f);
            statusLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyBodyLabel(statusLabel);

            // Presenters are created in this order under the same root; later siblings draw above
            // earlier ones.
            languageSelectionPresenter = new LanguageSelectionOverlayPresenter(overlayRootRt, disp);
            languageSelectionPresenter.EnsureBuilt();

            // Language is read lazily: the user's settings language, or the current localization
            // language if settings are missing.
            deviceAgreementPresenter = new DeviceAgreementOverlayPresenter(overlayRootRt,
                () => disp.MyUserConf?.MyGameSettings?.LanguageCode ?? HexLocalization.CurrentLanguageCode,
                null,
                () => disp.RequestQuit());
            deviceAgreementPresenter.EnsureBuilt();

            onlineRequiredPresenter = new OnlineRequiredOverlayPresenter(overlayRootRt, disp);
            onlineRequiredPresenter.EnsureBuilt();

            anonymousNamePresenter = new AnonymousNameOverlayPresenter(overlayRootRt, disp, this);
            anonymousNamePresenter.EnsureBuilt();

            tutorialPresenter = new TutorialOverlayPresenter(overlayRootRt);
            tutorialPresenter.EnsureBuilt();

            // Built after the presenters so it draws above them; it has a single close button that
            // requests quit.
            betaExpiryPanel = BuildDialogPanel(overlayRootRt, "BetaExpiryPanel", "beta_expiry.title",
                out betaExpiryTitleLabel, out betaExpiryBodyLabel,
                ("panel.close", OnBetaExpiryClose));

            // The curtain is parented to the dispatcher's transform, not the overlay root, so
            // hiding the overlay does not hide it.
            var brandCurtainGo = new GameObject("BrandCurtainOverlay");
            brandCurtainGo.transform.SetParent(disp.transform, false);
            brandCurtain = brandCurtainGo.AddComponent<BrandCurtainOverlay>();
            brandCurtain.EnsureBuilt(disp.transform);

            uiBuilt = true;
        }

        /// <summary>
        /// Builds a full-screen, initially hidden dialog with a bold title, a scrollable body and
        /// one row of buttons, each given as a localization key and click handler; it returns the
        /// panel and hands back the title and body labels.
        /// </summary>
        private GameObject BuildDialogPanel(RectTransform parent, string name, string titleKey,
            out TextMeshProUGUI titleLabel, out TextMeshProUGUI bodyLabel,
            params (string labelKey, UnityEngine.Events.UnityAction onClick)[] buttons)
        {
            var panelGo = new GameObject(name, typeof(RectTransform));
            var panelRt = panelGo.GetComponent<RectTransform>();
            panelRt.SetParent(parent, false);
            panelRt.anchorMin = Vector2.zero;
            panelRt.anchorMax = Vector2.one;
            panelRt.offsetMin = Vector2.zero;
            panelRt.offsetMax = Vector2.zero;
            // Metrics come from the standard settings ratio and are stored in the field because
            // CreateOverlayButton reads them for each button.
            dialogMetrics = DialogLayoutMetrics.Compute(GameSettings.Standard().MinimalYXRatioPercent);

            var bg = panelGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(bg, SelleRixUiTheme.PanelBackground);
            // The raycast target on the full-screen background stops clicks from reaching UI
            // beneath the dialog.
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
            var titleLe = titleGo.AddComponent<LayoutElement>();
            // Title and button row both take flexible height, sharing extra vertical space while
            // keeping their minimum heights.
            titleLe.flexibleHeight = 1f;
            titleLe.minHeight = dialogMetrics.TitleRowHeight;
            titleLabel = titleGo.AddComponent<TextMeshProUGUI>();
            titleLabel.text = HexLocalization.Get(titleKey);
            titleLabel.fontSize = dialogMetrics.TitleFontSize;
            titleLabel.fontStyle = FontStyles.Bold;
            titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);

            // The body is created between title and buttons, which fixes its place in the vertical
            // layout.
            bodyLabel = SelleRixOverlayWidgets.CreateScrollableBody(panelGo.transform, dialogMetrics);

            var btnRowGo = new GameObject("Buttons", typeof(RectTransform));
            btnRowGo.transform.SetParent(panelGo.transform, false);
            var btnRowLe = btnRowGo.AddComponent<LayoutElement>();
            btnRowLe.flexibleHeight = 1f;
            btnRowLe.preferredHeight = dialogMetrics.ButtonHeight;
            btnRowLe.minHeight = dialogMetrics.ButtonHeight;
            var row = btnRowGo.AddComponent<HorizontalLayoutGroup>();
            row.spacing = dialogMetrics.Spacing;
            row.childAlignment = TextAnchor.MiddleCenter;
            row.childControlWidth = true;
            row.childForceExpandWidth = true;

            // Buttons are added left to right in argument order and expand evenly across the row.
            foreach (var (labelKey, onClick) in buttons)
                CreateOverlayButton(btnRowGo, labelKey, onClick);

            // Built hidden; callers activate the panel when needed.
            panelGo.SetActive(false);
            return panelGo;
        }

        private Button CreateOverlayButton(GameObject parent, string labelKey, UnityEngine.Events.UnityAction onClick)
        {
            // The GameObject name comes from the key with dots replaced, for example panel.close
            // becomes panel_close.
            var btnGo = new GameObject(labelKey.Replace('.', '_'), typeof(RectTransform));
            btnGo.transform.SetParent(parent.transform, false);
            var btnLe = btnGo.AddComponent<LayoutElement>();
            btnLe.minHeight = dialogMetrics.ButtonHeight;
            btnLe.preferredHeight = dialogMetrics.ButtonHeight;
            btnLe.flexibleWidth = 1f;

            var bg = btnGo.AddComponent<Image>();
            var btn = btnGo.AddComponent<Button>();
            btn.targetGraphic = bg;

            var textGo = new GameObject("Label", typeof(RectTransform));
            textGo.transform.SetParent(btnGo.transform, false);
            var textRt = textGo.GetComponent<RectTransform>();
            textRt.anchorMin = Vector2.zero;
            textRt.anchorMax = Vector2.one;
            textRt.offsetMin = Vector2.zero;
            textRt.offsetMax = Vector2.zero;
            var label = textGo.AddComponent<TextMeshProUGUI>();
            label.alignment = TextAlignmentOptions.Center;
            label.text = HexLocalization.Get(labelKey);
            // Applied after the label exists, since the button styling uses the same dialog
            // metrics.
            MobileUiFontScale.ApplyMenuActionButton(btn, dialogMetrics);

            // The handler is added to the button's click event, and the button is returned.
            btn.onClick.AddListener(onClick);
            return btn;
        }
    }
}
