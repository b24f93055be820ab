/*
 * Contract for a runnable script that reports errors as fatal by default.
 */
using System;

namespace BelriVo.FlexiCapture.Common
{
    public interface IFlexiCaptureScript
    {
        void Execute();
        void ProcessError(string message, bool isFatal = true);
        void ProcessError(Exception ex, bool isFatal = true);
    }
}
