/*
 * Runs one game screen. Init copies layout values from the dispatcher's game settings and picks
 * the session mode, the active number representation and the allowed-number set. It turns
 * percentage areas into world rectangles for the play field and the choice field, then builds
 * GameLogic and a Game, places the received board and starts the user event machine. Each tick,
 * input from the shared InputState becomes a UserEvent; only when the event machine reports a game
 * event does GameLogic process it. Init must run before the tick methods, because they read the
 * state it sets.
 */
using Assets.Scripts.Util;
using Assets.Scripts.Conf;
using Assets.Scripts.App;
using Assets.Scripts.Scenes.SelleRix.Tutorial;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using Rectangle = Assets.Scripts.Util.HexagonUtil.Rectangle;

namespace Assets.Scripts.Scenes.SelleRix
{
    using Prefabs;

    /// <summary>
    /// The public layout fields are overwritten from GameSettings in Init, and the choice-field
    /// ones again in RebuildChoiceFieldForActiveRepresentation. Values set on the component itself
    /// therefore don't outlast Init.
    /// </summary>
    public class GameControllerScript : MonoBehaviour
    {
        public GameSettings gamset;
        /// <summary>
        /// Percent fields give an area as a share, from 0 to 100, of the virtual screen's width or
        /// height. ConvertAreaPercentageInRectangle maps them to world coordinates. The Background
        /// pair is the outer frame and the other pair is the inner hex area.
        /// </summary>
        public double PlayFieldBackgroundFromXPercent;
        public double PlayFieldBackgroundToXPercent;
        public double PlayFieldBackgroundFromYPercent;
        public double PlayFieldBackgroundToYPercent;
        public double PlayFieldFromXPercent;
        public double PlayFieldToXPercent;
        public double PlayFieldFromYPercent;
        public double PlayFieldToYPercent;
        public Color PlayFieldBackgroundColor;
        public int PlayFieldColumnCount;
        /// <summary>
        /// Passed together with the column count to FieldScript.Init and to
        /// GameSource.CreateGameByLevel, so both get the same grid size.
        /// </summary>
        public int PlayFieldHalfRowCount;
        public double ChoiceFieldBackgroundFromXPercent;
        public double ChoiceFieldBackgroundToXPercent;
        public double ChoiceFieldBackgroundFromYPercent;
        public double ChoiceFieldBackgroundToYPercent;
        public double ChoiceFieldFromXPercent;
        public double ChoiceFieldToXPercent;
        public double ChoiceFieldFromYPercent;
        public double ChoiceFieldToYPercent;
        public Color ChoiceFieldBackgroundColor;
        public int ChoiceFieldColumnCount;
        public int ChoiceFieldHalfRowCount;
        /// <summary>
        /// Maps each key to the choice-field cell it stands for, with x as the column and y as the
        /// row (as in GetObj(col, row)), plus a logical text that HexLocalization turns into
        /// purpose and display text. The key set also decides which choice cells
        /// intializeChoiceField shows.
        /// </summary>
        public Dictionary<KeyCode, (int x, int y, string text)> ChoiceFieldKeysAndTexts;
        
        /// <summary>
        /// Found by the name "PlayField" only while null, so a repeated Init reuses the object
        /// found the first time.
        /// </summary>
        GameObject playFieldGO;
        GameObject choiceFieldGO;
        public GameObject FocusLensGO;

        public FieldScript PlayFieldScript { get => _playFieldScript; }
        public FieldScript ChoiceFieldScript { get => _choiceFieldScript; }
        public PlayFieldView PlayFieldView => playFieldView;
        public GameLogic MyGameLogic => gameLogic;
        /// <summary>
        /// Backs PlayFieldScript. Init looks it up from playFieldGO only while it is null.
        /// </summary>
        public FieldScript _playFieldScript;
        FieldScript _choiceFieldScript;
        PlayFieldView playFieldView;
        Rectangle playFieldBackgroundRectOuter;
        Rectangle playFieldBackgroundRectInner;
        Rectangle choiceFieldBackgroundRectOuter;
        Rectangle choiceFieldBackgroundRectInner;

        /// <summary>
        /// Play-field borders read from FieldScript after its Init. They set the PlayFieldView
        /// viewport and bound the play-field click test, which is checked in layout coordinates,
        /// not world ones.
        /// </summary>
        float playFieldLeftBorderX;
        float playFieldRightBorderX;
        float playFieldBottomBorderY;
        float playFieldTopBorderY;

        /// <summary>
        /// World bounds of the outer choice-field background rectangle. Clicks and gestures are
        /// tested against them on raw world positions, so zoom and pan of the play field don't move
        /// the choice-field hit area.
        /// </summary>
        float choiceFieldHitLeftX;
        float choiceFieldHitRightX;
        float choiceFieldHitBottomY;
        float choiceFieldHitTopY;

        /// <summary>
        /// Side-margin objects, created only when the virtual screen is narrower than the physical
        /// one; see UpdateVirtualScreenMargins.
        /// </summary>
        GameObject leftVirtualScreenMarginGO;
        GameObject rightVirtualScreenMarginGO;
        public DispatcherScript Disp;

        GameLogic gameLogic;
        GameMessageBarController messageBar;
        TargetInfoBarController targetInfoBar;
        GameSource gameSource;

        public InputState MyInputState;


        /// <summary>
        /// A single instance that UpdateUserInputCheckEvent rewrites on every call. It is either
        /// set to no event or given a type and a clicked cell.
        /// </summary>
        public UserEvent MyUserEvent = new UserEvent();
        public UserEventMachine MyUserEventMachine;
        public GameEventContainer MyGameEventContainer = new GameEventContainer();

        /// <summary>Tafelgrundfarbe nach aktivem Tutorial- oder Spielmodus.</summary>
        public FieldSessionMode CurrentFieldSessionMode { get; private set; } = FieldSessionMode.GeneratedPlay;

        /// <summary>
        /// The order of the checks decides ties. Hexcreator wins over everything, then a pending
        /// tutorial gives OwnPlay, then an active competition gives CompetitionPlay, and only then
        /// does FieldBackgroundConfig decide. Example: a pending tutorial while the game mode is
        /// Hexcreator gives Edit, not OwnPlay.
        /// </summary>
        public static FieldSessionMode ResolveInitFieldSessionMode(
            bool pendingTutorial, bool competitionActive, GameModeType gameMode, bool hasPresetGame)
        {
            if (gameMode == GameModeType.Hexcreator)
                return FieldSessionMode.Edit;
            if (pendingTutorial)
                return FieldSessionMode.OwnPlay;
            if (competitionActive)
                return FieldSessionMode.CompetitionPlay;
            // A Tutorial game mode with no tutorial pending is resolved as if it were Hexplayer.
            if (gameMode == GameModeType.Tutorial)
                gameMode = GameModeType.Hexplayer;
            return FieldBackgroundConfig.ResolveSessionMode(gameMode, hasPresetGame);
        }

