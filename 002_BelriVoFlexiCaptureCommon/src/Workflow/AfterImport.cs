/*
 * Import stage that makes sure a whole batch carries valid batch info before later stages use it.
 * Execute follows one decision chain. Encrypted info is checked and kept as it is. Plain info is
 * checked, given the company group id of the batch creator from the project database, saved
 * through SaveBatchInfo, and then its plain attachment is removed. With no info at all, new info
 * is built with default processing parameters. Info whose name, creator or export variant does not
 * fit throws FlexiCaptureSecurityException, which FcScriptAgent logs as fatal.
 */
using System;
using System.Linq;
using ABBYY.FlexiCapture;
using Belrivo.Cloud.Clients.FlexiCapture.DataSet;
using Belrivo.Conventions.Constants;
using Belrivo.Conventions.Models;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Helpers;
using Serilog;

namespace BelriVo.FlexiCapture.Common.Workflow
{
    /// <summary>
    /// This script can process only full Batch.
    /// </summary>
    public class AfterImport : BatchProcessingStageCommon
    {
        public AfterImport(IBatch batch, IDocuments documents, IProcessingCallback processing)
            : base(batch, documents, processing)
        {
            // The base constructor can take the batch from the documents, but this check looks at
            // the batch argument itself, so a stage created only from documents fails here.
            if (batch == null) throw new ArgumentException($"Stage {nameof(AfterImport)}. Can process only full batches.Check that all documents of the batch belong to the same task (are on the same stage at least)");
        }

        public override void Execute()
        {
            ValidateBatch();
        }

        private void ValidateBatch()
        {
            // Passing true lets a batch with no info at all get fresh info instead of failing.
            CheckOrCreateBatchInfo(true);

        }

        private void CheckOrCreateBatchInfo(bool canCreateNewInfoIfOldInfoIsNotValid) {
            if (Batch.TryGetBatchInfo(out var batchInfo))
            {
                Log.Logger.Information($"ButBatchInfo for batch '{Batch.Id}' exists and is encrypted ");
                // Invalid encrypted info is neither repaired nor replaced; the stage stops with a
                // security exception.
                if (!BatchInfoIsValid(batchInfo)) throw new FlexiCaptureSecurityException($"Invalid BatchInfoFor batch {Batch.Id}");
                Log.Logger.Information($"ButBatchInfo for batch '{Batch.Id}' is valid ");
            }
            else
            {
                if (Batch.TryGetUnencryptedBatchInfo(out var unencryptedInfo))
                {
                    Log.Logger.Information($"ButBatchInfo for batch '{Batch.Id}' exists and is NOT encrypted ");
                    if (!BatchInfoIsValid(unencryptedInfo))
                        throw new FlexiCaptureSecurityException($"Invalid BatchInfoFor batch {Batch.Id}");
                    Log.Logger.Information($"ButBatchInfo for batch '{Batch.Id}' is valid ");

                    // Only this branch and new creation fill CompanyIdentifier; encrypted info
                    // keeps the value it was saved with.
                    var databaseHelper = new DatabaseHelper(Batch.GetEnvironmentVariable(Constants.EnvironmentalVariables.ProjectDatabaseConnectionString));

                    var companyIdentifier = databaseHelper.GetCompanyGroupIdByUsername(Batch.CreatedBy.Name);
                    unencryptedInfo.CompanyIdentifier = companyIdentifier.ToString();

                    EncryptBatchInfo(unencryptedInfo);
                }
                else
                {
                    // When creation is not allowed, a batch without any info fails as a missing
                    // object, which FcScriptAgent logs as a warning.
                    if (!canCreateNewInfoIfOldInfoIsNotValid)
                        throw new FlexiCaptureObjectNotFoundException(
                            $"Can't find batch info attachment for batch '{Batch.Id}' " +
                            $"and the creation of new BatchInfo is prohibited");
                    CreateAndSaveNewBatchInfo();
                }
            }
        }
        /// <summary>
        /// The encrypted info is saved before the plain attachment is removed, so only one copy
        /// remains afterwards and a failed save leaves the unencrypted copy in place.
        /// </summary>
        private void EncryptBatchInfo(BatchInfo batchInfo)
        {
           Batch.SaveBatchInfo(batchInfo);
            if (Batch.Attachments.Has(FCConstants.BatchUnencryptedAttachmentName))
                Batch.Attachments.Delete(FCConstants.BatchUnencryptedAttachmentName);
        }

