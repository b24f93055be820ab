/*
 * Gets a portal access token by posting the stored login and password to api/auth/token. It goes
 * through PortalClient with no bearer token, since no token exists before sign-in.
 */
namespace BelriVo.FlexiCapture.Common.Billing
{
    /// <summary>
    /// Signs in to the portal with the project's portal login.
    /// </summary>
    internal class PortalAuthorization : PortalClient
    {
        private readonly string _login;
        private readonly string _password;

        public PortalAuthorization(string login, string password) : base(null)
        {
            _login = login;
            _password = password;
        }

        public bool TryGetAuthToken(out string accessToken, out string errorMessage)
        {
            // A success answer that has no token field gives null, so the method returns false
            // while errorMessage stays null.
            accessToken = TryPost("api/auth/token", new { login = _login, password = _password }, out var answer, out errorMessage)
                ? (string) answer["token"]
                : null;
            return accessToken != null;
        }
    }
}
