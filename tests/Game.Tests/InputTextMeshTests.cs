/*
 * Checks the joysticks, the scheduler, localisation with Arabic text shaping, and the mesh outline
 * builder, each in a scene built by Scenes and advanced with Engine.Step. At turns a screen
 * position into a pointer event, and Is compares both joystick axes to three decimal places. Fresh
 * sets the system language and clears Localization's private static instance, so the next access
 * reads the language again. Localised calls Fresh at the end to put the original language back for
 * other tests.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using ArabicSupport;
using SolroVex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InputTextMeshTests : TestBase
{
    static PointerEventData At(float x, float y)
    {
        var e = new PointerEventData(null);
        e.position = new Vector2(x, y);
        return e;
    }

    static void Is(Joystick j, float h, float v)
    {
        Assert.Equal(h, j.Horizontal, 3);
        Assert.Equal(v, j.Vertical, 3);
    }

    static Joystick Stick(string name)
    {
        return Scenes.Find(name).GetComponent<Joystick>();
    }

    [Fact]
    public void Joysticks()
    {
        Scenes.Joystick();
        Engine.Step(0.1f);
        Joystick f = Stick("fixedJoystick"), fl = Stick("floatingJoystick");
        // The results fit a fixed stick centred at (150,150) with a 100 px range: a press at
        // (200,150) is 50/100 = 0.5 to the right and moves the handle 50 px.
        f.OnPointerDown(At(200, 150));
        Is(f, 0.5f, 0);
        Assert.True(f.handle.anchoredPosition == new Vector2(50, 0));
        // The floating stick moves its background to the press point and shows it; dragging 50 px
        // up from there reads 0.5 vertical.
        fl.OnPointerDown(At(400, 400));
        Assert.True(fl.background.gameObject.activeSelf);
        Assert.True(fl.background.position == new Vector3(400, 400, 0));
        fl.OnDrag(At(400, 450));
        Is(fl, 0, 0.5f);
        // Half a second with these inputs moves player3D to (2,0,0) facing +x and player2D to
        // (0,2,0).
        Engine.Step(0.5f);
        var p3 = Scenes.Find("player3D").transform;
        Assert.True(p3.position == new Vector3(2, 0, 0));
        Assert.True(p3.rotation * Vector3.forward == Vector3.right);
        Assert.True(Scenes.Find("player2D").transform.position == new Vector3(0, 2, 0));
        // Releasing zeroes both sticks, recentres the fixed handle and hides the floating
        // background; the player then stays where it is.
        f.OnPointerUp(At(0, 0));
        fl.OnPointerUp(At(0, 0));
        Is(f, 0, 0);
        Is(fl, 0, 0);
        Assert.True(f.handle.anchoredPosition == Vector2.zero);
        Assert.False(fl.background.gameObject.activeSelf);
        Engine.Step(0.5f);
        Assert.True(p3.position == new Vector3(2, 0, 0));
    }

    [Fact]
    public void JoystickClampAndModes()
    {
        Scenes.Joystick();
        Engine.Step(0.1f);
        var f = Stick("fixedJoystick");
        // A press 300 px above the centre is clamped to the 100 px edge, giving vertical 1 and a
        // handle at (0,100).
        f.OnDrag(At(150, 450));
        Is(f, 0, 1);
        Assert.True(f.handle.anchoredPosition == new Vector2(0, 100));
        // Horizontal mode drops the vertical part of the (50,50) offset, and Vertical mode drops
        // the horizontal part.
        f.joystickMode = JoystickMode.Horizontal;
        f.OnDrag(At(200, 200));
        Is(f, 0.5f, 0);
        f.joystickMode = JoystickMode.Vertical;
        f.OnDrag(At(200, 200));
        Is(f, 0, 0.5f);
    }

    [Fact]
    public void JoystickOnCameraCanvas()
    {
        Scenes.Joystick();
        // The camera sits over the stick's centre, so in ScreenSpaceCamera mode a press 50 px
        // right of the screen centre is expected to read 0.5, as in the overlay case.
        var cam = new GameObject("uiCamera").AddComponent<Camera>();
        cam.transform.position = new Vector3(150, 150, -10);
        var canvas = Scenes.Find("canvas").GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = cam;
        Engine.Step(0.1f);
        var f = Stick("fixedJoystick");
        f.OnPointerDown(At(Screen.width / 2 + 50, Screen.height / 2));
        Is(f, 0.5f, 0);
    }

    /// <summary>
    /// Counts its Update calls. Nothing here adds it to the schedule, so constructing it alone must
    /// get it ticked.
    /// </summary>
    class Ticker : ScheduleItemBase
    {
        public static int ticks;

        public override void Update(float dt)
        {
            ticks++;
        }
    }

    /// <summary>
    /// NoInlining keeps the only strong reference inside this frame, so no local in the test can
    /// hold the Ticker when the GC runs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static WeakReference NewTicker()
    {
        return new WeakReference(new Ticker());
    }

    [Fact]
    public void ScheduleLetsItemsGo()
    {
        new GameObject("schedule").AddComponent<Schedule>();
        Ticker.ticks = 0;
        var weak = NewTicker();
        Engine.Step(0.1f);
        Assert.Equal(1, Ticker.ticks);
        // Collecting, waiting for finalizers and collecting again frees the Ticker. It must then
        // be gone and tick no more, so the schedule cannot hold it strongly.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        GC.Collect();
        Assert.False(weak.IsAlive);
        Engine.Step(0.1f);
        Assert.Equal(1, Ticker.ticks);
    }

    static void Fresh(SystemLanguage l)
    {
        Application.systemLanguage = l;
        typeof(Localization).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void Localised()
    {
        var lang = Application.systemLanguage;
        Fresh(SystemLanguage.Arabic);
        Scenes.Game("127.0.0.1", 9);
        var title = Scenes.Find("title").GetComponent<Text>();
        var start = Scenes.Find("start");
        var tm = start.GetComponent<TextMesh>();
        var logo = Scenes.Find("logo").GetComponent<Image>();
        // With Arabic as the system language, the start TextMesh already holds shaped text, but
        // the logo sprite only loads after a frame.
        Assert.Equal("\uFE83\uFEAA\uFE91\uFE8D", tm.text);
        Assert.Null(logo.sprite);
        Engine.Step(0.1f);
        Assert.NotNull(logo.sprite);

        // An inactive TextMesh keeps its old text when the language switches to English and is
        // refreshed when reactivated, whereas the active title changes at once.
        start.SetActive(false);
        Localization.Instance.Language = Localization.LanguageType.English;
        Assert.Equal("Snowball Demo", title.text);
        Assert.NotEqual("Start", tm.text);
        start.SetActive(true);
        Assert.Equal("Start", tm.text);

        var g = new GameObject("x");
        g.SetActive(false);
        var t = g.AddComponent<Text>();
        // An unknown languageId is shown as the id itself.
        g.AddComponent<LocalizedTextUI>().languageId = "nope";
        g.SetActive(true);
        Assert.Equal("nope", t.text);
        // A ChineseSimplified system language maps to LanguageType.Chinese.
        Fresh(SystemLanguage.ChineseSimplified);
        Assert.Equal(Localization.LanguageType.Chinese, Localization.Instance.Language);
        Fresh(lang);
    }

    [Fact]
    public void ArabicShaping()
    {
        // A lam followed by an alef becomes one ligature glyph, and Arabic letters come out in
        // reversed display order.
        Assert.Equal("\uFEFB", ArabicFixer.Fix("\u0644\u0627", false, false));
        Assert.Equal("\uFEFC\uFE91", ArabicFixer.Fix("\u0628\u0644\u0627", false, false));
        // Latin letters and digits keep their own order and are placed before the reversed Arabic
        // run.
        Assert.Equal("abc 12 \uFE83\uFEAA\uFE91\uFE8D", ArabicFixer.Fix("\u0627\u0628\u062F\u0623 abc 12", false, false));
        // The third argument turns Western digits into Arabic-Indic digits.
        Assert.Equal("\u0661\u0662", ArabicFixer.Fix("12", false, true));
        Assert.Equal("\uFE90\uFE91", ArabicFixer.Fix("\u0628\u064E\u0628", false, false));
        Assert.Equal("\uFE90\uFE91\u064E", ArabicFixer.Fix("\u0628\u064E\u0628", true, false));
    }

    [Fact]
    public void MeshOutline()
    {
        Scenes.Mesh();
        var cube = Scenes.Find("cube");
        // A non-uniform scale lets the test check that the outline object copies the cube's scale.
        cube.transform.localScale = new Vector3(2, 1, 1);
        Engine.Step(0.1f);
        var src = cube.GetComponent<MeshFilter>().sharedMesh;
        var g = Scenes.Find("cube processed outline");
        var m = g.GetComponent<MeshFilter>().sharedMesh;
        var v = m.vertices;
        Assert.Equal(src.vertices, v);
        Assert.Equal(src.triangles, m.triangles);
        // Vertices and triangles match the source, but each outline normal is its vertex position
        // normalised.
        for (int i = 0; i < v.Length; i++)
        {
            Assert.True(m.normals[i] == v[i].normalized);
        }
        Assert.True(g.transform.localScale == cube.transform.localScale);
        Assert.Equal(0.025f, g.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Width"), 5);
    }
}