        /// <summary>
        /// Precondition: argDisp.MyUserConf is set, because its GameSettings are read at once. The
        /// step order matters. Codes must be active before the choice layout is picked,
        /// FieldScript.Init must run before its borders are read, and SetGame must run before
        /// PlaceReceivedBoard.
        /// </summary>
        public void Init(DispatcherScript argDisp)
        {
            Disp = argDisp;
            gamset = argDisp.MyUserConf.MyGameSettings;

            PlayFieldBackgroundFromXPercent = gamset.PlayFieldBackgroundFromXPercent;
            PlayFieldBackgroundToXPercent = gamset.PlayFieldBackgroundToXPercent;
            PlayFieldBackgroundFromYPercent = gamset.PlayFieldBackgroundFromYPercent;
            PlayFieldBackgroundToYPercent = gamset.PlayFieldBackgroundToYPercent;
            PlayFieldFromXPercent = gamset.PlayFieldFromXPercent;
            PlayFieldToXPercent = gamset.PlayFieldToXPercent;
            PlayFieldFromYPercent = gamset.PlayFieldFromYPercent;
            PlayFieldToYPercent = gamset.PlayFieldToYPercent;
            // Resolved before the colours below, since both background colours depend on the
            // session mode.
            CurrentFieldSessionMode = ResolveInitFieldSessionMode(
                !string.IsNullOrEmpty(Disp.PendingTutorialName),
                Disp.CompetitionSessionSCR != null && Disp.CompetitionSessionSCR.IsActive,
                Disp.GameMode,
                Disp.PendingPresetGame != null);
            PlayFieldBackgroundColor = FieldBackgroundConfig.GetPlayFieldColor(CurrentFieldSessionMode);
            PlayFieldColumnCount = gamset.PlayFieldColumnCount;
            PlayFieldHalfRowCount = gamset.PlayFieldHalfRowCount;

            // Only a non-preset game may coerce the user's representation setting and save it. A
            // preset game takes its representation and number-set codes from itself and leaves the
            // saved settings unchanged.
            bool isPresetGame = (Disp.PendingPresetGame != null);
            if (!isPresetGame && gamset.CoerceNumberRepresentationForSignMode())
                Disp.MyUserConf?.SaveGameSettings();
            string repCode = (!isPresetGame) ? gamset.NumberRepresentationCode : Disp.PendingPresetGame.RepresentationCode;
            string allowedCode = (!isPresetGame) ? gamset.ResolvedNumberSetCode : Disp.PendingPresetGame.AllowedNumbersCode;
            // Endliche Menge erzwingt 10er-Darstellung
            if (NumberSet.TryParse(allowedCode, out NumberSetSpec setSpec) && setSpec.IsFinite)
                repCode = "10";

            // The choice-field layout key just below reads NumberRepresentation.Active and
            // NumberSet.Active, so these codes must be active before it.
            NumberRepresentation.SetActive(repCode);
            AllowedNumbers.SetActive(allowedCode);

            // Auswahlfeld-Layout nach Darstellung und zulässiger Menge
            bool displayBase16 = NumberRepresentation.Active.UsesChoiceFieldBase16
                || NumberSet.Active.RequiresHexChoiceField;
            // The layout depends on two inputs: whether the mode is play-like, and whether the hex
            // digit layout is needed, either by the representation or by the allowed set.
            string choiceKey = GameApp.ChoiceFieldKey(Disp.IsPlayLikeMode, displayBase16);
            ChoiceFieldStruct choiceLayout = gamset.ChoiceFields[choiceKey];
            ChoiceFieldBackgroundFromXPercent = choiceLayout.BackgroundFromXPercent;
            ChoiceFieldBackgroundToXPercent = choiceLayout.BackgroundToXPercent;
            ChoiceFieldBackgroundFromYPercent = choiceLayout.BackgroundFromYPercent;
            ChoiceFieldBackgroundToYPercent = choiceLayout.BackgroundToYPercent;
            ChoiceFieldFromXPercent = choiceLayout.FromXPercent;
            ChoiceFieldToXPercent = choiceLayout.ToXPercent;
            ChoiceFieldFromYPercent = choiceLayout.FromYPercent;
            ChoiceFieldToYPercent = choiceLayout.ToYPercent;
            ChoiceFieldBackgroundColor = FieldBackgroundConfig.GetChoiceFieldColor(CurrentFieldSessionMode);
            ChoiceFieldColumnCount = choiceLayout.ColumnCount;
            ChoiceFieldHalfRowCount = choiceLayout.HalfRowCount;
            ChoiceFieldKeysAndTexts = choiceLayout.KeysAndTexts;

            // The dispatcher's input object, read again on each tick by the input, gesture and
            // auto-confirm paths.
            MyInputState = Disp.GetInputState();


            MyUserEventMachine = UserEventMachine.GetInstance(this);

            // Both rectangles come from the virtual screen and camera as they are at this moment.
            // A later change of screen size is not applied unless these lines run again.
            playFieldBackgroundRectOuter = ConvertAreaPercentageInRectangle(PlayFieldBackgroundFromXPercent, PlayFieldBackgroundToXPercent, PlayFieldBackgroundFromYPercent, PlayFieldBackgroundToYPercent);
            playFieldBackgroundRectInner = ConvertAreaPercentageInRectangle(PlayFieldFromXPercent, PlayFieldToXPercent, PlayFieldFromYPercent, PlayFieldToYPercent);
            playFieldGO = (playFieldGO == null) ? GameObject.Find("PlayField") : playFieldGO;
            _playFieldScript = (_playFieldScript == null) ? playFieldGO.GetComponent<FieldScript>() : _playFieldScript;
            // Field type and rectangles are set before FieldScript.Init, which then receives the
            // colour and the grid size.
            _playFieldScript.MyFieldType = FieldType.PlayField;
            _playFieldScript.setRectangles(playFieldBackgroundRectOuter, playFieldBackgroundRectInner);
            _playFieldScript.Init(this, PlayFieldBackgroundColor, PlayFieldColumnCount, PlayFieldHalfRowCount);

            choiceFieldBackgroundRectOuter = ConvertAreaPercentageInRectangle(ChoiceFieldBackgroundFromXPercent, ChoiceFieldBackgroundToXPercent, ChoiceFieldBackgroundFromYPercent, ChoiceFieldBackgroundToYPercent);
            choiceFieldBackgroundRectInner = ConvertAreaPercentageInRectangle(ChoiceFieldFromXPercent, ChoiceFieldToXPercent, ChoiceFieldFromYPercent, ChoiceFieldToYPercent);
            choiceFieldGO = (choiceFieldGO == null) ? GameObject.Find("ChoiceField") : choiceFieldGO;
            _choiceFieldScript = (_choiceFieldScript == null) ? choiceFieldGO.GetComponent<FieldScript>() : _choiceFieldScript; ;
            _choiceFieldScript.MyFieldType = FieldType.ChooseField;
            _choiceFieldScript.setRectangles(choiceFieldBackgroundRectOuter, choiceFieldBackgroundRectInner);
            _choiceFieldScript.Init(this, ChoiceFieldBackgroundColor, ChoiceFieldColumnCount, ChoiceFieldHalfRowCount);


            // These getters are valid only after FieldScript.Init. EnsurePlayFieldViewConfigured
            // uses the values, so these lines must stay above that call.
            playFieldLeftBorderX = _playFieldScript.getLeftBorderX();
            playFieldRightBorderX = _playFieldScript.getRightBorderX();
            playFieldBottomBorderY = _playFieldScript.getBottomBorderY();
            playFieldTopBorderY = _playFieldScript.getTopBorderY();
            EnsurePlayFieldViewConfigured();
            CacheChoiceFieldHitBounds();
            MyUserEvent.Init();

            // Both fields are cleared before the choice field is filled and before any board is
            // placed.
            _playFieldScript.ResetHexas();
            _choiceFieldScript.ResetHexas();

            // This runs before gameLogic exists, so the target-button check in
            // intializeChoiceField falls back to TargetingMode.Standard during Init.
            intializeChoiceField();

            // GameLogic receives this controller, and GameSource is built on top of that
            // GameLogic, so gameLogic must come first.
            gameLogic = new GameLogic(this);
            gameSource = new GameSource(gameLogic);
            MyGameEventContainer.Init();

            // Four cases, in priority order: a preset game, then a blank tutorial board, then a
            // blank creator board, then a game generated from the current level.
            Game game;
            Game presetGame = Disp.PendingPresetGame;
            bool receivedPreset = (presetGame != null);
            bool isTutorialBoard = !string.IsNullOrEmpty(Disp.PendingTutorialName);
            if (presetGame != null)
            {
                // The pending preset is consumed here, so the next Init won't load it again.
                Disp.PendingPresetGame = null;
                _playFieldScript.ResetHexas();
                game = presetGame;
            }
            else if (isTutorialBoard)
            {
                _playFieldScript.ResetHexas();
                game = new Game { r = repCode, n = allowedCode };
            }
            else if (Disp.GameMode == GameModeType.Hexcreator)
            {
                // The creator board gets no extra ResetHexas, because the play field was already
                // reset above.
                game = new Game { r = repCode, n = allowedCode };
            }
            else
            {
                // The generated game's r and n are replaced with the codes resolved above, which
                // may include the forced "10" code.
                game = gameSource.CreateGameByLevel(gamset.CurrentGameLevel, PlayFieldColumnCount, PlayFieldHalfRowCount);
                game.r = repCode;
                game.n = allowedCode;
                _playFieldScript.ResetHexas();
            }

            // Codes are activated again from the chosen Game itself before SetGame. The choice
            // field, however, was laid out from the earlier activation.
            NumberRepresentation.SetActive(game.RepresentationCode);
            AllowedNumbers.SetActive(game.AllowedNumbersCode);
            gameLogic.SetGame(game);
            // PlaceReceivedBoard reads gameLogic.CurrentGame, so it must run after SetGame.
            PlaceReceivedBoard(receivedPreset);

            FocusLensGO = HierarchyUtil.FindByNameInHierarchy(gameObject, "FocusLens");
            FocusLensGeometry.ShowForPlay(FocusLensGO, gamset.FocusLensColor);
            MyGameEventContainer.Init();
            // A tutorial board hides the focus lens and starts the event machine with no focus.
            // Any other board starts at gameLogic.GetFirstFocus().
            if (isTutorialBoard)
            {
                FocusLensGeometry.SetVisible(FocusLensGO, false);
                MyUserEventMachine.Init(null);
            }
            else
                MyUserEventMachine.Init(gameLogic.GetFirstFocus());
            RefreshGameMessageBar();
            UpdateVirtualScreenMargins();
            // On a tutorial board every existing play cell is blanked, shown and set to Disabled.
            // Rows are counted per column, since columns may differ in length, and empty slots are
            // skipped.
            if (isTutorialBoard)
            {
                for (int col = 0; col < _playFieldScript.HpArr.GetColumnCount(); col++)
                    for (int row = 0; row < _playFieldScript.HpArr.GetRowCount(col); row++)
                    {
                        HexaScript h = _playFieldScript.HpArr.GetObj(col, row);
                        if (h == null) continue;
                        h.Text = "";
                        h.IsVisible = true;
                        h.gameObject.SetActive(true);
                        h.MyState = HexaState.Disabled;
                    }
            }
        }

