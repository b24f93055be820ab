/*
 * Starts the SQL and portal servers once per test run through static initializers and builds the
 * project and batch each test works on. NewProject writes connection strings, portal credentials
 * and the portal address into the project's environment variables, then makes it the current
 * script project. Every NewBatch therefore replaces whatever project an earlier test changed.
 */
using ABBYY.FlexiCapture;
using ABBYY.FlexiCapture.FCTools;
using BelriVo.FlexiCapture.Common.Constants;
using Portal;
using SqlServer;
using Xunit;

// ScriptContext.Project and Serilog's Log.Logger are static: no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelriVo.FlexiCapture.Common.Tests
{
    /// <summary>
    /// The host's part: the stand-ins, started once, and the project and batch FlexiCapture hands in.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// The first user is linked to the company group whose principal id is 10, the value of the
        /// company id constant; the second user is only in the plain group.
        /// </summary>
        public const string Alice = "alice@example.com", Bob = "bob@example.com", AcmeId = "10";
        public const string PortalLogin = "belrivo", PortalPassword = "portal-secret";

        public static readonly TdsServer Sql = StartSql();
        /// <summary>
        /// Started with the same login and password that NewProject writes, so a test that changes
        /// the password variable gets a login failure.
        /// </summary>
        public static readonly PortalServer Portal = PortalServer.Start(PortalLogin, PortalPassword);

        private static TdsServer StartSql()
        {
            // Principals 1 and 2 are the users and 10 and 11 the groups; user 1 is linked to both
            // groups, user 2 to group 11 only.
            var sql = TdsServer.Start();
            // Alice is in the company group Company_Acme; Bob only in a plain group.
            sql.Execute("insert into dbo.Principal (Id, Name) values (1, @alice), (2, @bob), (10, @acme), (11, @staff);" +
                        "insert into dbo.PrincipalLink (PrincipalId, OwnerId) values (1, 11), (1, 10), (2, 11);",
                ("@alice", Alice), ("@bob", Bob), ("@acme", "Company_Acme"), ("@staff", "Staff"));
            return sql;
        }

        public static Project NewProject()
        {
            var project = new Project(1, "Invoices");
            var variables = project.EnvironmentVariables;
            // The provider prefix is added here, and the logger strips it again, as the helper
            // tests check.
            variables.Set(EnvironmentalVariables.LoggingDbConnectionString, "Provider=SQLOLEDB.1;" + Sql.ConnectionString);
            variables.Set(EnvironmentalVariables.ProjectDatabaseConnectionString, "Provider=SQLOLEDB.1;" + Sql.ConnectionString);
            variables.Set(EnvironmentalVariables.PortalLogin, PortalLogin);
            variables.Set(EnvironmentalVariables.PortalPassword, PortalPassword);
            variables.Set(EnvironmentalVariables.PortalAddress, Portal.Address);
            ScriptContext.Project = project;
            return project;
        }

        public static Batch NewBatch(string creator = Alice, int pages = 2)
        {
            // Every batch has id 7, name "Batch 7" and one document with the given number of
            // pages.
            var batch = new Batch(NewProject(), 7, "Batch 7", creator);
            batch.AddDocument(pages);
            return batch;
        }
    }
}
