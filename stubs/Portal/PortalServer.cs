// Stand-in for the portal, the sign-in and billing web service: an HTTP server on a loopback port
// that answers the library's portal calls from the request and its own state. It signs in the one
// login it was started with; every user is unpaid until a test's own call marks it paid.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Portal
{
    /// <summary>
    /// Serves four POST endpoints. Sign-in issues a random token only for the one login it was
    /// started with, and the other three endpoints require a Bearer token it issued. can-bill and
    /// deduct also refuse, with 402, any email not marked paid. deduct and notify queue each
    /// request they accept, and Deductions and Notifications return snapshots of those queues.
    /// Every refusal carries a JSON message field, and port 0 lets the system pick a free port.
    /// </summary>
    public sealed class PortalServer : IDisposable
    {
        private readonly WebApplication _app;
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, bool> _paidUsers = new ConcurrentDictionary<string, bool>();
        private readonly ConcurrentQueue<Deduction> _deductions = new ConcurrentQueue<Deduction>();
        private readonly ConcurrentQueue<ExportNotification> _notifications = new ConcurrentQueue<ExportNotification>();

        private PortalServer(string login, string password)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            _app = builder.Build();
            _app.Urls.Add("http://127.0.0.1:0");

            _app.MapPost("/api/auth/token", (SignIn request) =>
            {
                if (request.Login != login || request.Password != password)
                    return Refuse(StatusCodes.Status401Unauthorized, "Wrong portal login or password");
                var token = Guid.NewGuid().ToString("N");
                _tokens[token] = request.Login;
                return Results.Ok(new { token });
            });
            _app.MapPost("/api/users/can-bill", (HttpRequest http, UserRequest request) =>
                Unauthorized(http) ?? Unpaid(request.Email) ?? Results.Ok(new { }));
            _app.MapPost("/api/pages/deduct", (HttpRequest http, Deduction request) =>
                Unauthorized(http) ?? Unpaid(request.Email) ?? Record(_deductions, request));
            _app.MapPost("/api/export/notify", (HttpRequest http, ExportNotification request) =>
                Unauthorized(http) ?? Record(_notifications, request));

            _app.StartAsync().GetAwaiter().GetResult();
            Address = _app.Urls.First().TrimEnd('/') + "/";
        }

        /// <summary>The address it listens on, e.g. for the project variable PortalAddress.</summary>
        public string Address { get; }

        public IReadOnlyCollection<Deduction> Deductions => _deductions.ToArray();

        public IReadOnlyCollection<ExportNotification> Notifications => _notifications.ToArray();

        public static PortalServer Start(string login, string password) => new PortalServer(login, password);

        /// <summary>Marks the user paid. Only a test calls this: nothing else does.</summary>
        public void MarkPaid(string email) => _paidUsers[email] = true;

        public void Dispose() => _app.DisposeAsync().AsTask().GetAwaiter().GetResult();

        private IResult Unauthorized(HttpRequest http)
        {
            var authorization = http.Headers.Authorization.ToString();
            return authorization.StartsWith("Bearer ") && _tokens.ContainsKey(authorization.Substring(7))
                ? null
                : Refuse(StatusCodes.Status401Unauthorized, "Missing or invalid access token");
        }

        private IResult Unpaid(string email) =>
            email != null && _paidUsers.ContainsKey(email)
                ? null
                : Refuse(StatusCodes.Status402PaymentRequired, $"The user '{email}' has no paid plan");

        private static IResult Record<T>(ConcurrentQueue<T> records, T request)
        {
            records.Enqueue(request);
            return Results.Ok(new { });
        }

        private static IResult Refuse(int statusCode, string message) => Results.Json(new { message }, statusCode: statusCode);

        public record SignIn(string Login, string Password);

        public record UserRequest(string Email, string ProjectName);

        public record Deduction(string Email, string ProjectName, int PagesCount, int BatchesCount);

        public record ExportNotification(string Email, string ProjectName, int BatchId);
    }
}
