/*
 * Tests document extensions on a document with four fields: stage routing and error text, the
 * recognizable flag, flattening of nested fields, and mapping fields onto a plain class.
 * NewDocument's values exercise conversion with a number, an ISO date-time, a value that cannot be
 * parsed as a number, and a group link with no value. MapToClass is driven either by a
 * field-to-property dictionary or by MappingConfig objects that add defaults and time-zone shifts.
 */
using System;
using ABBYY.FlexiCapture;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Mapping;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace BelriVo.FlexiCapture.Common.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Target of the mapping: Discount is nullable so an unparsable value can end up null, and
        /// Note has no matching field in the document.
        /// </summary>
        public class Invoice
        {
            public int Quantity { get; set; }
            public int? Discount { get; set; }
            public DateTime Date { get; set; }
            public string Note { get; set; }
        }

        /// <summary>
        /// "Discount" holds "none", which does not parse as an int, and no "Note" field exists, so
        /// the mapping tests can reach both failure paths.
        /// </summary>
        private static Document NewDocument()
        {
            var document = Host.NewBatch().AddDocument(1);
            document.Children.Add(new Field("Link", TExportFieldType.EFT_GroupInChild));
            document.Children.Add(new Field("Quantity", value: "12"));
            document.Children.Add(new Field("Date", value: "2024-01-02T10:00:00"));
            document.Children.Add(new Field("Discount", value: "none"));
            return document;
        }

        [Fact]
        public void Routing_StoresTheStageCodeAndReadsItBack()
        {
            var document = NewDocument();
            // A new document has no stage; after marking, code 500 is stored and read back as the
            // name "Verification".
            Assert.False(document.TryGetNextStage(out _));
            document.MarkNextStage("Verification");
            Assert.Equal("500", document.Properties.Get(Properties.DocumentForwardToStage));
            Assert.True(document.TryGetNextStage(out var stage));
            Assert.Equal("Verification", stage);
            Assert.Throws<FlexiCaptureInvalidOperationException>(() => document.MarkNextStage("verification"));

            // Unmarking clears the stage, so the try read returns false and sets null.
            document.UnmarkNextStage();
            Assert.False(document.TryGetNextStage(out stage));
            Assert.Null(stage);

            // For a document the error message also becomes its comment.
            document.SetErrorMessage("unreadable");
            Assert.Equal("unreadable", document.Comment);
            Assert.Equal("unreadable", document.Properties.Get(Properties.DocumentExceptionReason));
        }

        [Fact]
        public void Recognizable_UntilMarkedNotRecognizable()
        {
            var document = NewDocument();
            Assert.True(document.IsRecognizable());
            // Passing false resets the flag, so the mark can be undone.
            document.MarkAsNotRecognizable(true);
            Assert.False(document.IsRecognizable());
            document.MarkAsNotRecognizable(false);
            Assert.True(document.IsRecognizable());
        }

        [Fact]
        public void GeAllSubFields_FlattensClassesTablesAndRepeatingGroups()
        {
            var fields = new FieldList
            {
                new Field("Header", TExportFieldType.EFT_Class) { Children = new FieldList { new Field("A"), new Field("B") } },
                new Field("Lines", TExportFieldType.EFT_Table) { Children = new FieldList { new Field("C") } },
                new Field("Group", TExportFieldType.EFT_RepeatingGroup) { Items = new FieldList { new Field("D"), new Field("E") } },
                new Field("Link", TExportFieldType.EFT_GroupInChild),
                new Field("Empty", TExportFieldType.EFT_RepeatingGroup),
                new Field("Leaf")
            };
            // Classes and tables contribute their children and repeating groups their items, while
            // an empty repeating group stays as itself. The group-in-child link yields a null
            // entry, so callers must allow nulls. Called on one field, it flattens that field
            // alone.
            Assert.Equal(new[] { "A", "B", "C", "D", "E", null, "Empty", "Leaf" }, fields.GeAllSubFields().Select(f => f?.Name));
            Assert.Equal(new[] { "A", "B" }, fields[0].GeAllSubFields().Select(f => f.Name));
        }

        [Fact]
        public void MapToClass_ConvertsFieldsAndAppliesTheConfig()
        {
            var document = NewDocument();
            // Quantity "12" becomes 12, and Discount "none" ends up null under this config. Note
            // has no field and takes its default. Date 10:00 shifted by a difference of 2 becomes
            // 12:00.
            var invoice = document.MapToClass<Invoice>(new Dictionary<string, MappingConfig>
            {
                ["Quantity"] = new MappingConfig { PropertyName = nameof(Invoice.Quantity) },
                ["Discount"] = new MappingConfig { PropertyName = nameof(Invoice.Discount) },
                ["Note"] = new MappingConfig { PropertyName = nameof(Invoice.Note), UseDefaultValue = true, DefaultValue = "none given" },
                ["Date"] = new DateTimeMappingConfig { PropertyName = nameof(Invoice.Date), TimeZoneDifference = 2 }
            });
            Assert.Equal(12, invoice.Quantity);
            Assert.Null(invoice.Discount);
            Assert.Equal("none given", invoice.Note);
            Assert.Equal(new DateTime(2024, 1, 2, 12, 0, 0), invoice.Date);

            // A difference of -1.5 moves 10:00 to 08:30, and ConvertToUtc then converts that local
            // time to UTC, so the expected value depends on the machine's time zone.
            var utc = document.MapToClass<Invoice>(new Dictionary<string, MappingConfig>
            {
                ["Date"] = new DateTimeMappingConfig { PropertyName = nameof(Invoice.Date), TimeZoneDifference = -1.5, ConvertToUtc = true }
            });
            Assert.Equal(new DateTime(2024, 1, 2, 8, 30, 0).ToUniversalTime(), utc.Date);
        }

        [Fact]
        public void MapToClass_FailsOnMissingFieldsAndParseErrors()
        {
            var document = NewDocument();
            // Three cases each throw a project configuration error: a field missing from the
            // document, an unparsable value mapped by name, and a property the class lacks.
            Assert.Throws<FlexiCaptureInvalidProjectConfigurationException>(() =>
                document.MapToClass<Invoice>(new Dictionary<string, string> { ["Note"] = nameof(Invoice.Note) }));
            Assert.Throws<FlexiCaptureInvalidProjectConfigurationException>(() =>
                document.MapToClass<Invoice>(new Dictionary<string, string> { ["Discount"] = nameof(Invoice.Discount) }));
            Assert.Throws<FlexiCaptureInvalidProjectConfigurationException>(() =>
                document.MapToClass<Invoice>(new Dictionary<string, string> { ["Quantity"] = "Missing" }));
            // Passing true lets the unparsable value map to null instead of throwing.
            Assert.Null(document.MapToClass<Invoice>(new Dictionary<string, string> { ["Discount"] = nameof(Invoice.Discount) }, true).Discount);
            // A date config pointed at the unparsable Discount field leaves Date at its default,
            // and the call does not throw.
            Assert.Equal(default, document.MapToClass<Invoice>(new Dictionary<string, MappingConfig>
            {
                ["Discount"] = new DateTimeMappingConfig { PropertyName = nameof(Invoice.Date), TimeZoneDifference = -1 }
            }).Date);
        }
    }
}
