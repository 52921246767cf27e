/*
 * Holds the game's configuration in one Unity-serializable object. This covers the layout
 * percentages for the play field, info bars and on-screen choice fields, per-state cell colors,
 * key-to-grid maps for eight choice-field variants, number ranges, and language, style and volume
 * settings. Dictionaries that Unity cannot serialize are mirrored into entry lists by
 * OnBeforeSerialize and rebuilt by OnAfterDeserialize, which also re-applies default key texts and
 * lays stored colors over the defaults. The range and cell-value checks combine the stored
 * settings with the shared AllowedNumbers session, the active NumberSet and the active number
 * representation, so their answers change with that outside state. Five Apply*Defaults methods
 * each reset a different group of fields. A static instance, stored by SetMeActive or created
 * lazily by Standard, serves as the shared current settings.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Scenes.SelleRix;
using Prefabs;
using UnityEngine;
using UnityEngine.Serialization;
using SelleRixNumberRepresentation = Assets.Scripts.Scenes.SelleRix.NumberRepresentation;

namespace Assets.Scripts.Conf
{
    /// <summary>
    /// Unity serializes the public instance fields and the two [SerializeField] lists but not the
    /// dictionaries. ISerializationCallbackReceiver lets the class convert its dictionaries to and
    /// from those lists around each save and load.
    /// </summary>
    [Serializable]
    public class GameSettings : ISerializationCallbackReceiver
    {
        /// <summary>
        /// Shared current settings returned by Standard. It stays null until Standard creates an
        /// instance or SetMeActive stores one. Being static, it is never part of the serialized
        /// data.
        /// </summary>
        private static GameSettings instance = null;

        public static readonly int CLICK_DEFINITION_MAX_PIXELS_DIFF_FOR_CLICK = 40;
        /// <summary>
        /// ClickDefinitionDefaultMaxMilliseconds converts this limit with
        /// SecondsDiffToMilliseconds, so 0.7 seconds becomes 700 milliseconds.
        /// </summary>
        public static readonly double CLICK_DEFINITION_MAX_SECONDS_DIFF_FOR_CLICK = 0.7;
        /// <summary>
        /// Not serialized directly; its content travels through _hexaColorEntries. It starts as the
        /// very dictionary object held in HEXA_TYPES_COLORS. RebuildHexaTypesColorsFromEntries
        /// later replaces it with a fresh copy of those defaults plus any stored overrides.
        /// </summary>
        [NonSerialized]
        public Dictionary<HexaState, HexaTextAttr> HexaTypesColors = HEXA_TYPES_COLORS;
        /// <summary>
        /// Serialized form of HexaTypesColors, holding one entry per state present in the
        /// dictionary. OnBeforeSerialize refills it and RebuildHexaTypesColorsFromEntries reads it
        /// back. A later entry for the same state overwrites an earlier one.
        /// </summary>
        [SerializeField]
        private List<HexaColorEntry> _hexaColorEntries = new List<HexaColorEntry>();
        /// <summary>
        /// Default for ChangingInputAutoConfirmMilliseconds, and the value ApplyProgramDefaults
        /// restores. MillisecondsToSecondsDiff turns it into 3.15 seconds.
        /// </summary>
        public static readonly int CHANGING_INPUT_AUTO_CONFIRM_MILLISECONDS = 3150;
        /// <summary>
        /// Program default attributes per HexaState. RebuildHexaTypesColorsFromEntries always
        /// starts from a copy of this table, so a state missing from saved entries falls back to
        /// its value here. The first color is the same for every state except ChoiceAssignment. A
        /// duplicate key in this initializer would make Add throw during type initialization.
        /// </summary>
        private static readonly Dictionary<HexaState, HexaTextAttr> HEXA_TYPES_COLORS = new Dictionary<HexaState, HexaTextAttr>{
            { HexaState.None, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(1.0f, 1.0f, 1.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.SetAndGrounded, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.85f, 1.0f, 0.85f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.SetAndUngrounded, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(1.0f, 0.75f, 1.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.Set, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.92f, 0.88f, 1.92f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.Conflict, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.4f, 0.4f, 0.4f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.Source, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(1.0f, 0.8f, 0.6f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), true, true, false, false) },
            { HexaState.Target, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.5f, 1.0f, 0.5f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), true, false, false, false) },
            { HexaState.TargetMutable, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.7f, 1.0f, 0.2f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), true, false, false, false) },
            { HexaState.FutureTarget, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.5019608f, 0.627451f, 0.5019608f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), true, false, false, false) },
            { HexaState.TargetAchieved, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.4f, 0.85f, 0.4f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), true, false, false, false) },
            { HexaState.Disabled, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.8f, 0.8f, 0.8f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.Activ, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.0f, 1.0f, 1.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.Changing, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(1.0f, 1.0f, 0.6f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, false, false, false) },
            { HexaState.Error, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(1.0f, 0.25f, 0.25f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), false, true, false, true) },
            { HexaState.Choice, new HexaTextAttr(new Color(0.3f, 0.6f, 0.65f, 1.0f), new Color(0.75f, 0.75f, 1.0f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), true, false, false, false) },
            { HexaState.ChoiceAssignment, new HexaTextAttr(new Color(0.2f, 0.4f, 0.45f, 1.0f), new Color(0.95f, 0.65f, 0.9f, 1.0f), new Color(0.0f, 0.0f, 0.0f, 1.0f), true, false, false, false) }
        };
        /// <summary>
        /// Default for EndOfGameBlinkPeriodSeconds. ApplyPersistedSettingsDefaults and
        /// ApplyProgramDefaults both restore it from a fresh instance.
        /// </summary>
        private static readonly float END_OF_GAME_BLINK_PERIOD_SECONDS = 0.1f;
        /// <summary>
        /// Default end-of-game color cycle. The public field EndOfGameChangingColorList starts as
        /// this same list object, while ApplyColorDefaults assigns a new list copied from it.
        /// </summary>
        private static readonly List<Color> END_OF_GAME_CHANGING_COLOR_LIST = new List<Color>{
            new Color(0.25f, 1.0f, 1.0f, 1.0f),
            new Color(1.0f, 1.0f, 0.25f, 1.0f),
            new Color(1.0f, 0.25f, 1.0f, 1.0f)
        };
        /// <summary>
        /// Default play-field background span, in percent. In Y it runs from 28 to 83, so it begins
        /// where the choice-field backgrounds end (28) and ends where the target info bar starts
        /// (83).
        /// </summary>
        private static readonly float PLAY_FIELD_BACKGROUND_FROM_X_PERCENT = 0.0f;
        private static readonly float PLAY_FIELD_BACKGROUND_TO_X_PERCENT = 100.0f;
        private static readonly float PLAY_FIELD_BACKGROUND_FROM_Y_PERCENT = 28.0f;
        private static readonly float PLAY_FIELD_BACKGROUND_TO_Y_PERCENT = 83.0f;
        /// <summary>
        /// The play field sits inside its background, inset by 0.2 percent at each X side (0.2 to
        /// 99.8) and 0.1 percent at each Y side (28.1 to 82.9).
        /// </summary>
        private static readonly float PLAY_FIELD_FROM_X_PERCENT = 0.2f;
        private static readonly float PLAY_FIELD_TO_X_PERCENT = 99.8f;
        private static readonly float PLAY_FIELD_FROM_Y_PERCENT = 28.1f;
        private static readonly float PLAY_FIELD_TO_Y_PERCENT = 82.9f;
        /// <summary>
        /// The three bars follow one another without gaps in Y: 83 to 87.5, 87.5 to 91 and 91 to 95
        /// percent. They are static, so Unity does not serialize them and no Apply*Defaults method
        /// touches them.
        /// </summary>
        public static readonly float TargetInfoBarFromYPercent = 83.0f;
        public static readonly float TargetInfoBarToYPercent = 87.5f;
        public static readonly float GameMessageBarFromYPercent = 87.5f;
        public static readonly float GameMessageBarToYPercent = 91.0f;
        public static readonly float AwardsBarFromYPercent = 91.0f;
        public static readonly float AwardsBarToYPercent = 95.0f;
        /// <summary>
        /// Default PlayFieldBackgroundColor, restored by ApplyColorDefaults.
        /// </summary>
        private static readonly Color PLAY_FIELD_BACKGROUND_COLOR = new Color(0.75f, 1.0f, 0.75f, 1.0f);
        /// <summary>
        /// Bound to MaxGameLevel (10), so changing the maximum level also changes the default
        /// play-field column count and what ApplyGeometryDefaults restores.
        /// </summary>
        private static readonly int PLAY_FIELD_COLUMN_COUNT = GameSettings.MaxGameLevel;
        /// <summary>
        /// Default PlayFieldHalfRowCount, restored by ApplyGeometryDefaults.
        /// </summary>
        private static readonly int PLAY_FIELD_HALF_ROW_COUNT = 12;

        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER = new Dictionary<KeyCode, (int x, int y, string keyText)>{
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (1, 1, "4") },
            { KeyCode.Alpha5, (1, 0, "5") },
            { KeyCode.Alpha6, (2, 0, "6") },
            { KeyCode.Alpha7, (2, 1, "7") },
            { KeyCode.Alpha8, (2, 2, "8") },
            { KeyCode.Alpha9, (3, 1, "9") },
            { KeyCode.Alpha0, (3, 0, "0") },
            { KeyCode.Minus, (4, 0, "-") },
            { KeyCode.LeftArrow, (4, 1, "@choice.left") },
            { KeyCode.PageUp, (4, 2, "@choice.undo") },
            { KeyCode.UpArrow, (5, 1, "@choice.up") },
            { KeyCode.DownArrow, (5, 0, "@choice.down") },
            { KeyCode.Delete, (6, 0, "Del") },
            { KeyCode.RightArrow, (6, 1, "@choice.right") },
            { KeyCode.PageDown, (6, 2, "@choice.redo") },
            { KeyCode.Escape, (7, 1, "Esc") },
            { KeyCode.Return, (7, 0, "OK") }
        };
        /// <summary>
        /// HEXPLAYER geometry: the background spans Y 3 to 28 and the inner field 3.1 to 27.9, the
        /// same 0.2/0.1 inset used by the play field. HEXPLAYER_BASE16, TETPLAYER and
        /// TETPLAYER_BASE16 reuse these constants and this background color; only their column and
        /// half-row counts differ.
        /// </summary>
        private static readonly float CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER = 0.0f;
        private static readonly float CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER = 100.0f;
        private static readonly float CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER = 3.0f;
        private static readonly float CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER = 28.0f;
        private static readonly float CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER = 0.2f;
        private static readonly float CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER = 99.8f;
        private static readonly float CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER = 3.1f;
        private static readonly float CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER = 27.9f;
        /// <summary>
        /// Default background for all four player variants, restored per variant by
        /// ApplyChoiceFieldColorDefaults.
        /// </summary>
        private static readonly Color CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER = new Color(1.0f, 1.0f, 0.5f, 1.0f);
        /// <summary>
        /// HEXPLAYER grid size: 8 columns and 5 half rows. Its default map uses x from 0 to 7 and y
        /// from 0 to 2.
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER = 8;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER = 5;

        /// <summary>
        /// HEXCREATOR grid size, one half row more than HEXPLAYER (6 instead of 5).
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR = 8;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR = 6;
        /// <summary>
        /// Same layout as HEXPLAYER plus S at (3, 2) and T at (5, 2), which carry the source and
        /// target tokens. MergeChoiceFieldTokensFromDefaults adds these two keys to stored creator
        /// layouts that lack them.
        /// </summary>
        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR = new Dictionary<KeyCode, (int x, int y, string keyText)>{
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (1, 1, "4") },
            { KeyCode.Alpha5, (1, 0, "5") },
            { KeyCode.Alpha6, (2, 0, "6") },
            { KeyCode.Alpha7, (2, 1, "7") },
            { KeyCode.Alpha8, (2, 2, "8") },
            { KeyCode.S, (3, 2, "@choice.source") },
            { KeyCode.Alpha9, (3, 1, "9") },
            { KeyCode.Alpha0, (3, 0, "0") },
            { KeyCode.Minus, (4, 0, "-") },
            { KeyCode.LeftArrow, (4, 1, "@choice.left") },
            { KeyCode.PageUp, (4, 2, "@choice.undo") },
            { KeyCode.T, (5, 2, "@choice.target") },
            { KeyCode.UpArrow, (5, 1, "@choice.up") },
            { KeyCode.DownArrow, (5, 0, "@choice.down") },
            { KeyCode.Delete, (6, 0, "Del") },
            { KeyCode.RightArrow, (6, 1, "@choice.right") },
            { KeyCode.PageDown, (6, 2, "@choice.redo") },
            { KeyCode.Escape, (7, 1, "Esc") },
            { KeyCode.Return, (7, 0, "OK") }
        };
        /// <summary>
        /// Hexadecimal player layout: keys A to F enter the lowercase digits a to f. Because y now
        /// goes up to 3, the half-row count rises to 7, while the 8 columns (x 0 to 7) stay.
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER_BASE16 = 8;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER_BASE16 = 7;
        /// <summary>
        /// Compared with the decimal layout, digits 5 to 7 are laid out in reverse order in column
        /// 1, and Minus moves to column 5 to make room for the letter keys.
        /// </summary>
        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER_BASE16 = new Dictionary<KeyCode, (int x, int y, string keyText)>{
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (0, 3, "4") },
            { KeyCode.Alpha7, (1, 0, "7") },
            { KeyCode.Alpha6, (1, 1, "6") },
            { KeyCode.Alpha5, (1, 2, "5") },
            { KeyCode.Alpha8, (2, 0, "8") },
            { KeyCode.Alpha9, (2, 1, "9") },
            { KeyCode.A, (2, 2, "a") },
            { KeyCode.B, (2, 3, "b") },
            { KeyCode.E, (3, 0, "e") },
            { KeyCode.D, (3, 1, "d") },
            { KeyCode.C, (3, 2, "c") },
            { KeyCode.F, (4, 0, "f") },
            { KeyCode.Alpha0, (4, 1, "0") },
            { KeyCode.LeftArrow, (4, 2, "@choice.left") },
            { KeyCode.PageUp, (4, 3, "@choice.undo") },
            { KeyCode.Minus, (5, 0, "-") },
            { KeyCode.DownArrow, (5, 1, "@choice.down") },
            { KeyCode.UpArrow, (5, 2, "@choice.up") },
            { KeyCode.Delete, (6, 0, "Del") },
            { KeyCode.Escape, (6, 1, "Esc") },
            { KeyCode.RightArrow, (6, 2, "@choice.right") },
            { KeyCode.PageDown, (6, 3, "@choice.redo") },
            { KeyCode.Return, (7, 1, "OK") }
        };
        /// <summary>
        /// Hexadecimal creator grid, the same 8 by 7 size as the hexadecimal player grid.
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR_BASE16 = 8;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR_BASE16 = 7;
        /// <summary>
        /// Hexadecimal player keys plus S at (4, 3) and T at (6, 3). This moves Escape, the arrows
        /// and the undo/redo keys into later columns up to x 7.
        /// </summary>
        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR_BASE16 = new Dictionary<KeyCode, (int x, int y, string keyText)>{
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (0, 3, "4") },
            { KeyCode.Alpha7, (1, 0, "7") },
            { KeyCode.Alpha6, (1, 1, "6") },
            { KeyCode.Alpha5, (1, 2, "5") },
            { KeyCode.Alpha8, (2, 0, "8") },
            { KeyCode.Alpha9, (2, 1, "9") },
            { KeyCode.A, (2, 2, "a") },
            { KeyCode.B, (2, 3, "b") },
            { KeyCode.E, (3, 0, "e") },
            { KeyCode.D, (3, 1, "d") },
            { KeyCode.C, (3, 2, "c") },
            { KeyCode.F, (4, 0, "f") },
            { KeyCode.Alpha0, (4, 1, "0") },
            { KeyCode.Minus, (4, 2, "-") },
            { KeyCode.S, (4, 3, "@choice.source") },
            { KeyCode.Escape, (5, 0, "Esc") },
            { KeyCode.LeftArrow, (5, 1, "@choice.left") },
            { KeyCode.PageUp, (5, 2, "@choice.undo") },
            { KeyCode.Delete, (6, 0, "Del") },
            { KeyCode.DownArrow, (6, 1, "@choice.down") },
            { KeyCode.UpArrow, (6, 2, "@choice.up") },
            { KeyCode.T, (6, 3, "@choice.target") },
            { KeyCode.Return, (7, 0, "OK") },
            { KeyCode.RightArrow, (7, 1, "@choice.right") },
            { KeyCode.PageDown, (7, 2, "@choice.redo") }
        };
        /// <summary>
        /// Creator backgrounds start at Y 0 rather than 3, so they are 3 percent taller than the
        /// player ones and the inner field spans 0.1 to 27.9. HEXCREATOR_BASE16, TETCREATOR and
        /// TETCREATOR_BASE16 reuse these constants and this color.
        /// </summary>
        private static readonly float CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR = 0.0f;
        private static readonly float CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR = 100.0f;
        private static readonly float CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR = 0.0f;
        private static readonly float CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR = 28.0f;
        private static readonly float CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR = 0.2f;
        private static readonly float CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR = 99.8f;
        private static readonly float CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR = 0.1f;
        private static readonly float CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR = 27.9f;
        /// <summary>
        /// Default background for all four creator variants, restored per variant by
        /// ApplyChoiceFieldColorDefaults.
        /// </summary>
        private static readonly Color CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR = new Color(1.0f, 0.75f, 1.0f, 1.0f);
        /// <summary>
        /// TETPLAYER grid: 6 columns and 4 half rows, matching its map's x range 0 to 5 and y range
        /// 0 to 3.
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_TETPLAYER = 6;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER = 4;
        /// <summary>
        /// Digit keys run down column 0 and back up column 1 (1 to 4, then 8 down to 5). Navigation
        /// keys occupy columns 3 and 4, with OK and Escape at the ends of column 5.
        /// </summary>
        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER = new Dictionary<KeyCode, (int x, int y, string keyText)>
        {
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (0, 3, "4") },
            { KeyCode.Alpha8, (1, 0, "8") },
            { KeyCode.Alpha7, (1, 1, "7") },
            { KeyCode.Alpha6, (1, 2, "6") },
            { KeyCode.Alpha5, (1, 3, "5") },
            { KeyCode.Alpha9, (2, 0, "9") },
            { KeyCode.Alpha0, (2, 1, "0") },
            { KeyCode.Minus, (2, 2, "-") },
            { KeyCode.Delete, (2, 3, "Del") },
            { KeyCode.UpArrow, (3, 1, "@choice.up") },
            { KeyCode.LeftArrow, (3, 2, "@choice.left") },
            { KeyCode.PageUp, (3, 3, "@choice.undo") },
            { KeyCode.DownArrow, (4, 1, "@choice.down") },
            { KeyCode.RightArrow, (4, 2, "@choice.right") },
            { KeyCode.PageDown, (4, 3, "@choice.redo") },
            { KeyCode.Return, (5, 0, "OK") },
            { KeyCode.Escape, (5, 3, "Esc") }
        };
        /// <summary>
        /// TETCREATOR grid, the same 6 by 4 size as TETPLAYER.
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_TETCREATOR = 6;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR = 4;
        /// <summary>
        /// TETPLAYER layout with T at (5, 1) and S at (5, 2) filling the two free cells between OK
        /// and Escape.
        /// </summary>
        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR = new Dictionary<KeyCode, (int x, int y, string keyText)>
        {
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (0, 3, "4") },
            { KeyCode.Alpha8, (1, 0, "8") },
            { KeyCode.Alpha7, (1, 1, "7") },
            { KeyCode.Alpha6, (1, 2, "6") },
            { KeyCode.Alpha5, (1, 3, "5") },
            { KeyCode.Alpha9, (2, 0, "9") },
            { KeyCode.Alpha0, (2, 1, "0") },
            { KeyCode.Minus, (2, 2, "-") },
            { KeyCode.Delete, (2, 3, "Del") },
            { KeyCode.UpArrow, (3, 1, "@choice.up") },
            { KeyCode.LeftArrow, (3, 2, "@choice.left") },
            { KeyCode.PageUp, (3, 3, "@choice.undo") },
            { KeyCode.DownArrow, (4, 1, "@choice.down") },
            { KeyCode.RightArrow, (4, 2, "@choice.right") },
            { KeyCode.PageDown, (4, 3, "@choice.redo") },
            { KeyCode.Return, (5, 0, "OK") },
            { KeyCode.T, (5, 1, "@choice.target") },
            { KeyCode.S, (5, 2, "@choice.source") },
            { KeyCode.Escape, (5, 3, "Esc") }
        };
        /// <summary>
        /// Hexadecimal TET player grid: one column more than decimal (7), with the same 4 half
        /// rows.
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_TETPLAYER_BASE16 = 7;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER_BASE16 = 4;
        /// <summary>
        /// Letters a to c fill column 2 after 9, and column 3 holds 0, f, e and d. The navigation
        /// block shifts one column right, and OK and Escape end up in column 6.
        /// </summary>
        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER_BASE16 = new Dictionary<KeyCode, (int x, int y, string keyText)>
        {
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (0, 3, "4") },
            { KeyCode.Alpha8, (1, 0, "8") },
            { KeyCode.Alpha7, (1, 1, "7") },
            { KeyCode.Alpha6, (1, 2, "6") },
            { KeyCode.Alpha5, (1, 3, "5") },
            { KeyCode.Alpha9, (2, 0, "9") },
            { KeyCode.A, (2, 1, "a") },
            { KeyCode.B, (2, 2, "b") },
            { KeyCode.C, (2, 3, "c") },
            { KeyCode.Alpha0, (3, 0, "0") },
            { KeyCode.F, (3, 1, "f") },
            { KeyCode.E, (3, 2, "e") },
            { KeyCode.D, (3, 3, "d") },
            { KeyCode.Minus, (4, 0, "-") },
            { KeyCode.UpArrow, (4, 1, "@choice.up") },
            { KeyCode.LeftArrow, (4, 2, "@choice.left") },
            { KeyCode.PageUp, (4, 3, "@choice.undo") },
            { KeyCode.Delete, (5, 0, "Del") },
            { KeyCode.DownArrow, (5, 1, "@choice.down") },
            { KeyCode.RightArrow, (5, 2, "@choice.right") },
            { KeyCode.PageDown, (5, 3, "@choice.redo") },
            { KeyCode.Return, (6, 0, "OK") },
            { KeyCode.Escape, (6, 3, "Esc") }
        };
        /// <summary>
        /// Hexadecimal TET creator grid, the same 7 by 4 size as its player counterpart.
        /// </summary>
        private static readonly int CHOICE_FIELD_COLUMN_COUNT_TETCREATOR_BASE16 = 7;
        private static readonly int CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR_BASE16 = 4;
        /// <summary>
        /// Hexadecimal TET player layout with T at (6, 1) and S at (6, 2), between OK and Escape.
        /// </summary>
        private static readonly Dictionary<KeyCode, (int x, int y, string keyText)> CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR_BASE16 = new Dictionary<KeyCode, (int x, int y, string keyText)>
        {
            { KeyCode.Alpha1, (0, 0, "1") },
            { KeyCode.Alpha2, (0, 1, "2") },
            { KeyCode.Alpha3, (0, 2, "3") },
            { KeyCode.Alpha4, (0, 3, "4") },
            { KeyCode.Alpha8, (1, 0, "8") },
            { KeyCode.Alpha7, (1, 1, "7") },
            { KeyCode.Alpha6, (1, 2, "6") },
            { KeyCode.Alpha5, (1, 3, "5") },
            { KeyCode.Alpha9, (2, 0, "9") },
            { KeyCode.A, (2, 1, "a") },
            { KeyCode.B, (2, 2, "b") },
            { KeyCode.C, (2, 3, "c") },
            { KeyCode.Alpha0, (3, 0, "0") },
            { KeyCode.F, (3, 1, "f") },
            { KeyCode.E, (3, 2, "e") },
            { KeyCode.D, (3, 3, "d") },
            { KeyCode.Minus, (4, 0, "-") },
            { KeyCode.UpArrow, (4, 1, "@choice.up") },
            { KeyCode.LeftArrow, (4, 2, "@choice.left") },
            { KeyCode.PageUp, (4, 3, "@choice.undo") },
            { KeyCode.Delete, (5, 0, "Del") },
            { KeyCode.DownArrow, (5, 1, "@choice.down") },
            { KeyCode.RightArrow, (5, 2, "@choice.right") },
            { KeyCode.PageDown, (5, 3, "@choice.redo") },
            { KeyCode.Return, (6, 0, "OK") },
            { KeyCode.T, (6, 1, "@choice.target") },
            { KeyCode.S, (6, 2, "@choice.source") },
            { KeyCode.Escape, (6, 3, "Esc") }
        };

        /// <summary>
        /// Defaults for MinSourceValue and MaxSourceValue (0 to 7). EffectiveMinSourceValue and
        /// EffectiveMaxSourceValue narrow these further by sign mode and representation.
        /// </summary>
        private static readonly int MIN_SOURCE_VALUE = 0;
        private static readonly int MAX_SOURCE_VALUE = 7;
        /// <summary>
        /// Defaults for MinTargetValue and MaxTargetValue (0 to 100). ApplyLevelDefaults reinstates
        /// 100 when the stored maximum is below 1.
        /// </summary>
        private static readonly int DEFAULT_MIN_TARGET_VALUE = 0;
        private static readonly int DEFAULT_MAX_TARGET_VALUE = 100;
        /// <summary>
        /// Default FocusScaleFactor. ApplyPersistedSettingsDefaults and ApplyProgramDefaults both
        /// restore it.
        /// </summary>
        private static readonly float FOCUS_SCALE_FACTOR = 1.1f;
        private static readonly Color FOCUS_LENS_COLOR = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        /// <summary>
        /// Per-axis multipliers returned by GetCellScaleMults. The square pair is 0.95 on both
        /// axes, and the hexagon pair differs only in Y.
        /// </summary>
        private static readonly float X_HEXAGON_SCALE_MULT = 1.0f;
        private static readonly float Y_HEXAGON_SCALE_MULT = 0.8660254f;
        private static readonly float X_SQUARE_SCALE_MULT = 0.95f;
        private static readonly float Y_SQUARE_SCALE_MULT = 0.95f;
        /// <summary>
        /// Default MaxCellDigitCount, reset by ApplyPersistedSettingsDefaults and
        /// ApplyProgramDefaults.
        /// </summary>
        private static readonly int MAX_CELL_DIGIT_COUNT = 6;
        /// <summary>
        /// MinGameLevel and MaxGameLevel are constants, so their values are compiled into the code
        /// that uses them. ApplyLevelDefaults clamps CurrentGameLevel to this 1 to 10 range.
        /// </summary>
        public const int MinGameLevel = 1;
        public const int MaxGameLevel = 10;
        private static readonly int DEFAULT_GAME_LEVEL = MinGameLevel;
        /// <summary>
        /// NormalizeLanguageCode compares against these entries exactly, so their spelling and case
        /// define which codes are accepted.
        /// </summary>
        public static readonly string[] SupportedLanguageCodes = new string[] { "en", "de", "it", "ru", "fr", "es" };
        private static readonly string DEFAULT_LANGUAGE_CODE = "en";
        /// <summary>
        /// Same as the default language code, so an unknown code and a fresh settings object end up
        /// on the same language.
        /// </summary>
        public static readonly string InvalidLanguageFallbackCode = "en";
        /// <summary>
        /// NormalizeUiStyleCode accepts only these exact strings.
        /// </summary>
        public static readonly string[] SupportedUiStyleCodes = new string[]
        {
            "classic",
            "dark",
            "dynamic"
        };

        /// <summary>
        /// Default UiStyleCode, reset by ApplyPersistedSettingsDefaults.
        /// </summary>
        private static readonly string DEFAULT_UI_STYLE_CODE = "classic";

        /// <summary>
        /// Equals the default style, so invalid style input resolves to the same style a new
        /// instance starts with.
        /// </summary>
        public static readonly string InvalidUiStyleFallbackCode = "classic";

        /// <summary>
        /// Defaults for MinimalYXRatioPercent and VirtualScreenMarginBrightnessPercent. Only
        /// ApplyGeometryDefaults restores them.
        /// </summary>
        private static readonly float MINIMAL_Y_X_RATIO_PERCENT = 100.0f;
        private static readonly float VIRTUAL_SCREEN_MARGIN_BRIGHTNESS_PERCENT = 35.0f;

        /// <summary>
        /// The instance fields from here on are the serialized settings, each starting at the
        /// matching constant above. Each Apply*Defaults method resets a different subset of them.
        /// </summary>
        public float EndOfGameBlinkPeriodSeconds = END_OF_GAME_BLINK_PERIOD_SECONDS;
        /// <summary>
        /// Starts as the same list object as END_OF_GAME_CHANGING_COLOR_LIST, so appending to it
        /// before ApplyColorDefaults runs also changes that static list.
        /// </summary>
        public List<Color> EndOfGameChangingColorList = END_OF_GAME_CHANGING_COLOR_LIST;
        public float PlayFieldBackgroundFromXPercent = PLAY_FIELD_BACKGROUND_FROM_X_PERCENT;
        public float PlayFieldBackgroundToXPercent = PLAY_FIELD_BACKGROUND_TO_X_PERCENT;
        public float PlayFieldBackgroundFromYPercent = PLAY_FIELD_BACKGROUND_FROM_Y_PERCENT;
        public float PlayFieldBackgroundToYPercent = PLAY_FIELD_BACKGROUND_TO_Y_PERCENT;
        public float PlayFieldFromXPercent = PLAY_FIELD_FROM_X_PERCENT;
        public float PlayFieldToXPercent = PLAY_FIELD_TO_X_PERCENT;
        public float PlayFieldFromYPercent = PLAY_FIELD_FROM_Y_PERCENT;
        public float PlayFieldToYPercent = PLAY_FIELD_TO_Y_PERCENT;
        public Color PlayFieldBackgroundColor = PLAY_FIELD_BACKGROUND_COLOR;
        /// <summary>
        /// Starts at MaxGameLevel columns through PLAY_FIELD_COLUMN_COUNT.
        /// </summary>
        public int PlayFieldColumnCount = PLAY_FIELD_COLUMN_COUNT;
        public int PlayFieldHalfRowCount = PLAY_FIELD_HALF_ROW_COUNT;
        /// <summary>
        /// Runtime choice-field settings keyed by variant name; Unity stores them through
        /// _choiceFieldEntries instead. Each default entry's KeysAndTexts is the static default
        /// dictionary itself, which is why MergeChoiceFieldTokensFromDefaults copies any map that
        /// is reference-equal to its default before editing it.
        /// </summary>
        [NonSerialized]
        public Dictionary<string, ChoiceFieldStruct> ChoiceFields = new Dictionary<string, ChoiceFieldStruct>
        {
            { "HEXPLAYER", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER
            } },
            { "HEXCREATOR", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR
            } },
            { "HEXPLAYER_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER_BASE16,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER_BASE16
            } },
            { "HEXCREATOR_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR_BASE16,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR_BASE16
            } },
            { "TETPLAYER", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETPLAYER,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER
            } },
            { "TETCREATOR", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETCREATOR,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR
            } },
            { "TETPLAYER_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER_BASE16,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETPLAYER_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER_BASE16
            } },
            { "TETCREATOR_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR_BASE16,
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETCREATOR_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR_BASE16
            } }
        };
        /// <summary>
        /// Serialized mirror of ChoiceFields, rebuilt in OnBeforeSerialize and read back in
        /// OnAfterDeserialize. An empty list on load leaves ChoiceFields as it was.
        /// </summary>
        [SerializeField]
        private List<ChoiceFieldEntry> _choiceFieldEntries = new List<ChoiceFieldEntry>();
        /// <summary>
        /// Reset by ApplyPersistedSettingsDefaults and ApplyProgramDefaults.
        /// </summary>
        public float FocusScaleFactor = FOCUS_SCALE_FACTOR;
        /// <summary>
        /// Only ApplyProgramDefaults resets this; ApplyPersistedSettingsDefaults leaves it alone.
        /// </summary>
        public int ChangingInputAutoConfirmMilliseconds = CHANGING_INPUT_AUTO_CONFIRM_MILLISECONDS;
        /// <summary>
        /// FormerlySerializedAs lets Unity load data saved under the old field name into this
        /// field, so renaming it again needs another such attribute.
        /// </summary>
        [FormerlySerializedAs("MinSeedValue")]
        public int MinSourceValue = MIN_SOURCE_VALUE;
        [FormerlySerializedAs("MaxSeedValue")]
        public int MaxSourceValue = MAX_SOURCE_VALUE;
        /// <summary>
        /// This class writes it only in SetNumberSetCode (derived from the resolved code) and
        /// ApplyPersistedSettingsDefaults. AllowsNegativeInput and
        /// CoerceNumberRepresentationForSignMode read this field directly rather than
        /// EffectiveNumberSignMode.
        /// </summary>
        public NumberSignMode NumberSignMode;
        /// <summary>
        /// Raw set code. ResolvedNumberSetCode validates it through AllowedNumbers and falls back
        /// to a code derived from NumberSignMode when it is not recognised.
        /// </summary>
        public string NumberSetCode = "Z";
        /// <summary>
        /// May be rewritten by SetNumberSetCode, either forced to Decimal for finite sets or
        /// through CoerceNumberRepresentationForSignMode.
        /// </summary>
        public NumberRepresentationPreference NumberRepresentation;
        public bool HighlightDisabledCells;
        /// <summary>
        /// Defaults for these two treatments; ApplyPersistedSettingsDefaults copies them from a
        /// fresh instance.
        /// </summary>
        public BaselessCellTreatment BaselessCellTreatment = BaselessCellTreatment.Disable;
        public ContradictingCellTreatment ContradictingCellTreatment = ContradictingCellTreatment.Error;
        public TargetNumberDisplay TargetNumberDisplay;
        public TargetingMode TargetingMode;
        public int MinTargetValue = DEFAULT_MIN_TARGET_VALUE;
        public int MaxTargetValue = DEFAULT_MAX_TARGET_VALUE;
        public Color FocusLensColor = FOCUS_LENS_COLOR;
        public float XHexagonScaleMult = X_HEXAGON_SCALE_MULT;
        public float YHexagonScaleMult = Y_HEXAGON_SCALE_MULT;
        public float XSquareScaleMult = X_SQUARE_SCALE_MULT;
        public float YSquareScaleMult = Y_SQUARE_SCALE_MULT;
        public int MaxCellDigitCount = MAX_CELL_DIGIT_COUNT;
        /// <summary>
        /// Not range-checked on assignment; ApplyLevelDefaults is where it gets clamped to
        /// MinGameLevel to MaxGameLevel.
        /// </summary>
        public int CurrentGameLevel = DEFAULT_GAME_LEVEL;
        /// <summary>
        /// Held as long. ApplyLevelDefaults raises negative totals to 0, and
        /// ApplyPersistedSettingsDefaults keeps the score.
        /// </summary>
        public long TotalScore;
        /// <summary>
        /// Not normalized anywhere in this class; NormalizeLanguageCode is the static helper for
        /// that.
        /// </summary>
        public string LanguageCode = DEFAULT_LANGUAGE_CODE;
        public string UiStyleCode = DEFAULT_UI_STYLE_CODE;
        public GameShareFormat ShareFormat;
        /// <summary>
        /// Percent volumes starting at 100. This class does not clamp them.
        /// </summary>
        public int BackgroundMusicVolumePercent = 100;
        public int SoundEffectsVolumePercent = 100;
        /// <summary>
        /// Restored only by ApplyGeometryDefaults together with the margin brightness below.
        /// </summary>
        public float MinimalYXRatioPercent = MINIMAL_Y_X_RATIO_PERCENT;
        public float VirtualScreenMarginBrightnessPercent = VIRTUAL_SCREEN_MARGIN_BRIGHTNESS_PERCENT;

        /// <summary>
        /// Returns the shared settings and creates a default instance on the first call when none
        /// was set. A lazily created instance has not run EnsureChoiceFieldsSynced, so its
        /// choice-field key maps are still the static default dictionaries.
        /// </summary>
        public static GameSettings Standard()
        {
            if (instance == null)
            {
                instance = new GameSettings();
            }

            return instance;
        }

        /// <summary>
        /// Unity calls this before writing the object. Both entry lists are cleared and rebuilt
        /// from the dictionaries, so variants or states removed from a dictionary also vanish from
        /// the saved data, and a null dictionary leaves its list empty.
        /// </summary>
        public void OnBeforeSerialize()
        {
            _choiceFieldEntries.Clear();
            if (ChoiceFields != null)
            {
                foreach (KeyValuePair<string, ChoiceFieldStruct> kvp in ChoiceFields)
                {
                    ChoiceFieldStruct choiceField = kvp.Value;
                    // SyncBeforeSerialize runs on the value taken from the pair, and that value is
                    // what goes into the entry; the dictionary itself is not written back here.
                    choiceField.SyncBeforeSerialize();
                    _choiceFieldEntries.Add(new ChoiceFieldEntry(kvp.Key, choiceField));
                }
            }

            _hexaColorEntries.Clear();
            if (HexaTypesColors != null)
            {
                foreach (KeyValuePair<HexaState, HexaTextAttr> kvp in HexaTypesColors)
                {
                    _hexaColorEntries.Add(new HexaColorEntry(kvp.Key, kvp.Value));
                }
            }
        }

        /// <summary>
        /// Unity calls this after loading. Choice fields are replaced only when saved entries
        /// exist; with none, the current dictionary stays. Default key texts are then merged in,
        /// and the color table is rebuilt from defaults plus saved entries, so both dictionaries
        /// are filled whatever the saved data held.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (_choiceFieldEntries != null && _choiceFieldEntries.Count > 0)
            {
                // Saved entries replace the whole dictionary. A variant absent from the saved list
                // is dropped here and returns only through EnsureMissingChoiceFieldsFromDefaults.
                ChoiceFields = new Dictionary<string, ChoiceFieldStruct>();
                foreach (ChoiceFieldEntry entry in _choiceFieldEntries)
                {
                    ChoiceFieldStruct choiceField = entry.Settings;
                    // SyncAfterDeserialize is the load-side counterpart of SyncBeforeSerialize and
                    // runs on each value before it is stored.
                    choiceField.SyncAfterDeserialize();
                    // Assignment through the indexer, so a duplicate name in the saved list keeps
                    // the last entry instead of throwing.
                    ChoiceFields[entry.Name] = choiceField;
                }
            }

            // Runs after the rebuild so the merge edits the loaded key maps rather than the ones
            // they replaced.
            MergeChoiceFieldTokensFromDefaults();
            RebuildHexaTypesColorsFromEntries();
        }

        /// <summary>
        /// Picks the square or the hexagon multiplier pair. With defaults, passing true gives
        /// (0.95, 0.95).
        /// </summary>
        public (float x, float y) GetCellScaleMults(bool isSquare)
        {
            return isSquare ? (XSquareScaleMult, YSquareScaleMult) : (XHexagonScaleMult, YHexagonScaleMult);
        }

        /// <summary>
        /// Returns the matching entry of SupportedLanguageCodes, or "en". Matching is exact and
        /// case-sensitive: "de" stays "de", while "DE", " de" and "de-DE" fall back to "en", as do
        /// null, empty and whitespace-only input.
        /// </summary>
        public static string NormalizeLanguageCode(string languageCode)
        {
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                return InvalidLanguageFallbackCode;
            }

            foreach (string code in SupportedLanguageCodes)
            {
                if (code == languageCode)
                {
                    return code;
                }
            }

            return InvalidLanguageFallbackCode;
        }

        /// <summary>
        /// Same scheme as NormalizeLanguageCode: "dark" stays "dark", while "Dark", null or
        /// whitespace become "classic".
        /// </summary>
        public static string NormalizeUiStyleCode(string styleCode)
        {
            if (string.IsNullOrWhiteSpace(styleCode))
            {
                return InvalidUiStyleFallbackCode;
            }

            foreach (string candidate in SupportedUiStyleCodes)
            {
                if (candidate == styleCode)
                {
                    return candidate;
                }
            }

            return InvalidUiStyleFallbackCode;
        }

        /// <summary>
        /// Brings ChoiceFields and HexaTypesColors into a usable state outside Unity's callbacks.
        /// It first repeats the after-load rebuild, then adds any of the eight variants still
        /// missing. The order matters because OnAfterDeserialize may replace the dictionary, which
        /// would discard variants added before it.
        /// </summary>
        public void EnsureChoiceFieldsSynced()
        {
            OnAfterDeserialize();
            EnsureMissingChoiceFieldsFromDefaults();
        }

        /// <summary>
        /// Adds a default entry for each variant name not yet present and never overwrites an
        /// existing entry. Each added entry gets a cloned key map, so later edits do not reach the
        /// static default dictionaries.
        /// </summary>
        private void EnsureMissingChoiceFieldsFromDefaults()
        {
            // Local helper that skips names already present, so stored layouts always win over
            // these templates.
            void Ensure(string name, ChoiceFieldStruct template)
            {
                if (ChoiceFields.ContainsKey(name))
                {
                    return;
                }

                ChoiceFields[name] = template;
            }

            // This check runs before the first Ensure call because Ensure reads ChoiceFields.
            if (ChoiceFields == null)
            {
                ChoiceFields = new Dictionary<string, ChoiceFieldStruct>();
            }

            Ensure("HEXPLAYER", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER
            });
            Ensure("HEXCREATOR", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR
            });
            Ensure("HEXPLAYER_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER_BASE16),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER_BASE16
            });
            Ensure("HEXCREATOR_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR_BASE16),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR_BASE16
            });
            Ensure("TETPLAYER", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETPLAYER,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER
            });
            Ensure("TETCREATOR", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETCREATOR,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR
            });
            Ensure("TETPLAYER_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER_BASE16),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETPLAYER_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER_BASE16
            });
            Ensure("TETCREATOR_BASE16", new ChoiceFieldStruct
            {
                KeysAndTexts = CloneChoiceFieldKeysAndTexts(CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR_BASE16),
                BackgroundFromXPercent = CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                BackgroundToXPercent = CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                BackgroundFromYPercent = CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                BackgroundToYPercent = CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                FromXPercent = CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                ToXPercent = CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                FromYPercent = CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                ToYPercent = CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                BackgroundColor = CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR,
                ColumnCount = CHOICE_FIELD_COLUMN_COUNT_TETCREATOR_BASE16,
                HalfRowCount = CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR_BASE16
            });
        }

        public static string NormalizeChoiceFieldToken(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return text switch
            {
                "Seed" or "Source" or "@choice.seed" or "choice.seed" => "@choice.source",
                "Target" or "@choice.target" => "@choice.target",
                "Reset" or "@choice.reset" => "@choice.reset",
                "Left" or "@choice.left" => "@choice.left",
                "Right" or "@choice.right" => "@choice.right",
                "Up" or "@choice.up" => "@choice.up",
                "Down" or "@choice.down" => "@choice.down",
                "Undo" or "@choice.undo" => "@choice.undo",
                "Redo" or "@choice.redo" => "@choice.redo",
                _ => text
            };
        }

        /// <summary>
        /// Runs the per-variant merge for all eight variants against their static default maps.
        /// Variants missing from ChoiceFields are skipped, not created.
        /// </summary>
        internal void MergeChoiceFieldTokensFromDefaults()
        {
            MergeChoiceFieldTokensFromDefaults("HEXPLAYER", CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER);
            MergeChoiceFieldTokensFromDefaults("HEXCREATOR", CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR);
            MergeChoiceFieldTokensFromDefaults("HEXPLAYER_BASE16", CHOICE_FIELD_KEYS_AND_TEXTS_HEXPLAYER_BASE16);
            MergeChoiceFieldTokensFromDefaults("HEXCREATOR_BASE16", CHOICE_FIELD_KEYS_AND_TEXTS_HEXCREATOR_BASE16);
            MergeChoiceFieldTokensFromDefaults("TETPLAYER", CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER);
            MergeChoiceFieldTokensFromDefaults("TETCREATOR", CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR);
            MergeChoiceFieldTokensFromDefaults("TETPLAYER_BASE16", CHOICE_FIELD_KEYS_AND_TEXTS_TETPLAYER_BASE16);
            MergeChoiceFieldTokensFromDefaults("TETCREATOR_BASE16", CHOICE_FIELD_KEYS_AND_TEXTS_TETCREATOR_BASE16);
        }

        /// <summary>
        /// 700 with the default 0.7 seconds.
        /// </summary>
        public static int ClickDefinitionDefaultMaxMilliseconds =>
            SecondsDiffToMilliseconds(CLICK_DEFINITION_MAX_SECONDS_DIFF_FOR_CLICK);

        /// <summary>
        /// Rounds to the nearest millisecond using Math.Round's default rule, so halfway values go
        /// to the even neighbour. The cast then truncates the already rounded double.
        /// </summary>
        public static int SecondsDiffToMilliseconds(double seconds) =>
            (int)Math.Round(seconds * 1000);

        /// <summary>
        /// Divides by 1000.0 so fractions survive: 3150 gives 3.15, where integer division would
        /// give 3.
        /// </summary>
        public static double MillisecondsToSecondsDiff(int milliseconds) =>
            milliseconds / 1000.0;

        /// <summary>
        /// Raises MinSourceValue to the floor of the effective sign mode (0 for NonNegative, 1 for
        /// PositiveOnly, none otherwise). It then raises it to the active representation's MinValue
        /// when one exists. Example: MinSourceValue -3 under PositiveOnly gives 1, and a
        /// representation with MinValue 2 lifts that to 2.
        /// </summary>
        public int EffectiveMinSourceValue()
        {
            int modeMin = EffectiveNumberSignMode switch
            {
                NumberSignMode.NonNegative => Math.Max(0, MinSourceValue),
                NumberSignMode.PositiveOnly => Math.Max(1, MinSourceValue),
                _ => MinSourceValue
            };
            var rep = SelleRixNumberRepresentation.Active;
            if (rep != null)
            {
                int floor = rep.MinValue;
                return Math.Max(modeMin, floor);
            }
            return modeMin;
        }

        /// <summary>
        /// MaxSourceValue is raised to at least 1, capped by the representation's MaxValue and
        /// never allowed below EffectiveMinSourceValue, so the range is never empty. Example:
        /// MaxSourceValue 7, MaxValue 5 and minimum 1 give 5. MaxSourceValue 0 with no
        /// representation and minimum 0 gives 1.
        /// </summary>
        public int EffectiveMaxSourceValue()
        {
            int modeMax = Math.Max(MaxSourceValue, 1);
            var rep = SelleRixNumberRepresentation.Active;
            if (rep != null)
            {
                int cap = rep.MaxValue;
                return Math.Max(Math.Min(modeMax, cap), EffectiveMinSourceValue());
            }
            return Math.Max(modeMax, EffectiveMinSourceValue());
        }

        /// <summary>
        /// Same floors as EffectiveMinSourceValue, applied to MinTargetValue.
        /// </summary>
        public int EffectiveMinTargetValue()
        {
            int modeMin = EffectiveNumberSignMode switch
            {
                NumberSignMode.NonNegative => Math.Max(0, MinTargetValue),
                NumberSignMode.PositiveOnly => Math.Max(1, MinTargetValue),
                _ => MinTargetValue
            };
            var rep = SelleRixNumberRepresentation.Active;
            if (rep != null)
            {
                int floor = rep.MinValue;
                return Math.Max(modeMin, floor);
            }
            return modeMin;
        }

        /// <summary>
        /// Like EffectiveMaxSourceValue but without first raising the stored value to 1.
        /// MaxTargetValue -5 under AllIntegers with minimum -10 stays -5, and under NonNegative
        /// with MinTargetValue 0 it becomes 0.
        /// </summary>
        public int EffectiveMaxTargetValue()
        {
            int modeMax = MaxTargetValue;
            var rep = SelleRixNumberRepresentation.Active;
            if (rep != null)
            {
                int cap = rep.MaxValue;
                return Math.Max(Math.Min(modeMax, cap), EffectiveMinTargetValue());
            }
            return Math.Max(modeMax, EffectiveMinTargetValue());
        }

        /// <summary>
        /// Uses the stored code when AllowedNumbers recognises it, and otherwise derives a code
        /// from the NumberSignMode field.
        /// </summary>
        public string ResolvedNumberSetCode =>
            AllowedNumbers.TryGet(NumberSetCode, out string code) ? code : AllowedNumbers.FromNumberSignMode(NumberSignMode);

        /// <summary>
        /// Returns false and changes nothing for an unrecognised code. On success it stores the
        /// resolved code and derives NumberSignMode from it. A finite set forces Decimal
        /// representation; any other set goes through CoerceNumberRepresentationForSignMode, whose
        /// result is not used here.
        /// </summary>
        public bool SetNumberSetCode(string code)
        {
            if (!AllowedNumbers.TryGet(code, out string resolved))
            {
                return false;
            }

            NumberSetCode = resolved;
            NumberSignMode = AllowedNumbers.ToNumberSignMode(resolved);
            if (NumberSet.TryParse(resolved, out NumberSetSpec newSpec) && newSpec.IsFinite)
            {
                NumberRepresentation = NumberRepresentationPreference.Decimal;
            }
            else
            {
                CoerceNumberRepresentationForSignMode();
            }
            return true;
        }

        /// <summary>
        /// An active AllowedNumbers session overrides the stored settings. Without one, the mode
        /// follows ResolvedNumberSetCode rather than the NumberSignMode field.
        /// </summary>
        public NumberSignMode EffectiveNumberSignMode =>
            AllowedNumbers.HasSession ? AllowedNumbers.ToNumberSignMode(AllowedNumbers.ActiveCode) : AllowedNumbers.ToNumberSignMode(ResolvedNumberSetCode);

        /// <summary>
        /// With a session, the active set's AllowsMinus decides. Without one, a finite resolved set
        /// never allows minus; otherwise the stored NumberSignMode field must be AllIntegers.
        /// </summary>
        public bool AllowsNegativeInput()
        {
            if (AllowedNumbers.HasSession)
            {
                return NumberSet.Active.AllowsMinus;
            }

            if (NumberSet.TryParse(ResolvedNumberSetCode, out NumberSetSpec fallbackSpec) && fallbackSpec.IsFinite)
            {
                return false;
            }

            return NumberSignMode == NumberSignMode.AllIntegers;
        }

        /// <summary>
        /// Code for the current NumberRepresentation, for example "16" for Base16 and "10" for
        /// Decimal.
        /// </summary>
        public string NumberRepresentationCode =>
            NumberRepresentationCodeOf(NumberRepresentation);

        /// <summary>
        /// One code per listed preference, with Decimal and any unlisted value mapping to "10".
        /// NumberRepresentationPreferenceOf holds the same strings in reverse.
        /// </summary>
        public static string NumberRepresentationCodeOf(NumberRepresentationPreference pref) => pref switch
        {
            NumberRepresentationPreference.Base2 => "2",
            NumberRepresentationPreference.Base2C6 => "2C6",
            NumberRepresentationPreference.Base4 => "4",
            NumberRepresentationPreference.Base4C4 => "4C4",
            NumberRepresentationPreference.Base8 => "8",
            NumberRepresentationPreference.Base8C4 => "8C4",
            NumberRepresentationPreference.Base8C3S => "8C3S",
            NumberRepresentationPreference.Base8C2 => "8C2",
            NumberRepresentationPreference.Base16 => "16",
            NumberRepresentationPreference.Base16C4 => "16C4",
            NumberRepresentationPreference.Base16C2 => "16C2",
            _ => "10",
        };

        /// <summary>
        /// The code is passed through NormalizeCode before matching. Anything that does not come
        /// out as one of the listed codes, including "10", yields Decimal.
        /// </summary>
        public static NumberRepresentationPreference NumberRepresentationPreferenceOf(string code)
        {
            string normalized = SelleRixNumberRepresentation.NormalizeCode(code);
            return normalized switch
            {
                "2" => NumberRepresentationPreference.Base2,
                "2C6" => NumberRepresentationPreference.Base2C6,
                "4" => NumberRepresentationPreference.Base4,
                "4C4" => NumberRepresentationPreference.Base4C4,
                "8" => NumberRepresentationPreference.Base8,
                "8C4" => NumberRepresentationPreference.Base8C4,
                "8C3S" => NumberRepresentationPreference.Base8C3S,
                "8C2" => NumberRepresentationPreference.Base8C2,
                "16" => NumberRepresentationPreference.Base16,
                "16C4" => NumberRepresentationPreference.Base16C4,
                "16C2" => NumberRepresentationPreference.Base16C2,
                _ => NumberRepresentationPreference.Decimal,
            };
        }

        /// <summary>
        /// All twelve preferences in display order; PreferencesForSignMode offers them only for
        /// AllIntegers.
        /// </summary>
        public static readonly NumberRepresentationPreference[] AllNumberRepresentationPreferences = new[]
        {
            NumberRepresentationPreference.Decimal,
            NumberRepresentationPreference.Base2,
            NumberRepresentationPreference.Base2C6,
            NumberRepresentationPreference.Base4,
            NumberRepresentationPreference.Base4C4,
            NumberRepresentationPreference.Base8,
            NumberRepresentationPreference.Base8C4,
            NumberRepresentationPreference.Base8C3S,
            NumberRepresentationPreference.Base8C2,
            NumberRepresentationPreference.Base16,
            NumberRepresentationPreference.Base16C4,
            NumberRepresentationPreference.Base16C2,
        };

        /// <summary>
        /// The five plain radixes, which PreferencesForSignMode offers for every sign mode other
        /// than AllIntegers.
        /// </summary>
        public static readonly NumberRepresentationPreference[] StandardNumberRepresentationPreferences = new[]
        {
            NumberRepresentationPreference.Decimal,
            NumberRepresentationPreference.Base2,
            NumberRepresentationPreference.Base4,
            NumberRepresentationPreference.Base8,
            NumberRepresentationPreference.Base16,
        };

        public static IReadOnlyList<NumberRepresentationPreference> PreferencesForSignMode(NumberSignMode mode) => mode switch
        {
            NumberSignMode.AllIntegers => AllNumberRepresentationPreferences,
            _ => StandardNumberRepresentationPreferences,
        };

        /// <summary>
        /// Returns false without changes under AllIntegers. Otherwise the current code is sent
        /// through ToStandardRadixCode and mapped back to a preference. The field is rewritten, and
        /// true returned, only when that yields a different preference than the stored one.
        /// </summary>
        public bool CoerceNumberRepresentationForSignMode()
        {
            if (NumberSignMode == NumberSignMode.AllIntegers)
            {
                return false;
            }

            NumberRepresentationPreference raw = NumberRepresentationPreferenceOf(
                SelleRixNumberRepresentation.ToStandardRadixCode(NumberRepresentationCodeOf(NumberRepresentation)));

            if (raw == NumberRepresentation)
            {
                return false;
            }

            NumberRepresentation = raw;
            return true;
        }

        /// <summary>
        /// A finite active set decides alone through IsElement, ignoring sign mode and
        /// representation. Otherwise the value must fit the effective sign mode and the active
        /// representation's range. Under NonNegative, 0 passes and -1 fails; under PositiveOnly, 0
        /// fails as well.
        /// </summary>
        public bool IsAllowedCellValue(int value)
        {
            var activeNumbers = AllowedNumbers.HasSession ? NumberSet.Active : null;
            if (activeNumbers != null && activeNumbers.IsFinite)
            {
                return activeNumbers.IsElement(value);
            }

            var signMode = EffectiveNumberSignMode;
            if (signMode != NumberSignMode.AllIntegers && value < 0) return false;
            if (signMode == NumberSignMode.PositiveOnly && value <= 0) return false;
            var rep = SelleRixNumberRepresentation.Active;
            if (rep != null && !rep.IsInRange(value)) return false;
            return true;
        }

        /// <summary>
        /// Adds target bounds on top of IsAllowedCellValue. Source values and values in a finite
        /// active set get no extra check. Example with the default 0 to 100 range and no
        /// representation: a target of 101 fails, while a source of 101 passes whenever the cell
        /// check passes.
        /// </summary>
        public bool IsAllowedGeneratedCellValue(int value, bool isTarget)
        {
            if (!IsAllowedCellValue(value))
            {
                return false;
            }

            var activeNumbers = AllowedNumbers.HasSession ? NumberSet.Active : null;
            if (activeNumbers != null && activeNumbers.IsFinite)
            {
                return true;
            }

            // Respect strict target bounds for arithmetic / abstracted integer spaces.
            if (isTarget && value < EffectiveMinTargetValue())
            {
                return false;
            }

            if (isTarget && value > EffectiveMaxTargetValue())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the persisted user settings to their program defaults; the
        /// total score and the geometry of existing choice fields are kept.
        /// </summary>
        public void ApplyPersistedSettingsDefaults()
        {
            // A fresh, synced instance supplies the default values, so this method follows
            // whatever the field initializers and default maps hold.
            var defaults = new GameSettings();
            defaults.EnsureChoiceFieldsSynced();

            // Play-field geometry and colors, scale multipliers, the bar and ratio settings and
            // ChangingInputAutoConfirmMilliseconds are not part of this reset.
            EndOfGameBlinkPeriodSeconds = defaults.EndOfGameBlinkPeriodSeconds;
            FocusScaleFactor = defaults.FocusScaleFactor;
            MinSourceValue = defaults.MinSourceValue;
            MaxSourceValue = defaults.MaxSourceValue;
            NumberSignMode = defaults.NumberSignMode;
            NumberSetCode = defaults.NumberSetCode;
            NumberRepresentation = defaults.NumberRepresentation;
            HighlightDisabledCells = defaults.HighlightDisabledCells;
            BaselessCellTreatment = defaults.BaselessCellTreatment;
            ContradictingCellTreatment = defaults.ContradictingCellTreatment;
            TargetNumberDisplay = defaults.TargetNumberDisplay;
            TargetingMode = defaults.TargetingMode;
            MinTargetValue = defaults.MinTargetValue;
            MaxTargetValue = defaults.MaxTargetValue;
            MaxCellDigitCount = defaults.MaxCellDigitCount;
            CurrentGameLevel = defaults.CurrentGameLevel;
            LanguageCode = defaults.LanguageCode;
            UiStyleCode = defaults.UiStyleCode;
            ShareFormat = defaults.ShareFormat;
            BackgroundMusicVolumePercent = defaults.BackgroundMusicVolumePercent;
            SoundEffectsVolumePercent = defaults.SoundEffectsVolumePercent;

            // A variant missing from ChoiceFields receives the whole default entry. An existing
            // variant gets a cloned default key map and keeps its other values.
            foreach (KeyValuePair<string, ChoiceFieldStruct> kvp in defaults.ChoiceFields)
            {
                if (!ChoiceFields.TryGetValue(kvp.Key, out ChoiceFieldStruct runtime))
                {
                    ChoiceFields[kvp.Key] = kvp.Value;
                    continue;
                }

                runtime.KeysAndTexts = CloneChoiceFieldKeysAndTexts(kvp.Value.KeysAndTexts);
                ChoiceFields[kvp.Key] = runtime;
            }
        }

        /// <summary>
        /// Copies the pairs into a new dictionary, so the copy can be edited without touching the
        /// source. The tuples hold two ints and a string, so copying the pairs duplicates their
        /// contents. A null source gives an empty map.
        /// </summary>
        private static Dictionary<KeyCode, (int x, int y, string keyText)> CloneChoiceFieldKeysAndTexts(
            Dictionary<KeyCode, (int x, int y, string keyText)> source)
        {
            var clone = new Dictionary<KeyCode, (int x, int y, string keyText)>();
            if (source == null)
            {
                return clone;
            }

            foreach (KeyValuePair<KeyCode, (int x, int y, string keyText)> kvp in source)
            {
                clone[kvp.Key] = kvp.Value;
            }

            return clone;
        }

        /// <summary>
        /// Restores the timing, focus and digit-count settings and the key
        /// layouts of the existing choice fields to their program defaults.
        /// </summary>
        public void ApplyProgramDefaults()
        {
            // A fresh, synced instance again serves as the source of default values.
            var defaults = new GameSettings();
            defaults.EnsureChoiceFieldsSynced();

            EndOfGameBlinkPeriodSeconds = defaults.EndOfGameBlinkPeriodSeconds;
            FocusScaleFactor = defaults.FocusScaleFactor;
            ChangingInputAutoConfirmMilliseconds = defaults.ChangingInputAutoConfirmMilliseconds;
            MaxCellDigitCount = defaults.MaxCellDigitCount;

            // Unlike ApplyPersistedSettingsDefaults, variants absent from ChoiceFields are not
            // added here; only existing ones get fresh key maps.
            foreach (KeyValuePair<string, ChoiceFieldStruct> kvp in defaults.ChoiceFields)
            {
                if (ChoiceFields.TryGetValue(kvp.Key, out ChoiceFieldStruct runtime))
                {
                    runtime.KeysAndTexts = CloneChoiceFieldKeysAndTexts(kvp.Value.KeysAndTexts);
                    ChoiceFields[kvp.Key] = runtime;
                }
            }

            MergeChoiceFieldTokensFromDefaults();
        }

        /// <summary>
        /// Reads the static constants directly, so no temporary instance is built. Choice-field
        /// colors and key maps stay untouched, and variants missing from ChoiceFields are skipped.
        /// </summary>
        public void ApplyGeometryDefaults()
        {
            PlayFieldBackgroundFromXPercent = PLAY_FIELD_BACKGROUND_FROM_X_PERCENT;
            PlayFieldBackgroundToXPercent = PLAY_FIELD_BACKGROUND_TO_X_PERCENT;
            PlayFieldBackgroundFromYPercent = PLAY_FIELD_BACKGROUND_FROM_Y_PERCENT;
            PlayFieldBackgroundToYPercent = PLAY_FIELD_BACKGROUND_TO_Y_PERCENT;
            PlayFieldFromXPercent = PLAY_FIELD_FROM_X_PERCENT;
            PlayFieldToXPercent = PLAY_FIELD_TO_X_PERCENT;
            PlayFieldFromYPercent = PLAY_FIELD_FROM_Y_PERCENT;
            PlayFieldToYPercent = PLAY_FIELD_TO_Y_PERCENT;
            PlayFieldColumnCount = PLAY_FIELD_COLUMN_COUNT;
            PlayFieldHalfRowCount = PLAY_FIELD_HALF_ROW_COUNT;

            // Each call pairs a variant name with its shared geometry constants and its own column
            // and half-row counts; the values match the ChoiceFields initializer.
            ApplyChoiceFieldGeometryDefaults("HEXPLAYER",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER,
                CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER);
            ApplyChoiceFieldGeometryDefaults("HEXCREATOR",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR,
                CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR);
            ApplyChoiceFieldGeometryDefaults("HEXPLAYER_BASE16",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_COLUMN_COUNT_HEXPLAYER_BASE16,
                CHOICE_FIELD_HALF_ROW_COUNT_HEXPLAYER_BASE16);
            ApplyChoiceFieldGeometryDefaults("HEXCREATOR_BASE16",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_COLUMN_COUNT_HEXCREATOR_BASE16,
                CHOICE_FIELD_HALF_ROW_COUNT_HEXCREATOR_BASE16);
            ApplyChoiceFieldGeometryDefaults("TETPLAYER",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_COLUMN_COUNT_TETPLAYER,
                CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER);
            ApplyChoiceFieldGeometryDefaults("TETCREATOR",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_COLUMN_COUNT_TETCREATOR,
                CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR);
            ApplyChoiceFieldGeometryDefaults("TETPLAYER_BASE16",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_X_PERCENT_HEXPLAYER,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_TO_Y_PERCENT_HEXPLAYER,
                CHOICE_FIELD_COLUMN_COUNT_TETPLAYER_BASE16,
                CHOICE_FIELD_HALF_ROW_COUNT_TETPLAYER_BASE16);
            ApplyChoiceFieldGeometryDefaults("TETCREATOR_BASE16",
                CHOICE_FIELD_BACKGROUND_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_BACKGROUND_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_X_PERCENT_HEXCREATOR,
                CHOICE_FIELD_FROM_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_TO_Y_PERCENT_HEXCREATOR,
                CHOICE_FIELD_COLUMN_COUNT_TETCREATOR_BASE16,
                CHOICE_FIELD_HALF_ROW_COUNT_TETCREATOR_BASE16);
            // Only this method restores these two view settings.
            MinimalYXRatioPercent = MINIMAL_Y_X_RATIO_PERCENT;
            VirtualScreenMarginBrightnessPercent = VIRTUAL_SCREEN_MARGIN_BRIGHTNESS_PERCENT;
        }

        /// <summary>
        /// Repairs level-related values instead of resetting them. Only a MaxSourceValue or
        /// MaxTargetValue below 1 is replaced, by 7 and 100. The level is clamped to 1 to 10, so 15
        /// becomes 10 and 0 becomes 1. A negative TotalScore becomes 0, and minimum values are left
        /// alone.
        /// </summary>
        public void ApplyLevelDefaults()
        {
            var defaults = new GameSettings();
            defaults.EnsureChoiceFieldsSynced();
            if (MaxSourceValue < 1)
            {
                MaxSourceValue = defaults.MaxSourceValue;
            }

            if (MaxTargetValue < 1)
            {
                MaxTargetValue = defaults.MaxTargetValue;
            }

            CurrentGameLevel = Mathf.Clamp(CurrentGameLevel, MinGameLevel, MaxGameLevel);
            if (TotalScore < 0)
            {
                TotalScore = 0;
            }
        }

        /// <summary>
        /// Clearing _hexaColorEntries before the rebuild leaves HexaTypesColors as a fresh copy of
        /// HEXA_TYPES_COLORS with no overrides. The end-of-game list is copied, so later edits to
        /// it do not reach END_OF_GAME_CHANGING_COLOR_LIST.
        /// </summary>
        public void ApplyColorDefaults()
        {
            PlayFieldBackgroundColor = PLAY_FIELD_BACKGROUND_COLOR;
            FocusLensColor = FOCUS_LENS_COLOR;
            EndOfGameChangingColorList = new List<Color>(END_OF_GAME_CHANGING_COLOR_LIST);
            _hexaColorEntries.Clear();
            RebuildHexaTypesColorsFromEntries();

            // Player variants get the player background color and creator variants the creator
            // one, the same pairing as in the ChoiceFields initializer.
            ApplyChoiceFieldColorDefaults("HEXPLAYER", CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER);
            ApplyChoiceFieldColorDefaults("HEXCREATOR", CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR);
            ApplyChoiceFieldColorDefaults("HEXPLAYER_BASE16", CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER);
            ApplyChoiceFieldColorDefaults("HEXCREATOR_BASE16", CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR);
            ApplyChoiceFieldColorDefaults("TETPLAYER", CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER);
            ApplyChoiceFieldColorDefaults("TETCREATOR", CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR);
            ApplyChoiceFieldColorDefaults("TETPLAYER_BASE16", CHOICE_FIELD_BACKGROUND_COLOR_HEXPLAYER);
            ApplyChoiceFieldColorDefaults("TETCREATOR_BASE16", CHOICE_FIELD_BACKGROUND_COLOR_HEXCREATOR);
        }

        /// <summary>
        /// Overwrites position, size and grid counts of one variant and stores the edited value
        /// back under the same name. A name not in ChoiceFields is ignored. Color and key map stay
        /// as they are.
        /// </summary>
        private void ApplyChoiceFieldGeometryDefaults(
            string fieldName,
            float backgroundFromXPercent,
            float backgroundToXPercent,
            float backgroundFromYPercent,
            float backgroundToYPercent,
            float fromXPercent,
            float toXPercent,
            float fromYPercent,
            float toYPercent,
            int columnCount,
            int halfRowCount)
        {
            if (!ChoiceFields.TryGetValue(fieldName, out ChoiceFieldStruct choiceField))
            {
                return;
            }

            choiceField.BackgroundFromXPercent = backgroundFromXPercent;
            choiceField.BackgroundToXPercent = backgroundToXPercent;
            choiceField.BackgroundFromYPercent = backgroundFromYPercent;
            choiceField.BackgroundToYPercent = backgroundToYPercent;
            choiceField.FromXPercent = fromXPercent;
            choiceField.ToXPercent = toXPercent;
            choiceField.FromYPercent = fromYPercent;
            choiceField.ToYPercent = toYPercent;
            choiceField.ColumnCount = columnCount;
            choiceField.HalfRowCount = halfRowCount;
            ChoiceFields[fieldName] = choiceField;
        }

        /// <summary>
        /// Replaces only the background color of one variant; unknown names are ignored.
        /// </summary>
        private void ApplyChoiceFieldColorDefaults(string fieldName, Color backgroundColor)
        {
            if (!ChoiceFields.TryGetValue(fieldName, out ChoiceFieldStruct choiceField))
            {
                return;
            }

            choiceField.BackgroundColor = backgroundColor;
            ChoiceFields[fieldName] = choiceField;
        }

        /// <summary>
        /// Refreshes both entry lists through OnBeforeSerialize and returns the internal color list
        /// itself, not a copy. The list holds the state at call time until the next refresh clears
        /// and refills it.
        /// </summary>
        internal List<HexaColorEntry> GetHexaColorEntriesForSerialization()
        {
            OnBeforeSerialize();
            return _hexaColorEntries;
        }

        /// <summary>
        /// Stores the given list as the serialized color data and rebuilds HexaTypesColors from it.
        /// A null list becomes an empty one, which yields plain defaults.
        /// </summary>
        internal void ApplyHexaColorEntriesFromSerialization(List<HexaColorEntry> entries)
        {
            _hexaColorEntries = entries ?? new List<HexaColorEntry>();
            RebuildHexaTypesColorsFromEntries();
        }

        /// <summary>
        /// Always starts from a new copy of the defaults, so after this runs HexaTypesColors is
        /// never the static table. Each entry then overrides its state, a later duplicate winning.
        /// A null list leaves plain defaults.
        /// </summary>
        private void RebuildHexaTypesColorsFromEntries()
        {
            HexaTypesColors = new Dictionary<HexaState, HexaTextAttr>(HEXA_TYPES_COLORS);
            if (_hexaColorEntries == null)
            {
                return;
            }

            foreach (HexaColorEntry entry in _hexaColorEntries)
            {
                HexaTypesColors[entry.State] = entry.Attributes;
            }
        }

        /// <summary>
        /// Re-applies the default key texts to a choice field, keeping the stored
        /// key positions and adding keys that are missing.
        /// </summary>
        private void MergeChoiceFieldTokensFromDefaults(
            string fieldName,
            Dictionary<KeyCode, (int x, int y, string keyText)> defaults)
        {
            // Nothing happens for a null default map or a variant missing from ChoiceFields.
            if (defaults == null || !ChoiceFields.TryGetValue(fieldName, out ChoiceFieldStruct choiceField))
            {
                return;
            }

            // A null map is replaced by an empty one, so every default key gets added by the loop
            // below.
            choiceField.KeysAndTexts ??= new Dictionary<KeyCode, (int x, int y, string keyText)>();
            // A map that is the static default itself is copied first. Without this, the loop
            // below would write into the shared default dictionary used by every instance.
            if (ReferenceEquals(choiceField.KeysAndTexts, defaults))
            {
                choiceField.KeysAndTexts = new Dictionary<KeyCode, (int x, int y, string keyText)>(defaults);
            }

            // Stored positions are kept and default texts are applied. A stored S at (4, 3,
            // "Seed") becomes (4, 3, "@choice.source"). Keys absent from the stored map get the
            // full default entry, and keys only in the stored map stay.
            foreach (KeyCode key in defaults.Keys)
            {
                (int x, int y, string keyText) expected = defaults[key];
                if (choiceField.KeysAndTexts.TryGetValue(key, out (int x, int y, string keyText) actual))
                {
                    choiceField.KeysAndTexts[key] = (actual.x, actual.y, expected.keyText);
                }
                else
                {
                    choiceField.KeysAndTexts[key] = expected;
                }
            }

            // Stores the edited value back so the merged map and any newly created dictionary
            // reach ChoiceFields.
            ChoiceFields[fieldName] = choiceField;
        }

        /// <summary>
        /// Makes this object the one Standard returns from now on, replacing any earlier or lazily
        /// created instance.
        /// </summary>
        public void SetMeActive()
        {
            instance = this;
        }

        /// <summary>
        /// Builds a new instance and copies every public instance field. ChoiceFields gets a new
        /// outer dictionary, but HexaTypesColors, EndOfGameChangingColorList and the key maps
        /// inside the choice fields are the same objects as in the source, so editing them affects
        /// both. The private entry lists start empty, and the clone is not made active.
        /// </summary>
        public GameSettings Clone()
        {
            return new GameSettings
            {
                HexaTypesColors = HexaTypesColors,
                EndOfGameBlinkPeriodSeconds = EndOfGameBlinkPeriodSeconds,
                EndOfGameChangingColorList = EndOfGameChangingColorList,
                PlayFieldBackgroundFromXPercent = PlayFieldBackgroundFromXPercent,
                PlayFieldBackgroundToXPercent = PlayFieldBackgroundToXPercent,
                PlayFieldBackgroundFromYPercent = PlayFieldBackgroundFromYPercent,
                PlayFieldBackgroundToYPercent = PlayFieldBackgroundToYPercent,
                PlayFieldFromXPercent = PlayFieldFromXPercent,
                PlayFieldToXPercent = PlayFieldToXPercent,
                PlayFieldFromYPercent = PlayFieldFromYPercent,
                PlayFieldToYPercent = PlayFieldToYPercent,
                PlayFieldBackgroundColor = PlayFieldBackgroundColor,
                PlayFieldColumnCount = PlayFieldColumnCount,
                PlayFieldHalfRowCount = PlayFieldHalfRowCount,
                ChoiceFields = new Dictionary<string, ChoiceFieldStruct>(ChoiceFields),
                FocusScaleFactor = FocusScaleFactor,
                ChangingInputAutoConfirmMilliseconds = ChangingInputAutoConfirmMilliseconds,
                MinSourceValue = MinSourceValue,
                MaxSourceValue = MaxSourceValue,
                NumberSignMode = NumberSignMode,
                NumberSetCode = NumberSetCode,
                NumberRepresentation = NumberRepresentation,
                HighlightDisabledCells = HighlightDisabledCells,
                BaselessCellTreatment = BaselessCellTreatment,
                ContradictingCellTreatment = ContradictingCellTreatment,
                TargetNumberDisplay = TargetNumberDisplay,
                TargetingMode = TargetingMode,
                MinTargetValue = MinTargetValue,
                MaxTargetValue = MaxTargetValue,
                FocusLensColor = FocusLensColor,
                XHexagonScaleMult = XHexagonScaleMult,
                YHexagonScaleMult = YHexagonScaleMult,
                XSquareScaleMult = XSquareScaleMult,
                YSquareScaleMult = YSquareScaleMult,
                MaxCellDigitCount = MaxCellDigitCount,
                CurrentGameLevel = CurrentGameLevel,
                TotalScore = TotalScore,
                LanguageCode = LanguageCode,
                UiStyleCode = UiStyleCode,
                ShareFormat = ShareFormat,
                BackgroundMusicVolumePercent = BackgroundMusicVolumePercent,
                SoundEffectsVolumePercent = SoundEffectsVolumePercent,
                MinimalYXRatioPercent = MinimalYXRatioPercent,
                VirtualScreenMarginBrightnessPercent = VirtualScreenMarginBrightnessPercent
            };
        }
    }
}
