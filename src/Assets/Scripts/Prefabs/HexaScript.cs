/*
 * Represents one hex cell in a Unity grid and holds its displayed text, grid coordinates and
 * HexaState. Every state assignment redraws the cell and moves it between the per-state sets in
 * the owning field's HexasByState index. RefreshMe maps the state through PlayFieldPresentation to
 * colours from GameSettings, decides whether the target number, target bullseye and choice icon
 * are shown, then reapplies any temporary colour. CheckMyStatus checks the cell's value against
 * HexaPair combinations of nearby cells and picks Error, Conflict, Set, None or TargetMutable.
 * Init must run before any of this is drawn, because RefreshMe does nothing until settings and
 * renderers exist.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Util;
using Assets.Scripts.Util.HexagonUtil;
using TMPro;
using UnityEngine;
using Assets.Scripts.Scenes.SelleRix;
using Assets.Scripts.Conf;

namespace Prefabs
{
    /// <summary>
    /// Cells are ordered by X and then Y, so a SortedSet of cells (Path, the HexasByState buckets)
    /// holds at most one cell per coordinate pair and iterates column by column.
    /// </summary>
    public class HexaScript : MonoBehaviour, IComparable<HexaScript>, Destroyable
    {
        /// <summary>
        /// Both Init and CheckMyStatus use this as the resting state of an empty cell, so changing
        /// it changes both.
        /// </summary>
        public HexaState GetDefaultState()
        {
            return HexaState.None;
        }
        /// <summary>
        /// Written only through the MyState setter, which keeps the field's state index and the
        /// visuals in step with it.
        /// </summary>
        private HexaState _myState;

        public FieldScript MyFieldScript { get; set; }
        public string Purpose { get; set; } = "";

        public bool LastPlacedViaSkip2 { get; set; }

        public bool IsGrounded { get; set; }

        /// <summary>Zielmuster/Startfeste markieren: kein Löschen/Überschreiben im Editor (Tastatur, Chooser, Klick).</summary>
        public bool IsStrictConstructionLocked
        {
            // The setter returns early when the value is unchanged, so re-locking an already
            // locked cell does not trigger a redraw.
            get => _isStrictConstructionLocked;
            set
            {
                if (_isStrictConstructionLocked == value)
                    return;

                _isStrictConstructionLocked = value;
                RefreshMe();
            }
        }

        /// <summary>
        /// Setting the state redraws the cell and re-files it in MyFieldScript.HexasByState under
        /// the new state. Cells without a field only redraw.
        /// </summary>
        public HexaState MyState
        {
            get
            {
                return _myState;
            }

            set
            {
                // Late callbacks may still write MyState after Unity has destroyed
                // the component; ignore those stale assignments.
                if (!this || this.gameObject == null)
                    return;

                // The old state is captured before the write so the cell can be taken out of the
                // bucket it is currently filed under.
                var oldState = _myState;
                _myState = value;
                RefreshMe();

                if (MyFieldScript == null)
                    return;

                // The remove happens before the add. If the same state is assigned again, the cell
                // is re-added to that bucket and ends up in it exactly once.
                if (MyFieldScript.HexasByState.ContainsKey(oldState))
                    MyFieldScript.HexasByState[oldState].Remove(this);

                // Buckets are created lazily the first time any cell enters a state, so a state no
                // cell has reached has no key in the dictionary.
                if (!MyFieldScript.HexasByState.ContainsKey(value))
                    MyFieldScript.HexasByState[value] = new SortedSet<HexaScript>();

                MyFieldScript.HexasByState[value].Add(this);
            }
        }

        public TextMeshPro MyTextObj { get; set; }

        /// <summary>
        /// Display fallback if <see cref="MyTextObj"/> is null (headless / unit tests where <see cref="Init"/> did not run).
        /// Production path always uses <see cref="MyTextObj"/> after <see cref="Init"/>.
        /// </summary>
        private string _textFallback = "";

        /// <summary>
        /// Assigned in Init from the child objects named Background1 and Background2. The temporary
        /// colour overlay tints only the second one.
        /// </summary>
        public SpriteRenderer RendererBg1;
        public SpriteRenderer RendererBg2;

        /// <summary>Zielzellen: Fokus-Bullseye über dem Zellenrand (gleiche Farbe wie Lupe — sonst Bullseye mit Zellenruhe-Farbe unter der Lupe).</summary>
        SpriteRenderer targetBullseyeRenderer;
        /// <summary>
        /// Static, so the one bullseye sprite is shared by every cell once it has loaded.
        /// </summary>
        static Sprite cachedTargetBullseyeSprite;
        const string TargetBullseyeChildName = "TargetBullseye";
        /// <summary>Choose-Feld: Pictogramm über der Spielfeld-Button-Tönung.</summary>
        SpriteRenderer choiceIconRenderer;

        /// <summary>
        /// Sorted by CompareTo, meaning by X then Y, not by the order in which cells are added.
        /// </summary>
        public SortedSet<HexaScript> Path = new SortedSet<HexaScript>();
        public HexaPoint MyPoint; // x and y are zero-based
        public int X { get { return MyPoint.IdxX; } }
        public int Y { get { return MyPoint.IdxY; } }
        /// <summary>
        /// A hidden cell is deactivated by RefreshMe, which then returns before any colouring is
        /// done.
        /// </summary>
        public bool IsVisible
        {
            // Visuals are driven by the main background renderer (`Background2`).
            get { return RendererBg2 != null && RendererBg2.enabled; }
            set
            {
                if (RendererBg2 != null)
                    RendererBg2.enabled = value;
            }
        }

        /// <summary>
        /// The getter prefers the TextMeshPro text, so once MyTextObj exists, edits made straight
        /// to that component are what GetValue sees.
        /// </summary>
        public string Text
        {
            get { return MyTextObj != null ? MyTextObj.text : _textFallback; }
            set
            {
                // Null is stored as an empty string, and the fallback is kept up to date even when
                // MyTextObj exists.
                _textFallback = value ?? "";
                if (MyTextObj != null) MyTextObj.text = _textFallback;
            }
        }

        public int Lev = 0;

        /// <summary>
        /// Set only in Init. While it is null, RefreshMe draws nothing, and the allowed-value
        /// checks in CheckMyStatus are skipped.
        /// </summary>
        GameSettings gameSettings;
        private bool _isStrictConstructionLocked;

        /// <summary>String cell content to int for rules; delegates to <see cref="NumberSet"/> / <see cref="NumberRepresentation"/>.</summary>
        public int? GetValue()
        {
            // Null means either empty or unparseable. CheckMyStatus tells the two apart by looking
            // at Text itself.
            if (string.IsNullOrEmpty(Text))
                return null;

            // A finite NumberSet takes priority; only when it is not finite does parsing fall back
            // to the active NumberRepresentation.
            var set = NumberSet.Active;
            if (set.IsFinite)
            {
                return set.TryParse(Text, out var enumerated) ? enumerated : (int?)null;
            }

            return NumberRepresentation.Active.TryParse(Text, out var parsed) ? parsed : (int?)null;
        }

        /// <summary>
        /// TargetMutable, Set, None, Error and Conflict cells all count as editable; only the five
        /// fixed source and target states do not.
        /// </summary>
        public bool IsEditable()
        {
            return MyState != HexaState.Source
                && MyState != HexaState.Disabled
                && MyState != HexaState.Target
                && MyState != HexaState.FutureTarget
                && MyState != HexaState.TargetAchieved;
        }

        /// <summary>
        /// Read-only display: range/line source and disabled cells; target/future/achieved cells stay
        /// writable so the player can correct a line-sum rounding step (result differs from the displayed total).
        /// </summary>
        public bool IsReadOnly()
        {
            // Solution mode overrides everything. A value-only achievement is checked next, so it
            // can unlock a cell that the presentation rule would otherwise lock.
            if (MyFieldScript?.Controller?.MyGameLogic?.IsShowSolutionMode ?? false)
                return true;
            if (CanReviseValueOnlyAchievement())
                return false;
            // A cell with no field is treated as a play-field cell here, just as it is in
            // RefreshMe and EmptyConflictState.
            return PlayFieldPresentation.IsReadOnly(
                MyState,
                gameSettings,
                MyFieldScript == null || MyFieldScript.IsPlayField,
                IsStrictConstructionLocked);
        }

        /// <summary>
        /// A validated <see cref="HexaState.TargetAchieved"/> oval stays writable only while
        /// the active run still resolves a value-only target.  Once exact or validation-only
        /// achievement occurs, the same cell returns to the shared locked visual state.
        ///
        /// <para>The cell deliberately remains <c>TargetAchieved</c>.  It is no longer tied to
        /// the tracking index because that index marks the next target; keeping the final state
        /// preserves the lock for later full-grid checks.  Display scenes normally have no active
        /// editable run and therefore keep the lock.</para>
        /// </summary>
        private bool CanReviseValueOnlyAchievement()
        {
            // All three conditions must hold: the state is TargetAchieved, the cell is on a play
            // field (or has no field), and the current game resolves to ValueOnly targeting. A
            // missing game returns false.
            if (MyState != HexaState.TargetAchieved)
                return false;
            if (MyFieldScript != null && !MyFieldScript.IsPlayField)
                return false;
            Game currentGame = MyFieldScript?.Controller?.MyGameLogic?.CurrentGame;
            return currentGame != null && currentGame.TargetingModeResolved == TargetingMode.ValueOnly;
        }

        public bool IsSet()
        {
            // Only editable cells count as set, so a source cell that shows a number still returns
            // false.
            return IsEditable() && !string.IsNullOrEmpty(Text);
        }

        /// <summary>
        /// Is an open target cell (or mutable ring equivalent) -- used to stamp a running game id.
        /// </summary>
        public bool IsOpenWritableTargetCell()
        {
            // TargetMutable wins outright. The five fixed states are ruled out before the
            // coordinates are compared, so only other states can match the tracked target
            // position.
            if (MyState == HexaState.TargetMutable)
                return true;
            if (MyState == HexaState.Source || MyState == HexaState.Disabled || MyState == HexaState.Target
                || MyState == HexaState.FutureTarget || MyState == HexaState.TargetAchieved)
                return false;

            return MatchesCurrentWritableTargetCoordinates();
        }

        /// <summary>
        /// Live target/line loaders may classify whole topology rings differently.
        /// The active tracked game coordinates still mark the exact writable cell.
        /// </summary>
        private bool MatchesCurrentWritableTargetCoordinates()
        {
            // A missing controller, game logic or game leaves the chain null, and the method
            // returns false.
            var gl = MyFieldScript?.Controller?.MyGameLogic;
            var current = gl?.CurrentGame;
            if (current == null || !current.TargetExists())
                return false;
            // Target entries are read as [x, y] arrays. An index outside t, or a short or null
            // entry, means there is no match.
            int idx = gl.CurrentTargetIndex;
            if (idx < 0 || idx >= current.t.Length)
                return false;
            int[] tgt = current.t[idx];
            return tgt != null && tgt.Length >= 2 && X == tgt[0] && Y == tgt[1];
        }

        /// <summary>Current, mutable, future, or final target cells.</summary>
        public static bool IsAnyTargetState(HexaState state) =>
            state == HexaState.Target
            || state == HexaState.TargetMutable
            || state == HexaState.FutureTarget
            || state == HexaState.TargetAchieved;

        /// <summary>
        /// Finale-Zielwert für die Seitenproben: beim letzten Spieltarget ist im Feld bereits die
        /// Zahl (orange Zieloval), Spielregeln gelten aber nur „wie Source“ — ohne Schnipp/Summe.
        /// Zwischen-Ziele zählen wie echte Zahlen in den 3×3-Blöcken (sachliches Summenziel).
        /// </summary>
        public bool CountsAsTripleBase()
        {
            // Cases in order: empty or Error gives false; any non-target state gives true;
            // TargetAchieved gives true; FutureTarget and TargetMutable give false; Target gives
            // true unless it is the game's last target.
            if (string.IsNullOrEmpty(Text) || MyState == HexaState.Error)
                return false;
            if (!IsAnyTargetState(MyState))
                return true;
            // Graded final completion remains mutable and correct for seitenweise Fortsetzung.
            if (MyState == HexaState.TargetAchieved)
                return true;
            // FutureTarget and TargetMutable do not count.
            if (MyState != HexaState.Target)
                return false;
            return !IsLastGameTarget();
        }

        /// <summary>
        /// With no game, an empty target list or a malformed last entry, the cell counts as the
        /// last target, so a Target cell then does not count as a base in CountsAsTripleBase.
        /// </summary>
        public bool IsLastGameTarget()
        {
            var game = MyFieldScript?.Controller?.MyGameLogic?.CurrentGame;
            if (game?.t == null || game.t.Length == 0)
                return true;
            var last = game.t[game.t.Length - 1];
            if (last == null || last.Length < 2)
                return true;
            return X == last[0] && Y == last[1];
        }

        /// <summary>
        /// Each direction delegates to the field's grid using this cell's coordinates. These calls
        /// need MyFieldScript to be set, and callers such as GetConnectedCells check the result for
        /// null.
        /// </summary>
        public HexaScript UpObj() => MyFieldScript.HpArr.UpObj(X, Y);
        public HexaScript DownObj() => MyFieldScript.HpArr.DownObj(X, Y);
        public HexaScript UpRightObj() => MyFieldScript.HpArr.UpRightObj(X, Y);
        public HexaScript DownLeftObj() => MyFieldScript.HpArr.DownLeftObj(X, Y);
        public HexaScript UpLeftObj() => MyFieldScript.HpArr.UpLeftObj(X, Y);
        public HexaScript DownRightObj() => MyFieldScript.HpArr.DownRightObj(X, Y);
        public HexaScript LeftObj() => MyFieldScript.HpArr.LeftObj(X, Y);
        public HexaScript RightObj() => MyFieldScript.HpArr.RightObj(X, Y);

        /// <summary>
        /// The "2" variants query the grid's second ring in the same eight directions.
        /// </summary>
        public HexaScript Up2Obj() => MyFieldScript.HpArr.Up2Obj(X, Y);
        public HexaScript Down2Obj() => MyFieldScript.HpArr.Down2Obj(X, Y);
        public HexaScript UpRight2Obj() => MyFieldScript.HpArr.UpRight2Obj(X, Y);
        public HexaScript DownLeft2Obj() => MyFieldScript.HpArr.DownLeft2Obj(X, Y);
        public HexaScript UpLeft2Obj() => MyFieldScript.HpArr.UpLeft2Obj(X, Y);
        public HexaScript DownRight2Obj() => MyFieldScript.HpArr.DownRight2Obj(X, Y);
        public HexaScript Left2Obj() => MyFieldScript.HpArr.Left2Obj(X, Y);
        public HexaScript Right2Obj() => MyFieldScript.HpArr.Right2Obj(X, Y);

        /// <summary>
        /// The children Background1, Background2 and Text must exist under this transform. The
        /// state is assigned only after they are found, so the redraw inside the setter already has
        /// its renderers.
        /// </summary>
        public void Init(GameSettings gs)
        {
            gameSettings = gs;
            RendererBg1 = transform.Find("Background1").GetComponent<SpriteRenderer>();
            RendererBg2 = transform.Find("Background2").GetComponent<SpriteRenderer>();
            MyTextObj = transform.Find("Text").GetComponent<TextMeshPro>();
            MyTextObj.text = "";
            MyState = GetDefaultState();
            ApplyChoiceFieldSorting();
            RefreshMe();
        }

        /// <summary>
        /// The `!this` check relies on Unity's overloaded null test for destroyed objects, so stale
        /// calls after destruction do nothing.
        /// </summary>
        void RefreshMe()
        {
            if (!this || this.gameObject == null)
                return;

            if (!IsVisible)
            {
                gameObject.SetActive(false);
                return;
            }

            // Before Init, or on a cell missing parts, this returns silently, leaving any previous
            // visuals as they were.
            if (gameSettings == null || MyTextObj == null || RendererBg1 == null || RendererBg2 == null)
                return;

            // The redraw is driven by the presentation state from VisualStateForColors, not the
            // raw state, so two states can share colours. An unmapped presentation state falls
            // back to HexaTextAttr.defaultAttr.
            bool isPlayField = MyFieldScript == null || MyFieldScript.IsPlayField;
            var presentationState = PlayFieldPresentation.VisualStateForColors(
                MyState,
                gameSettings,
                isPlayField,
                IsStrictConstructionLocked);
            HexaTextAttr attr = gameSettings.HexaTypesColors.GetValueOrDefault(presentationState, HexaTextAttr.defaultAttr);

            gameObject.SetActive(true);
            RendererBg1.color = attr.Bg1Color;
            RendererBg2.color = attr.Bg2Color;
            MyTextObj.UpdateVertexData();
            MyTextObj.faceColor = attr.TextColor;
            MyTextObj.color = attr.TextColor;
            // FontStyles.Normal is zero, so each unset flag adds nothing to the combined style.
            MyTextObj.fontStyle = (attr.IsBold ? FontStyles.Bold : FontStyles.Normal)
                                | (attr.IsItalic ? FontStyles.Italic : FontStyles.Normal)
                                | (attr.IsUnderline ? FontStyles.Underline : FontStyles.Normal)
                                | (attr.IsStrikethrough ? FontStyles.Strikethrough : FontStyles.Normal);
            // The order matters. The target-number step sets whether the text is visible first,
            // then the choice-icon step may hide it for an icon or re-enable it for choice states,
            // then the sorting orders are applied.
            ApplyTargetNumberPresentation(isPlayField);
            ApplyChoiceIconPresentation(isPlayField);
            ApplyChoiceFieldSorting();

            // Re-apply temporary color after state redraw so it is not lost on refresh.
            ApplyTemporaryColorOverlay();
        }

        /// <summary>Choose-Felder: Pictogramm aus <see cref="ChoiceFieldIcons"/>; fehlt / Sprite null, Zahlen-Text.</summary>
        public void ApplyChoiceIconPresentation(bool isPlayField = false)
        {
            // Play fields never show an icon. RefreshMe passes its own flag, and other callers
            // rely on the default false plus the field check.
            if (isPlayField || (MyFieldScript != null && MyFieldScript.IsPlayField))
            {
                if (choiceIconRenderer != null)
                    choiceIconRenderer.enabled = false;
                return;
            }

            // Icons are looked up by Purpose. A missing entry or a null sprite leads to the text
            // branch below.
            bool wantIcon = ChoiceFieldIcons.TryGetSprite(Purpose, out var sp);

            EnsureChoiceIconRenderer();
            if (choiceIconRenderer == null)
                return;

            // The icon replaces the number: the text is hidden whenever an icon is shown.
            if (wantIcon && sp != null)
            {
                choiceIconRenderer.sprite = sp;
                choiceIconRenderer.color = Color.white;
                SyncChoiceIconTransform();
                choiceIconRenderer.enabled = true;
                if (MyTextObj != null)
                    MyTextObj.enabled = false;
            }
            else
            {
                // Text is turned back on only for Choice, ChoiceAssignment and Disabled. Other
                // states keep the visibility set by ApplyTargetNumberPresentation.
                choiceIconRenderer.enabled = false;
                if (MyTextObj != null
                    && (MyState == HexaState.Choice
                        || MyState == HexaState.ChoiceAssignment
                        || MyState == HexaState.Disabled))
                    MyTextObj.enabled = true;
            }
        }

        /// <summary>
        /// Reuses a ChoiceIcon child if one exists, adding a SpriteRenderer when it lacks one, and
        /// otherwise creates the child. The renderer starts disabled until a sprite is assigned.
        /// </summary>
        void EnsureChoiceIconRenderer()
        {
            if (choiceIconRenderer != null)
                return;

            var existing = transform.Find("ChoiceIcon");
            if (existing != null)
            {
                choiceIconRenderer = existing.GetComponent<SpriteRenderer>();
                if (choiceIconRenderer == null)
                    choiceIconRenderer = existing.gameObject.AddComponent<SpriteRenderer>();
            }
            else
            {
                var go = new GameObject("ChoiceIcon");
                // Passing false for worldPositionStays keeps the new child's local transform at
                // its defaults, relative to this cell.
                go.transform.SetParent(transform, false);
                choiceIconRenderer = go.AddComponent<SpriteRenderer>();
            }

            choiceIconRenderer.sortingOrder = ChoiceFieldIcons.SortingOrder;
            choiceIconRenderer.color = Color.white;
            choiceIconRenderer.enabled = false;
        }

        /// <summary>
        /// Only choose fields get these fixed sorting orders. Because they are absolute values, a
        /// refresh on a choose field replaces any offset added through
        /// AdjustPresentationSortingOrder.
        /// </summary>
        void ApplyChoiceFieldSorting()
        {
            if (MyFieldScript == null || !MyFieldScript.IsChooseField)
                return;

            if (RendererBg1 != null)
                RendererBg1.sortingOrder = ChoiceFieldIcons.CellBg1SortingOrder;
            if (RendererBg2 != null)
                RendererBg2.sortingOrder = ChoiceFieldIcons.CellBg2SortingOrder;
            if (MyTextObj != null)
                MyTextObj.sortingOrder = ChoiceFieldIcons.CellTextSortingOrder;
            if (choiceIconRenderer != null)
                choiceIconRenderer.sortingOrder = ChoiceFieldIcons.SortingOrder;
        }

        /// <summary>
        /// Scales the icon so that its longer edge equals LocalFillFraction in the cell's local
        /// units. For example, with sprite bounds of 2 by 1, the scale is the fraction divided by
        /// 2, which keeps the aspect ratio.
        /// </summary>
        void SyncChoiceIconTransform()
        {
            if (choiceIconRenderer == null || choiceIconRenderer.sprite == null)
                return;

            var t = choiceIconRenderer.transform;
            t.localPosition = new Vector3(0f, 0f, ChoiceFieldIcons.LocalZ);
            t.localRotation = Quaternion.identity;

            // Deterministic local geometry: a square budget inside the -- unit -- cell.
            // This deliberately avoids relying on editor-authored child Transform values.
            Vector2 spriteSize = choiceIconRenderer.sprite.bounds.size;
            // The 0.0001 floor keeps a degenerate sprite from causing a division by zero.
            float maxSpriteEdge = Mathf.Max(spriteSize.x, spriteSize.y, 0.0001f);
            const float budget = ChoiceFieldIcons.LocalFillFraction;
            float scale = budget / maxSpriteEdge;
            t.localScale = new Vector3(scale, scale, 1f);
        }

        /// <summary>
        /// Temporarily raises all visible renderer/text layers above overlay controls.
        /// Pass the negative of the same amount afterwards to restore the element's stack.
        /// </summary>
        public void AdjustPresentationSortingOrder(int delta)
        {
            // Every renderer that exists is shifted by the same delta. For example, +100 followed
            // by -100 restores the stack, as long as no refresh reset the orders in between.
            if (RendererBg1 != null)
                RendererBg1.sortingOrder += delta;
            if (RendererBg2 != null)
                RendererBg2.sortingOrder += delta;
            if (MyTextObj != null)
                MyTextObj.sortingOrder += delta;
            if (targetBullseyeRenderer != null)
                targetBullseyeRenderer.sortingOrder += delta;
            if (choiceIconRenderer != null)
                choiceIconRenderer.sortingOrder += delta;
        }

        /// <summary>
        /// Hides or shows the target number and the target bullseye according to the cell state and game mode.
        /// </summary>
        void ApplyTargetNumberPresentation(bool isPlayField)
        {
            // A cell without a field uses GameModeType.Default. Whether the number is hidden and
            // whether the bullseye is shown are decided independently by PlayFieldPresentation.
            GameModeType gameMode = MyFieldScript != null ? MyFieldScript.ResolveGameMode() : GameModeType.Default;
            bool hideNumber = PlayFieldPresentation.ShouldHideTargetNumber(
                MyState,
                gameSettings,
                isPlayField,
                gameMode,
                false,
                true);
            bool showBullseye = PlayFieldPresentation.ShouldShowTargetBullseye(
                MyState,
                gameSettings,
                isPlayField,
                gameMode,
                true);
            if (MyTextObj != null)
                MyTextObj.enabled = !hideNumber;

            // The bullseye child is created even when it will stay hidden, so later refreshes only
            // need to toggle it.
            EnsureTargetBullseyeRenderer();
            if (targetBullseyeRenderer == null)
                return;

            if (showBullseye)
            {
                targetBullseyeRenderer.sprite = LoadTargetBullseyeSprite();
                targetBullseyeRenderer.color = PlayFieldPresentation.TargetBullseyeTint;
                SyncTargetBullseyeTransform();
                // The renderer stays disabled if the sprite failed to load, even when the bullseye
                // is wanted.
                targetBullseyeRenderer.enabled = targetBullseyeRenderer.sprite != null;
            }
            else
            {
                targetBullseyeRenderer.enabled = false;
            }
        }

        /// <summary>
        /// Follows the same reuse-or-create pattern as EnsureChoiceIconRenderer, under the
        /// TargetBullseye child name, and starts disabled.
        /// </summary>
        void EnsureTargetBullseyeRenderer()
        {
            if (targetBullseyeRenderer != null)
                return;

            var existing = transform.Find(TargetBullseyeChildName);
            if (existing != null)
            {
                targetBullseyeRenderer = existing.GetComponent<SpriteRenderer>();
                if (targetBullseyeRenderer == null)
                    targetBullseyeRenderer = existing.gameObject.AddComponent<SpriteRenderer>();
            }
            else
            {
                var go = new GameObject(TargetBullseyeChildName);
                go.transform.SetParent(transform, false);
                targetBullseyeRenderer = go.AddComponent<SpriteRenderer>();
            }

            targetBullseyeRenderer.sortingOrder = PlayFieldPresentation.TargetBullseyeSortingOrder;
            targetBullseyeRenderer.color = PlayFieldPresentation.TargetBullseyeTint;
            targetBullseyeRenderer.enabled = false;
        }

        void SyncTargetBullseyeTransform()
        {
            if (targetBullseyeRenderer == null)
                return;

            var t = targetBullseyeRenderer.transform;
            t.localPosition = new Vector3(0f, 0f, PlayFieldPresentation.TargetBullseyeLocalZ);
            t.localRotation = Quaternion.identity;

            // Match the lens ring diameter (stroke radius) relative to this hex's world scale.
            float strokeRadius = FocusLensGeometry.ResolveTargetRingStrokeRadius(targetBullseyeRenderer.sprite);
            // The wanted scale is divided by this cell's local scale, so parent and child together
            // give lossyScale. For example, 1.2 with a parent x of 2 gives a child x of 0.6. A
            // near-zero parent axis is not divided.
            float lossyScale = FocusLensGeometry.ComputeFocusLensScale(1f, transform.localScale, strokeRadius);
            Vector3 local = transform.localScale;
            float sx = Mathf.Abs(local.x) > 0.0001f ? lossyScale / local.x : lossyScale;
            float sy = Mathf.Abs(local.y) > 0.0001f ? lossyScale / local.y : lossyScale;
            t.localScale = new Vector3(sx, sy, 1f);
        }

        static Sprite LoadTargetBullseyeSprite()
        {
            // Only a non-null sprite stays cached, so a failed load is retried on each call.
            if (cachedTargetBullseyeSprite != null)
                return cachedTargetBullseyeSprite;

            cachedTargetBullseyeSprite = PlayFieldPresentation.LoadTargetBullseyeSprite();
            return cachedTargetBullseyeSprite;
        }

        /// <summary>
        /// Public entry to the private redraw, for callers outside the class.
        /// </summary>
        public void RefreshPresentation()
        {
            RefreshMe();
        }

    // neighbour accumulations base
    public List<HexaPair> GetAssociatedPairList()
    {
        // A cell takes part in a pair only if it exists and CountsAsTripleBase, so empty, Error,
        // future or final-target cells are ignored.
        bool hasValue(HexaScript obj) {
            return obj != null && obj.CountsAsTripleBase();
        }
        // Uses the field grid directly, so MyFieldScript must be set before this is called.
        ICellGrid<HexaScript> hpArr = MyFieldScript.HpArr;
        var result = new List<HexaPair>();

        // up 
        HexaScript neighbor = hpArr.UpObj(X, Y);
        // Each direction adds the pair (cell beyond the neighbour, neighbour), which is the two
        // cells in a row on that side. Only up, up-right, up-left and right also add (neighbour,
        // opposite neighbour), with this cell in between. That gives one such pair per axis, with
        // no duplicates.
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.UpObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
            obj = hpArr.DownObj(X, Y);
            if (hasValue(obj)) result.Add(new HexaPair(neighbor, obj));
        }

        // down 
        neighbor = hpArr.DownObj(X, Y);
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.DownObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
        }

        // ur 
        neighbor = hpArr.UpRightObj(X, Y);
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.UpRightObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
            obj = hpArr.DownLeftObj(X, Y);
            if (hasValue(obj)) result.Add(new HexaPair(neighbor, obj));
        }

        // dl
        neighbor = hpArr.DownLeftObj(X, Y);
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.DownLeftObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
        }

        // ul
        neighbor = hpArr.UpLeftObj(X, Y);
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.UpLeftObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
            obj = hpArr.DownRightObj(X, Y);
            if (hasValue(obj)) result.Add(new HexaPair(neighbor, obj));
        }

        // dr 
        neighbor = hpArr.DownRightObj(X, Y);
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.DownRightObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
        }

        // right 
        neighbor = hpArr.RightObj(X, Y);
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.RightObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
            obj = hpArr.LeftObj(X, Y);
            if (hasValue(obj)) result.Add(new HexaPair(neighbor, obj));
        }

        // left 
        neighbor = hpArr.LeftObj(X, Y);
        if (hasValue(neighbor))
        {
            HexaScript obj = hpArr.LeftObj(neighbor.X, neighbor.Y);
            if (hasValue(obj)) result.Add(new HexaPair(obj, neighbor));
        }

        return result;
    }

    /// <summary>
    /// Collects up to sixteen cells, the first ring and then the second ring, in a fixed order.
    /// Off-grid nulls are skipped, and the list is not checked for duplicates.
    /// </summary>
    public List<HexaScript> GetConnectedCells()
    {
        var result = new List<HexaScript>();

        // 1st grid
        HexaScript temp = UpObj();
        if (temp != null) result.Add(temp);
        temp = UpLeftObj();
        if (temp != null) result.Add(temp);
        temp = DownLeftObj();
        if (temp != null) result.Add(temp);
        temp = DownObj();
        if (temp != null) result.Add(temp);
        temp = DownRightObj();
        if (temp != null) result.Add(temp);
        temp = UpRightObj();
        if (temp != null) result.Add(temp);
        temp = LeftObj();
        if (temp != null) result.Add(temp);
        temp = RightObj();
        if (temp != null) result.Add(temp);

        // 2nd grid 
        temp = Up2Obj();
        if (temp != null) result.Add(temp);
        temp = UpLeft2Obj();
        if (temp != null) result.Add(temp);
        temp = DownLeft2Obj();
        if (temp != null) result.Add(temp);
        temp = Down2Obj();
        if (temp != null) result.Add(temp);
        temp = DownRight2Obj();
        if (temp != null) result.Add(temp);
        temp = UpRight2Obj();
        if (temp != null) result.Add(temp);
        temp = Left2Obj();
        if (temp != null) result.Add(temp);
        temp = Right2Obj();
        if (temp != null) result.Add(temp);

        return result;
    }

        public void CheckMyStatus()
        {
            // Computed before the editability check, while the state still reflects what the cell
            // was before this evaluation.
            bool preserveExplicitTargetMutable = IsOpenWritableTargetCell();

            if (!IsEditable())
                return;

            var associatedList = GetAssociatedPairList();
            int? cellValue = GetValue();
            int? hypoT = null;

            // Empty or unparseable cell: its value is inferred from the neighbour pairs, or it is
            // marked as contradicting.
            if (cellValue == null)
            {
                // Defensive: if a cell has non-empty but invalid content (e.g., stale state after a
                // failed edit or a partial save/load), force Error so the state machine stays honest.
                if (!string.IsNullOrEmpty(Text))
                {
                    // Only a finite NumberSet turns invalid text into Error. Otherwise the cell is
                    // treated as empty and goes on to inference.
                    var numSetCheck = NumberSet.Active;
                    if (numSetCheck != null && numSetCheck.IsFinite && !numSetCheck.TryParse(Text, out _))
                    {
                        MyState = HexaState.Error;
                        return;
                    }
                }

                // The first non-null pair value becomes the hypothesis, and any later different
                // value is a contradiction. For example, 5, null, 5 agree on 5, while 5 then 7
                // ends the loop.
                foreach (HexaPair pair in associatedList)
                {
                    int? temp = pair.GetAssociatedValue();
                    if (temp != null)
                    {
                        if (hypoT == null)
                        {
                            hypoT = temp;
                            continue;
                        }
                        else
                        {
                            if (temp != hypoT)
                            {
                                if (preserveExplicitTargetMutable)
                                {
                                    MyState = HexaState.TargetMutable;
                                    return;
                                }

                                MyState = EmptyConflictState();
                                return;
                            }
                        }
                    }
                }

                // An agreed value that GameSettings does not allow is handled the same way as a
                // contradiction.
                if (gameSettings != null && hypoT.HasValue && !gameSettings.IsAllowedCellValue(hypoT.Value))
                {
                    if (preserveExplicitTargetMutable)
                    {
                        MyState = HexaState.TargetMutable;
                        return;
                    }

                    MyState = EmptyConflictState();
                    return;
                }
            }
            else
            {
                // Filled cell: a disallowed value or any pair whose equation fails gives Error.
                // This return comes before the TargetMutable preservation below, so Error wins for
                // a filled cell.
                if (gameSettings != null && !gameSettings.IsAllowedCellValue(cellValue.Value))
                {
                    MyState = HexaState.Error;
                    return;
                }

                foreach (HexaPair pair in associatedList)
                {
                    if (!pair.AssociatedEquationHolds(cellValue.Value))
                    {
                        MyState = HexaState.Error;
                        return;
                    }
                }
            }

            // A cell that is still an open target keeps TargetMutable whenever nothing above
            // returned an error or conflict.
            if (preserveExplicitTargetMutable)
            {
                MyState = HexaState.TargetMutable;
                return;
            }

            // With GetDefaultState returning None, an empty cell ends as None whether or not a
            // value was inferred.
            if (cellValue == null)
                MyState = hypoT == null ? GetDefaultState() : HexaState.None;
            else
                MyState = HexaState.Set;
        }

        /// <summary>
        /// A play-field cell whose treatment is Error (the default when settings are null) stays
        /// None instead of showing Conflict. Every other combination returns Conflict.
        /// </summary>
        private HexaState EmptyConflictState()
        {
            bool playField = MyFieldScript == null || MyFieldScript.IsPlayField;
            var mode = gameSettings?.ContradictingCellTreatment ?? ContradictingCellTreatment.Error;
            if (playField && mode == ContradictingCellTreatment.Error)
                return HexaState.None;
            return HexaState.Conflict;
        }

        /// <summary>
        /// For example, a cell at (2,3) holding "5" prints HexaScript(2,3, 5).
        /// </summary>
        public override string ToString()
        {
            return "HexaScript(" + X + ","
                                + Y + ", " + Text + ")";
        }


        // IComparable
        public int CompareTo(HexaScript other)
        {
            // For example, (1,5) sorts before (2,0) because X is compared first, and a null
            // argument throws when its X is read.
            if (this.X < other.X) return -1;
            if (this.X > other.X) return 1;
            if (this.Y < other.Y) return -1;
            if (this.Y > other.Y) return 1;
            return 0;
        }

        /// <summary>
        /// Objects that are not cells compare as equal (0) instead of throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is HexaScript other)
                return CompareTo(other);
            return 0;
        }


        // Temporary color override
        bool hasTemporaryColor;
        /// <summary>
        /// The override and the pre-override colours are kept apart, so ResetColor can put back
        /// what was shown before the first override.
        /// </summary>
        Color temporaryColor;
        bool hasSavedOriginColor;
        Color originBg1;
        Color originBg2;
        Color originText;

        /// <summary>
        /// Only the first override saves the original colours, so a chain of overrides still
        /// restores to the colours from before all of them.
        /// </summary>
        public void SetTemporaryColor(Color color)
        {
            SaveOriginColorIfNeeded();
            temporaryColor = color;
            hasTemporaryColor = true;
            ApplyTemporaryColorOverlay();
        }

        /// <summary>
        /// The saved colours are restored and then immediately recomputed by RefreshMe from the
        /// current state, which is what finally decides the colours.
        /// </summary>
        public void ResetColor()
        {
            hasTemporaryColor = false;
            RestoreSavedOriginColor();
            hasSavedOriginColor = false;
            RefreshMe();
        }

        /// <summary>
        /// Stores the current Bg1, Bg2 and text colours, skipping renderers that are missing.
        /// </summary>
        void SaveOriginColorIfNeeded()
        {
            if (hasSavedOriginColor)
                return;

            if (RendererBg1 != null) originBg1 = RendererBg1.color;
            if (RendererBg2 != null) originBg2 = RendererBg2.color;
            if (MyTextObj != null) originText = MyTextObj.color;
            hasSavedOriginColor = true;
        }

        /// <summary>
        /// Sets both color and faceColor on the text, as RefreshMe does.
        /// </summary>
        void RestoreSavedOriginColor()
        {
            if (!hasSavedOriginColor)
                return;

            if (RendererBg1 != null) RendererBg1.color = originBg1;
            if (RendererBg2 != null) RendererBg2.color = originBg2;
            if (MyTextObj != null)
            {
                MyTextObj.color = originText;
                MyTextObj.faceColor = originText;
            }
        }

        /// <summary>
        /// Runs at the end of every RefreshMe while an override is active. It tints only Bg2 and
        /// the text, leaving Bg1 with its state colour.
        /// </summary>
        void ApplyTemporaryColorOverlay()
        {
            if (!hasTemporaryColor)
                return;

            // Hexagon base color
            if (RendererBg2 != null)
                RendererBg2.color = temporaryColor;

            // Text: contrasting black or white for readability
            Color textColor = MyUtil.getOppositeBlackWhiteColor(temporaryColor);
            if (MyTextObj != null)
            {
                MyTextObj.color = textColor;
                MyTextObj.faceColor = textColor;
            }
        }

        /// <summary>
        /// Calls Unity's Object.Destroy on the whole GameObject. Unity removes it at the end of the
        /// frame, which is why the MyState setter and RefreshMe guard against writes to destroyed
        /// cells.
        /// </summary>
        public void Destroy()
        {
            Destroy(gameObject);
        }
    }
}
