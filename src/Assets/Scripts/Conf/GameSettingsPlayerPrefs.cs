/*
 * Copies the sixteen settings the settings screen edits out of GameSettings and back, and compares
 * two copies field by field. A snapshot taken with FromGameSettings can be restored with ApplyTo
 * on Cancel, and Matches against a fresh snapshot tells Save whether anything changed. A new
 * setting has to be added as a field and to all three methods; otherwise Cancel would not restore
 * it and Save would not see it change.
 */
namespace Assets.Scripts.Conf
{
    /// <summary>
    /// Snapshot of the persisted settings that the settings screen edits: the baseline for Cancel and
    /// the dirty check of Save (every control of the screen is covered).
    /// </summary>
    public class GameSettingsPlayerPrefs
    {
        /// <summary>
        /// Plain public fields, so a snapshot can also be built or edited directly without going
        /// through GameSettings.
        /// </summary>
        public string LanguageCode;
        public int BackgroundMusicVolumePercent;
        public int SoundEffectsVolumePercent;
        public int CurrentGameLevel;
        public string NumberSetCode;
        public NumberSignMode NumberSignMode;
        public NumberRepresentationPreference NumberRepresentation;
        public bool HighlightDisabledCells;
        public TargetingMode TargetingMode;
        public BaselessCellTreatment BaselessCellTreatment;
        public ContradictingCellTreatment ContradictingCellTreatment;
        public GameShareFormat ShareFormat;
        /// <summary>
        /// The four bounds are copied and compared independently; no relation between a Min and its
        /// Max is kept or checked here.
        /// </summary>
        public int MinSourceValue;
        public int MaxSourceValue;
        public int MinTargetValue;
        public int MaxTargetValue;

        /// <summary>
        /// Takes plain copies of each value; s must not be null. The strings are shared as
        /// references, which cannot leak later edits because strings are immutable.
        /// </summary>
        public static GameSettingsPlayerPrefs FromGameSettings(GameSettings s)
        {
            return new GameSettingsPlayerPrefs
            {
                LanguageCode = s.LanguageCode,
                BackgroundMusicVolumePercent = s.BackgroundMusicVolumePercent,
                SoundEffectsVolumePercent = s.SoundEffectsVolumePercent,
                CurrentGameLevel = s.CurrentGameLevel,
                NumberSetCode = s.NumberSetCode,
                NumberSignMode = s.NumberSignMode,
                NumberRepresentation = s.NumberRepresentation,
                HighlightDisabledCells = s.HighlightDisabledCells,
                TargetingMode = s.TargetingMode,
                BaselessCellTreatment = s.BaselessCellTreatment,
                ContradictingCellTreatment = s.ContradictingCellTreatment,
                ShareFormat = s.ShareFormat,
                MinSourceValue = s.MinSourceValue,
                MaxSourceValue = s.MaxSourceValue,
                MinTargetValue = s.MinTargetValue,
                MaxTargetValue = s.MaxTargetValue
            };
        }

        /// <summary>
        /// Writes every field back, changed or not, with no range check, so the bounds land exactly
        /// as they were snapshotted.
        /// </summary>
        public void ApplyTo(GameSettings s)
        {
            s.LanguageCode = LanguageCode;
            s.BackgroundMusicVolumePercent = BackgroundMusicVolumePercent;
            s.SoundEffectsVolumePercent = SoundEffectsVolumePercent;
            s.CurrentGameLevel = CurrentGameLevel;
            s.NumberSetCode = NumberSetCode;
            s.NumberSignMode = NumberSignMode;
            s.NumberRepresentation = NumberRepresentation;
            s.HighlightDisabledCells = HighlightDisabledCells;
            s.TargetingMode = TargetingMode;
            s.BaselessCellTreatment = BaselessCellTreatment;
            s.ContradictingCellTreatment = ContradictingCellTreatment;
            s.ShareFormat = ShareFormat;
            s.MinSourceValue = MinSourceValue;
            s.MaxSourceValue = MaxSourceValue;
            s.MinTargetValue = MinTargetValue;
            s.MaxTargetValue = MaxTargetValue;
        }

        /// <summary>
        /// A null other gives false instead of throwing. Strings compare by content, enums and ints
        /// by value; for example, two snapshots that differ only in SoundEffectsVolumePercent, 80
        /// against 75, do not match, so Save sees a change.
        /// </summary>
        public bool Matches(GameSettingsPlayerPrefs other)
        {
            return other != null
                && LanguageCode == other.LanguageCode
                && BackgroundMusicVolumePercent == other.BackgroundMusicVolumePercent
                && SoundEffectsVolumePercent == other.SoundEffectsVolumePercent
                && CurrentGameLevel == other.CurrentGameLevel
                && NumberSetCode == other.NumberSetCode
                && NumberSignMode == other.NumberSignMode
                && NumberRepresentation == other.NumberRepresentation
                && HighlightDisabledCells == other.HighlightDisabledCells
                && TargetingMode == other.TargetingMode
                && BaselessCellTreatment == other.BaselessCellTreatment
                && ContradictingCellTreatment == other.ContradictingCellTreatment
                && ShareFormat == other.ShareFormat
                && MinSourceValue == other.MinSourceValue
                && MaxSourceValue == other.MaxSourceValue
                && MinTargetValue == other.MinTargetValue
                && MaxTargetValue == other.MaxTargetValue;
        }
    }
}
