/*
 * Runs one or more IFlexiCaptureScript instances in order, so that an exception in one script does
 * not stop the others. Each failure is logged at a level chosen by its exception type, with
 * context text from GetLogInfo. It is then passed back to the failing script through ProcessError.
 * Both constructors first make sure a Serilog logger is active, creating one only when the static
 * logger is still the silent default. Only in that case does Process flush and close the logger at
 * the end.
 */
using System;
using System.Collections.Generic;
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using Serilog;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;
using BelriVo.FlexiCapture.Common.Logger;
using BelriVo.FlexiCapture.Common.Logger.Extensions;

namespace BelriVo.FlexiCapture.Common
{
    public class FcScriptAgent
    {
        public IEnumerable<IFlexiCaptureScript> Scripts { get; private set; }
        /// <summary>
        /// Set only when SetupLogger installed its own logger; Process reads it to decide whether
        /// this agent owns the logger and must close it.
        /// </summary>
        private bool _loggerCreated;
        public FcScriptAgent(IFlexiCaptureScript script)
        {
            if (script == null) throw new ArgumentNullException(nameof(script));
            Scripts = new List<IFlexiCaptureScript> { script };
            SetupLogger();
        }


        public FcScriptAgent(IEnumerable<IFlexiCaptureScript> scripts)
        {
            Scripts = scripts ?? throw new ArgumentNullException(nameof(scripts));
            SetupLogger();
        }

        private void SetupLogger() {
            // Serilog's static Log.Logger is a silent logger until a host assigns one, so this
            // type-name match detects that nothing is configured yet; a logger the host set up is
            // kept as it is.
            if (Log.Logger.GetType().Name == "SilentLogger")
            {
                Log.Logger = Logger.Logger.Create();
                _loggerCreated = true;
            }
        }

        public void Process()
        {

            foreach (var flexiCaptureScript in Scripts)
            {
                try
                {

                    flexiCaptureScript.Execute();

                }
                catch (FlexiCaptureObjectNotFoundException e)
                {
                    // The specific FlexiCapture exceptions are caught before Exception, which
                    // takes everything else. A missing object is logged as a warning and an
                    // invalid operation as an error; the rest are logged as fatal. Each catch
                    // calls ProcessError with isFatal at its default.
                    Log.Warning(e, $"FlexiCapture object was not found: {e}, {GetLogInfo(flexiCaptureScript)}");
                    flexiCaptureScript.ProcessError(e);
                }
                catch (FlexiCaptureInvalidOperationException e)
                {
                    Log.Error(e, $"Invalid operation: {e}, {GetLogInfo(flexiCaptureScript)}");
                    flexiCaptureScript.ProcessError(e);
                }
                catch (FlexiCaptureSecurityException e)
                {
                    Log.Fatal(e, $"FlexiCaptureSecurityException: {e}, {GetLogInfo(flexiCaptureScript)}");
                    flexiCaptureScript.ProcessError(e);

                }
                catch (FlexiCaptureInvalidProjectConfigurationException e) {
                    Log.Fatal(e, $"FlexiCaptureInvalidProjectConfigurationException: {e}, {GetLogInfo(flexiCaptureScript)}");
                    flexiCaptureScript.ProcessError(e);
                }
                catch (Exception e)
                {
                    Log.Fatal(e, $"Unexpected error: {e}, {GetLogInfo(flexiCaptureScript)}");
                    flexiCaptureScript.ProcessError(e);
                }


            }
            // Flushes once every script has run, so log events are written even if the host ends
            // the process right after this call; a logger the host configured is left to the host.
            if (_loggerCreated) Log.CloseAndFlush();
        }

        /// <summary>
        /// Builds the context text for a log line. If the script's own GetLoggableInfo throws, it
        /// falls back to the batch, then to the document, of a script that exposes one, and finally
        /// to a fixed text.
        /// </summary>
        private string GetLogInfo(IFlexiCaptureScript flexiCaptureScript) {
            try
            {
                return flexiCaptureScript.GetLoggableInfo();
            }
            catch (Exception e)
            {
                Log.Logger.Warning(e,"Exception when getting flexiCaptureScript.GetLoggableInfo()");
                if (flexiCaptureScript is IHasLoggableBatch batch) return batch.Batch.GetLoggableInfo();
                if (flexiCaptureScript is IHasLoggableDocument document) return document.Document.GetLoggableInfo();
                return "No loggable property in the IFlexiCaptureScript ";
            }
        }
    }
}
