/*
 * Exception for a lookup that finds nothing; GetEnvironmentVariable throws it when the project
 * lacks the named variable. It derives directly from Exception rather than FlexiCaptureException,
 * so catching that base type misses it.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace BelriVo.FlexiCapture.Common.Extensions.Exceptions {
    [Serializable]
    public class FlexiCaptureObjectNotFoundException : Exception {
        public FlexiCaptureObjectNotFoundException() { }
        public FlexiCaptureObjectNotFoundException(string message) : base(message) { }
        public FlexiCaptureObjectNotFoundException(string objectType, string message) : base(message) { }
        public FlexiCaptureObjectNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        public FlexiCaptureObjectNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
