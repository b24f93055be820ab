/*
 * Runs the portal-facing stages on batches whose stored info names a user. The stages check the
 * user's paid plan, take the structure snapshot that billing compares against, bill recognized
 * pages, and notify of export results. Each helper wraps a stage in the script agent and returns
 * its callback. The shared portal server records deductions and notifications, which the tests
 * read afterwards.
 */
using System;
using System.Linq;
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using Belrivo.Conventions.Models;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Workflow;
using Xunit;

namespace BelriVo.FlexiCapture.Common.Tests
{
    public class PortalStagesTests
    {
        /// <summary>A batch of ten pages whose stored info names the user.</summary>
        private static Batch NewBatch(string email, bool paid)
        {
            // Paid status is kept by the shared portal server, so it holds for every later batch
            // with the same email.
            if (paid) Host.Portal.MarkPaid(email);
            var batch = Host.NewBatch(email, 10);
            batch.SaveBatchInfo(new BatchInfo { BatchName = batch.Name, UserIdentifier = email });
            return batch;
        }

        private static ProcessingCallback Run(Batch batch, Func<Batch, ProcessingCallback, IFlexiCaptureScript> stage)
        {
            var processing = new ProcessingCallback();
            new FcScriptAgent(stage(batch, processing)).Process();
            return processing;
        }

        private static ProcessingCallback CheckUserStatus(Batch batch) =>
            Run(batch, (b, p) => new CheckUserStatusStage(b, b.Documents, p));

        private static ProcessingCallback Billing(Batch batch) => Run(batch, (b, p) => new BillingStage(b, b.Documents, p));

        private static ProcessingCallback ComputeStructure(Batch batch) =>
            Run(batch, (b, p) => new ComputeBatchStructureStage(b, b.Documents, p));

        private static void Recognize(Batch batch, int pages)
        {
            // Marks the first pages of the only document as recognized by giving them a section
            // name; earlier marks stay.
            foreach (var page in ((Document) batch.Documents[0]).Pages.GetRange(0, pages)) page.SectionName = "Invoice";
        }

        [Fact]
        public void CheckUserStatus_PassesPaidUsersAndFailsTheBatchOtherwise()
        {
            Assert.Empty(CheckUserStatus(NewBatch("paid-check@example.com", true)).Errors);

            var unpaid = NewBatch("unpaid-check@example.com", false);
            var error = Assert.Single(CheckUserStatus(unpaid).Errors);
            Assert.Equal("CheckUserStatusStage failed: The user 'unpaid-check@example.com' has no paid plan", error);
            // An unpaid user fails the batch: the error is prefixed with the stage name, the
            // reason is stored on the batch, and the next stage is the fail status code.
            Assert.Equal("The user 'unpaid-check@example.com' has no paid plan", unpaid.Properties.Get(Properties.BatchExceptionReason));
            Assert.Equal(((int) ProcessingStatus.Fail).ToString(), unpaid.Properties.Get(Properties.DocumentForwardToStage));

            var wrongPassword = NewBatch("paid-check@example.com", true);
            // Changes the current project's password, so the portal rejects the login and the
            // stage routes to 1000. This lasts until the next NewBatch creates a fresh project.
            ScriptContext.Project.EnvironmentVariables.Set(EnvironmentalVariables.PortalPassword, "wrong");
            Assert.Equal("CheckUserStatusStage failed: Wrong portal login or password", Assert.Single(CheckUserStatus(wrongPassword).Errors));
            Assert.Equal("1000", wrongPassword.Properties.Get(Properties.DocumentForwardToStage));
        }

        [Fact]
        public void Billing_DeductsThePagesRecognizedSinceTheSnapshot()
        {
            var batch = NewBatch("paid-billing@example.com", true);
            // The first snapshot has none recognized, so recognizing 3 bills 3. The second
            // snapshot records 3, so recognizing all 10 bills 7 more, giving deductions of 3 and
            // 7.
            Assert.Empty(ComputeStructure(batch).Errors);
            Recognize(batch, 3);
            Assert.Empty(Billing(batch).Errors);
            // Sent back to recognition: the new snapshot replaces the stored one.
            Assert.Empty(ComputeStructure(batch).Errors);
            Recognize(batch, 10);
            Assert.Empty(Billing(batch).Errors);

            var deductions = Host.Portal.Deductions.Where(d => d.Email == "paid-billing@example.com").ToArray();
            Assert.Equal(new[] { 3, 7 }, deductions.Select(d => d.PagesCount));
            // The deduction carries the project name the host gave the project.
            Assert.Equal("Invoices", deductions[1].ProjectName);
        }

        [Fact]
        public void Billing_RefusesWithoutSnapshotFewerOrNoRecognizedPages()
        {
            var noSnapshot = NewBatch("paid-refused@example.com", true);
            Recognize(noSnapshot, 2);
            // Billing without a prior snapshot is refused.
            Assert.Contains("No BatchStructureInfo after recognition", Assert.Single(Billing(noSnapshot).Errors));

            var fewer = NewBatch("paid-refused@example.com", true);
            // Recognizing 5 and taking a snapshot again makes 5 the base. Clearing every section
            // and recognizing 4 gives fewer pages than that base, which is refused.
            ComputeStructure(fewer);
            Recognize(fewer, 5);
            ComputeStructure(fewer);
            foreach (var page in ((Document) fewer.Documents[0]).Pages) page.SectionName = "";
            Recognize(fewer, 4);
            Assert.Contains("pagesAfter '4'< pagesBefore 5", Assert.Single(Billing(fewer).Errors));

            var none = NewBatch("paid-refused@example.com", true);
            ComputeStructure(none);
            // A snapshot followed by no recognized pages is refused as well, and none of these
            // refused batches charged the user.
            Assert.Contains("no recognized pages", Assert.Single(Billing(none).Errors));
            Assert.DoesNotContain(Host.Portal.Deductions, d => d.Email == "paid-refused@example.com");
        }

        [Fact]
        public void NotifyOfExportResults_IsRecordedByThePortal()
        {
            var batch = NewBatch("export@example.com", false);

            // The user's paid status plays no part here; the portal records a notification
            // carrying the batch id.
            Assert.Empty(Run(batch, (b, p) => new NotifyOfExportResultsStage(b, b.Documents, p)).Errors);

            var notification = Assert.Single(Host.Portal.Notifications, n => n.Email == "export@example.com");
            Assert.Equal(batch.Id, notification.BatchId);
        }
    }
}
