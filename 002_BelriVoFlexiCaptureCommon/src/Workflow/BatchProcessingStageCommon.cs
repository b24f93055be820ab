/*
 * Base for stages that work on a whole batch. The constructor settles Batch and Documents from
 * whichever argument is given. The ProcessError overloads turn a failure into an error or a
 * warning on the processing callback, and the exception overload also copies the message into the
 * batch comment.
 */
using ABBYY.FlexiCapture;
using Serilog;
using System;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Logger;

namespace BelriVo.FlexiCapture.Common.Workflow
{
    public abstract class BatchProcessingStageCommon :IHasLoggableBatch, IFlexiCaptureScript
    {
        public IBatch Batch { get; private set; }
        public IDocuments Documents { get; private set; }

        public IProcessingCallback Processing { get; private set; }
        protected BatchProcessingStageCommon(IBatch batch, IDocuments documents, IProcessingCallback processing)
        {
            // If batch is null, the first document's batch is used; if both are null, construction
            // fails.
            Batch = batch ?? documents?[0].Batch ?? throw new ArgumentNullException($"batch in {GetType()}");
            Documents = documents ?? batch.Documents ?? throw new ArgumentNullException($"documents in {GetType()}");
            // Processing is stored without a check, yet every ProcessError call needs it.
            Processing = processing;
        }

        public abstract void Execute();

        public virtual void ProcessError(string errorMessage, bool isFatal = true)
        {
            
            Log.Logger.Error($"Exception in {nameof(BatchProcessingStageCommon)} in Batch {Batch.Id} : {errorMessage}");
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
            Log.Logger.Error($"Exception in {nameof(BatchProcessingStageCommon)} in Batch {Batch.Id} : {ex}");
            ProcessError(ex.Message, isFatal);
            Batch.Comment = ex.Message;

        }

    }
}