        /// <summary>
        /// The show-solution request is read and cleared at once, so it affects only this
        /// placement, whatever action results. Any action not listed in the switch leaves the board
        /// as SetGame left it.
        /// </summary>
        void PlaceReceivedBoard(bool receivedPreset)
        {
            bool wantSolution = Disp.PendingEnterShowSolutionMode;
            Disp.PendingEnterShowSolutionMode = false;
            ReceivedBoardAction action = MenuControllerScript.ResolveReceivedBoardAction(
                Disp.GameMode, gameLogic.CurrentGame, receivedPreset, wantSolution);

            switch (action)
            {
                case ReceivedBoardAction.ApplyState:
                    gameLogic.ApplyStateCellsToPlayField(gameLogic.CurrentGame.st);
                    break;
                case ReceivedBoardAction.ApplySolutionEditable:
                    gameLogic.ApplySolutionCellsToPlayField(gameLogic.CurrentGame.sol);
                    break;
                case ReceivedBoardAction.ShowSolutionReadOnly:
                    gameLogic.EnterShowSolutionMode();
                    break;
            }
        }

        /// <summary>
        /// Unlike ApplyRepresentation, this skips the finite-set and value-compatibility checks and
        /// doesn't reformat play-field values. It returns false only for an unknown code.
        /// </summary>
        public bool ForceTutorialRepresentation(string code)
        {
            if (!NumberRepresentation.TryGet(code, out NumberRepresentation.Spec spec))
                return false;
            NumberRepresentation.SetActive(spec);
            if (gameLogic?.CurrentGame != null)
                gameLogic.CurrentGame.r = spec.Code;
            RebuildChoiceFieldForActiveRepresentation();
            TargetInfoBar()?.RefreshRepresentationWidget();
            AwardsBarController.EnsureOn(Disp)?.RefreshTargetChip();
            return true;
        }

