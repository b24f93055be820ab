/*
 * Adds an integer overload of Set that stores the value as its decimal text.
 */
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Extensions
{
    public static class PropertiesExtensions
    {
        public static void Set(this IProperties properties, string parameterName, int intValue)
        {
            properties.Set(parameterName, intValue.ToString());
        }
    }
}
