/*
 * Gives the two FlexiCapture exception types log text equal to their ToString output, which
 * ObjectExtensions' reflective lookup by parameter type name picks over a property dump.
 */
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;

namespace BelriVo.FlexiCapture.Common.Logger.Extensions
{
    public static class FlexiCaptureExceptionExtensions
    {
        public static string GetLoggableInfo(this FlexiCaptureInvalidOperationException exception)
        {
            return exception.ToString();
        }

        public static string GetLoggableInfo(this FlexiCaptureObjectNotFoundException exception)
        {
            return exception.ToString();
        }
    }
}
