/*
 * Holds an HTTP call's outcome. A status of 0 without success counts as a network failure, and 401
 * or 403 counts as an auth error.
 */
namespace Assets.Scripts.Auth
{
    public class ApiResult
    {
        public bool Success;
        public long StatusCode;
        public string Body;
        public string ErrorDetail;
        public bool IsNetworkError => !Success && StatusCode == 0;
        public bool IsAuthError => StatusCode == 401 || StatusCode == 403;
    }
}
