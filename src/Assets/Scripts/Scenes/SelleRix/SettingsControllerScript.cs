/*
 * Builds a settings dialog from code and edits the dispatcher's live GameSettings, letting the
 * player keep or roll back the changes. Dropdowns, sliders and the number-set picker write
 * straight into the settings as they change, so language and volume take effect at once as a
 * preview. The four integer fields are read from their text only when needed. Opening syncs the
 * widgets from settings and takes a snapshot; the save button is enabled only while the UI differs
 * from that snapshot. Saving persists and returns to the game, and any other close restores the
 * snapshot. Two suppress flags stop widget updates made by code from counting as edits.
 */
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix {
    /// <summary>
    /// Init must run with a dispatcher whose user settings exist before the first build, because
    /// BuildUiIfNeeded reads those settings without null checks. After that, Unity's OnEnable and
    /// OnDisable drive each opening and closing of the dialog.
    /// </summary>
    public class SettingsControllerScript : MonoBehaviour {
        /// <summary>
        /// Name given to the panel root created under the canvas. Later code reaches the panel
        /// through the stored contentRoot reference, not by looking up this name.
        /// </summary>
        private const string ContentRootName = "VirtualScreenSettingsContent";

        /// <summary>
        /// Dispatcher that gives access to the user settings, audio, and the sibling controller
        /// GameObjects. It is null until Init runs, and most handlers return early while it or its
        /// settings are missing.
        /// </summary>
        private DispatcherScript disp;

        /// <summary>
        /// Canvas on this object, read after EnsureOverlayCanvas runs. It is the parent of the
        /// panel root and, when present, the bounds for the number-set configurator.
        /// </summary>
        private Canvas canvas;
        private RectTransform contentRoot;
        /// <summary>
        /// Content transform of the scroll area. Every row is created under it, and it receives the
        /// dialog metrics on each layout pass.
        /// </summary>
        private RectTransform scrollContent;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI languageLabel;
        private TMP_Dropdown languageDropdown;
        /// <summary>
        /// Each dropdown keeps the RectTransform of its option template, which ApplyDropdownLayout
        /// sizes from the option count and the current dialog metrics.
        /// </summary>
        private RectTransform languageDropdownTemplateRt;
        private TextMeshProUGUI backgroundMusicVolumeLabel;
        private Slider backgroundMusicVolumeSlider;
        private TextMeshProUGUI backgroundMusicVolumeValueLabel;
        private TextMeshProUGUI soundEffectsVolumeLabel;
        private Slider soundEffectsVolumeSlider;
        private TextMeshProUGUI soundEffectsVolumeValueLabel;
        private TextMeshProUGUI gameLevelLabel;
        private TMP_Dropdown gameLevelDropdown;
        private RectTransform gameLevelDropdownTemplateRt;
        private TextMeshProUGUI minSourceValueLabel;
        private TMP_InputField minSourceValueInput;
        private TextMeshProUGUI maxSourceValueLabel;
        private TMP_InputField maxSourceValueInput;
        private TextMeshProUGUI numberSignModeLabel;
        private Button numberSetButton;
        /// <summary>
        /// Number-set picker, created lazily on the first click of numberSetButton and hidden
        /// whenever the dialog is disabled.
        /// </summary>
        private NumberSetConfiguratorPresenter numberSetConfigurator;
        private TextMeshProUGUI numberRepresentationLabel;
        private TMP_Dropdown numberRepresentationDropdown;
        private RectTransform numberRepresentationDropdownTemplateRt;
        private TextMeshProUGUI highlightDisabledCellsLabel;
        private TMP_Dropdown highlightDisabledCellsDropdown;
        private RectTransform highlightDisabledCellsDropdownTemplateRt;
        private TextMeshProUGUI requireTargetNumberLabel;
        private TMP_Dropdown requireTargetNumberDropdown;
        private RectTransform requireTargetNumberDropdownTemplateRt;
        private TextMeshProUGUI baselessCellsLabel;
        private TMP_Dropdown baselessCellsDropdown;
        private RectTransform baselessCellsDropdownTemplateRt;
        private TextMeshProUGUI contradictingCellsLabel;
        private TMP_Dropdown contradictingCellsDropdown;
        private RectTransform contradictingCellsDropdownTemplateRt;
        private TextMeshProUGUI shareFormatLabel;
        private TMP_Dropdown shareFormatDropdown;
        private RectTransform shareFormatDropdownTemplateRt;
        private TextMeshProUGUI minTargetValueLabel;
        private TMP_InputField minTargetValueInput;
        private TextMeshProUGUI maxTargetValueLabel;
        private TMP_InputField maxTargetValueInput;
        private Button resetButton;
        private Button saveButton;
        private Button cancelButton;

        /// <summary>
        /// Set once the widgets exist. It keeps BuildUiIfNeeded from building twice and makes
        /// RefreshTheme do nothing before any widget is present.
        /// </summary>
        private bool uiBuilt;
        /// <summary>
        /// Raised while dropdown options or selections are set from code. Every dropdown change
        /// handler returns early while it is true.
        /// </summary>
        private bool suppressDropdownCallback;
        /// <summary>
        /// Raised for the whole of SyncUiFromGameSettings. The slider, integer-field and live-dirty
        /// handlers ignore events while it is true, so filling the widgets from settings is not
        /// counted as an edit.
        /// </summary>
        private bool suppressUiCallback;
        /// <summary>
        /// True only when the dialog is being left through a successful save. OnDisable reads it to
        /// choose between keeping and discarding the live edits, then clears it.
        /// </summary>
        private bool commitOnClose;
        /// <summary>
        /// Screen size seen by the last layout pass. Update compares the current size against it so
        /// the layout is redone only when the window size changes.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;
        /// <summary>
        /// Layout metrics computed from the minimal Y/X ratio setting. They are recomputed on every
        /// layout pass and used by widget creation, dropdown sizing and button styling.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;
        /// <summary>
        /// Input scope created on the panel root and handed to every widget factory. Its cancel
        /// action is CancelChanges, and OnEnable and OnDisable activate and deactivate it.
        /// </summary>
        private SelleRixDialogInputScope inputScope;
        /// <summary>
        /// Snapshot of the settings taken when the dialog opens. HasUnsavedChanges compares against
        /// it and DiscardUnsavedChanges restores it. It is null when no settings were available,
        /// which turns off both change detection and rollback.
        /// </summary>
        private GameSettingsPlayerPrefs baselinePrefs;

        /// <summary>
        /// Stores the dispatcher, subscribes to theme changes (the subscription is removed in
        /// OnDestroy) and builds the widgets if they do not exist yet.
        /// </summary>
        public void Init(DispatcherScript disp) {
            this.disp = disp;
            SelleRixUiStyleProvider.ThemeChanged += OnThemeChanged;
            BuildUiIfNeeded();
        }

        private void OnDestroy() {
            SelleRixUiStyleProvider.ThemeChanged -= OnThemeChanged;
        }

        private void OnThemeChanged() => RefreshTheme();

        /// <summary>
        /// Reapplies the current theme to the panel background, every label, dropdown and input
        /// field, and restyles the four action buttons. It does nothing until the UI is built.
        /// </summary>
        public void RefreshTheme() {
            if (!uiBuilt || contentRoot == null) {
                return;
            }
            // The panel root is expected to carry an Image, and the background style is applied to
            // it.
            SelleRixUgUiStyles.ApplyPanelBackground(contentRoot.GetComponent<Image>());
            SelleRixUgUiStyles.ApplyTitleLabel(titleLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(languageLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(backgroundMusicVolumeLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(soundEffectsVolumeLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(gameLevelLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(minSourceValueLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(maxSourceValueLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(numberSignModeLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(numberRepresentationLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(highlightDisabledCellsLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(requireTargetNumberLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(baselessCellsLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(contradictingCellsLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(minTargetValueLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(maxTargetValueLabel);
            // Buttons are restyled with the current dialogMetrics, so a theme change after a
            // resize uses the recomputed sizes.
            if (resetButton != null) {
                MobileUiFontScale.ApplyMenuActionButton(resetButton, dialogMetrics);
            }

            if (saveButton != null) {
                MobileUiFontScale.ApplyMenuActionButton(saveButton, dialogMetrics);
            }

            if (cancelButton != null) {
                MobileUiFontScale.ApplyMenuActionButton(cancelButton, dialogMetrics);
            }

            if (numberSetButton != null) {
                MobileUiFontScale.ApplyMenuActionButton(numberSetButton, dialogMetrics);
            }
            SelleRixUgUiStyles.ApplyDropdown(languageDropdown);
            SelleRixUgUiStyles.ApplyDropdown(gameLevelDropdown);
            SelleRixUgUiStyles.ApplyDropdown(numberRepresentationDropdown);
            SelleRixUgUiStyles.ApplyDropdown(highlightDisabledCellsDropdown);
            SelleRixUgUiStyles.ApplyDropdown(requireTargetNumberDropdown);
            SelleRixUgUiStyles.ApplyDropdown(baselessCellsDropdown);
            SelleRixUgUiStyles.ApplyDropdown(contradictingCellsDropdown);
            SelleRixUgUiStyles.ApplyDropdown(shareFormatDropdown);
            SelleRixUgUiStyles.ApplyInputField(minSourceValueInput, null);
            SelleRixUgUiStyles.ApplyInputField(maxSourceValueInput, null);
            SelleRixUgUiStyles.ApplyInputField(minTargetValueInput, null);
            SelleRixUgUiStyles.ApplyInputField(maxTargetValueInput, null);
        }

        /// <summary>
        /// Runs each time the dialog opens, and the order of steps matters. The widgets must exist
        /// before they are synced. The sync, which may coerce the number representation, must run
        /// before the baseline is captured so that coercion is not seen as an edit. The save button
        /// state then needs the baseline to compare against.
        /// </summary>
        public void OnEnable() {
            // Stops any sound effect still playing as the dialog opens.
            disp?.GameAudioSCR?.StopSfx();
            // Clears a stale commit flag, so a later close counts as a cancel unless SaveChanges
            // sets it again.
            commitOnClose = false;
            BuildUiIfNeeded();
            SyncUiFromGameSettings();
            CaptureBaseline();
            RefreshSaveButtonState();
            // Relabeling also rebuilds every dropdown option list in the current language.
            ApplyLocalizedLabels();
            ApplyVirtualScreenLayout();
            // The input scope is activated last, after the widgets have their final values and
            // layout.
            inputScope?.Activate();
        }

        /// <summary>
        /// Runs when the dialog closes for any reason. Without a commit, edits already written into
        /// the live settings are rolled back to the baseline. The flag is then cleared so it cannot
        /// carry over into the next opening.
        /// </summary>
        private void OnDisable() {
            numberSetConfigurator?.Hide();
            if (!commitOnClose) {
                DiscardUnsavedChanges();
            }
            commitOnClose = false;
            // The input scope is released on every close, whether the changes were saved or not.
            inputScope?.Deactivate();
        }

        /// <summary>
        /// Polls the screen size every frame and reruns the layout only when width or height
        /// changed since the last pass, for example after a rotation from 1080x1920 to 1920x1080.
        /// </summary>
        private void Update() {
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight) {
                return;
            }
            ApplyVirtualScreenLayout();
        }

        /// <summary>
        /// Sets every static label and button caption from localization keys, skipping any widget
        /// not yet created, then rebuilds the dropdown option texts. It is called on enable, after
        /// a language pick and after a reset, so the open dialog switches language in place.
        /// </summary>
        public void ApplyLocalizedLabels() {
            if (titleLabel != null) {
                titleLabel.text = HexLocalization.Get("settings.title");
            }

            if (languageLabel != null) {
                languageLabel.text = HexLocalization.Get("settings.language");
            }

            if (backgroundMusicVolumeLabel != null) {
                backgroundMusicVolumeLabel.text = HexLocalization.Get("settings.background_music_volume");
            }

            if (soundEffectsVolumeLabel != null) {
                soundEffectsVolumeLabel.text = HexLocalization.Get("settings.sound_effects_volume");
            }

            if (gameLevelLabel != null) {
                gameLevelLabel.text = HexLocalization.Get("settings.game_level");
            }

            if (minSourceValueLabel != null) {
                minSourceValueLabel.text = HexLocalization.Get("settings.min_source_value");
            }

            if (maxSourceValueLabel != null) {
                maxSourceValueLabel.text = HexLocalization.Get("settings.max_source_value");
            }

            if (numberSignModeLabel != null) {
                numberSignModeLabel.text = HexLocalization.Get("settings.number_sign_mode");
            }

            // The number-set button shows the set code rather than a localized string, so it is
            // refreshed from the settings instead of from a key.
            if (numberSetButton != null) {
                RefreshNumberSetButtonLabel();
            }

            if (numberRepresentationLabel != null) {
                numberRepresentationLabel.text = HexLocalization.Get("settings.number_representation");
            }

            if (highlightDisabledCellsLabel != null) {
                highlightDisabledCellsLabel.text = HexLocalization.Get("settings.highlight_disabled_cells");
            }

            if (requireTargetNumberLabel != null) {
                requireTargetNumberLabel.text = HexLocalization.Get("settings.targeting_mode");
            }

            if (baselessCellsLabel != null) {
                baselessCellsLabel.text = HexLocalization.Get("settings.baseless_cells");
            }

            if (contradictingCellsLabel != null) {
                contradictingCellsLabel.text = HexLocalization.Get("settings.contradicting_cells");
            }

            if (shareFormatLabel != null) {
                shareFormatLabel.text = HexLocalization.Get("settings.share_format");
            }

            if (minTargetValueLabel != null) {
                minTargetValueLabel.text = HexLocalization.Get("settings.min_target_value");
            }

            if (maxTargetValueLabel != null) {
                maxTargetValueLabel.text = HexLocalization.Get("settings.max_target_value");
            }

            if (resetButton != null) {
                SelleRixUgUiDialogScaffold.SetButtonLabel(resetButton, HexLocalization.Get("settings.reset_defaults"));
            }

            if (saveButton != null) {
                SelleRixUgUiDialogScaffold.SetButtonLabel(saveButton, HexLocalization.Get("settings.save_changes"));
            }

            if (cancelButton != null) {
                SelleRixUgUiDialogScaffold.SetButtonLabel(cancelButton, HexLocalization.Get("settings.cancel"));
            }

            RefreshDropdownOptionLabels();
        }

        /// <summary>
        /// Behaves the same as cancelling: returning to the game from here never saves.
        /// </summary>
        public void BackToGame() {
            CancelChanges();
        }

        /// <summary>
        /// Leaves without committing, so the following OnDisable rolls back the live edits. It does
        /// nothing before Init.
        /// </summary>
        public void CancelChanges() {
            if (disp == null) {
                return;
            }
            LeaveToGame(committed: false);
        }

        /// <summary>Persists settings; exits only when there was something to save.</summary>
        public void SaveChanges() {
            if (disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }
            if (!HasUnsavedChanges()) {
                return;
            }
            // The integer fields are copied from their text first, because typing alone only
            // updates the dirty state and not the settings.
            ApplyDraftFromUiToSettings();
            // Persists the live settings object, which already holds the dropdown, slider and
            // number-set edits.
            disp.MyUserConf.SaveGameSettings();
            // Language, UI style and volumes are reapplied from the saved values so every part of
            // the game reflects them.
            ApplySavedSettingsSideEffects();
            // committed: true makes the following OnDisable keep the edits instead of restoring
            // the baseline.
            LeaveToGame(committed: true);
        }

        /// <summary>
        /// Switches back to the game. It closes the user games panel, shows only the game
        /// controller object, then asks the play and choice fields, the awards bar and the menu to
        /// refresh from the settings. The commit flag is stored before the objects are switched. If
        /// this component sits on SettingsControllerGO, its OnDisable, with any rollback, runs
        /// during that SetActive(false), before the views below refresh.
        /// </summary>
        private void LeaveToGame(bool committed) {
            commitOnClose = committed;
            disp.MenuControllerSCR?.userGamesPanel?.ClosePanel();
            disp.GameControllerGO.SetActive(true);
            disp.SettingsControllerGO.SetActive(false);
            disp.MenuControllerGO.SetActive(false);
            disp.LoginProfileControllerGO.SetActive(false);
            disp.GameControllerSCR?.RefreshChoiceFieldFromSettings();
            disp.GameControllerSCR?.RefreshPlayFieldFromSettings();
            // EnsureOn is treated as possibly returning null, so the chip refresh is skipped in
            // that case.
            AwardsBarController.EnsureOn(disp)?.RefreshTargetChip();
            disp.MenuControllerSCR?.arrangeButtons();
        }

        /// <summary>
        /// Takes a GameSettingsPlayerPrefs snapshot of the live settings. With no settings the
        /// baseline becomes null, which turns off change detection and rollback.
        /// </summary>
        private void CaptureBaseline() {
            if (disp?.MyUserConf?.MyGameSettings == null) {
                baselinePrefs = null;
                return;
            }
            baselinePrefs = GameSettingsPlayerPrefs.FromGameSettings(disp.MyUserConf.MyGameSettings);
        }

        /// <summary>
        /// Rolls the live settings back to the baseline, but only when the UI draft differs from
        /// it. Language and volumes are then pushed again from the restored values, because they
        /// were applied live while editing.
        /// </summary>
        private void DiscardUnsavedChanges() {
            if (baselinePrefs == null || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }
            if (!HasUnsavedChanges()) {
                return;
            }
            // Restores the baseline values onto the same settings object the rest of the game
            // reads.
            baselinePrefs.ApplyTo(disp.MyUserConf.MyGameSettings);
            disp.ApplyLanguage(disp.MyUserConf.MyGameSettings.LanguageCode, persistSettings: false);
            disp.GameAudioSCR?.ApplyVolumes(
                disp.MyUserConf.MyGameSettings.BackgroundMusicVolumePercent,
                disp.MyUserConf.MyGameSettings.SoundEffectsVolumePercent);
        }

        /// <summary>
        /// Compares the baseline with a draft built from the current UI. It returns false when
        /// there is no baseline, which keeps the save button disabled and prevents any rollback.
        /// </summary>
        private bool HasUnsavedChanges() {
            if (baselinePrefs == null) {
                return false;
            }
            GameSettingsPlayerPrefs draft = CaptureDraftFromUi();
            return !baselinePrefs.Matches(draft);
        }

        /// <summary>
        /// Builds the draft from a snapshot of the live settings, which already contain the
        /// dropdown, slider and number-set edits, then overlays the four integer fields as
        /// currently typed. For example, if min source is 1 in the settings but the field reads " 5
        /// ", the draft has 5 while the settings still have 1. Without settings it starts from a
        /// default GameSettingsPlayerPrefs.
        /// </summary>
        private GameSettingsPlayerPrefs CaptureDraftFromUi() {
            GameSettingsPlayerPrefs draft = disp?.MyUserConf?.MyGameSettings != null
                ? GameSettingsPlayerPrefs.FromGameSettings(disp.MyUserConf.MyGameSettings)
                : new GameSettingsPlayerPrefs();

            // Blank or unparsable text falls back to the settings value, so it never counts as a
            // change by itself.
            draft.MinSourceValue = ParseInputInt(minSourceValueInput, draft.MinSourceValue);
            draft.MaxSourceValue = ParseInputInt(maxSourceValueInput, draft.MaxSourceValue);
            draft.MinTargetValue = ParseInputInt(minTargetValueInput, draft.MinTargetValue);
            draft.MaxTargetValue = ParseInputInt(maxTargetValueInput, draft.MaxTargetValue);
            return draft;
        }

        /// <summary>
        /// Writes the four integer fields into the live settings, each keeping its current value
        /// when the text is blank or not a valid int.
        /// </summary>
        private void ApplyDraftFromUiToSettings() {
            if (disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }
            GameSettings s = disp.MyUserConf.MyGameSettings;
            s.MinSourceValue = ParseInputInt(minSourceValueInput, s.MinSourceValue);
            s.MaxSourceValue = ParseInputInt(maxSourceValueInput, s.MaxSourceValue);
            s.MinTargetValue = ParseInputInt(minTargetValueInput, s.MinTargetValue);
            s.MaxTargetValue = ParseInputInt(maxTargetValueInput, s.MaxTargetValue);
        }

        /// <summary>
        /// Pushes the saved values out to the running game: the language without persisting it
        /// again, the UI style from settings followed by a refresh, and both volumes to the audio
        /// script.
        /// </summary>
        private void ApplySavedSettingsSideEffects() {
            if (disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }
            disp.ApplyLanguage(disp.MyUserConf.MyGameSettings.LanguageCode, persistSettings: false);
            SelleRixUiStyleProvider.ApplyFromGameSettings(disp.MyUserConf.MyGameSettings);
            SelleRixUiStyleProvider.ApplyAndRefresh();
            disp.GameAudioSCR?.ApplyVolumes(
                disp.MyUserConf.MyGameSettings.BackgroundMusicVolumePercent,
                disp.MyUserConf.MyGameSettings.SoundEffectsVolumePercent);
        }

        /// <summary>
        /// Enables the save button only while the draft differs from the baseline.
        /// </summary>
        private void RefreshSaveButtonState() {
            if (saveButton == null) {
                return;
            }
            saveButton.interactable = HasUnsavedChanges();
        }

        /// <summary>
        /// Called after every user edit. It only recomputes whether saving is possible, because the
        /// edit itself is already in the live settings or in the field text.
        /// </summary>
        private void MarkSettingsEdited() {
            RefreshSaveButtonState();
        }

        /// <summary>
        /// Creates the whole dialog once. In creation order it adds the title, language, the two
        /// volume sliders, level, number set, representation, the cell and share dropdowns, the
        /// four integer fields and the three action buttons. It dereferences the dispatcher's
        /// settings directly, so Init must have supplied them.
        /// </summary>
        private void BuildUiIfNeeded() {
            if (uiBuilt) {
                return;
            }

            // Sets this object up as an overlay canvas before the Canvas component is read on the
            // next line.
            SelleRixUgUiDialogScaffold.EnsureOverlayCanvas(this, 100);
            canvas = GetComponent<Canvas>();
            dialogMetrics = DialogLayoutMetrics.Compute(disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent);

            contentRoot = SelleRixUgUiDialogScaffold.CreatePanelRoot(canvas.transform, ContentRootName);
            // The input scope is created before any widget because every factory call below is
            // handed it.
            inputScope = SelleRixUgUiDialogScaffold.EnsureInputScope(contentRoot);
            inputScope.SetCancelAction(CancelChanges);
            // Scrollable area using the settings padding. All rows are created inside its content
            // transform.
            SelleRixUgUiDialogScaffold.ScrollAreaResult scrollResult =
                SelleRixUgUiDialogScaffold.CreateScrollArea(contentRoot, dialogMetrics, "SettingsScroll", useSettingsPadding: true, inputScope: inputScope);
            scrollContent = scrollResult.Content;
            // Labels are created with empty text and filled later by ApplyLocalizedLabels.
            titleLabel = SelleRixUgUiDialogScaffold.CreateTitle(scrollContent, "Title", string.Empty, dialogMetrics);

            languageLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "LanguageLabel", string.Empty, dialogMetrics);
            // The out parameter returns the option template so its height can later be fitted to
            // the option count.
            languageDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "LanguageDropdown", dialogMetrics,
                OnLanguageDropdownChanged, out languageDropdownTemplateRt, inputScope);

            (backgroundMusicVolumeLabel, backgroundMusicVolumeSlider, backgroundMusicVolumeValueLabel) =
                SelleRixUgUiDialogScaffold.CreatePercentSlider(
                    scrollContent,
                    "BackgroundMusicVolume",
                    dialogMetrics,
                    OnBackgroundMusicVolumeChanged,
                    inputScope: inputScope);

            (soundEffectsVolumeLabel, soundEffectsVolumeSlider, soundEffectsVolumeValueLabel) =
                SelleRixUgUiDialogScaffold.CreatePercentSlider(
                    scrollContent,
                    "SoundEffectsVolume",
                    dialogMetrics,
                    OnSoundEffectsVolumeChanged,
                    inputScope: inputScope);

            gameLevelLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "GameLevelLabel", string.Empty, dialogMetrics);
            gameLevelDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "GameLevelDropdown", dialogMetrics,
                OnGameLevelDropdownChanged, out gameLevelDropdownTemplateRt, inputScope);

            numberSignModeLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "NumberSignModeLabel", string.Empty, dialogMetrics);
            // The caption starts empty and is set to the number-set code by
            // RefreshNumberSetButtonLabel.
            numberSetButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                scrollContent,
                "NumberSetButton",
                string.Empty,
                OnNumberSetButtonClicked,
                dialogMetrics,
                inputScope);

            numberRepresentationLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "NumberRepresentationLabel", string.Empty, dialogMetrics);
            numberRepresentationDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "NumberRepresentationDropdown", dialogMetrics,
                OnNumberRepresentationDropdownChanged, out numberRepresentationDropdownTemplateRt, inputScope);

            highlightDisabledCellsLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "HighlightDisabledCellsLabel", string.Empty, dialogMetrics);
            highlightDisabledCellsDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "HighlightDisabledCellsDropdown", dialogMetrics,
                OnHighlightDisabledCellsDropdownChanged, out highlightDisabledCellsDropdownTemplateRt, inputScope);

            requireTargetNumberLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "RequireTargetNumberLabel", string.Empty, dialogMetrics);
            requireTargetNumberDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "RequireTargetNumberDropdown", dialogMetrics,
                OnRequireTargetNumberDropdownChanged, out requireTargetNumberDropdownTemplateRt, inputScope);

            baselessCellsLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "BaselessCellsLabel", string.Empty, dialogMetrics);
            baselessCellsDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "BaselessCellsDropdown", dialogMetrics,
                OnBaselessCellsDropdownChanged, out baselessCellsDropdownTemplateRt, inputScope);

            contradictingCellsLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "ContradictingCellsLabel", string.Empty, dialogMetrics);
            contradictingCellsDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "ContradictingCellsDropdown", dialogMetrics,
                OnContradictingCellsDropdownChanged, out contradictingCellsDropdownTemplateRt, inputScope);

            shareFormatLabel = SelleRixUgUiDialogScaffold.CreateDimLabel(scrollContent, "ShareFormatLabel", string.Empty, dialogMetrics);
            shareFormatDropdown = SelleRixUgUiDialogScaffold.CreateDropdown(scrollContent, "ShareFormatDropdown", dialogMetrics,
                OnShareFormatDropdownChanged, out shareFormatDropdownTemplateRt, inputScope);

            (minSourceValueLabel, minSourceValueInput) = SelleRixUgUiDialogScaffold.CreateIntegerField(
                scrollContent,
                "MinSourceValue",
                dialogMetrics,
                _ => OnIntegerFieldEnded(),
                inputScope);

            (maxSourceValueLabel, maxSourceValueInput) = SelleRixUgUiDialogScaffold.CreateIntegerField(
                scrollContent,
                "MaxSourceValue",
                dialogMetrics,
                _ => OnIntegerFieldEnded(),
                inputScope);

            (minTargetValueLabel, minTargetValueInput) = SelleRixUgUiDialogScaffold.CreateIntegerField(
                scrollContent,
                "MinTargetValue",
                dialogMetrics,
                _ => OnIntegerFieldEnded(),
                inputScope);

            (maxTargetValueLabel, maxTargetValueInput) = SelleRixUgUiDialogScaffold.CreateIntegerField(
                scrollContent,
                "MaxTargetValue",
                dialogMetrics,
                _ => OnIntegerFieldEnded(),
                inputScope);

            // Besides the callback given at creation, each integer field also refreshes the save
            // button on every text change, so the dirty state follows typing.
            WireIntegerFieldLiveDirty(minSourceValueInput);
            WireIntegerFieldLiveDirty(maxSourceValueInput);
            WireIntegerFieldLiveDirty(minTargetValueInput);
            WireIntegerFieldLiveDirty(maxTargetValueInput);

            // These buttons get no caption here; ApplyLocalizedLabels sets one.
            resetButton = SelleRixUgUiDialogScaffold.CreateActionButton(scrollContent, "ResetButton", ResetToDefaults, dialogMetrics, inputScope);
            saveButton = SelleRixUgUiDialogScaffold.CreateActionButton(scrollContent, "SaveButton", SaveChanges, dialogMetrics, inputScope);
            cancelButton = SelleRixUgUiDialogScaffold.CreateActionButton(scrollContent, "CancelButton", CancelChanges, dialogMetrics, inputScope);
            // The language dropdown is given to the scope as the first control to focus.
            inputScope.SetFirstFocus(languageDropdown);

            uiBuilt = true;
            // Dropdown options are filled only now, when every dropdown and its template exists.
            RefreshDropdownOptionLabels();
            ApplyVirtualScreenLayout();
        }

        /// <summary>
        /// Hooks onValueChanged so the save button tracks each keystroke. SetTextWithoutNotify does
        /// not raise this event, and suppressUiCallback covers the sync pass.
        /// </summary>
        private void WireIntegerFieldLiveDirty(TMP_InputField field) {
            if (field == null) {
                return;
            }
            field.onValueChanged.AddListener(_ => {
                if (suppressUiCallback) {
                    return;
                }
                MarkSettingsEdited();
            });
        }

        /// <summary>
        /// Rebuilds the option text and sizing of every dropdown. It runs after creation, after a
        /// language change and after each layout pass, so the templates match the new metrics.
        /// </summary>
        private void RefreshDropdownOptionLabels() {
            RefreshLanguageDropdown();
            RefreshGameLevelDropdown();
            RefreshNumberRepresentationDropdown();
            RefreshHighlightDisabledCellsDropdown();
            RefreshRequireTargetNumberDropdown();
            RefreshBaselessCellsDropdown();
            RefreshContradictingCellsDropdown();
            RefreshShareFormatDropdown();
        }

        /// <summary>
        /// A finite number set offers only Decimal and forces it as the selection. Otherwise the
        /// options are the preferences allowed for the set's sign mode, the stored preference is
        /// selected, and the first option is used when the stored one is not in the list.
        /// </summary>
        private void RefreshNumberRepresentationDropdown() {
            if (numberRepresentationDropdown == null) {
                return;
            }

            GameSettings settings = disp?.MyUserConf?.MyGameSettings;
            // The set counts as infinite when the code is missing or does not parse.
            bool finiteSet = NumberSet.TryParse(
                settings?.ResolvedNumberSetCode,
                out NumberSetSpec parsedSet) && parsedSet.IsFinite;
            var visiblePreferences = finiteSet
                ? new[] { NumberRepresentationPreference.Decimal }
                : VisibleNumberRepresentationPreferences();
            // The template is sized for the visible count; a finite set gives a single row.
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                numberRepresentationDropdown,
                numberRepresentationDropdownTemplateRt,
                visiblePreferences.Count,
                dialogMetrics);
            // The selection is Decimal for finite sets; otherwise it is the stored preference, or
            // Decimal when no settings exist.
            NumberRepresentationPreference selectedPreference = finiteSet
                ? NumberRepresentationPreference.Decimal
                : settings?.NumberRepresentation ?? NumberRepresentationPreference.Decimal;

            suppressDropdownCallback = true;
            numberRepresentationDropdown.options.Clear();
            foreach (NumberRepresentationPreference pref in visiblePreferences) {
                numberRepresentationDropdown.options.Add(
                    new TMP_Dropdown.OptionData(GetNumberRepresentationLabel(pref)));
            }

            int selectedIndex = IndexOfPreference(visiblePreferences, selectedPreference);
            if (selectedIndex < 0) {
                selectedIndex = 0;
            }

            numberRepresentationDropdown.SetValueWithoutNotify(selectedIndex);
            numberRepresentationDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Returns the preferences for the sign mode derived from the resolved number-set code, or
        /// for ZPM when no settings exist. The change handler maps dropdown indices back through
        /// this list.
        /// </summary>
        private System.Collections.Generic.IReadOnlyList<NumberRepresentationPreference>
            VisibleNumberRepresentationPreferences() {
            GameSettings settings = disp?.MyUserConf?.MyGameSettings;
            return GameSettings.PreferencesForSignMode(
                settings != null
                    ? AllowedNumbers.ToNumberSignMode(settings.ResolvedNumberSetCode)
                    : NumberSignMode.ZPM);
        }

        /// <summary>
        /// Linear search that returns -1 when the preference is absent; callers treat -1 as the
        /// first option.
        /// </summary>
        private static int IndexOfPreference(
            System.Collections.Generic.IReadOnlyList<NumberRepresentationPreference> prefs,
            NumberRepresentationPreference selected) {
            for (int i = 0; i < prefs.Count; i++) {
                if (prefs[i] == selected) {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// The localization key is built from the lower-cased representation code; a code ABC would
        /// read settings.number_representation.abc.
        /// </summary>
        private static string GetNumberRepresentationLabel(NumberRepresentationPreference pref) {
            string code = GameSettings.NumberRepresentationCodeOf(pref);
            return HexLocalization.Get($"settings.number_representation.{code.ToLowerInvariant()}");
        }

        /// <summary>
        /// Shows two options, classic then base64 URL. The selection is taken from the stored
        /// format through ShareFormatDropdownHelper, with Classic assumed when no settings exist,
        /// and the template is sized from the helper's format count.
        /// </summary>
        private void RefreshShareFormatDropdown() {
            if (shareFormatDropdown == null) {
                return;
            }

            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                shareFormatDropdown,
                shareFormatDropdownTemplateRt,
                ShareFormatDropdownHelper.Formats.Length,
                dialogMetrics);

            int formatIndex = ShareFormatDropdownHelper.IndexOf(
                disp?.MyUserConf?.MyGameSettings?.ShareFormat ?? GameShareFormat.Classic);

            suppressDropdownCallback = true;
            shareFormatDropdown.ClearOptions();
            shareFormatDropdown.options.Add(new TMP_Dropdown.OptionData(HexLocalization.Get("settings.share_format.classic")));
            shareFormatDropdown.options.Add(new TMP_Dropdown.OptionData(HexLocalization.Get("settings.share_format.base64_url")));
            shareFormatDropdown.SetValueWithoutNotify(formatIndex);
            shareFormatDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Rebuilds the language names in the current UI language while keeping the selected
        /// position. An out-of-range position resets to the first supported language; the actual
        /// selection is set by SyncDropdownToCurrentLanguage.
        /// </summary>
        private void RefreshLanguageDropdown() {
            if (languageDropdown == null) {
                return;
            }
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                languageDropdown,
                languageDropdownTemplateRt,
                GameSettings.SupportedLanguageCodes.Length,
                dialogMetrics);
            // Captured before the options are cleared so the same position is re-selected after
            // relabeling.
            int previousIndex = languageDropdown.value;
            suppressDropdownCallback = true;
            languageDropdown.options.Clear();
            foreach (string code in GameSettings.SupportedLanguageCodes) {
                languageDropdown.options.Add(new TMP_Dropdown.OptionData(
                    HexLocalization.Get($"settings.lang.{code}")));
            }

            if (previousIndex < 0 || previousIndex >= languageDropdown.options.Count) {
                previousIndex = 0;
            }

            languageDropdown.SetValueWithoutNotify(previousIndex);
            languageDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Ten levels are shown as 1 to 10, and the option index is the level minus one. The
        /// current selection is kept across rebuilds.
        /// </summary>
        private void RefreshGameLevelDropdown() {
            if (gameLevelDropdown == null) {
                return;
            }

            const int levelCount = 10;
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                gameLevelDropdown,
                gameLevelDropdownTemplateRt,
                levelCount,
                dialogMetrics);
            int previousIndex = gameLevelDropdown.value;

            suppressDropdownCallback = true;
            gameLevelDropdown.options.Clear();
            for (int level = 1; level <= levelCount; level++) {
                gameLevelDropdown.options.Add(new TMP_Dropdown.OptionData(level.ToString()));
            }

            if (previousIndex < 0 || previousIndex >= gameLevelDropdown.options.Count) {
                previousIndex = 0;
            }

            gameLevelDropdown.SetValueWithoutNotify(previousIndex);
            gameLevelDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        private void RefreshNumberSetButtonLabel() {
            if (numberSetButton == null) {
                return;
            }

            // Falls back to Z when no settings are available.
            string code = disp?.MyUserConf?.MyGameSettings?.ResolvedNumberSetCode ?? "Z";
            SelleRixUgUiDialogScaffold.SetButtonLabel(numberSetButton, code);
        }

        /// <summary>
        /// Opens the number-set configurator with the current code. The callback writes the chosen
        /// code into the live settings. If SetNumberSetCode rejects it, nothing else changes.
        /// Otherwise the button caption, representation options and finite-set locking are
        /// refreshed and the edit is counted.
        /// </summary>
        private void OnNumberSetButtonClicked() {
            if (disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            string current = disp.MyUserConf.MyGameSettings.ResolvedNumberSetCode;
            if (numberSetConfigurator == null) {
                numberSetConfigurator = new NumberSetConfiguratorPresenter(disp);
            }

            // The configurator is positioned within the canvas rect, or within the panel root when
            // there is no canvas.
            RectTransform hostBounds = canvas != null
                ? canvas.transform as RectTransform
                : contentRoot;
            numberSetConfigurator.Show(current, code => {
                if (disp?.MyUserConf?.MyGameSettings == null) {
                    return;
                }
                // SetNumberSetCode reports whether it accepted the code; on false the UI is left
                // as it was.
                if (!disp.MyUserConf.MyGameSettings.SetNumberSetCode(code)) {
                    return;
                }

                RefreshNumberSetButtonLabel();
                RefreshNumberRepresentationDropdown();
                // Locking depends on the new code, so it runs after the settings change.
                RefreshFiniteSetDependentControls();
                MarkSettingsEdited();
            }, hostBounds);
        }

        /// <summary>
        /// A finite number set locks the representation dropdown and the four min/max fields and
        /// dims their labels. An infinite or unparsable set unlocks them.
        /// </summary>
        private void RefreshFiniteSetDependentControls() {
            bool finiteSet = NumberSet.TryParse(
                disp?.MyUserConf?.MyGameSettings?.ResolvedNumberSetCode,
                out NumberSetSpec parsedSet) && parsedSet.IsFinite;

            if (numberRepresentationDropdown != null) {
                numberRepresentationDropdown.interactable = !finiteSet;
            }

            if (numberRepresentationLabel != null) {
                numberRepresentationLabel.color = finiteSet
                    ? SelleRixUiTheme.BodyTextDim
                    : SelleRixUiTheme.BodyText;
            }

            SetMinMaxFieldsInteractable(!finiteSet);
        }

        private void SetMinMaxFieldsInteractable(bool interactable) {
            if (minSourceValueInput != null) {
                minSourceValueInput.interactable = interactable;
            }

            if (maxSourceValueInput != null) {
                maxSourceValueInput.interactable = interactable;
            }

            if (minTargetValueInput != null) {
                minTargetValueInput.interactable = interactable;
            }

            if (maxTargetValueInput != null) {
                maxTargetValueInput.interactable = interactable;
            }

            // Locked fields get the dimmed body colour and unlocked fields the normal one.
            Color labelColor = interactable ? SelleRixUiTheme.BodyText : SelleRixUiTheme.BodyTextDim;
            if (minSourceValueLabel != null) {
                minSourceValueLabel.color = labelColor;
            }
            if (maxSourceValueLabel != null) {
                maxSourceValueLabel.color = labelColor;
            }
            if (minTargetValueLabel != null) {
                minTargetValueLabel.color = labelColor;
            }
            if (maxTargetValueLabel != null) {
                maxTargetValueLabel.color = labelColor;
            }
        }

        /// <summary>
        /// Copies every stored setting into its widget without firing edit handlers. The number
        /// representation is first coerced to one valid for the sign mode, which changes the live
        /// settings. Finite-set locking is recomputed at the end.
        /// </summary>
        private void SyncUiFromGameSettings() {
            if (disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            var settings = disp.MyUserConf.MyGameSettings;
            settings.CoerceNumberRepresentationForSignMode();
            // This flag covers the slider and integer-field handlers; each dropdown sync below
            // raises suppressDropdownCallback itself.
            suppressUiCallback = true;
            SyncDropdownToCurrentLanguage();
            SyncDropdownToCurrentGameLevel(settings.CurrentGameLevel);
            RefreshNumberSetButtonLabel();
            SyncDropdownToCurrentNumberRepresentation(settings.NumberRepresentation);
            SyncDropdownToCurrentHighlightDisabledCells(settings.HighlightDisabledCells);
            SyncDropdownToCurrentRequireTargetNumber(settings.TargetingMode);
            SyncDropdownToCurrentBaselessCells(settings.BaselessCellTreatment);
            SyncDropdownToCurrentContradictingCells(settings.ContradictingCellTreatment);
            SyncDropdownToCurrentShareFormat(settings.ShareFormat);
            SetInputInt(minSourceValueInput, settings.MinSourceValue);
            SetInputInt(maxSourceValueInput, settings.MaxSourceValue);
            SetInputInt(minTargetValueInput, settings.MinTargetValue);
            SetInputInt(maxTargetValueInput, settings.MaxTargetValue);
            SetSliderPercent(backgroundMusicVolumeSlider, backgroundMusicVolumeValueLabel, settings.BackgroundMusicVolumePercent);
            SetSliderPercent(soundEffectsVolumeSlider, soundEffectsVolumeValueLabel, settings.SoundEffectsVolumePercent);
            // Recomputed after the fields are filled so locking matches the stored number set.
            RefreshFiniteSetDependentControls();
            suppressUiCallback = false;
        }

        /// <summary>
        /// Clamps to 0-100 for both the slider and its caption, so 130 shows as 100 and "100%". The
        /// stored value itself is not changed.
        /// </summary>
        private static void SetSliderPercent(Slider slider, TextMeshProUGUI valueLabel, int percent) {
            if (slider != null) {
                slider.SetValueWithoutNotify(Mathf.Clamp(percent, 0, 100));
            }

            if (valueLabel != null) {
                valueLabel.text = $"{Mathf.Clamp(percent, 0, 100)}%";
            }
        }

        /// <summary>
        /// Live preview: the rounded, clamped percentage is stored in the settings at once, shown
        /// in the caption and sent to the audio script, so 47.6 becomes 48. Cancelling later
        /// restores the baseline volume.
        /// </summary>
        private void OnBackgroundMusicVolumeChanged(float value) {
            if (suppressUiCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            int percent = Mathf.Clamp(Mathf.RoundToInt(value), 0, 100);
            disp.MyUserConf.MyGameSettings.BackgroundMusicVolumePercent = percent;
            if (backgroundMusicVolumeValueLabel != null) {
                backgroundMusicVolumeValueLabel.text = $"{percent}%";
            }

            disp.GameAudioSCR?.ApplyVolumes(percent, disp.MyUserConf.MyGameSettings.SoundEffectsVolumePercent);
            MarkSettingsEdited();
        }

        /// <summary>
        /// Works like the music handler but for sound effects, passing the current music volume
        /// unchanged.
        /// </summary>
        private void OnSoundEffectsVolumeChanged(float value) {
            if (suppressUiCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            int percent = Mathf.Clamp(Mathf.RoundToInt(value), 0, 100);
            disp.MyUserConf.MyGameSettings.SoundEffectsVolumePercent = percent;
            if (soundEffectsVolumeValueLabel != null) {
                soundEffectsVolumeValueLabel.text = $"{percent}%";
            }

            disp.GameAudioSCR?.ApplyVolumes(disp.MyUserConf.MyGameSettings.BackgroundMusicVolumePercent, percent);
            MarkSettingsEdited();
        }

        /// <summary>
        /// Selects the stored language by its position in SupportedLanguageCodes; an unknown code
        /// selects the first entry.
        /// </summary>
        private void SyncDropdownToCurrentLanguage() {
            if (languageDropdown == null || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            string currentLanguageCode = disp.MyUserConf.MyGameSettings.LanguageCode;
            int selectedIndex = System.Array.IndexOf(GameSettings.SupportedLanguageCodes, currentLanguageCode);
            if (selectedIndex < 0) {
                selectedIndex = 0;
            }

            suppressDropdownCallback = true;
            languageDropdown.SetValueWithoutNotify(selectedIndex);
            languageDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Maps the level to an index clamped to the ten options: level 3 gives index 2, level 0
        /// gives 0, and level 12 gives 9.
        /// </summary>
        private void SyncDropdownToCurrentGameLevel(int level) {
            if (gameLevelDropdown == null) {
                return;
            }

            int selectedIndex = Mathf.Clamp(level - 1, 0, 9);
            suppressDropdownCallback = true;
            gameLevelDropdown.SetValueWithoutNotify(selectedIndex);
            gameLevelDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Looks the preference up in the sign-mode list; a preference not in the list selects
        /// index 0.
        /// </summary>
        private void SyncDropdownToCurrentNumberRepresentation(NumberRepresentationPreference pref) {
            if (numberRepresentationDropdown == null) {
                return;
            }

            int selectedIndex = IndexOfPreference(VisibleNumberRepresentationPreferences(), pref);
            if (selectedIndex < 0) {
                selectedIndex = 0;
            }

            suppressDropdownCallback = true;
            numberRepresentationDropdown.SetValueWithoutNotify(selectedIndex);
            numberRepresentationDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        private void SyncDropdownToCurrentShareFormat(GameShareFormat format) {
            if (shareFormatDropdown == null) {
                return;
            }

            int selectedIndex = ShareFormatDropdownHelper.IndexOf(format);
            suppressDropdownCallback = true;
            shareFormatDropdown.SetValueWithoutNotify(selectedIndex);
            shareFormatDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Applies the chosen language at once without persisting it, then relabels the whole
        /// dialog. On cancel, DiscardUnsavedChanges reapplies the language stored in the restored
        /// settings.
        /// </summary>
        private void OnLanguageDropdownChanged(int index) {
            if (suppressDropdownCallback || disp == null) {
                return;
            }

            // Ignores indices outside SupportedLanguageCodes.
            if (index < 0 || index >= GameSettings.SupportedLanguageCodes.Length) {
                return;
            }

            string languageCode = GameSettings.SupportedLanguageCodes[index];
            disp.ApplyLanguage(languageCode, persistSettings: false);
            ApplyLocalizedLabels();
            MarkSettingsEdited();
        }

        private void OnGameLevelDropdownChanged(int index) {
            if (suppressDropdownCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            // Index 0 is level 1, and the result is also clamped to the game's level limits.
            int level = 1 + index;
            level = Mathf.Clamp(level, GameSettings.MinGameLevel, GameSettings.MaxGameLevel);
            disp.MyUserConf.MyGameSettings.CurrentGameLevel = level;
            MarkSettingsEdited();
        }

        /// <summary>
        /// Maps the index through the sign-mode preference list and ignores out-of-range indices.
        /// </summary>
        private void OnNumberRepresentationDropdownChanged(int index) {
            if (suppressDropdownCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            var visible = VisibleNumberRepresentationPreferences();
            if (index < 0 || index >= visible.Count) {
                return;
            }

            disp.MyUserConf.MyGameSettings.NumberRepresentation = visible[index];
            MarkSettingsEdited();
        }

        /// <summary>
        /// Option 0 is yes and option 1 is no, so true selects 0. Missing settings show no.
        /// </summary>
        private void RefreshHighlightDisabledCellsDropdown() {
            if (highlightDisabledCellsDropdown == null) {
                return;
            }
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                highlightDisabledCellsDropdown,
                highlightDisabledCellsDropdownTemplateRt,
                optionCount: 2,
                metrics: dialogMetrics);
            bool current = disp?.MyUserConf?.MyGameSettings?.HighlightDisabledCells ?? false;

            suppressDropdownCallback = true;
            highlightDisabledCellsDropdown.ClearOptions();
            highlightDisabledCellsDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.highlight_disabled_cells.yes")));
            highlightDisabledCellsDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.highlight_disabled_cells.no")));
            highlightDisabledCellsDropdown.SetValueWithoutNotify(current ? 0 : 1);
            highlightDisabledCellsDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Three options in the order value-and-position, position-only, value-only. The selection
        /// is the enum's integer value clamped to 0-2, so this option order has to follow the
        /// TargetingMode values. Missing settings show ValueAndPosition.
        /// </summary>
        private void RefreshRequireTargetNumberDropdown() {
            if (requireTargetNumberDropdown == null) {
                return;
            }
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                requireTargetNumberDropdown,
                requireTargetNumberDropdownTemplateRt,
                optionCount: 3,
                metrics: dialogMetrics);
            TargetingMode current = disp?.MyUserConf?.MyGameSettings?.TargetingMode
                ?? TargetingMode.ValueAndPosition;

            suppressDropdownCallback = true;
            requireTargetNumberDropdown.ClearOptions();
            requireTargetNumberDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.targeting_mode.value_and_position")));
            requireTargetNumberDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.targeting_mode.position_only")));
            requireTargetNumberDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.targeting_mode.value_only")));
            requireTargetNumberDropdown.SetValueWithoutNotify(Mathf.Clamp((int)current, 0, 2));
            requireTargetNumberDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Options allow, disable, error. The selection is the enum's integer value clamped to 0-2,
        /// and missing settings show Disable.
        /// </summary>
        private void RefreshBaselessCellsDropdown() {
            if (baselessCellsDropdown == null) {
                return;
            }
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                baselessCellsDropdown,
                baselessCellsDropdownTemplateRt,
                optionCount: 3,
                metrics: dialogMetrics);
            BaselessCellTreatment current = disp?.MyUserConf?.MyGameSettings?.BaselessCellTreatment
                ?? BaselessCellTreatment.Disable;

            suppressDropdownCallback = true;
            baselessCellsDropdown.ClearOptions();
            baselessCellsDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.baseless_cells.allow")));
            baselessCellsDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.baseless_cells.disable")));
            baselessCellsDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.baseless_cells.error")));
            baselessCellsDropdown.SetValueWithoutNotify(Mathf.Clamp((int)current, 0, 2));
            baselessCellsDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        /// <summary>
        /// Options disable, error. The selection is the enum's integer value clamped to 0-1, and
        /// missing settings show Error.
        /// </summary>
        private void RefreshContradictingCellsDropdown() {
            if (contradictingCellsDropdown == null) {
                return;
            }
            SelleRixUgUiDialogScaffold.ApplyDropdownLayout(
                contradictingCellsDropdown,
                contradictingCellsDropdownTemplateRt,
                optionCount: 2,
                metrics: dialogMetrics);
            ContradictingCellTreatment current = disp?.MyUserConf?.MyGameSettings?.ContradictingCellTreatment
                ?? ContradictingCellTreatment.Error;

            suppressDropdownCallback = true;
            contradictingCellsDropdown.ClearOptions();
            contradictingCellsDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.contradicting_cells.disable")));
            contradictingCellsDropdown.options.Add(new TMP_Dropdown.OptionData(
                HexLocalization.Get("settings.contradicting_cells.error")));
            contradictingCellsDropdown.SetValueWithoutNotify(Mathf.Clamp((int)current, 0, 1));
            contradictingCellsDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        private void SyncDropdownToCurrentHighlightDisabledCells(bool highlight) {
            if (highlightDisabledCellsDropdown == null) {
                return;
            }

            suppressDropdownCallback = true;
            highlightDisabledCellsDropdown.SetValueWithoutNotify(highlight ? 0 : 1);
            highlightDisabledCellsDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        private void SyncDropdownToCurrentRequireTargetNumber(TargetingMode mode) {
            if (requireTargetNumberDropdown == null) {
                return;
            }

            suppressDropdownCallback = true;
            requireTargetNumberDropdown.SetValueWithoutNotify(Mathf.Clamp((int)mode, 0, 2));
            requireTargetNumberDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        private void SyncDropdownToCurrentBaselessCells(BaselessCellTreatment treatment) {
            if (baselessCellsDropdown == null) {
                return;
            }

            suppressDropdownCallback = true;
            baselessCellsDropdown.SetValueWithoutNotify(Mathf.Clamp((int)treatment, 0, 2));
            baselessCellsDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        private void SyncDropdownToCurrentContradictingCells(ContradictingCellTreatment treatment) {
            if (contradictingCellsDropdown == null) {
                return;
            }

            suppressDropdownCallback = true;
            contradictingCellsDropdown.SetValueWithoutNotify(Mathf.Clamp((int)treatment, 0, 1));
            contradictingCellsDropdown.RefreshShownValue();
            suppressDropdownCallback = false;
        }

        private void OnHighlightDisabledCellsDropdownChanged(int index) {
            if (suppressDropdownCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            // Any index other than 1 (no) turns highlighting on.
            disp.MyUserConf.MyGameSettings.HighlightDisabledCells = index != 1;
            MarkSettingsEdited();
        }

        private void OnRequireTargetNumberDropdownChanged(int index) {
            if (suppressDropdownCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            // The index is clamped to 0-2 and cast back to the enum, mirroring the mapping used
            // when the dropdown is filled.
            disp.MyUserConf.MyGameSettings.TargetingMode = (TargetingMode)Mathf.Clamp(index, 0, 2);
            MarkSettingsEdited();
        }

        private void OnBaselessCellsDropdownChanged(int index) {
            if (suppressDropdownCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            disp.MyUserConf.MyGameSettings.BaselessCellTreatment = (BaselessCellTreatment)Mathf.Clamp(index, 0, 2);
            MarkSettingsEdited();
        }

        private void OnContradictingCellsDropdownChanged(int index) {
            if (suppressDropdownCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            // The index is clamped to 0-1 before the cast, matching the two options shown.
            disp.MyUserConf.MyGameSettings.ContradictingCellTreatment =
                (ContradictingCellTreatment)Mathf.Clamp(index, 0, 1);
            MarkSettingsEdited();
        }

        private void OnShareFormatDropdownChanged(int index) {
            if (suppressDropdownCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            // The index is checked against the helper's format list and mapped back with FormatAt.
            if (index < 0 || index >= ShareFormatDropdownHelper.Formats.Length) {
                return;
            }

            disp.MyUserConf.MyGameSettings.ShareFormat = ShareFormatDropdownHelper.FormatAt(index);
            MarkSettingsEdited();
        }

        /// <summary>
        /// Creation callback of the integer fields. It copies all four fields into the live
        /// settings, so a cancel must roll them back, and it refreshes the save button.
        /// </summary>
        private void OnIntegerFieldEnded() {
            if (suppressUiCallback || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            ApplyDraftFromUiToSettings();
            MarkSettingsEdited();
        }

        /// <summary>
        /// Applies the persisted defaults to the live settings and previews them fully (language,
        /// style, widgets, labels and volumes) without saving. The save button then shows whether
        /// the defaults differ from the baseline, and cancel still rolls back.
        /// </summary>
        private void ResetToDefaults() {
            if (disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            disp.MyUserConf.MyGameSettings.ApplyPersistedSettingsDefaults();
            disp.ApplyLanguage(disp.MyUserConf.MyGameSettings.LanguageCode, persistSettings: false);
            SelleRixUiStyleProvider.ApplyFromGameSettings(disp.MyUserConf.MyGameSettings);
            SelleRixUiStyleProvider.ApplyAndRefresh();
            // The sync also coerces the number representation and relocks the finite-set fields
            // for the default number set.
            SyncUiFromGameSettings();
            ApplyLocalizedLabels();
            disp.GameAudioSCR?.ApplyVolumes(
                disp.MyUserConf.MyGameSettings.BackgroundMusicVolumePercent,
                disp.MyUserConf.MyGameSettings.SoundEffectsVolumePercent);
            MarkSettingsEdited();
        }

        private static void SetInputInt(TMP_InputField field, int value) {
            if (field == null) {
                return;
            }
            // Sets the text without raising onValueChanged, so filling the field is not counted as
            // an edit.
            field.SetTextWithoutNotify(value.ToString());
        }

        /// <summary>
        /// Returns the fallback for a missing field, blank text, or text that int.TryParse rejects
        /// after trimming. " 12 " gives 12, while "1.5" or "99999999999", which is too large for an
        /// int, gives the fallback.
        /// </summary>
        private static int ParseInputInt(TMP_InputField field, int fallback) {
            if (field == null || string.IsNullOrWhiteSpace(field.text)) {
                return fallback;
            }
            if (!int.TryParse(field.text.Trim(), out int parsed)) {
                return fallback;
            }
            return parsed;
        }

        /// <summary>
        /// Recomputes the metrics from the minimal Y/X ratio, fits the panel horizontally to the
        /// virtual screen, and reapplies the metrics and dropdown sizing. The screen size is
        /// recorded before the early return so Update does not retry every frame while the panel or
        /// settings are missing.
        /// </summary>
        private void ApplyVirtualScreenLayout() {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;

            if (contentRoot == null || disp?.MyUserConf?.MyGameSettings == null) {
                return;
            }

            float minimalYXRatioPercent = disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent;
            dialogMetrics = DialogLayoutMetrics.Compute(minimalYXRatioPercent);
            // The horizontal bounds span the full 0 to 1 range of the virtual screen for the given
            // ratio.
            VirtualScreenUiLayout.ApplyHorizontalBounds(contentRoot, 0f, 1f, minimalYXRatioPercent);
            if (scrollContent != null) {
                SelleRixUgUiDialogScaffold.ApplyDialogMetrics(scrollContent, dialogMetrics);
            }
            // The dropdown templates are resized with the new metrics.
            RefreshDropdownOptionLabels();
        }
    }
}
