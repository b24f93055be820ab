/*
 * Exception for invalid project configuration. It derives from the abstract FlexiCaptureException,
 * so a catch on that base type handles it, and each constructor forwards its arguments unchanged
 * to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

namespace BelriVo.FlexiCapture.Common.Extensions.Exceptions {
    [Serializable]
    public class FlexiCaptureInvalidProjectConfigurationException : FlexiCaptureException {
        public FlexiCaptureInvalidProjectConfigurationException() { }
        public FlexiCaptureInvalidProjectConfigurationException(string message) : base(message) { }
        public FlexiCaptureInvalidProjectConfigurationException(string message, Exception innerException) : base(message, innerException) { }
        public FlexiCaptureInvalidProjectConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
