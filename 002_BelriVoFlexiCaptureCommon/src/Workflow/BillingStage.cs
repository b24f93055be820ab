/*
 * Charges the portal for pages recognized since the structure snapshot was taken. Execute reads
 * the client's email from the batch info. It counts newly recognized pages by comparing a fresh
 * BatchStructureInfo with the one ComputeBatchStructureStage saved, then logs in to the portal and
 * asks it to deduct that count. ComputeBatchStructureStage must therefore run first, or there is
 * no snapshot and the stage throws a security exception. A failed login or deduction sends the
 * batch to "Fail" and throws.
 */
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using Serilog;
using BelriVo.FlexiCapture.Common.Billing;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Models.Billing;
using EnvironmentalVariables = BelriVo.FlexiCapture.Common.Constants.EnvironmentalVariables;

namespace BelriVo.FlexiCapture.Common.Workflow
{
    public class BillingStage :BatchProcessingStageCommon
    {
       

        public BillingStage(IBatch batch, IDocuments documents, IProcessingCallback processing) 
            : base(batch, documents, processing) { }


        public override void Execute()
        {
            var clientsEMail = GetClientsEMail();
            Log.Logger.Verbose("BillingStage: email "+ clientsEMail);
            GetBillingCount(out var pagesCount, out var documentCount);
            Log.Logger.Information($"{nameof(BillingStage)}: pagesCount {pagesCount}, documentCount {documentCount} ");
            SendBillingToPortal(clientsEMail, pagesCount, documentCount);
        }
        private void GetBillingCount(out int pagesCount, out int documentCount)
        {

            // Built from the batch as it is now; the saved snapshot is read separately, and this
            // stage does not update it.
            var batchStructureInfo = new BatchStructureInfo(Batch);
            Log.Logger.Verbose($"{nameof(BillingStage)}: email {batchStructureInfo}");
            if (!Batch.TryGetBatchStructureInfo(out var existingBatchStructureInfo))
            {
                throw new FlexiCaptureSecurityException($"Batch {Batch.Id} No BatchStructureInfo after recognition! ");
            }

           var pagesBeforeCount = existingBatchStructureInfo.GetRecognizedPagesCount();
           var pagesAfterCount = batchStructureInfo.GetRecognizedPagesCount();


            Log.Logger.Information($"{nameof(BillingStage)}: pagesBefore {pagesBeforeCount}, pagesAfter {pagesAfterCount} ");

            // A count below the snapshot is refused as a security error instead of being billed as
            // zero or a negative number.
            if (pagesAfterCount < pagesBeforeCount)
                throw new FlexiCaptureSecurityException($"Batch {Batch.Id} pagesAfter '{pagesAfterCount}'< pagesBefore {pagesBeforeCount}");

            // Zero recognized pages now also fails, even when the snapshot was zero too.
            if (pagesAfterCount == 0)
                throw new FlexiCaptureSecurityException($"Batch {Batch.Id} : no recognized pages");
            // Only the growth is billed: a snapshot of 2 pages with 5 now bills 3, and an equal
            // nonzero count bills 0.
            pagesCount = pagesAfterCount - pagesBeforeCount;
            documentCount = 0;

        }

        
        private void SendBillingToPortal(string email, int pagesCount, int documentCount) {

            // Portal credentials come from project environment variables through ScriptContext;
            // only whether a password is present is logged, never its value.
            var portalLogin = ScriptContext.Project.GetEnvironmentVariable(EnvironmentalVariables.PortalLogin);
            var portalPassword = ScriptContext.Project.GetEnvironmentVariable(EnvironmentalVariables.PortalPassword);

            Log.Logger.Verbose("BillingStage: login "+ portalLogin + ", password provided " + !string.IsNullOrEmpty(portalPassword) + " ");
            var portalAuthObject = new PortalAuthorization(portalLogin , portalPassword);

            // No token means nothing is deducted; the batch goes to "Fail" and the stage
            // throws.
            if (!portalAuthObject.TryGetAuthToken(out var accessToken, out var errorMessage))
            {
                var extendedInfo = "CheckUserStatusStage failed: " + errorMessage;
                Log.Logger.Error(extendedInfo);
                Batch.MarkNextStage("Fail");
                throw new FlexiCaptureInvalidOperationException(extendedInfo);
            }
            Log.Logger.Verbose("BillingStage: Auth success ");

            var pageDeductionHook = new PageDeductionHook(accessToken);

            // A failed deduction routes the batch to "Fail" with the portal's message, then
            // throws.
            if (!pageDeductionHook.DeductPages(email,GetProjectName(),pagesCount,1,out var hookErrorMessage))
            {
                var extendedInfo = "CheckUserStatusStage failed: " + hookErrorMessage;
                Log.Logger.Error(extendedInfo);
                Batch.MarkNextStage("Fail", hookErrorMessage);
                throw new FlexiCaptureInvalidOperationException(extendedInfo);
            }

        }

        private string GetProjectName()
        {
            return ScriptContext.Project.Name;
        }

       


        /// <summary>
        /// The UserIdentifier stored in the batch info serves as the client's email for billing.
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
