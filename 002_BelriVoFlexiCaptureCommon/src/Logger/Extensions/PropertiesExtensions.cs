/*
 * Renders an IProperties collection for logs as a fixed header followed by each property's quoted
 * Name and Value. ObjectExtensions finds it through the IProperties type name.
 */
using System.Text;
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Logger.Extensions
{
    public static class PropertiesExtensions
    {
        public static string GetLoggableInfo(this IProperties properties)
        {
            var builder = new StringBuilder();

            builder.Append(" IProperties : ");

            foreach (var property in properties)
            {
                builder.Append(" Name='" + property.Name + "' : Value='" + property.Value + "' ");
            }

            return builder.ToString();
        }
    }
}
