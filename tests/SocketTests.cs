/*
 * Drives the plugin's UDP listener end to end. The test plays the chat app on loopback port 7886
 * and sends semicolon-separated packets to port 7885, then checks either the reply or the game
 * state. Each packet starts with a numeric index. An index-0 packet carrying REPO is a handshake,
 * answered with "REPO" and the plugin version, and later indexes carry commands such as a heal.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ChatsRevenge;
using ChatsRevenge.Utils;
using Xunit;

public class SocketTests : LevelTest, IDisposable
{
    readonly UdpClient chatApp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 7886));

    /// <summary>
    /// Resets the listener's packet index to -1 through reflection so each test starts from the
    /// same index.
    /// </summary>
    public SocketTests() => API.SetFieldOrProperty(pythonSocket.Instance, "indx", -1);

    public void Dispose() => chatApp.Dispose();

    void Send(string packet) => chatApp.Send(Encoding.UTF8.GetBytes(packet), packet.Length, new IPEndPoint(IPAddress.Loopback, 7885));

    /// <summary>
    /// Returns null when nothing arrives before the timeout, because Receive then throws a
    /// SocketException.
    /// </summary>
    string Reply(int milliseconds = 3000)
    {
        chatApp.Client.ReceiveTimeout = milliseconds;
        var from = new IPEndPoint(IPAddress.Any, 0);
        try { return Encoding.UTF8.GetString(chatApp.Receive(ref from)); }
        catch (SocketException) { return null; }
    }

    /// <summary>
    /// Polls up to 60 times at 50 ms each, about three seconds, then checks once more so a state
    /// reached during the last sleep still counts.
    /// </summary>
    static bool Eventually(Func<bool> condition)
    {
        for (int i = 0; i < 60 && !condition(); i++)
            Thread.Sleep(50);
        return condition();
    }

    [Fact]
    public void HandshakeThenCommand()
    {
        Send("0;REPO;chat;False;0;0");
        Assert.Equal("REPO " + Plugin.Instance.version, Reply());
        Send("1;REPO_heal;viewer;False;0;0");
        Assert.True(Eventually(() => Health(streamer) == 100));
    }

    [Fact]
    public void HandshakeRules()
    {
        Send("0;REPO;chat;False;0;0");
        Assert.NotNull(Reply());
        Send("1;REPO_heal;viewer;False;0;0");
        Assert.True(Eventually(() => Health(streamer) == 100));
        streamer.playerHealth.Hurt(50);

        // A repeated index 1 must not heal a second time, and an index-0 packet without REPO gets
        // no reply. The health of 50 asserted below shows that the repeat was dropped.
        Send("1;REPO_heal;viewer;False;0;0");
        Send("0;hello;chat;False;0;0");
        Assert.Null(Reply(300));
        // A non-numeric index is only logged as a FormatException, and the next REPO handshake is
        // still answered.
        Send("x;REPO_heal");
        Send("0;REPO;chat;False;0;0");
        Assert.Equal("REPO " + Plugin.Instance.version, Reply());
        Assert.Equal(50, Health(streamer));
        Assert.Contains("FormatException", output.ToString());

        // Index 2 follows the handshake and index 1, so this heal is accepted.
        Send("2;REPO_heal;viewer;False;0;0");
        Assert.True(Eventually(() => Health(streamer) == 100));
    }
}
