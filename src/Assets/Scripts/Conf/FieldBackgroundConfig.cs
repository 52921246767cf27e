/*
 * Supplies the tint colors for the play field, the choice field, the instruction bar and the upper
 * menu bar, chosen by field session mode. Three fixed palettes are built once from HTML color
 * strings. Every static color accessor reads through Active, so that one property decides which
 * palette is in use. ResolveSessionMode turns a game mode and the presence of a preset game into a
 * session mode. ResolveVisualSessionMode then overrides that mode for Hexcreator before colors are
 * looked up, and AwardsScore uses the session mode to decide whether play scores.
 */
using Assets.Scripts.Scenes.SelleRix;
using Prefabs;
using UnityEngine;

namespace Assets.Scripts.Conf
{
    /// <summary>
    /// Single definition of play-field chrome colors per hexagon type.
    /// </summary>
    public static class FieldBackgroundConfig
    {
        /// <summary>Parses an HTML color string; logs an error when it is invalid.</summary>
        private static Color Hex(string html)
        {
            // On a parse failure the error is only logged and the out value is still returned, so
            // a bad string never throws while the static palettes are being initialized.
            if (!ColorUtility.TryParseHtmlString(html, out var color))
            {
                Debug.LogError($"Invalid color: {html}");
            }

            return color;
        }

        /// <summary>
        /// Immutable set of nine colors: a play-field tint and a choice-field tint for each of the
        /// four session modes, plus the upper menu bar.
        /// </summary>
        public readonly struct Palette
        {
            public readonly Color EditPlayField;
            public readonly Color EditChoiceField;
            public readonly Color GeneratedPlayPlayField;
            public readonly Color GeneratedPlayChoiceField;
            public readonly Color OwnPlayPlayField;
            public readonly Color OwnPlayChoiceField;
            public readonly Color CompetitionPlayPlayField;
            public readonly Color CompetitionPlayChoiceField;
            /// <summary>
            /// Tint for the upper menu bar; unlike the other fields it has no per-mode variant.
            /// </summary>
            public readonly Color UpperMenuBar;

            public Palette(
                Color editPlayField,
                Color editChoiceField,
                Color generatedPlayPlayField,
                Color generatedPlayChoiceField,
                Color ownPlayPlayField,
                Color ownPlayChoiceField,
                Color competitionPlayPlayField,
                Color competitionPlayChoiceField,
                Color upperMenuBar)
            {
                EditPlayField = editPlayField;
                EditChoiceField = editChoiceField;
                GeneratedPlayPlayField = generatedPlayPlayField;
                GeneratedPlayChoiceField = generatedPlayChoiceField;
                OwnPlayPlayField = ownPlayPlayField;
                OwnPlayChoiceField = ownPlayChoiceField;
                CompetitionPlayPlayField = competitionPlayPlayField;
                CompetitionPlayChoiceField = competitionPlayChoiceField;
                UpperMenuBar = upperMenuBar;
            }
        }

        /// <summary>Tetra palette.</summary>
        public static readonly Palette ArCoTet = new Palette(
            Hex("#F0FFC1"), Hex("#C1FFC1"),
            Hex("#C1FFC1"), Hex("#F0FFC1"),
            Hex("#C1FFC1"), Hex("#F0FFC1"),
            Hex("#9EFF9E"), Hex("#E7FF9E"),
            Hex("#80FFBF"));

        /// <summary>ArCoHex palette.</summary>
        public static readonly Palette ArCoHex = new Palette(
            Hex("#D1FFC2"), Hex("#C2FFE0"),
            Hex("#C2FFE0"), Hex("#D1FFC2"),
            Hex("#C2FFE0"), Hex("#D1FFC2"),
            Hex("#9EFFCF"), Hex("#B6FF9E"),
            Hex("#80FFFF"));

        /// <summary>ArCoRing palette.</summary>
        public static readonly Palette ArCoRing = new Palette(
            Hex("#FFF0C2"), Hex("#E0FFC2"),
            Hex("#E0FFC2"), Hex("#FFF0C2"),
            Hex("#E0FFC2"), Hex("#FFF0C2"),
            Hex("#CFFF9E"), Hex("#FFE79E"),
            Hex("#FFFF80"));

        /// <summary>Active palette (ArCoRing).</summary>
        public static Palette Active => ArCoRing;

