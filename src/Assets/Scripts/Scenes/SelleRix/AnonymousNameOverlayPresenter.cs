/*
 * Shows a full-screen dialog that asks the player for a short anonymous name, registers it with
 * the server, and merges any older locally stored score into the game settings. EnsureBuilt builds
 * the UI once under the given parent, and RunUntilRegistered shows it and yields every frame until
 * the resolved flag is set. The confirm button starts SubmitRoutine on the coroutine host, which
 * validates the name, checks connectivity, calls the register API and may upload the legacy score.
 * The resolved and submitting flags are the state shared between the waiting loop and the submit
 * coroutine.
 */
using System.Collections;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Full-screen anonymous display name assignment (UG UI dialog).</summary>
    public class AnonymousNameOverlayPresenter
    {
        /// <summary>
        /// Container the dialog root is parented under; the root is stretched to fill it.
        /// </summary>
        private readonly RectTransform parent;
        /// <summary>
        /// Source of user configuration, the upper menu controller and the competition refresh
        /// coroutine; BuildUi dereferences it without a null check.
        /// </summary>
        private readonly DispatcherScript disp;
        /// <summary>
        /// Runs SubmitRoutine; if it is null, confirm clicks do nothing.
        /// </summary>
        private readonly MonoBehaviour coroutineHost;

        private GameObject root;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI hintLabel;
        private TextMeshProUGUI errorLabel;
        private TMP_InputField nameInput;
        private Button confirmButton;
        private DialogLayoutMetrics dialogMetrics;
        private SelleRixDialogInputScope inputScope;

        /// <summary>
        /// Set only at the end of a successful SubmitRoutine, which ends the wait loop in
        /// RunUntilRegistered.
        /// </summary>
        private bool resolved;
        /// <summary>
        /// Blocks a second SubmitRoutine while one runs; every exit path of SubmitRoutine clears it
        /// again.
        /// </summary>
        private bool submitting;

        public AnonymousNameOverlayPresenter(RectTransform parent, DispatcherScript dispatcher, MonoBehaviour coroutineHost)
        {
            this.parent = parent;
            this.disp = dispatcher;
            this.coroutineHost = coroutineHost;
        }

        /// <summary>
        /// A non-null root means the hierarchy already exists, so repeated calls build nothing new.
        /// </summary>
        public void EnsureBuilt()
        {
            if (this.root != null)
            {
                return;
            }

            this.root = this.BuildUi(this.parent);
        }

        /// <summary>
        /// Each widget is null-checked, so this can run before the UI is built; the confirm text is
        /// the first TextMeshProUGUI found under the button.
        /// </summary>
        public void RefreshLocalizedLabels()
        {
            if (this.titleLabel != null)
            {
                this.titleLabel.text = HexLocalization.Get("anonymous_name.title");
            }

            if (this.hintLabel != null)
            {
                this.hintLabel.text = HexLocalization.Get("anonymous_name.hint");
            }

            if (this.confirmButton != null)
            {
                TextMeshProUGUI confirmLabel = this.confirmButton.GetComponentInChildren<TextMeshProUGUI>();
                if (confirmLabel != null)
                {
                    confirmLabel.text = HexLocalization.Get("anonymous_name.confirm");
                }
            }
        }

        /// <summary>
        /// Meant to be yielded from a coroutine; it returns only after a successful registration,
        /// because the cancel action does nothing.
        /// </summary>
        public IEnumerator RunUntilRegistered()
        {
            this.EnsureBuilt();

            this.resolved = false;
            this.submitting = false;

            this.dialogMetrics = DialogLayoutMetrics.Compute(this.disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent);
            this.RefreshLocalizedLabels();

            if (this.errorLabel != null)
            {
                this.errorLabel.text = string.Empty;
            }

            if (this.nameInput != null)
            {
                // Pre-fills the field with the current short name, or leaves it empty if there is
                // none.
                string preset = AnonymousUserService.ShortName;
                this.nameInput.text = string.IsNullOrEmpty(preset) ? string.Empty : preset;
                this.nameInput.characterLimit = 20;
            }

            this.root.SetActive(true);
            // Activates the input scope and focuses the name field, so typing goes straight into
            // it.
            this.inputScope?.Activate();
            this.inputScope?.SetFirstFocus(this.nameInput);

            // Polls once per frame; SubmitRoutine, running on another coroutine, ends the loop by
            // setting resolved.
            while (!this.resolved)
            {
                yield return null;
            }

            this.root.SetActive(false);
            this.inputScope?.Deactivate();
        }

        /// <summary>
        /// Clicks made while a submission is running are ignored.
        /// </summary>
        private void OnConfirmClicked()
        {
            if (this.submitting || this.coroutineHost == null)
            {
                return;
            }

            this.coroutineHost.StartCoroutine(this.SubmitRoutine());
        }

        private IEnumerator SubmitRoutine()
        {
            // Set before the first yield, so a second click in the same frame is rejected.
            this.submitting = true;
            if (this.errorLabel != null)
            {
                this.errorLabel.text = string.Empty;
            }

            string shortName = this.nameInput != null ? this.nameInput.text : string.Empty;
            string validationKey;
            // On failure, validationKey is a localization key that is shown directly as the error
            // text.
            if (!AnonymousUserService.TryValidateShortName(shortName, out validationKey))
            {
                if (this.errorLabel != null)
                {
                    this.errorLabel.text = HexLocalization.Get(validationKey);
                }

                this.submitting = false;
                yield break;
            }

            // These early exits come before the button is disabled, so the user can retry at once.
            if (!GServerConnectivityService.IsOnline)
            {
                if (this.errorLabel != null)
                {
                    this.errorLabel.text = HexLocalization.Get("anonymous_name.error_offline");
                }

                this.submitting = false;
                yield break;
            }

            if (this.confirmButton != null)
            {
                this.confirmButton.interactable = false;
            }

            // The same installation id identifies the device for both the register call and the
            // score call.
            string installationId = AnonymousUserService.EnsureInstallationId();
            ApiResult result = null;
            ApiAnonymousUserResponse profile = null;

            // The callback writes into these locals; if it never runs, result stays null and the
            // attempt counts as failed.
            yield return AnonymousUserApi.Register(installationId, shortName, (r, p) =>
            {
                result = r;
                profile = p;
            });

            if (result == null || !result.Success || profile == null)
            {
                if (this.errorLabel != null)
                {
                    this.errorLabel.text = HexLocalization.Get("anonymous_name.error_register");
                }

                if (this.confirmButton != null)
                {
                    this.confirmButton.interactable = true;
                }

                this.submitting = false;
                yield break;
            }

            // Stores the names the server returned, then refreshes the upper menu so it shows
            // them.
            AnonymousUserService.ApplyRegistration(profile.short_name, profile.long_name);
            this.disp?.UpperMenuControllerSCR?.RefreshLevelInfo();

            // Example: server total 120 and legacy 300 uploads 300 and keeps the server's reply,
            // or 300 if the upload fails. Legacy 50 skips the upload and keeps 120. The key is
            // already deleted either way.
            long legacyScore = ReadAndClearLegacyLocalScore();
            // A negative server total is treated as zero before the comparison.
            long resolvedScore = profile.total_score < 0L ? 0L : profile.total_score;
            if (legacyScore > resolvedScore)
            {
                ApiResult scoreResult = null;
                ApiAnonymousUserResponse scored = null;
                yield return AnonymousUserApi.PutScore(installationId, legacyScore, (r, p) =>
                {
                    scoreResult = r;
                    scored = p;
                });
                if (scoreResult != null && scoreResult.Success && scored != null)
                {
                    resolvedScore = scored.total_score;
                }
                else
                {
                    resolvedScore = legacyScore;
                }
            }

            if (this.disp?.MyUserConf?.MyGameSettings != null)
            {
                // Stores the clamped total, then clears the separate local total-score key kept by
                // the user config.
                this.disp.MyUserConf.MyGameSettings.TotalScore = resolvedScore < 0L ? 0L : resolvedScore;
                this.disp.MyUserConf.ClearLocalTotalScoreKey();
            }

            if (this.confirmButton != null)
            {
                this.confirmButton.interactable = true;
            }

            this.submitting = false;
            // Set last, after the settings are written, so the waiting loop hides the dialog on
            // the next frame.
            this.resolved = true;

            if (this.disp != null)
            {
                // The competition UI refresh runs on the dispatcher, not on the coroutine host.
                this.disp.StartCoroutine(this.disp.RefreshCompetitionUiRoutine());
            }
        }

        /// <summary>Reads and removes the legacy local score; returns it or 0.</summary>
        private static long ReadAndClearLegacyLocalScore()
        {
            // A missing key, text that does not parse, or a value of zero or less all give 0.
            // Example: a stored "-5" gives 0, and the key is still deleted.
            if (!PlayerPrefs.HasKey("TOTAL_SCORE"))
            {
                return 0L;
            }

            string raw = PlayerPrefs.GetString("TOTAL_SCORE", "0");
            PlayerPrefs.DeleteKey("TOTAL_SCORE");
            PlayerPrefs.Save();

            long parsed;
            if (!long.TryParse(raw, out parsed))
            {
                return 0L;
            }

            return parsed > 0L ? parsed : 0L;
        }

        /// <summary>
        /// The VerticalLayoutGroup stacks children in creation order: title, hint, input row, error
        /// text, then button. If the user config or its settings are null, the metrics fall back to
        /// standard settings.
        /// </summary>
        private GameObject BuildUi(RectTransform parentRt)
        {
            this.dialogMetrics = DialogLayoutMetrics.Compute(
                this.disp.MyUserConf?.MyGameSettings?.MinimalYXRatioPercent
                ?? Assets.Scripts.Conf.GameSettings.Standard().MinimalYXRatioPercent);

            GameObject rootObj = new GameObject("AnonymousNameRoot", typeof(RectTransform));
            RectTransform rootRt = rootObj.GetComponent<RectTransform>();
            rootRt.SetParent(parentRt, false);
            StretchFullScreen(rootRt);

            this.inputScope = SelleRixDialogInputScope.Attach(rootRt);
            // Registers an empty cancel action, so a cancel input does nothing in this dialog.
            this.inputScope.SetCancelAction(() => { });

            Image background = rootObj.AddComponent<Image>();
            SelleRixUgUiStyles.ApplySolidFill(background, SelleRixUiTheme.PanelBackground);
            // The background takes raycasts, so clicks cannot reach UI behind the dialog.
            background.raycastTarget = true;

            VerticalLayoutGroup layout = rootObj.AddComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(
                Mathf.RoundToInt(this.dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(this.dialogMetrics.PanelPaddingHorizontal),
                Mathf.RoundToInt(this.dialogMetrics.PanelPaddingTop),
                Mathf.RoundToInt(this.dialogMetrics.PanelPaddingBottom));
            layout.spacing = this.dialogMetrics.Spacing;
            layout.childAlignment = TextAnchor.UpperCenter;
            // Children stretch to the full width; heights come from each LayoutElement's minHeight
            // and are not expanded.
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;

            GameObject titleObj = new GameObject("Title", typeof(RectTransform));
            titleObj.transform.SetParent(rootObj.transform, false);
            LayoutElement titleLayout = titleObj.AddComponent<LayoutElement>();
            titleLayout.minHeight = this.dialogMetrics.TitleRowHeight;
            this.titleLabel = titleObj.AddComponent<TextMeshProUGUI>();
            this.titleLabel.fontSize = this.dialogMetrics.TitleFontSize;
            this.titleLabel.fontStyle = FontStyles.Bold;
            this.titleLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.ApplyTitleLabel(this.titleLabel);

            GameObject hintObj = new GameObject("Hint", typeof(RectTransform));
            hintObj.transform.SetParent(rootObj.transform, false);
            LayoutElement hintLayout = hintObj.AddComponent<LayoutElement>();
            // Gives the hint two label rows of space so wrapped text fits.
            hintLayout.minHeight = this.dialogMetrics.LabelRowHeight * 2f;
            this.hintLabel = hintObj.AddComponent<TextMeshProUGUI>();
            this.hintLabel.fontSize = this.dialogMetrics.BodyFontSize;
            this.hintLabel.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.SetWordWrapping(this.hintLabel, true);
            SelleRixUgUiStyles.ApplyBodyLabel(this.hintLabel);

            this.nameInput = SelleRixUgUiDialogScaffold.CreateTextFieldRow(rootObj.transform, "AnonymousNameInput", this.dialogMetrics, inputScope);
            // Limited to 20 characters here, and the limit is set again each time
            // RunUntilRegistered runs.
            this.nameInput.characterLimit = 20;

            GameObject errorObj = new GameObject("Error", typeof(RectTransform));
            errorObj.transform.SetParent(rootObj.transform, false);
            LayoutElement errorLayout = errorObj.AddComponent<LayoutElement>();
            errorLayout.minHeight = this.dialogMetrics.LabelRowHeight;
            this.errorLabel = errorObj.AddComponent<TextMeshProUGUI>();
            this.errorLabel.fontSize = this.dialogMetrics.BodyFontSize;
            this.errorLabel.alignment = TextAlignmentOptions.Center;
            // Error text is drawn in red and starts empty until a submission fails.
            this.errorLabel.color = new Color(0.85f, 0.2f, 0.2f, 1f);
            SelleRixUgUiStyles.SetWordWrapping(this.errorLabel, true);

            this.confirmButton = SelleRixUgUiDialogScaffold.CreateActionButton(
                rootObj.transform,
                "ConfirmAnonymousName",
                HexLocalization.Get("anonymous_name.confirm"),
                this.OnConfirmClicked,
                this.dialogMetrics,
                this.inputScope);

            // Starts hidden; RunUntilRegistered shows it and hides it again once registration
            // succeeds.
            rootObj.SetActive(false);
            return rootObj;
        }

        /// <summary>
        /// Anchors from 0 to 1 with zero offsets make the rect fill its parent exactly.
        /// </summary>
        private static void StretchFullScreen(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.localScale = Vector3.one;
        }
    }
}
