using System;

namespace Belrivo.Conventions
{
    public static class FcDatabaseConventions
    {
        public const string CompanyGroupPrefix = "Company_";

        /// <summary>
        /// A company group is a group whose name is the prefix followed by at least one character,
        /// e.g. "Company_Acme". The prefix is case-sensitive.
        /// </summary>
        public static bool IsCompanyGroupName(string groupName)
        {
            return groupName != null && groupName.Length > CompanyGroupPrefix.Length
                && groupName.StartsWith(CompanyGroupPrefix, StringComparison.Ordinal);
        }
    }
}
