/*
 * Runs one round of play, either online through netServerRoom or offline with bots. Login picks a
 * birth point, starts the matching countdown and connects if the lobby gives a server. A RoomStart
 * received outside a round starts an online round; StartWithBots starts one with AI players.
 * During a round, Update steers the local player, revives dead players, marks the leader and, when
 * online, sends the local position. Remote players are mapped by server id onto player slots 1 and
 * up, and slot 0 is the local player.
 */
using System.Collections.Generic;
using Google.Protobuf;
using UnityEngine;

/// <summary>
/// Runs a round: matching, the room connection, the player pool, relives and the crown.
/// </summary>
public class RoomMgr : MonoBehaviour
{
    public static RoomMgr Instance;

    public LobbyMgr lobbyMgr;
    public PageStart pageStart;
    public PageMatching pageMatching;
    public Joystick joystick;
    public EvnMgr evnMgr;
    public Crown crown;
    public Color[] playerColors;
    public GamePlayer[] players;
    public GameObject ballDieEffect;
    public float matchTimeOut = 5f;
    public float reliveTime = 3f;

    public NetServerBase netServerRoom = new NetServerBase();

    /// <summary>
    /// gaming is true while a round runs; online says whether the round is driven by the room
    /// server or by bots.
    /// </summary>
    bool gaming;
    bool online;
    /// <summary>
    /// Set from JoinSuccess; until one arrives it stays 0, or keeps the previous round's value.
    /// </summary>
    uint myId;
    float sendTime;
    Vector2 birth;
    Vector2 birthDir;
    /// <summary>
    /// Maps each server player id to the local slot that shows that player.
    /// </summary>
    Dictionary<uint, GamePlayer> remotes = new Dictionary<uint, GamePlayer>();

    public bool IsGameing
    {
        get { return gaming; }
    }

    void Awake()
    {
        Instance = this;
        netServerRoom.onConnected = OnConnected;
        netServerRoom.AddMsgParser(MsgTag.JoinSuccess, OnJoinSuccess, JoinSuccess.Parser);
        netServerRoom.AddMsgParser(MsgTag.RoomStart, OnRoomStart);
        netServerRoom.AddMsgParser(MsgTag.RoleChange, OnRoleChange, RoleChange.Parser);
        netServerRoom.AddMsgParser(MsgTag.RoomClose, OnRoomClose);
        netServerRoom.AddMsgParser(MsgTag.PlayerInitInfo, OnPlayerInitInfo, PlayerInitInfo.Parser);
        netServerRoom.AddMsgParser(MsgTag.PlayerPos, OnPlayerPos, PlayerPos.Parser);
    }

    public void Login()
    {
        birth = evnMgr.RandomBirthPoint();
        birthDir = AIControll.RandomDir();
        // StartWithBots is passed as the timeout action. With no server no connection is made, so
        // no RoomStart can arrive.
        pageMatching.StartMatch(matchTimeOut, StartWithBots);
        Servers.Types.Server server = lobbyMgr.GetServer();
        if (server != null)
        {
            netServerRoom.addr = server.Ip;
            netServerRoom.port = server.Port;
            netServerRoom.Connect();
        }
    }

    void OnConnected()
    {
        SendInitInfo();
    }

    void SendInitInfo()
    {
        PlayerInitInfo info = new PlayerInitInfo();
        // This is sent as soon as the connection opens, which can be before JoinSuccess has set
        // myId.
        info.Player = myId;
        info.PosX = ToNet(birth.x);
        info.PosY = ToNet(birth.y);
        info.DirX = ToNet(birthDir.x);
        info.DirY = ToNet(birthDir.y);
        info.Name = DataModel.Instance.curName;
        info.Skin = (uint)DataModel.Instance.curSkinId;
        info.Time = Common.ServerTime;
        netServerRoom.Send(MsgTag.PlayerInitInfo, info);
    }

    void OnJoinSuccess(IMessage message)
    {
        myId = ((JoinSuccess)message).Id;
        pageMatching.OnMatched();
    }

    void OnRoomStart(IMessage message)
    {
        // Ignored once a round is running, for example after the bots have been started.
        if (gaming)
        {
            return;
        }
        online = true;
        StartRound();
    }

    void StartWithBots()
    {
        if (netServerRoom.IsConnected)
        {
            netServerRoom.DisConnect();
        }
        online = false;
        StartRound();
        for (int i = 1; i < players.Length; i++)
        {
            GamePlayer p = players[i];
            // Bots get id i and skin i modulo the skin count, so with 3 skins player 3 wears skin
            // 0.
            int skin = i % p.snowballPeople.skinList.Length;
            p.id = (uint)i;
            p.GameRelive(evnMgr.RandomBirthPoint(), AIControll.RandomDir(), DataModel.Instance.GetActorCfg(skin).name, skin);
            p.isAI = true;
        }
    }

    void StartRound()
    {
        foreach (GamePlayer p in players)
        {
            p.Reset();
        }
        remotes.Clear();
        gaming = true;
        pageStart.gameObject.SetActive(false);
        players[0].isME = true;
        players[0].id = myId;
        players[0].GameRelive(birth, birthDir, DataModel.Instance.curName, DataModel.Instance.curSkinId);
        sendTime = Time.time;
    }

