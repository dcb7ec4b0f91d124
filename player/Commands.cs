// The player's commands (see SCENE.md), one a line, run between frames; shared by the program and the tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Commands
{
    /// <summary>
    /// Invariant culture, so "0.5" parses and prints with a dot whatever the machine's locale is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    /// <summary>
    /// Every reply goes here. A reply that starts with "?" reports a problem, one that starts with
    /// "=" is a method's return value, and Show's lines have no prefix.
    /// </summary>
    readonly TextWriter output;

    public Commands(TextWriter output)
    {
        this.output = output;
    }

    /// <summary>
    /// W holds the line split on any whitespace, and w[0] picks the command in any letter case.
    /// REST is everything after the first word with its inner spacing kept, so click and type can
    /// take names or texts that contain spaces. For example, "type Name  hello world" calls
    /// TypeText("Name", "hello world"). A missing word (w[1] past the end) or a number that won't
    /// parse is reported as bad arguments; any other exception is logged and echoed with the line.
    /// </summary>
    public void Execute(string line)
    {
        line = line.Trim();
        if (line.Length == 0) return;
        // A null separator array splits on every kind of whitespace, and empty entries are
        // dropped, so runs of spaces count as one.
        string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        string rest = Tail(line);
        try
        {
            switch (w[0].ToLowerInvariant())
            {
                case "show": Show(); break;
                case "click": Click(rest); break;
                // The field is named by one word here; the text is the rest of the line after that
                // word.
                case "type": TypeText(w[1], Tail(rest)); break;
                case "slide": Slide(w[1], Num(w[2])); break;
                // Every word after "drag" must be a number, and Drag throws FormatException unless
                // there are 4 or 8 of them, which Execute reports as bad arguments.
                case "drag": Drag(w.Skip(1).Select(Num).ToArray()); break;
                case "tap": Tap(new Vector2(Num(w[1]), Num(w[2]))); break;
                case "key": Key(w[1]); break;
                // Angles in degrees about x, y and z; for example, "tilt 90 0 0" turns the
                // reported attitude 90 degrees about x.
                case "tilt": EngineHost.gyroAttitude = Quaternion.Euler(Num(w[1]), Num(w[2]), Num(w[3])); break;
                // ARG is the line after the first two words, so it may hold spaces. With only two
                // words the method is looked up with no argument (null).
                case "call": Call(w[1], w[2], w.Length > 3 ? Tail(Tail(rest)) : null); break;
                // Runs frames for that many real seconds, stopping early if a quit is raised.
                case "wait": EngineHost.Run(Num(w[1])); break;
                case "quit": Application.Quit(); break;
                default: output.WriteLine("? unknown command: " + line); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException)
        {
            output.WriteLine("? bad arguments: " + line);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            output.WriteLine("? " + line + ": " + e.Message);
        }
    }

    // The first active object (hierarchy order) named WHAT or whose Text shows WHAT; "WHAT#N": the Nth match.
    public GameObject Find(string what)
    {
        // Nth strips a trailing "#N" from WHAT. Then n counts down on each match, so the Nth match
        // returns when n reaches 0.
        int n = Nth(ref what);
        foreach (var (go, _) in Active())
        {
            Text t = go.GetComponent<Text>();
            // An object matches by its name or by the text of its own Text component. Because of
            // &&, n only counts down on a match.
            if ((go.name == what || (t != null && t.text == what)) && --n == 0) return go;
        }
        return null;
    }

    /// <summary>
    /// Splits a trailing "#N" off WHAT and returns N. "Item#3" gives "Item" and 3, and "a#b#2"
    /// gives "a#b" and 2. With no such suffix, a non-number after '#', N below 1, or '#' as the
    /// first character, WHAT stays whole and 1 is returned, so "#3" and "A#B" are names as they
    /// stand.
    /// </summary>
    static int Nth(ref string what)
    {
        int hash = what.LastIndexOf('#');
        if (hash > 0 && int.TryParse(what.Substring(hash + 1), out int n) && n >= 1)
        {
            what = what.Substring(0, hash);
            return n;
        }
        return 1;
    }

    // Active objects depth-first with their depth.
    static IEnumerable<(GameObject, int)> Active()
    {
        // Roots are pushed in reverse and children last-to-first, so the first root and each first
        // child pop first, giving depth-first hierarchy order.
        var stack = new Stack<(Transform, int)>();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects().Reverse()) stack.Push((root.transform, 0));
        while (stack.Count > 0)
        {
            var (t, depth) = stack.Pop();
            // Skipping an inactive object also skips its whole subtree, because its children are
            // never pushed; so only objects active in the hierarchy come out.
            if (!t.gameObject.activeSelf) continue;
            yield return (t.gameObject, depth);
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push((t.GetChild(i), depth + 1));
        }
    }

    /// <summary>
    /// Prints one line per active object, indented two spaces per depth, with its name followed by
    /// a summary of each component it knows. For example, a Text object named Label at depth 1
    /// showing Hi prints `  Label "Hi"`.
    /// </summary>
    void Show()
    {
        foreach (var (go, depth) in Active())
        {
            var parts = new List<string> { go.name };
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case Text t: parts.Add(Quote(t.text)); break;
                    case InputField f: parts.Add("input " + Quote(f.text)); break;
                    case Toggle t: parts.Add(t.isOn ? "[on]" : "[off]"); break;
                    case Slider s: parts.Add("value " + F(s.value)); break;
                    case RawImage r: parts.Add("texture " + Tex(r.texture)); break;
                    // Fill and alpha are printed only below 1, so a full image or a fully visible
                    // group adds nothing to the line.
                    case Image i when i.fillAmount < 1: parts.Add("fill " + F(i.fillAmount)); break;
                    case CanvasGroup g when g.alpha < 1: parts.Add("alpha " + F(g.alpha)); break;
                    case AudioSource a:
                        parts.Add("clip " + (a.clip != null ? a.clip.name : "none") + (a.isPlaying ? " playing" : " stopped") + (a.mute ? " muted" : ""));
                        break;
                    case PanoramaLoader p: parts.Add("panorama " + Tex(p.material != null ? p.material.mainTexture : null)); break;
                }
                // This test sits outside the switch, so a disabled Toggle or Slider gets both its
                // state and [disabled].
                if (c is Selectable sel && !sel.interactable) parts.Add("[disabled]");
            }
            output.WriteLine(new string(' ', depth * 2) + string.Join(" ", parts));
        }
    }

    /// <summary>
    /// Carriage returns are dropped and newlines are shown as \n, so each object stays on one
    /// output line.
    /// </summary>
    static string Quote(string s) => "\"" + s.Replace("\r", "").Replace("\n", "\\n") + "\"";

    /// <summary>
    /// At most two decimals, with trailing zeros dropped: 0.5 gives "0.5", 1/3 gives "0.33" and 1
    /// gives "1".
    /// </summary>
    static string F(float v) => v.ToString("0.##", Inv);

    static string Tex(Texture t) => t == null ? "none" : t.name + " " + t.width + "x" + t.height;

    /// <summary>
    /// Returns the text after the first space or tab, trimmed, or "" for a single word. For
    /// example, "click  Play Again" gives "Play Again".
    /// </summary>
    static string Tail(string s)
    {
        s = s.Trim();
        int i = s.IndexOfAny(new[] { ' ', '\t' });
        return i < 0 ? "" : s.Substring(i + 1).Trim();
    }

    /// <summary>
    /// Throws FormatException on bad input, which Execute turns into "? bad arguments".
    /// </summary>
    static float Num(string s) => float.Parse(s, NumberStyles.Float, Inv);

    /// <summary>
    /// Like Find, but it reports a missing object; callers still have to check for null.
    /// </summary>
    GameObject Need(string what)
    {
        GameObject go = Find(what);
        if (go == null) output.WriteLine("? no object: " + what);
        return go;
    }

    void Click(string what)
    {
        GameObject go = Need(what);
        // A null result from EngineHost.Click is reported as an object that takes no clicks.
        if (go != null && EngineHost.Click(go) == null) output.WriteLine("? takes no clicks: " + what);
    }

    void TypeText(string what, string text)
    {
        GameObject go = Need(what);
        if (go == null) return;
        InputField field = go.GetComponent<InputField>();
        if (field == null)
        {
            output.WriteLine("? not an input field: " + what);
            return;
        }
        field.text = text;
        // Assigning text does not end the edit, so onEndEdit is raised here by hand with the text
        // the field now holds.
        field.onEndEdit.Invoke(field.text);
    }

    void Slide(string what, float value)
    {
        GameObject go = Need(what);
        if (go == null) return;
        Slider slider = go.GetComponent<Slider>();
        if (slider == null) output.WriteLine("? not a slider: " + what);
        else slider.value = value;
    }

    // One finger (or two) moving from the first point to the second over a third of a second, then lifted.
    static void Drag(float[] n)
    {
        // N holds x1 y1 x2 y2 for each finger, so 4 numbers make one finger and 8 make two.
        if (n.Length != 4 && n.Length != 8) throw new FormatException();
        const int steps = 20;
        for (int i = 0; i <= steps; i++)
        {
            float t = i / (float)steps;
            var points = new List<Vector2>();
            // K steps by 4, so a second finger takes n[4] to n[7].
            for (int k = 0; k < n.Length; k += 4)
                points.Add(new Vector2(n[k] + (n[k + 2] - n[k]) * t, n[k + 1] + (n[k + 3] - n[k + 1]) * t));
            EngineHost.SetTouches(points.ToArray());
            EngineHost.Frame();
        }
        EngineHost.SetTouches();
        EngineHost.Frame();
    }

    static void Tap(Vector2 p)
    {
        // The finger is held for two frames and then lifted in a third frame with no touches, so
        // the press and the release each land on a frame of their own.
        EngineHost.SetTouches(p);
        EngineHost.Frame();
        EngineHost.Frame();
        EngineHost.SetTouches();
        EngineHost.Frame();
    }

    void Key(string name)
    {
        // The int check is needed because Enum.TryParse also accepts numeric strings such as "5"
        // and would make any number a KeyCode. Keys are therefore given by name only, in any
        // letter case.
        if (!Enum.TryParse(name, true, out KeyCode key) || int.TryParse(name, out _))
        {
            output.WriteLine("? unknown key: " + name);
            return;
        }
        EngineHost.PressKey(key);
        EngineHost.Frame();
    }

    // A public method of a component of WHAT (active or not), with ARG converted to its one parameter.
    void Call(string what, string method, string arg)
    {
        // NAME is a separate copy, so Find still receives WHAT with its "#N" suffix while the
        // fallback search uses the stripped name.
        string name = what;
        int n = Nth(ref name);
        // An active match from Find wins. Otherwise Resources.FindObjectsOfTypeAll also yields
        // inactive objects; this fallback matches by name only, not by text, and Skip(n - 1) picks
        // the Nth one.
        GameObject go = Find(what) ?? Resources.FindObjectsOfTypeAll<GameObject>().Where(o => o.name == name).Skip(n - 1).FirstOrDefault();
        if (go == null)
        {
            output.WriteLine("? no object: " + what);
            return;
        }
        foreach (Component c in go.GetComponents<Component>())
        {
            // Overloads are ordered by parameter count, so the one with the fewest parameters that
            // fits is tried first.
            var methods = c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == method).OrderBy(m => m.GetParameters().Length);
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                // With no ARG, every parameter must be optional. With an ARG, there must be a
                // first parameter and all the others must be optional. For example, ARG "3" fits
                // Foo(int x, bool b = false), but Foo() is skipped.
                if (arg == null ? !ps.All(p => p.IsOptional) : ps.Length == 0 || !ps.Skip(1).All(p => p.IsOptional)) continue;
                // Optional parameters take their default values; the first slot is then filled
                // from ARG.
                object[] args = ps.Select(p => p.IsOptional ? p.DefaultValue : null).ToArray();
                // If ARG won't convert to the first parameter's type, the next overload is tried,
                // and after the last one the next component.
                if (arg != null && !TryConvert(arg, ps[0].ParameterType, out args[0])) continue;
                object result;
                try
                {
                    // Invoke wraps an exception thrown by the method in a
                    // TargetInvocationException, whose inner exception is reported. Other failures
                    // of Invoke reach Execute's catch.
                    result = m.Invoke(c, args);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                    output.WriteLine("? " + method + ": " + e.InnerException.Message);
                    return;
                }
                // The result is formatted in invariant culture, so a float 0.5 prints "= 0.5"; a
                // null result prints "= ".
                if (m.ReturnType != typeof(void)) output.WriteLine("= " + Convert.ToString(result, Inv));
                return;
            }
        }
        // Reached when no component has a public instance method of that name that fits the
        // argument.
        output.WriteLine("? no method " + method + (arg == null ? "()" : "(" + arg + ")") + " on " + what);
    }

    /// <summary>
    /// Converts only to string, bool, int and float; any other parameter type fails. Bool parsing
    /// ignores letter case, so "True" and "true" both work.
    /// </summary>
    static bool TryConvert(string s, Type type, out object value)
    {
        value = null;
        if (type == typeof(string)) value = s;
        else if (type == typeof(bool) && bool.TryParse(s, out bool b)) value = b;
        else if (type == typeof(int) && int.TryParse(s, NumberStyles.Integer, Inv, out int i)) value = i;
        else if (type == typeof(float) && float.TryParse(s, NumberStyles.Float, Inv, out float f)) value = f;
        // Boxed results are never null, so false or 0 still count as converted; null means that no
        // branch matched or that the parse failed.
        return value != null;
    }
}
