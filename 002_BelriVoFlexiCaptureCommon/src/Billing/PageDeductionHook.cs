namespace BelriVo.FlexiCapture.Common.Billing
{
    internal class PageDeductionHook : PortalClient
    {
        public PageDeductionHook(string accessToken) : base(accessToken) { }

        /// <summary>
        /// Deducts the pages of the given number of batches from the user's balance on the portal.
        /// </summary>
        public bool DeductPages(string email, string projectName, int pagesCount, int batchesCount, out string errorMessage)
        {
            return TryPost("api/pages/deduct", new { email, projectName, pagesCount, batchesCount }, out _, out errorMessage);
        }
    }
}
