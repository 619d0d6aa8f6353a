/*
 * Drives the game from text commands. Start resets the engine and the player list, lets Scenes
 * register its builders and loads MainMenu. After that, each Run line becomes frames, device
 * presses, input-action callbacks, UI clicks or a printed report. Scene builders call AddPlayer
 * while a scene is built, so players holds the objects that Send looks for handlers on and the
 * devices each one answers to. Every report and error goes to the single TextWriter given to the
 * constructor, and Show clears the sounds and pages it has printed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Plays Unity's part: loads the scenes that Scenes builds, runs the frames and turns typed
    /// commands into the players' input.
    /// </summary>
    public class Host
    {
        private readonly TextWriter output;
        /// <summary>
        /// AddPlayer fills this while a scene is built, and only Start empties it, so entries from
        /// earlier scenes remain; Send skips any whose object is null or inactive.
        /// </summary>
        private readonly List<(GameObject player, InputDevice[] devices)> players = new List<(GameObject, InputDevice[])>();

        public Host(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>Starts afresh with the first scene, MainMenu.</summary>
        public void Start()
        {
            // Register must come before LoadScene, because Register is where the MainMenu builder
            // that LoadScene asks for is added.
            Engine.Reset();
            players.Clear();
            Scenes.Register(this);
            SceneManager.LoadScene("MainMenu");
        }

        /// <summary>Called by the scene builders: the object that receives the input of these devices.</summary>
        public void AddPlayer(GameObject player, InputDevice[] devices) => players.Add((player, devices));

        /// <summary>
        /// Bad input never throws out of here: an unknown command, a wrong word count or an
        /// unparsable number each print one line, and the caller can go on with the next line.
        /// </summary>
        public void Run(string line)
        {
            // Everything from '#' on is dropped, so "wait 0.5  # settle" splits into ["wait",
            // "0.5"]; a blank or comment-only line does nothing.
            int comment = line.IndexOf('#');
            string[] words = (comment >= 0 ? line[..comment] : line).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            try
            {
                // Each case also checks its word count, so a known command with the wrong number
                // of words, such as "wait" alone, falls through to "unknown command".
                switch (words[0])
                {
                    case "wait" when words.Length == 2:
                        Wait(Number(words[1]));
                        break;
                    case "press" when words.Length == 2:
                        Press(words[1]);
                        break;
                    case "send" when words.Length >= 3:
                        Send(words);
                        break;
                    case "ui" when words.Length is 2 or 3:
                        Ui(words[1], words.Length == 3 ? words[2] : null);
                        break;
                    case "show" when words.Length == 1:
                        Show();
                        break;
                    default:
                        output.WriteLine("unknown command: " + line.Trim());
                        break;
                }
            }
            catch (FormatException)
            {
                // FormatException comes from float.Parse in Number, for example "wait soon".
                output.WriteLine("not a number in: " + line.Trim());
            }
        }

        /// <summary>
        /// Invariant culture makes the decimal point a dot whatever the machine's locale.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        public void Wait(float seconds)
        {
            // Sixty frames to the second: 0.5 runs 30 frames and 1.25 runs 75; values under 1/120
            // s, and negative ones, round to no frames.
            for (int i = 0; i < (int)Math.Round(seconds * 60); i++) Engine.RunFrame();
        }

        private InputDevice Device(string name)
        {
            // Recognised words are "keyboard", "mouse" and "pad1" to "pad8"; any other word,
            // including "pad0" or "pad9", prints a message and gives null.
            if (name == "keyboard") return Keyboard.current;
            if (name == "mouse") return Mouse.current;
            // For "pad3", gamepads are added until three exist and Gamepad.all[2] is returned, so
            // a pad is created the first time it is named.
            if (name.StartsWith("pad") && int.TryParse(name[3..], out int number) && number >= 1 && number <= 8)
            {
                while (Gamepad.all.Count < number) InputSystem.AddDevice<Gamepad>();
                return Gamepad.all[number - 1];
            }
            output.WriteLine("unknown device: " + name);
            return null;
        }

        private void Press(string deviceName)
        {
            InputDevice device = Device(deviceName);
            // A keyboard gets its any-key control pressed and a gamepad its south button; the
            // mouse has neither, so it is reported and nothing runs.
            if (device is Keyboard keyboard) keyboard.anyKey.Press();
            else if (device is Gamepad gamepad) gamepad.buttonSouth.Press();
            else if (device != null)
            {
                output.WriteLine("nothing to press on " + deviceName);
                return;
            }
            else return;
            // A single frame runs only after a successful press. A null device returns without it,
            // since Device has already printed why.
            Engine.RunFrame();
        }

        private void Send(string[] words)
        {
            // Example: "send pad1 Move 0 1 hold" gives device pad1, action Move and rest ["0",
            // "1", "hold"]. "hold" is taken off as the mode, and the two numbers become Vector2(0,
            // 1).
            InputDevice device = Device(words[1]);
            if (device == null) return;
            string action = words[2];
            List<string> rest = words.Skip(3).ToList();
            // Only the last word can be a mode, so "hold 0 1" leaves three value words and prints
            // the usage line.
            string mode = rest.LastOrDefault() is "hold" or "release" ? rest.Last() : null;
            if (mode != null) rest.RemoveAt(rest.Count - 1);
            object value = null;
            // Exactly zero or two value words are accepted. With none, the callbacks carry a null
            // value.
            if (rest.Count == 2) value = new Vector2(Number(rest[0]), Number(rest[1]));
            else if (rest.Count != 0)
            {
                output.WriteLine("send takes DEVICE ACTION [X Y] [hold|release]");
                return;
            }
            // A mouse value moves the pointer before any handler is called.
            if (device is Mouse mouse && value is Vector2 point) mouse.position.Set(point);

            // The first added player that is alive, active and bound to this device gets the
            // input. If two players share a device, only the earlier one does.
            GameObject player = players.Where(p => p.player != null && p.player.activeInHierarchy && p.devices.Contains(device)).Select(p => p.player).FirstOrDefault();
            // Action "Move" looks for a public OnMove(InputAction.CallbackContext) on every
            // MonoBehaviour of the player and its children.
            List<(Component, MethodInfo)> handlers = player == null ? new List<(Component, MethodInfo)>() : Handlers(player, "On" + action);
            if (handlers.Count == 0)
            {
                output.WriteLine(player == null ? "no player holds " + words[1] : "nothing takes " + action);
                return;
            }

            // A pointer stays where it was moved, so only a release cancels a mouse value.
            var phases = mode == "hold" || (mode == null && device is Mouse && value != null)
                ? new[] { InputActionPhase.Started, InputActionPhase.Performed }
                : mode == "release" ? new[] { InputActionPhase.Canceled }
                : new[] { InputActionPhase.Started, InputActionPhase.Performed, InputActionPhase.Canceled };
            // Each phase reaches every handler before the next phase starts. With no mode, a key
            // gets Started, Performed and Canceled as a full press and release; "hold" stops after
            // Performed, so a later "release" can send Canceled alone.
            foreach (InputActionPhase phase in phases)
            {
                var context = new InputAction.CallbackContext(phase, device, value);
                foreach ((Component component, MethodInfo method) in handlers)
                {
                    // The active check is repeated for each phase and handler, so a handler that
                    // deactivates an object stops further calls to it in the same send.
                    if (component != null && component.gameObject.activeInHierarchy) Call(method, component, context);
                }
            }
        }

        private static List<(Component, MethodInfo)> Handlers(GameObject player, string methodName)
        {
            // Pairs each component with its method of that name taking exactly one
            // CallbackContext, and drops components that lack one.
            return player.GetComponentsInChildren<MonoBehaviour>()
                .Select(c => ((Component)c, c.GetType().GetMethod(methodName, new[] { typeof(InputAction.CallbackContext) })))
                .Where(h => h.Item2 != null).ToList();
        }

        private static void Call(MethodInfo method, object target, params object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper and rethrows the handler's own exception with its
                // stack trace, so Run and the caller see it as if it were thrown directly.
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        private void Ui(string name, string value)
        {
            GameObject target = GameObject.Find(name);
            // "ui StartButton" clicks a button and "ui ChessClockSlider 20" sets a slider. A
            // button takes no value and a slider needs one, so "ui StartButton 3" falls through to
            // the error line.
            if (target?.GetComponent<Button>() is Button button && value == null)
            {
                // A button that is not interactable, such as SwitchColorButton as Scenes builds
                // it, is reported instead of clicked.
                if (button.interactable) button.onClick.Invoke();
                else output.WriteLine(name + " is not interactable");
            }
            else if (target?.GetComponent<Slider>() is Slider slider && value != null)
            {
                // A bad number throws FormatException here, which Run reports.
                slider.value = Number(value);
            }
            else
            {
                output.WriteLine("no active " + (value == null ? "button " : "slider ") + name);
            }
        }

        public void Show()
        {
            output.WriteLine("scene: " + SceneManager.GetActiveScene().name);
            foreach (TMP_Text text in Engine.ActiveObjects().Select(go => go.GetComponent<TMP_Text>()))
            {
                if (text != null && text.enabled && text.text != "") output.WriteLine("  " + text.gameObject.name + ": " + text.text);
            }
            // EventSystem.current is null when the scene has none, and the ?. then skips the
            // selected line.
            GameObject selected = EventSystem.current?.currentSelectedGameObject;
            if (selected != null) output.WriteLine("selected: " + selected.name);
            if (AudioSource.Played.Count > 0) output.WriteLine("sounds: " + string.Join(", ", AudioSource.Played));
            if (Application.OpenedUrls.Count > 0) output.WriteLine("pages: " + string.Join(", ", Application.OpenedUrls));
            // Both lists are cleared even when nothing was printed, so each Show lists only what
            // happened since the previous one.
            AudioSource.Played.Clear();
            Application.OpenedUrls.Clear();
            // A gamepad counts as rumbling while either of its motors is above zero.
            List<Gamepad> rumbling = Gamepad.all.Where(g => g.LowFrequencyMotor > 0 || g.HighFrequencyMotor > 0).ToList();
            if (rumbling.Count > 0) output.WriteLine("rumbling: " + string.Join(", ", rumbling));
            ShowSprites();
        }

        /// <summary>One cell per world unit, the frontmost sprite's name; a faint one is marked with ~.</summary>
        private void ShowSprites()
        {
            var front = new Dictionary<(int x, int y), SpriteRenderer>();
            foreach (SpriteRenderer renderer in Engine.ActiveObjects().SelectMany(go => go.GetComponents<SpriteRenderer>()))
            {
                // Disabled renderers and those without a sprite never take a cell.
                if (!renderer.enabled || renderer.sprite == null) continue;
                Vector3 position = renderer.transform.position;
                // Cells are floored positions: a sprite at (-3.5, 2.9) falls in cell (-4, 2), and
                // one at (0.99, -0.01) falls in (0, -1).
                var cell = (Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y));
                // On a full tie, InFront returns false, so the renderer met first keeps the cell.
                if (!front.TryGetValue(cell, out SpriteRenderer other) || InFront(renderer, other)) front[cell] = renderer;
            }
            if (front.Count == 0) return;

            // The grid spans the occupied cells, clipped to x from -12 to 12 and y from -8 to 8.
            int minX = Math.Max(-12, front.Keys.Min(c => c.x)), maxX = Math.Min(12, front.Keys.Max(c => c.x));
            int minY = Math.Max(-8, front.Keys.Min(c => c.y)), maxY = Math.Min(8, front.Keys.Max(c => c.y));
            output.WriteLine("sprites (x of each cell's left edge above, y of its bottom edge on the left):");
            // Columns are four characters wide, so a name of up to three characters stays aligned:
            // "wK" prints as "  wK" and a faint one as " ~wK".
            output.WriteLine("    " + string.Concat(Enumerable.Range(minX, maxX - minX + 1).Select(x => x.ToString().PadLeft(4))));
            // Rows run from maxY down, so a higher y is printed higher up.
            for (int y = maxY; y >= minY; y--)
            {
                string row = y.ToString().PadLeft(4);
                for (int x = minX; x <= maxX; x++)
                {
                    string cell = ".";
                    // An alpha below 0.5 counts as faint and gets the ~ prefix.
                    if (front.TryGetValue((x, y), out SpriteRenderer renderer)) cell = (renderer.color.a < 0.5f ? "~" : "") + renderer.sprite.name;
                    row += cell.PadLeft(4);
                }
                output.WriteLine(row);
            }
        }

        /// <summary>
        /// Returns true when a sorts over b. The higher sorting layer value wins first, then the
        /// higher sortingOrder, then the smaller z. If all three are equal it returns false.
        /// </summary>
        private static bool InFront(SpriteRenderer a, SpriteRenderer b)
        {
            int layerA = SortingLayer.GetLayerValueFromName(a.sortingLayerName), layerB = SortingLayer.GetLayerValueFromName(b.sortingLayerName);
            if (layerA != layerB) return layerA > layerB;
            if (a.sortingOrder != b.sortingOrder) return a.sortingOrder > b.sortingOrder;
            return a.transform.position.z < b.transform.position.z;
        }
    }
}