        /// <summary>
        /// Any mode other than "edit", compared case-insensitively, selects Hexplayer and OwnPlay;
        /// this includes null or an empty string.
        /// </summary>
        public void ApplyTutorialMode(string mode)
        {
            if (string.Equals(mode, "edit", StringComparison.OrdinalIgnoreCase))
            {
                Disp.SetMainStateGameMode(MainStateType.InGame, GameModeType.Hexcreator);
                CurrentFieldSessionMode = FieldSessionMode.Edit;
            }
            else
            {
                Disp.SetMainStateGameMode(MainStateType.InGame, GameModeType.Hexplayer);
                CurrentFieldSessionMode = FieldSessionMode.OwnPlay;
            }

            // Colours are applied before the rebuild, because a grid change there re-inits the
            // choice FieldScript with ChoiceFieldBackgroundColor.
            ApplyFieldSessionColors(CurrentFieldSessionMode);
            RebuildChoiceFieldForActiveRepresentation();
            messageBar?.RefreshMode();
            TargetInfoBar()?.RefreshMode();
            AwardsBarController.EnsureOn(Disp)?.RefreshTargetChip();
        }

        /// <summary>Farben nach Hauptmenü-Moduswechsel (Hexcreator/Hexplayer).</summary>
        public void SyncFieldSessionVisualsToGameMode()
        {
            if (Disp == null)
                return;
            // Nothing is changed when the resolved visual mode already matches the current one.
            FieldSessionMode desired = FieldBackgroundConfig.ResolveVisualSessionMode(
                Disp.GameMode, CurrentFieldSessionMode);
            if (desired == CurrentFieldSessionMode)
                return;
            ApplyFieldSessionColors(desired);
        }

        /// <summary>
        /// Stores the mode and both colours in fields, not only on the field scripts, so a later
        /// choice-field re-init picks up the new colour.
        /// </summary>
        void ApplyFieldSessionColors(FieldSessionMode mode)
        {
            CurrentFieldSessionMode = mode;
            PlayFieldBackgroundColor = FieldBackgroundConfig.GetPlayFieldColor(mode);
            ChoiceFieldBackgroundColor = FieldBackgroundConfig.GetChoiceFieldColor(mode);
            _playFieldScript?.SetBackgroundColor(PlayFieldBackgroundColor);
            _choiceFieldScript?.SetBackgroundColor(ChoiceFieldBackgroundColor);
        }

        /// <summary>
        /// The message bar is looked up lazily. During an active competition its status line
        /// replaces the text the bar would otherwise take from the game.
        /// </summary>
        public void RefreshGameMessageBar()
        {
            if (messageBar == null)
                messageBar = GameMessageBarController.EnsureOn(Disp);
            messageBar?.RefreshMode();
            TargetInfoBar()?.RefreshMode();
            if (Disp?.CompetitionSessionSCR != null && Disp.CompetitionSessionSCR.IsActive)
                messageBar?.SetCompetitionStatus(Disp.CompetitionSessionSCR.FormatStatusLine());
            else
                messageBar?.RefreshFromGame();
        }

        /// <summary>
        /// Cached after the first successful EnsureOn. While that returns null, each call tries
        /// again.
        /// </summary>
        TargetInfoBarController TargetInfoBar()
        {
            if (targetInfoBar == null)
                targetInfoBar = TargetInfoBarController.EnsureOn(Disp);
            return targetInfoBar;
        }

        /// <summary>Darstellung am fertigen Board: Werte bleiben beim Kopf-Zahlenwert.</summary>
        public bool ApplyRepresentation(string code)
        {
            // Rejected in three cases: the code is unknown, the active set is finite (finite sets
            // are pinned to the "10" code), or there is no current game.
            if (!NumberRepresentation.TryGet(code, out NumberRepresentation.Spec spec))
                return false;
            if (NumberSet.Active.IsFinite)
                return false;
            if (gameLogic?.CurrentGame == null)
                return false;

            string newCode = spec.Code;
            // Asking for the already active code only refreshes the widget and counts as success.
            if (string.Equals(newCode, NumberRepresentation.Active.Code, StringComparison.Ordinal))
            {
                TargetInfoBar()?.RefreshRepresentationWidget();
                return true;
            }

            // Nur bei gleichen Trägern: alle Feldwerte müssen gleichzeitig passen
            IReadOnlyList<string> validCodes = NumberRepresentation.GetCodesCompatibleWith(
                gameLogic.CollectPlayFieldIntegerValues(),
                NumberRepresentation.Active.Code,
                excludeComplements: !AllowedNumbers.AllowsComplementRepresentations);
            bool compatible = false;
            for (int i = 0; i < validCodes.Count; i++)
                if (string.Equals(validCodes[i], newCode, StringComparison.Ordinal)) { compatible = true; break; }
            if (!compatible)
                return false;

            // Order: store the code in the game, reformat the cell texts, and in Hexcreator copy
            // the play field back into the game. Only then is the choice field rebuilt and are the
            // widgets refreshed.
            gameLogic.CurrentGame.r = newCode;
            gameLogic.ReformatPlayFieldTo(spec);
            if (Disp.GameMode == GameModeType.Hexcreator)
                gameLogic.SyncGameFromPlayField();
            RebuildChoiceFieldForActiveRepresentation();
            TargetInfoBar()?.RefreshRepresentationWidget();
            AwardsBarController.EnsureOn(Disp)?.RefreshTargetChip();
            return true;
        }

