/*
 * Stand-in for the Twitch plug-in for Unity (no registry serves it): a scope name, and a helper
 * that makes a real HTTP call to the Twitch API with the Client-Id and token headers. One setting,
 * TwitchServer, sends the Twitch addresses to another server, such as the Twitch stand-in.
 */
using System;
using System.Net.Http;
using System.Text;

namespace TwitchSDK
{
    public class TwitchOAuthScope
    {
        public string Scope { get; }
        public TwitchOAuthScope(string scope) { Scope = scope; }
    }

    public class TwitchApiCallHelper
    {
        /// <summary>When set (as http://host:port), https://id.twitch.tv and https://api.twitch.tv go there.</summary>
        public static string TwitchServer;
        static readonly HttpClient client = new HttpClient();

        public string TwitchClientId { get; set; }
        public string TwitchAuthToken { get; set; }

        /// <summary>Returns the body of the answer; a failed call throws.</summary>
        public string CallApi(string endpoint, string method = "GET", string json = null)
        {
            if (!string.IsNullOrEmpty(TwitchServer))
                endpoint = endpoint.Replace("https://id.twitch.tv", TwitchServer).Replace("https://api.twitch.tv", TwitchServer);
            var request = new HttpRequestMessage(new HttpMethod(method), endpoint);
            if (!string.IsNullOrEmpty(TwitchClientId)) request.Headers.Add("Client-Id", TwitchClientId);
            if (!string.IsNullOrEmpty(TwitchAuthToken)) request.Headers.Add("Authorization", "Bearer " + TwitchAuthToken);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = client.Send(request);
            string body = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode) throw new HttpRequestException($"{(int)response.StatusCode} {body}");
            return body;
        }
    }
}
