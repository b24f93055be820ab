/*
 * Extension methods on IBatch that read project environment variables, write the next processing
 * stage and error reasons into batch properties, and store or read BatchInfo and
 * BatchStructureInfo as named batch attachments. Stage names are mapped through the
 * ProcessingStatus enum to an integer, which is then written as the batch's forward-to-stage
 * property. Attachments are encrypted with BelrivoEncryption on save and decrypted on read. The
 * one exception is the unencrypted BatchInfo attachment, which is parsed as plain JSON. The Get
 * methods throw when data is absent, while the Try methods return false and leave the out value
 * null or empty.
 */
using System;
using System.Linq;
using System.Security;
using ABBYY.FlexiCapture;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using Belrivo.Conventions.Constants;
using Belrivo.Conventions.Models;
using Belrivo.Conventions.Security;
using Serilog;
using System.Security.Cryptography;
using BelriVo.FlexiCapture.Common.Models.Billing;

namespace BelriVo.FlexiCapture.Common.Extensions {
    public static class BatchExtensions {
        /// <summary>
        /// Checking Has first means a missing name raises FlexiCaptureObjectNotFoundException
        /// instead of depending on what the project returns for unknown names. An empty or
        /// whitespace-only name raises ArgumentNullException even though it is not null.
        /// </summary>
        public static string GetEnvironmentVariable(this IBatch batch, string variableName) {
            if (string.IsNullOrWhiteSpace(variableName))
                throw new ArgumentNullException(nameof(variableName));
            if (!batch.Project.EnvironmentVariables.Has(variableName)) {
                throw new FlexiCaptureObjectNotFoundException($"Cannot find environment variable {variableName}");
            }

            Log.Logger.Verbose($"MarkNextStage for {batch.Id} stageName {variableName}");
            return batch.Project.GetEnvironmentVariable(variableName);
        }
        
        /// <summary>
        /// A blank name still throws rather than returning false. A missing variable returns false
        /// with result set to an empty string. A present one is fetched through
        /// GetEnvironmentVariable, which repeats the Has check.
        /// </summary>
        public static bool TryGetEnvironmentVariable(this IBatch batch, string variableName, out string result) {
            Log.Logger.Information($"MarkNextStage for {batch.Id} stageName {variableName}");
            if (string.IsNullOrWhiteSpace(variableName))
                throw new ArgumentNullException(nameof(variableName));
            result = string.Empty;
            if (!batch.Project.EnvironmentVariables.Has(variableName)) {
                return false;
            }
            
            result = batch.GetEnvironmentVariable(variableName);
            return true; 
        }
        
        /// <summary>
        /// Parsing is case-sensitive against ProcessingStatus member names. Enum.TryParse also
        /// accepts numeric text, so "5" parses to 5 whether or not a member has that value. The
        /// resulting integer is passed to the int overload.
        /// </summary>
        public static void MarkNextStage(this IBatch batch, string stageName) {
            Log.Logger.Information($"MarkNextStage for {batch.Id} stageName {stageName}");
            if (!Enum.TryParse(stageName, out ProcessingStatus id)) 
                throw new FlexiCaptureInvalidOperationException($"The stage {stageName} is not a valid stage");
            batch.MarkNextStage((int) id);
        }
        
        public static void MarkNextStage(this IBatch batch, string stageName, string errorMessage) {
            Log.Logger.Information($"MarkNextStage for {batch.Id} stageName {stageName}");
            // This overload passes ignoreCase true, so a stage name in different letter case still
            // matches here, unlike the one-argument overload.
            if (!Enum.TryParse(stageName, true,  out ProcessingStatus id)) 
                throw new FlexiCaptureInvalidOperationException($"The stage {stageName} is not a valid stage");
            batch.MarkNextStage((int) id, errorMessage);
        }
        
        /// <summary>
        /// The stage id is stored as its decimal string in DocumentForwardToStage, replacing any
        /// earlier value.
        /// </summary>
        public static void MarkNextStage(this IBatch batch, int stageId) {
            Log.Logger.Verbose($"MarkNextStage for {batch.Id} stageId {stageId}");
            batch.Properties.Set(Properties.DocumentForwardToStage, stageId.ToString());
        }
        
