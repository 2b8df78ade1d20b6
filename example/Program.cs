/*
 * Runs one scene chosen by the first argument, then reads commands from standard input, one per
 * line, until input ends or "quit" arrives. Run handles each line: "wait" advances the engine in
 * 1/60 s steps, and the other commands look up an object by path through Scenes.Find and then
 * click it, type into it, print its state or send it pointer events. The field last keeps the
 * previous pointer position from one line to the next.
 */
using System;
using System.Globalization;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Program
{
    static Vector2 last;

    public static int Main(string[] args)
    {
        switch (args.Length > 0 ? args[0] : "")
        {
            case "game":
                Scenes.Game(args.Length > 1 ? args[1] : "127.0.0.1", args.Length > 2 ? uint.Parse(args[2]) : 10086);
                break;
            case "ads":
                Scenes.Ads();
                break;
            case "joystick":
                Scenes.Joystick();
                break;
            case "mesh":
                Scenes.Mesh();
                break;
            default:
                Console.Error.WriteLine("usage: Example.exe <game|ads|joystick|mesh> [server address] [port]");
                return 1;
        }
        string line;
        while ((line = Console.ReadLine()) != null && Run(line.TrimEnd('\r').Split(' ')))
        {
        }
        Environment.Exit(0);
        return 0;
    }

    static float F(string s)
    {
        // Invariant culture makes "0.5" parse the same under any machine locale.
        return float.Parse(s, CultureInfo.InvariantCulture);
    }

    static bool Run(string[] a)
    {
        if (a[0] == "wait")
        {
            // Seconds are rounded to 60 Hz frames, so "wait 0.5" gives 30 steps of 1/60 s, each
            // followed by about one frame of real sleep.
            for (int i = (int)Math.Round(F(a[1]) * 60); i > 0; i--)
            {
                Engine.Step(1 / 60f);
                Thread.Sleep(16);
            }
        }
        // Quit ends the input loop; a wait, or any command without an object name, needs nothing
        // more and the loop goes on.
        if (a[0] == "quit" || a.Length < 2 || a[0] == "wait")
        {
            return a[0] != "quit";
        }
        bool ptr = a[0] == "down" || a[0] == "drag" || a[0] == "up";
        // Pointer and text commands take only the second token as the name; every other command
        // joins all remaining tokens, so names with spaces still match.
        string name = ptr || a[0] == "text" ? a[1] : string.Join(" ", a, 1, a.Length - 1);
        var g = Scenes.Find(name);
        if (g == null)
        {
            Console.WriteLine("no object " + name);
            return true;
        }
        var b = g.GetComponent<Button>();
        var t = g.GetComponent<Text>();
        var f = g.GetComponent<InputField>();
        var im = g.GetComponent<Image>();
        var pos = ptr ? new Vector2(F(a[2]), F(a[3])) : Vector2.zero;
        var e = new PointerEventData(EventSystem.current);
        e.position = pos;
        // Down starts with no movement, while drag and up report the distance from the previous
        // pointer command: down at 100 100 then drag at 130 90 gives (30, -10).
        e.delta = a[0] == "down" ? Vector2.zero : pos - last;
        if (ptr)
        {
            last = pos;
            Input.mousePosition = pos;
        }
        if (a[0] == "click" && b != null)
        {
            b.onClick.Invoke();
        }
        else if (a[0] == "click")
        {
            g.SendMessage("OnMouseDown");
        }
        else if (a[0] == "text")
        {
            f.text = string.Join(" ", a, 2, a.Length - 2);
        }
        else if (a[0] == "show")
        {
            Console.WriteLine(g.name + " active=" + g.activeSelf + " inHierarchy=" + g.activeInHierarchy + " pos=" + g.transform.position
                + (t != null ? " text=\"" + t.text.Replace("\n", "\\n") + "\"" : "")
                + (f != null ? " text=\"" + f.text + "\"" : "")
                + (im != null ? " fill=" + im.fillAmount.ToString(CultureInfo.InvariantCulture) : ""));
        }
        else if (a[0] == "down")
        {
            Array.ForEach(g.GetComponents<IPointerDownHandler>(), h => h.OnPointerDown(e));
            Array.ForEach(g.GetComponents<IBeginDragHandler>(), h => h.OnBeginDrag(e));
        }
        else if (a[0] == "drag")
        {
            Array.ForEach(g.GetComponents<IDragHandler>(), h => h.OnDrag(e));
        }
        else if (ptr)
        {
            // Up ends the drag before it releases the pointer, which is the reverse of the order
            // down uses.
            Array.ForEach(g.GetComponents<IEndDragHandler>(), h => h.OnEndDrag(e));
            Array.ForEach(g.GetComponents<IPointerUpHandler>(), h => h.OnPointerUp(e));
        }
        return true;
    }
}
