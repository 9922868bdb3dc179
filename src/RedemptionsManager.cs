/*
 * Receives channel-point redemptions and keeps them until a scene takes them. Lives on the Twitch
 * object, which is kept across scenes, beside ChatManager. When a client id is set it signs in,
 * validates the token for the user's login and id, joins that channel's chat and subscribes to
 * the channel's redemptions over EventSub. Redemptions are kept only for reward names some scene
 * has asked for, so at the first start every scene is loaded once (checkingScenes) to ask for its
 * name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TwitchSDK;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RedemptionsManager : MonoBehaviour
{
    private const string redemptionType = "channel.channel_points_custom_reward_redemption.add";

    [HideInInspector]
    public bool checkingScenes = true;
    [HideInInspector]
    public string login = "";
    [HideInInspector]
    public string clientId = "";
    [HideInInspector]
    public string clientSecret = "";
    [HideInInspector]
    public string eventSubUrl = "wss://eventsub.wss.twitch.tv/ws";
    private int firstScene;
    private List<UserInput> redemptions = new List<UserInput>();
    private List<string> rewardNames = new List<string>();

    private TwitchOAuthGetter signIn;
    private TwitchApiCallHelper api = new TwitchApiCallHelper();
    private string userId;
    /// <summary>
    /// Sign-in and EventSub run off the main thread; what they find is handed to Update here.
    /// </summary>
    private ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();

    private void Awake()
    {
        DontDestroyOnLoad(gameObject);
        firstScene = SceneManager.GetActiveScene().buildIndex;
    }

    private void Start()
    {
        if (clientId == "") return;
        signIn = new TwitchOAuthGetter(clientId, clientSecret, OnToken, new TwitchOAuthScope("channel:read:redemptions"));
    }

    private void Update()
    {
        while (mainThread.TryDequeue(out Action action))
        {
            action();
        }
    }

    /// <summary>
    /// Removes and returns the redemptions of that reward, or null when there are none, and
    /// remembers the name.
    /// </summary>
    public UserInput[] GetRewardsByName(string name)
    {
        if (!rewardNames.Contains(name)) { rewardNames.Add(name); }

        List<UserInput> result = redemptions.FindAll(input => input.redeemed == name);
        if (result.Count == 0) return null;

        redemptions.RemoveAll(input => input.redeemed == name);
        return result.ToArray();
    }

    /// <summary>
    /// A redemption for a reward no scene has asked for is dropped.
    /// </summary>
    public void AddRedemption(UserInput input)
    {
        if (!rewardNames.Contains(input.redeemed)) return;
        redemptions.Add(input);
    }

    /// <summary>
    /// Loads the next scene in build order; the check ends when that is the scene it began in.
    /// </summary>
    public void CheckAllScenes()
    {
        int next = (SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings;
        if (next == firstScene) { checkingScenes = false; }
        SceneManager.LoadScene(next);
    }

    private void OnToken(ApiCodeTokenResponse token)
    {
        try
        {
            api.TwitchClientId = clientId;
            api.TwitchAuthToken = token.access_token;
            TokenValidation user = JsonUtility.FromJson<TokenValidation>(api.CallApi("https://id.twitch.tv/oauth2/validate"));
            userId = user.user_id;
            mainThread.Enqueue(() =>
            {
                login = user.login;
                GetComponent<ChatManager>().Instatiate(login);
            });
            Task.Run(ReceiveEventSub);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private async Task ReceiveEventSub()
    {
        try
        {
            ClientWebSocket socket = new ClientWebSocket();
            await socket.ConnectAsync(new Uri(eventSubUrl), CancellationToken.None);
            byte[] buffer = new byte[8192];
            while (socket.State == WebSocketState.Open)
            {
                StringBuilder message = new StringBuilder();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Append(Encoding.UTF8.GetString(buffer, 0, result.Count));
                } while (!result.EndOfMessage);

                if (result.MessageType == WebSocketMessageType.Close) break;
                OnEventSubMessage(JsonUtility.FromJson<EventSubMessage>(message.ToString()));
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// The welcome gives the session to subscribe with; a notification is one redemption, which
    /// takes the user's last chat line when it has no text.
    /// </summary>
    private void OnEventSubMessage(EventSubMessage message)
    {
        if (message.metadata.message_type == "session_welcome")
        {
            api.CallApi("https://api.twitch.tv/helix/eventsub/subscriptions", "POST",
                "{\"type\":\"" + redemptionType + "\",\"version\":\"1\",\"condition\":{\"broadcaster_user_id\":\"" + userId +
                "\"},\"transport\":{\"method\":\"websocket\",\"session_id\":\"" + message.payload.session.id + "\"}}");
        }
        else if (message.metadata.message_type == "notification" && message.metadata.subscription_type == redemptionType)
        {
            RedemptionEvent redemption = message.payload.@event;
            UserInput input = new UserInput(redemption.user_login, redemption.user_input, redemption.reward.title);
            mainThread.Enqueue(() =>
            {
                if (input.text == "") { GetComponent<ChatManager>().GetLastMessageFromUser(input.user, out input.text); }
                AddRedemption(input);
            });
        }
    }
}

/// <summary>
/// The field names copy the JSON keys of Twitch's answers, because JsonUtility fills fields by name.
/// </summary>
[Serializable]
public class TokenValidation
{
    public string login;
    public string user_id;
}

[Serializable]
public class EventSubMessage
{
    public EventSubMetadata metadata;
    public EventSubPayload payload;
}

[Serializable]
public class EventSubMetadata
{
    public string message_type;
    public string subscription_type;
}

[Serializable]
public class EventSubPayload
{
    public EventSubSession session;
    public RedemptionEvent @event;
}

[Serializable]
public class EventSubSession
{
    public string id;
}

[Serializable]
public class RedemptionEvent
{
    public string user_login;
    public string user_input;
    public RedemptionReward reward;
}

[Serializable]
public class RedemptionReward
{
    public string title;
}