        /// <summary>Zulässige-Zahlen-Profil live anwenden; bestehende Werte dürfen übrig bleiben.</summary>
        public bool ApplyAllowedNumbers(string code)
        {
            // Returns false, leaving everything unchanged, when the code is unknown, there is no
            // game, or the code can't be parsed as a number set.
            if (!AllowedNumbers.TryGet(code, out string canonical))
                return false;
            if (gameLogic?.CurrentGame == null)
                return false;

            // Reapplying the already active code only refreshes the widget.
            if (string.Equals(canonical, AllowedNumbers.ActiveCode, StringComparison.Ordinal))
            {
                TargetInfoBar()?.RefreshAllowedNumbersWidget();
                return true;
            }

            if (!NumberSet.TryParse(canonical, out NumberSetSpec spec))
                return false;

            // Restriktiver Wechsel: auch bereits belegte Felder müssen die Menge erfüllen
            var existing = new List<(HexaScript hex, int value)>();
            // The scan can return false partway through, but nothing has been changed at that
            // point, so a rejection leaves both game and field as they were. Empty cells are
            // skipped. Example: cells holding 3 and 7 with a new set lacking 7 return false. If
            // the grid data is missing, no cells are checked and the switch is allowed.
            if (gameLogic?.PlayFieldScript?.getHpArr()?.data != null)
                foreach (HexaScript[] row in gameLogic.PlayFieldScript.getHpArr().data)
                    if (row != null)
                        foreach (HexaScript h in row)
                        {
                            if (h == null) continue;
                            int? cur = h.GetValue();
                            if (cur == null) continue;
                            if (!spec.IsElement(cur.Value))
                                return false;
                            existing.Add((h, cur.Value));
                        }

            // The new set is stored in the game and activated only after every filled cell has
            // passed the check.
            gameLogic.CurrentGame.n = canonical;
            AllowedNumbers.SetActive(canonical);

            // Bestand in neuer Menge anzeigen (auch ohne Darstellungs-Wechsel)
            foreach ((HexaScript hex, int value) in existing)
                hex.Text = NumberSet.FormatActive(value);

            // Endliche Menge erzwingt Ganzzahl-Darstellung
            if (spec.IsFinite)
            {
                gameLogic.CurrentGame.r = "10";
                NumberRepresentation.SetActive("10");
            }

            // Komplement-Darstellung bei unendlicher Menge auf Standard-Basis zurückführen
            NumberRepresentation.Spec cur2 = NumberRepresentation.Active;
            if (cur2 != null && cur2.IsComplement && !spec.IsFinite)
                ApplyRepresentation(NumberRepresentation.ToStandardRadixCode(cur2.Code));
            else
            {
                RebuildChoiceFieldForActiveRepresentation();
                TargetInfoBar()?.RefreshRepresentationWidget();
            }

            // In Hexcreator the game record is rebuilt from the play field, so it holds the
            // relabelled values.
            if (Disp.GameMode == GameModeType.Hexcreator)
                gameLogic.SyncGameFromPlayField();
            TargetInfoBar()?.RefreshAllowedNumbersWidget();
            return true;
        }

        /// <summary>Auswahlfeld für Darstellung/Counter neu layouten.</summary>
        public void RebuildChoiceFieldForActiveRepresentation()
        {
            if (gamset == null || _choiceFieldScript == null || Disp == null)
                return;

            bool displayBase16 = NumberRepresentation.Active.UsesChoiceFieldBase16
                || NumberSet.Active.RequiresHexChoiceField;
            string choiceKey = GameApp.ChoiceFieldKey(Disp.IsPlayLikeMode, displayBase16);
            ChoiceFieldStruct layout = gamset.ChoiceFields[choiceKey];
            // Must be computed before the fields below are overwritten, since it compares the old
            // grid size with the new layout.
            bool gridChanged = ChoiceFieldColumnCount != layout.ColumnCount
                || ChoiceFieldHalfRowCount != layout.HalfRowCount;

            ChoiceFieldBackgroundFromXPercent = layout.BackgroundFromXPercent;
            ChoiceFieldBackgroundToXPercent = layout.BackgroundToXPercent;
            ChoiceFieldBackgroundFromYPercent = layout.BackgroundFromYPercent;
            ChoiceFieldBackgroundToYPercent = layout.BackgroundToYPercent;
            ChoiceFieldFromXPercent = layout.FromXPercent;
            ChoiceFieldToXPercent = layout.ToXPercent;
            ChoiceFieldFromYPercent = layout.FromYPercent;
            ChoiceFieldToYPercent = layout.ToYPercent;
            ChoiceFieldColumnCount = layout.ColumnCount;
            ChoiceFieldHalfRowCount = layout.HalfRowCount;
            ChoiceFieldKeysAndTexts = layout.KeysAndTexts;

            // Rectangles, the FieldScript re-init and the hit bounds are redone only when the
            // column or half-row count changes. With the same grid, only the stored percent values
            // and keys change.
            if (gridChanged)
            {
                choiceFieldBackgroundRectOuter = ConvertAreaPercentageInRectangle(
                    ChoiceFieldBackgroundFromXPercent, ChoiceFieldBackgroundToXPercent,
                    ChoiceFieldBackgroundFromYPercent, ChoiceFieldBackgroundToYPercent);
                choiceFieldBackgroundRectInner = ConvertAreaPercentageInRectangle(
                    ChoiceFieldFromXPercent, ChoiceFieldToXPercent,
                    ChoiceFieldFromYPercent, ChoiceFieldToYPercent);
                _choiceFieldScript.setRectangles(choiceFieldBackgroundRectOuter, choiceFieldBackgroundRectInner);
                _choiceFieldScript.Init(this, ChoiceFieldBackgroundColor, ChoiceFieldColumnCount, ChoiceFieldHalfRowCount);
                CacheChoiceFieldHitBounds();
            }

            // Cells are always reset and refilled, so digit enabling follows the active
            // representation and set even when the grid stays the same.
            _choiceFieldScript.ResetHexas();
            intializeChoiceField();
        }