    void Update()
    {
        if (!gaming)
        {
            return;
        }
        GamePlayer me = players[0];
        Vector2 dir = new Vector2(joystick.Horizontal, joystick.Vertical);
        // Only a pushed stick changes direction, so releasing it keeps the current heading.
        if (dir != Vector2.zero)
        {
            me.SetDir(dir);
        }

        GamePlayer first = null;
        foreach (GamePlayer p in players)
        {
            // When online, only the local player is revived here; remote players come back when
            // the server sends their init info again.
            if (p.needRelive && Time.time - p.dieTime >= reliveTime && (p == me || !online))
            {
                Relive(p);
            }
            // Picks the highest score among active players; on a tie the earlier slot stays first.
            if (p.gameObject.activeSelf && (first == null || p.score > first.score))
            {
                first = p;
            }
        }
        if (first != null)
        {
            first.SetNumberFirst();
            if (first == me)
            {
                AudioMgr.Instance.PlayFirst();
            }
        }

        // Sends at most once per SEND_FRAME_STUB milliseconds (100 ms is 0.1 s), and only while
        // the local player runs.
        if (online && me.IsRun && Time.time - sendTime >= Common.SEND_FRAME_STUB * 0.001f)
        {
            sendTime = Time.time;
            PlayerPos pos = new PlayerPos();
            pos.Player = myId;
            pos.PosX = ToNet(me.transform.position.x);
            // World z goes out as PosY, matching the x and y of the Vector2 positions read back
            // from the network.
            pos.PosY = ToNet(me.transform.position.z);
            pos.DirX = ToNet(me.moveVector2.x);
            pos.DirY = ToNet(me.moveVector2.y);
            pos.Score = (uint)me.score;
            pos.Time = Common.ServerTime;
            netServerRoom.Send(MsgTag.PlayerPos, pos);
        }
    }

    void Relive(GamePlayer p)
    {
        if (p == players[0])
        {
            birth = evnMgr.RandomBirthPoint();
            // The local player comes back heading the way it last moved, or in a random direction
            // if it had stopped; when online, the server is told the new start.
            birthDir = p.moveVector2 == Vector2.zero ? AIControll.RandomDir() : p.moveVector2;
            p.GameRelive(birth, birthDir, DataModel.Instance.curName, DataModel.Instance.curSkinId);
            if (online)
            {
                SendInitInfo();
            }
        }
        else
        {
            p.GameRelive(evnMgr.RandomBirthPoint(), AIControll.RandomDir());
        }
    }

    void OnPlayerInitInfo(IMessage message)
    {
        PlayerInitInfo info = (PlayerInitInfo)message;
        if (!online)
        {
            return;
        }
        GamePlayer p;
        if (!remotes.TryGetValue(info.Player, out p))
        {
            // A new server id takes the first slot from 1 up that is not yet mapped; if every slot
            // is taken, the message is dropped.
            for (int i = 1; i < players.Length && p == null; i++)
            {
                if (!remotes.ContainsValue(players[i]))
                {
                    p = players[i];
                }
            }
            if (p == null)
            {
                return;
            }
            remotes.Add(info.Player, p);
            p.id = info.Player;
        }
        // Network values are in hundredths, so PosX 1234 becomes 12.34.
        p.GameRelive(new Vector2(info.PosX / 100f, info.PosY / 100f), new Vector2(info.DirX / 100f, info.DirY / 100f), info.Name, (int)info.Skin);
    }

    void OnPlayerPos(IMessage message)
    {
        PlayerPos pos = (PlayerPos)message;
        GamePlayer p;
        if (online && remotes.TryGetValue(pos.Player, out p))
        {
            p.SetPos(new Vector2(pos.PosX / 100f, pos.PosY / 100f));
            p.score = pos.Score;
        }
    }

    void OnRoleChange(IMessage message)
    {
        RoleChange change = (RoleChange)message;
        GamePlayer p;
        if (change.Leave && remotes.TryGetValue(change.Role.PlayerId, out p))
        {
            p.Reset();
            remotes.Remove(change.Role.PlayerId);
        }
    }

    void OnRoomClose(IMessage message)
    {
        if (!online)
        {
            return;
        }
        gaming = false;
        online = false;
        foreach (GamePlayer p in players)
        {
            p.Reset();
        }
        remotes.Clear();
        netServerRoom.DisConnect();
        pageStart.Open();
    }

    public void AddBallDieEffect(GamePlayer player)
    {
        ballDieEffect.transform.position = player.transform.position;
        ballDieEffect.SetActive(true);
        // There is one shared effect, so a second death within a second moves it and restarts the
        // one-second hide timer.
        CancelInvoke("HideBallDieEffect");
        Invoke("HideBallDieEffect", 1f);
    }

    void HideBallDieEffect()
    {
        ballDieEffect.SetActive(false);
    }

    static int ToNet(float v)
    {
        // Multiplies by 100 and truncates toward zero: 12.345 gives 1234 and -0.019 gives -1.
        return (int)(v * 100f);
    }
}
