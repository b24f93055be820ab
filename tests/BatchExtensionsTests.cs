/*
 * Exercises the batch extension methods on a host batch. It covers environment variables, routing
 * to a next stage by name or code, the page count property, and batch info stored encrypted or
 * read as plain JSON. Each plain form throws where its try form returns false with an empty or
 * null value, so the tests check both forms on the same batch.
 */
using System.Security;
using Belrivo.Conventions.Constants;
using Belrivo.Conventions.Models;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using Xunit;

namespace BelriVo.FlexiCapture.Common.Tests
{
    public class BatchExtensionsTests
    {
        [Fact]
        public void EnvironmentVariables_MissingOneThrowsOrIsFalse()
        {
            var batch = Host.NewBatch();
            // The host writes the portal login into every new project, and the batch reads it
            // through that project.
            Assert.Equal(Host.PortalLogin, batch.GetEnvironmentVariable(EnvironmentalVariables.PortalLogin));
            Assert.Throws<FlexiCaptureObjectNotFoundException>(() => batch.GetEnvironmentVariable("Missing"));
            Assert.False(batch.TryGetEnvironmentVariable("Missing", out var missing));
            Assert.Equal(string.Empty, missing);
            Assert.True(batch.TryGetEnvironmentVariable(EnvironmentalVariables.PortalLogin, out var login));
            Assert.Equal(Host.PortalLogin, login);
        }

        [Fact]
        public void MarkNextStage_ByNameIsCaseSensitiveWithAMessageNot()
        {
            var batch = Host.NewBatch();
            // Stage names map to codes: "Verification" is stored as 500 and "export" as 800. The
            // one-argument form matches names case-sensitively, while the form with a reason
            // accepts "export" in lower case. "Exceptions" is rejected even with a reason.
            batch.MarkNextStage("Verification");
            Assert.Equal("500", batch.Properties.Get(Properties.DocumentForwardToStage));
            Assert.Throws<FlexiCaptureInvalidOperationException>(() => batch.MarkNextStage("verification"));
            Assert.Throws<FlexiCaptureInvalidOperationException>(() => batch.MarkNextStage("Exceptions", "reason"));

            batch.MarkNextStage("export", "sent back");
            Assert.Equal("800", batch.Properties.Get(Properties.DocumentForwardToStage));
            Assert.Equal("sent back", batch.Properties.Get(Properties.BatchExceptionReason));

            // A numeric stage is stored as its decimal text, with no name lookup.
            batch.MarkNextStage(3);
            Assert.Equal("3", batch.Properties.Get(Properties.DocumentForwardToStage));
            // The error message goes to the document exception reason and leaves the earlier batch
            // exception reason untouched.
            batch.SetErrorMessage("broken");
            Assert.Equal("broken", batch.Properties.Get(Properties.DocumentExceptionReason));
            Assert.Equal("sent back", batch.Properties.Get(Properties.BatchExceptionReason));
        }

        [Fact]
        public void GetCurrentAmountOfPages_MissingIsZeroNonNumberThrows()
        {
            var batch = Host.NewBatch();
            // A batch without the pages property counts as zero pages; a value that is not a whole
            // number throws instead of being rounded.
            Assert.Equal(0, batch.GetCurrentAmountOfPages());
            batch.Properties.Set(Properties.BatchPagesAmount, 12);
            Assert.Equal(12, batch.GetCurrentAmountOfPages());
            batch.Properties.Set(Properties.BatchPagesAmount, "12.5");
            Assert.Throws<FlexiCaptureInvalidOperationException>(() => batch.GetCurrentAmountOfPages());
        }

        [Fact]
        public void BatchInfo_IsStoredEncryptedAndReadBack()
        {
            var batch = Host.NewBatch();
            // Before any save, the plain read throws a security exception while the try form only
            // returns false.
            Assert.Throws<SecurityException>(() => batch.GetBatchInfo());
            Assert.False(batch.TryGetBatchInfo(out _));

            batch.SaveBatchInfo(new BatchInfo { BatchName = batch.Name, UserIdentifier = Host.Alice, CompanyIdentifier = "10" });
            // The user identifier must not appear in readable form in the stored attachment.
            Assert.DoesNotContain(Host.Alice, batch.Attachments.Get(FCConstants.BatchAttachmentName).AsString);
            Assert.True(batch.TryGetBatchInfo(out var info));
            Assert.Equal(Host.Alice, info.UserIdentifier);
            // With false as the second argument, saving to this batch, which already holds info,
            // throws a security exception.
            Assert.Throws<SecurityException>(() => batch.SaveBatchInfo(info, false));

            // Plain JSON written over the encrypted attachment does not read back: the try form
            // fails and sets the output to null.
            batch.Attachments.Get(FCConstants.BatchAttachmentName).AsString = "{\"UserIdentifier\":\"mallory\"}";
            Assert.False(batch.TryGetBatchInfo(out info));
            Assert.Null(info);
        }

        [Fact]
        public void UnencryptedBatchInfo_IsPlainJson()
        {
            var batch = Host.NewBatch();
            // The unencrypted attachment is absent at first, reads as plain JSON once added, and
            // text that does not parse makes the try form return false.
            Assert.False(batch.TryGetUnencryptedBatchInfo(out _));
            var attachment = batch.Attachments.AddNew(FCConstants.BatchUnencryptedAttachmentName);
            attachment.AsString = "{\"UserIdentifier\":\"alice@example.com\"}";
            Assert.True(batch.TryGetUnencryptedBatchInfo(out var info));
            Assert.Equal(Host.Alice, info.UserIdentifier);
            attachment.AsString = "not json";
            Assert.False(batch.TryGetUnencryptedBatchInfo(out _));
        }
    }
}