        /// <summary>
        /// Returns true only when MyUserEvent holds a click on a choice cell or a play cell. If a
        /// pointer click and a key press come in the same tick, the click wins.
        /// </summary>
        bool UpdateUserInputCheckEvent()
        {
            // compute events 
            if (!MyInputState.derClick0 && MyInputState.keyDown == KeyCode.None)
            {
                MyUserEvent.SetNoEvent();
                return false;
            }

            // A pointer click the input state has marked as suppressed produces no event.
            if (MyInputState.derClick0 && MyInputState.suppressPointer0Click)
            {
                MyUserEvent.SetNoEvent();
                return false;
            }

            if (MyInputState.derClick0)
            {
                // Uses the press-down position, not the current pointer position. The choice field
                // is tested in world coordinates and the play field in layout coordinates, which
                // undoes the PlayFieldView zoom and pan.
                Vector3 worldPos = ScreenPointToWorld(MyInputState.lastDownPos0);
                Vector2 layoutPos = playFieldView != null ? playFieldView.WorldToLayout(worldPos) : new Vector2(worldPos.x, worldPos.y);
                bool clickingChoiceField = IsWorldInChoiceField(worldPos);
                bool clickingPlayField = PlayFieldPointerHit.Contains(
                    layoutPos.x, layoutPos.y,
                    playFieldLeftBorderX, playFieldBottomBorderY, playFieldRightBorderX, playFieldTopBorderY);

                // Classify chooses between the two hit results. Anything other than the two click
                // types yields no event.
                UserEventType clickType = PlayFieldPointerHit.Classify(clickingChoiceField, clickingPlayField);
                if (clickType == UserEventType.CHOICE_FIELD_CLICKED)
                {
                    // A null result means the click fell inside the choice-field area but not on a
                    // cell, and it produces no event.
                    HexaScript clickedObject = _choiceFieldScript.getHpArr().getObjByClick(worldPos);
                    if (clickedObject == null)
                    {
                        MyUserEvent.SetNoEvent();
                        return false;
                    }

                    MyUserEvent.EventType = UserEventType.CHOICE_FIELD_CLICKED;
                    MyUserEvent.ClickedCell = clickedObject;
                }
                else if (clickType == UserEventType.PLAY_FIELD_CLICKED)
                {
                    MyUserEvent.EventType = UserEventType.PLAY_FIELD_CLICKED;
                    // The cell lookup uses the layout position with the world z. Unlike the choice
                    // branch, the result isn't checked for null here.
                    MyUserEvent.ClickedCell = _playFieldScript.getHpArr().getObjByClick(new Vector3(layoutPos.x, layoutPos.y, worldPos.z));
                }
                else
                {
                    MyUserEvent.SetNoEvent();
                    return false;
                }
            }
            else
            {
                // The type is set first; an unmapped key then overwrites it with no event.
                MyUserEvent.EventType = UserEventType.CHOICE_FIELD_CLICKED;
                if (!ChoiceFieldKeysAndTexts.ContainsKey(MyInputState.keyDown))
                {
                    MyUserEvent.SetNoEvent();
                    return false;
                }
                var tuple = ChoiceFieldKeysAndTexts[MyInputState.keyDown];
                var x = tuple.x; var y = tuple.y;

                // A mapped key acts as a click on the choice cell at its configured column and
                // row.
                MyUserEvent.ClickedCell = _choiceFieldScript.HpArr.GetObj(x, y);

            }

            return true;
        }

        /// <summary>
        /// A three-stage filter: nothing happens in OuterGame, nothing without a user event, and
        /// GameLogic runs only when the event machine turns the user event into a game event.
        /// Tutorial notification and widget refresh follow only a processed event.
        /// </summary>
        public void ProcessEvent()
        {
            if (Disp != null && Disp.MainState == MainStateType.OuterGame)
                return;

            if (!UpdateUserInputCheckEvent())
                return;

            if (!MyUserEventMachine.ProcessUserEventCheckGameEvent())
                return;

            gameLogic.ProcessEvent();
            NotifyTutorialAfterCommit();
            TargetInfoBar()?.RefreshRepresentationWidget();
            TargetInfoBar()?.RefreshAllowedNumbersWidget();
        }

        /// <summary>
        /// A pinch or pan that starts over the choice field is ignored, so the play view can't be
        /// moved from there. In any one tick a pinch is checked first and returns, so a pinch never
        /// also pans.
        /// </summary>
        public void TickPlayFieldGestures()
        {
            if (playFieldView == null || MyInputState == null)
                return;
            if (Disp != null && Disp.MainState == MainStateType.OuterGame)
                return;

            float scale = playFieldView.Scale;
            bool allow = playFieldView.AllowUserGestures;
            PlayFieldGestureKind kind = PlayFieldGestureClassifier.Classify(0, scale, allow);

            if (kind == PlayFieldGestureKind.Pinch && MyInputState.pinchActive)
            {
                Vector3 world = ScreenPointToWorld(MyInputState.pinchCentroid);
                if (IsWorldInChoiceField(world))
                    return;
                playFieldView.ApplyPinch(MyInputState.pinchScaleFactor, world);
                return;
            }

            if (kind == PlayFieldGestureKind.Pan
                && (MyInputState.low0 || MyInputState.derDrag0))
            {
                // Movement must exceed 0.01 screen units, the square root of 0.0001. The pan is
                // the world distance between the current and previous screen points, so it scales
                // with the camera.
                if (MyInputState.panDeltaScreen.sqrMagnitude > 0.0001f)
                {
                    Vector3 world = ScreenPointToWorld(MyInputState.pos0);
                    if (IsWorldInChoiceField(world))
                        return;
                    Vector3 prevWorld = ScreenPointToWorld(MyInputState.pos0 - MyInputState.panDeltaScreen);
                    playFieldView.ApplyPan(new Vector2(world.x - prevWorld.x, world.y - prevWorld.y));
                }
            }
        }

        /// <summary>Viewport an Feldgrenzen; PlayFieldView auf demselben GO wie FieldScript.</summary>
        void EnsurePlayFieldViewConfigured()
        {
            if (playFieldGO == null || _playFieldScript == null)
                return;

            playFieldView = playFieldGO.GetComponent<PlayFieldView>();
            if (playFieldView == null)
                playFieldView = playFieldGO.AddComponent<PlayFieldView>();

            playFieldView.ConfigureViewport(
                playFieldLeftBorderX, playFieldBottomBorderY,
                playFieldRightBorderX, playFieldTopBorderY);
            playFieldView.ResetView();
            playFieldView.AllowUserGestures = true;
        }

