// The typed commands of the start (one a line, each echoed): what a player does at the screen, done through the
// Unity stand-in's input and UI events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Prefabs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace SelleRix.Host
{
    /// <summary>
    /// Every action here works through HostInput or directly on UI components. It is then followed
    /// by paced frames, so the game can react before Program hands over the next line.
    /// </summary>
    public static class Commands
    {
        /// <summary>
        /// One frame is about 0.0333 s; RunSeconds divides by it, so "wait 1" runs 30 frames.
        /// </summary>
        public const float FrameSeconds = 1f / 30f;
        /// <summary>
        /// Five frames, about 0.17 s, run after each recognised action so handlers and effects
        /// started by the input can run before the next command.
        /// </summary>
        private const int FramesAfterAction = 5;
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// The clock time, in seconds, at which the next frame is due. It persists across calls, so
        /// pacing carries on between commands and the main loop's single idle frames.
        /// </summary>
        private static double nextFrameAt;

        /// <summary>Runs frames at real-time pace (~30 fps), so that server round trips and WaitForSeconds agree.</summary>
        public static void RunFrames(int count)
        {
            // The loop stops as soon as the game asks to quit, so a long wait or a drag doesn't
            // keep stepping a finished game.
            for (int i = 0; i < count && !Player.QuitRequested; i++)
            {
                Player.Step(FrameSeconds);
                nextFrameAt += FrameSeconds;
                // With a target of 1.00 s and a clock of 0.98 s the loop sleeps 0.02 s. If frames
                // fall more than 0.25 s behind (clock 1.40 s), the target snaps to now instead of
                // running a burst of unslept catch-up frames.
                double ahead = nextFrameAt - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
                else if (ahead < -0.25) nextFrameAt = clock.Elapsed.TotalSeconds;
            }
        }

        public static void RunSeconds(double seconds)
        {
            // The time is rounded to whole frames, at least one: "wait 0.1" gives 3 frames and
            // "wait 0" gives 1.
            RunFrames(Math.Max(1, (int)Math.Round(seconds / FrameSeconds)));
        }

        /// <summary>Echoes and runs one command line; false when the host should end (quit).</summary>
        public static bool Run(string line, TextWriter o)
        {
            // The echo comes before parsing, so blank lines and # lines also appear in the output.
            o.WriteLine("> " + line);
            string[] p = Split(line.Trim());
            // A line that is empty or whose first word starts with # does nothing but keeps the
            // host running.
            if (p.Length == 0 || p[0].StartsWith("#", StringComparison.Ordinal)) return true;
            string cmd = p[0].ToLowerInvariant();
            try
            {
                // Only "quit" returns false. A "wait" with the wrong word count falls through to
                // Act, which reports it as unknown.
                if (cmd == "quit") return false;
                if (cmd == "wait" && p.Length == 2) RunSeconds(Number(p[1]));
                else if (cmd == "screen") Screen(o);
                else if (cmd == "clipboard") Clipboard(line, o);
                else if (!Act(cmd, p, line, o)) o.WriteLine("! unknown command or wrong arguments: " + line);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
                // A bad number (double.Parse) or an unknown key name (Enum.Parse) is reported as
                // "! message" and the host goes on. Other exception types propagate to the caller.
                o.WriteLine("! " + e.Message);
            }
            return true;
        }

        /// <summary>
        /// Returns false only when no command pattern and word count match. A target that is not
        /// found still counts as handled, and the trailing frames still run.
        /// </summary>
        private static bool Act(string cmd, string[] p, string line, TextWriter o)
        {
            if (cmd == "tap" && p.Length == 3)
            {
                // The two numbers are screen pixels, with z set to 0.
                HostInput.Click(new Vector3((float)Number(p[1]), (float)Number(p[2]), 0f));
            }
            else if (cmd == "tapcell" && (p.Length == 3 || p.Length == 4))
            {
                // "tapcell x y" uses PlayField, and "tapcell ChoiceField 2 0" names the field.
                // Either way the coordinates are the last two words.
                string field = p.Length == 4 ? p[1] : "PlayField";
                // The cast truncates, so 2.7 becomes column 2.
                HexaScript cell = Cell(field, (int)Number(p[p.Length - 2]), (int)Number(p[p.Length - 1]));
                if (cell == null) Missing(field + " cell " + p[p.Length - 2] + "," + p[p.Length - 1], o);
                else HostInput.Click(ScreenPoint(cell.gameObject));
            }
            else if (cmd == "key" && p.Length == 2)
            {
                // Key names match KeyCode members regardless of case.
                HostInput.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), p[1], true));
            }
            else if (cmd == "drag" && p.Length == 3)
            {
                GameObject from = GameObject.Find(p[1]);
                GameObject to = GameObject.Find(p[2]);
                // When both objects are missing, only the first name is reported.
                if (from == null || to == null) Missing(from == null ? p[1] : p[2], o);
                else Drag(ScreenPoint(from), ScreenPoint(to));
            }
            else if (p.Length >= 2 && (cmd == "click" || cmd == "type" || cmd == "choose" || cmd == "slide"))
            {
                GameObject go = GameObject.Find(p[1]);
                // An object under a disabled Canvas is reported as not found, as if the player
                // could not see it. Drag does not make this check.
                if (go == null || !Shown(go)) Missing(p[1], o);
                else UiAction(cmd, go, p, line, o);
            }
            else
            {
                return false;
            }
            RunFrames(FramesAfterAction);
            return true;
        }

        private static void UiAction(string cmd, GameObject go, string[] p, string line, TextWriter o)
        {
            if (cmd == "click")
            {
                // ExecuteHierarchy returns the object that handled the click, or null when neither
                // go nor any parent has a pointer-click handler.
                if (ReferenceEquals(ExecuteEvents.ExecuteHierarchy(go, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler), null))
                    Missing("click handler on " + p[1], o);
            }
            else if (cmd == "type")
            {
                // The search covers go and its children, so the name may be that of a parent of
                // the field.
                TMP_InputField field = go.GetComponentInChildren<TMP_InputField>();
                if (field == null) Missing("input field " + p[1], o);
                else Type(field, Rest(line, 2));
            }
            else if (cmd == "choose" && p.Length == 3)
            {
                TMP_Dropdown dropdown = go.GetComponentInChildren<TMP_Dropdown>();
                if (dropdown == null) Missing("dropdown " + p[1], o);
                else dropdown.value = (int)Number(p[2]);
            }
            else if (cmd == "slide" && p.Length == 3)
            {
                Slider slider = go.GetComponentInChildren<Slider>();
                if (slider == null) Missing("slider " + p[1], o);
                else slider.value = (float)Number(p[2]);
            }
            else
            {
                // A "choose" or "slide" without exactly one value ends up here.
                o.WriteLine("! wrong arguments: " + line);
            }
        }

        private static void Type(TMP_InputField field, string text)
        {
            // The steps are focus, then set the text, then submit, so submit listeners see the new
            // text.
            field.ActivateInputField();
            field.text = text;
            field.OnSubmit(new BaseEventData(EventSystem.current));
        }

        private static void Drag(Vector3 from, Vector3 to)
        {
            // Press and hold still for 0.6 s (longer than a long-press), move over 10 frames, rest, release.
            const int steps = 10;
            HostInput.SetMousePosition(from);
            HostInput.MouseButtonDown(0);
            // 18 frames at 30 fps make the 0.6 s hold.
            RunFrames(18);
            for (int i = 1; i <= steps; i++)
            {
                // From (0,0) to (100,50), step 3 puts the pointer at (30,15) and step 10 exactly
                // on the target.
                HostInput.SetMousePosition(from + (to - from) * ((float)i / steps));
                RunFrames(1);
            }
            RunFrames(2);
            HostInput.MouseButtonUp(0);
        }

        private static void Clipboard(string line, TextWriter o)
        {
            string text = Rest(line, 1);
            // "clipboard" on its own prints the buffer; with text after it, that text replaces the
            // buffer.
            if (text.Length == 0) o.WriteLine("clipboard: " + GUIUtility.systemCopyBuffer);
            else GUIUtility.systemCopyBuffer = text;
        }

        /// <summary>The active texts, controls and pictures (by sprite) in hierarchy order (one line each, by object name), then the fields.</summary>
        public static void Screen(TextWriter o)
        {
            foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                GameObject go = t.gameObject;
                string name = go.name;
                if (!Shown(go)) continue;
                foreach (Component c in go.GetComponents<Component>())
                {
                    Behaviour b = c as Behaviour;
                    // Only enabled Behaviours are listed, so a Transform or other plain Component
                    // never prints.
                    if (b == null || !b.isActiveAndEnabled) continue;
                    Selectable s = c as Selectable;
                    // The "(disabled)" suffix marks a Selectable whose interactable flag is off.
                    string off = s != null && !s.interactable ? " (disabled)" : "";
                    // A world-space TextMeshPro inside a HexaScript cell is skipped, because Board
                    // prints cell texts. The first matching branch wins, so each component prints
                    // at most once.
                    if (c is TMP_Text && !(c is TextMeshPro && go.GetComponentInParent<HexaScript>() != null))
                    {
                        string text = ((TMP_Text)c).text;
                        if (!string.IsNullOrWhiteSpace(text)) o.WriteLine("text " + name + ": " + OneLine(text));
                    }
                    else if (c is Canvas) o.WriteLine("canvas " + name);
                    else if (c is Button) o.WriteLine("button " + name + off);
                    else if (c is Toggle) o.WriteLine("toggle " + name + ": " + (((Toggle)c).isOn ? "on" : "off") + off);
                    else if (c is TMP_InputField) o.WriteLine("input " + name + ": " + OneLine(((TMP_InputField)c).text) + off);
                    else if (c is Image && ((Image)c).sprite != null && !string.IsNullOrEmpty(((Image)c).sprite.name)) o.WriteLine("image " + name + ": " + ((Image)c).sprite.name);
                    else if (c is Slider) o.WriteLine("slider " + name + ": " + ((Slider)c).value.ToString(CultureInfo.InvariantCulture) + off);
                    else if (c is AudioSource)
                    {
                        AudioSource a = (AudioSource)c;
                        // Volumes print with up to two decimals: 0.5 gives "0.5" and 1 gives "1".
                        o.WriteLine("audio " + name + ": volume " + a.volume.ToString("0.##", CultureInfo.InvariantCulture) + (a.isPlaying ? " playing " + a.clip.name : "")
                            + (a.lastOneShotClip != null ? " last one-shot " + a.lastOneShotClip.name + " x" + a.lastOneShotVolumeScale.ToString("0.##", CultureInfo.InvariantCulture) : ""));
                    }
                    else if (c is TMP_Dropdown)
                    {
                        TMP_Dropdown d = (TMP_Dropdown)c;
                        // The caption is empty when the index is outside the options, for example
                        // when there are no options.
                        string caption = d.value >= 0 && d.value < d.options.Count ? d.options[d.value].text : "";
                        o.WriteLine("dropdown " + name + ": " + d.value + " " + caption + " (of " + d.options.Count + ")" + off);
                    }
                }
            }
            foreach (FieldScript field in UnityEngine.Object.FindObjectsOfType<FieldScript>())
            {
                // The boards come after the component lines, one per FieldScript found.
                Board(field, o);
            }
        }

        /// <summary>The field as a grid of "text:state", top row first; "-" is a hidden cell, "." an empty text.</summary>
        private static void Board(FieldScript field, TextWriter o)
        {
            // A field whose grid is not built yet prints nothing.
            if (field.HpArr == null) return;
            int cols = field.HpArr.GetColumnCount();
            int rows = 0;
            // Columns can differ in height, so the row count is the tallest column. Indices that
            // don't exist in a shorter column print as "-".
            for (int x = 0; x < cols; x++) rows = Math.Max(rows, field.HpArr.GetRowCount(x));
            GameObject lens = GameObject.Find("FocusLens");
            string[,] cells = new string[cols, rows];
            int[] width = new int[cols];
            for (int x = 0; x < cols; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    HexaScript h = field.HpArr.IndexExists(x, y) ? field.HpArr.GetObj(x, y) : null;
                    // The label is the cell's Text, otherwise its Purpose, otherwise ".".
                    string text = h == null ? "" : (h.Text.Length > 0 ? h.Text : (h.Purpose.Length > 0 ? h.Purpose : "."));
                    // Spaces become underscores, so each cell is one token: text "A B" prints as
                    // "A_B:" followed by the state. A missing or inactive cell prints "-".
                    cells[x, y] = h == null || !h.gameObject.activeInHierarchy ? "-" : OneLine(text).Replace(' ', '_') + ":" + h.MyState;
                    // A "*" marks the cell whose x and y distances to FocusLens add up to less
                    // than 0.01.
                    if (h != null && lens != null && Math.Abs(lens.transform.position.x - h.transform.position.x) + Math.Abs(lens.transform.position.y - h.transform.position.y) < 0.01f) cells[x, y] += "*";
                    // Each column's width is its longest entry, used to pad the grid into aligned
                    // columns.
                    width[x] = Math.Max(width[x], cells[x, y].Length);
                }
            }
            o.WriteLine("board " + field.name + " " + cols + "x" + rows + " (tapcell x y; top row first; * focus)");
            // Rows print from the highest y down, so the top of the board comes first.
            for (int y = rows - 1; y >= 0; y--)
            {
                // The row label is padded to two digits: row 3 gives "  y3 ".
                StringBuilder sb = new StringBuilder("  y" + y.ToString().PadRight(2));
                for (int x = 0; x < cols; x++)
                {
                    sb.Append(' ').Append(cells[x, y].PadRight(width[x]));
                }
                o.WriteLine(sb.ToString().TrimEnd());
            }
        }

        /// <summary>False under a disabled Canvas: Unity neither draws nor raycasts it (overlays hide that way).</summary>
        private static bool Shown(GameObject go)
        {
            // The walk goes from the object up to the root. Any disabled Canvas on the way hides
            // it, even below an enabled one.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                Canvas canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled) return false;
            }
            return true;
        }

        private static HexaScript Cell(string fieldName, int x, int y)
        {
            GameObject go = GameObject.Find(fieldName);
            FieldScript field = go != null ? go.GetComponent<FieldScript>() : null;
            // Returns null for a missing object, no FieldScript, an unbuilt grid or an index out
            // of range. Act reports each of these as not found.
            if (field == null || field.HpArr == null || !field.HpArr.IndexExists(x, y)) return null;
            return field.HpArr.GetObj(x, y);
        }

        /// <summary>Screen position of an object: the centre of a UI rect, or a world object through the main camera.</summary>
        private static Vector3 ScreenPoint(GameObject go)
        {
            RectTransform rt = go.transform as RectTransform;
            Canvas canvas = go.GetComponentInParent<Canvas>();
            // A non-UI object, or a RectTransform with no parent Canvas, is projected through the
            // main camera.
            if (rt == null || canvas == null) return Flat(Camera.main.WorldToScreenPoint(go.transform.position));
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            // Corners 0 and 2 are the bottom-left and top-right corners, so their mean is the
            // centre.
            Vector3 centre = (corners[0] + corners[2]) / 2f;
            // A screen-space overlay canvas already has its world corners in screen pixels. Other
            // canvases need projecting.
            return canvas.renderMode == RenderMode.ScreenSpaceOverlay ? Flat(centre) : Flat(Camera.main.WorldToScreenPoint(centre));
        }

        private static Vector3 Flat(Vector3 v)
        {
            // The z from WorldToScreenPoint is depth from the camera, so it is zeroed for pointer
            // positions.
            return new Vector3(v.x, v.y, 0f);
        }

        private static void Missing(string what, TextWriter o)
        {
            o.WriteLine("! not found: " + what);
        }

        private static double Number(string s)
        {
            // Invariant culture means the decimal point is always a dot ("0.5") whatever the
            // machine's locale; exponents are also accepted.
            return double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static string OneLine(string s)
        {
            // CR is dropped and LF becomes " | ", so "a\r\nb" gives "a | b". A null string gives
            // "".
            return (s ?? "").Replace("\r", "").Replace("\n", " | ");
        }

        /// <summary>Words of the line; a word in double quotes may hold spaces (object names such as "Main Camera").</summary>
        private static string[] Split(string line)
        {
            List<string> words = new List<string>();
            int i = 0;
            while (i < line.Length)
            {
                if (line[i] == ' ') { i++; continue; }
                // A quoted word ends at the next quote, and an unquoted one at the next space. A
                // quote with no closing quote takes the rest of the line.
                int end = line[i] == '"' ? line.IndexOf('"', i + 1) : line.IndexOf(' ', i);
                if (end < 0) end = line.Length;
                words.Add(line[i] == '"' ? line.Substring(i + 1, end - i - 1) : line.Substring(i, end - i));
                // The scan steps past the closing quote or space: `click "Main Camera"` gives
                // [click, Main Camera].
                i = end + 1;
            }
            return words.ToArray();
        }

        /// <summary>The line after its first n words, as typed (for texts with spaces).</summary>
        private static string Rest(string line, int n)
        {
            string s = line.Trim();
            for (int k = 0; k < n && s.Length > 0; k++)
            {
                // For a quoted word, end is just past its closing quote. An unclosed quote (-1 + 1
                // = 0), or a last word with no space after it, leaves an empty rest.
                int end = s[0] == '"' ? s.IndexOf('"', 1) + 1 : s.IndexOf(' ');
                // Rest("type Name hello  world", 2) gives "hello  world", keeping the inner
                // spacing.
                s = end <= 0 || end >= s.Length ? "" : s.Substring(end).TrimStart();
            }
            return s;
        }
    }
}
