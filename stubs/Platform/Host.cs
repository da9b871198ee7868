// The stand-in host: plays Android's part for the app. It starts the activity marked
// MainLauncher, keeps the activity stack and lifecycle, runs the game's frames while its view is
// in front, and carries out one user command a line (see the README's command table).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace Android.App
{
    public class Host
    {
        const int DragSteps = 4;

        readonly Assembly _app;
        readonly List<Activity> _stack = new List<Activity>();
        readonly Queue<Action> _pending = new Queue<Action>();
        bool _resumed;

        public static Host Current { get; private set; }

        public AlertDialog Dialog { get; internal set; }
        public Activity Front { get { return _stack.Count > 0 ? _stack[_stack.Count - 1] : null; } }

        public Host(Assembly app)
        {
            _app = app;
            Current = this;
        }

        #region Resources

        static Type ResourceClass(string kind)
        {
            return Current._app.GetTypes().FirstOrDefault(t => t.Name == kind && t.DeclaringType != null && t.DeclaringType.Name == "Resource");
        }

        public static string ResourceName(string kind, int id)
        {
            var field = ResourceClass(kind)?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id);
            return field?.Name;
        }

        public static int ResourceId(string kind, string name)
        {
            var field = ResourceClass(kind)?.GetField(name);
            return field == null ? 0 : (int)field.GetRawConstantValue();
        }

        #endregion

        #region Lifecycle

        /// <summary>Starts the activity marked MainLauncher, as a tap on the app's icon does.</summary>
        public void Start()
        {
            var launcher = _app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            StartActivity(launcher);
        }

        internal void StartActivity(Type type)
        {
            _pending.Enqueue(() => Launch(type));
            Drain();
        }

        internal void Finish(Activity activity)
        {
            _pending.Enqueue(() => Remove(activity));
            Drain();
        }

        bool _draining;

        void Drain()
        {
            if (_draining)
            {
                return;
            }
            _draining = true;
            try
            {
                while (_pending.Count > 0)
                {
                    _pending.Dequeue()();
                }
            }
            finally
            {
                _draining = false;
            }
        }

        void PauseFront()
        {
            if (Front != null && _resumed)
            {
                _resumed = false;
                Front.PerformPause();
            }
        }

        void ResumeFront()
        {
            if (Front != null && !_resumed)
            {
                _resumed = true;
                Front.PerformResume();
            }
        }

        void Launch(Type type)
        {
            PauseFront();
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            if (Front != null && Front.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                Destroy(Front);
            }
            var existing = _stack.FirstOrDefault(a => a.GetType() == type);
            // A SingleTask activity already on the stack is reused, and every activity above it is
            // destroyed; Android would also call OnNewIntent, which this stub's Activity lacks.
            if (attribute?.LaunchMode == LaunchMode.SingleTask && existing != null)
            {
                while (Front != existing)
                {
                    Destroy(Front);
                }
            }
            else
            {
                var activity = (Activity)Activator.CreateInstance(type);
                _stack.Add(activity);
                // An open dialog is dropped when a new activity starts, so it is gone on
                // returning; on Android a dialog stays with the activity that showed it.
                Dialog = null;
                activity.PerformCreate();
                if (Front != activity)
                {
                    return;
                }
            }
            ResumeFront();
        }

        void Remove(Activity activity)
        {
            if (!_stack.Contains(activity))
            {
                return;
            }
            if (activity == Front)
            {
                PauseFront();
            }
            Destroy(activity);
            Dialog = null;
            ResumeFront();
        }

        void Destroy(Activity activity)
        {
            _stack.Remove(activity);
            activity.PerformDestroy();
        }

        /// <summary>The user leaves the app: the front activity is paused.</summary>
        public void Leave()
        {
            PauseFront();
        }

        #endregion

        #region Game frames

        /// <summary>
        /// Game frames run only inside Wait and Gesture, on the calling thread, so between commands
        /// the game stands still; on a device frames keep coming.
        /// </summary>
        Game FrontGame()
        {
            var window = Front?.ContentView?.Descendants().OfType<GameWindow>().FirstOrDefault();
            return window != null && window.Game.IsRunning ? window.Game : null;
        }

        /// <summary>Lets time pass: while the game's view is in front, its frames run.</summary>
        public void Wait(int milliseconds)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            do
            {
                var game = FrontGame();
                if (game == null)
                {
                    Thread.Sleep(Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds));
                    return;
                }
                game.Tick();
                Drain();
                Thread.Sleep(game.TargetElapsedTime);
            }
            while (DateTime.UtcNow < end);
        }

        void Gesture(params GestureSample[] gestures)
        {
            foreach (var gesture in gestures)
            {
                TouchPanel.AddGesture(gesture);
            }
            var game = FrontGame();
            if (game != null)
            {
                game.Tick();
                Drain();
            }
        }

        #endregion

        #region Commands

        View ViewByReference(string reference)
        {
            var views = Front?.ContentView?.Descendants().ToList() ?? new List<View>();
            if (reference.StartsWith("#") && int.TryParse(reference.Substring(1), out int number))
            {
                return number >= 1 && number <= views.Count ? views[number - 1] : null;
            }
            int id = ResourceId("Id", reference);
            return id == 0 ? null : views.FirstOrDefault(v => v.Id == id);
        }

        /// <summary>Carries out one command line and returns what it prints.</summary>
        public string Execute(string line)
        {
            var parts = line.Trim().Split(' ', 2);
            string command = parts[0];
            string rest = parts.Length > 1 ? parts[1] : "";
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (command)
                {
                    case "":
                        return "";
                    case "screen":
                        return Screen();
                    case "click":
                        var clicked = ViewByReference(rest.Trim());
                        if (clicked == null) return "no view " + rest + "\n";
                        clicked.PerformClick();
                        Drain();
                        return "";
                    case "type":
                        var typeParts = rest.Split(' ', 2);
                        if (ViewByReference(typeParts[0]) is not TextView edit) return "no text view " + typeParts[0] + "\n";
                        edit.Text = typeParts.Length > 1 ? typeParts[1] : "";
                        return "";
                    case "select":
                        if (ViewByReference(args[0]) is not Spinner spinner) return "no spinner " + args[0] + "\n";
                        spinner.SetSelection(int.Parse(args[1]));
                        Drain();
                        return "";
                    case "dialog":
                        if (Dialog == null || !Dialog.Press(rest.Trim())) return "no dialog button " + rest + "\n";
                        Drain();
                        return "";
                    case "tap":
                        Gesture(new GestureSample(GestureType.Tap, new Vector2(Number(args[0]), Number(args[1])), Vector2.Zero));
                        return "";
                    case "drag":
                        var start = new Vector2(Number(args[0]), Number(args[1]));
                        var delta = new Vector2(Number(args[2]), Number(args[3]));
                        // As on a device, the first drag event is where the finger went down;
                        // the movement follows in a few steps along the path to its end.
                        var step = new Vector2(delta.X / DragSteps, delta.Y / DragSteps);
                        var drag = new List<GestureSample> { new GestureSample(GestureType.FreeDrag, start, Vector2.Zero) };
                        for (int i = 1; i <= DragSteps; i++)
                        {
                            drag.Add(new GestureSample(GestureType.FreeDrag, new Vector2(start.X + step.X * i, start.Y + step.Y * i), step));
                        }
                        drag.Add(new GestureSample(GestureType.DragComplete, start + delta, Vector2.Zero));
                        Gesture(drag.ToArray());
                        return "";
                    case "wait":
                        Wait(int.Parse(args[0]));
                        return "";
                    case "back":
                        if (Dialog != null) { Dialog = null; return ""; }
                        // Finishing the last activity leaves an empty stack, and screen then
                        // prints "no activity"; Android would return to the home screen.
                        if (Front != null) Finish(Front);
                        return "";
                    default:
                        return "unknown command " + command + "\n";
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
            {
                return "bad arguments for " + command + "\n";
            }
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        public string Screen()
        {
            var output = new StringBuilder();
            if (Front == null)
            {
                return "no activity\n";
            }
            output.AppendLine("screen " + Front.GetType().Name);
            int number = 0;
            foreach (var view in Front.ContentView?.Descendants() ?? Enumerable.Empty<View>())
            {
                number++;
                output.Append("#" + number + " " + view.GetType().Name);
                string id = view.Id == 0 ? null : ResourceName("Id", view.Id);
                if (id != null) output.Append(" " + id);
                if (view is TextView text && text.Text.Length > 0) output.Append(" \"" + text.Text.Replace("\n", "\\n") + "\"");
                if (view is Spinner spinner) output.Append(" [" + spinner.SelectedItem + "]");
                output.AppendLine();
                if (view is GameWindow window)
                {
                    foreach (var record in window.Game.GraphicsDevice.LastFrame)
                    {
                        output.AppendLine(string.Format(CultureInfo.InvariantCulture, "  {0} \"{1}\" at {2:0},{3:0}{4}",
                            record.Text != null ? "text" : "texture", record.Text ?? record.Texture, record.Position.X, record.Position.Y,
                            record.Color == Color.White ? "" : string.Format(" color {0:X2}{1:X2}{2:X2}", record.Color.R, record.Color.G, record.Color.B)));
                    }
                }
            }
            if (Dialog != null)
            {
                output.AppendLine("dialog \"" + Dialog.Title + "\": " + Dialog.Message + " " + string.Join(" ", Dialog.Buttons.Select(b => "[" + b.Key + "]")));
            }
            return output.ToString();
        }

        /// <summary>Starts the app and reads commands until quit or the end of input; then the
        /// front activity is paused, as when the user leaves the app.</summary>
        public void Run(TextReader input, TextWriter output)
        {
            Start();
            string line;
            while ((line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                output.Write(Execute(line));
                output.Flush();
            }
            // Leaving only pauses the front activity; nothing is destroyed, and the stop step that
            // Android runs after a pause has no counterpart here.
            Leave();
        }

        #endregion
    }
}