        /// <summary>Weltgrenzen für exakten Klick auf das Wahlfeld (wie Startansicht).</summary>
        void CacheChoiceFieldHitBounds()
        {
            // If the outer rectangle hasn't been built yet, the previous bounds stay in place.
            if (choiceFieldBackgroundRectOuter == null)
                return;
            choiceFieldHitLeftX = (float)choiceFieldBackgroundRectOuter.LeftBottomX;
            choiceFieldHitBottomY = (float)choiceFieldBackgroundRectOuter.LeftBottomY;
            choiceFieldHitRightX = (float)choiceFieldBackgroundRectOuter.RightTopX;
            choiceFieldHitTopY = (float)choiceFieldBackgroundRectOuter.RightTopY;
        }

        bool IsWorldInChoiceField(Vector3 worldPos)
        {
            return PlayFieldPointerHit.Contains(
                worldPos.x, worldPos.y,
                choiceFieldHitLeftX, choiceFieldHitBottomY, choiceFieldHitRightX, choiceFieldHitTopY);
        }

        /// <summary>
        /// Turning gestures off also resets the view, so the board returns to its default framing.
        /// </summary>
        public void SetPlayFieldUserGesturesAllowed(bool allowed)
        {
            if (playFieldView == null)
                return;
            playFieldView.AllowUserGestures = allowed;
            if (!allowed)
                playFieldView.ResetView();
        }

        /// <summary>
        /// When the event machine confirms an open change against the current UTC time, the same
        /// commit steps run as in ProcessEvent.
        /// </summary>
        public void TickChangingAutoConfirm()
        {
            if (Disp != null && Disp.MainState == MainStateType.OuterGame)
                return;
            if (MyUserEventMachine == null || gameLogic == null)
                return;
            if (!MyUserEventMachine.TickChangingAutoConfirm(DateTime.UtcNow))
                return;

            gameLogic.ProcessEvent();
            NotifyTutorialAfterCommit();
            TargetInfoBar()?.RefreshRepresentationWidget();
            TargetInfoBar()?.RefreshAllowedNumbersWidget();
        }

        /// <summary>
        /// Reports the committed cell's column, row and text to a running tutorial. It needs the
        /// current game event to carry a play-field cell.
        /// </summary>
        void NotifyTutorialAfterCommit()
        {
            TutorialSessionController tut = Disp?.TutorialSession;
            if (tut == null || !tut.IsRunning)
                return;
            if (MyGameEventContainer?.CurrentGameEvent?.PlayFieldObj == null)
                return;
            HexaScript h = MyGameEventContainer.CurrentGameEvent.PlayFieldObj;
            tut.NotifyCellCommitted(h.X, h.Y, h.Text);
        }

        void intializeChoiceField()
        {
            // Every choice cell is hidden first, so only cells listed in ChoiceFieldKeysAndTexts
            // end up visible.
            foreach (var column in _choiceFieldScript.HpArr.data)
                foreach (var cell in column)
                    cell.gameObject.SetActive(false);

            // Darstellung am aktiven Modus ausrichten (kein Hardcoding Dezimal):
            // Nicht-negative Darstellungen deaktivieren "-", dezimalfremde Ziffern.
            NumberRepresentation.Spec rep = NumberRepresentation.Active;
            // The minus key is enabled only when the settings allow negative input and the active
            // representation uses a minus sign.
            bool allowNeg = gamset.AllowsNegativeInput() && rep.UsesMinus;

            foreach (KeyCode key in ChoiceFieldKeysAndTexts.Keys)
            {
                (int x, int y, string text) cfg = ChoiceFieldKeysAndTexts[key];
                int x = cfg.x; int y = cfg.y;
                string text = cfg.text;

                HexaScript cf = _choiceFieldScript.HpArr.GetObj(x, y);
                cf.gameObject.SetActive(true);
                // Purpose, not the display text, decides digit handling below, so a localized
                // label doesn't change which digits are enabled.
                cf.Purpose = HexLocalization.ResolvePurpose(text);
                cf.Text = HexLocalization.ResolveDisplayText(text);

                bool disable = false;
                // The minus key is matched by key, not by purpose. The T key is matched by key
                // too, but only when its purpose isn't a single character.
                if (key == KeyCode.Minus)
                    disable = !allowNeg;
                else if (cf.Purpose != null && cf.Purpose.Length == 1)
                {
                    // Ziffern der Wahlfeld-Schlüssel deaktivieren, die die Darstellung nicht erlaubt
                    char ch = char.ToLowerInvariant(cf.Purpose[0]);
                    if ((ch >= '0' && ch <= '9') || (ch >= 'a' && ch <= 'f'))
                    {
                        // Endliche Menge: Ziffern nach der zulässigen-Zahlen-Menge, sonst nach der Darstellung
                        NumberSetSpec set = NumberSet.Active;
                        if (set.IsFinite)
                            disable = !set.IsDigitAllowed(ch);
                        else
                            disable = !rep.IsDigitAllowed(ch);
                    }
                }
                else if (key == KeyCode.T)
                {
                    if (CreatorTargeting.ShouldDisableTargetButton(
                            gameLogic != null ? gameLogic.CreatorTargetingMode : TargetingMode.Standard))
                        disable = true;
                }

                // Cells the current mode can't accept get the ChoiceFieldIsClicked state instead
                // of Choicable.
                cf.MyState = disable ? HexaState.ChoiceFieldIsClicked : HexaState.Choicable;
                cf.ApplyChoiceIconPresentation(false);
            }
        }

        public void RefreshChoiceFieldFromSettings()
        {
            // Guards against being called before Init has set the choice field and its key map.
            if (_choiceFieldScript == null || ChoiceFieldKeysAndTexts == null) return;
            intializeChoiceField();
        }

        /// <summary>Nach Sprach-/Einstellungs­wechsel: Spielfeld-Labels an aktueller Darstellung ausrichten.</summary>
        public void RefreshPlayFieldFromSettings()
        {
            // Safe before the game exists, because both calls are null-conditional.
            gameLogic?.ReapplyPlayFieldPresentation();
            AwardsBarController.EnsureOn(Disp)?.RefreshTargetChip();
        }

        /// <summary>Nach Sprach-/Einstellungs­wechsel: Gruppen-Labels neu lokalisieren.</summary>
        public void RefreshChoiceFieldLabels()
        {
            // Only labels of visible cells are rewritten. Enabled and disabled states stay as
            // intializeChoiceField left them.
            if (ChoiceFieldKeysAndTexts == null || _choiceFieldScript == null) return;
            foreach (KeyCode key in ChoiceFieldKeysAndTexts.Keys)
            {
                (int x, int y, string text) cfg = ChoiceFieldKeysAndTexts[key];
                int x = cfg.x; int y = cfg.y;
                string logical = cfg.text;
                HexaScript cf = _choiceFieldScript.HpArr.GetObj(x, y);
                if (cf == null || !cf.gameObject.activeSelf)
                    continue;
                cf.Purpose = HexLocalization.ResolvePurpose(logical);
                cf.Text = HexLocalization.ResolveDisplayText(logical);
                cf.ApplyChoiceIconPresentation(false);
            }
        }

