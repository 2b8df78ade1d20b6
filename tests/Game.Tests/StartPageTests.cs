/*
 * Checks the start page's skin carousel, ad unlocks and settings through button clicks and
 * synthetic pointer events. Open loads the scene and steps past login so the page is showing.
 * Press clicks a named button and then lets the page settle, and Shows asserts every visible sign
 * of the selected skin. Reread rebuilds DataModel from stored data, so a test can confirm that a
 * change was saved.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class StartPageTests : TestBase
{
    PageStart ps;

    void Open()
    {
        Scenes.Game("127.0.0.1", 9);
        ps = Scenes.Find("pageStart").GetComponent<PageStart>();
        // Real time for the connect reply, then past LobbyMgr's timed OnLogined (the first opens the page).
        Engine.Run(0.5f);
        while (Time.time < 3.5f)
        {
            Engine.Step(0.1f);
        }
    }

    static void Press(string name)
    {
        if (name != null)
        {
            Scenes.Find(name).GetComponent<Button>().onClick.Invoke();
        }
        // Five 0.1 s steps let the page settle; a null name only steps, for example after a drag.
        for (int i = 0; i < 5; i++)
        {
            Engine.Step(0.1f);
        }
    }

    static bool On(string name)
    {
        return Scenes.Find(name).activeSelf;
    }

    void Shows(int idx, string talker, bool unlocked)
    {
        Assert.Equal(idx, DataModel.Instance.curSkinId);
        Assert.True(On("skinRoot/skin" + idx));
        Assert.True(On("item" + idx + "/select"));
        Assert.Equal(talker, ps.talkerName.text);
        Assert.Equal(DataModel.Instance.GetActorCfg(idx).talk, ps.talkText.text);
        // An unlocked skin shows the start button, while a locked one shows the ad button and its
        // lock.
        Assert.Equal(unlocked, On("start_Btn"));
        Assert.Equal(!unlocked, On("ads_Btn"));
        Assert.Equal(!unlocked, On("item" + idx + "/lock"));
        // Each slot is 220 wide, so skin 3 puts the content at -660.
        Assert.Equal(idx * -220, Scenes.Find("content").transform.localPosition.x, 0);
    }

    static DataModel Reread()
    {
        var p = Application.persistentDataPath;
        // Switching the data path and reading once before restoring it, then clearing the cached
        // _instance, makes DataModel.Instance build a new object from what was stored.
        Application.persistentDataPath = p + "_";
        PlayerPrefs.GetInt("x");
        Application.persistentDataPath = p;
        typeof(DataModel).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return DataModel.Instance;
    }

    [Fact]
    public void Carousel()
    {
        Open();
        Press("buttonRight");
        Shows(1, "Bolt", false);
        Assert.False(On("skinRoot/skin0"));
        Assert.False(On("item0/select"));
        Assert.Equal("0", ps.btn_ads_curNum_text.text);
        Assert.Equal("1", ps.btn_ads_needNum_text.text);
        Press("buttonLeft");
        // A second left press at skin 0 keeps the selection at 0.
        Press("buttonLeft");
        Shows(0, "Pip", true);
        Press("item3");
        // A right press at skin 3 keeps the selection at 3.
        Press("buttonRight");
        Shows(3, "Frost", false);
        Assert.Equal("3", ps.btn_ads_needNum_text.text);

        var g = Scenes.Find("scrollRectController");
        var e = new PointerEventData(null);
        e.delta = new Vector2(450, 0);
        // A 450 px drag to the right, at 220 per slot, moves back two slots, from 3 to 1.
        Array.ForEach(g.GetComponents<IDragHandler>(), h => h.OnDrag(e));
        Array.ForEach(g.GetComponents<IEndDragHandler>(), h => h.OnEndDrag(e));
        Press(null);
        Shows(1, "Bolt", false);

        var look = Scenes.Find("skinRoot").transform;
        var facing = look.rotation * Vector3.forward;
        // A pointer down followed by a drag at a different x turns the skin; a down and a drag at
        // the same x leave it as it was.
        Touch(ps.roleSelected, 360, false);
        Touch(ps.roleSelected, 432, true);
        Assert.False(look.rotation * Vector3.forward == facing);
        facing = look.rotation * Vector3.forward;
        Touch(ps.roleSelected, 0, false);
        Touch(ps.roleSelected, 0, true);
        Assert.True(look.rotation * Vector3.forward == facing);
    }

    static void Touch(GameObject g, float x, bool drag)
    {
        // The position goes through Input.mousePosition because the event carries none.
        Input.mousePosition = new Vector3(x, 0, 0);
        var e = new PointerEventData(null);
        if (!drag)
        {
            Array.ForEach(g.GetComponents<IPointerDownHandler>(), h => h.OnPointerDown(e));
        }
        else
        {
            Array.ForEach(g.GetComponents<IDragHandler>(), h => h.OnDrag(e));
        }
    }

    [Fact]
    public void UnlockByAds()
    {
        Open();
        Press("buttonRight");
        Press("ads_Btn");
        // Without a reward set, a watch is not counted.
        Assert.Equal(0, DataModel.Instance.WatchVideoCount(1));
        Ads.SetReward("coin", 1);
        Press("ads_Btn");
        Assert.Equal(1, DataModel.Instance.WatchVideoCount(1));
        // Reaching the one watch needed still leaves the skin locked until the ad button is
        // pressed again.
        Shows(1, "Bolt", false);
        Press("ads_Btn");
        Shows(1, "Bolt", true);
        // The unlock survives a reload, and skin 2 stays locked.
        Assert.True(Reread().isCarUnlock(1));
        Assert.False(DataModel.Instance.isCarUnlock(2));
    }

    [Fact]
    public void Settings()
    {
        Open();
        var label = Scenes.Find("btn_vibrate_label").GetComponent<Text>();
        Assert.Equal("Vibrations\nOn", label.text);
        var out0 = Console.Out;
        var log = new StringWriter();
        // Console output is captured, since the Vibrate and OpenURL calls write lines there.
        Console.SetOut(log);
        Press("btn_vibrate");
        // With vibration off, this call writes nothing.
        VibrateHelper.Vibrate(100);
        Assert.Equal("Vibrations\nOff", label.text);
        Assert.True(On("btn_vibrate_off"));
        Assert.DoesNotContain("Vibrate\n", log.ToString());
        Press("btn_voice");
        Press("btn_vibrate");
        VibrateHelper.Vibrate(100);
        Press("btn_privacy");
        Press("btn_fb");
        Console.SetOut(out0);
        Assert.Contains("Vibrate\n", log.ToString());
        Assert.Contains("OpenURL https://example.com/privacy\n", log.ToString());
        Assert.Contains("OpenURL https://example.com/facebook\n", log.ToString());
        Assert.Equal("Audio\nOff", Scenes.Find("btn_voice_label").GetComponent<Text>().text);
        Assert.True(On("btn_voice_off"));
        Assert.False(On("AudioMgr"));
        // The stored settings show audio off and vibration back on after the second toggle.
        var d = Reread();
        Assert.False(d.isAudioOn);
        Assert.True(d.isVibrateOn);
    }
}
