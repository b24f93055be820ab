/*
 * Reads and writes per-document workflow flags in document properties. A stage is stored as its
 * numeric text, set by name or by id, read back as a stage name, and cleared with an empty string.
 * Error text goes to both the comment and a property, and the recognition flag is kept as boolean
 * text.
 */
using ABBYY.FlexiCapture;
using Serilog;
using System;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;

namespace BelriVo.FlexiCapture.Common.Extensions
{
    public static class DocumentExtensions
    {
        public static void MarkNextStage(this IDocument document, string stageName)
        {
            // Enum.TryParse is case-sensitive here, and it also accepts numeric text, so "500"
            // parses to Verification and an undefined "7" still parses to 7.
            if (!Enum.TryParse(stageName, out ProcessingStatus processingStatus))

                throw new FlexiCaptureInvalidOperationException($"Document {document.Id}, The stage {stageName} is not a valid stage");

            // Stores the number, not the name, so "Export" is written as "800".
            MarkNextStage(document, (int)processingStatus);
            Log.Logger.Verbose("MarkNextStage for " + document.Id + " stageName " + stageName);
        }

        public static void MarkNextStage(this IDocument document, int stageId)
        {
            Log.Logger.Verbose($"MarkNextStage for {document.Id} stageId {stageId}");
            document.Properties.Set(Properties.DocumentForwardToStage, stageId.ToString());
        }

        public static bool TryGetNextStage(this IDocument document, out string stageName)
        {
            try
            {
                Log.Logger.Verbose("TryGetNextStage for " + document.Id + " ");
                // int.Parse throws on empty or non-numeric text, so after UnmarkNextStage this
                // method returns false rather than throwing.
                int stageId =
                    int.Parse(document.Properties.Get(Properties.DocumentForwardToStage));

                // An undefined id comes back as its digits, so 42 gives "42".
                stageName = ((ProcessingStatus)stageId).ToString();
                return true;
            }
            catch
            {
                stageName = null;
                return false;
            }
        }
        public static void UnmarkNextStage(this IDocument document)
        {
            Log.Logger.Verbose("UnmarkNextStage for " + document.Id + " ");
            // The empty string is what TryGetNextStage reads as no stage.
            document.Properties.Set(Properties.DocumentForwardToStage, string.Empty);
        }

        public static void SetErrorMessage(this IDocument document, string errorMessage)
        {
            Log.Logger.Verbose("UnmarkNextStage for " + document.Id + " err " + errorMessage);
            document.Comment = errorMessage;
            // The text is kept both on the document comment and in its own property.
            document.Properties.Set(Properties.DocumentExceptionReason, errorMessage);
        }

        public static void MarkAsNotRecognizable(this IDocument document, bool doNotRecognize)
        {
            Log.Logger.Information($"MarkAsNotRecognizable for {document.Id} doNotRecognize {doNotRecognize}");
            document.Properties.Set(Properties.DocumentDoNotRecognize, doNotRecognize.ToString());
        }

        public static bool IsRecognizable(this IDocument document)
        {
            Log.Logger.Verbose("IsRecognizable for " + document.Id + " doNotRecognize");
            // bool.ToString gives "True", the same text MarkAsNotRecognizable writes for true, so
            // only that exact value reports false.
            return !document.Properties.Get(Properties.DocumentDoNotRecognize).Equals(true.ToString());
        }
    }
}
