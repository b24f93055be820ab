/*
 * Abstract base for this library's FlexiCapture exceptions. Its protected constructors mean only
 * subclasses are created, and the serialization constructor supports the Serializable derived
 * types.
 */
using System;
using System.Runtime.Serialization;

namespace BelriVo.FlexiCapture.Common.Extensions.Exceptions {
    [Serializable]
    public abstract class FlexiCaptureException : Exception {
        protected FlexiCaptureException() { }
        protected FlexiCaptureException(string message) : base(message) { }
        protected FlexiCaptureException(string message, Exception innerException) : base(message, innerException) { }
        protected FlexiCaptureException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
