using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

// The engine's part: makes the scene (a "Main Camera" and the object with Init; with the argument
// nocamera the camera has another name), calls Start, then runs frames fed by commands on standard
// input, one a line, and prints the screen after each:
//   click X Y, drag X1 Y1 X2 Y2 (mouse); tap X Y, swipe X1 Y1 X2 Y2 (touch); key NAME [FRAMES]
class Program
{
    static Init init;

    static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture     = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture                  = CultureInfo.InvariantCulture;
        new GameObject(args.Contains("nocamera") ? "Camera" : "Main Camera").AddComponent<Camera>();
        init                                        = new GameObject("Init").AddComponent<Init>();
        init.SendMessage("Start");
        Print();
        string line;
        while(!Application.quit && (line = Console.ReadLine()) != null)
        {
            string[] a                              = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if(a.Length == 0)   continue;
            Vector2 p1                              = P(a, 1), p2 = a.Length > 4 ? P(a, 3) : p1;
            switch(a[0])
            {
                case "click":
                case "drag":
                    Frame(() => { Input.mouseDown = true; Input.mousePosition = p1; });
                    if(a[0] == "drag")  Frame(() => Input.mousePosition = p2);
                    Frame(() => Input.mouseUp = true);
                    break;
                case "tap":
                case "swipe":
                    Frame(() => Touch(TouchPhase.Began, p1));
                    if(a[0] == "swipe") Frame(() => Touch(TouchPhase.Moved, p2));
                    Frame(() => Touch(TouchPhase.Ended, p2));
                    break;
                case "key":
                    KeyCode key;
                    if(a.Length < 2 || !Enum.TryParse(a[1], out key))  goto default;
                    int frames                      = a.Length > 2 ? int.Parse(a[2]) : 1;
                    Frame(() => Input.keysDown.Add(key));
                    for(int i = 1; i < frames; i++) Frame(null);
                    Frame(() => Input.keysUp.Add(key));
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    continue;
            }
            // idle frames: the 0.3 s press animation ends and what a click set is handled
            for(int i = 0; i < 20 && !Application.quit; i++)    Frame(null);
            Print();
        }
    }

    static Vector2 P(string[] a, int i)
    {
        float x, y;
        return a.Length > i + 1 && float.TryParse(a[i], out x) && float.TryParse(a[i + 1], out y) ? new Vector2(x, y) : new Vector2();
    }

    static void Touch(TouchPhase phase, Vector2 position)
    {
        Input.touches                               = new[] { new Touch { phase = phase, position = position } };
    }

    static void Frame(Action input)
    {
        if(Application.quit)    return;
        Input.mouseDown                             = Input.mouseUp = false;
        Input.touches                               = new Touch[0];
        Input.keysDown.Clear();
        Input.keysUp.Clear();
        input?.Invoke();
        init.SendMessage("Update");
    }

    // The screen: the camera's position, the sprites in view, then each row of text in view, top to
    // bottom, with the pixel position of its first glyph.
    static void Print()
    {
        Camera camera                               = Camera.main;
        Vector3 c                                   = camera.transform.position;
        Console.WriteLine($"camera {c.x:0.##} {c.y:0.##}");
        // a row is in view when its height is, and then it is printed whole
        var shown                                   = GameObject.scene
            .Select(go => (go, px: camera.WorldToScreenPoint(go.transform.position)))
            .Where(s => s.px.y >= 0 && s.px.y < Camera.screenHeight).ToList();
        foreach(var s in shown.Where(s => s.go.GetComponent<SpriteRenderer>() != null && s.px.x >= 0 && s.px.x < Camera.screenWidth))
            Console.WriteLine($"sprite {s.go.name} {s.px.x:0} {s.px.y:0}");
        foreach(var row in shown.Where(s => s.go.GetComponent<TextMesh>() != null).GroupBy(s => (int)Math.Round(s.px.y)).OrderByDescending(g => g.Key))
        {
            var glyphs                              = row.OrderBy(s => s.px.x).ToList();
            Console.WriteLine($"text {glyphs[0].px.x:0} {row.Key} {string.Concat(glyphs.Select(s => s.go.GetComponent<TextMesh>().text))}");
        }
        Console.WriteLine();
    }
}