        /// <summary>
        /// Each accessor re-reads Active on every call rather than caching, so they always agree
        /// with whichever palette Active returns.
        /// </summary>
        public static Color EditPlayField => Active.EditPlayField;
        public static Color EditChoiceField => Active.EditChoiceField;
        public static Color GeneratedPlayPlayField => Active.GeneratedPlayPlayField;
        public static Color GeneratedPlayChoiceField => Active.GeneratedPlayChoiceField;
        public static Color OwnPlayPlayField => Active.OwnPlayPlayField;
        public static Color OwnPlayChoiceField => Active.OwnPlayChoiceField;
        public static Color CompetitionPlayPlayField => Active.CompetitionPlayPlayField;
        public static Color CompetitionPlayChoiceField => Active.CompetitionPlayChoiceField;
        public static Color UpperMenuBar => Active.UpperMenuBar;

        public static Color GetPlayFieldColor(FieldSessionMode mode)
        {
            // GeneratedPlay shares the default branch, so any unlisted enum value also gets the
            // generated-play tint.
            switch (mode)
            {
                case FieldSessionMode.Edit:
                    return EditPlayField;
                case FieldSessionMode.OwnPlay:
                    return OwnPlayPlayField;
                case FieldSessionMode.CompetitionPlay:
                    return CompetitionPlayPlayField;
                case FieldSessionMode.GeneratedPlay:
                default:
                    return GeneratedPlayPlayField;
            }
        }

        /// <summary>
        /// Instruction bar above the field: Generated = generated-play; Own-play = own play;
        /// Hexcreator = brighter edit tint.
        /// </summary>
        public static Color GetGameMessageBarColor(FieldSessionMode sessionMode, GameModeType gameMode)
        {
            // Hexcreator is forced to Edit before the lookup, so the bar uses the edit tint even
            // if the caller passed another session mode.
            var visualMode = ResolveVisualSessionMode(gameMode, sessionMode);
            var baseColor = GetPlayFieldColor(visualMode);
            if (gameMode == GameModeType.Hexcreator)
            {
                // Moves each channel 28% of the way toward white; for example, a channel of 0.5
                // becomes 0.5 + 0.28 × 0.5 = 0.64. Alpha is blended too, toward 1.
                return Color.Lerp(baseColor, Color.white, HexcreatorBarLightBlend);
            }

            return baseColor;
        }

        /// <summary>Slightly lighter than the edit play field tint (Hexcreator instruction bar).</summary>
        private const float HexcreatorBarLightBlend = 0.28f;

        public static Color GetChoiceFieldColor(FieldSessionMode mode)
        {
            // Mirrors GetPlayFieldColor: unlisted values fall back to the generated-play choice
            // tint.
            switch (mode)
            {
                case FieldSessionMode.Edit:
                    return EditChoiceField;
                case FieldSessionMode.OwnPlay:
                    return OwnPlayChoiceField;
                case FieldSessionMode.CompetitionPlay:
                    return CompetitionPlayChoiceField;
                case FieldSessionMode.GeneratedPlay:
                default:
                    return GeneratedPlayChoiceField;
            }
        }

        /// <summary>Resolves play-field tint when entering the current field.</summary>
        public static FieldSessionMode ResolveSessionMode(GameModeType gameMode, bool hasPresetGame)
        {
            // Hexcreator is tested first, so it yields Edit whatever hasPresetGame says.
            if (gameMode == GameModeType.Hexcreator)
            {
                return FieldSessionMode.Edit;
            }

            // Tutorial always maps to OwnPlay, even without a preset game, which also keeps it
            // from awarding score.
            if (gameMode == GameModeType.Tutorial)
            {
                return FieldSessionMode.OwnPlay;
            }

            // With a preset game, own play; otherwise generated play.
            return hasPresetGame ? FieldSessionMode.OwnPlay : FieldSessionMode.GeneratedPlay;
        }

        /// <summary>
        /// Hexcreator always uses Edit palette. Other modes use <paramref name="sessionMode"/>
        /// from <see cref="ResolveSessionMode"/> unchanged.
        /// </summary>
        public static FieldSessionMode ResolveVisualSessionMode(GameModeType gameMode, FieldSessionMode sessionMode)
        {
            if (gameMode == GameModeType.Hexcreator)
            {
                return FieldSessionMode.Edit;
            }

            // Every other game mode passes sessionMode through unchanged, including
            // CompetitionPlay, which ResolveSessionMode itself never returns.
            return sessionMode;
        }

        public static bool AwardsScore(FieldSessionMode mode)
        {
            // Only GeneratedPlay scores; Edit, OwnPlay and CompetitionPlay all return false.
            return mode == FieldSessionMode.GeneratedPlay;
        }
    }
}
