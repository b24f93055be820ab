/*
 * Serializable exception for security failures that derives directly from Exception. It is
 * distinct from System.Security.SecurityException, which the batch attachment helpers throw
 * instead.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace BelriVo.FlexiCapture.Common.Extensions.Exceptions {
    [Serializable]
    public class FlexiCaptureSecurityException : Exception {
        public FlexiCaptureSecurityException() { }
        public FlexiCaptureSecurityException(string message) : base(message) { }
        public FlexiCaptureSecurityException(string message, Exception innerException) : base(message, innerException) { }
        public FlexiCaptureSecurityException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
