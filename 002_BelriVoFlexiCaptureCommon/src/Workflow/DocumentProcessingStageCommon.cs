/*
 * Base for stages that work on one document, handling errors like the batch base class does. A
 * document is required at construction. ProcessError sends the message to the processing callback
 * as an error or, when isFatal is false, as a warning, and the exception overload also stores the
 * message in the document's comment.
 */
using System;
using ABBYY.FlexiCapture;
using Serilog;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Logger;

namespace BelriVo.FlexiCapture.Common.Workflow
{
    public abstract class DocumentProcessingStageCommon : IHasLoggableDocument, IFlexiCaptureScript
    {
        public IDocument Document { get; private set; }
        public IProcessingCallback Processing { get; private set; }
        
        protected DocumentProcessingStageCommon(IDocument document, IProcessingCallback processing)
        {
            Document = document ?? throw new ArgumentNullException($"Document in {GetType()}");
            // Processing is not checked for null, but both ProcessError overloads depend on it.
            Processing = processing;
        }

        public abstract void Execute();

        public virtual void ProcessError(string errorMessage, bool isFatal = true)
        {
            Log.Logger.Error($"Exception in {nameof(BatchProcessingStageCommon)} in Batch {Document.Batch.Id} Document {Document.Id} : {errorMessage}");
            if (isFatal)
            {
                Processing.ReportError(errorMessage);
            }
            else
            {
                Processing.ReportWarning(errorMessage);
            }

        }

        public virtual void ProcessError(Exception ex, bool isFatal = true)
        {
            Log.Logger.Error($"Exception in {nameof(BatchProcessingStageCommon)} in Batch {Document.Batch.Id} Document {Document.Id} : {ex}");
            ProcessError(ex.Message, isFatal);
            Document.Comment = ex.Message;

        }


    }
}
