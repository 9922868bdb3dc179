/*
 * Runs the program against a TwitchStandIn server on a loopback port and checks sign-in, chat
 * reading, the OAuth listener, reward redemptions and the first-start scene check. The StandIn
 * fixture is created once for the class, so all its tests share one server and its counters.
 * SignIn points the program at that server through environment variables, captures the sign-in URL
 * the program prints, approves it, and steps frames until the login is set and the server counts
 * have grown. Until is the polling loop that most of the waiting checks use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using TwitchSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public sealed class StandIn : IDisposable
{
    public readonly int port = FreePort();
    public readonly TwitchStandIn server;
    public StandIn() { server = new TwitchStandIn(port); }
    public void Dispose() => server.Dispose();

    /// <summary>
    /// Binding port 0 lets the system pick an unused loopback port. The probe is stopped right away
    /// so the server can bind that number.
    /// </summary>
    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}

public class TwitchTests : IClassFixture<StandIn>
{
    readonly StandIn standIn;
    readonly TwitchStandIn server;
    public TwitchTests(StandIn standIn) { this.standIn = standIn; server = standIn.server; }

    /// <summary>Starts the program with the Twitch settings and approves the sign-in URL it prints.</summary>
    Host SignIn(string scene, string data = null)
    {
        // The variables exist only around the start and are cleared in finally, so tests that
        // start without SignIn don't inherit them.
        var settings = new Dictionary<string, string> { ["TWITCH_CLIENT_ID"] = "client", ["TWITCH_CLIENT_SECRET"] = "secret", ["TWITCH_SERVER"] = "127.0.0.1:" + standIn.port };
        foreach (var setting in settings) Environment.SetEnvironmentVariable(setting.Key, setting.Value);
        TextWriter console = Console.Out;
        var output = new StringWriter();
        // Console output is captured to find the sign-in URL. The original writer is put back even
        // if the start throws.
        Console.SetOut(output);
        Host host;
        try { host = Scene.Start(scene, data); }
        finally
        {
            Console.SetOut(console);
            foreach (var setting in settings) Environment.SetEnvironmentVariable(setting.Key, null);
        }
        // The counts are taken before approval, so the wait targets this sign-in's own
        // subscription and chat connection, not those of earlier tests on the shared server.
        int subscriptions = server.Subscriptions, chatters = server.Chatters;
        // The first id.twitch.tv link in the output, up to whitespace, is the one approved.
        server.Approve(Regex.Match(output.ToString(), @"https://id\.twitch\.tv/\S+").Value);
        Until(() => Scene.Find<RedemptionsManager>().login != "" && server.Subscriptions > subscriptions && server.Chatters > chatters);
        // ChatManager reads one line a frame and can't see lines its reader has already buffered,
        // so the server's join lines are let in before the first chat line comes.
        for (int i = 0; i < 20; i++) { Host.Frame(); Thread.Sleep(10); }
        return host;
    }

    static void Until(Func<bool> condition)
    {
        // Up to 300 tries of about 10 ms each, plus frame time. The final assert fails the test if
        // the condition still doesn't hold.
        for (int i = 0; i < 300 && !condition(); i++)
        {
            Host.Frame();
            Thread.Sleep(10);
        }
        Assert.True(condition());
    }

    static string LastLine(string user) => Scene.Find<ChatManager>().GetLastMessageFromUser(user, out _);

    [Fact]
    public void SigningInGivesTheLoginOfSegmentsAddedByHand()
    {
        Host host = SignIn("Wheel");
        host.Execute("click Canvas/ViewSegments");
        host.Execute("set Canvas/Segments/Input mine");
        host.Execute("click Canvas/Segments/Add");
        // A segment added by hand takes the signed-in login as its user.
        Assert.Equal(server.login, Scene.Find<WheelManager>().GetSegments().Single().user);
    }

    [Fact]
    public void AWrongStateGetsAnAnswerButNoTokenAndDisposeStopsTheListener()
    {
        ApiCodeTokenResponse token = null;
        // The callback would store a token. A request with the wrong state still gets a page
        // containing close(), but token stays null.
        using (new TwitchOAuthGetter("client", "secret", t => token = t, "channel:read:redemptions"))
        {
            using var client = new HttpClient();
            Assert.Contains("close()", client.GetStringAsync("http://localhost:1111/?code=abc&state=wrong").Result);
        }
        Assert.Null(token);

        // Both constructors are disposed at once. Starting a listener on localhost:1111 afterwards
        // works only if they released the port.
        new TwitchOAuthGetter("client", "secret", _ => { }, new TwitchOAuthScope("channel:read:redemptions")).Dispose();
        new TwitchOAuthGetter("client", "secret", _ => { }, "channel:read:redemptions").Dispose();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://localhost:1111/");
        listener.Start();
        listener.Close();
    }

    [Fact]
    public void ChatLinesAreReadAndTheNewestOfAUserIsFound()
    {
        SignIn("Wheel");
        server.Chat("ann", "first");
        Until(() => LastLine("ann") == "first");
        server.Chat("bob", "other");
        Until(() => LastLine("bob") == "other");
        server.Chat("ann", "second");
        // Asking for Ann returns ann's newer line, so the user lookup ignores case.
        Until(() => LastLine("Ann") == "second");
        // The stored last messages belong only to ann and bob.
        Assert.All(Scene.Find<ChatManager>().lastMessages, m => Assert.Contains(m.user, new[] { "ann", "bob" }));
    }

    [Fact]
    public void RedemptionsReachTheirSceneWaitForItOrAreDropped()
    {
        string data = Scene.NewDataFolder();
        Directory.CreateDirectory(Path.Combine(data, "Loadout", "Loadouts"));
        File.WriteAllText(Path.Combine(data, "Loadout", "Loadouts", "Guns.txt"), "a\nb\n");
        Host host = SignIn("Wheel", data);
        // ann chats first, so her later Wheel redemption without text is expected to take this
        // chat line as the segment text.
        server.Chat("ann", "from chat");
        Until(() => LastLine("ann") == "from chat");
        // carl's Marble redemption is sent while Wheel is active. dan's Nothing reward is expected
        // to be dropped, as the last assert checks.
        server.Redeem("carl", "Marble", "x");
        server.Redeem("dan", "Nothing", "y");
        server.Redeem("ann", "Wheel");
        server.Redeem("bob", "Wheel", "typed");
        Until(() => Scene.Find<WheelManager>().GetSegments().Length == 2);
        // Only the two Wheel redemptions become segments, in the order they were sent.
        Assert.Equal(new[] { "ann:from chat", "bob:typed" }, Scene.Find<WheelManager>().GetSegments().Select(s => s.user + ":" + s.text));

        host.Execute("click Canvas/Scenes/Marbles");
        host.Execute("wait 0");
        // carl's marble appears once Marbles is active. erin redeems while Marbles is already
        // active, and her marble arrives there too.
        Assert.NotNull(Host.Find("MarbleLevels/Plinko/Marbles/carl"));
        server.Redeem("erin", "Marble");
        Until(() => Host.Find("MarbleLevels/Plinko/Marbles/erin") != null);

        server.Redeem("fay", "Loadout");
        server.Redeem("gus", "Loadout");
        // The pause lets both Loadout redemptions arrive before the scene switch. After the
        // switch, the queue text is expected to read 1.
        Thread.Sleep(200);
        host.Execute("click Canvas/Scenes/Loadout");
        Until(() => Scene.Get<Text>("Canvas/NextInQueue/Text")?.text == "1");
        Assert.Null(Scene.Find<RedemptionsManager>().GetRewardsByName("Nothing"));
    }

    [Fact]
    public void AtTheFirstStartEachSceneLoadsOnceThenTheStartSceneComesBack()
    {
        // Unlike Scene.Start, this doesn't wait, so the scene check is watched from the first
        // frame: Loadout and Wheel each load once, then Marbles returns.
        new Host("Marbles", Scene.NewDataFolder());
        var seen = new List<string> { SceneManager.GetActiveScene().name };
        for (int i = 0; i < 20; i++)
        {
            Host.Frame();
            if (SceneManager.GetActiveScene().name != seen[^1]) seen.Add(SceneManager.GetActiveScene().name);
        }
        Assert.Equal(new[] { "Marbles", "Loadout", "Wheel", "Marbles" }, seen);
        Assert.False(Scene.Find<RedemptionsManager>().checkingScenes);
    }
}
