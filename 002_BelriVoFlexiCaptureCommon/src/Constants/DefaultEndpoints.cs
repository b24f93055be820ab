/*
 * Keeps the portal address as a settable static value with a default.
 */
namespace BelriVo.FlexiCapture.Common.Constants
{
    internal static class DefaultEndpoints
    {
        internal static string PortalAddress { get; set; } = "https://api.portal.example/";
    }
}
