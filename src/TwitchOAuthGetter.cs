/*
 * Runs a browser sign-in using the authorization code flow. It makes a random state value, starts
 * a local HTTP listener on the redirect address and then opens the authorize page. The listener's
 * callback accepts one request and checks that the returned state matches. It then trades the code
 * for a token with a POST and passes the parsed result to the caller's callback, before answering
 * with a self-closing page and stopping.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

using TwitchSDK;

/// <summary>
/// The field names copy the token JSON keys exactly, because JsonUtility fills fields by matching
/// name.
/// </summary>
[Serializable]
public class ApiCodeTokenResponse
{
    public string access_token;
    public int expires_in;
    public string refresh_token;
    public string[] scope;
    public string token_type;
}

public class TwitchOAuthGetter : IDisposable
{
    #region fields

    private const string twitchAuthUrl = "https://id.twitch.tv/oauth2/authorize";
    private const string twitchRedirectUrl = "http://localhost:1111/";
    private string twitchClientId;
    private string clientSecret;

    private string _twitchAuthStateVerify;
    private Action<ApiCodeTokenResponse> _onToken;
    private HttpListener _httpListener;
    private TwitchApiCallHelper twitchApiCallHelper = new TwitchApiCallHelper();
    private string[] scopes = new string[0];

    #endregion

    #region public methods

    public TwitchOAuthGetter(string twitchClientID, string clientSecret, Action<ApiCodeTokenResponse> onToken, TwitchOAuthScope scopes)
        : this(twitchClientID, clientSecret, onToken, new string[] { scopes.Scope })
    {
    }

    /// <summary>
    /// Construction starts the whole flow at once, so the listener is running and the browser has
    /// been asked to open before the constructor returns.
    /// </summary>
    public TwitchOAuthGetter(string twitchClientID, string clientSecret, Action<ApiCodeTokenResponse> onToken, params string[] scopes)
    {
        twitchClientId = twitchClientID;
        this.clientSecret = clientSecret;

        this.scopes = scopes;

        _onToken = onToken;

        InitiateTwitchAuth();
    }

    public void InitiateTwitchAuth()
    {
        // The 32 random bytes become a 64-character lowercase hex state. The redirect echoes it
        // back, and IncomingHttpRequest compares it to drop responses this instance did not
        // request.
        var stateBytes = new byte[32];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(stateBytes);
        }
        _twitchAuthStateVerify = BitConverter.ToString(stateBytes).Replace("-", "").ToLowerInvariant();
        var queryParams = "client_id=" + twitchClientId + "&" +
                            "redirect_uri=" + UnityWebRequest.EscapeURL(twitchRedirectUrl) + "&" +
                            "state=" + _twitchAuthStateVerify + "&" +
                            "response_type=code&" +
                            "scope=" + String.Join("+", this.scopes);

        // The listener is started before the browser opens, so the redirect can never arrive while
        // nothing is listening.
        StartLocalWebserver();

        Application.OpenURL(twitchAuthUrl + "?" + queryParams);
    }

    #endregion

    #region private methods

    private void StartLocalWebserver()
    {
        _httpListener = new HttpListener();
        _httpListener.Prefixes.Add(twitchRedirectUrl);
        _httpListener.Start();
        _httpListener.BeginGetContext(new AsyncCallback(IncomingHttpRequest), _httpListener);
    }

    /// <summary>
    /// BeginGetContext callbacks run on a thread-pool thread, so GetTokenFromCode and the caller's
    /// token callback also run off Unity's main thread.
    /// </summary>
    private void IncomingHttpRequest(IAsyncResult result)
    {
        var httpListener = (HttpListener)result.AsyncState;
        // Call EndGetContext to complete the asynchronous operation.
        HttpListenerContext context = httpListener.EndGetContext(result);
        HttpListenerRequest request = context.Request;

        var code = request.QueryString.Get("code");
        var state = request.QueryString.Get("state");

        // A missing code or a state mismatch skips the exchange, and a failed exchange is logged, but
        // the request is still answered and the listener is still stopped, so only the first request
        // is ever handled.
        if (!string.IsNullOrEmpty(code) && state == _twitchAuthStateVerify)
        {
            try { GetTokenFromCode(code); }
            catch (Exception e) { Debug.LogException(e); }
        }

        var response = context.Response;
        var responseString = "<html><body onload=\"close()\"></body></html>";
        var buffer = Encoding.UTF8.GetBytes(responseString);
        response.ContentLength64 = buffer.Length;
        var output = response.OutputStream;
        output.Write(buffer, 0, buffer.Length);
        output.Close();
        httpListener.Stop();
        _httpListener = null;
    }

    private void GetTokenFromCode(string code)
    {
        // The escaped redirect_uri is the same value that was sent to the authorize page, as the
        // code exchange requires.
        var routeUrl = "https://id.twitch.tv/oauth2/token?client_id=" + twitchClientId + "&code=" + code + "&client_secret=" + clientSecret + "&grant_type=authorization_code&redirect_uri=" + UnityWebRequest.EscapeURL(twitchRedirectUrl);

        twitchApiCallHelper.TwitchClientId = twitchClientId;
        var json = twitchApiCallHelper.CallApi(routeUrl, "POST");
        var response = JsonUtility.FromJson<ApiCodeTokenResponse>(json);
        _onToken(response);
    }

    /// <summary>
    /// The callback sets the field to null after stopping the listener, so this only stops a
    /// listener that is still waiting for its redirect.
    /// </summary>
    public void Dispose()
    {
        if (_httpListener != null)
        {
            _httpListener.Stop();
        }
    }

    #endregion
}
