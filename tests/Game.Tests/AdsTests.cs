/*
 * Exercises the ad manager and its UI, the zip extractor and the downloader against the stub
 * engine, advancing time with Engine.Run and Engine.Step instead of real frames. Fresh clears the
 * manager's private static instance field before reading Instance, so the manager it returns is
 * not one left by an earlier call. Open then loads the ads scene, waits for reward items to load,
 * and subscribes to every manager event so that log records event names in the order they are
 * raised. Until polls a condition and fails the test if the condition stays false, and Step slices
 * a duration into 0.25 s engine steps. Serve and Get pair a tiny loopback HTTP server with the
 * downloader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;

public class AdsTests : TestBase
{
    BelriniaAdsMgr mgr;
    BelriniaAdsUI ui;
    /// <summary>
    /// Event names in the order they were raised, filled by the handlers that Open attaches.
    /// </summary>
    readonly List<string> log = new List<string>();

    BelriniaAdsMgr Fresh()
    {
        typeof(BelriniaAdsMgr).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return mgr = BelriniaAdsMgr.Instance;
    }

    void Open()
    {
        Fresh();
        Scenes.Ads();
        Until(() => mgr.rewardAdsItems.Count > 0);
        ui = GameObject.FindObjectsOfType<BelriniaAdsUI>()[0];
        // AddEventHandler throws if an event's delegate type is not EventHandler<EventArgs>, so
        // every public event of the manager must use that type. Events raised while the scene
        // loads come before the handlers are attached and are not logged.
        foreach (var e in mgr.GetType().GetEvents())
        {
            // Drops the first two characters of each event name; the expected log strings below
            // are written in that shortened form.
            var n = e.Name.Substring(2);
            e.AddEventHandler(mgr, new EventHandler<EventArgs>((s, a) => log.Add(n)));
        }
    }

    static void Until(Func<bool> f)
    {
        // Up to 100 checks with 0.05 s of engine time between them, about 5 s in all. The final
        // Assert turns a condition that never came true into a failure instead of a silent pass.
        for (int i = 0; i < 100 && !f(); i++)
        {
            Engine.Run(0.05f);
        }
        Assert.True(f());
    }

    static void Step(float s)
    {
        // Runs whole 0.25 s steps while more than 0.01 s remains, so Step(1) is 4 steps,
        // Step(1.5f) is 6 and Step(7) is 28.
        for (; s > 0.01f; s -= 0.25f)
        {
            Engine.Step(0.25f);
        }
    }

    static string Desc(List<BelriniaAdsItem> items)
    {
        // Each item becomes its id, type, showTime, '/', canCloseTime and jumpUrl run together, so
        // '4img5/5a4' is item 4, type img, showTime 5, canCloseTime 5, jumpUrl a4.
        return string.Join(",", items.Select(i => i.id + i.type + i.showTime + "/" + i.canCloseTime + i.jumpUrl));
    }

    static string Out(Action a)
    {
        // Captures console output so a test can look for the 'OpenURL <url>' line that a click is
        // expected to print.
        var o = Console.Out;
        var w = new StringWriter();
        Console.SetOut(w);
        a();
        Console.SetOut(o);
        return w.ToString();
    }

    [Fact]
    public void Init()
    {
        Open();
        var dir = Path.Combine(Application.persistentDataPath, "BelriniaAds");
        // By the time Open returns, loading has stored the app version, downloaded video.mp4 into
        // the BelriniaAds folder and built one icon item from the default config.
        Assert.Equal(Application.version, PlayerPrefs.GetString("BelriniaAdsUseVer"));
        Assert.True(File.Exists(Path.Combine(dir, "video.mp4")));
        Assert.Equal("2img10/3https://example.com/android/2", Desc(mgr.iconAdsItems));

        // Ad 1 is Android-only, ad 3 is iOS-only and ad 4 is Android-only with four sources. Each
        // '#' opens an image source whose canCloseTime is the text that follows it, so "#-1'/>"
        // sets -1 and "#8'/>" sets 8.
        var cfg = "<root><ads id='1' urlAndroid='a1'>@</ads><ads id='3' urlIOS='i3'>@</ads><ads id='4' urlAndroid='a4'><icon>"
            + "<source path='none.png' type='image' showTime='5' canCloseTime='1'/>#-1'/>#8'/>"
            + "<source path='video.mp4' type='video' showTime='-1' canCloseTime='7'/></icon></ads></root>";
        // '@' must be replaced first, because its expansion (an icon block with one image source,
        // canCloseTime 1) contains a '#' that the second Replace then expands.
        cfg = cfg.Replace("@", "<icon>#1'/></icon>").Replace("#", "<source path='image.png' type='image' showTime='5' canCloseTime='");
        File.WriteAllText(Path.Combine(dir, "cfg.xml"), cfg);
        Fresh().Init("1");
        // On Android only ad 4 is listed. none.png gives no item, the canCloseTime values -1 and 8
        // both come out as the showTime 5, and the video keeps showTime -1 and canCloseTime 7.
        Assert.Equal("4img5/5a4,4img5/5a4,4video-1/7a4", Desc(mgr.iconAdsItems));
        Engine.Run(0.3f);
        // After 0.3 s of engine time, the config file on disk is still exactly the one written
        // above.
        Assert.Equal(cfg, File.ReadAllText(Path.Combine(dir, "cfg.xml")));
        // The finally restores LinuxPlayer even if Init throws, so later tests do not run as
        // iPhone.
        Application.platform = RuntimePlatform.IPhonePlayer;
        try
        {
            Fresh().Init("1");
        }
        finally
        {
            Application.platform = RuntimePlatform.LinuxPlayer;
        }
        // On iOS only ad 3, the one with urlIOS, is listed, and its canCloseTime of 1 is kept
        // unchanged.
        Assert.Equal("3img5/1i3", Desc(mgr.iconAdsItems));
    }

    [Fact]
    public void Show()
    {
        Open();
        var icon = ui.iconImage.GetComponent<RectTransform>();
        // Icon and insert are shown together, and the icon object only becomes active after a
        // frame has run.
        mgr.ShowIcon(BelriniaAdsIconPosition.BottomLeft);
        mgr.ShowInsert();
        Assert.False(icon.gameObject.activeSelf);
        Step(0.25f);
        Assert.True(icon.gameObject.activeSelf);
        // BottomLeft anchors the icon at the lower-left corner with a 100,100 offset.
        Assert.Equal(Vector2.zero, icon.anchorMin);
        Assert.Equal(new Vector2(100, 100), icon.anchoredPosition);
        Assert.IsType<Texture2D>(ui.iconImage.texture);
        Assert.IsType<Texture2D>(ui.fullScreenImageH.texture);
        // Clicking the icon or the full-screen image must print the jump URL of the item shown.
        Assert.Contains("OpenURL https://example.com/android/2", Out(ui.icoBtn.onClick.Invoke));
        Assert.Contains("OpenURL https://example.com/android/2", Out(ui.fullScreenBtn.onClick.Invoke));

        // Dragging goes through the icon's EventTrigger. A click made after the pointer has moved
        // 500 px during a drag is suppressed, so Out captures nothing.
        var drag = ui.iconImage.GetComponent<EventTrigger>();
        var p = new PointerEventData(null);
        drag.OnBeginDrag(p);
        p.position = new Vector2(500, 0);
        drag.OnDrag(p);
        Assert.Equal("", Out(ui.icoBtn.onClick.Invoke));
        Step(1);
        // The icon follows the pointer: 600 is its earlier x of 100 plus the 500 px drag.
        Assert.Equal(600, icon.localPosition.x);
        drag.OnEndDrag(p);
        Step(2);
        // After release, the icon ends between x 240 and 260 within 2 s, with y unchanged at 100.
        Assert.InRange(icon.localPosition.x, 240, 260);
        Assert.Equal(100, icon.localPosition.y);

        // Once the reward video is added to the icon list, 20 repeated shows must display two
        // texture types: the image's Texture2D and one other.
        var video = mgr.rewardAdsItems[0];
        mgr.iconAdsItems.Add(video);
        var seen = new HashSet<Type>();
        for (int i = 0; i < 20; i++)
        {
            mgr.ShowIcon(BelriniaAdsIconPosition.Top);
            Step(0.25f);
            seen.Add(ui.iconImage.texture.GetType());
        }
        Assert.Equal(2, seen.Count);

        // With the list emptied, ShowIcon shows nothing, and an item added a frame later does not
        // bring the icon back by itself.
        mgr.CloseIcon();
        mgr.iconAdsItems.Clear();
        mgr.ShowIcon(BelriniaAdsIconPosition.Top);
        Step(0.25f);
        mgr.iconAdsItems.Add(video);
        Step(0.25f);
        Assert.False(icon.gameObject.activeSelf);
        // IconAdOpened appears 21 times: once for the first show and once for each of the 20
        // repeats. The show on an empty list logs nothing, and CloseIcon logs IconAdClosed.
        Assert.Equal("IconAdOpened InsertAdOpened" + string.Concat(Enumerable.Repeat(" IconAdOpened", 20)) + " IconAdClosed", string.Join(" ", log));
    }

    [Fact]
    public void FullScreen()
    {
        Open();
        // A playing AudioSource at volume 0.5 lets the test check that full-screen ads mute other
        // audio and restore it afterwards.
        var music = new GameObject("music").AddComponent<AudioSource>();
        music.clip = AudioClip.Create("m", 441000, 1, 44100, false);
        music.volume = 0.5f;
        music.Play();
        var close = ui.fullScreenCloseBtn;
        var node = ui.fullScreenImageNode.gameObject;
        // With canCloseTime 2, the close button is hidden at 1.5 s and shown at 2.5 s, while the
        // countdown text reads 5 and then 4.
        mgr.rewardAdsItems[0].canCloseTime = 2;
        mgr.ShowReward();
        Step(1.5f);
        Assert.Equal(0, music.volume);
        Assert.Equal("5", ui.fullScreenLeftText.text);
        Assert.False(close.gameObject.activeSelf);
        Step(1);
        Assert.True(close.gameObject.activeSelf);
        Assert.Equal("4", ui.fullScreenLeftText.text);
        // Closing before the end opens a confirm window, and the countdown stays at 4 while that
        // window is open. Continue resumes the countdown, which reaches 3 a second later.
        close.onClick.Invoke();
        Assert.True(ui.CloseWnd.activeSelf);
        Step(1);
        Assert.Equal("4", ui.fullScreenLeftText.text);
        ui.CloseWnd_Continue.onClick.Invoke();
        Step(1);
        Assert.Equal("3", ui.fullScreenLeftText.text);
        // Confirming the close hides the full-screen node and brings the music back to 0.5; no
        // AdRewarded is logged for this early close.
        close.onClick.Invoke();
        ui.CloseWnd_Close.onClick.Invoke();
        Assert.False(node.activeSelf);
        Assert.Equal(0.5f, music.volume);

        // After watching 7 s to the end, the countdown text reads OK, and the close button then
        // hides the node at once without the confirm window.
        mgr.ShowReward();
        Step(7);
        Assert.Equal("OK", ui.fullScreenLeftText.text);
        close.onClick.Invoke();
        Assert.False(node.activeSelf);

        // Each close affects only its own kind: CloseReward leaves a shown insert up, and
        // CloseInsert leaves a shown reward up.
        mgr.ShowInsert();
        Step(0.25f);
        mgr.CloseReward();
        Assert.True(node.activeSelf);
        mgr.CloseInsert();
        Assert.False(node.activeSelf);
        mgr.ShowReward();
        Step(0.25f);
        mgr.CloseInsert();
        Assert.True(node.activeSelf);
        mgr.CloseReward();
        Assert.False(node.activeSelf);
        // AdRewarded appears only for the reward watched to the end, not for the early close or
        // the one ended by CloseReward.
        Assert.Equal("RewardOpened RewardAdClosed RewardOpened AdRewarded RewardAdClosed InsertAdOpened InsertAdClosed RewardOpened RewardAdClosed", string.Join(" ", log));

        music.Play();
        mgr.ShowInsert();
        Step(0.25f);
        // After two inserts in a row, one CloseInsert must still restore 0.5, so the second show
        // cannot take the already muted 0 as the level to return to.
        mgr.ShowInsert();
        Step(0.25f);
        Assert.Equal(0, music.volume);
        mgr.CloseInsert();
        Assert.Equal(0.5f, music.volume);
    }

    [Fact]
    public void TestScreenLog()
    {
        Open();
        // Presses the test scene's buttons in this order. The 7 s wait before CloseReward lets the
        // reward play out, so a reward line is logged before the close line.
        foreach (var b in "ShowIcon CloseIcon ShowInsert CloseInsert ShowReward CloseReward".Split(' '))
        {
            Step(b == "CloseReward" ? 7 : 0.25f);
            Scenes.Find(b).GetComponent<Button>().onClick.Invoke();
        }
        Assert.Equal("ShowIcon\nCloseIcon\nOnIconAdClosed\nShowInsert\nCloseInsert\nOnInsertAdClosed\nShowReward\nCloseReward\nOnAdRewarde\nOnRewardAdClosed\n",
            Scenes.Find("BelriniaAdsTest/text").GetComponent<Text>().text);
    }

    static string Zip(string name, params string[] entries)
    {
        var f = Path.Combine(Application.persistentDataPath, name);
        using (var z = new ZipOutputStream(File.Create(f)))
        {
            foreach (var n in entries)
            {
                z.PutNextEntry(new ZipEntry(n));
                z.WriteByte(65);
            }
        }
        return "file://" + f;
    }

    [Fact]
    public void Unzip()
    {
        var root = Application.persistentDataPath;
        var dir = Path.Combine(root, "t");
        var done = new List<bool>();
        var z = ShareZip.Instance;
        // OnComplete receives one bool per finished extraction, so done holds the results in
        // order.
        z.OnComplete = done.Add;
        z.UnZipFile(Zip("good.zip", "a/ok.txt"), dir);
        // This request is started while the first is still running, so it is dropped: it produces
        // no callback and busy.txt is never written.
        z.UnZipFile(Zip("busy.zip", "busy.txt"), dir);
        Until(() => done.Count == 1);
        // The entry ../t2/x.txt would land outside dir. The run reports false, yet b.txt, listed
        // before it, is still extracted, and t2 is never created.
        z.UnZipFile(Zip("bad.zip", "b.txt", "../t2/x.txt"), dir);
        Until(() => done.Count == 2);
        // A missing archive reports false.
        z.UnZipFile("file:///none.zip", dir);
        Until(() => done.Count == 3);
        // Flipping one byte of the deflated data makes extraction fail. Only the low byte of each
        // 2-byte length field at offsets 26 and 28 is read, which is enough for a name this short.
        var corrupt = Zip("corrupt.zip", "c.txt");
        var bytes = File.ReadAllBytes(corrupt.Substring(7));
        // The first byte of the entry's deflated data, after the local header, name and extra field.
        bytes[30 + bytes[26] + bytes[28]] ^= 0xFF;
        File.WriteAllBytes(corrupt.Substring(7), bytes);
        z.UnZipFile(corrupt, dir);
        Until(() => done.Count == 4);
        // A good archive after these failures succeeds again, so the extractor is not left busy.
        z.UnZipFile(Zip("again.zip", "again.txt"), dir);
        Until(() => done.Count == 5);
        Assert.Equal(new[] { true, false, false, false, true }, done);
        Assert.True(File.Exists(Path.Combine(dir, "a/ok.txt")));
        Assert.False(File.Exists(Path.Combine(dir, "busy.txt")));
        Assert.True(File.Exists(Path.Combine(dir, "b.txt")));
        Assert.False(Directory.Exists(Path.Combine(root, "t2")));
    }

    static int Serve(int count)
    {
        // Port 0 lets the OS pick a free port, which the method returns.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        // Serves exactly count connections, one after another, on a background thread, then stops
        // listening.
        new Thread(() =>
        {
            for (int i = 0; i < count; i++)
            {
                using (var c = l.AcceptTcpClient())
                {
                    var r = new StreamReader(c.GetStream());
                    var path = r.ReadLine().Split(' ')[1];
                    // Skips the headers up to the blank line that ends them; request bodies are
                    // never read.
                    while (r.ReadLine() != "")
                    {
                    }
                    var w = new StreamWriter(c.GetStream());
                    // /r answers 302 to /m, and any other path answers 200 with the path itself as
                    // the body. Content-Length 2 means only two-character paths come back whole.
                    w.Write("HTTP/1.1 " + (path == "/r" ? "302 Found\r\nLocation: /m" : "200 OK") + "\r\nContent-Length: 2\r\nConnection: close\r\n\r\n" + path);
                    w.Flush();
                }
            }
            l.Stop();
        }) { IsBackground = true }.Start();
        return ((IPEndPoint)l.LocalEndpoint).Port;
    }

    static string Get(string url, string file = null)
    {
        string r = null;
        // Reports 'error' when the request failed; otherwise it reports the body text, or the
        // file's contents when a target file was given.
        Action<UnityWebRequest> cb = w => r = w.error != null ? "error" : file == null ? w.downloadHandler.text : File.ReadAllText(file);
        if (file == null)
        {
            DownLoad.Instance.DownloadFile(url, cb);
        }
        else
        {
            DownLoad.Instance.DownloadFile(url, file, cb);
        }
        // Waiting through Until means a download that never calls back fails the test.
        Until(() => r != null);
        return r;
    }

    [Fact]
    public void Download()
    {
        var url = "http://127.0.0.1:" + Serve(3);
        var file = Path.Combine(Application.persistentDataPath, "d/x.txt");
        Assert.Equal("/m", Get(url + "/m"));
        Assert.Equal("/f", Get(url + "/f", file));
        Assert.Equal("/f", Get("file://" + file));
        // The 302 answer for /r must end as an error.
        Assert.Equal("error", Get(url + "/r"));
        // A missing local file also ends as an error.
        Assert.Equal("error", Get("file:///none/x"));
        // DownloadSync reads the file written above without a callback.
        Assert.Equal("/f", ResLoader.DownloadSync("file://" + file).text);
    }
}
