/*
 * Covers helpers around the scripts: string conversion, project environment variables and debug
 * mode, the database logger and its level, loggable descriptions, and the processing parameters'
 * defaults and change events. The logger has no project argument, so it reads its connection
 * string and debug mode from the project that Host.NewProject made current.
 */
using System;
using System.Collections.Generic;
using ABBYY.FlexiCapture;
using Belrivo.Cloud.Clients.FlexiCapture.DataSet;
using Belrivo.Conventions.Models;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Helpers;
using BelriVo.FlexiCapture.Common.Logger.Extensions;
using BelriVo.FlexiCapture.Common.Workflow;
using Serilog.Events;
using Xunit;
using DatabaseLogger = BelriVo.FlexiCapture.Common.Logger.Logger;

namespace BelriVo.FlexiCapture.Common.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void TryConvertTo_HandlesNullablesAndTypesWithoutTryParse()
        {
            // For a nullable target an empty string converts to null, but a plain int fails. A
            // type without a parsing form, such as Uri, fails and yields null.
            Assert.True("".TryConvertTo<int?>(out var empty));
            Assert.Null(empty);
            Assert.True("5".TryConvertTo<int?>(out var five));
            Assert.Equal(5, five);
            Assert.False("".TryConvertTo<int>(out _));
            Assert.False("x".TryConvertTo<int?>(out _));
            Assert.False("http://a/".TryConvertTo<Uri>(out var uri));
            Assert.Null(uri);
        }

        [Fact]
        public void ProjectVariables_DebugModeOnlyForDebugModeOn()
        {
            var project = Host.NewProject();
            Assert.Equal(Host.PortalLogin, project.GetEnvironmentVariable(EnvironmentalVariables.PortalLogin));
            Assert.Throws<FlexiCaptureObjectNotFoundException>(() => project.GetEnvironmentVariable("Missing"));
            // A blank name counts as missing and yields an empty string.
            Assert.False(project.TryGetEnvironmentVariable(" ", out var blank));
            Assert.Equal(string.Empty, blank);

            // Debug mode needs exactly "DebugModeOn"; any other casing leaves it off.
            Assert.False(project.IsDebugMode());
            project.EnvironmentVariables.Set(EnvironmentalVariables.DebugMode, "debugmodeon");
            Assert.False(project.IsDebugMode());
            project.EnvironmentVariables.Set(EnvironmentalVariables.DebugMode, "DebugModeOn");
            Assert.True(project.IsDebugMode());
        }

        [Fact]
        public void Logger_StripsTheProviderAndIsVerboseInDebugMode()
        {
            var project = Host.NewProject();
            // The provider prefix the host adds to the variable is removed, leaving the server's
            // own connection string.
            Assert.Equal(Host.Sql.ConnectionString, DatabaseLogger.GetConnectionString());
            // Without debug mode the logger starts at Information; in debug mode Verbose is
            // enabled as well.
            Assert.False(DatabaseLogger.Create().IsEnabled(LogEventLevel.Debug));
            Assert.True(DatabaseLogger.Create().IsEnabled(LogEventLevel.Information));

            project.EnvironmentVariables.Set(EnvironmentalVariables.DebugMode, "DebugModeOn");
            Assert.True(DatabaseLogger.Create().IsEnabled(LogEventLevel.Verbose));

            // An empty connection string variable makes the call throw a plain Exception.
            project.EnvironmentVariables.Set(EnvironmentalVariables.LoggingDbConnectionString, "");
            Assert.Throws<Exception>(() => DatabaseLogger.GetConnectionString());
        }

        [Fact]
        public void GetLoggableInfo_DescribesScriptsPropertiesRuleContextsAndExceptions()
        {
            var batch = Host.NewBatch();
            batch.Properties.Set("Stage", "500");
            var script = new AfterImport(batch, batch.Documents, new ProcessingCallback());
            // The script's description names its full type and lists the batch it holds.
            var scriptInfo = script.GetLoggableInfo();
            Assert.Contains(typeof(AfterImport).FullName, scriptInfo);
            Assert.Contains("'Batch' :", scriptInfo);

            // Properties are written as name and value pairs in this exact spacing.
            Assert.Equal(" IProperties :  Name='Stage' : Value='500' ", batch.Properties.GetLoggableInfo());

            var context = new RuleContext(batch.Documents[0]);
            context.Fields.Add(new Field("Total", value: "secret"));
            // Field values in a rule context are left out and only names appear, so "secret" never
            // reaches the text.
            Assert.Equal(" Fields in rule context :  Name='Total' ", context.GetLoggableInfo());

            // Typed as object, so the object form of GetLoggableInfo is used; it still writes the
            // exception's type and message.
            object exception = new FlexiCaptureInvalidOperationException("stage broke");
            Assert.Contains("FlexiCaptureInvalidOperationException: stage broke", exception.GetLoggableInfo());
        }

        [Fact]
        public void ProcessingParams_DefaultsAndNotifiesOnEveryAssignment()
        {
            var defaults = FlexiCaptureProcessingParams.CreateDefaultParams();
            Assert.Equal(WorkflowTypes.Unattanded, defaults.WorkflowType);
            Assert.Equal(CreateDocumentOptions.ForEachFile, defaults.WtAssemblingRules);
            Assert.Equal(WTExportVariants.ExportToXML | WTExportVariants.ExportToXLS | WTExportVariants.ExportToCSV
                | WTExportVariants.ExportToTXT | WTExportVariants.ExportToTIFF | WTExportVariants.ExportToPDF, defaults.WtExportVariants);

            var changed = new List<string>();
            defaults.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            // Every assignment raises PropertyChanged, in assignment order, even when the value is
            // unchanged.
            defaults.WorkflowType = defaults.WorkflowType;
            defaults.WtExportVariants = WTExportVariants.Undefined;
            defaults.WtAssemblingRules = defaults.WtAssemblingRules;
            Assert.Equal(new[] { "WorkflowType", "WtExportVariants", "WtAssemblingRules" }, changed);
        }
    }
}
