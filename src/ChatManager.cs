/*
 * Reads a channel's chat over plain IRC with fixed anonymous credentials. Instatiate stores the
 * lowercased channel and connects once. After that, Update reconnects whenever the socket is gone
 * and otherwise reads one line per frame. Chat lines are reduced to their text and kept in a short
 * history that GetLastMessageFromUser searches newest first.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Collections.Generic;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    private string username = "justinfan1234", password = "pass";
    /// <summary>
    /// The chat server's address; a setting can point it at another server.
    /// </summary>
    public string server = "irc.chat.twitch.tv";

    private TcpClient twitchClient;
    private StreamReader reader;
    private StreamWriter writer;
    private string channelName;

    [HideInInspector]
    public bool instantiated;
    [HideInInspector]
    public List<Message> lastMessages = new List<Message>();

    /// <summary>
    /// After the first successful call, this returns false and changes nothing.
    /// </summary>
    public bool Instatiate(string _channelName)
    {
        if (instantiated) return false;
        channelName = _channelName.ToLower();
        Connect();
        instantiated = true;
        return true;
    }

    private void Connect()
    {
        // A reconnect first closes the old socket and with it the stream of its reader and writer.
        if (twitchClient != null) twitchClient.Close();
        twitchClient = new TcpClient(server, 6667);
        reader = new StreamReader(twitchClient.GetStream());
        writer = new StreamWriter(twitchClient.GetStream());

        // PASS, NICK and USER log in and JOIN enters the channel; Flush sends all four lines
        // together.
        writer.WriteLine("PASS " + password);
        writer.WriteLine("NICK " + username);
        writer.WriteLine("USER " + username + " 8 * :" + username);
        writer.WriteLine("JOIN #" + channelName);
        writer.Flush();
        print($"Connected to channel {channelName}");
    }

    private void Update()
    {
        if (!instantiated) return;
        if (twitchClient == null)
        {
            Connect();
            return;
        }
        if (!twitchClient.Connected)
        {
            Connect();
            return;
        }
        ReadChat();
    }

    public string ReadChat()
    {
        if (!(twitchClient.Available > 0))
        {
            return "";
        }
        string message = reader.ReadLine();
        string user = "";
        // A ping is answered so the server keeps the connection open.
        if (message.StartsWith("PING"))
        {
            writer.WriteLine("PONG" + message.Substring(4));
            writer.Flush();
        }
        // Only chat lines are kept; pings and other server lines return "".
        if (!message.Contains("PRIVMSG"))
        {
            return "";
        }
        // Removes the first three space-separated tokens and the leading ':', so ":a!a@host
        // PRIVMSG #chan :hi there" yields "hi there". user is the sender, the first token's name
        // between ':' and '!'.
        string[] tokens = message.Split(' ');
        string chops = "";
        int _curr = 0;
        foreach (string _chop in tokens)
        {
            chops += _chop + " ";
            _curr++;
            if (_curr == 3)
            {
                user = tokens[0].Substring(1).Split('!')[0];
                break;
            }
        }
        message = message.Replace(chops, "").Substring(1);
        // A text that is already in the history is returned but not stored again.
        foreach (Message _msg in lastMessages)
        {
            if (_msg.text == message) return message;
        }
        lastMessages.Add(new Message(user, message));
        // Trimming after the add keeps at most nine entries.
        if (lastMessages.Count >= 10)
        {
            lastMessages.RemoveAt(0);
        }
        return message;
    }

    /// <summary>
    /// Walks from newest to oldest, comparing against the lowercased argument. The match is both
    /// returned and written to newMessage, and both are "" when nothing matches.
    /// </summary>
    public string GetLastMessageFromUser(string user, out string newMessage)
    {
        newMessage = "";
        for (int i = 0; i < lastMessages.Count; i++)
        {
            Message _msg = lastMessages[lastMessages.Count - 1 - i];
            if (_msg.user == user.ToLower())
            {
                newMessage = _msg.text;
                return _msg.text;
            }
        }
        return "";
    }
}

public class Message
{
    public string user;
    public string text;

    /// <summary>
    /// Leaves text null.
    /// </summary>
    public Message(string _user)
    {
        user = _user;
    }

    public Message(string _user, string _text)
    {
        user = _user;
        text = _text;
    }
}
