/*
 * Gate stage that asks the portal whether the batch's client may be billed for this project before
 * processing goes on. It logs in with the project's portal credentials and reads the client email
 * from the batch info. It then calls CheckUserStatusHook.CanBillUser with the email and the
 * project name. A failed login or a refusal marks the next stage "Fail" and throws
 * FlexiCaptureInvalidOperationException, which FcScriptAgent logs as an error.
 */
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using Serilog;
using BelriVo.FlexiCapture.Common;
using BelriVo.FlexiCapture.Common.Billing;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Models.Billing;
using EnvironmentalVariables = BelriVo.FlexiCapture.Common.Constants.EnvironmentalVariables;

namespace BelriVo.FlexiCapture.Common.Workflow
{
    public class CheckUserStatusStage :BatchProcessingStageCommon
    {
       

        public CheckUserStatusStage(IBatch batch, IDocuments documents, IProcessingCallback processing) 
            : base(batch, documents, processing) { }


        public override void Execute()
        {

            // Credentials are read from project environment variables through ScriptContext, not
            // from the batch; only the login and whether a password exists are logged.
            var portalLogin = ScriptContext.Project.GetEnvironmentVariable(EnvironmentalVariables.PortalLogin);
            Log.Logger.Verbose("CheckUserStatusStage : login " + portalLogin);
            var portalPassword = ScriptContext.Project.GetEnvironmentVariable(EnvironmentalVariables.PortalPassword);
            Log.Logger.Verbose($"{nameof(CheckUserStatusStage)} : password provided {!string.IsNullOrEmpty(portalPassword)}");
            var portalAuthObject = new PortalAuthorization(portalLogin , portalPassword);

            if (!portalAuthObject.TryGetAuthToken(out var accessToken, out var errorMessage))
            {
                var extendedInfo = "CheckUserStatusStage failed: " + errorMessage;
                Log.Logger.Error(extendedInfo);
                // Failure routes the batch to "Fail" and then throws, so the agent also
                // reports the error.
                Batch.MarkNextStage("Fail");
                throw new FlexiCaptureInvalidOperationException(extendedInfo);
            }

            // The email is read only after login succeeds, so a login failure routes the batch to
            // "Fail" even if its batch info cannot be read.
            var clientsEMail = GetClientsEMail();
            Log.Logger.Verbose("CheckUserStatusStage : email " + clientsEMail);

            var checkUserStatusHook = new CheckUserStatusHook(accessToken);
            // A refusal routes the batch to "Fail" with the portal's message and stops the
            // workflow here.
            if (!checkUserStatusHook.CanBillUser(clientsEMail,GetProjectName(),out var checkStatusHookErrorMessage))
            {
                var extendedInfo = "CheckUserStatusStage failed: " + checkStatusHookErrorMessage;
                Log.Logger.Error(extendedInfo);
                Batch.MarkNextStage("Fail", checkStatusHookErrorMessage);
                throw new FlexiCaptureInvalidOperationException(extendedInfo);
            }
            Log.Logger.Verbose("CheckUserStatusStage : Billing Success " + clientsEMail);
        }

        private string GetProjectName()
        {
            return  ScriptContext.Project.Name;
        }

       


        /// <summary>
        /// The client email is the UserIdentifier from the batch info; the Documents fallback is
        /// tried only if Batch is null.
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
