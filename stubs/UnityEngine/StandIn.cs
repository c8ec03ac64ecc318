// Stand-in-only engine API, not part of Unity: the frame loop, input from tests and the example, and the draw record.
// Everything here exists only because there is no real engine on this machine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // One thing the last Repaint drew: its visible text and its rect in screen pixels (top-left origin).
    public readonly record struct Drawn(string Text, Rect Rect, string Kind); // Kind: "label", "button", "box", "field"

    public static class StandIn
    {
        public static float Step = 1f / 30f;             // seconds per frame (unscaled)
        public static Vector2 Mouse;                      // screen point, top-left origin

        private static readonly List<Action> Pending = new();        // input for the next frame, in order
        private static readonly List<Event> Events = new();          // this frame's input events
        private static readonly HashSet<KeyCode> ReleaseNext = new(); // pressed keys that let go the frame after
        private static readonly HashSet<KeyCode> Quiet = new();       // of those, clicks: no MouseUp event then

        public static IReadOnlyList<Drawn> Drawn => GUI.Record;

        // Order: time, input, Start, Update, FixedUpdate + physics (not while timeScale is 0), LateUpdate,
        // OnGUI once per input event and once for Repaint, then the deferred Destroys, then the key flags clear.
        public static void Frame()
        {
            Time._unscaledDeltaTime = Step;
            Time._unscaledTime += Step;
            Time._deltaTime = Step * Time.timeScale;
            Time._time += Time._deltaTime;
            Time._frameCount++;

            foreach (var k in ReleaseNext.ToArray()) Release(k, !Quiet.Contains(k));
            ReleaseNext.Clear(); Quiet.Clear();
            var input = Pending.ToArray();
            Pending.Clear();
            foreach (var a in input) a();

            foreach (var mb in Behaviours())
                if (!mb._started) { mb._started = true; mb.Send("Start"); }
            var started = Behaviours().Where(mb => mb._started).ToList();
            foreach (var mb in started) if (Runs(mb)) mb.Send("Update");
            if (Time.timeScale > 0)
            {
                foreach (var mb in started) if (Runs(mb)) mb.Send("FixedUpdate");
                Physics.Step(Time._deltaTime);
            }
            foreach (var mb in started) if (Runs(mb)) mb.Send("LateUpdate");

            var gui = started.Where(mb => mb.Has("OnGUI")).ToList();
            var passes = Events.ToList();
            Events.Clear();
            passes.Add(new Event(EventType.Repaint, Mouse));
            foreach (var e in passes)
            {
                if (e.type == EventType.Repaint) GUI.Record.Clear();
                Event.current = e;
                foreach (var mb in gui)
                    if (Runs(mb)) { GUI.BeginCall(mb.GetInstanceID()); mb.Send("OnGUI"); }
            }
            Event.current = null;

            Object.RunDestroys();
            Input.Down.Clear();
            Input.Up.Clear();
        }

        private static List<MonoBehaviour> Behaviours() =>
            Object.Live.OfType<MonoBehaviour>().Where(Runs).ToList();

        private static bool Runs(MonoBehaviour mb) => !mb._dead && mb.isActiveAndEnabled;

        // Frames for that long, at least one.
        public static void Run(float seconds)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / Step));
            for (int i = 0; i < n; i++) Frame();
        }

        // Down in the next frame (GetKeyDown, one KeyDown event or, for a mouse button, a MouseDown), up the frame after.
        public static void Press(KeyCode k) => Pending.Add(() => { GoDown(k); ReleaseNext.Add(k); });

        public static void KeyDownHeld(KeyCode k) => Pending.Add(() => GoDown(k));
        public static void KeyUpHeld(KeyCode k) => Pending.Add(() => Release(k, true));

        // One KeyDown event per character (keyCode None) in the next frame.
        public static void Type(string text) =>
            Pending.Add(() => { foreach (char c in text ?? "") Events.Add(new Event(EventType.KeyDown, Mouse) { character = c }); });

        // MouseDown then MouseUp at that point in the next frame, each its own OnGUI pass; Mouse0 is down that frame.
        public static void ClickAt(Vector2 screen)
        {
            Mouse = screen;
            Pending.Add(() =>
            {
                if (Input.Held.Add(KeyCode.Mouse0)) Input.Down.Add(KeyCode.Mouse0);
                Events.Add(new Event(EventType.MouseDown, screen) { button = 0 });
                Events.Add(new Event(EventType.MouseUp, screen) { button = 0 });
                ReleaseNext.Add(KeyCode.Mouse0); Quiet.Add(KeyCode.Mouse0);
            });
        }

        // Clicks the centre of what the last frame drew with that text (tags stripped, trimmed): an exact match
        // first, else the first that contains it; runs one frame. False when nothing matches.
        public static bool Click(string text)
        {
            string Plain(string s) => GUIStyle.Strip(s).Trim();
            var items = GUI.Record.ToList();
            var hit = items.FirstOrDefault(d => Plain(d.Text) == text);
            if (hit.Text == null) hit = items.FirstOrDefault(d => Plain(d.Text).Contains(text));
            if (hit.Text == null) return false;
            ClickAt(hit.Rect.center);
            Frame();
            return true;
        }

        public static void Scroll(float dy) =>
            Pending.Add(() => Events.Add(new Event(EventType.ScrollWheel, Mouse) { delta = new Vector2(0, dy) }));

        // Destroys every object, clears input and focus, and puts time and the engine settings back to their start.
        public static void Reset()
        {
            foreach (var o in Object.Live.ToArray()) if (!o._dead) o.Kill();
            Object.Live.Clear(); Object.Doomed.Clear();
            Pending.Clear(); Events.Clear(); ReleaseNext.Clear(); Quiet.Clear();
            Input.Held.Clear(); Input.Down.Clear(); Input.Up.Clear();
            Mouse = Vector2.zero;
            Time._time = Time._deltaTime = Time._unscaledTime = Time._unscaledDeltaTime = 0; Time._frameCount = 0;
            Time.timeScale = 1f;
            Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
            GUI.Focused = null; GUI.Record.Clear(); GUI.BeginCall(0); Event.current = null;
            Physics.gravity = new Vector3(0, -9.81f, 0);
            Application.targetFrameRate = -1;
            QualitySettings.shadowDistance = 150f; QualitySettings.lodBias = 2f;
            Random.InitState(0);
        }

        private static void GoDown(KeyCode k)
        {
            if (Input.Held.Add(k)) Input.Down.Add(k);
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6)
                Events.Add(new Event(EventType.MouseDown, Mouse) { button = k - KeyCode.Mouse0 });
            else
                Events.Add(new Event(EventType.KeyDown, Mouse) { keyCode = k, character = CharOf(k) });
        }

        private static void Release(KeyCode k, bool withEvent)
        {
            if (!Input.Held.Remove(k)) return;
            Input.Up.Add(k);
            if (!withEvent) return;
            if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6)
                Events.Add(new Event(EventType.MouseUp, Mouse) { button = k - KeyCode.Mouse0 });
            else
                Events.Add(new Event(EventType.KeyUp, Mouse) { keyCode = k });
        }

        // The character a key types (lower case), or 0 for keys that type nothing.
        private static char CharOf(KeyCode k)
        {
            if (k >= KeyCode.A && k <= KeyCode.Z) return (char)('a' + (k - KeyCode.A));
            if (k >= KeyCode.Alpha0 && k <= KeyCode.Alpha9) return (char)('0' + (k - KeyCode.Alpha0));
            if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + (k - KeyCode.Keypad0));
            switch (k)
            {
                case KeyCode.Space: return ' ';
                case KeyCode.Quote: return '\'';
                case KeyCode.Comma: return ',';
                case KeyCode.Minus: case KeyCode.KeypadMinus: return '-';
                case KeyCode.Period: case KeyCode.KeypadPeriod: return '.';
                case KeyCode.Slash: case KeyCode.KeypadDivide: return '/';
                case KeyCode.Semicolon: return ';';
                case KeyCode.Equals: return '=';
                case KeyCode.LeftBracket: return '[';
                case KeyCode.Backslash: return '\\';
                case KeyCode.RightBracket: return ']';
                case KeyCode.BackQuote: return '`';
                case KeyCode.KeypadMultiply: return '*';
                case KeyCode.KeypadPlus: return '+';
                default: return '\0';
            }
        }
    }
}
