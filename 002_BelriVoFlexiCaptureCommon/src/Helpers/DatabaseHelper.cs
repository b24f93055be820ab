/*
 * Reads group and administrator data from SQL Server tables (Principal, PrincipalLink, Project,
 * PrincipalPermission), opening a short-lived SqlConnection per query from one connection string.
 * The constructor strips an OLE DB provider clause before storing that string. Username lookups
 * load the user's owner group names and pick the first that
 * FcDatabaseConventions.IsCompanyGroupName accepts. The id variant then resolves that name to a
 * Principal Id with a second query. The list-returning methods are lazy iterators that hold their
 * connection open only while being enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog;
using Belrivo.Conventions;
using BelriVo.FlexiCapture.Common.Extensions.Exceptions;

namespace BelriVo.FlexiCapture.Common.Helpers
{
    internal class DatabaseHelper
    {
        /// <summary>
        /// Every query reads this value when it opens its connection, so a later change through the
        /// internal setter affects all subsequent calls.
        /// </summary>
        public string ConnectionString { get; internal set; }

        internal DatabaseHelper(string connectionString)
        {
            Log.Logger.Debug("DatabaseHelper connectionString received");
            // Null or blank strings skip cleanup and are stored as given. The regex removes a
            // Provider=SQLOLEDB.1; segment case-insensitively, with spaces allowed around '=',
            // because SqlConnection rejects a Provider keyword. For example, "Provider =
            // SQLOLEDB.1;Data Source=srv" becomes "Data Source=srv".
            if (!string.IsNullOrWhiteSpace(connectionString))
                connectionString = Regex.Replace(connectionString, @"Provider[ ]*=[ ]*SQLOLEDB\.1;", string.Empty, RegexOptions.IgnoreCase);

            Log.Logger.Debug("DatabaseHelper connectionString prepared");

            ConnectionString = connectionString;
        }

        /// <summary>
        /// Returns the first of the user's group names that passes the company-group convention. It
        /// throws FlexiCaptureSecurityException when none does, including when the user has no
        /// groups at all.
        /// </summary>
        public string GetCompanyGroupNameByUsername(string userName)
        {
            var userGroups = GetUsersGroupNames(userName);
            if(userGroups == null) Log.Logger.Debug("userGroups == null for " + userName);
            // Because GetUsersGroupNames is a lazy iterator, string.Join runs the group query once
            // here and FirstOrDefault below runs it again.
            Log.Logger.Debug("DatabaseHelper GetUsersGroupNames " + userName + " userGroups " + string.Join(";", userGroups));
            var companyGroup = userGroups?.FirstOrDefault(FcDatabaseConventions.IsCompanyGroupName);

            if (companyGroup == null)
            {
                throw new FlexiCaptureSecurityException("Cannot find company group for the user '" + userName + "'");
            }

            return companyGroup;
        }

         /// <summary>
         /// Uses the same group selection as GetCompanyGroupNameByUsername, then a second database
         /// lookup turns the chosen group name into its Principal Id.
         /// </summary>
         public int GetCompanyGroupIdByUsername(string userName)
        {
                var userGroups = GetUsersGroupNames(userName);
            if(userGroups == null) Log.Logger.Debug("userGroups == null for " + userName);
            Log.Logger.Debug("DatabaseHelper GetUsersGroupNames " + userName + " userGroups " + string.Join(";", userGroups));
            var companyGroup = userGroups?.FirstOrDefault(FcDatabaseConventions.IsCompanyGroupName);

            if (companyGroup == null)
            {
                throw new FlexiCaptureSecurityException("Cannot find company group for the user '" + userName + "'");
            }

            return GetCompanyGroupIdByGroupName(companyGroup);
        }

        /// <summary>
        /// Returns the Id of the first Principal row whose Name equals groupName, and a null name
        /// is sent as an empty string. The Id is read as text and parsed with NumberStyles.Any
        /// under invariant culture. An unparsable value throws ArgumentException, and no matching
        /// row throws a plain Exception.
        /// </summary>
        public int GetCompanyGroupIdByGroupName(string groupName)
        {           
            Log.Logger.Debug("DatabaseHelper GetCompanyGroupIdByGroupName  username: " + groupName);
            using (var fcdbConnection = new SqlConnection(ConnectionString))
            {
                fcdbConnection.Open();
                Log.Logger.Debug("DatabaseHelper GetCompanyGroupIdByGroupName fcdbConnection.Open()");
                const string commandText = "select Id from dbo.Principal where Name = @groupName";
                Log.Logger.Verbose("DatabaseHelper GetCompanyGroupIdByGroupName query '" + commandText + "' groupName '" + groupName + "'");

                using (var command = new SqlCommand(commandText, fcdbConnection))
                {
                    command.Parameters.AddWithValue("@groupName", groupName ?? string.Empty);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        Log.Logger.Debug("DatabaseHelper GetUsersGroupNames  command executed");
                        while (reader.Read())
                        {
                            if (!int.TryParse(reader[0].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
                            {
                                Log.Logger.Error("GetCompanyGroupNameIdByUsername cannot parse " + reader[0]);
                                throw new ArgumentException("GetCompanyGroupNameIdByUsername cannot parse " + reader[0]);
                            }
                            return result;
                        }

                        throw new Exception("GetCompanyGroupNameIdByUsername " + groupName + " does not exist");
                    }
                }
            }

        }

        /// <summary>
        /// Yields the Name of each principal that appears as OwnerId in a PrincipalLink row for the
        /// principal named username. Nothing runs until enumeration, and each enumeration reopens
        /// the connection and repeats the query. A null username is sent as an empty string, and an
        /// unknown user yields nothing.
        /// </summary>
        public IEnumerable<string> GetUsersGroupNames(string username)
        {            
            Log.Logger.Debug("DatabaseHelper GetUsersGroupNames  username: " + username);
            using (var fcdbConnection = new SqlConnection(ConnectionString))
            {
                fcdbConnection.Open();
                Log.Logger.Debug("DatabaseHelper GetUsersGroupNames  fcdbConnection.Open()");
                const string commandText =
                    @"with users as ( select OwnerId from Principal inner join PrincipalLink on dbo.Principal.Id = dbo.PrincipalLink.PrincipalId where Name = @username ) select Name from users inner join Principal on users.OwnerId = Principal.Id";


                using (var command = new SqlCommand(commandText, fcdbConnection))
                {
                    command.Parameters.AddWithValue("@username", username ?? string.Empty);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        Log.Logger.Debug("DatabaseHelper GetUsersGroupNames  command executed");
                        while (reader.Read())
                        {
                            yield return reader[0]?.ToString();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields the names of principals in the project's tenant, where both tenant ids being null
        /// also counts as a match. Only principals with an allowed PrincipalPermission of RoleType
        /// 10 are returned. The int project id is placed directly in the SQL text.
        /// </summary>
        public IEnumerable<string> GetTenantAdministratorsUserNamesByProjectId(int projectId)
        {
            Log.Logger.Debug($"DatabaseHelper GetTenantAdministratorsUserNamesByProjectId  username: {projectId}");
            using (var fcdbConnection = new SqlConnection(ConnectionString))
            {
                fcdbConnection.Open();
                Log.Logger.Debug("DatabaseHelper GetUsersGroupNames  fcdbConnection.Open()");
                string commandText =
                    @"select dbo.Principal.Name from dbo.Principal inner join dbo.Project on dbo.Principal.TenantId = dbo.Project.TenantId OR(dbo.Principal.TenantId IS NULL AND dbo.Project.TenantId IS NULL) inner join dbo.PrincipalPermission on dbo.PrincipalPermission.PrincipalId = dbo.Principal.Id " + $@"where dbo.Project.Id = {projectId} and dbo.PrincipalPermission.RoleType = 10 and dbo.PrincipalPermission.IsAllowed = 'True'";


                using (var command = new SqlCommand(commandText, fcdbConnection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    Log.Logger.Debug("DatabaseHelper GetUsersGroupNames  command executed");
                    while (reader.Read())
                    {
                        yield return reader[0]?.ToString();
                    }
                }
            }
        }
    }
}
