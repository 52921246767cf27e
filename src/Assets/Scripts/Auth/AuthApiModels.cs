/*
 * Defines serializable request and response shapes for Unity's JsonUtility, grouped into auth,
 * user, game archive and anonymous-user sections. JsonUtility maps public fields to JSON keys by
 * exact name, so field names stay in snake_case to match the server's keys. Renaming a field
 * silently breaks that mapping. Fields absent from incoming JSON keep their defaults, which are
 * null, 0 or false.
 */
using System;

namespace Assets.Scripts.Auth
{
    // ---------- Auth ----------

    [Serializable]
    public class ApiTokenResponse
    {
        public string access_token;
        public string refresh_token;
        /// <summary>
        /// Kept alongside the two tokens as received; it is not interpreted within these types.
        /// </summary>
        public string token_type;
    }

    [Serializable]
    public class ApiMessageResponse
    {
        public string message;
    }

    [Serializable]
    public class ApiErrorResponse
    {
        public string detail;
    }

    [Serializable]
    public class ApiRegisterRequest
    {
        public string username;
        public string email;
        public string password;
    }

    [Serializable]
    public class ApiLoginRequest
    {
        public string login;
        public string password;
    }

    [Serializable]
    public class ApiVerifyEmailRequest
    {
        public string token;
    }

    [Serializable]
    public class ApiResendVerificationRequest
    {
        public string email;
    }

    [Serializable]
    public class ApiRefreshRequest
    {
        public string refresh_token;
    }

    [Serializable]
    public class ApiLogoutRequest
    {
        public string refresh_token;
    }

    [Serializable]
    public class ApiAcceptTermsRequest
    {
        public string terms_version;
        /// <summary>
        /// Sent on every terms request; if unset it goes out as false.
        /// </summary>
        public bool newsletter_opt_in;
    }

    // ---------- User ----------

    [Serializable]
    public class ApiUserProfileResponse
    {
        /// <summary>
        /// An id missing from the response leaves 0 here, so 0 cannot be told apart from an absent
        /// id.
        /// </summary>
        public int id;
        public string username;
        public string email;
        public string pending_email;
        public bool email_verified;
        public string auth_provider;
        public string terms_version;
        /// <summary>
        /// Carried as a string because JsonUtility has no date type, and it is not parsed here.
        /// </summary>
        public string terms_accepted_at;
        public bool newsletter_opt_in;
    }

    [Serializable]
    public class ApiUpdateProfileRequest
    {
        public string username;
        public string email;
    }

    [Serializable]
    public class ApiUserPrefsResponse
    {
        /// <summary>
        /// Both settings fields are carried as opaque strings, and their inner content is not
        /// examined by these types.
        /// </summary>
        public string game_settings;
        public string user_games;
        /// <summary>
        /// A long matches the long totals used by the anonymous score requests.
        /// </summary>
        public long total_score;
        /// <summary>
        /// Appears only in the response; neither prefs request type carries this flag.
        /// </summary>
        public bool local_import_done;
    }

    [Serializable]
    public class ApiUserPrefsUpdateRequest
    {
        public string game_settings;
        public string user_games;
        public long total_score;
    }

    [Serializable]
    public class ApiImportLocalPrefsRequest
    {
        public string game_settings;
        public string user_games;
        public long total_score;
    }

    // ---------- Game archive ----------

    [Serializable]
    public class ApiGameArchiveSolveRequest
    {
        public string game_id;
        /// <summary>
        /// The submitted value is an int while the returned average below is a float, so the
        /// average can hold fractions such as 2.5.
        /// </summary>
        public int solution_value;
    }

    [Serializable]
    public class ApiGameArchiveSolveResponse
    {
        public string game_id;
        public int game_value;
        public int play_count;
        public float avg_solution_value;
        public bool updated;
    }

    // ---------- Anonymous users ----------

    [Serializable]
    public class ApiAnonymousRegisterRequest
    {
        public string installation_id;
        public string short_name;
    }

    [Serializable]
    public class ApiAnonymousScoreUpdateRequest
    {
        public string installation_id;
        public long total_score;
    }

    [Serializable]
    public class ApiAnonymousMergeRequest
    {
        public string installation_id;
    }

    [Serializable]
    public class ApiAnonymousUserResponse
    {
        public string installation_id;
        public string short_name;
        public string long_name;
        public long total_score;
        /// <summary>
        /// Kept as an unparsed string, like the other timestamp fields.
        /// </summary>
        public string last_activity_at;
    }
}