        private void CreateAndSaveNewBatchInfo() {
            Log.Logger.Information($"Creating BatchInfoForBatch {Batch.Id}");
            var databaseHelper = new DatabaseHelper(Batch.GetEnvironmentVariable(Constants.EnvironmentalVariables.ProjectDatabaseConnectionString));
            var companyIdentifier = databaseHelper.GetCompanyGroupIdByUsername(Batch.CreatedBy.Name);

            // New info copies the batch's own name and creator, so it passes BatchInfoIsValid on
            // later runs as long as CreateDefaultParams gives a defined export variant.
            var newBatchInfo = new BatchInfo
            {
                BatchName = Batch.Name,
                UserIdentifier = Batch.CreatedBy.Name,
                CompanyIdentifier = companyIdentifier.ToString() ,
                FlexiCaptureProcessingParams = FlexiCaptureProcessingParams.CreateDefaultParams(),
                AdditionalInfo = "None"
            };

            Log.Logger.Verbose("New batch info was created");
            Batch.SaveBatchInfo(newBatchInfo);
            if (Batch.Attachments.Has(FCConstants.BatchUnencryptedAttachmentName))
                Batch.Attachments.Delete(FCConstants.BatchUnencryptedAttachmentName);
        }


        private bool BatchInfoIsValid(BatchInfo batchInfo)
        {
            Log.Logger.Verbose("checkng whether the existing batchInfo is valid");
            var databaseHelper = new DatabaseHelper(Batch.GetEnvironmentVariable(Constants.EnvironmentalVariables.ProjectDatabaseConnectionString));

            // All three conditions must hold. For example, info named "B1" by creator "user1",
            // checked against batch "B1" created by "user1", passes only if its export variant is
            // not Undefined. Names are compared case-sensitively.
            return  batchInfo.BatchName == Batch.Name 
                && batchInfo.UserIdentifier == Batch.CreatedBy.Name
                && batchInfo.FlexiCaptureProcessingParams.WtExportVariants != WTExportVariants.Undefined;
        }
        /// <summary>
        /// Checks whether the batch creator is among the project's tenant administrators, comparing
        /// names without regard to case; a creator that cannot be found throws.
        /// </summary>
        private bool BatchWasCreatedByBelrivoPortal()
        {
            Log.Logger.Verbose($"Calling BatchWasCreatedByBelrivoPortal for batch {Batch.Id}");



            var databaseHelper = new DatabaseHelper(Batch.GetEnvironmentVariable(Constants.EnvironmentalVariables.ProjectDatabaseConnectionString));
            Log.Logger.Verbose($"GetTenantAdministratorsUserNamesByProjectId call for batch {Batch.Id}");
            var adminNames = databaseHelper.GetTenantAdministratorsUserNamesByProjectId(Batch.Project.Id).ToList();
            var creator = GetCreator() ?? throw new FlexiCaptureObjectNotFoundException("Cannot find creator for batch "+ Batch.Name);
            Log.Logger.Verbose("creator " + creator);
            return adminNames.Any(admin => admin.Equals(creator, StringComparison.InvariantCultureIgnoreCase));
        }

        private string GetCreator()
        {
            // Looks for the creator in this order: the batch's CreatedBy name, the UserIdentifier
            // of the plain info, then that of the encrypted info.
            string result = Batch.CreatedBy?.Name;
            result = result ?? (Batch.TryGetUnencryptedBatchInfo(out var unencryptedInfo)
                 ? unencryptedInfo.UserIdentifier
                 : null);
            result = result??Batch.GetBatchInfo().UserIdentifier;
            return result;


        }







    }
}