        public static void MarkNextStage(this IBatch batch, int stageId, string errormessage) {
            Log.Logger.Verbose($"MarkNextStage for {batch.Id} stageId {stageId}");
            batch.Properties.Set(Properties.DocumentForwardToStage, stageId.ToString());

            // The error text goes to BatchExceptionReason, whereas SetErrorMessage writes
            // DocumentExceptionReason.
            batch.Properties.Set(Properties.BatchExceptionReason, errormessage);

        }

        public static void SetErrorMessage(this IBatch batch, string errorMessage) {
            Log.Logger.Information($"SetErrorMessage for {batch.Id}");
            batch.Properties.Set(Properties.DocumentExceptionReason, errorMessage);

        }

        /// <summary>
        /// A missing attachment raises System.Security.SecurityException. Any failure inside
        /// DecryptObject propagates to the caller.
        /// </summary>
        public static BatchInfo GetBatchInfo(this IBatch batch) {
            Log.Logger.Verbose($"GetBatchInfo for {batch.Id}");
            if (!batch.Attachments.Has(FCConstants.BatchAttachmentName)) 
                throw new SecurityException($"Batch {batch.Name} has no BatchInfo attachment");
            var attachment = batch.Attachments.Get(FCConstants.BatchAttachmentName);
            return BelrivoEncryption.DecryptObject<BatchInfo>(attachment.AsString);
        }

        public static bool TryGetBatchInfo(this IBatch batch, out BatchInfo batchInfo)
        {
            batchInfo = null;
            Log.Logger.Verbose($"TryGetBatchInfo for {batch.Id}");
            // With no attachment the method returns false and batchInfo stays null.
            if (!batch.Attachments.Has(FCConstants.BatchAttachmentName)) return false;
            var attachment = batch.Attachments.Get(FCConstants.BatchAttachmentName);
            // Any exception from decryption is swallowed, so a corrupt attachment yields false
            // with batchInfo still null.
            try {
                Log.Logger.Information($"TryGetBatchInfo attachment for batch {batch.Id} = {attachment.AsString}");
                batchInfo = BelrivoEncryption.DecryptObject<BatchInfo>(attachment.AsString);
                Log.Logger.Verbose($"TryGetBatchInfo for {batch.Id} - success");
                return true;
            } catch {
                //ignored
                return false;
            }
        }

        /// <summary>
        /// This reads a separate attachment, named by BatchUnencryptedAttachmentName, and parses it
        /// directly with Newtonsoft JSON instead of BelrivoEncryption. Parse errors are logged at
        /// Verbose level and reported as false.
        /// </summary>
        public static bool TryGetUnencryptedBatchInfo(this IBatch batch, out BatchInfo batchInfo)
        {
            Log.Logger.Verbose($"TryGetUnencryptedBatchInfo for {batch.Id}");
            batchInfo = null;
            if (!batch.Attachments.Has(FCConstants.BatchUnencryptedAttachmentName)) {
                Log.Logger.Verbose($"TryGetUnencryptedBatchInfo for {batch.Id} no attachment {FCConstants.BatchUnencryptedAttachmentName}");
                return false;
            }
            var attachment = batch.Attachments.Get(FCConstants.BatchUnencryptedAttachmentName);
            Log.Logger.Verbose($"TryGetUnencryptedBatchInfo attachment.AsString: {attachment.AsString}");
            try {
                Log.Logger.Verbose($"TryGetUnencryptedBatchInfo attachment for batch {batch.Id} = {attachment.AsString}");
                batchInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<BatchInfo>(attachment.AsString);
                return true;
            } catch (Exception e) {
                Log.Logger.Verbose($"TryGetUnencryptedBatchInfo for {batch.Id} - error '{e}' extracting for {attachment.AsString}");
                return false;
            }
        }

