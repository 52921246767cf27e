/*
 * Runs one tutorial session on the dispatcher's object. StartTutorialRoutine loads a program by
 * name and language. If loading fails, it shows a fallback panel; otherwise it hands the program
 * to BeginWithProgram, which wires the text bars, a play-field adapter and a command machine. Tick
 * advances the machine, but this class never calls it itself. Chapter navigation, cell commits and
 * REC targeting are forwarded to the machine. The active flag is the shared switch: clearing it
 * through Stop or the panel's Ok button ends the waiting loops and makes the queries return
 * permissive defaults.
 */
namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    using System.Collections;
    using Assets.Scripts.App;
    using Assets.Scripts.Conf;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;
    using Assets.Scripts.Scenes.SelleRix.Ui;

    /// <summary>
    /// Runs period-based tutorial programs on the GameScene play field.
    /// </summary>
    public sealed class TutorialSessionController : MonoBehaviour
    {
        private DispatcherScript disp;
        /// <summary>
        /// Null before BeginWithProgram and again after Stop, so the public calls check it or use
        /// ?. on it.
        /// </summary>
        private TutorialCommandMachine machine;
        private TutorialPlayFieldAdapter adapter;
        private TutorialTextBarController textBar;
        private TutorialTextBarBottomController bottomTextBar;
        private TutorialEdgeNavController edgeNav;
        private TutorialSwipeDetector swipeDetector;
        /// <summary>
        /// Built lazily once by EnsureUnavailablePanel and reused afterwards.
        /// </summary>
        private GameObject unavailablePanel;
        private bool useTouchSwipe;
        /// <summary>
        /// Set at the start of StartTutorialRoutine, before loading finishes. Cleared by Stop and
        /// by the unavailable panel's Ok button.
        /// </summary>
        private bool active;

        /// <summary>
        /// True during loading as well as while the machine runs.
        /// </summary>
        public bool IsActive
        {
            get { return active; }
        }

        public bool IsRunning
        {
            get { return active; }
        }

        public TutorialCommandMachine Machine
        {
            get { return machine; }
        }

        /// <summary>
        /// Returns null for a null dispatcher. Otherwise it reuses the component already on the
        /// dispatcher's object or adds one. In both cases disp is rebound to the given dispatcher.
        /// </summary>
        public static TutorialSessionController EnsureOn(DispatcherScript dispatcher)
        {
            if (dispatcher == null)
                return null;

            TutorialSessionController session =
                dispatcher.GetComponent<TutorialSessionController>();
            if (session != null)
            {
                session.disp = dispatcher;
                return session;
            }

            session = dispatcher.gameObject.AddComponent<TutorialSessionController>();
            session.disp = dispatcher;
            return session;
        }

        /// <summary>
        /// Loads the tutorial program, then starts the session.
        /// </summary>
        public IEnumerator StartTutorialRoutine(string name)
        {
            // Set before the first yield, so Stop or the Ok button can clear it while the program
            // loads. BeginWithProgram also needs it to be true.
            active = true;
            // The language comes from the user's game settings if all of them exist, otherwise
            // from the current localization code.
            string languageCode =
                disp?.MyUserConf?.MyGameSettings?.LanguageCode ?? HexLocalization.CurrentLanguageCode;

            TutorialLoadResult loadResult = null;
            // The load coroutine is yielded directly. The callback stores its result, and if the
            // callback never runs, loadResult stays null and is treated as a failure. With no name
            // given, "START" is requested.
            yield return TutorialClient.Load(
                name ?? "START",
                languageCode,
                delegate(TutorialLoadResult r) { loadResult = r; });

            if (loadResult == null || !loadResult.Success || loadResult.Program == null)
            {
                // Logs only when an error detail is present. A null result or one without detail
                // fails silently apart from the panel.
                if (!string.IsNullOrEmpty(loadResult?.ErrorDetail))
                    Debug.LogError("Tutorial load failed: " + loadResult.ErrorDetail);
                ShowUnavailable();
                // Waits frame by frame until the Ok button hides the panel and clears active, or
                // Stop does. If no panel could be built, the loop ends at once.
                while (active && unavailablePanel != null && unavailablePanel.activeSelf)
                    yield return null;
                active = false;
                // Ok after the start-up leads on to a normal game; a menu choice that stopped the session started its own.
                if (disp != null && disp.IsStartupComplete && disp.TutorialSession == this)
                    disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);
                yield break;
            }

            // Stop was called during loading, so the loaded program is dropped.
            if (!active)
                yield break;

            HideUnavailable();
            BeginWithProgram(loadResult.Program);
        }

        public void BeginWithProgram(TutorialProgram program)
        {
            // Does nothing unless a session is already active, so a direct caller must have set
            // active first. A missing game controller or a null program also returns early.
            if (!active || disp?.GameControllerSCR == null || program == null)
                return;

            active = true;

            // Both bars are fetched or created and then hidden. They are passed to the adapter
            // below.
            textBar = TutorialTextBarController.EnsureOn(disp);
            bottomTextBar = TutorialTextBarBottomController.EnsureOn(disp);
            if (textBar != null)
                textBar.gameObject.SetActive(false);
            if (bottomTextBar != null)
                bottomTextBar.gameObject.SetActive(false);

            // Hides the game message and target info bars for the session. Stop shows them again.
            HideGameMessageBar(true);

            adapter = new TutorialPlayFieldAdapter(disp.GameControllerSCR, textBar, bottomTextBar);
            machine = new TutorialCommandMachine(adapter);
            // Stop unsubscribes this handler before it calls machine.Stop, so OnTutorialFinished
            // cannot run from that call.
            machine.Finished += OnTutorialFinished;
            useTouchSwipe = ShouldUseTouchSwipe();
            swipeDetector = new TutorialSwipeDetector();

            // Play-field gestures stay off while the tutorial runs. Stop turns them back on.
            disp.GameControllerSCR.SetPlayFieldUserGesturesAllowed(false);

            // The edge buttons go on the canvas that holds the top bar. Without a top bar, no edge
            // navigation is created. Its last argument is true while touch swipe is off.
            RectTransform menuCanvas = textBar != null
                ? textBar.transform.parent as RectTransform
                : null;
            if (menuCanvas != null)
            {
                edgeNav = TutorialEdgeNavController.EnsureOn(menuCanvas, this, !useTouchSwipe);
            }

            ApplyTutorialPresentation();
            machine.Start(program);
            // Focus is cleared right after the start unless the first state is waiting for REC
            // input.
            HideFocusUnlessRecVal(machine.State, adapter);
            RefreshChapterNavButtons();
        }

        /// <summary>Clears the play-field focus unless the tutorial is waiting for REC input.</summary>
        public static void HideFocusUnlessRecVal(TutorialMachineState state, ITutorialPlayField field)
        {
            if (field == null || state == TutorialMachineState.WaitingRecVal)
                return;
            field.ClearPlayFieldFocus();
        }

        public void Tick(float deltaSeconds)
        {
            // A no-op before BeginWithProgram has created a machine and after Stop.
            if (!active || machine == null)
                return;
            machine.Tick(deltaSeconds);
            // The nav buttons and swipe handling are re-evaluated after every Tick because Tick
            // can change the machine state.
            RefreshChapterNavButtons();
            UpdateSwipeNavigation();
        }

        public void NextChapter()
        {
            // With no machine, this only refreshes the buttons, and RefreshChapterNavButtons
            // returns early.
            machine?.NextChapter();
            RefreshChapterNavButtons();
        }

        public void PreviousChapter()
        {
            machine?.PreviousChapter();
            RefreshChapterNavButtons();
        }

        public void NotifyCellCommitted(int x, int y, string text)
        {
            // There is no active check here. After Stop the machine is null and the commit is
            // ignored.
            machine?.OnCellTextCommitted(x, y, text);
        }

        public bool AllowsEditingCell(int x, int y)
        {
            // Outside a running tutorial every cell is editable.
            if (!active || machine == null)
                return true;
            return machine.AllowsEditingCell(x, y);
        }

        public bool TryGetRecValTarget(out int x, out int y)
        {
            // Outputs are zeroed first, so they are defined even when the result is false.
            x = 0;
            y = 0;
            if (!active || machine == null)
                return false;
            return machine.TryGetRecValTarget(out x, out y);
        }

        private void RefreshChapterNavButtons()
        {
            if (edgeNav == null || machine == null)
                return;
            // The edge buttons stay visible only while the machine waits for block navigation.
            edgeNav.SetPersistentVisible(machine.State == TutorialMachineState.WaitingForBlockNav);
        }

        /// <summary>
        /// Order: detach the finish handler, stop the machine, restore the focus lens, music, bars,
        /// message bars and panel, refresh the play field, re-enable gestures, then clear state.
        /// Each step checks for null, so a call before BeginWithProgram or a second call repeats
        /// only the UI resets.
        /// </summary>
        public void Stop()
        {
            if (machine != null)
            {
                machine.Finished -= OnTutorialFinished;
                machine.Stop();
            }

            adapter?.SetFocusLensVisible(true);
            adapter?.EndMusic();
            disp?.GameAudioSCR?.EndTutorialMusic();

            edgeNav?.Hide();

            textBar?.Hide();
            bottomTextBar?.Hide();
            HideGameMessageBar(false);
            HideUnavailable();

            ApplyTutorialPresentation();
            disp?.GameControllerSCR?.SetPlayFieldUserGesturesAllowed(true);

            active = false;
            machine = null;
            adapter = null;
            // Clears the dispatcher's registration only if it still points here, so a newer
            // session stays registered.
            if (disp != null && disp.TutorialSession == this)
                disp.TutorialSession = null;
        }

        private void ApplyTutorialPresentation()
        {
            disp?.GameControllerSCR?.RefreshPlayFieldFromSettings();
        }

        /// <summary>
        /// Relabels the edge buttons and, if the panel exists, its texts. The child paths "Label"
        /// and "Ok/Label" match the names EnsureUnavailablePanel gives them.
        /// </summary>
        public void ApplyLocalizedLabels()
        {
            if (edgeNav != null)
                edgeNav.ApplyLocalizedLabels();

            if (unavailablePanel == null)
                return;
            Transform label = unavailablePanel.transform.Find("Label");
            if (label != null)
            {
                TextMeshProUGUI text = label.GetComponent<TextMeshProUGUI>();
                if (text != null)
                    text.text = HexLocalization.Get("tutorial.unavailable");
            }
            Transform ok = unavailablePanel.transform.Find("Ok/Label");
            if (ok != null)
            {
                TextMeshProUGUI text = ok.GetComponent<TextMeshProUGUI>();
                if (text != null)
                    text.text = HexLocalization.Get("tutorial.done");
            }
        }

        /// <summary>
        /// Marks the tutorial completed and reads the start-up flag before Stop. It then clears the
        /// pending tutorial name. Only after start-up does it switch to a new game, activate the
        /// game controller and deactivate the menu.
        /// </summary>
        private void OnTutorialFinished()
        {
            TutorialService.MarkCompleted();
            bool startupComplete = disp != null && disp.IsStartupComplete;
            Stop();
            if (disp != null)
            {
                disp.PendingTutorialName = null;
                if (startupComplete)
                {
                    disp.SetMainStateGameMode(MainStateType.NewGame, GameModeType.Hexplayer);
                    if (disp.GameControllerGO != null)
                        disp.GameControllerGO.SetActive(true);
                    if (disp.MenuControllerGO != null)
                        disp.MenuControllerGO.SetActive(false);
                }
            }
        }

        private void UpdateSwipeNavigation()
        {
            // ShouldUseTouchSwipe returns false, so this returns here. The steps below run only
            // when swipe is on.
            if (!useTouchSwipe || swipeDetector == null || disp == null)
                return;

            InputState v = disp.GetInputState();
            if (v == null)
                return;

            // Pinch scale defaults to 1 when there is no view. If the classifier rejects swiping
            // at this zoom, any tracked gesture is dropped.
            float pinchScale = disp.GameControllerSCR?.PlayFieldView?.Scale ?? 1f;
            if (!PlayFieldGestureClassifier.AllowsTutorialSwipe(pinchScale))
            {
                swipeDetector.Cancel();
                return;
            }

            // A pinch or a suppressed pointer click cancels tracking, so a two-finger gesture
            // never counts as a swipe.
            if (v.pinchActive || v.suppressPointer0Click)
            {
                swipeDetector.Cancel();
                return;
            }

            // Returns after Begin, so a release reported in the same frame as the press is not
            // classified.
            if (v.down0)
            {
                swipeDetector.Begin(v.pos0);
                return;
            }

            // A release, drop or click ends tracking. Finger travel to the left goes to the next
            // chapter, and to the right goes to the previous one.
            if (v.up0 || v.derDrop0 || v.derClick0)
            {
                TutorialSwipeDirection swipe = swipeDetector.End(v.pos0);
                if (swipe == TutorialSwipeDirection.Left)
                    NextChapter();
                else if (swipe == TutorialSwipeDirection.Right)
                    PreviousChapter();
            }
        }

        /// <summary>Swipe navigation is turned off; chapters are changed with the edge buttons.</summary>
        private static bool ShouldUseTouchSwipe()
        {
            return false;
        }

        /// <summary>
        /// When hide is true, both the message bar and the target info bar are deactivated; when
        /// false, they are activated. Both are searched among inactive children too.
        /// </summary>
        private void HideGameMessageBar(bool hide)
        {
            if (disp?.UpperMenuControllerGO == null)
                return;
            GameMessageBarController bar =
                disp.UpperMenuControllerGO.GetComponentInChildren<GameMessageBarController>(true);
            if (bar != null)
                bar.gameObject.SetActive(!hide);
            TargetInfoBarController target =
                disp.UpperMenuControllerGO.GetComponentInChildren<TargetInfoBarController>(true);
            if (target != null)
                target.gameObject.SetActive(!hide);
        }

        private void ShowUnavailable()
        {
            // If the panel cannot be built for lack of a canvas, nothing is shown, and the wait
            // loop in StartTutorialRoutine ends at once.
            EnsureUnavailablePanel();
            if (unavailablePanel != null)
            {
                unavailablePanel.SetActive(true);
                // Takes the first text in hierarchy order, which is the body Label because it is
                // created before the Ok button.
                TextMeshProUGUI label = unavailablePanel.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                    label.text = HexLocalization.Get("tutorial.unavailable");
            }
        }

        private void HideUnavailable()
        {
            if (unavailablePanel != null)
                unavailablePanel.SetActive(false);
        }

        /// <summary>
        /// Built only once and only when the upper menu has a canvas. The panel spans 10–90% of the
        /// canvas width and 35–65% of its height.
        /// </summary>
        private void EnsureUnavailablePanel()
        {
            if (unavailablePanel != null)
                return;

            if (disp?.UpperMenuControllerGO == null)
                return;

            Canvas canvas = disp.UpperMenuControllerGO.GetComponentInChildren<Canvas>(true);
            if (canvas == null)
                return;

            RectTransform parent = canvas.GetComponent<RectTransform>();
            GameObject panel = new GameObject("TutorialUnavailable", typeof(RectTransform));
            panel.transform.SetParent(parent, false);
            RectTransform rect = panel.GetComponent<RectTransform>();
            rect.anchorMin = new Vector2(0.1f, 0.35f);
            rect.anchorMax = new Vector2(0.9f, 0.65f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            Image background = panel.AddComponent<Image>();
            background.color = SelleRixUiTheme.PanelBackground;

            GameObject labelGO = new GameObject("Label", typeof(RectTransform));
            labelGO.transform.SetParent(panel.transform, false);
            RectTransform labelRect = labelGO.GetComponent<RectTransform>();
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            // The larger bottom inset of 48 keeps the body text above the Ok button area at 8–28%
            // of the panel height.
            labelRect.offsetMin = new Vector2(24f, 48f);
            labelRect.offsetMax = new Vector2(-24f, -24f);
            TextMeshProUGUI text = labelGO.AddComponent<TextMeshProUGUI>();
            text.alignment = TextAlignmentOptions.Center;
            text.textWrappingMode = TextWrappingModes.Normal;
            text.fontSize = MobileUiFontScale.ScaledTmpFontSize(18f);
            text.color = SelleRixUiTheme.BodyText;
            text.text = HexLocalization.Get("tutorial.unavailable");

            GameObject okGO = new GameObject("Ok", typeof(RectTransform));
            okGO.transform.SetParent(panel.transform, false);
            RectTransform okRect = okGO.GetComponent<RectTransform>();
            okRect.anchorMin = new Vector2(0.35f, 0.08f);
            okRect.anchorMax = new Vector2(0.65f, 0.28f);
            okRect.offsetMin = Vector2.zero;
            okRect.offsetMax = Vector2.zero;
            Image okImage = okGO.AddComponent<Image>();
            okImage.color = SelleRixUiTheme.ButtonBackground;
            Button okButton = okGO.AddComponent<Button>();
            okButton.targetGraphic = okImage;
            // Hiding the panel and clearing active ends the wait loop in StartTutorialRoutine,
            // which then goes on to the new-game switch.
            okButton.onClick.AddListener(() =>
            {
                HideUnavailable();
                active = false;
            });

            GameObject okLabelGO = new GameObject("Label", typeof(RectTransform));
            okLabelGO.transform.SetParent(okGO.transform, false);
            RectTransform okLabelRect = okLabelGO.GetComponent<RectTransform>();
            okLabelRect.anchorMin = Vector2.zero;
            okLabelRect.anchorMax = Vector2.one;
            okLabelRect.offsetMin = Vector2.zero;
            okLabelRect.offsetMax = Vector2.zero;
            TextMeshProUGUI okLabel = okLabelGO.AddComponent<TextMeshProUGUI>();
            okLabel.alignment = TextAlignmentOptions.Center;
            okLabel.fontSize = MobileUiFontScale.ScaledTmpFontSize(16f);
            okLabel.color = SelleRixUiTheme.ButtonText;
            okLabel.text = HexLocalization.Get("tutorial.done");

            // Stored only once construction is complete, and kept inactive until ShowUnavailable.
            unavailablePanel = panel;
            panel.SetActive(false);
        }
    }
}
