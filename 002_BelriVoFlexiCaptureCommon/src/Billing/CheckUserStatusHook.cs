namespace BelriVo.FlexiCapture.Common.Billing
{
    internal class CheckUserStatusHook : PortalClient
    {
        public CheckUserStatusHook(string accessToken) : base(accessToken) { }

        /// <summary>
        /// True when the portal may bill the user for this project, else false with its message.
        /// </summary>
        public bool CanBillUser(string email, string projectName, out string errorMessage)
        {
            return TryPost("api/users/can-bill", new { email, projectName }, out _, out errorMessage);
        }
    }
}
