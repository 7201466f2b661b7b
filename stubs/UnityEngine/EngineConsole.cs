// Stand-in for the engine's input and screen: one command a line, run between frames.
//   screen               prints each active text, input field, button (on/off), slider and OnGUI item
//   click NAME           presses a Button (if interactable) or calls IPointerClickHandler
//   type NAME TEXT       fills an input field
//   set NAME VALUE       moves a slider
//   drag NAME TARGET     presses on NAME, moves over a few frames to TARGET's position and releases
//   gui LABEL            presses an OnGUI button
//   wait SECONDS         holds the next commands
//   quit
// Repeated names are told apart as NAME#i, in hierarchy order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public class EngineConsole
    {
        readonly BlockingCollection<string> lines = new BlockingCollection<string>();
        readonly TextWriter output;
        float holdUntil;
        Drag drag;
        bool inputEnded;

        public bool Quit { get; private set; }

        public EngineConsole(TextReader input, TextWriter output = null)
        {
            this.output = output ?? Console.Out;
            if (input != null)
            {
                Thread reader = new Thread(() =>
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                    inputEnded = true;
                });
                reader.IsBackground = true;
                reader.Start();
            }
        }

        /// <summary>
        /// True when no command is waiting, holding or under way.
        /// </summary>
        public bool Idle => drag == null && lines.Count == 0 && Time.time >= holdUntil;

        /// <summary>
        /// Adds a command line, as if it were typed.
        /// </summary>
        public void Enqueue(string line)
        {
            lines.Add(line);
        }

        /// <summary>
        /// Runs the command that is due in this frame, one a frame as a person would.
        /// </summary>
        public void RunPending()
        {
            while (!Quit)
            {
                if (drag != null)
                {
                    drag = drag.Next() ? drag : null;
                    return;
                }
                if (Time.time < holdUntil)
                {
                    return;
                }
                if (!lines.TryTake(out string line))
                {
                    Quit = inputEnded && lines.Count == 0;
                    return;
                }
                Execute(line);
                if (!line.StartsWith("wait"))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Runs one command line now.
        /// </summary>
        public void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            List<string> args = Split(rest);
            try
            {
                switch (verb)
                {
                    case "screen":
                        output.Write(Screen());
                        output.Flush();
                        break;
                    case "click":
                        Click(Unquote(rest));
                        break;
                    case "type":
                        // The text goes straight into the field, so no value-changed or end-edit
                        // event runs, as one would when typing into TextMeshPro's field.
                        FindNamed(args[0]).GetComponent<TMP_InputField>().text = string.Join(" ", args.Skip(1));
                        break;
                    case "set":
                        FindNamed(args[0]).GetComponent<Slider>().value = float.Parse(args[1], CultureInfo.InvariantCulture);
                        break;
                    case "drag":
                        drag = new Drag(FindNamed(args[0]), FindNamed(args[1]).transform.position);
                        break;
                    case "gui":
                        GUILayout.Press(Unquote(rest));
                        break;
                    case "wait":
                        holdUntil = Time.time + float.Parse(rest, CultureInfo.InvariantCulture);
                        break;
                    case "quit":
                        Quit = true;
                        break;
                    default:
                        Debug.LogError($"Unknown command: {line}");
                        break;
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"{line}: {e}");
            }
        }

        static string Unquote(string s)
        {
            return s.Length > 1 && s.StartsWith("\"") && s.EndsWith("\"") ? s.Substring(1, s.Length - 2) : s;
        }

        static List<string> Split(string s)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char c in s)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ' ' && !quoted)
                {
                    if (current.Length > 0)
                    {
                        parts.Add(current.ToString());
                        current.Clear();
                    }
                }
                else
                {
                    current.Append(c);
                }
            }
            if (current.Length > 0)
            {
                parts.Add(current.ToString());
            }
            return parts;
        }

        /// <summary>
        /// Every active object with its console name, NAME or NAME#i when the name repeats.
        /// </summary>
        static List<(string, GameObject)> Named()
        {
            List<GameObject> all = EngineLoop.AllActive().Where(g => g.activeInHierarchy).ToList();
            Dictionary<string, int> counts = all.GroupBy(g => g.name).ToDictionary(g => g.Key, g => g.Count());
            Dictionary<string, int> seen = new Dictionary<string, int>();
            List<(string, GameObject)> named = new List<(string, GameObject)>();
            foreach (GameObject g in all)
            {
                seen.TryGetValue(g.name, out int i);
                seen[g.name] = i + 1;
                named.Add((counts[g.name] > 1 ? $"{g.name}#{i}" : g.name, g));
            }
            return named;
        }

        public static GameObject FindNamed(string name)
        {
            foreach ((string n, GameObject g) in Named())
            {
                if (n == name)
                {
                    return g;
                }
            }
            throw new ArgumentException($"no active object named {name}");
        }

        public static void Click(string name)
        {
            GameObject target = FindNamed(name);
            Button button = target.GetComponent<Button>();
            if (button != null)
            {
                if (button.interactable && button.enabled)
                {
                    button.onClick.Invoke();
                }
                else
                {
                    Debug.Log($"{name} is not interactable");
                }
                return;
            }
            // Only the click is sent, and only to the object itself. Unity's input module first
            // sends pointer down and up, and it looks for the click handler up the parent chain.
            ExecuteEvents.Execute(target, new PointerEventData(EventSystem.current) { position = target.transform.position }, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// What the screen shows now, one item a line.
        /// </summary>
        public static string Screen()
        {
            StringBuilder s = new StringBuilder();
            foreach ((string n, GameObject g) in Named())
            {
                foreach (Component c in g.GetComponents<Component>())
                {
                    switch (c)
                    {
                        case TMP_Text t:
                            s.AppendLine($"{n}: {t.text}");
                            break;
                        case TMP_InputField f:
                            s.AppendLine($"{n} [input]: {f.text}");
                            break;
                        case Button b:
                            s.AppendLine($"{n} [button {(b.interactable ? "on" : "off")}]");
                            break;
                        case Slider sl:
                            s.AppendLine($"{n} [slider]: {sl.value.ToString("0.00", CultureInfo.InvariantCulture)}");
                            break;
                    }
                }
            }
            foreach (string item in GUILayout.Items)
            {
                s.AppendLine(item);
            }
            return s.ToString();
        }

        /// <summary>
        /// A press on an object, a move over a few frames to a target, and a release: UI drag
        /// handlers, or OnMouseDown/Drag/Up on an object with a collider.
        /// </summary>
        public class Drag
        {
            const int Frames = 6;
            readonly GameObject target;
            readonly Vector3 from;
            readonly Vector3 to;
            readonly bool mouse;
            int frame;

            public Drag(GameObject target, Vector3 to)
            {
                this.target = target;
                this.to = to;
                from = target.transform.position;
                // Mouse messages go to any object that has a collider, with no raycast to check
                // that the pointer is over it, as Unity requires.
                mouse = target.GetComponent<Collider>() != null;
            }

            void SendMouse(string message)
            {
                foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
                {
                    EngineLoop.Call(b, message);
                }
            }

            PointerEventData At(Vector3 p)
            {
                Input.mousePosition = p;
                return new PointerEventData(EventSystem.current) { position = p };
            }

            /// <summary>
            /// Does this frame's part; false once released.
            /// </summary>
            public bool Next()
            {
                Vector3 p = Vector3.Lerp(from, to, frame / (float)Frames);
                if (frame == 0)
                {
                    PointerEventData e = At(p);
                    if (mouse)
                    {
                        SendMouse("OnMouseDown");
                    }
                    ExecuteEvents.Execute(target, e, ExecuteEvents.pointerDownHandler);
                    // The drag begins on the press frame with no movement, whereas Unity begins it
                    // only once the pointer moves past the drag threshold.
                    ExecuteEvents.Execute(target, e, ExecuteEvents.beginDragHandler);
                }
                else if (frame <= Frames)
                {
                    PointerEventData e = At(p);
                    if (mouse)
                    {
                        SendMouse("OnMouseDrag");
                    }
                    ExecuteEvents.Execute(target, e, ExecuteEvents.dragHandler);
                }
                else
                {
                    PointerEventData e = At(to);
                    // Release sends end-drag before pointer-up and sends no drop event to whatever
                    // lies at the target. Unity's input module sends pointer-up, then drop, then
                    // end-drag.
                    ExecuteEvents.Execute(target, e, ExecuteEvents.endDragHandler);
                    ExecuteEvents.Execute(target, e, ExecuteEvents.pointerUpHandler);
                    if (mouse)
                    {
                        SendMouse("OnMouseUp");
                    }
                    return false;
                }
                frame++;
                return true;
            }
        }
    }
}
