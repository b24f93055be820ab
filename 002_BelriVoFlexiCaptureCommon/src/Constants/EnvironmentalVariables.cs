/*
 * Names of project environment variables, read as keys through the project extensions. Most names
 * equal their member name, but the logging and project database keys use different strings.
 */
namespace BelriVo.FlexiCapture.Common.Constants
{
    public static class EnvironmentalVariables
    {
        public static readonly string MaxAmountOfPagesInBatch = nameof(MaxAmountOfPagesInBatch);
        /// <summary>
        /// The key differs from the member name in letter case.
        /// </summary>
        public static readonly string LoggingDbConnectionString = "LoggingDBConnectionString";
        public static readonly string DebugMode = nameof(DebugMode);
        public static readonly string PortalLogin = nameof(PortalLogin);
        public static readonly string PortalPassword = nameof(PortalPassword);
        public static readonly string ProjectDatabaseConnectionString = "ProjectConnectionConfig";
        public static readonly string PortalAddress = nameof(PortalAddress);
    }
}
