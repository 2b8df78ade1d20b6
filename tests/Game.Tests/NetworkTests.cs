/*
 * Drives the game's networking against a loopback UDP socket or a spawned server process. NetBase
 * owns one socket that can act as the client's server or as a second player. Put sends frames from
 * it, Drain splits incoming datagrams into tagged frames in got, and Wait takes out the first
 * frame with a given tag. Until steps the engine until a condition holds or fails the test.
 * Dispose kills the server, closes the socket and disconnects every room's clients before the
 * inherited engine reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Google.Protobuf;
using UnityEngine;
using Xunit;
using Frame = System.Collections.Generic.KeyValuePair<int, byte[]>;

public abstract class NetBase : TestBase, IDisposable
{
    /// <summary>
    /// Bound to a port the OS picks; tests give PeerPort to the client as its server address, so
    /// this socket receives what the client sends.
    /// </summary>
    protected UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
    /// <summary>
    /// Each Receive in Drain overwrites this with the sender of the latest datagram, so Put(from,
    /// ...) answers whoever wrote last.
    /// </summary>
    protected IPEndPoint from;
    /// <summary>
    /// Holds frames that have been parsed but not consumed; Wait removes one per call and leaves
    /// the others for later asserts.
    /// </summary>
    protected List<Frame> got = new List<Frame>();
    Process server;

    protected int PeerPort
    {
        get { return ((IPEndPoint)peer.Client.LocalEndPoint).Port; }
    }

    protected int Server(int roundSeconds)
    {
        // Binding to port 0 and closing again yields a free port number to hand to the server.
        var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        int port = ((IPEndPoint)u.Client.LocalEndPoint).Port;
        u.Close();
        var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GameServer.exe");
        // Arguments are host, port and round length in seconds.
        server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" 127.0.0.1 " + port + " " + roundSeconds) { UseShellExecute = false, RedirectStandardOutput = true });
        var up = new ManualResetEventSlim();
        // Any output line counts as ready; the wait below gives up after 10 s and the test goes on
        // either way.
        server.OutputDataReceived += (s, e) => up.Set();
        server.BeginOutputReadLine();
        up.Wait(10000);
        return port;
    }

    /// <summary>
    /// Builds a frame of two length bytes, high byte first, then a tag byte, then the payload. For
    /// example, a 300-byte payload with tag 1 gets the header 1, 44, 1, since 300 = 1 * 256 + 44.
    /// With no message the frame is 3 bytes with length 0.
    /// </summary>
    protected static byte[] F(int tag, IMessage m = null)
    {
        var b = m == null ? new byte[0] : m.ToByteArray();
        return new[] { (byte)(b.Length >> 8), (byte)b.Length, (byte)tag }.Concat(b).ToArray();
    }

    protected void Put(IPEndPoint to, params byte[][] datagrams)
    {
        foreach (var d in datagrams)
        {
            peer.Send(d, d.Length, to);
        }
    }

    protected void Drain()
    {
        while (peer.Available > 0)
        {
            var d = peer.Receive(ref from);
            // One datagram may carry several frames. Reading stops once fewer than 3 header bytes
            // remain, and Take clips a payload that is shorter than its stated length.
            for (int i = 0, n; i + 3 <= d.Length; i += 3 + n)
            {
                n = d[i] << 8 | d[i + 1];
                got.Add(new Frame(d[i + 2], d.Skip(i + 3).Take(n).ToArray()));
            }
        }
    }

    protected byte[] Wait(int tag)
    {
        Until(() =>
        {
            // Draining inside the condition reads whatever each engine step has sent before the
            // tag is checked.
            Drain();
            return got.Exists(g => g.Key == tag);
        });
        var f = got.Find(g => g.Key == tag);
        got.Remove(f);
        return f.Value;
    }

    protected static void Until(Func<bool> done)
    {
        // Runs at most 100 steps of 0.05 s, about 5 s of game time; the final done() turns a
        // timeout into a failed assert.
        for (int i = 0; i < 100 && !done(); i++)
        {
            Engine.Run(0.05f);
        }
        Assert.True(done());
    }

    protected static RoomMgr Scene(int port, bool online)
    {
        Scenes.Game("127.0.0.1", (uint)port);
        var room = RoomMgr.Instance;
        // Offline only needs the start page; online also needs the lobby to have chosen a server.
        Until(() => room.pageStart.gameObject.activeSelf && (!online || room.lobbyMgr.GetServer() != null));
        return room;
    }

    void IDisposable.Dispose()
    {
        server?.Kill();
        peer.Close();
        // Both network clients of every RoomMgr still present are disconnected, and Dispose()
        // below then runs the inherited engine reset.
        foreach (var r in UnityEngine.Object.FindObjectsOfType<RoomMgr>())
        {
            r.lobbyMgr.netServerLogin.DisConnect();
            r.netServerRoom.DisConnect();
        }
        Dispose();
    }
}

public class NetworkTests : NetBase
{
    [Fact]
    public void Framing()
    {
        new GameObject("net").AddComponent<NetMgr>();
        var net = new NetServerBase { addr = "127.0.0.1", port = (uint)PeerPort };
        var times = new List<ulong>();
        net.AddMsgParser(5, m => times.Add(((Timestamp)m).Microtimestamp), Timestamp.Parser);
        // Sending before Connect is refused.
        Assert.False(net.Send(1, new Auth()));
        net.Connect();
        Until(() => net.IsConnected);

        // A 300-character Udid pushes the payload length above 255, so both length bytes are
        // tested.
        Assert.True(net.Send(1, new Auth { Udid = new string('u', 300) }));
        peer.Client.ReceiveTimeout = 5000;
        var d = peer.Receive(ref from);
        Assert.Equal(d.Length - 3, d[0] << 8 | d[1]);
        Assert.Equal(1, d[2]);

        var f = Enumerable.Range(1, 10).Select(i => F(5, new Timestamp { Microtimestamp = (ulong)i })).ToArray();
        // Sends three datagrams: the first 4 bytes of frame 1, then the rest of frame 1 with frame
        // 2, then frames 3 to 10 together. The client must therefore rejoin frames across datagram
        // boundaries.
        Put(from, f[0].Take(4).ToArray(), f[0].Skip(4).Concat(f[1]).ToArray(), f.Skip(2).SelectMany(x => x).ToArray());
        // Gives the client socket time to receive before the frame steps.
        Thread.Sleep(300);
        Engine.Step(1 / 60f);
        // The asserts expect one frame step to hand out five messages and the next step the other
        // five, in order.
        Assert.Equal(new ulong[] { 1, 2, 3, 4, 5 }, times);
        Engine.Step(1 / 60f);
        Assert.Equal(Enumerable.Range(1, 10).Select(i => (ulong)i), times);
        net.DisConnect();
    }

    [Fact]
    public void ConnectErrors()
    {
        new GameObject("net").AddComponent<NetMgr>();
        // The broadcast address makes the connect fail, which is counted once by onConnectError.
        var net = new NetServerBase { addr = "255.255.255.255", port = (uint)PeerPort };
        int errors = 0, connects = 0;
        net.onConnectError = () => errors++;
        net.onConnected = () => connects++;
        net.Connect();
        Until(() => errors == 1);
        Assert.False(net.IsConnected);
        net.addr = "127.0.0.1";
        net.Connect();
        Until(() => net.IsConnected);

        // idx is private; it selects this client's queue inside NetMgr.
        var idx = (int)typeof(NetServerBase).GetField("idx", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(net);
        // A message type of -100 is expected to drop the connection and raise a second error
        // without another onConnected.
        NetMgr.Instance.AddNetMsg(idx, new ByteBuffer { msgType = -100 });
        Engine.Step(1 / 60f);
        Assert.False(net.IsConnected);
        Assert.Equal(2, errors);
        Assert.Equal(1, connects);
        net.DisConnect();
    }

    [Fact]
    public void Login()
    {
        int port = Server(0);
        Common.ServerTime = 0;
        Scenes.Game("127.0.0.1", (uint)port);
        var lobby = RoomMgr.Instance.lobbyMgr;
        var tip = lobby.pageLogin.TipText;
        // The login tip is set on some frame after loading, so the test steps until it is
        // non-empty.
        while (tip.text == "")
        {
            Engine.Step(1 / 60f);
        }
        Assert.True(lobby.pageLogin.gameObject.activeSelf);
        Assert.StartsWith("Tip: ", tip.text);

        // Waits until a server is chosen and the delay text ends with its unit suffix; the number
        // before that suffix must then lie between 0 and 1000.
        Until(() => lobby.GetServer() != null && lobby.delayText.text.EndsWith("毫秒"));
        Assert.Equal("127.0.0.1:" + port, lobby.GetServer().Ip + ":" + lobby.GetServer().Port);
        Assert.True(lobby.pageStart.gameObject.activeSelf);
        Assert.False(lobby.pageLogin.gameObject.activeSelf);
        Assert.InRange(int.Parse(lobby.delayText.text.Replace("毫秒", "")), 0, 1000);
        // Client and server run on the same machine, so the synced time must be within 500 of the
        // local timestamp.
        Assert.InRange((long)Common.ServerTime - (long)Common.Timestamp, -500L, 500L);

        // Sends an Auth with a bad signature and then a servers request. Exactly one Servers reply
        // is expected, and no further one within the next 0.3 s.
        Put(new IPEndPoint(IPAddress.Loopback, port), F(MsgTag.Auth, new Auth { Udid = "x", Signature = "bad" }), F(MsgTag.ServersReq));
        Wait(MsgTag.Servers);
        Engine.Run(0.3f);
        Drain();
        Assert.DoesNotContain(got, g => g.Key == MsgTag.Servers);
    }

    [Fact]
    public void LobbyRules()
    {
        // Offline, the test socket plays the server, so the client's Auth and requests arrive
        // here.
        var room = Scene(PeerPort, false);
        var auth = Auth.Parser.ParseFrom(Wait(MsgTag.Auth));
        Assert.Equal(Common.UDID, auth.Udid);
        // The signature is the MD5 hex of Udid, game id, version and timestamp, followed by
        // MD5_EX, joined in that order.
        Assert.Equal(Common.Md5Hex(auth.Udid + auth.GameId + auth.GameVersion + auth.Microtimestamp + Common.MD5_EX), auth.Signature);
        while (Time.time < 3.5f)
        {
            Engine.Step(0.1f);
        }
        Drain();
        // By 3.5 s of game time the client has sent a single timestamp request, not one per frame.
        Assert.Single(got, g => g.Key == MsgTag.Timestamp);

        // An empty server list makes the client ask again with an empty request, and no server is
        // chosen.
        Put(from, F(MsgTag.Servers, new Servers()));
        Assert.Empty(Wait(MsgTag.ServersReq));
        Assert.Null(room.lobbyMgr.GetServer());

        // Simulates a reply 4000 after its request, with ServerMs 100. The bounds fit 100 + 4000 /
        // 2 = 2100, plus 50 of slack.
        Put(from, F(MsgTag.Timestamp, new Timestamp { Microtimestamp = Common.Timestamp - 4000, ServerMs = 100 }));
        Engine.Run(0.1f);
        Assert.InRange(Common.ServerTime, 2100UL, 2150UL);
        var synced = Common.ServerTime;
        // A slower sample, with a 10000 round trip, must leave the earlier sync in place. The
        // delay text then starts with 50, which fits half of 10000.
        Put(from, F(MsgTag.Timestamp, new Timestamp { Microtimestamp = Common.Timestamp - 10000, ServerMs = 9 }));
        Engine.Run(0.1f);
        Assert.Equal(synced, Common.ServerTime);
        Assert.StartsWith("50", room.lobbyMgr.delayText.text);
    }
}
