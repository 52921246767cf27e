/*
 * Builds an account dialog in code and runs it: login, register, email verification, a profile
 * view, a change-name panel and a yes/no confirm overlay. BuildUiIfNeeded creates every panel once
 * under an overlay canvas. Button clicks start coroutines that send JSON to the game server and
 * wait for callbacks to fill in local results. The results then update AuthSession, the local user
 * config and the visible panel. A shared busy flag stops a second request from starting while one
 * is running, and the status line is stored as a key plus an optional detail so it can be
 * translated again later. Init must supply disp before the first build, because building reads
 * disp's game settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;
using Assets.Scripts.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Assets.Scripts.Scenes.SelleRix
{
    public class LoginProfileControllerScript : MonoBehaviour
    {
        /// <summary>
        /// Name of the panel root created under the canvas. The scroll area, the confirm overlay
        /// and the horizontal layout bounds all attach to this root.
        /// </summary>
        private const string ContentRootName = "VirtualScreenLoginContent";

        private DispatcherScript disp;
        private Canvas canvas;
        private RectTransform contentRoot;
        private RectTransform scrollContent;
        private TextMeshProUGUI titleLabel;
        private TextMeshProUGUI statusLabel;
        private GameObject loggedInPanel;
        private Button backToGameButton;

        private GameObject loginForm;
        private GameObject registerForm;
        private GameObject verifyForm;
        private GameObject changeNamePanel;

        private TMP_InputField loginField;
        private TMP_InputField loginPasswordField;
        private Toggle stayLoggedInToggle;
        private TMP_InputField registerUsernameField;
        private TMP_InputField registerEmailField;
        private TMP_InputField registerPasswordField;
        private TMP_InputField registerConfirmPasswordField;
        private Toggle importLocalToggle;
        private Toggle ageConfirmToggle;
        private TMP_InputField verifyTokenField;
        private TMP_InputField resendEmailField;
        private TMP_InputField changeNameShortField;
        private TMP_InputField changeNameUsernameField;
        private TMP_InputField changeNameEmailField;

        private TextMeshProUGUI profileUsernameLabel;
        private TextMeshProUGUI profileEmailLabel;
        private TextMeshProUGUI profilePendingEmailLabel;
        private TextMeshProUGUI changeNameAnonHintLabel;
        private TextMeshProUGUI changeNameLongNameLabel;
        private GameObject changeNameAnonSection;
        private GameObject changeNameRegisteredSection;

        /// <summary>
        /// Set only at the end of BuildUiIfNeeded. Init and OnEnable both call the builder, and
        /// this flag keeps the hierarchy from being created twice.
        /// </summary>
        private bool uiBuilt;
        /// <summary>
        /// Set to true while a server coroutine runs. Each click handler returns early while it is
        /// set, so a double click cannot send two requests. Each coroutine clears it on its exit
        /// paths after setting it.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Screen size from the last layout pass. Update compares against it so the dialog is laid
        /// out again only when the resolution changes.
        /// </summary>
        private int lastScreenWidth;
        private int lastScreenHeight;
        /// <summary>
        /// Sizes for rows, fonts and fields. Every Create helper reads it, so it must be computed
        /// before the first row is built. ApplyVirtualScreenLayout recomputes it.
        /// </summary>
        private DialogLayoutMetrics dialogMetrics;
        /// <summary>
        /// Focus and cancel scope for the main dialog. Its cancel action is BackToGame, it is
        /// activated in OnEnable and deactivated in OnDisable.
        /// </summary>
        private SelleRixDialogInputScope inputScope;

        private TextMeshProUGUI importLocalToggleLabel;
        private TextMeshProUGUI ageConfirmToggleLabel;
        private TextMeshProUGUI stayLoggedInToggleLabel;
        private Button loginButton;
        private Button registerButton;
        private Button verifyButton;
        private Button resendButton;
        private Button logoutButton;
        private Button deleteAccountButton;
        private Button changeNameFromLoginButton;
        private Button changeNameFromProfileButton;
        private Button changeNameSubmitButton;
        private GameObject confirmOverlay;
        private TextMeshProUGUI confirmLabel;
        /// <summary>
        /// A separate scope for the confirm overlay, so keyboard focus and cancel go to the Yes/No
        /// buttons while the overlay is open. Cancel there closes only the overlay.
        /// </summary>
        private SelleRixDialogInputScope confirmInputScope;
        private Button confirmNoButton;
        private Button confirmYesButton;
        /// <summary>
        /// Callback stored by ShowConfirmDialog. OnConfirmYes reads it and runs it, and
        /// HideConfirmDialog sets it back to null, so each confirmation can run at most once.
        /// </summary>
        private Action pendingConfirmAction;

        /// <summary>
        /// One entry per input row, holding its label and hint keys, so ApplyLocalizedLabels can
        /// rewrite the label, hint and placeholder after a language change.
        /// </summary>
        private readonly List<LocalizedInput> localizedInputs = new List<LocalizedInput>();
        /// <summary>
        /// CreateButton adds every button here. BuildUiIfNeeded reads the last entry right after a
        /// CreateButton call to keep references to specific buttons, so the order of these steps
        /// matters.
        /// </summary>
        private readonly List<LocalizedButton> localizedButtons = new List<LocalizedButton>();
        /// <summary>
        /// One control per password field. ResetPasswordField searches this list to return a
        /// field's show/hide state to hidden.
        /// </summary>
        private readonly List<PasswordVisibilityControl> passwordVisibilityControls
            = new List<PasswordVisibilityControl>();

        /// <summary>
        /// The status is kept as a key, not as final text, so RefreshStatusLabel can render it
        /// again in the current language. A null or empty key clears the label.
        /// </summary>
        private string currentStatusKey;
        /// <summary>
        /// A null detail makes RefreshStatusLabel look up the key with Get. Any non-null value,
        /// even an empty string, is passed as "detail" to Format instead.
        /// </summary>
        private string currentStatusDetail;

        /// <summary>
        /// Stores the dispatcher before building. The build reads disp.MyUserConf for layout
        /// metrics, so this has to run before the first OnEnable that reaches BuildUiIfNeeded.
        /// </summary>
        public void Init(DispatcherScript disp)
        {
            this.disp = disp;
            BuildUiIfNeeded();
        }

        /// <summary>
        /// Called from outside when the server's online state changes. Only whether buttons can be
        /// clicked changes; the visible panel and the status line stay as they are.
        /// </summary>
        public void OnConnectivityChanged()
        {
            RefreshAuthAvailability();
        }

        /// <summary>
        /// Runs each time the dialog opens. Logged-out users get empty login fields, so text typed
        /// on an earlier visit does not reappear. Then labels are translated, the panel is chosen,
        /// the layout is recomputed for the current screen, and the input scope takes focus.
        /// </summary>
        public void OnEnable()
        {
            disp?.GameAudioSCR?.StopSfx();
            BuildUiIfNeeded();
            if (!AuthSession.Instance.IsLoggedIn)
            {
                ClearLoginFormFields();
            }
            ApplyLocalizedLabels();
            RefreshView();
            ApplyVirtualScreenLayout();
            inputScope?.Activate();
        }

        /// <summary>
        /// Closes any open confirmation and releases focus. Busy is reset because Unity stops this
        /// behaviour's coroutines when its object is deactivated, as BackToGame does. A request cut
        /// off mid-wait would otherwise leave busy set and block every later click.
        /// </summary>
        private void OnDisable()
        {
            HideConfirmDialog();
            inputScope?.Deactivate();
            busy = false;
        }

        /// <summary>
        /// Polled every frame. When the screen size is unchanged, two integer comparisons are all
        /// the work done.
        /// </summary>
        private void Update()
        {
            if (Screen.width == lastScreenWidth && Screen.height == lastScreenHeight)
            {
                return;
            }
            ApplyVirtualScreenLayout();
        }

        /// <summary>
        /// Rewrites every visible string from its localization key: the title, status, input
        /// labels, hints, placeholders, toggle texts, the change-name long-name label, the password
        /// show/hide texts and all button labels. It ends with RefreshView because the profile
        /// labels are built with Format and must be rebuilt in the new language.
        /// </summary>
        public void ApplyLocalizedLabels()
        {
            if (titleLabel != null)
                titleLabel.text = HexLocalization.Get("auth.title");
            RefreshStatusLabel();

            foreach (LocalizedInput li in localizedInputs)
            {
                string labelText = HexLocalization.Get(li.LabelKey);
                if (li.Label != null)
                    li.Label.text = labelText;
                if (li.Hint != null)
                {
                    // A row without a hint key gets empty hint text, and the next line also hides
                    // the hint object so it takes up no layout space.
                    li.Hint.text = string.IsNullOrEmpty(li.HintKey)
                        ? string.Empty
                        : HexLocalization.Get(li.HintKey);
                    li.Hint.gameObject.SetActive(!string.IsNullOrEmpty(li.HintKey));
                }
                // The placeholder reuses the label's text, so an empty field shows its own field
                // name.
                if (li.Input != null && li.Input.placeholder is TextMeshProUGUI ph)
                    ph.text = labelText;
            }

            if (importLocalToggleLabel != null)
                importLocalToggleLabel.text = HexLocalization.Get("auth.import_local");
            if (stayLoggedInToggleLabel != null)
                stayLoggedInToggleLabel.text = HexLocalization.Get("auth.stay_logged_in");
            if (ageConfirmToggleLabel != null)
                ageConfirmToggleLabel.text = HexLocalization.Get("auth.confirm_age_16");
            if (changeNameAnonHintLabel != null)
                changeNameAnonHintLabel.text = HexLocalization.Get("auth.change_name_anon_hint");
            RefreshChangeNameLongNameLabel();

            foreach (PasswordVisibilityControl ctrl in passwordVisibilityControls)
            {
                RefreshPasswordVisibilityLabel(ctrl);
            }

            foreach (LocalizedButton lb in localizedButtons)
            {
                if (lb.Button != null)
                    SetButtonLabel(lb.Button, HexLocalization.Get(lb.LabelKey));
            }
            // The confirm buttons are not in localizedButtons because BuildConfirmOverlay creates
            // them through the scaffold directly, so they are relabelled here.
            if (confirmNoButton != null)
                SetButtonLabel(confirmNoButton, HexLocalization.Get("panel.no"));
            if (confirmYesButton != null)
                SetButtonLabel(confirmYesButton, HexLocalization.Get("panel.yes"));
            RefreshView();
        }

        /// <summary>
        /// Writes to the first TextMeshProUGUI found under the button, which for scaffold-made
        /// buttons is taken to be the caption. A button without such a child is left unchanged.
        /// </summary>
        private static void SetButtonLabel(Button button, string text)
        {
            if (button == null)
            {
                return;
            }
            TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>();
            if (label != null)
            {
                label.text = text;
            }
        }

        /// <summary>
        /// Makes the game controller object active and deactivates this dialog, the menu and the
        /// settings objects. Deactivating this object triggers OnDisable. Does nothing before Init
        /// has set disp.
        /// </summary>
        public void BackToGame()
        {
            if (disp == null)
            {
                return;
            }
            disp.GameControllerGO.SetActive(true);
            disp.LoginProfileControllerGO.SetActive(false);
            disp.MenuControllerGO.SetActive(false);
            disp.SettingsControllerGO.SetActive(false);
        }

        /// <summary>
        /// Chooses the panel from the login state. The profile panel is shown only when the user is
        /// logged in and neither the change-name panel nor the verify form is open; in that case
        /// the login, register and change-name panels are forced off. For example, a logged-in user
        /// verifying an email change keeps the verify form, because verifyVisible is true.
        /// </summary>
        private void RefreshView()
        {
            bool loggedIn = AuthSession.Instance.IsLoggedIn;
            bool changeNameVisible = changeNamePanel != null && changeNamePanel.activeSelf;
            bool verifyVisible = verifyForm != null && verifyForm.activeSelf;

            if (loggedInPanel != null)
                loggedInPanel.SetActive(loggedIn && !changeNameVisible && !verifyVisible);
            if (loggedIn && !changeNameVisible && !verifyVisible)
            {
                if (loginForm != null)
                    loginForm.SetActive(false);
                if (registerForm != null)
                    registerForm.SetActive(false);
                if (changeNamePanel != null)
                    changeNamePanel.SetActive(false);
            }

            // Profile text comes from AuthSession.CurrentUser. A null profile gives empty username
            // and email values, not an exception.
            if (loggedIn && profileUsernameLabel != null)
            {
                ApiUserProfileResponse profile = AuthSession.Instance.CurrentUser;
                profileUsernameLabel.text = HexLocalization.Format(
                    "auth.profile_username",
                    "username", profile?.username ?? string.Empty);
                profileEmailLabel.text = HexLocalization.Format(
                    "auth.profile_email",
                    "email", profile?.email ?? string.Empty);
                if (profilePendingEmailLabel != null)
                {
                    // The pending-email line is shown only while the server profile reports an
                    // unconfirmed new address.
                    bool hasPending = !string.IsNullOrEmpty(profile != null ? profile.pending_email : null);
                    profilePendingEmailLabel.gameObject.SetActive(hasPending);
                    if (hasPending)
                    {
                        profilePendingEmailLabel.text = HexLocalization.Format(
                            "auth.pending_email", "email", profile.pending_email);
                    }
                }
            }

            if (changeNameFromLoginButton != null)
            {
                // The change-name shortcut on the login form appears only for a logged-out player
                // with an active anonymous identity while the login form itself is showing.
                bool showForLogin = !loggedIn
                    && !changeNameVisible
                    && AnonymousUserService.IsAnonymousActive()
                    && loginForm != null
                    && loginForm.activeSelf;
                changeNameFromLoginButton.gameObject.SetActive(showForLogin);
            }

            RefreshAuthAvailability();
        }

        /// <summary>
        /// Enables server-bound buttons only when online. Register also needs the age box ticked.
        /// For example, online with the box unticked enables every button except register, and
        /// offline disables all of them. Buttons not yet built are skipped by
        /// SetButtonInteractable.
        /// </summary>
        private void RefreshAuthAvailability()
        {
            bool online = GServerConnectivityService.IsOnline;
            bool ageOk = ageConfirmToggle != null && ageConfirmToggle.isOn;

            SetButtonInteractable(loginButton, online);
            SetButtonInteractable(registerButton, online && ageOk);
            SetButtonInteractable(verifyButton, online);
            SetButtonInteractable(resendButton, online);
            SetButtonInteractable(logoutButton, online);
            SetButtonInteractable(deleteAccountButton, online);
            SetButtonInteractable(changeNameFromLoginButton, online);
            SetButtonInteractable(changeNameFromProfileButton, online);
            SetButtonInteractable(changeNameSubmitButton, online);
        }

        private static void SetButtonInteractable(Button button, bool interactable)
        {
            if (button != null)
            {
                button.interactable = interactable;
            }
        }

        /// <summary>
        /// Each server coroutine calls this first, before setting busy. An offline click therefore
        /// only shows the offline status and leaves busy false.
        /// </summary>
        private bool TryBlockAuthWhenOffline()
        {
            if (GServerConnectivityService.IsOnline)
            {
                return false;
            }
            ShowStatus("auth.error_offline");
            return true;
        }

        /// <summary>
        /// Only the first argument is kept as the detail. For example,
        /// ShowStatus("auth.status_working") stores a null detail and is later looked up with Get.
        /// A single null element is stored as "" and still goes through Format.
        /// </summary>
        private void ShowStatus(string key, params object[] args)
        {
            currentStatusKey = key;
            currentStatusDetail =
                args == null || args.Length == 0 ? null : args[0]?.ToString() ?? "";
            RefreshStatusLabel();
        }

        /// <summary>
        /// Empty key gives an empty label. Otherwise Format fills the "detail" placeholder when a
        /// detail is stored, and plain Get is used when it is not.
        /// </summary>
        private void RefreshStatusLabel()
        {
            if (statusLabel == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(currentStatusKey))
            {
                statusLabel.text = "";
                return;
            }
            if (currentStatusDetail != null)
            {
                statusLabel.text = HexLocalization.Format(
                    currentStatusKey, "detail", currentStatusDetail);
            }
            else
            {
                statusLabel.text = HexLocalization.Get(currentStatusKey);
            }
        }

        /// <summary>
        /// Two exact server messages about short passwords and short usernames are mapped to their
        /// own localized keys. Any other text, and an empty string when result is null, is shown as
        /// the detail of the generic register-failed message.
        /// </summary>
        private void ShowRegisterFailure(ApiResult result)
        {
            string detail = result != null ? result.ErrorDetail ?? "" : "";
            if (detail == "Password must be at least 8 characters.")
            {
                ShowStatus("auth.error_password_too_short");
                return;
            }
            if (detail == "Username must be at least 3 characters.")
            {
                ShowStatus("auth.error_username_too_short");
                return;
            }
            ShowStatus("auth.error_register_failed", detail);
        }

        /// <summary>
        /// Clears the credentials and shows only the login form. The closing ApplyLocalizedLabels
        /// runs RefreshView, so a user who is still logged in sees the profile panel instead,
        /// because verify and change-name were just closed.
        /// </summary>
        private void ShowLoginForm()
        {
            ClearLoginFormFields();
            loginForm.SetActive(true);
            registerForm.SetActive(false);
            verifyForm.SetActive(false);
            if (changeNamePanel != null)
                changeNamePanel.SetActive(false);
            ApplyLocalizedLabels();
        }

        /// <summary>
        /// SetTextWithoutNotify changes the text without firing the input's change listeners. The
        /// stay-logged-in box is unticked so the next login does not save credentials unless the
        /// user ticks it again.
        /// </summary>
        private void ClearLoginFormFields()
        {
            if (loginField != null)
            {
                loginField.SetTextWithoutNotify(string.Empty);
            }

            ResetPasswordField(loginPasswordField);
            if (stayLoggedInToggle != null)
            {
                stayLoggedInToggle.isOn = false;
            }
        }

        /// <summary>
        /// Puts a password field back to hidden and empty. The matching visibility control is found
        /// by reference so its button reads "show" again. The content type goes back to Password,
        /// and ForceLabelUpdate redraws the masked text at once.
        /// </summary>
        private void ResetPasswordField(TMP_InputField input)
        {
            if (input == null)
            {
                return;
            }
            foreach (PasswordVisibilityControl ctrl in passwordVisibilityControls)
            {
                if (ctrl.Input != input)
                    continue;
                ctrl.IsVisible = false;
                RefreshPasswordVisibilityLabel(ctrl);
                break;
            }
            input.contentType = TMP_InputField.ContentType.Password;
            input.SetTextWithoutNotify(string.Empty);
            input.ForceLabelUpdate();
        }

        /// <summary>
        /// Both boxes are unticked each time the form opens, so age confirmation and the import
        /// choice must be made again. Availability is refreshed afterwards because the register
        /// button depends on the age box.
        /// </summary>
        private void ShowRegisterForm()
        {
            loginForm.SetActive(false);
            registerForm.SetActive(true);
            verifyForm.SetActive(false);
            if (changeNamePanel != null)
                changeNamePanel.SetActive(false);
            if (ageConfirmToggle != null)
                ageConfirmToggle.isOn = false;
            if (importLocalToggle != null)
                importLocalToggle.isOn = false;
            RefreshAuthAvailability();
        }

        /// <summary>
        /// The profile panel is hidden as well. RefreshView checks verifyForm.activeSelf, so a
        /// logged-in user stays on this form until it is closed.
        /// </summary>
        private void ShowVerifyForm()
        {
            loginForm.SetActive(false);
            registerForm.SetActive(false);
            verifyForm.SetActive(true);
            if (changeNamePanel != null)
                changeNamePanel.SetActive(false);
            if (loggedInPanel != null)
                loggedInPanel.SetActive(false);
        }

        /// <summary>
        /// Logged-in users came here to confirm an email change, so closing the form lets
        /// RefreshView show the profile again. Logged-out users return to the login form.
        /// </summary>
        private void BackFromVerifyForm()
        {
            if (AuthSession.Instance.IsLoggedIn)
            {
                if (verifyForm != null)
                    verifyForm.SetActive(false);
                RefreshView();
                return;
            }
            ShowLoginForm();
        }

        /// <summary>
        /// Needs either a logged-in account or an active anonymous identity; otherwise the call
        /// does nothing. Anonymous players edit only a short name. Registered users edit a username
        /// and email, pre-filled from the current profile. Focus moves to the first field of
        /// whichever section is shown.
        /// </summary>
        private void ShowChangeNameForm()
        {
            bool registered = AuthSession.Instance.IsLoggedIn;
            if (!registered && !AnonymousUserService.IsAnonymousActive())
                return;

            loginForm.SetActive(false);
            registerForm.SetActive(false);
            verifyForm.SetActive(false);
            if (loggedInPanel != null)
                loggedInPanel.SetActive(false);
            changeNamePanel.SetActive(true);

            bool showAnon = !registered;
            if (changeNameAnonSection != null)
                changeNameAnonSection.SetActive(showAnon);
            if (changeNameRegisteredSection != null)
                changeNameRegisteredSection.SetActive(!showAnon);

            if (showAnon)
            {
                if (changeNameShortField != null)
                {
                    changeNameShortField.SetTextWithoutNotify(
                        AnonymousUserService.ShortName ?? "");
                }
                RefreshChangeNameLongNameLabel();
                inputScope?.SetFirstFocus(changeNameShortField);
            }
            else
            {
                ApiUserProfileResponse profile = AuthSession.Instance.CurrentUser;
                if (changeNameUsernameField != null)
                {
                    changeNameUsernameField.SetTextWithoutNotify(
                        profile?.username ?? "");
                }
                if (changeNameEmailField != null)
                {
                    changeNameEmailField.SetTextWithoutNotify(
                        profile?.email ?? "");
                }
                inputScope?.SetFirstFocus(changeNameUsernameField);
            }
            RefreshAuthAvailability();
        }

        /// <summary>
        /// Shows the server-assigned long name through a format key, or nothing when no long name
        /// is stored yet.
        /// </summary>
        private void RefreshChangeNameLongNameLabel()
        {
            if (changeNameLongNameLabel == null)
            {
                return;
            }
            string longName = AnonymousUserService.LongName;
            changeNameLongNameLabel.text = string.IsNullOrEmpty(longName)
                ? ""
                : HexLocalization.Format("auth.change_name_long", "long_name", longName);
        }

        /// <summary>
        /// Mirrors BackFromVerifyForm: logged-in users return to the profile panel through
        /// RefreshView, and everyone else returns to the login form.
        /// </summary>
        private void BackFromChangeNameForm()
        {
            if (AuthSession.Instance.IsLoggedIn)
            {
                if (changeNamePanel != null)
                    changeNamePanel.SetActive(false);
                RefreshView();
                return;
            }
            ShowLoginForm();
        }

        private void OnChangeNameClicked()
        {
            ShowChangeNameForm();
        }

        /// <summary>
        /// Which coroutine runs depends only on the login state, matching the section that
        /// ShowChangeNameForm displayed.
        /// </summary>
        private void OnChangeNameSubmitClicked()
        {
            if (busy)
            {
                return;
            }
            if (AuthSession.Instance.IsLoggedIn)
            {
                StartCoroutine(ChangeRegisteredProfileCoroutine());
            }
            else
            {
                StartCoroutine(ChangeAnonymousNameCoroutine());
            }
        }

        /// <summary>
        /// Registers the typed short name for this installation and stores the names the server
        /// returns. Local validation happens before busy is set, so a rejected name leaves the
        /// dialog usable.
        /// </summary>
        private IEnumerator ChangeAnonymousNameCoroutine()
        {
            if (TryBlockAuthWhenOffline())
                yield break;

            string shortName = changeNameShortField != null
                ? changeNameShortField.text
                : "";
            if (!AnonymousUserService.TryValidateShortName(shortName, out string shortNameError))
            {
                // The validation error returned by AnonymousUserService is used directly as a
                // localization key.
                ShowStatus(shortNameError);
                yield break;
            }

            busy = true;
            ShowStatus("auth.status_working");

            string installationId = AnonymousUserService.EnsureInstallationId();
            ApiResult result = null;
            ApiAnonymousUserResponse profile = null;
            yield return AnonymousUserApi.Register(installationId, shortName,
                (ApiResult r, ApiAnonymousUserResponse p) => { result = r; profile = p; });

            // Success needs a non-null result with Success set and a profile object; anything else
            // shows the server's detail, or an empty one.
            if (result == null || !result.Success || profile == null)
            {
                ShowStatus("auth.error_change_name_failed", result?.ErrorDetail ?? "");
                busy = false;
                yield break;
            }

            // The server's short and long names are stored, not the typed text, so any change the
            // server made to the name is what the player sees.
            AnonymousUserService.ApplyRegistration(profile.short_name, profile.long_name);
            RefreshChangeNameLongNameLabel();
            disp?.UpperMenuControllerSCR?.RefreshLevelInfo();
            ShowStatus("auth.status_name_changed", profile.long_name);
            busy = false;
        }

        /// <summary>
        /// Sends the edited username and email to the server. Both are trimmed first. A username
        /// shorter than 3 characters is rejected locally, the same limit named in the register
        /// error text. An empty email shows the generic failure with no detail.
        /// </summary>
        private IEnumerator ChangeRegisteredProfileCoroutine()
        {
            if (TryBlockAuthWhenOffline())
                yield break;

            string username = changeNameUsernameField != null
                ? changeNameUsernameField.text.Trim() : "";
            string email = changeNameEmailField != null
                ? changeNameEmailField.text.Trim() : "";

            if (username.Length < 3)
            {
                ShowStatus("auth.error_username_too_short");
                yield break;
            }
            if (string.IsNullOrEmpty(email))
            {
                ShowStatus("auth.error_change_name_failed", "");
                yield break;
            }

            busy = true;
            ShowStatus("auth.status_working");
            ApiUpdateProfileRequest request = new ApiUpdateProfileRequest
            {
                username = username,
                email = email
            };
            ApiResult result = null;
            yield return GServerAPIClient.PatchJson("/users/me",
                JsonUtility.ToJson(request), (ApiResult r) => { result = r; }, true);

            // Two exact server details get their own messages; any other failure passes the detail
            // through.
            if (result == null || !result.Success)
            {
                string detail = result?.ErrorDetail ?? "";
                if (detail == "Username already taken")
                    ShowStatus("auth.error_username_taken");
                else if (detail == "Email already registered")
                    ShowStatus("auth.error_email_taken");
                else
                    ShowStatus("auth.error_change_name_failed", detail);
                busy = false;
                yield break;
            }

            // The response body is the updated profile and replaces the session's current user,
            // and the upper menu is refreshed to match.
            ApiUserProfileResponse profile =
                JsonUtility.FromJson<ApiUserProfileResponse>(result.Body);
            AuthSession.Instance.SetCurrentUser(profile);
            disp?.UpperMenuControllerSCR?.RefreshLevelInfo();

            // A pending email means the new address must be confirmed. The resend field is
            // pre-filled with it and the verify form is opened. RefreshView then keeps that form
            // visible even though the user is logged in.
            if (!string.IsNullOrEmpty(profile.pending_email))
            {
                if (resendEmailField != null)
                    resendEmailField.SetTextWithoutNotify(profile.pending_email);
                ShowStatus("auth.status_email_change_pending", profile.pending_email);
                ShowVerifyForm();
            }
            else
            {
                ShowStatus("auth.status_profile_updated");
                if (changeNamePanel != null)
                    changeNamePanel.SetActive(false);
                RefreshView();
            }
            busy = false;
        }

        private void OnLoginClicked()
        {
            if (busy)
            {
                return;
            }
            StartCoroutine(LoginCoroutine());
        }

        /// <summary>
        /// The order of steps matters. The credentials are sent first. Next, tokens are stored
        /// according to the stay-logged-in choice and the profile is fetched. Then the local state
        /// is saved and the anonymous data is merged. After that, local data is either imported or
        /// pulled from the server. Last, the agreement is shown and the view is refreshed. Busy
        /// stays set for the whole sequence.
        /// </summary>
        private IEnumerator LoginCoroutine()
        {
            if (TryBlockAuthWhenOffline())
            {
                yield break;
            }
            busy = true;
            ShowStatus("auth.status_working");
            ApiLoginRequest request = new ApiLoginRequest
            {
                login = loginField.text.Trim(),
                password = loginPasswordField.text
            };
            ApiResult result = null;
            yield return GServerAPIClient.PostJson("/auth/login", JsonUtility.ToJson(request),
                delegate (ApiResult r) { result = r; }, false);

            if (result == null || !result.Success)
            {
                // Only a 403 with this exact detail is treated as an unverified account. The typed
                // login is copied into the resend field and the verify form opens. All other
                // failures show the login-failed message with the server detail.
                if (result != null && result.StatusCode == 403L
                    && result.ErrorDetail == "EMAIL_NOT_VERIFIED")
                {
                    ShowStatus("auth.error_email_not_verified");
                    resendEmailField.text = loginField.text.Trim();
                    ShowVerifyForm();
                }
                else
                {
                    ShowStatus("auth.error_login_failed", result?.ErrorDetail ?? "");
                }
                busy = false;
                yield break;
            }

            ApiTokenResponse tokens = JsonUtility.FromJson<ApiTokenResponse>(result.Body);
            // The raw login text and password are passed along so they can be saved when the user
            // ticked stay-logged-in.
            ApplyLoginPersistenceChoice(
                loginField.text.Trim(),
                loginPasswordField.text,
                tokens.access_token,
                tokens.refresh_token,
                stayLoggedInToggle != null && stayLoggedInToggle.isOn);
            AuthSession.Instance.ExitOfflineSession();

            ApiResult profileResult = null;
            yield return GServerAPIClient.Get("/users/me",
                delegate (ApiResult r) { profileResult = r; }, true);
            // A failed profile fetch does not stop the login; the session simply keeps its earlier
            // CurrentUser.
            if (profileResult != null && profileResult.Success)
            {
                AuthSession.Instance.SetCurrentUser(
                    JsonUtility.FromJson<ApiUserProfileResponse>(profileResult.Body));
            }

            // Saves the pre-login local state before server preferences overwrite it. Logout and
            // account deletion call RestoreLocalSnapshotAndApplyLanguage to bring that state back.
            disp.MyUserConf.SaveLocalSnapshot();
            yield return MergeAnonymousIntoAccountRoutine();

            // RegisterCoroutine sets PendingLocalImport from the import box. When it is set, local
            // progress is uploaded once. Otherwise the server's preferences are pulled and
            // applied.
            if (AuthSession.Instance.PendingLocalImport)
            {
                bool importOk = false;
                string importError = null;
                yield return RunImportLocal((bool ok, string err) =>
                {
                    importOk = ok;
                    importError = err;
                });
                if (!importOk)
                {
                    ShowStatus("auth.error_import_failed", importError ?? "");
                }
            }
            else
            {
                bool pullOk = false;
                yield return RunPullPrefs((bool ok, string _) => { pullOk = ok; });
                if (!pullOk)
                {
                    // A failed sync shows its own message but does not end the login sequence.
                    ShowStatus("auth.error_sync_failed");
                }
            }

            // Runs after the data sync and before the final refresh, so the profile panel appears
            // only after the dialog returned by ShowAccountAgreementIfNeeded has been dealt with.
            yield return disp.ShowAccountAgreementIfNeeded();
            ApplyLocalizedLabels();
            RefreshView();
            disp?.UpperMenuControllerSCR?.RefreshLevelInfo();
            ShowStatus("auth.status_logged_in");
            busy = false;
        }

        /// <summary>
        /// Folds the anonymous player's data into the newly logged-in account. Without an
        /// installation id there is nothing to merge. A registered anonymous player first uploads
        /// the current total score, and the response is ignored. On a successful merge the returned
        /// preferences are applied and the local anonymous registration and score key are cleared.
        /// A 404 passes silently, and other failures are only logged.
        /// </summary>
        private IEnumerator MergeAnonymousIntoAccountRoutine()
        {
            string installationId = AnonymousUserService.InstallationId;
            if (string.IsNullOrEmpty(installationId))
            {
                yield break;
            }

            if (AnonymousUserService.IsRegistered)
            {
                if (disp?.MyUserConf?.MyGameSettings != null && GServerConnectivityService.IsOnline)
                {
                    yield return AnonymousUserApi.PutScore(
                        installationId,
                        disp.MyUserConf.GetTotalScoreValue(),
                        (ApiResult _, ApiAnonymousUserResponse __) => { });
                }
            }

            ApiResult mergeResult = null;
            ApiUserPrefsResponse prefs = null;
            yield return AnonymousUserApi.Merge(installationId,
                (ApiResult r, ApiUserPrefsResponse p) => { mergeResult = r; prefs = p; });

            if (mergeResult != null && mergeResult.Success && prefs != null)
            {
                disp.MyUserConf.ApplyServerPrefs(
                    prefs.game_settings, prefs.user_games, prefs.total_score);
                AnonymousUserService.ClearRegistrationAfterMerge();
                disp.MyUserConf.ClearLocalTotalScoreKey();
            }
            else if (mergeResult != null && !mergeResult.Success
                     && mergeResult.StatusCode != 404L)
            {
                Debug.LogWarning("Anonymous merge failed: "
                                 + (mergeResult.ErrorDetail ?? mergeResult.StatusCode.ToString()));
            }
        }

        /// <summary>
        /// After logout or account deletion, registers the same short name again so the player
        /// keeps an anonymous identity. This is skipped while still logged in, while offline, or
        /// when no short name is stored. The local total score is set from the server's value, with
        /// negatives raised to 0; for example, -5 becomes 0.
        /// </summary>
        private IEnumerator ReRegisterAnonymousAfterLogoutRoutine()
        {
            if (AuthSession.Instance != null && AuthSession.Instance.IsLoggedIn)
            {
                yield break;
            }
            if (!GServerConnectivityService.IsOnline)
            {
                yield break;
            }

            string shortName = AnonymousUserService.ShortName;
            if (string.IsNullOrEmpty(shortName))
            {
                yield break;
            }

            string installationId = AnonymousUserService.EnsureInstallationId();
            ApiResult result = null;
            ApiAnonymousUserResponse profile = null;
            yield return AnonymousUserApi.Register(installationId, shortName,
                (ApiResult r, ApiAnonymousUserResponse p) => { result = r; profile = p; });

            if (result != null && result.Success && profile != null)
            {
                AnonymousUserService.ApplyRegistration(profile.short_name, profile.long_name);
                if (disp?.MyUserConf?.MyGameSettings != null)
                {
                    disp.MyUserConf.MyGameSettings.TotalScore =
                        profile.total_score < 0L ? 0L : profile.total_score;
                    disp.MyUserConf.ClearLocalTotalScoreKey();
                }
            }
        }

        /// <summary>
        /// The age check repeats the rule from RefreshAuthAvailability, so even a direct call
        /// cannot register without the box ticked.
        /// </summary>
        private void OnRegisterClicked()
        {
            if (busy)
            {
                return;
            }
            if (ageConfirmToggle == null || !ageConfirmToggle.isOn)
            {
                return;
            }
            StartCoroutine(RegisterCoroutine());
        }

        /// <summary>
        /// Checks the password locally before contacting the server. A mismatch is checked first,
        /// then a length under 8; for example, matching 7-character passwords show the too-short
        /// message. The import choice is recorded before the request. It is reset on failure and
        /// otherwise left set for the next LoginCoroutine to read.
        /// </summary>
        private IEnumerator RegisterCoroutine()
        {
            if (TryBlockAuthWhenOffline())
            {
                yield break;
            }
            busy = true;
            ShowStatus("auth.status_working");
            if (registerPasswordField.text != registerConfirmPasswordField.text)
            {
                ShowStatus("auth.error_password_mismatch");
                busy = false;
                yield break;
            }
            if (registerPasswordField.text.Length < 8)
            {
                ShowStatus("auth.error_password_too_short");
                busy = false;
                yield break;
            }

            AuthSession.Instance.PendingLocalImport =
                importLocalToggle != null && importLocalToggle.isOn;

            ApiRegisterRequest request = new ApiRegisterRequest
            {
                username = registerUsernameField.text.Trim(),
                email = registerEmailField.text.Trim(),
                password = registerPasswordField.text
            };
            ApiResult result = null;
            yield return GServerAPIClient.PostJson("/auth/register", JsonUtility.ToJson(request),
                delegate (ApiResult r) { result = r; }, false);
            if (result == null || !result.Success)
            {
                ShowRegisterFailure(result);
                AuthSession.Instance.PendingLocalImport = false;
                busy = false;
                yield break;
            }

            // On success the registration email is copied into the resend field and the verify
            // form opens, so the user can enter the token or ask for a new mail.
            resendEmailField.text = registerEmailField.text.Trim();
            ShowVerifyForm();
            ShowStatus("auth.status_register_success");
            busy = false;
        }

        private void OnVerifyClicked()
        {
            if (busy)
            {
                return;
            }
            StartCoroutine(VerifyCoroutine());
        }

        /// <summary>
        /// Sends the trimmed token. For a logged-in user this confirms an email change: the profile
        /// is fetched again, the verify and change-name panels close, and the view shows the
        /// updated profile. A logged-out user is sent back to the login form to sign in.
        /// </summary>
        private IEnumerator VerifyCoroutine()
        {
            if (TryBlockAuthWhenOffline())
            {
                yield break;
            }
            busy = true;
            ShowStatus("auth.status_working");
            ApiVerifyEmailRequest request = new ApiVerifyEmailRequest
            {
                token = verifyTokenField.text.Trim()
            };
            ApiResult result = null;
            yield return GServerAPIClient.PostJson("/auth/verify-email",
                JsonUtility.ToJson(request), delegate (ApiResult r) { result = r; }, false);

            if (result == null || !result.Success)
            {
                ShowStatus("auth.error_verify_failed", result?.ErrorDetail ?? "");
                busy = false;
                yield break;
            }

            if (AuthSession.Instance.IsLoggedIn)
            {
                ApiResult profileResult = null;
                yield return GServerAPIClient.Get("/users/me",
                    delegate (ApiResult r) { profileResult = r; }, true);
                if (profileResult != null && profileResult.Success)
                {
                    AuthSession.Instance.SetCurrentUser(
                        JsonUtility.FromJson<ApiUserProfileResponse>(profileResult.Body));
                }
                if (changeNamePanel != null)
                    changeNamePanel.SetActive(false);
                if (verifyForm != null)
                    verifyForm.SetActive(false);
                RefreshView();
                ShowStatus("auth.status_email_updated");
                disp?.UpperMenuControllerSCR?.RefreshLevelInfo();
            }
            else
            {
                ShowLoginForm();
                ShowStatus("auth.status_verify_success");
            }
            busy = false;
        }

        private void OnResendClicked()
        {
            if (busy)
            {
                return;
            }
            StartCoroutine(ResendCoroutine());
        }

        /// <summary>
        /// Only success or failure is reported; the server's error detail is not shown here.
        /// </summary>
        private IEnumerator ResendCoroutine()
        {
            if (TryBlockAuthWhenOffline())
            {
                yield break;
            }
            busy = true;
            ShowStatus("auth.status_working");
            ApiResendVerificationRequest request = new ApiResendVerificationRequest
            {
                email = resendEmailField.text.Trim()
            };
            ApiResult result = null;
            yield return GServerAPIClient.PostJson("/auth/resend-verification",
                JsonUtility.ToJson(request), delegate (ApiResult r) { result = r; }, false);
            ShowStatus(result != null && result.Success
                ? "auth.status_resend_success"
                : "auth.error_resend_failed");
            busy = false;
        }

        private void OnLogoutClicked()
        {
            if (busy)
            {
                return;
            }
            StartCoroutine(LogoutCoroutine());
        }

        /// <summary>
        /// Public entry for logging out from elsewhere. It goes through the same busy guard as the
        /// button.
        /// </summary>
        public void RequestLogout()
        {
            OnLogoutClicked();
        }

        /// <summary>
        /// Offline is checked before the dialog opens, so no confirmation is shown that could not
        /// be carried out. Busy is checked again inside the callback because a request may have
        /// started while the dialog was open, and the coroutine checks connectivity once more.
        /// </summary>
        private void OnDeleteAccountClicked()
        {
            if (busy)
            {
                return;
            }
            if (TryBlockAuthWhenOffline())
            {
                return;
            }
            ShowConfirmDialog(HexLocalization.Get("auth.confirm_delete_account"), () =>
            {
                if (busy)
                {
                    return;
                }
                StartCoroutine(DeleteAccountCoroutine());
            });
        }

        /// <summary>
        /// Deletes the account on the server. Only after a success is the local session cleared in
        /// the same way as a logout: tokens, import flag, stored credentials, agreement acceptance
        /// and the pre-login snapshot. The anonymous identity is then restored.
        /// </summary>
        private IEnumerator DeleteAccountCoroutine()
        {
            if (TryBlockAuthWhenOffline())
            {
                yield break;
            }
            busy = true;
            ShowStatus("auth.status_working");
            ApiResult result = null;
            yield return GServerAPIClient.Delete("/users/me", delegate (ApiResult r) { result = r; }, true);

            if (result == null || !result.Success)
            {
                ShowStatus("auth.error_delete_failed", result?.ErrorDetail ?? "");
                busy = false;
                yield break;
            }

            AuthSession.Instance.Clear();
            AuthSession.Instance.PendingLocalImport = false;
            StayLoggedInStorage.Clear();
            UserAgreementService.ClearLocalAcceptance();
            disp.RestoreLocalSnapshotAndApplyLanguage();
            yield return ReRegisterAnonymousAfterLogoutRoutine();
            disp?.UpperMenuControllerSCR?.RefreshLevelInfo();
            ShowLoginForm();
            ShowStatus("auth.status_account_deleted");
            busy = false;
        }

        /// <summary>
        /// Logging out needs a connection. The server logout is sent only when a refresh token
        /// exists, and its result is ignored, so the local session is cleared either way. The
        /// cleanup then matches DeleteAccountCoroutine.
        /// </summary>
        private IEnumerator LogoutCoroutine()
        {
            if (TryBlockAuthWhenOffline())
            {
                yield break;
            }
            busy = true;
            if (!string.IsNullOrEmpty(AuthSession.Instance.RefreshToken))
            {
                ApiLogoutRequest request = new ApiLogoutRequest
                {
                    refresh_token = AuthSession.Instance.RefreshToken
                };
                yield return GServerAPIClient.PostJson("/auth/logout",
                    JsonUtility.ToJson(request), delegate (ApiResult _) { }, false);
            }
            AuthSession.Instance.Clear();
            AuthSession.Instance.PendingLocalImport = false;
            StayLoggedInStorage.Clear();
            UserAgreementService.ClearLocalAcceptance();
            disp.RestoreLocalSnapshotAndApplyLanguage();
            yield return ReRegisterAnonymousAfterLogoutRoutine();
            disp?.UpperMenuControllerSCR?.RefreshLevelInfo();
            ShowLoginForm();
            ShowStatus("auth.status_logged_out");
            busy = false;
        }

        /// <summary>
        /// Turns the callback-based pull into something LoginCoroutine can wait on. The lambda sets
        /// done, and the loop yields one frame at a time until it does, then passes the result on.
        /// </summary>
        private IEnumerator RunPullPrefs(Action<bool, string> onComplete)
        {
            bool done = false;
            bool ok = false;
            string err = null;
            UserPrefsSyncService.PullAndApply(disp.MyUserConf, (bool success, string error) =>
            {
                ok = success;
                err = error;
                done = true;
            });
            while (!done)
            {
                yield return null;
            }
            onComplete?.Invoke(ok, err);
        }

        /// <summary>
        /// Same wait-for-callback pattern as RunPullPrefs, around the one-time local import.
        /// </summary>
        private IEnumerator RunImportLocal(Action<bool, string> onComplete)
        {
            bool done = false;
            bool ok = false;
            string err = null;
            UserPrefsSyncService.ImportLocalOnce(disp.MyUserConf, (bool success, string error) =>
            {
                ok = success;
                err = error;
                done = true;
            });
            while (!done)
            {
                yield return null;
            }
            onComplete?.Invoke(ok, err);
        }

        /// <summary>
        /// Builds the whole hierarchy once. Sections are created under scrollContent in display
        /// order: title, status, login, register, verify, profile, change-name, then the back
        /// button. dialogMetrics is computed before any row because every helper reads it. Button
        /// fields are filled from the last localizedButtons entry straight after each CreateButton
        /// call.
        /// </summary>
        private void BuildUiIfNeeded()
        {
            if (uiBuilt)
            {
                return;
            }

            SelleRixUgUiDialogScaffold.EnsureOverlayCanvas(this, 100);
            canvas = GetComponent<Canvas>();
            contentRoot = SelleRixUgUiDialogScaffold.CreatePanelRoot(canvas.transform, ContentRootName);

            inputScope = SelleRixUgUiDialogScaffold.EnsureInputScope(contentRoot);
            // Cancel, for example the back key, closes the whole dialog by going back to the game.
            inputScope.SetCancelAction(BackToGame);

            dialogMetrics = DialogLayoutMetrics.Compute(disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent);

            var scroll =
                SelleRixUgUiDialogScaffold.CreateScrollArea(contentRoot, dialogMetrics, "LoginScroll", true, inputScope);
            scrollContent = scroll.Content;

            titleLabel = SelleRixUgUiDialogScaffold.CreateTitle(scrollContent, "Title", "", dialogMetrics);
            statusLabel = SelleRixUgUiDialogScaffold.CreateLabel(scrollContent, "Status", dialogMetrics,
                FontStyles.Italic, TextAlignmentOptions.Center);
            SelleRixUgUiStyles.ApplyBodyLabel(statusLabel);

            loginForm = SelleRixUgUiDialogScaffold.CreateVerticalSection(scrollContent, "LoginForm",
                dialogMetrics, TextAnchor.UpperCenter);
            loginField = CreateInputRow(loginForm, "auth.field.login", password: false);
            loginPasswordField = CreateInputRow(loginForm, "auth.field.password", password: true);
            stayLoggedInToggle = CreateToggleRow(loginForm, "StayLoggedInToggle",
                out stayLoggedInToggleLabel);
            CreateButton(loginForm, "auth.login", OnLoginClicked);
            loginButton = localizedButtons[localizedButtons.Count - 1].Button;
            CreateButton(loginForm, "auth.show_register", ShowRegisterForm);
            CreateButton(loginForm, "auth.show_verify", ShowVerifyForm);
            CreateButton(loginForm, "auth.change_player_name", OnChangeNameClicked);
            changeNameFromLoginButton = localizedButtons[localizedButtons.Count - 1].Button;

            registerForm = SelleRixUgUiDialogScaffold.CreateVerticalSection(scrollContent, "RegisterForm",
                dialogMetrics, TextAnchor.UpperCenter);
            registerUsernameField = CreateInputRow(registerForm, "auth.field.username", password: false,
                hintKey: "auth.field.username_hint");
            registerEmailField = CreateInputRow(registerForm, "auth.field.email", password: false, email: true);
            registerPasswordField = CreateInputRow(registerForm, "auth.field.password", password: true);
            registerConfirmPasswordField = CreateInputRow(registerForm, "auth.field.confirm_password",
                password: true);
            ageConfirmToggle = CreateToggleRow(registerForm, "AgeConfirmToggle",
                out ageConfirmToggleLabel);
            // Ticking or unticking the age box enables or disables the register button
            // immediately.
            ageConfirmToggle.onValueChanged.AddListener(delegate (bool _) { RefreshAuthAvailability(); });
            importLocalToggle = CreateToggleRow(registerForm, "ImportLocalToggle",
                out importLocalToggleLabel);
            CreateButton(registerForm, "auth.register", OnRegisterClicked);
            registerButton = localizedButtons[localizedButtons.Count - 1].Button;
            CreateButton(registerForm, "auth.back_to_login", ShowLoginForm);

            verifyForm = SelleRixUgUiDialogScaffold.CreateVerticalSection(scrollContent, "VerifyForm",
                dialogMetrics, TextAnchor.UpperCenter);
            verifyTokenField = CreateInputRow(verifyForm, "auth.field.verify_token", password: false);
            resendEmailField = CreateInputRow(verifyForm, "auth.field.email", password: false, email: true);
            CreateButton(verifyForm, "auth.verify", OnVerifyClicked);
            verifyButton = localizedButtons[localizedButtons.Count - 1].Button;
            CreateButton(verifyForm, "auth.resend", OnResendClicked);
            resendButton = localizedButtons[localizedButtons.Count - 1].Button;
            CreateButton(verifyForm, "auth.back_to_login", BackFromVerifyForm);

            loggedInPanel = SelleRixUgUiDialogScaffold.CreateVerticalSection(scrollContent, "LoggedInPanel",
                dialogMetrics, TextAnchor.UpperCenter);
            profileUsernameLabel = CreateLabelIn(loggedInPanel, "ProfileUsername", 22f);
            profileEmailLabel = CreateLabelIn(loggedInPanel, "ProfileEmail", 22f);
            profilePendingEmailLabel = CreateLabelIn(loggedInPanel, "ProfilePendingEmail", 22f, FontStyles.Italic);
            SelleRixUgUiStyles.ApplyBodyLabel(profileUsernameLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(profileEmailLabel);
            SelleRixUgUiStyles.ApplyBodyLabel(profilePendingEmailLabel);
            profilePendingEmailLabel.gameObject.SetActive(false);
            CreateButton(loggedInPanel, "auth.change_player_name", OnChangeNameClicked);
            changeNameFromProfileButton = localizedButtons[localizedButtons.Count - 1].Button;
            CreateButton(loggedInPanel, "auth.logout", OnLogoutClicked);
            logoutButton = localizedButtons[localizedButtons.Count - 1].Button;
            CreateButton(loggedInPanel, "auth.delete_account", OnDeleteAccountClicked);
            deleteAccountButton = localizedButtons[localizedButtons.Count - 1].Button;

            changeNamePanel = SelleRixUgUiDialogScaffold.CreateVerticalSection(scrollContent, "ChangeNamePanel",
                dialogMetrics, TextAnchor.UpperCenter);
            changeNameAnonSection = SelleRixUgUiDialogScaffold.CreateVerticalSection(
                changeNamePanel.transform, "ChangeNameAnon",
                dialogMetrics, TextAnchor.UpperCenter);
            changeNameAnonHintLabel = CreateLabelIn(changeNameAnonSection, "ChangeNameAnonHint",
                22f, FontStyles.Italic);
            SelleRixUgUiStyles.ApplyBodyLabel(changeNameAnonHintLabel);
            changeNameAnonHintLabel.alignment = TextAlignmentOptions.MidlineLeft;
            changeNameLongNameLabel = CreateLabelIn(changeNameAnonSection, "ChangeNameLong", 22f);
            SelleRixUgUiStyles.ApplyBodyLabel(changeNameLongNameLabel);
            changeNameShortField = CreateInputRow(changeNameAnonSection, "auth.field.short_name",
                password: false, hintKey: "auth.field.short_name_hint");

            changeNameRegisteredSection = SelleRixUgUiDialogScaffold.CreateVerticalSection(
                changeNamePanel.transform, "ChangeNameRegistered",
                dialogMetrics, TextAnchor.UpperCenter);
            changeNameUsernameField = CreateInputRow(changeNameRegisteredSection, "auth.field.username",
                password: false, hintKey: "auth.field.username_hint");
            changeNameEmailField = CreateInputRow(changeNameRegisteredSection, "auth.field.email",
                password: false, email: true);
            CreateButton(changeNamePanel, "auth.change_name_save", OnChangeNameSubmitClicked);
            changeNameSubmitButton = localizedButtons[localizedButtons.Count - 1].Button;
            CreateButton(changeNamePanel, "auth.change_name_back", BackFromChangeNameForm);

            backToGameButton = CreateButton(scrollContent.gameObject, "auth.back", BackToGame);

            // The login field gets focus first, since the login form is the panel shown after the
            // build.
            inputScope.SetFirstFocus(loginField);
            BuildConfirmOverlay();
            // ShowLoginForm shows the login form and runs a localization pass. The other panels
            // are then switched off explicitly, because they are created active.
            ShowLoginForm();
            registerForm.SetActive(false);
            verifyForm.SetActive(false);
            changeNamePanel.SetActive(false);
            // The flag is set before the final label and layout pass, so a call that reaches
            // BuildUiIfNeeded again from inside those passes returns at once.
            uiBuilt = true;
            ApplyLocalizedLabels();
            ApplyVirtualScreenLayout();
        }

        /// <summary>
        /// Adds a tinted overlay that fills contentRoot and blocks the dialog behind it. The
        /// overlay holds a centred box with a fixed 600 by 340 size, a vertical layout, a wrapping
        /// message label between two and three label rows tall, and No and Yes buttons.
        /// </summary>
        private void BuildConfirmOverlay()
        {
            GameObject overlayGo = new GameObject("ConfirmOverlay", typeof(RectTransform));
            RectTransform overlayRt = overlayGo.GetComponent<RectTransform>();
            overlayRt.SetParent(contentRoot, false);
            overlayRt.anchorMin = Vector2.zero;
            overlayRt.anchorMax = Vector2.one;
            overlayRt.offsetMin = Vector2.zero;
            overlayRt.offsetMax = Vector2.zero;
            Image overlayImage = overlayGo.AddComponent<Image>();
            overlayImage.color = SelleRixUiTheme.ModalOverlay;
            confirmOverlay = overlayGo;
            confirmOverlay.SetActive(false);

            // A separate input scope makes cancel inside the overlay close only the overlay, not
            // the whole dialog.
            confirmInputScope = SelleRixDialogInputScope.Attach(overlayRt);
            confirmInputScope.SetCancelAction(HideConfirmDialog);

            GameObject boxGo = new GameObject("ConfirmBox", typeof(RectTransform));
            RectTransform boxRt = boxGo.GetComponent<RectTransform>();
            boxRt.SetParent(overlayRt, false);
            boxRt.anchorMin = new Vector2(0.5f, 0.5f);
            boxRt.anchorMax = new Vector2(0.5f, 0.5f);
            boxRt.sizeDelta = new Vector2(600f, 340f);
            boxGo.AddComponent<Image>();
            SelleRixUgUiStyles.ApplyPanelBackground(boxRt.GetComponent<Image>());
            VerticalLayoutGroup boxLayout = boxGo.AddComponent<VerticalLayoutGroup>();
            boxLayout.padding = new RectOffset(24, 24, 20, 20);
            boxLayout.spacing = 16f;
            boxLayout.childAlignment = TextAnchor.UpperCenter;
            boxLayout.childControlWidth = true;
            boxLayout.childForceExpandWidth = true;
            boxLayout.childControlHeight = true;
            boxLayout.childForceExpandHeight = false;

            confirmLabel = SelleRixUgUiDialogScaffold.CreateLabel(boxGo.transform, "ConfirmText", dialogMetrics,
                FontStyles.Normal, TextAlignmentOptions.TopLeft);
            SelleRixUgUiStyles.ApplyBodyLabel(confirmLabel);
            SelleRixUgUiStyles.SetWordWrapping(confirmLabel, true);
            LayoutElement confirmLe = confirmLabel.GetComponent<LayoutElement>();
            if (confirmLe != null)
            {
                confirmLe.minHeight = dialogMetrics.LabelRowHeight * 2f;
                confirmLe.preferredHeight = dialogMetrics.LabelRowHeight * 3f;
                confirmLe.flexibleHeight = 1f;
            }

            confirmNoButton = SelleRixUgUiDialogScaffold.CreateActionButton(boxGo.transform, "No",
                HexLocalization.Get("panel.no"), HideConfirmDialog, dialogMetrics, confirmInputScope);
            confirmYesButton = SelleRixUgUiDialogScaffold.CreateActionButton(boxGo.transform, "Yes",
                HexLocalization.Get("panel.yes"), OnConfirmYes, dialogMetrics, confirmInputScope);
            EnsureConfirmButtonWidth(confirmNoButton);
            EnsureConfirmButtonWidth(confirmYesButton);
            // No gets the first focus, so an accidental confirm key press does not run the
            // destructive action.
            confirmInputScope.SetFirstFocus(confirmNoButton);
        }

        /// <summary>
        /// Both confirm buttons get flexibleWidth 1, so they split the row evenly, and each has a
        /// minimum width of 120.
        /// </summary>
        private static void EnsureConfirmButtonWidth(Button button)
        {
            if (button == null)
            {
                return;
            }
            LayoutElement le = button.GetComponent<LayoutElement>();
            if (le == null)
            {
                le = button.gameObject.AddComponent<LayoutElement>();
            }
            le.flexibleWidth = 1f;
            le.minWidth = 120f;
        }

        /// <summary>
        /// Without an overlay the action runs at once, with no prompt. Otherwise the message and
        /// callback are stored and the overlay takes input focus.
        /// </summary>
        private void ShowConfirmDialog(string message, Action onYes)
        {
            if (confirmOverlay == null)
            {
                onYes?.Invoke();
                return;
            }
            confirmLabel.text = message;
            pendingConfirmAction = onYes;
            confirmOverlay.SetActive(true);
            confirmInputScope?.Activate();
        }

        private void HideConfirmDialog()
        {
            confirmInputScope?.Deactivate();
            if (confirmOverlay != null)
            {
                confirmOverlay.SetActive(false);
            }
            pendingConfirmAction = null;
        }

        /// <summary>
        /// The action is copied before HideConfirmDialog clears pendingConfirmAction. It then runs
        /// after the overlay is closed, so a new dialog it opens is not hidden again.
        /// </summary>
        private void OnConfirmYes()
        {
            Action action = pendingConfirmAction;
            HideConfirmDialog();
            action?.Invoke();
        }

        /// <summary>
        /// Font size goes through MobileUiFontScale, so the 22 and 18.7 values that callers pass
        /// are base sizes, not final sizes.
        /// </summary>
        private TextMeshProUGUI CreateLabelIn(GameObject parent, string name, float fontSize,
            FontStyles style = FontStyles.Normal)
        {
            GameObject obj = new GameObject(name, typeof(RectTransform));
            obj.transform.SetParent(parent.transform, false);
            TextMeshProUGUI label = obj.AddComponent<TextMeshProUGUI>();
            label.fontSize = MobileUiFontScale.ScaledTmpFontSize(fontSize);
            label.fontStyle = style;
            label.alignment = TextAlignmentOptions.Center;
            return label;
        }

        /// <summary>
        /// Builds a label, an optional hint, and a bordered single-line field. The border is an
        /// image with an inner image inset 2 pixels on each side. Password fields keep 84 pixels
        /// free on the right for the show/hide button. That button is 76 wide and sits 4 in from
        /// the border's right edge, which leaves a gap of about 6 pixels before the text.
        /// </summary>
        private TMP_InputField CreateInputRow(GameObject parent, string labelKey, bool password = false,
            bool email = false, string hintKey = null)
        {
            TextMeshProUGUI label = CreateLabelIn(parent, labelKey + "_label", 22f);
            label.alignment = TextAlignmentOptions.MidlineLeft;
            SelleRixUgUiStyles.ApplyBodyLabel(label);
            label.gameObject.AddComponent<LayoutElement>().minHeight = dialogMetrics.LabelRowHeight;

            TextMeshProUGUI hintLabel = null;
            if (!string.IsNullOrEmpty(hintKey))
            {
                hintLabel = CreateLabelIn(parent, labelKey + "_hint", 18.7f, FontStyles.Italic);
                hintLabel.alignment = TextAlignmentOptions.MidlineLeft;
                hintLabel.color = SelleRixUiTheme.BodyTextDim;
                hintLabel.gameObject.AddComponent<LayoutElement>().minHeight = dialogMetrics.LabelRowHeight * 0.85f;
            }

            // The object name comes from the key with dots replaced, so "auth.field.login" becomes
            // "auth_field_login".
            GameObject borderGo = new GameObject(labelKey.Replace('.', '_'), typeof(RectTransform));
            borderGo.transform.SetParent(parent.transform, false);
            LayoutElement borderLayout = borderGo.AddComponent<LayoutElement>();
            borderLayout.minHeight = dialogMetrics.InputFieldHeight;
            borderLayout.preferredHeight = dialogMetrics.InputFieldHeight;

            Image borderImage = borderGo.AddComponent<Image>();
            borderImage.color = SelleRixUiTheme.FieldBorder;

            GameObject innerGo = new GameObject("Inner", typeof(RectTransform));
            innerGo.transform.SetParent(borderGo.transform, false);
            RectTransform innerRt = innerGo.GetComponent<RectTransform>();
            innerRt.anchorMin = Vector2.zero;
            innerRt.anchorMax = Vector2.one;
            innerRt.offsetMin = new Vector2(2f, 2f);
            innerRt.offsetMax = new Vector2(-2f, -2f);
            Image innerImage = innerGo.AddComponent<Image>();
            innerImage.color = SelleRixUiTheme.FieldBackground;
            TMP_InputField input = innerGo.AddComponent<TMP_InputField>();
            if (password)
            {
                input.contentType = TMP_InputField.ContentType.Password;
            }
            else if (email)
            {
                input.contentType = TMP_InputField.ContentType.EmailAddress;
            }
            else
            {
                input.contentType = TMP_InputField.ContentType.Standard;
            }
            input.lineType = TMP_InputField.LineType.SingleLine;
            input.targetGraphic = innerImage;

            GameObject textAreaGo = new GameObject("Text", typeof(RectTransform));
            textAreaGo.transform.SetParent(innerGo.transform, false);
            RectTransform textAreaRt = textAreaGo.GetComponent<RectTransform>();
            textAreaRt.anchorMin = Vector2.zero;
            textAreaRt.anchorMax = Vector2.one;
            textAreaRt.offsetMin = new Vector2(16f, 8f);
            textAreaRt.offsetMax = password
                ? new Vector2(-84f, -8f)
                : new Vector2(-16f, -8f);
            TextMeshProUGUI textComponent = textAreaGo.AddComponent<TextMeshProUGUI>();
            textComponent.fontSize = dialogMetrics.BodyFontSize;
            textComponent.alignment = TextAlignmentOptions.MidlineLeft;
            input.textComponent = textComponent;

            GameObject phGo = new GameObject("Placeholder", typeof(RectTransform));
            phGo.transform.SetParent(innerGo.transform, false);
            RectTransform phRt = phGo.GetComponent<RectTransform>();
            phRt.anchorMin = Vector2.zero;
            phRt.anchorMax = Vector2.one;
            phRt.offsetMin = new Vector2(16f, 8f);
            phRt.offsetMax = password
                ? new Vector2(-84f, -8f)
                : new Vector2(-16f, -8f);
            TextMeshProUGUI phText = phGo.AddComponent<TextMeshProUGUI>();
            phText.fontSize = dialogMetrics.BodyFontSize;
            phText.fontStyle = FontStyles.Italic;
            phText.alignment = TextAlignmentOptions.MidlineLeft;
            phText.color = SelleRixUiTheme.BodyTextDim;
            input.placeholder = phText;
            SelleRixUgUiStyles.ApplyInputField(input, null);
            if (password)
            {
                AddPasswordVisibilityToggle(borderGo, input);
            }
            // Registers the row for later relabelling. Texts are also set right away, because
            // BuildUiIfNeeded runs ApplyLocalizedLabels only after all rows exist.
            localizedInputs.Add(new LocalizedInput
            {
                Label = label,
                Hint = hintLabel,
                Input = input,
                LabelKey = labelKey,
                HintKey = hintKey
            });
            label.text = HexLocalization.Get(labelKey);
            if (hintLabel != null)
                hintLabel.text = HexLocalization.Get(hintKey);
            phText.text = HexLocalization.Get(labelKey);
            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, input);
            return input;
        }

        /// <summary>
        /// Adds a full-height, 76-pixel-wide button at the right edge of the field. Each click
        /// flips the content type between Standard and Password and redraws the text. The control
        /// object is shared by the click closure and passwordVisibilityControls, so
        /// ResetPasswordField can reset the same state.
        /// </summary>
        private void AddPasswordVisibilityToggle(GameObject fieldGo, TMP_InputField input)
        {
            PasswordVisibilityControl control = new PasswordVisibilityControl
            {
                Input = input,
                IsVisible = false
            };

            GameObject toggleGo = new GameObject("PasswordVisibility", typeof(RectTransform));
            toggleGo.transform.SetParent(fieldGo.transform, false);
            RectTransform toggleRt = toggleGo.GetComponent<RectTransform>();
            toggleRt.anchorMin = new Vector2(1f, 0f);
            toggleRt.anchorMax = new Vector2(1f, 1f);
            toggleRt.pivot = new Vector2(1f, 0.5f);
            toggleRt.sizeDelta = new Vector2(76f, 0f);
            toggleRt.anchoredPosition = new Vector2(-4f, 0f);

            Image bg = toggleGo.AddComponent<Image>();
            bg.color = SelleRixUiTheme.ButtonBackground;

            Button btn = toggleGo.AddComponent<Button>();
            btn.targetGraphic = bg;

            GameObject labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(toggleGo.transform, false);
            RectTransform labelRt = labelGo.GetComponent<RectTransform>();
            labelRt.anchorMin = Vector2.zero;
            labelRt.anchorMax = Vector2.one;
            labelRt.offsetMin = new Vector2(4f, 4f);
            labelRt.offsetMax = new Vector2(-4f, -4f);
            TextMeshProUGUI labelTmp = labelGo.AddComponent<TextMeshProUGUI>();
            labelTmp.fontSize = MobileUiFontScale.ScaledTmpFontSize(18f);
            labelTmp.alignment = TextAlignmentOptions.Center;
            SelleRixUgUiStyles.SetWordWrapping(labelTmp, false);
            labelTmp.color = SelleRixUiTheme.ButtonText;
            control.ToggleLabel = labelTmp;

            btn.onClick.AddListener(delegate
            {
                control.IsVisible = !control.IsVisible;
                input.contentType = control.IsVisible
                    ? TMP_InputField.ContentType.Standard
                    : TMP_InputField.ContentType.Password;
                input.ForceLabelUpdate();
                RefreshPasswordVisibilityLabel(control);
            });

            passwordVisibilityControls.Add(control);
            RefreshPasswordVisibilityLabel(control);
        }

        /// <summary>
        /// The caption names the action, not the state: "show" while the password is masked and
        /// "hide" while it is visible.
        /// </summary>
        private static void RefreshPasswordVisibilityLabel(PasswordVisibilityControl control)
        {
            if (control?.ToggleLabel == null)
            {
                return;
            }
            control.ToggleLabel.text = HexLocalization.Get(
                control.IsVisible ? "auth.password_hide" : "auth.password_show");
        }

        /// <summary>
        /// Builds a row with a 36-pixel checkbox and a wrapping label that takes the remaining
        /// width. The checkbox has a 2-pixel border and a checkmark image inset 4 pixels, which the
        /// toggle shows only when it is on. The row's minimum height is one input height plus the
        /// spacing. The toggle starts off.
        /// </summary>
        private Toggle CreateToggleRow(GameObject parent, string name, out TextMeshProUGUI labelOut)
        {
            GameObject rowGo = new GameObject(name, typeof(RectTransform));
            rowGo.transform.SetParent(parent.transform, false);
            LayoutElement rowLayout = rowGo.AddComponent<LayoutElement>();
            rowLayout.minHeight = dialogMetrics.InputFieldHeight + dialogMetrics.Spacing;

            HorizontalLayoutGroup rowHorizontal = rowGo.AddComponent<HorizontalLayoutGroup>();
            rowHorizontal.spacing = 12f;
            rowHorizontal.childAlignment = TextAnchor.MiddleLeft;
            rowHorizontal.childControlWidth = true;
            rowHorizontal.childControlHeight = true;
            rowHorizontal.childForceExpandWidth = false;
            rowHorizontal.padding = new RectOffset(4, 4, 4, 4);

            GameObject checkboxGo = new GameObject("Checkbox", typeof(RectTransform));
            checkboxGo.transform.SetParent(rowGo.transform, false);
            LayoutElement checkboxLayout = checkboxGo.AddComponent<LayoutElement>();
            checkboxLayout.minWidth = 36f;
            checkboxLayout.minHeight = 36f;
            checkboxLayout.preferredWidth = 36f;
            checkboxLayout.preferredHeight = 36f;
            checkboxLayout.flexibleWidth = 0f;
            checkboxLayout.flexibleHeight = 0f;
            Image outerImage = checkboxGo.AddComponent<Image>();
            outerImage.color = SelleRixUiTheme.FieldBorder;

            GameObject innerGo = new GameObject("Inner", typeof(RectTransform));
            innerGo.transform.SetParent(checkboxGo.transform, false);
            RectTransform innerRt = innerGo.GetComponent<RectTransform>();
            innerRt.anchorMin = Vector2.zero;
            innerRt.anchorMax = Vector2.one;
            innerRt.offsetMin = new Vector2(2f, 2f);
            innerRt.offsetMax = new Vector2(-2f, -2f);
            Image innerImage = innerGo.AddComponent<Image>();
            innerImage.color = SelleRixUiTheme.FieldBackground;

            GameObject checkmarkGo = new GameObject("Checkmark", typeof(RectTransform));
            checkmarkGo.transform.SetParent(innerGo.transform, false);
            RectTransform checkmarkRt = checkmarkGo.GetComponent<RectTransform>();
            checkmarkRt.anchorMin = Vector2.zero;
            checkmarkRt.anchorMax = Vector2.one;
            checkmarkRt.offsetMin = new Vector2(4f, 4f);
            checkmarkRt.offsetMax = new Vector2(-4f, -4f);
            Image checkmarkImage = checkmarkGo.AddComponent<Image>();
            checkmarkImage.color = SelleRixUiTheme.ButtonBackground;

            Toggle toggle = checkboxGo.AddComponent<Toggle>();
            toggle.targetGraphic = innerImage;
            toggle.graphic = checkmarkImage;
            toggle.isOn = false;

            GameObject labelGo = new GameObject("Label", typeof(RectTransform));
            labelGo.transform.SetParent(rowGo.transform, false);
            LayoutElement labelLayout = labelGo.AddComponent<LayoutElement>();
            labelLayout.flexibleWidth = 1f;
            labelLayout.minHeight = dialogMetrics.InputFieldHeight;
            TextMeshProUGUI label = labelGo.AddComponent<TextMeshProUGUI>();
            label.fontSize = dialogMetrics.BodyFontSize;
            label.alignment = TextAlignmentOptions.MidlineLeft;
            SelleRixUgUiStyles.SetWordWrapping(label, true);
            labelOut = label;
            SelleRixUgUiStyles.ApplyBodyLabel(label);

            SelleRixUgUiDialogScaffold.RegisterFocusable(inputScope, toggle);
            return toggle;
        }

        /// <summary>
        /// The scaffold is given no action, and the click handler is attached through onClick
        /// instead. Every button is added to localizedButtons, which the builder's last-entry
        /// lookups depend on.
        /// </summary>
        private Button CreateButton(GameObject parent, string labelKey, UnityEngine.Events.UnityAction onClick)
        {
            Button button = SelleRixUgUiDialogScaffold.CreateActionButton(parent.transform, labelKey.Replace('.', '_'),
                HexLocalization.Get(labelKey), (Action)null, dialogMetrics, inputScope);
            localizedButtons.Add(new LocalizedButton
            {
                Button = button,
                LabelKey = labelKey
            });
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            return button;
        }

        /// <summary>
        /// Public and static so other code can apply the same choice. With stay-logged-in on, the
        /// login and password are saved through StayLoggedInStorage. With it off, any stored
        /// credentials are cleared. Either way the tokens go to AuthSession along with the flag.
        /// </summary>
        public static void ApplyLoginPersistenceChoice(
            string login,
            string password,
            string accessToken,
            string refreshToken,
            bool stayLoggedIn)
        {
            if (stayLoggedIn)
            {
                StayLoggedInStorage.Save(login, password);
            }
            else
            {
                StayLoggedInStorage.Clear();
            }

            AuthSession.Instance.SetTokens(accessToken, refreshToken, stayLoggedIn);
        }

        private void ApplyVirtualScreenLayout()
        {
            // The size is recorded before the early return, so Update stops retrying every frame
            // even when nothing can be laid out yet.
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            if (contentRoot == null || disp?.MyUserConf?.MyGameSettings == null)
            {
                return;
            }
            // Metrics and horizontal bounds both come from the minimal Y/X ratio setting. The new
            // metrics are applied to the scroll content.
            float minYxPercent = disp.MyUserConf.MyGameSettings.MinimalYXRatioPercent;
            dialogMetrics = DialogLayoutMetrics.Compute(minYxPercent);
            VirtualScreenUiLayout.ApplyHorizontalBounds(contentRoot, 0f, 1f, minYxPercent);
            if (scrollContent != null)
            {
                SelleRixUgUiDialogScaffold.ApplyDialogMetrics(scrollContent, dialogMetrics);
            }
        }

        /// <summary>
        /// A class, not a struct, so the click closure and the list entry share one instance and
        /// see each other's IsVisible changes.
        /// </summary>
        private sealed class PasswordVisibilityControl
        {
            public TMP_InputField Input;
            public TextMeshProUGUI ToggleLabel;
            public bool IsVisible;
        }

        /// <summary>
        /// The struct copies are only read in loops and never changed, so value semantics are
        /// enough here.
        /// </summary>
        private struct LocalizedInput
        {
            public TextMeshProUGUI Label;
            public TextMeshProUGUI Hint;
            public TMP_InputField Input;
            public string LabelKey;
            public string HintKey;
        }

        private struct LocalizedButton
        {
            public Button Button;
            public string LabelKey;
        }
    }
}
