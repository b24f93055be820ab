/*
 * Lists the names of the fields in a rule context for logs, after a fixed header, without their
 * values. ObjectExtensions can select it through the IRuleContext type name.
 */
using System.Linq;
using System.Text;
using ABBYY.FlexiCapture;

namespace BelriVo.FlexiCapture.Common.Logger.Extensions
{
    public static class RuleContextExtensions
    {
        public static string GetLoggableInfo(this IRuleContext context)
        {
            var builder = new StringBuilder();

            builder.Append(" Fields in rule context : ");

            foreach (var field in context.Fields)
            {
                builder.Append(" Name='" + field.Name + "' ");
            }

            return builder.ToString();
        }
    }
}
