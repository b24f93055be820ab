/*
 * Names of batch and document properties; the document extensions use these as keys to store
 * stage, error and recognition flags.
 */
namespace BelriVo.FlexiCapture.Common.Constants
{
    public static class Properties
    {
        public static readonly string BatchPagesAmount = nameof(BatchPagesAmount);
        public static readonly string BatchForwardToStage = nameof(BatchForwardToStage);
        public static readonly string DocumentForwardToStage = nameof(DocumentForwardToStage);
        public static readonly string BatchExceptionReason = nameof(BatchExceptionReason);
        public static readonly string DocumentExceptionReason = nameof(DocumentExceptionReason);

        /// <summary>
        /// Holds "True" or "False" as written by MarkAsNotRecognizable.
        /// </summary>
        public static readonly string DocumentDoNotRecognize = nameof(DocumentDoNotRecognize);

    }
}
