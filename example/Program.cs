// Plays the host's part, as FlexiCapture would: starts the SQL Server and portal stand-ins, builds the
// project and a batch created by the given user, and runs the workflow's stage scripts in order.
using System;
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using BelriVo.FlexiCapture.Common;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using BelriVo.FlexiCapture.Common.Workflow;
using Portal;
using SqlServer;

// Checks the two arguments, seeds the SQL and portal servers, and points the project's variables
// at them through ScriptContext.Project. It then runs five stage scripts on one batch and prints
// what each stage reported. All stages share the same batch, so properties that one stage sets on
// it are visible to the stages after it.
if (args.Length != 2 || !int.TryParse(args[1], out var pages) || pages < 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <user> <pages>   (users: alice@example.com, bob@example.com)");
    // Exit code 1 means the arguments were rejected, e.g. a page count of 0 or "two".
    return 1;
}

using var sql = TdsServer.Start();
// alice@example.com is in the company group Company_Acme; bob@example.com is in none.
sql.Execute("insert into dbo.Principal (Id, Name) values (1, @alice), (2, @bob), (10, @acme);" +
            "insert into dbo.PrincipalLink (PrincipalId, OwnerId) values (1, 10);",
    ("@alice", "alice@example.com"), ("@bob", "bob@example.com"), ("@acme", "Company_Acme"));
// This login and password must match the PortalLogin and PortalPassword variables set on the
// project, or sign-in is refused with 401.
using var portal = PortalServer.Start("belrivo", "portal-secret");

var project = new Project(1, "Invoices");
project.EnvironmentVariables.Set(EnvironmentalVariables.LoggingDbConnectionString, "Provider=SQLOLEDB.1;" + sql.ConnectionString);
project.EnvironmentVariables.Set(EnvironmentalVariables.ProjectDatabaseConnectionString, "Provider=SQLOLEDB.1;" + sql.ConnectionString);
project.EnvironmentVariables.Set(EnvironmentalVariables.PortalLogin, "belrivo");
project.EnvironmentVariables.Set(EnvironmentalVariables.PortalPassword, "portal-secret");
project.EnvironmentVariables.Set(EnvironmentalVariables.PortalAddress, portal.Address);
// This must be set before any stage runs, because library code such as PortalClient reads project
// variables through ScriptContext.Project.
ScriptContext.Project = project;

// args[0] becomes CreatedBy. Of the seeded names, only alice has a company link.
var batch = new Batch(project, 1, "Batch 1", args[0]);
var document = batch.AddDocument(pages);

// Each stage gets a fresh ProcessingCallback, so the errors and warnings printed belong to that
// stage alone. The routing properties belong to the batch and carry over from earlier stages.
void RunStage(string name, Func<IProcessingCallback, IFlexiCaptureScript> stage)
{
    var processing = new ProcessingCallback();
    new FcScriptAgent(stage(processing)).Process();
    Console.WriteLine($"{name}:");
    Console.WriteLine($"  errors:   {string.Join(" | ", processing.Errors)}");
    Console.WriteLine($"  warnings: {string.Join(" | ", processing.Warnings)}");
    Console.WriteLine($"  routing:  '{batch.Properties.Get(Properties.DocumentForwardToStage)}', exception reason: '{batch.Properties.Get(Properties.BatchExceptionReason)}'");
}

RunStage("AfterImport", processing => new AfterImport(batch, batch.Documents, processing));
Console.WriteLine($"  company id: {(batch.TryGetBatchInfo(out var batchInfo) ? batchInfo.CompanyIdentifier : "(no batch info)")}");
RunStage("ComputeBatchStructureStage", processing => new ComputeBatchStructureStage(batch, batch.Documents, processing));
// Recognition, played by matching every page to a section.
foreach (var page in document.Pages) page.SectionName = "Invoice";
Console.WriteLine($"Recognition: {pages} page(s) matched");
RunStage("CheckUserStatusStage", processing => new CheckUserStatusStage(batch, batch.Documents, processing));
RunStage("BillingStage", processing => new BillingStage(batch, batch.Documents, processing));
// This count stays 0 in this program: the portal refuses deductions for users not marked paid, and
// nothing here calls MarkPaid.
Console.WriteLine($"  portal deductions: {portal.Deductions.Count}");
RunStage("NotifyOfExportResultsStage", processing => new NotifyOfExportResultsStage(batch, batch.Documents, processing));
Console.WriteLine($"  portal export notifications: {string.Join(", ", portal.Notifications)}");
return 0;