        /// <summary>
        /// Maps each percentage linearly onto the world span of the virtual screen. Example: a
        /// world x range of -5 to 5, with from 10 and to 90, gives x1 = -5 + 10·10/100 = -4 and x2
        /// = 4.
        /// </summary>
        public Rectangle ConvertAreaPercentageInRectangle(double xFromPercent, double xToPercent, double yFromPercent, double yToPercent)
        {
            (float leftBottomX, float leftBottomY, float rightTopX, float rightTopY) = GetWorldMeasuresOfScreen();

            double x1 = leftBottomX + ((rightTopX - leftBottomX) * xFromPercent / 100);
            double x2 = leftBottomX + ((rightTopX - leftBottomX) * xToPercent / 100);
            double y1 = leftBottomY + ((rightTopY - leftBottomY) * yFromPercent / 100);
            double y2 = leftBottomY + ((rightTopY - leftBottomY) * yToPercent / 100);
            return new Rectangle(x1, y1, x2, y2);
        }

        /// <summary>Sichtbarer Screen mit effektivem Seitenverhältnis (Mindest-Y:X% / Unity-Cutout).</summary>
        public VirtualScreenRect GetVirtualScreenRect()
        {
            return VirtualScreen.ComputeCurrent(gamset.MinimalYXRatioPercent);
        }

        static Vector3 ScreenPointToWorld(Vector3 screenPos)
        {
            // Sets z to the camera's negated z, its distance to the plane z = 0 when it looks
            // along +z, so the point lands on the plane the fields are drawn on.
            Camera cam = Camera.main;
            screenPos.z = -cam.transform.position.z;
            return cam.ScreenToWorldPoint(screenPos);
        }

        /// <summary>
        /// World coordinates of the virtual screen's bottom-left and top-right corners, which every
        /// percentage area is measured against.
        /// </summary>
        public (float leftBottomX, float leftBottomY, float rightTopX, float rightTopY) GetWorldMeasuresOfScreen()
        {
            VirtualScreenRect vs = GetVirtualScreenRect();
            Vector3 leftBottom = Camera.main.ScreenToWorldPoint(new Vector3(vs.Left, vs.Bottom, 0));
            Vector3 rightTop = Camera.main.ScreenToWorldPoint(new Vector3(vs.Right, vs.Top, 0));
            return (leftBottom.x, leftBottom.y, rightTop.x, rightTop.y);
        }

        /// <summary>Schwarze Seitenränder: virtuelles Screen schmaler als physischer Bildschirm.</summary>
        void UpdateVirtualScreenMargins()
        {
            // With no side margins, both margin objects are hidden, if they exist.
            VirtualScreenRect vs = GetVirtualScreenRect();
            if (!vs.UsesSideMargins)
            {
                SetMarginActive(leftVirtualScreenMarginGO, false);
                SetMarginActive(rightVirtualScreenMarginGO, false);
                return;
            }

            // The margins reuse the play-field background sprite, tinted to a grey level. Example:
            // a brightness of 20 gives g = 0.2, and any value above 100 is clamped to 1.
            Sprite bgSprite = _playFieldScript.BackgroundGO.GetComponent<SpriteRenderer>().sprite;
            float g = Mathf.Clamp01(gamset.VirtualScreenMarginBrightnessPercent / 100f);
            Color marginColor = new Color(g, g, g, 1f);

            leftVirtualScreenMarginGO = EnsureMarginObject(leftVirtualScreenMarginGO, "VirtualScreenMarginLeft", bgSprite, marginColor, transform);
            rightVirtualScreenMarginGO = EnsureMarginObject(rightVirtualScreenMarginGO, "VirtualScreenMarginRight", bgSprite, marginColor, transform);

            // The left strip covers screen x from 0 to vs.Left, and the right strip from vs.Right
            // to the physical width; both span the full height.
            PlaceMargin(leftVirtualScreenMarginGO, 0f, vs.Left, vs.PhysicalHeight);
            PlaceMargin(rightVirtualScreenMarginGO, vs.Right, vs.PhysicalWidth, vs.PhysicalHeight);
        }

        static GameObject EnsureMarginObject(GameObject marginGO, string name, Sprite sprite, Color color, Transform parent)
        {
            // The object is created once, as a child of this object, with sorting order -20 so it
            // draws behind the fields. The colour is reapplied on every call.
            if (marginGO == null)
            {
                marginGO = new GameObject(name);
                marginGO.transform.SetParent(parent, false);
                SpriteRenderer sr = marginGO.AddComponent<SpriteRenderer>();
                sr.sprite = sprite;
                sr.sortingOrder = -20;
            }
            marginGO.GetComponent<SpriteRenderer>().color = color;
            marginGO.SetActive(true);
            return marginGO;
        }

        static void SetMarginActive(GameObject marginGO, bool active)
        {
            if (marginGO != null)
                marginGO.SetActive(active);
        }

        static void PlaceMargin(GameObject marginGO, float screenLeft, float screenRight, float screenHeight)
        {
            // Centres the strip on the screen span and scales it to that span's world width and
            // height.
            float width = screenRight - screenLeft;
            float centerX = screenLeft + width * 0.5f;
            Vector3 worldCenter = Camera.main.ScreenToWorldPoint(new Vector3(centerX, screenHeight * 0.5f, 0f));
            Vector3 worldL = Camera.main.ScreenToWorldPoint(new Vector3(screenLeft, 0f, 0f));
            Vector3 worldR = Camera.main.ScreenToWorldPoint(new Vector3(screenRight, screenHeight, 0f));
            Transform t = marginGO.transform;
            t.position = new Vector3(worldCenter.x, worldCenter.y, 0f);
            t.localScale = new Vector3(worldR.x - worldL.x, worldR.y - worldL.y, 1f);
        }

        public void OnEnable()
        {
            // Hides the end-of-game effect object each time this component is enabled.
            GameObject effectGO = HierarchyUtil.FindByNameInHierarchy(gameObject, "EndOfGamePositivEffect");
            effectGO.SetActive(false);

        }
    }
}
