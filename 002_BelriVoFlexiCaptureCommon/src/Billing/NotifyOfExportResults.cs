namespace BelriVo.FlexiCapture.Common.Billing
{
    internal class NotifyOfExportResults : PortalClient
    {
        public NotifyOfExportResults(string accessToken) : base(accessToken) { }

        /// <summary>
        /// Tells the portal that the user's batch has been exported.
        /// </summary>
        public bool Notify(string email, string projectName, int batchId, out string errorMessage)
        {
            return TryPost("api/export/notify", new { email, projectName, batchId }, out _, out errorMessage);
        }
    }
}
