/*
 * Builds a Serilog logger that writes events to the "Logs" table of the SQL Server database named
 * by a FlexiCapture project environment variable. The public Create reads and cleans that
 * connection string, then passes it to the internal overload, which sets the minimum level to
 * Information, or Verbose in project debug mode.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using ABBYY.FlexiCapture.FCTools;
using Serilog;
using Serilog.Exceptions;
using Serilog.Sinks.MSSqlServer;
using BelriVo.FlexiCapture.Common.Extensions;

namespace BelriVo.FlexiCapture.Common.Logger
{
    public static class Logger
    {
        public static ILogger Create()
        {
            var connectionString = GetConnectionString();

            return Create(connectionString);
        }
        
        internal static ILogger Create(string loggingConnectionString)
        {
            // Each event carries log-context properties and structured exception details.
            var loggerConfiguration = new LoggerConfiguration().MinimumLevel.Information().Enrich.FromLogContext()
                .Enrich
                .WithExceptionDetails().WriteTo.MSSqlServer(loggingConnectionString, "Logs");

            // This must run before CreateLogger, because the built logger keeps the level it had
            // at that moment.
            if (ScriptContext.Project.IsDebugMode())
            {
                loggerConfiguration.MinimumLevel.Verbose();
            }

            return loggerConfiguration.CreateLogger();
        }

        internal static string GetConnectionString()
        {
            // When there is no project, the whole expression is null, and the exception below is
            // thrown.
            var loggingDbConnectionString =
                ScriptContext.Project?.EnvironmentVariables.Get(Constants.EnvironmentalVariables
                    .LoggingDbConnectionString);


            // An OLE DB provider clause is removed case-insensitively, with spaces allowed around
            // '='. For example, "Provider = SQLOLEDB.1;Data Source=x" becomes "Data Source=x".
            if (!string.IsNullOrWhiteSpace(loggingDbConnectionString)) return Regex.Replace(loggingDbConnectionString, @"Provider[ ]*=[ ]*SQLOLEDB\.1;", string.Empty, RegexOptions.IgnoreCase);
            
            throw new Exception($"Default database connection string is not specified in environmental variable {Constants.EnvironmentalVariables.LoggingDbConnectionString}");
        }

        private static string GetLogDirectory()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            return Path.Combine(appData, "BelriVoCloud/FlexiCapture/Logs");
        }
    }
}