        /// <summary>
        /// force defaults to true, so an existing BatchInfo attachment is normally overwritten.
        /// With force false, an existing attachment raises SecurityException. An existing
        /// attachment is reused rather than added a second time.
        /// </summary>
        public static void SaveBatchInfo(this IBatch batch, BatchInfo batchInfo, bool force = true)
        {
            Log.Logger.Verbose($"Caving batch info to {batch.Id}");
            if (!force && batch.Attachments.Has(FCConstants.BatchAttachmentName))//if it is already in place
                throw new SecurityException($"Batch {batch.Name} already has BatchInfo attachment");
            var attachment = batch.Attachments.Has(FCConstants.BatchAttachmentName)
                    ? batch.Attachments.Get(FCConstants.BatchAttachmentName)
                    : batch.Attachments.AddNew(FCConstants.BatchAttachmentName);
            // The encrypted text is assigned first and then uploaded in the following call.
            attachment.AsString = BelrivoEncryption.EncryptObject(batchInfo); 
            attachment.UploadAttachment();
        }

        /// <summary>
        /// A batch without the page-count property reads as 0 pages. Text such as "12" returns 12,
        /// while non-integer text such as "12a" throws FlexiCaptureInvalidOperationException.
        /// </summary>
        public static int GetCurrentAmountOfPages(this IBatch batch)
        {
            if (!batch.Properties.Has(Properties.BatchPagesAmount))
                return 0;
            if (!int.TryParse(batch.Properties.Get(Properties.BatchPagesAmount), out var amount))
                throw new FlexiCaptureInvalidOperationException($"Wrong value of the parameter {Properties.BatchPagesAmount}");
            return amount;
        }

        /// <summary>
        /// Follows the same pattern as GetBatchInfo for the structure attachment: a missing
        /// attachment throws SecurityException and decryption errors propagate.
        /// </summary>
        internal static BatchStructureInfo GetBatchStructureInfo(this IBatch batch) {
            Log.Logger.Verbose($"BatchStructureInfo for {batch.Id}");
            if (!batch.Attachments.Has(FCConstants.BatchStructureAttachmentName))
                throw new SecurityException($"Batch {batch.Name} has no BatchStructureInfo attachment");
            var attachment = batch.Attachments.Get(FCConstants.BatchStructureAttachmentName);
            return BelrivoEncryption.DecryptObject<BatchStructureInfo>(attachment.AsString);
        }

        /// <summary>
        /// Unlike TryGetBatchInfo, a decryption failure here is logged at Error level with the
        /// exception before false is returned.
        /// </summary>
        internal static bool TryGetBatchStructureInfo(this IBatch batch, out BatchStructureInfo structureInfo)
        {
            Log.Logger.Verbose($"TryGetBatchInfo for {batch.Id}");
            structureInfo = null;
            if (!batch.Attachments.Has(FCConstants.BatchStructureAttachmentName)) return false;
            var attachment = batch.Attachments.Get(FCConstants.BatchStructureAttachmentName);
            try {
                Log.Logger.Information($"TryGetBatchInfo attachment = {attachment.AsString}");
                structureInfo = BelrivoEncryption.DecryptObject<BatchStructureInfo>(attachment.AsString);
                return true;
            } catch (Exception e) {
                Log.Error(e, $"The attempt to get BatchStructureInfo from batch {batch.Id} failed");
                return false;
            }
        }

        /// <summary>
        /// force defaults to false here, the opposite of SaveBatchInfo, so a second save without
        /// force true throws SecurityException.
        /// </summary>
        internal static void SaveBatchStructureInfo(this IBatch batch, BatchStructureInfo batchStructureInfo, bool force = false)
        {
            Log.Logger.Verbose($"Saving BatchStructureInfo to {batch.Id} forced: {force}");
            if (!force && batch.Attachments.Has(FCConstants.BatchStructureAttachmentName))//if it is already in place
                throw new SecurityException($"Batch {batch.Name} already has BatchStructureInfo attachment");
            var attachment = batch.Attachments.Has(FCConstants.BatchStructureAttachmentName)
                    ? batch.Attachments.Get(FCConstants.BatchStructureAttachmentName)
                    : batch.Attachments.AddNew(FCConstants.BatchStructureAttachmentName);
            attachment.AsString =  BelrivoEncryption.EncryptObject(batchStructureInfo); 
            attachment.UploadAttachment();
        }
    }
}
