/*
 * Exception for operations given invalid input, such as an unrecognised stage name or an
 * unparsable page count. It derives directly from Exception, so catching FlexiCaptureException
 * does not catch it.
 */
using System;
using System.Runtime.Serialization;

namespace BelriVo.FlexiCapture.Common.Extensions.Exceptions {
    [Serializable]
    public class FlexiCaptureInvalidOperationException : Exception {
        public FlexiCaptureInvalidOperationException() { }
        public FlexiCaptureInvalidOperationException(string message) : base(message) { }
        public FlexiCaptureInvalidOperationException(string message, Exception innerException) : base(message, innerException) { }
        public FlexiCaptureInvalidOperationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
