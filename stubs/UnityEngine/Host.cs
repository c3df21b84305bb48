// Stand-in for the Unity player's window and input devices: a text host (Unity is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.UI;

namespace UnityEngine
{
    // Reads the player's commands, one a line; the game only moves on `wait N`.
    public static class Host
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static void Run(TextReader input, TextWriter output)
        {
            string line;
            while ((line = input.ReadLine()) != null && Execute(line, output)) { }
            output.Flush();
        }

        // Runs one command; false ends the program (quit, or the game asked to quit).
        public static bool Execute(string line, TextWriter output)
        {
            var words = Split(line);
            if (words.Count == 0) return true;
            string cmd = words[0];
            try
            {
                switch (cmd)
                {
                    case "quit":
                        return false;
                    case "wait":
                        int frames = int.Parse(words[1], Inv);
                        for (int i = 0; i < frames && !Application.quitRequested; i++) PlayerLoop.RunFrame();
                        break;
                    case "click":
                        Click(words, output);
                        break;
                    case "press":
                    case "release":
                        Input.SetButton(words[1], cmd == "press");
                        break;
                    case "tap":
                        Input.SetButton(words[1], true);
                        PlayerLoop.RunFrame();
                        Input.SetButton(words[1], false);
                        break;
                    case "axis":
                        Input.SetAxis(words[1], Float(words[2]));
                        break;
                    case "mouse":
                        Input.SetMouse(Float(words[1]), Float(words[2]));
                        break;
                    case "type":
                        var field = Find<TMP_InputField>(words[1], output);
                        if (field == null) break;
                        if (field.readOnly) { output.WriteLine("error: " + words[1] + " is read-only"); break; }
                        string text = Rest(line, 2);
                        field.text = text;
                        field.onEndEdit.Invoke(field.text);
                        break;
                    case "slide":
                        var slider = Find<Slider>(words[1], output);
                        if (slider != null) slider.value = Float(words[2]);
                        break;
                    case "choose":
                        var dropdown = Find<TMP_Dropdown>(words[1], output);
                        if (dropdown != null) dropdown.value = int.Parse(words[2], Inv);
                        break;
                    case "resize":
                        Screen.SetSize(int.Parse(words[1], Inv), int.Parse(words[2], Inv));
                        break;
                    case "focus":
                        PlayerLoop.SendFocus(bool.Parse(words[1]));
                        break;
                    case "screen":
                        output.Write(ScreenText());
                        break;
                    default:
                        output.WriteLine("error: unknown command " + words[0]);
                        break;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException || e is OverflowException)
            {
                output.WriteLine("error: bad arguments: " + line.Trim());
            }
            catch (Exception e)
            {
                output.WriteLine("error: " + e.GetType().Name + ": " + e.Message);
                Console.Error.WriteLine(e);
            }
            return !Application.quitRequested;
        }

        // click X [K]: the K-th active, interactable button whose object, owning GameUI or label is X.
        static void Click(List<string> words, TextWriter output)
        {
            int k = 0;
            int end = words.Count;
            if (words.Count > 2 && int.TryParse(words[^1], NumberStyles.Integer, Inv, out k)) end--;
            string x = string.Join(" ", words.Skip(1).Take(end - 1));
            string want = Norm(x);
            var matches = ActiveRoots().SelectMany(r => r.GetComponentsInChildren<Button>())
                .Where(b => b.enabled && b.interactable && (Same(b.gameObject.name, x) || Same(OwnerName(b.gameObject), x)
                    || b.GetComponentsInChildren<TMP_Text>().Any(t => t.enabled && want.Length > 0 && Norm(t.text) == want)))
                .ToList();
            if (k < 0 || k >= matches.Count)
            {
                output.WriteLine("error: no button " + x + (k > 0 ? " " + k : ""));
                return;
            }
            var button = matches[k];
            button.Select();
            button.onClick.Invoke();
        }

        // The component T on an active object named NAME, or owned by a GameUI named NAME.
        static T Find<T>(string name, TextWriter output) where T : Selectable
        {
            var found = ActiveRoots().SelectMany(r => r.GetComponentsInChildren<T>())
                .FirstOrDefault(c => c.enabled && c.interactable && (Same(c.gameObject.name, name) || Same(OwnerName(c.gameObject), name)));
            if (found == null) output.WriteLine("error: no " + typeof(T).Name + " " + name);
            return found;
        }

        // What the player sees: menus and their elements, other texts, and the objects in play.
        public static string ScreenText()
        {
            var sb = new StringBuilder();
            var roots = ActiveRoots().Where(r => r.GetComponent<Camera>() == null).ToList();
            foreach (var root in roots.Where(r => r.GetComponent<Canvas>() != null))
            {
                var lines = new List<string>();
                Elements(root.transform, false, lines);
                if (lines.Count == 0) continue;
                sb.Append("menu ").Append(BaseName(root.name)).Append('\n');
                foreach (var l in lines) sb.Append("  ").Append(l).Append('\n');
            }
            var world = roots.Where(r => r.GetComponent<Canvas>() == null).ToList();
            foreach (var t in world.SelectMany(r => r.GetComponentsInChildren<TMP_Text>()))
                if (t.enabled && !string.IsNullOrEmpty(Clean(t.text)))
                    sb.Append("text ").Append(t.gameObject.name).Append(' ').Append(Quote(t.text)).Append('\n');
            foreach (var group in world.Where(r => Shows(r) && InView(r.transform.position)).GroupBy(r => Regex.Replace(BaseName(r.name), @"\s+\d+$", "")))
            {
                sb.Append(group.Key).Append(" x").Append(group.Count()).Append(':');
                foreach (var o in group.Take(20))
                    sb.Append(" (").Append(Num(o.transform.position.x)).Append(',').Append(Num(o.transform.position.y)).Append(')');
                if (group.Count() > 20) sb.Append(" ...");
                sb.Append('\n');
            }
            return sb.ToString();
        }

        static void Elements(Transform t, bool insideControl, List<string> lines)
        {
            var go = t.gameObject;
            if (!go.activeSelf) return;
            Selectable control = go.GetComponent<Button>() ?? go.GetComponent<Slider>() ?? go.GetComponent<TMP_Dropdown>()
                ?? (Selectable)go.GetComponent<TMP_InputField>();
            if (control != null && control.enabled)
            {
                string d = control switch
                {
                    Button b => "button " + go.name + " " + Quote(string.Join(" / ", b.GetComponentsInChildren<TMP_Text>()
                        .Where(x => x.enabled && Clean(x.text) != "").Select(x => Clean(x.text)))) + Pictures(go),
                    Slider s => "slider " + go.name + " = " + Num(s.value) + " (" + Num(s.minValue) + ".." + Num(s.maxValue) + ")",
                    TMP_Dropdown dd => "dropdown " + go.name + " = " + dd.value
                        + (dd.value >= 0 && dd.value < dd.options.Count ? " " + Quote(dd.options[dd.value].text) : ""),
                    TMP_InputField f => "input " + go.name + " = " + Quote(f.text) + (f.readOnly ? " [read-only]" : ""),
                    _ => null
                };
                lines.Add(d + (control.interactable ? "" : " [disabled]"));
                insideControl = true;
            }
            else if (!insideControl)
            {
                var text = go.GetComponent<TMP_Text>();
                if (text != null && text.enabled && Clean(text.text) != "") lines.Add("text " + go.name + " " + Quote(text.text));
            }
            for (int i = 0; i < t.childCount; i++) Elements(t.GetChild(i), insideControl, lines);
        }

        // The images shown inside a button (a level button's goal badges), by name.
        static string Pictures(GameObject go)
        {
            var names = go.GetComponentsInChildren<Image>().Where(i => i.gameObject != go && i.enabled).Select(i => i.gameObject.name).ToList();
            return names.Count == 0 ? "" : " {" + string.Join(" ", names) + "}";
        }

        // A root object shows when something under it draws: a renderer or a text.
        static bool Shows(GameObject root) =>
            root.GetComponentsInChildren<Renderer>().Any(r => r.enabled && !(r is ParticleSystemRenderer)) || root.GetComponentsInChildren<TMP_Text>().Any(t => Clean(t.text) != "");

        // Inside the main camera's view, with a margin of one unit.
        static bool InView(Vector3 p)
        {
            var cam = Camera.main;
            if (cam == null) return true;
            Vector3 c = cam.transform.position;
            return Math.Abs(p.x - c.x) <= cam.orthographicSize * cam.aspect + 1 && Math.Abs(p.y - c.y) <= cam.orthographicSize + 1;
        }

        static IEnumerable<GameObject> ActiveRoots() => GameObject.SceneRoots().Where(r => r != null && r.activeSelf);

        static string OwnerName(GameObject go)
        {
            for (var t = go.transform; t != null; t = t.parent)
                if (t.GetComponents<Component>().Any(c => c != null && c.GetType().Name == "GameUI")) return t.gameObject.name;
            return null;
        }

        // A clone also answers to its template's name ("packButton(Clone)" to "packButton").
        static bool Same(string a, string b) => a != null && (string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(BaseName(a), b.Trim(), StringComparison.OrdinalIgnoreCase));

        static string BaseName(string name) => name.Replace("(Clone)", "").Trim();

        static string Num(float v)
        {
            string s = Math.Round(v, 1).ToString("0.#", Inv);
            return s == "-0" ? "0" : s;
        }

        static float Float(string s) => float.Parse(s, NumberStyles.Float, Inv);

        // Rich-text tags and glyphs outside letters, digits, punctuation and symbols are not shown.
        static string Clean(string s)
        {
            s = Regex.Replace(s ?? "", "<[^<>]*>", "");
            var sb = new StringBuilder();
            foreach (Rune c in s.EnumerateRunes())
            {
                var cat = Rune.GetUnicodeCategory(c);
                if (c.Value == '\n') sb.Append(' ');
                else if (cat != UnicodeCategory.PrivateUse && cat != UnicodeCategory.Surrogate && !Rune.IsControl(c)) sb.Append(c);
            }
            return Regex.Replace(sb.ToString(), @"\s+", " ").Trim();
        }

        // For matching labels: letters, digits and punctuation only, lower case.
        static string Norm(string s) =>
            Regex.Replace(new string(Clean(s).Where(c => char.IsLetterOrDigit(c) || char.IsPunctuation(c) || c == ' ').ToArray()), @"\s+", " ")
                .Trim().ToLowerInvariant();

        static string Quote(string s) => "\"" + Clean(s) + "\"";

        static List<string> Split(string line)
        {
            var words = new List<string>();
            foreach (Match m in Regex.Matches(line, "\"([^\"]*)\"|(\\S+)"))
                words.Add(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value);
            return words;
        }

        // The rest of the line after the first n words, raw (quotes around it removed).
        static string Rest(string line, int n)
        {
            var m = Regex.Match(line, @"^\s*(?:\S+\s+){" + n + @"}(.*)$");
            string rest = m.Success ? m.Groups[1].Value.Trim() : "";
            return rest.Length >= 2 && rest[0] == '"' && rest[^1] == '"' ? rest.Substring(1, rest.Length - 2) : rest;
        }
    }
}
