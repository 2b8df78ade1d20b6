/*
 * Drives the lobby login: Start wires connection callbacks and message handlers, shows the login
 * page, then connects. On connect, a signed Auth message is sent. OnLogined, reached from the
 * connect, a server list or a timed fallback, opens the start page once. From then on a heartbeat
 * sends a timestamp each second while connected, and each echo updates the delay label and, on the
 * smallest delay seen, the shared server time.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Google.Protobuf;
using Google.Protobuf.Collections;
using SolroVex;
using static Servers.Types;
using UnityEngine;
using UnityEngine.UI;

public class LobbyMgr : MonoBehaviour {

    public PageLogin pageLogin;
    public PageStart pageStart;
    public Text delayText;

    List<Server> servers = new List<Server>();
    bool logined = false;

    public NetServerBase netServerLogin = new NetServerBase();

    // Use this for initialization
    void Start () {
        netServerLogin.onConnected = onConnected;
        netServerLogin.onConnectFaild = onConnectFaild;
        netServerLogin.onConnectError = onConnectFaild;
        netServerLogin.onDisconnect = onDisconnect;
        netServerLogin.onConnecting = onConnecting;

        netServerLogin.AddMsgSender(MsgTag.Auth, new Auth());
        netServerLogin.AddMsgParser(MsgTag.Timestamp, OnHeartBeat, Timestamp.Parser);
        netServerLogin.AddMsgSender(MsgTag.Timestamp, new Timestamp());

        netServerLogin.AddMsgParser(MsgTag.Servers, OnRecvServerList, Servers.Parser);



        pageLogin.gameObject.SetActive(true);
        pageStart.gameObject.SetActive(false);
        Invoke("Login", 0.1f);
    }

    void onConnected()
    {
        Auth auth = (Auth)netServerLogin.RequestMsgSender(MsgTag.Auth);
        auth.Udid = Common.UDID;
        auth.GameId = Common.GAME_ID;
        auth.GameVersion = Common.GAME_VERSION;
        auth.Microtimestamp = Common.Timestamp;
        // The signature is the MD5 hex of udid, game id, version and timestamp joined in this
        // order plus the MD5_EX suffix, so reordering the fields changes it.
        string buildString = auth.Udid + auth.GameId + auth.GameVersion + auth.Microtimestamp + Common.MD5_EX;
        auth.Signature = Common.Md5Hex(buildString);
        netServerLogin.Send(MsgTag.Auth, auth);


        OnLogined();
    }

    void ReqServers()
    {
        netServerLogin.Send(MsgTag.ServersReq, null);
    }

    void onConnectFaild()
    {
    }

    void onDisconnect()
    {
    }

    void onConnecting()
    {

    }

    void OnRecvServerList(IMessage message)
    {
        Servers servers = (Servers)message;
        // An empty list counts as not ready: it asks again and keeps the previous list.
        if (servers.Servers_.Count == 0)
        {
            ReqServers();
            return;
        }
        this.servers.Clear();

        for (int i = 0; i < servers.Servers_.Count; i++)
        {
            this.servers.Add( servers.Servers_[i]);
        }
        OnLogined();

    }

    public Server GetServer()
    {
        if ( servers.Count == 0 )
        {
            return null;
        }
        return servers[0];

    }


    public void Login()
    {
        netServerLogin.Connect();
        pageLogin.OnLogining();
        // Fallback: OnLogined also runs after 2 or 3 s (int Range excludes 4) even if no connect
        // or server list arrived.
        Invoke("OnLogined", UnityEngine.Random.Range(2,4) );
    }

    void OnLogined()
    {
        // The connect, the server list and the timed call in Login all end here; only the first
        // opens the start page and starts the heartbeat chain.
        if (logined)
        {
            return;
        }
        logined = true;
        pageLogin.OnLogined();
        pageStart.Open();


        // Starts the heartbeat chain that OnHeartBeat keeps going.
        SendHertBeat();
    }

	public void SendHertBeat()
    {
        // With the connection down nothing is sent, so no echo reaches OnHeartBeat and the
        // one-second chain stops.
        if ( !netServerLogin.IsConnected )
        {
            return;
        }
        Timestamp timestamp = (Timestamp)netServerLogin.RequestMsgSender(MsgTag.Timestamp);
        timestamp.Microtimestamp = Common.Timestamp;
        netServerLogin.Send( MsgTag.Timestamp, timestamp );
    }

    void OnHeartBeat(IMessage message)
    {
        Timestamp timestamp = (Timestamp)message;

        // Delay is half the round trip: sent at 1000 and echoed when the local clock reads 1060
        // gives 30.
        ulong delay = (Common.Timestamp - timestamp.Microtimestamp) / 2;

        Debug.Log( "Delay = "+ delay + "毫秒" );


        delayText.text = delay + "毫秒";

        // Only a delay below the best so far resets the server clock, taken as the server's stamp
        // plus that one-way delay.
        if (delay < netServerLogin.delay )
        {
            netServerLogin.delay = delay;
            Common.ServerTime = timestamp.ServerMs + delay;
        }

        Invoke("SendHertBeat", 1);
    }

}
