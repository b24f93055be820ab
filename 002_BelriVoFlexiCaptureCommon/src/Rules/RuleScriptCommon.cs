/*
 * Abstract rule script with the same error handling as RuleScript: Execute is left to subclasses.
 * Each ProcessError overload writes the exception or message to the log, sets CheckSucceeded to
 * false and puts a fixed support message in ErrorMessage; isFatal has no effect on this.
 */
using System;
using ABBYY.FlexiCapture;
using Serilog;

namespace BelriVo.FlexiCapture.Common.Rules
{
    public abstract class RuleScriptCommon : IFlexiCaptureScript {
        public IRuleContext Context { get; protected set; }
        protected RuleScriptCommon(IRuleContext context) {
            Context = context;
        }

        public abstract void Execute();
        
        public void ProcessError(Exception ex, bool isFatal = true) {
            Log.Logger.Error($"Exception in RuleScript in Batch {Context.Document.Batch.Id} document {Context.Document.InternalId}: {ex}");
            Context.CheckSucceeded = false;
            Context.ErrorMessage = "Unexpected Error. Please contact support";

        }

        /// <summary>
        /// Only the string overload is virtual, and the Exception overload does not call it, so
        /// overriding this one does not change how exceptions are handled.
        /// </summary>
        public virtual void ProcessError(string message, bool isFatal = true) {
            Log.Logger.Error($"Exception in RuleScript in Batch {Context.Document.Batch.Id} document {Context.Document.InternalId}: {message}");
            Context.CheckSucceeded = false;
            Context.ErrorMessage = "Unexpected Error. Please contact support";
        }


    }
}
