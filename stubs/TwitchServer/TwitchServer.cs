/*
 * Stand-in for Twitch's servers (a plain stand-in on this machine, not Twitch): IRC chat, the
 * sign-in token endpoint, token validation, the EventSub websocket and its subscription endpoint.
 * One broadcaster account signs in. Typed commands: chat USER TEXT, redeem USER REWARD [TEXT],
 * approve URL (does what the user's browser does on the sign-in page), quit.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

public class TwitchStandIn : IDisposable
{
    const string RedemptionType = "channel.channel_points_custom_reward_redemption.add";
    public readonly string login, userId;
    readonly HttpListener http = new HttpListener();
    readonly TcpListener irc;
    readonly ConcurrentDictionary<string, string> codes = new ConcurrentDictionary<string, string>();
    readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
    readonly ConcurrentDictionary<string, WebSocket> sessions = new ConcurrentDictionary<string, WebSocket>();
    readonly ConcurrentDictionary<string, string> subscribed = new ConcurrentDictionary<string, string>();
    readonly List<(StreamWriter writer, string channel)> chatters = new List<(StreamWriter, string)>();

    public int Subscriptions => subscribed.Count;
    public int Chatters { get { lock (chatters) return chatters.Count; } }

    public TwitchStandIn(int httpPort, int ircPort = 6667, string login = "streamer", string userId = "1001")
    {
        this.login = login;
        this.userId = userId;
        http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
        http.Start();
        irc = new TcpListener(IPAddress.Loopback, ircPort);
        irc.Start();
        Task.Run(ServeHttp);
        Task.Run(ServeIrc);
    }

    public void Dispose()
    {
        http.Close();
        irc.Stop();
    }

    static string NewId() => Guid.NewGuid().ToString("N");

    /// <summary>What the browser does when the user accepts: sends the redirect with a new code and the URL's state.</summary>
    public string Approve(string authorizeUrl)
    {
        // Unlike Twitch's sign-in page, this accepts any client_id and any redirect_uri, and it
        // asks no user; the code is kept only in memory until one exchange at /oauth2/token uses
        // it up.
        var query = HttpUtility.ParseQueryString(new Uri(authorizeUrl).Query);
        string code = NewId();
        codes[code] = query["client_id"];
        string redirect = query["redirect_uri"] + "?code=" + code + "&scope=" + Uri.EscapeDataString(query["scope"] ?? "") + "&state=" + query["state"];
        using var client = new HttpClient();
        return client.GetStringAsync(redirect).Result;
    }

    public void Chat(string user, string text)
    {
        lock (chatters)
            foreach (var (writer, channel) in chatters)
            {
                try { writer.WriteLine($":{user}!{user}@{user}.tmi.twitch.tv PRIVMSG {channel} :{text}"); }
                catch (IOException) { }
            }
    }

    /// <summary>Sends the redemption to every websocket session subscribed to this channel's redemptions.</summary>
    public void Redeem(string user, string reward, string text = "")
    {
        string message = JsonSerializer.Serialize(new
        {
            metadata = new { message_id = NewId(), message_type = "notification", message_timestamp = DateTime.UtcNow, subscription_type = RedemptionType, subscription_version = "1" },
            payload = new
            {
                subscription = new { type = RedemptionType, version = "1", condition = new { broadcaster_user_id = userId } },
                @event = new
                {
                    id = NewId(), broadcaster_user_id = userId, broadcaster_user_login = login, broadcaster_user_name = login,
                    user_id = user.GetHashCode().ToString(), user_login = user.ToLower(), user_name = user, user_input = text, status = "unfulfilled",
                    reward = new { id = NewId(), title = reward, cost = 100, prompt = "" }, redeemed_at = DateTime.UtcNow
                }
            }
        });
        foreach (var (session, broadcaster) in subscribed)
            if (broadcaster == userId && sessions.TryGetValue(session, out WebSocket socket)) Send(socket, message);
    }

    static void Send(WebSocket socket, string message)
    {
        lock (socket) socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    async Task ServeHttp()
    {
        while (http.IsListening)
        {
            HttpListenerContext context;
            try { context = await http.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(context));
        }
    }

    async Task Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string token = request.Headers["Authorization"]?.Split(' ')[^1];
        bool signedIn = token != null && tokens.ContainsKey(token);
        switch (request.Url.AbsolutePath)
        {
            case "/ws" when request.IsWebSocketRequest:
                await EventSub(context);
                return;
            // Here the code and client_id come from the query string, with any HTTP method, and
            // nothing else is checked; Twitch's token endpoint takes a POST and also needs
            // client_secret, grant_type and redirect_uri. The refresh token it returns cannot be
            // used here, since no refresh grant is handled.
            case "/oauth2/token":
                string code = request.QueryString["code"] ?? "";
                if (codes.TryRemove(code, out string clientId) && clientId == request.QueryString["client_id"])
                {
                    string accessToken = NewId();
                    tokens[accessToken] = clientId;
                    Reply(context, 200, new { access_token = accessToken, expires_in = 14400, refresh_token = NewId(), scope = new[] { "channel:read:redemptions" }, token_type = "bearer" });
                }
                else Reply(context, 400, new { status = 400, message = "Invalid authorization code" });
                return;
            case "/oauth2/validate":
                if (signedIn) Reply(context, 200, new { client_id = tokens[token], login, scopes = new[] { "channel:read:redemptions" }, user_id = userId, expires_in = 14400 });
                else Reply(context, 401, new { status = 401, message = "invalid access token" });
                return;
            case "/helix/eventsub/subscriptions" when request.HttpMethod == "POST":
                using (JsonDocument body = JsonDocument.Parse(new StreamReader(request.InputStream).ReadToEnd()))
                {
                    JsonElement root = body.RootElement;
                    string session = root.GetProperty("transport").GetProperty("session_id").GetString();
                    if (!signedIn) Reply(context, 401, new { status = 401, message = "Unauthorized" });
                    else if (root.GetProperty("type").GetString() != RedemptionType || !sessions.ContainsKey(session)) Reply(context, 400, new { status = 400, message = "Bad Request" });
                    else
                    {
                        // Any broadcaster_user_id is stored as given, without comparing it with
                        // the token's user, as Twitch does; only ids equal to userId ever receive
                        // redemptions.
                        subscribed[session] = root.GetProperty("condition").GetProperty("broadcaster_user_id").GetString();
                        Reply(context, 202, new { data = new[] { new { id = NewId(), status = "enabled", type = RedemptionType, version = "1" } }, total = 1 });
                    }
                }
                return;
            default:
                Reply(context, 404, new { status = 404, message = "Not Found" });
                return;
        }
    }

    static void Reply(HttpListenerContext context, int status, object body)
    {
        byte[] data = JsonSerializer.SerializeToUtf8Bytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(data);
        context.Response.Close();
    }

    async Task EventSub(HttpListenerContext context)
    {
        WebSocket socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
        string session = NewId();
        sessions[session] = socket;
        // The welcome promises a 10-second keepalive, but this stub never sends session_keepalive
        // messages and never closes a session that makes no subscription, both of which Twitch
        // does.
        Send(socket, JsonSerializer.Serialize(new
        {
            metadata = new { message_id = NewId(), message_type = "session_welcome", message_timestamp = DateTime.UtcNow },
            payload = new { session = new { id = session, status = "connected", keepalive_timeout_seconds = 10, connected_at = DateTime.UtcNow } }
        }));
        byte[] buffer = new byte[1024];
        try
        {
            while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close) { }
        }
        catch (WebSocketException) { }
        sessions.TryRemove(session, out _);
        subscribed.TryRemove(session, out _);
    }

    async Task ServeIrc()
    {
        while (true)
        {
            TcpClient client;
            try { client = await irc.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Chatter(client));
        }
    }

    void Chatter(TcpClient client)
    {
        var reader = new StreamReader(client.GetStream());
        var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
        string nick = "", line;
        try
        {
            while ((line = reader.ReadLine()) != null)
            {
                // PASS and any other command are ignored, so chat needs no token, unlike Twitch;
                // messages that clients send are never relayed.
                if (line.StartsWith("NICK ")) { nick = line.Substring(5); writer.WriteLine($":tmi.twitch.tv 001 {nick} :Welcome, GLHF!"); }
                else if (line.StartsWith("PING")) { writer.WriteLine("PONG :tmi.twitch.tv"); }
                else if (line.StartsWith("JOIN #"))
                {
                    lock (chatters) { chatters.Add((writer, line.Substring(5))); }
                    writer.WriteLine($":{nick}!{nick}@{nick}.tmi.twitch.tv JOIN {line.Substring(5)}");
                }
            }
        }
        catch (IOException) { }
        lock (chatters) { chatters.RemoveAll(c => c.writer == writer); }
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
        using var server = new TwitchStandIn(port);
        Console.WriteLine($"Twitch stand-in: HTTP and EventSub on 127.0.0.1:{port}, IRC on 127.0.0.1:6667, signed-in user {server.login}.");
        Console.WriteLine("Commands: chat USER TEXT | redeem USER REWARD [TEXT] | approve URL | quit");
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                if (words.Length == 0) continue;
                else if (words[0] == "quit") break;
                else if (words[0] == "chat" && words.Length > 2) server.Chat(words[1], string.Join(' ', words[2..]));
                else if (words[0] == "redeem" && words.Length > 2) server.Redeem(words[1], words[2], words.Length > 3 ? words[3] : "");
                else if (words[0] == "approve" && words.Length > 1) Console.WriteLine(server.Approve(words[1]));
                else Console.WriteLine("Commands: chat USER TEXT | redeem USER REWARD [TEXT] | approve URL | quit");
            }
            catch (Exception e) { Console.WriteLine(e.Message); }
        }
    }
}
