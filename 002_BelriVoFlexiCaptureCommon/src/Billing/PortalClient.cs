/*
 * Sends one blocking JSON POST per call and returns a success flag together with the portal's
 * parsed JSON answer. Subclasses choose the path and body, and pass a bearer token to the
 * constructor, or null for none. The portal address is read again on every call, so a change to
 * the project variable takes effect at the next request.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using ABBYY.FlexiCapture.FCTools;
using BelriVo.FlexiCapture.Common.Constants;
using BelriVo.FlexiCapture.Common.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace BelriVo.FlexiCapture.Common.Billing
{
    /// <summary>
    /// Posts JSON to the portal: at the project's PortalAddress when it has one, else at
    /// DefaultEndpoints.PortalAddress. A refusal gives the portal's message, a failed call the
    /// transport's error.
    /// </summary>
    internal abstract class PortalClient
    {
        /// <summary>
        /// The field is static, so every client instance and every thread shares one HttpClient and
        /// its connections.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();
        private readonly string _accessToken;

        protected PortalClient(string accessToken)
        {
            _accessToken = accessToken;
        }

        protected bool TryPost(string path, object body, out JObject answer, out string errorMessage)
        {
            answer = null;
            errorMessage = null;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(GetPortalAddress()), path)))
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    if (_accessToken != null)
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);
                    using (var response = Client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        var text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        // An empty body gives an empty JObject, so answer is set for every
                        // response that arrives. A body that is not a JSON object throws here and
                        // ends in the catch, with answer left null.
                        answer = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                        if (response.IsSuccessStatusCode) return true;
                        // A refusal without a message field reads as the status code and reason,
                        // e.g. "402 Payment Required".
                        errorMessage = (string) answer["message"] ?? $"{(int) response.StatusCode} {response.ReasonPhrase}";
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Error(e, $"Portal call {path} failed");
                errorMessage = e.Message;
                return false;
            }
        }

        private static string GetPortalAddress()
        {
            return ScriptContext.Project != null
                && ScriptContext.Project.TryGetEnvironmentVariable(EnvironmentalVariables.PortalAddress, out var address)
                ? address
                : DefaultEndpoints.PortalAddress;
        }
    }
}
