/*
 * Tells the portal that export of a batch has finished, identifying the batch by client email,
 * project name and batch id. It logs in with the project's portal credentials, reads the email
 * from the batch info and calls NotifyOfExportResults.Notify. Either failure routes the batch to
 * "Fail" and throws FlexiCaptureInvalidOperationException for FcScriptAgent to log and report.
 */
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using Serilog;
using BelriVo.FlexiCapture.Common.Billing;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Models.Billing;

namespace BelriVo.FlexiCapture.Common.Workflow
{
    public class NotifyOfExportResultsStage :BatchProcessingStageCommon
    {
       

        public NotifyOfExportResultsStage(IBatch batch, IDocuments documents, IProcessingCallback processing) 
            : base(batch, documents, processing) { }


        public override void Execute()
        {
            // Unlike the other portal stages, this one logs nothing about the credentials.
            var portalLogin = ScriptContext.Project.GetEnvironmentVariable(EnvironmentalVariables.PortalLogin);
            var portalPassword = ScriptContext.Project.GetEnvironmentVariable(EnvironmentalVariables.PortalPassword);
            // Authentication comes first; on failure the batch is routed to the "Fail" stage
            // before the stage throws.
            var portalAuthObject = new PortalAuthorization(portalLogin , portalPassword);

            if (!portalAuthObject.TryGetAuthToken(out var accessToken, out var errorMessage))
            {
                var extendedInfo = "CheckUserStatusStage failed: " + errorMessage;
                Log.Logger.Error(extendedInfo);
                Batch.MarkNextStage("Fail");
                throw new FlexiCaptureInvalidOperationException(extendedInfo);
            }

            // The email is looked up only after login succeeds; it is the UserIdentifier stored in
            // the batch info.
            var clientsEMail = GetClientsEMail();
            

            // The token from the login is the only credential the notifier receives.
            var notifyOfExportResults = new NotifyOfExportResults(accessToken);
            // A failed notification routes the batch to "Fail" with the portal's message,
            // then throws.
            if (!notifyOfExportResults.Notify(clientsEMail , GetProjectName(),Batch.Id, out var notifyErrorMessage))
            {
                var extendedInfo = "CheckUserStatusStage failed: " + notifyErrorMessage;
                Log.Logger.Error(extendedInfo);
                Batch.MarkNextStage("Fail", notifyErrorMessage);
                throw new FlexiCaptureInvalidOperationException(extendedInfo);
            }
        }

        private string GetProjectName()
        {
            return ScriptContext.Project.Name;
        }

      


        /// <summary>
        /// Falls back to the first document's batch only when Batch is null; with neither
        /// available, it throws a not-found error.
        /// </summary>
        private string GetClientsEMail() {
            if (Batch != null)
                return Batch.GetBatchInfo().UserIdentifier;
            if (Documents != null && Documents.Count > 0) {
                return Documents[0].Batch.GetBatchInfo().UserIdentifier;
            }

            throw new FlexiCaptureObjectNotFoundException($"Stage {nameof(CheckUserStatusStage)}. batch is null and Documents is null");
        }
    }
}
