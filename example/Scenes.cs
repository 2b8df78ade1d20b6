/*
 * Assembles the example scenes from plain GameObjects and lets commands find objects in them by
 * path. Each public builder calls Root to get an inactive root, adds children through Go, C and
 * RT, wires the fields by hand and with Fill, and then switches the root on through Activate. Fill
 * depends on call order: a field set before it is kept, and it creates a named child for each
 * field that is still null.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

// Builds each scene in code, standing in for the scene files and the BelriniaAds prefab.
public static class Scenes
{
    static GameObject scene;
    static readonly string[] Tips = { "Eat smaller balls.", "Rocks stop you." };

    /// <summary>
    /// If the current root holds no match, every parentless transform is searched in turn until one
    /// matches.
    /// </summary>
    public static GameObject Find(string name)
    {
        var path = name.Split('/');
        var g = Find(scene.transform, path, 0);
        foreach (var t in Object.FindObjectsOfType<Transform>())
        {
            if (g == null && t.parent == null)
            {
                g = Find(t, path, 0);
            }
        }
        return g;
    }

    /// <summary>
    /// Segments must match in order but not as direct children. A node whose name matches uses up
    /// one segment, and its subtree then looks for the next. For "pageStart/start_Btn", pageStart
    /// moves i to 1, and start_Btn at any depth below it completes the path.
    /// </summary>
    static GameObject Find(Transform t, string[] path, int i)
    {
        if (t.gameObject.name == path[i] && ++i == path.Length)
        {
            return t.gameObject;
        }
        for (int c = 0; c < t.childCount; c++)
        {
            var g = Find(t.GetChild(c), path, i);
            if (g != null)
            {
                return g;
            }
        }
        return null;
    }

    static GameObject Go(Transform p, string n, bool ui = false)
    {
        // An object asked for as ui, or any child of a RectTransform, gets a RectTransform;
        // passing false to SetParent keeps the local position, rotation and scale as they are.
        var g = ui || p is RectTransform ? new GameObject(n, typeof(RectTransform)) : new GameObject(n);
        g.transform.SetParent(p, false);
        return g;
    }

    static T C<T>(Transform p, string n) where T : Component
    {
        return Go(p, n).AddComponent<T>();
    }

    /// <summary>
    /// Reflection walks the public instance fields. Each null field of type GameObject, or of a
    /// non-abstract Component type, gets a new child named after the field, placed under p or else
    /// under the component. A component of that type already on the child is reused; otherwise one
    /// is added. Abstract types such as Joystick are skipped.
    /// </summary>
    static T Fill<T>(T c, Transform p = null) where T : Component
    {
        foreach (var f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            var t = f.FieldType;
            if (f.GetValue(c) == null && (t == typeof(GameObject) || t.IsSubclassOf(typeof(Component)) && !t.IsAbstract))
            {
                var g = Go(p ?? c.transform, f.Name);
                f.SetValue(c, t == typeof(GameObject) ? g : (object)(g.GetComponent(t) ?? g.AddComponent(t)));
            }
        }
        return c;
    }

    static GameObject Off(GameObject g)
    {
        g.SetActive(false);
        return g;
    }

    static void Click(Component c, UnityAction a)
    {
        (c.GetComponent<Button>() ?? c.gameObject.AddComponent<Button>()).onClick.AddListener(a);
    }

    static RectTransform RT(Transform p, string n, float w, float h)
    {
        var r = (RectTransform)Go(p, n, true).transform;
        r.sizeDelta = new Vector2(w, h);
        return r;
    }

    static RectTransform MakeCanvas(Transform p)
    {
        var c = RT(p, "canvas", 720, 1280);
        c.gameObject.AddComponent<Canvas>();
        c.gameObject.AddComponent<CanvasScaler>().referenceResolution = new Vector2(720, 1280);
        return c;
    }

    /// <summary>
    /// The entry's callback receives event data, and the wrapper drops it so that parameterless
    /// actions can be registered.
    /// </summary>
    static void On(EventTrigger t, EventTriggerType id, UnityAction a)
    {
        var e = new EventTrigger.Entry();
        e.eventID = id;
        e.callback.AddListener(d => a());
        t.triggers.Add(e);
    }

    static void Sphere(Component c, string tag, float r, bool trigger)
    {
        c.gameObject.tag = tag;
        var s = c.gameObject.AddComponent<SphereCollider>();
        s.radius = r;
        s.isTrigger = trigger;
    }

    static void At(Component c, float x, float y, float z)
    {
        c.transform.localPosition = new Vector3(x, y, z);
    }

    static Transform Root(string n)
    {
        // The root stays inactive until Activate, so nothing under it is active while its fields
        // are still being set.
        scene = Off(new GameObject(n));
        return scene.transform;
    }

    static GameObject[] List(Transform p, string n, int count)
    {
        // Creates count inactive children named n0, n1 and so on: List(t, "emoj", 2) gives emoj0
        // and emoj1.
        var a = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            a[i] = Off(Go(p, n + i));
        }
        return a;
    }

    static AudioClip Clip(string n)
    {
        // 22050 samples on one channel at 44100 Hz make a half-second clip that is not streamed.
        return AudioClip.Create(n, 22050, 1, 44100, false);
    }

    static GameObject Activate()
    {
        scene.SetActive(true);
        return scene;
    }

    /// <summary>
    /// Counts the root/item entries of config/actor; this count sets the size of the skin lists and
    /// the vehicle scroll list.
    /// </summary>
    static int Vehicles()
    {
        var d = new XmlDocument();
        d.LoadXml(Resources.Load<TextAsset>("config/actor").text);
        return d.SelectNodes("root/item").Count;
    }

    /// <summary>
    /// Builds a button with three children named from n with the suffixes _icon, _label (which
    /// holds a Text) and _off.
    /// </summary>
    static Button Toggle(Transform p, string n)
    {
        var b = C<Button>(p, n);
        Go(b.transform, n + "_icon");
        C<Text>(b.transform, n + "_label");
        Go(b.transform, n + "_off");
        return b;
    }

    public static GameObject Game(string addr = "127.0.0.1", uint port = 10086)
    {
        int n = Vehicles();
        var r = Root("Game");
        var cam = C<Camera>(r, "camera");
        cam.gameObject.tag = "MainCamera";
        C<NetMgr>(r, "NetMgr");
        C<Schedule>(r, "Schedule");

        var au = C<AudioMgr>(r, "AudioMgr");
        // Fill does not handle arrays, so the laugh sources are created here by hand.
        au.audioLaughs = new[] { C<AudioSource>(au.transform, "audioLaughs0"), C<AudioSource>(au.transform, "audioLaughs1") };
        Fill(au);
        // Runs after Fill so the sources Fill created are included. Each source has playOnAwake
        // turned off and gets its own clip named after its object.
        for (int i = 0; i < au.transform.childCount; i++)
        {
            var s = au.transform.GetChild(i).GetComponent<AudioSource>();
            s.playOnAwake = false;
            s.clip = Clip(s.name);
        }
        au.bgms = new[] { Clip("bgm0"), Clip("bgm1") };

        var ui = MakeCanvas(r);
        var scaler = ui.GetComponent<CanvasScaler>();
        var lobby = C<LobbyMgr>(r, "LobbyMgr");
        lobby.netServerLogin.addr = addr;
        lobby.netServerLogin.port = port;
        lobby.delayText = C<Text>(ui, "delayText");
        var login = lobby.pageLogin = Fill(C<PageLogin>(ui, "pageLogin"));
        login.tips = Tips;
        var pm = Fill(C<PageMatching>(ui, "pageMatching"));
        pm.tips = Tips;
        Off(pm.gameObject);

        var gs = C<GameStartScene>(r, "gameStartScene");
        // These are set before Fill, so the existing pages are kept and no new children are made
        // for them.
        gs.pageLogin = login;
        gs.pageMatching = pm;
        Fill(gs);
        Off(gs.changeSkinEffect);
        gs.skin_list = List(gs.skinRoot, "skin", n);

        var ps = lobby.pageStart = C<PageStart>(ui, "pageStart");
        var pt = ps.transform;
        Off(ps.gameObject);
        ps.camera = cam;
        ps.gameStartScene = gs;
        ps.btn_vibrate = Toggle(pt, "btn_vibrate");
        ps.btn_voice = Toggle(pt, "btn_voice");
        ps.start_image = (ps.start_Btn = C<Button>(pt, "start_Btn")).gameObject.AddComponent<Image>();
        ps.inputErrAnim = (ps.input = C<InputField>(pt, "input")).gameObject.AddComponent<Animator>();
        var sc = ps.scrollRectController = C<ScrollRectController>(pt, "scrollRectController");
        // The scroll controller's own ScrollRectCenter and ScrollRectCenterProxy are filled in
        // place, so their new children go under the controller.
        var sr = Fill(sc.GetComponent<ScrollRectCenter>());
        var proxy = ps.scrollRectCenterProxy = Fill(sc.GetComponent<ScrollRectCenterProxy>());
        // Runs only after the hand-set fields above, so it creates children just for the fields
        // that remain.
        Fill(ps);
        ps.gray = new Material(Shader.Find("UI/Gray"));
        ps.canUnlockColor = Color.green;
        ps.privacy_url = "https://example.com/privacy";
        ps.fb_url = "https://example.com/facebook";
        ps.tips = Tips;
        Off(ps.Match);
        var touch = ps.roleSelected.AddComponent<EventTrigger>();
        On(touch, EventTriggerType.PointerDown, ps.OnTouch);
        On(touch, EventTriggerType.Drag, ps.OnDrag);
        Click(ps.start_Btn, ps.StartGame);
        Click(ps.ads_Btn, ps.UnLockUseAds);
        Click(ps.btn_privacy, ps.OnBtn_Privacy);
        Click(C<Button>(pt, "btn_fb"), ps.OpenFB);
        Click(ps.btn_vibrate, ps.OnBtn_Vibrate);
        Click(ps.btn_voice, ps.OnBtn_Voicce);
        Click(ps.buttonLeft, ps.SelectIdxForward);
        Click(ps.buttonRight, ps.SelectIdxBehind);
        Click(ps.btn_openTalk.transform, ps.ShowTalk);
        Click(ps.btn_closeTalk.transform, ps.CloseTalk);

        sr.horizontal = true;
        sr.vertical = false;
        proxy.itemSize = 200;
        proxy.itemSpacing = 20;
        // Each item slot is 220 wide, the item size of 200 plus spacing of 20. With 5 vehicles the
        // content is 1100 wide and item 3 sits at x = 660.
        sr.content.sizeDelta = new Vector2(n * 220, 200);
        sr.content.gameObject.AddComponent<HorizontalLayoutGroup>();
        for (int i = 0; i < n; i++)
        {
            var item = C<ScrollItem>(sr.content, "item" + i);
            item.scrollRectController = sc;
            At(item, i * 220, 0, 0);
            Click(item, item.OnTouch);
            C<RawImage>(item.transform, "bg");
            Go(item.transform, "select");
            C<RawImage>(item.transform, "icon");
            Go(item.transform, "lock");
        }

        var room = C<RoomMgr>(r, "RoomMgr");
        room.lobbyMgr = lobby;
        room.pageStart = ps;
        room.pageMatching = pm;
        var joy = C<FloatingJoystick>(ui, "joystick");
        Stick(joy);
        Off(joy.background.gameObject);
        room.joystick = joy;
        // joystick is set by hand because Fill skips the abstract Joystick type; Fill then creates
        // the remaining null fields, such as evnMgr and crown, as children.
        Fill(room);
        Off(room.ballDieEffect);
        room.matchTimeOut = 3;
        room.reliveTime = 2;
        var evn = Fill(room.evnMgr);
        // An 80 by 80 area centred on the origin, running from -40 to 40 on both axes.
        evn.rect = new Rect(-40, -40, 80, 80);
        for (int i = 0; i < 4; i++)
        {
            // Four birth points at the corners of a 40 by 40 square: even i at x = -20 and odd i
            // at x = 20, with the first two at z = -20 and the last two at z = 20.
            At(Go(evn.birthPointRoot, "birthPoint" + i).transform, i % 2 == 0 ? -20 : 20, 0, i < 2 ? -20 : 20);
        }
        for (int i = 0; i < 3; i++)
        {
            var im = Go(evn.ImpedimentRoot.transform, "impediment" + i).transform;
            // Obstacles at x = -15, 0 and 15 with z = 5, each a trigger sphere of radius 2 tagged
            // Impediment.
            At(im, i * 15 - 15, 0, 5);
            Sphere(im, "Impediment", 2, true);
        }
        room.playerColors = new[] { Color.green, Color.red, new Color(0, 0, 1), Color.yellow };
        room.players = new GamePlayer[4];
        for (int i = 0; i < 4; i++)
        {
            room.players[i] = Player(room.transform, i, n, scaler);
        }

        C<Text>(ui, "title").gameObject.AddComponent<LocalizedTextUI>().languageId = "title";
        C<Image>(ui, "logo").gameObject.AddComponent<LocalizedImage>().languageId = "logo";
        C<TextMesh>(r, "start").gameObject.AddComponent<LocalizedText3D>().languageId = "start";
        return Activate();
    }

    static GamePlayer Player(Transform p, int i, int n, CanvasScaler scaler)
    {
        var gp = C<GamePlayer>(p, "player" + i);
        var t = gp.transform;
        Off(gp.gameObject);
        gp.color = i;
        // The snowball sits under its own ballHolder child. It is set before Fill(gp), so Fill
        // does not add a second snowball directly under the player.
        var ball = gp.snowball = C<Snowball>(Go(t, "ballHolder").transform, "snowball");
        Fill(gp);
        gp.emojList = List(t, "emoj", 2);
        gp.aiControll.gamePlayer = gp;
        gp.snowballTrail.trailRenderer = gp.snowballTrail.gameObject.AddComponent<TrailRenderer>();

        // The ball is a trigger tagged SnowBall, while the rider set up below has a solid collider
        // tagged Role.
        Sphere(ball, "SnowBall", 0.5f, true);
        ball.gamePlayer = gp;
        ball.snowballTrail = gp.snowballTrail;
        var sp = ball.snowballPlayer = gp.snowballPeople;
        ball.sizeInit = 1;
        ball.rollSpeedInit = 180;
        Fill(ball);

        Sphere(sp, "Role", 0.5f, false);
        sp.gamePlayer = gp;
        sp.canvasScaler = scaler;
        Fill(sp);
        sp.skinList = List(sp.transform, "skin", n);
        At(sp.namePos, 0, 3, 0);
        sp.font = new Font();
        sp.fontSize = 24;
        return gp;
    }

    static void Stick(Joystick j)
    {
        j.background = RT(j.transform, "background", 200, 200);
        j.handle = RT(j.background, "handle", 80, 80);
    }

    public static GameObject Joystick()
    {
        var r = Root("Joystick");
        var ui = MakeCanvas(r);
        var fixd = C<FixedJoystick>(ui, "fixedJoystick");
        Stick(fixd);
        fixd.background.position = new Vector3(150, 150, 0);
        var floating = C<FloatingJoystick>(ui, "floatingJoystick");
        Stick(floating);
        Off(floating.background.gameObject);
        C<Player3DExample>(r, "player3D").joystick = fixd;
        C<Player2DExample>(r, "player2D").joystick = floating;
        return Activate();
    }

    public static GameObject Mesh()
    {
        var r = Root("Mesh");
        var v = new List<Vector3>();
        var nm = new List<Vector3>();
        var tr = new List<int>();
        foreach (var d in new[] { Vector3.right, Vector3.left, Vector3.up, -Vector3.up, Vector3.forward, -Vector3.forward })
        {
            // Rotating the components of d gives a, a unit axis perpendicular to d, and b = d x a
            // is the third axis. For d = right, a = forward and b = (0, -1, 0), so corner 0 is (1,
            // 1, -1) * 0.5.
            var a = new Vector3(d.y, d.z, d.x);
            var b = Vector3.Cross(d, a);
            int k = v.Count;
            for (int i = 0; i < 4; i++)
            {
                // The corners go round the face, with a signs -, +, +, - and b signs -, -, +, +.
                // This gives a 1 by 1 square at distance 0.5 from the centre.
                v.Add((d + a * (i == 1 || i == 2 ? 1 : -1) + b * (i >= 2 ? 1 : -1)) * 0.5f);
                // Each face has its own four vertices, 24 in all, so every face keeps its own flat
                // normal.
                nm.Add(d);
            }
            tr.AddRange(new[] { k, k + 1, k + 2, k, k + 2, k + 3 });
        }
        var mesh = new Mesh();
        mesh.vertices = v.ToArray();
        mesh.normals = nm.ToArray();
        mesh.triangles = tr.ToArray();
        var cube = Go(r, "cube");
        cube.AddComponent<MeshFilter>().sharedMesh = mesh;
        cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        var demo = C<Demonstration_MeshProcessing>(r, "demo");
        demo.g = new[] { cube };
        demo.mat = new Material(Shader.Find("Custom/Outline"));
        return Activate();
    }

    public static GameObject Ads()
    {
        Resources.RegisterPrefab("BelriniaAds", AdsPrefab);
        var ui = MakeCanvas(Root("AdsTest"));
        var test = Fill(C<BelriniaAdsTest>(ui, "BelriniaAdsTest"));
        Click(Go(ui, "ShowIcon").transform, test.ShowIcon);
        Click(Go(ui, "ShowInsert").transform, test.ShowInsert);
        Click(Go(ui, "ShowReward").transform, test.ShowReward);
        Click(Go(ui, "CloseIcon").transform, test.CloseIcon);
        Click(Go(ui, "CloseInsert").transform, test.CloseInsert);
        Click(Go(ui, "CloseReward").transform, test.CloseReward);
        return Activate();
    }

    public static GameObject AdsPrefab()
    {
        var g = Off(new GameObject("BelriniaAds"));
        var ads = g.AddComponent<BelriniaAdsUI>();
        var c = MakeCanvas(g.transform);
        ads.canvas = c.GetComponent<Canvas>();
        var icon = Off(Go(c, "iconImage"));
        ads.iconImage = icon.AddComponent<RawImage>();
        ads.icoBtn = icon.AddComponent<Button>();
        icon.AddComponent<EventTrigger>();
        ads.icoBtnClose = C<Button>(icon.transform, "icoBtnClose");
        ads.iconVideoPlayer = C<VideoPlayer>(icon.transform, "iconVideoPlayer");
        ads.fullScreenImageNode = C<RawImage>(c, "fullScreenImageNode");
        // Fields that are still null are created under the inactive full-screen node, not under
        // the ads root.
        Fill(ads, Off(ads.fullScreenImageNode.gameObject).transform);
        Off(ads.fullScreenImageH.gameObject);
        Off(ads.fullScreenImageW.gameObject);
        return g;
    }
}
