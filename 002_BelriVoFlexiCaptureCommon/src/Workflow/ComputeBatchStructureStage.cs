/*
 * Records a snapshot of the batch structure that BillingStage later compares against. On the first
 * pass, when no snapshot exists, the batch must not have any recognized pages yet, or the stage
 * throws. The snapshot is then saved with force, so each run replaces the one before.
 */
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using Serilog;
using System.Runtime.CompilerServices;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Logger;
using BelriVo.FlexiCapture.Common.Logger.Extensions;
using BelriVo.FlexiCapture.Common.Models.Billing;

namespace BelriVo.FlexiCapture.Common.Workflow
{
    public class ComputeBatchStructureStage : BatchProcessingStageCommon
    {
       
        public ComputeBatchStructureStage(IBatch batch, IDocuments documents, IProcessingCallback processing) : base(batch, documents, processing) { }

        public override void Execute()
        {
            var batchStructureInfo = new BatchStructureInfo(Batch);
            Log.Logger.Verbose($"{nameof(ComputeBatchStructureStage)}: batchStructureInfo {batchStructureInfo}");
            if (!Batch.TryGetBatchStructureInfo(out var existingBatchStructureInfo))
            {
                Log.Logger.Information($"Batch '{Batch.Id}' does not have BatchStructureInfo. First Time To Recognition!");
                // Example: a new batch with 0 recognized pages is saved as the baseline, while one
                // that already shows 4 recognized pages is refused.
                if (batchStructureInfo.HasRecognizedPages())
                {
                    throw new FlexiCaptureInvalidOperationException($"Batch {Batch.Id} on FirstTime Recognition has recognized pages");
                }
            }

            Batch.SaveBatchStructureInfo(batchStructureInfo, force: true);
        }
    }
}
