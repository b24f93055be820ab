/*
 * Runs the after-import script on a fresh host batch and checks the batch info it leaves behind.
 * The three cases are a default info when none exists, the portal's plain attachment turned into
 * the encrypted one, and errors when the creator has no company group or the stored info belongs
 * to another batch. Results are read from the callback's error list and from the batch
 * attachments.
 */
using ABBYY.FlexiCapture;
using Belrivo.Cloud.Clients.FlexiCapture.DataSet;
using Belrivo.Conventions.Constants;
using Belrivo.Conventions.Models;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Workflow;
using Newtonsoft.Json;
using Xunit;

namespace BelriVo.FlexiCapture.Common.Tests
{
    public class AfterImportTests
    {
        /// <summary>
        /// Wraps the script in the agent, so a failure lands in the returned callback's errors
        /// instead of escaping the test.
        /// </summary>
        private static ProcessingCallback Run(Batch batch)
        {
            var processing = new ProcessingCallback();
            new FcScriptAgent(new AfterImport(batch, batch.Documents, processing)).Process();
            return processing;
        }

        [Fact]
        public void WithoutInfo_StoresNewEncryptedInfoWithTheCreatorsCompany()
        {
            var batch = Host.NewBatch();

            // No info was stored before, so the script builds one from the creator and the default
            // processing parameters.
            Assert.Empty(Run(batch).Errors);

            var info = batch.GetBatchInfo();
            Assert.Equal(Host.AcmeId, info.CompanyIdentifier);
            Assert.Equal(Host.Alice, info.UserIdentifier);
            Assert.Equal(WorkflowTypes.Unattanded, info.FlexiCaptureProcessingParams.WorkflowType);
            Assert.Equal(CreateDocumentOptions.ForEachFile, info.FlexiCaptureProcessingParams.WtAssemblingRules);
            Assert.True(info.FlexiCaptureProcessingParams.WtExportVariants.HasFlag(WTExportVariants.ExportToPDF));
        }

        [Fact]
        public void PortalInfo_IsGivenTheCompanyAndStoredEncrypted()
        {
            var batch = Host.NewBatch();
            var portalInfo = new BatchInfo
            {
                BatchName = batch.Name, UserIdentifier = Host.Alice, CompanyIdentifier = "forged", AdditionalInfo = "from portal",
                FlexiCaptureProcessingParams = new FlexiCaptureProcessingParams { WtExportVariants = WTExportVariants.ExportToCSV }
            };
            // The portal's info claims another company; the script replaces it with the creator's
            // company and keeps the other fields.
            batch.Attachments.AddNew(FCConstants.BatchUnencryptedAttachmentName).AsString = JsonConvert.SerializeObject(portalInfo);

            Assert.Empty(Run(batch).Errors);

            // After the run the plain attachment is gone, and the readable text no longer appears
            // in the stored attachment.
            Assert.False(batch.Attachments.Has(FCConstants.BatchUnencryptedAttachmentName));
            Assert.DoesNotContain("from portal", batch.Attachments.Get(FCConstants.BatchAttachmentName).AsString);
            var info = batch.GetBatchInfo();
            Assert.Equal(Host.AcmeId, info.CompanyIdentifier);
            Assert.Equal("from portal", info.AdditionalInfo);
            Assert.Equal(WTExportVariants.ExportToCSV, info.FlexiCaptureProcessingParams.WtExportVariants);
        }

        [Fact]
        public void InvalidInfoOrCreatorWithoutCompany_IsASecurityError()
        {
            var batch = Host.NewBatch(Host.Bob);
            var errors = Run(batch).Errors;
            // The second user is only in a plain group, so no company group is found and no info
            // is stored.
            Assert.Equal("Cannot find company group for the user 'bob@example.com'", Assert.Single(errors));
            Assert.False(batch.Attachments.Has(FCConstants.BatchAttachmentName));

            var other = Host.NewBatch();
            other.SaveBatchInfo(new BatchInfo { BatchName = "another batch", UserIdentifier = Host.Alice, FlexiCaptureProcessingParams = FlexiCaptureProcessingParams.CreateDefaultParams() });
            // The stored info decrypts but names a different batch and carries no company, so it
            // is reported as invalid.
            Assert.Equal("Invalid BatchInfoFor batch 7", Assert.Single(Run(other).Errors));
        }
    }
}
