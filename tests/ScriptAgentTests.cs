/*
 * Checks how the script agent runs a list of scripts: a failure is reported through the script it
 * came from, and the agent goes on to the next script. Batch and document stages write the message
 * to their own callback and comment, while rule scripts fail their rule context with a generic
 * message. The logger test checks that the agent sets up its own logger only when none is
 * configured, and otherwise shares the configured one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ABBYY.FlexiCapture;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Rules;
using BelriVo.FlexiCapture.Common.Workflow;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace BelriVo.FlexiCapture.Common.Tests
{
    public class ScriptAgentTests
    {
        /// <summary>
        /// Records that it ran and throws the given failure if there is one; with null it runs
        /// cleanly.
        /// </summary>
        private class BatchStage : BatchProcessingStageCommon
        {
            private readonly Exception _failure;
            public BatchStage(IBatch batch, IProcessingCallback processing, Exception failure) : base(batch, null, processing) => _failure = failure;
            public bool Ran { get; private set; }
            public override void Execute() { Ran = true; if (_failure != null) throw _failure; }
        }

        private class DocumentStage : DocumentProcessingStageCommon
        {
            public DocumentStage(IDocument document, IProcessingCallback processing) : base(document, processing) { }
            public override void Execute() => throw new FlexiCaptureObjectNotFoundException("no such field");
        }

        private class Rule : RuleScript
        {
            public Rule(IRuleContext context) : base(context) { }
            public override void Execute() => throw new InvalidOperationException("rule broke");
        }

        private class CommonRule : RuleScriptCommon
        {
            public CommonRule(IRuleContext context) : base(context) { }
            public override void Execute() => throw new FlexiCaptureSecurityException("rule refused");
        }

        /// <summary>
        /// Collects the events a configured logger emits so the test can count them.
        /// </summary>
        private class Events : List<LogEvent>, ILogEventSink
        {
            public void Emit(LogEvent logEvent) => Add(logEvent);
        }

        [Fact]
        public void Process_ReportsEachFailureThroughItsOwnScriptAndGoesOn()
        {
            var batch = Host.NewBatch();
            var document = batch.Documents[0];
            var batchProcessing = new ProcessingCallback();
            var documentProcessing = new ProcessingCallback();
            var rule = new RuleContext(document);
            var commonRule = new RuleContext(document);
            var last = new BatchStage(batch, new ProcessingCallback(), null);

            // The clean stage comes last to show that the earlier failures did not stop the run.
            new FcScriptAgent(new List<IFlexiCaptureScript>
            {
                new BatchStage(batch, batchProcessing, new FlexiCaptureInvalidOperationException("stage broke")),
                new DocumentStage(document, documentProcessing), new Rule(rule), new CommonRule(commonRule), last
            }).Process();

            // The batch stage's message goes to its own callback and the batch comment, and the
            // document stage does the same for the document.
            Assert.Equal("stage broke", Assert.Single(batchProcessing.Errors));
            Assert.Equal("stage broke", batch.Comment);
            Assert.Equal("no such field", Assert.Single(documentProcessing.Errors));
            Assert.Equal("no such field", document.Comment);
            foreach (var context in new[] { rule, commonRule })
            {
                Assert.False(context.CheckSucceeded);
                // Both rule kinds get the same fixed message rather than the exception's text.
                Assert.Equal("Unexpected Error. Please contact support", context.ErrorMessage);
            }
            Assert.True(last.Ran);
        }

        [Fact]
        public void ProcessError_FatalIsAnErrorOtherwiseAWarning()
        {
            var batch = Host.NewBatch();
            var processing = new ProcessingCallback();
            var stage = new BatchStage(batch, processing, null);
            // The message form counts as fatal and becomes an error. An exception passed with
            // false becomes a warning and also sets the batch comment.
            stage.ProcessError("fatal");
            stage.ProcessError(new Exception("minor"), false);
            Assert.Equal(new[] { "fatal" }, processing.Errors);
            Assert.Equal(new[] { "minor" }, processing.Warnings);
            Assert.Equal("minor", batch.Comment);

            var document = batch.Documents[0];
            var documentStage = new DocumentStage(document, processing);
            // The document stage writes into the same callback, so errors collect in call order,
            // and its warning becomes the document comment.
            documentStage.ProcessError(new Exception("document minor"), false);
            documentStage.ProcessError("document fatal");
            Assert.Equal(new[] { "fatal", "document fatal" }, processing.Errors);
            Assert.Equal("document minor", document.Comment);
        }

        [Fact]
        public void Logger_DatabaseLoggerOnlyWhenNoneIsConfiguredAndAHostsOneServesEveryScript()
        {
            var batch = Host.NewBatch();
            // Flushing resets the static logger to Serilog's silent one, so the agent's
            // constructor has to install a real logger.
            Log.CloseAndFlush();
            new FcScriptAgent(new BatchStage(batch, new ProcessingCallback(), null));
            Assert.IsType<Serilog.Core.Logger>(Log.Logger);

            var events = new Events();
            var configured = new LoggerConfiguration().WriteTo.Sink(events).CreateLogger();
            // The agent keeps a logger configured beforehand, and each of the two failing stages
            // logs its exception once through it.
            Log.Logger = configured;
            var failure = new FlexiCaptureInvalidOperationException("stage broke");
            new FcScriptAgent(new[] { new BatchStage(batch, new ProcessingCallback(), failure), new BatchStage(batch, new ProcessingCallback(), failure) }).Process();
            Assert.Same(configured, Log.Logger);
            Assert.Equal(2, events.Count(e => e.Exception == failure));
            // Resets the static logger so later tests do not write to this sink.
            Log.CloseAndFlush();
        }
    }
}
