/*
 * Plays rounds in the game scene and checks movement, scoring, the crown, collisions, respawn,
 * items, online sync and snow marks. Offline tests point the client at the NetBase peer socket,
 * which never answers, and let matching time out so bots fill the room. Online starts the server
 * with a 4 s round and feeds a second player through it. Steps advances fixed 1/60 s frames, so
 * game time drives the timers here. Park lets a test stage a collision at exact positions.
 */
using System.Linq;
using Google.Protobuf;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class RoundTests : NetBase
{
    /// <summary>
    /// Runs seconds * 60 frames of 1/60 s each; for example, 1.5 gives 90 frames.
    /// </summary>
    static void Steps(float seconds)
    {
        for (int i = 0; i < seconds * 60; i++)
        {
            Engine.Step(1 / 60f);
        }
    }

    static void Play(RoomMgr room, string name)
    {
        room.pageStart.input.text = name;
        room.pageStart.start_Btn.onClick.Invoke();
    }

    RoomMgr Bots()
    {
        var room = Scene(PeerPort, false);
        Play(room, "Bob");
        // Stepping just past matchTimeOut ends matching, so the round starts with bots.
        Steps(room.matchTimeOut + 0.1f);
        return room;
    }

    static PointerEventData Ptr(float x, float y)
    {
        return new PointerEventData(null) { position = new Vector2(x, y) };
    }

    /// <summary>
    /// AI is switched off first so that no bot logic steers the player away after it is placed; the
    /// player is left at a standstill facing +x.
    /// </summary>
    static void Park(GamePlayer p, float x, float z)
    {
        p.isAI = false;
        p.SetDir(Vector2.zero);
        p.transform.position = new Vector3(x, 0, z);
        p.transform.rotation = Quaternion.LookRotation(Vector3.right);
    }

    [Fact]
    public void StartMatchWithBots()
    {
        var room = Scene(PeerPort, false);
        var pm = room.pageMatching;
        // A blank name is rejected with the error animation, and matching does not start.
        Play(room, "  ");
        Assert.True(room.pageStart.inputErrAnim.enabled);
        Assert.False(pm.gameObject.activeSelf);

        Play(room, "Bob");
        Assert.Equal("Bob", DataModel.Instance.curName);
        Steps(1.5f);
        // After 1.5 s the bar is expected to be near half full, and after 3.1 s in total the round
        // has begun.
        Assert.InRange(pm.MatchProgress.fillAmount, 0.45f, 0.55f);
        Assert.StartsWith("Tip: ", pm.TipText.text);
        Assert.False(room.IsGameing);
        Steps(1.6f);
        Assert.False(pm.gameObject.activeSelf);
        Assert.True(room.IsGameing);
        Assert.False(room.pageStart.gameObject.activeSelf);
        Assert.True(room.players[0].isME && room.players[0].roleName == "Bob");
        foreach (var p in room.players.Skip(1))
        {
            Assert.True(p.isAI && p.gameObject.activeSelf);
            // Each bot is named after the actor config of its skin.
            Assert.Equal(DataModel.Instance.GetActorCfg((int)p.snowballPeople.skinId).name, p.roleName);
        }
    }

    [Fact]
    public void PlayRound()
    {
        var room = Bots();
        GamePlayer me = room.players[0], bot = room.players[1];
        room.players[2].Reset();
        room.players[3].Reset();
        Park(bot, 20, 20);
        Park(me, 0, -20);
        me.score = 0;
        // OnGUI is private, so reflection invokes it once on my player.
        typeof(SnowballPeople).GetMethod("OnGUI", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(me.snowballPeople, null);

        var joy = (Joystick)room.joystick;
        // A 200 px drag to the right gives the unit direction (1, 0).
        joy.OnPointerDown(Ptr(100, 100));
        joy.OnDrag(Ptr(300, 100));
        Steps(1);
        Assert.Equal(new Vector2(1, 0), me.moveVector2);
        Assert.InRange(me.transform.position.x, 8f, 13f);
        // Score started at 0 with x at 0, so it is expected to equal the distance moved, to 2
        // decimals.
        Assert.Equal(me.transform.position.x, me.score, 2);
        Assert.True(me.snowball.GetSize() > 1.02f);
        Assert.Same(me, room.crown.target);
        // The crown follows the top scorer at height 4 * scoreScale; raising bot's score moves the
        // crown to bot within 0.1 s.
        Assert.Equal(4 * me.scoreScale, room.crown.transform.position.y, 3);
        bot.score = 1000;
        Steps(0.1f);
        Assert.Same(bot, room.crown.target);

        foreach (var edge in new[] { new Vector3(39.9f, 0, -20), new Vector3(0, 0, 39.9f) })
        {
            // The drag point sits 5 px per unit toward the edge; for example, (39.9, -20) maps to
            // (299.5, 0). Input thus pushes outward while the player stands at the edge.
            joy.OnDrag(Ptr(100 + edge.x * 5, 100 + edge.z * 5));
            me.transform.position = edge;
            float score = me.score;
            Steps(0.2f);
            Assert.Equal(edge, me.transform.position);
            Assert.True(me.IsEdging);
            // At the edge the player neither moves nor gains score.
            Assert.Equal(score, me.score);
        }
        joy.OnPointerUp(Ptr(100, 300));
        Steps(1);

        Park(me, 0, -10);
        // With the two players 0.3 apart and scores of 100 against 10, one frame is enough to
        // knock bot out, with the die effect placed at bot's position.
        Park(bot, 0.3f, -10);
        me.score = 100;
        bot.score = 10;
        Engine.Step(1 / 60f);
        Assert.True(bot.needRelive && !bot.gameObject.activeSelf);
        Assert.True(me.gameObject.activeSelf && room.ballDieEffect.activeSelf);
        Assert.Equal(bot.transform.position, room.ballDieEffect.transform.position);

        // While the cover is active, the first GameDie only breaks it; the second one kills.
        me.StartCoverEffect();
        me.GameDie(bot);
        Assert.True(me.gameObject.activeSelf && me.coverBrokenEffect.activeSelf && !me.coverEffect.activeSelf);
        me.GameDie(null);
        Assert.True(me.needRelive && !me.gameObject.activeSelf);
        // The player is still down 0.2 s before reliveTime and back 0.1 s after it, protected. Bot
        // is back too, and the die effect is hidden.
        Steps(room.reliveTime - 0.2f);
        Assert.False(me.gameObject.activeSelf);
        Steps(0.3f);
        Assert.True(me.gameObject.activeSelf && bot.gameObject.activeSelf && me.IsProtected);
        Assert.False(room.ballDieEffect.activeSelf);

        Park(me, 0, -10);
        Park(bot, 20, -10);
        // After 2.1 s, bot is put on the rider, the snowballPeople position, instead of the ball.
        // Even with bot at score 0, it is me who goes down.
        Steps(2.1f);
        var rider = me.snowballPeople.transform.position;
        Park(bot, rider.x, rider.z);
        me.score = 100;
        bot.score = 0;
        Engine.Step(1 / 60f);
        Assert.True(me.needRelive && bot.gameObject.activeSelf);
    }

    [Fact]
    public void Online()
    {
        int port = Server(4);
        var room = Scene(port, true);
        Play(room, "Bob");
        Until(() => room.IsGameing);
        Assert.False(room.pageMatching.gameObject.activeSelf);
        // The second slot stays hidden until a player joins through the server.
        Assert.False(room.players[1].gameObject.activeSelf);
        GamePlayer me = room.players[0], other = room.players[1];
        var srv = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port);

        // Ann starts in the quadrant opposite mine; for example, me at x < 0 and z < 0 gives (30,
        // 30).
        var pos = new Vector2(me.transform.position.x < 0 ? 30 : -30, me.transform.position.z < 0 ? 30 : -30);
        // Positions go on the wire as ints times 100. The cast comes first, so -30 becomes -3000.
        Put(srv, F(MsgTag.PlayerInitInfo, new PlayerInitInfo { Name = "Ann", Skin = 2, PosX = (int)pos.x * 100, PosY = (int)pos.y * 100 }));
        Engine.Run(1);
        Drain();
        var sent = got.Where(g => g.Key == MsgTag.PlayerPos).Select(g => PlayerPos.Parser.ParseFrom(g.Value)).ToList();
        // One second of game time is expected to send 6 to 12 position updates, with the last one
        // within 2 units of my x.
        Assert.InRange(sent.Count, 6, 12);
        Assert.InRange(sent.Last().PosX, me.transform.position.x * 100 - 200, me.transform.position.x * 100 + 200);
        // The server relays my own init info to the test socket, which acts as the other player.
        Assert.Contains(got, g => g.Key == MsgTag.PlayerInitInfo && PlayerInitInfo.Parser.ParseFrom(g.Value).Name == "Bob");
        Assert.True(other.gameObject.activeSelf);
        Assert.Equal("Ann", other.roleName);
        Assert.Equal(2u, other.snowballPeople.skinId);

        // A position farther out on y in the same direction should make other move with the sign
        // of pos.y and take its score to at least 77.
        Put(srv, F(MsgTag.PlayerPos, new PlayerPos { PosX = (int)pos.x * 100, PosY = (int)(pos.y * 1.3f) * 100, Score = 77 }));
        Engine.Run(0.2f);
        Assert.True(other.moveVector2.y * pos.y > 0 && other.score >= 77);

        var idx = (int)typeof(NetServerBase).GetField("idx", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(room.netServerRoom);
        var leave = new RoleChange { Role = new Role { Id = 2, PlayerId = 2 }, Leave = true };
        // A leave notice goes straight into the room client's queue as a received RoleChange, and
        // one step hides that player.
        NetMgr.Instance.AddNetMsg(idx, new ByteBuffer { msgType = pb_proto.NetMsgType.MsgType_ET_RECIVE, msgTag = MsgTag.RoleChange, Buffer = leave.ToByteArray() });
        Engine.Step(1 / 60f);
        Assert.False(other.gameObject.activeSelf);

        // When the 4 s round ends, the start page returns and my player is hidden.
        Until(() => !room.IsGameing);
        Assert.True(room.pageStart.gameObject.activeSelf);
        Assert.False(me.gameObject.activeSelf);
    }

    [Fact]
    public void ItemsAndWorld()
    {
        var room = Bots();
        var me = room.players[0];
        foreach (var p in room.players.Skip(1))
        {
            p.Reset();
        }
        Steps(2.1f);
        me.EatItem(0);
        // A second item is not kept while one is held, so only item 0 remains.
        me.EatItem(1);
        Assert.Equal(new[] { 0 }, me.items);
        me.UseItem(0);
        // Item 0 sets the speed factor to 1.5 and is used up; after ItemEffectTime the factor
        // returns to 1.
        Assert.True(me.speedEffect.activeSelf && me.speedEffectAdd == 1.5f && me.items.Count == 0);
        Steps(me.ItemEffectTime + 0.1f);
        Assert.True(!me.speedEffect.activeSelf && me.speedEffectAdd == 1f);
        me.EatItem(2);
        me.UseItem(2);
        Assert.True(me.coverEffect.activeSelf);
        float score = me.score;
        me.EatSnowMan();
        // A snowman is worth 50 points.
        Assert.Equal(score + 50, me.score);

        var evn = room.evnMgr;
        var b = evn.RandomBirthPoint();
        // The birth point comes back as the (x, z) of one child of birthPointRoot.
        Assert.Contains(Enumerable.Range(0, evn.birthPointRoot.childCount).Select(evn.birthPointRoot.GetChild), t => t.position.x == b.x && t.position.z == b.y);
        // decalRequests is private; its count shows which marks were recorded.
        var marks = (System.Collections.IList)typeof(EvnMgr).GetField("decalRequests", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(evn);
        var go = new GameObject("mark");
        evn.MarkSnowAt(go, Vector2.zero, Vector3.zero, 5);
        // A mark 0.9 from the first one is not recorded.
        evn.MarkSnowAt(go, new Vector2(0.9f, 0), Vector3.zero, 5);
        Assert.Single(marks);
        // A mark 1 away is recorded; the next call, 0.1 further on with a last argument of 0, is
        // not.
        evn.MarkSnowAt(go, new Vector2(1, 0), Vector3.zero, 5);
        evn.MarkSnowAt(go, new Vector2(1.1f, 0), Vector3.zero, 0);
        Assert.Equal(2, marks.Count);
        // Clear resets whatever the check compares against, so the spot refused just before is now
        // recorded.
        evn.Clear();
        evn.MarkSnowAt(go, new Vector2(1.1f, 0), Vector3.zero, 5);
        Assert.Equal(3, marks.Count);
    }
}
