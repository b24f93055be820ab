/*
 * Reads project environment variables by name. GetEnvironmentVariable throws on a blank name or a
 * missing variable. TryGetEnvironmentVariable turns any such failure into false with an empty
 * result. IsDebugMode builds on the try form.
 */
using ABBYY.FlexiCapture;
using Serilog;
using System;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;

namespace BelriVo.FlexiCapture.Common.Extensions
{
    public static class ProjectExtensions
    {
        public static string GetEnvironmentVariable(this IProject project, string variableName)
        {
            if (string.IsNullOrWhiteSpace(variableName))
                throw new ArgumentNullException(nameof(variableName));

            // Checks Has first, so a missing variable raises the library's not-found exception
            // instead of relying on Get.
            if (!project.EnvironmentVariables.Has(variableName))
                throw new FlexiCaptureObjectNotFoundException(variableName);

            return project.EnvironmentVariables.Get(variableName);
        }

        public static bool TryGetEnvironmentVariable(this IProject project, string variableName, out string result)
        {
            try
            {
                result = project.GetEnvironmentVariable(variableName);
                return true;
            }
            catch
            {
                // Empty rather than null, so callers can compare the result without a null check.
                result = string.Empty;
                return false;
            }
        }

        internal static bool IsDebugMode(this IProject project)
        {
            Log.Logger.Verbose($"IsRecognizable for {project.Id}");
            // Debug mode holds only when the variable exists and equals "DebugModeOn" exactly; a
            // missing variable counts as off.
            return project.TryGetEnvironmentVariable(EnvironmentalVariables.DebugMode, out string debugType)
                && debugType == "DebugModeOn";
        }
    }
}
