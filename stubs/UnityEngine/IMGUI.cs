// Stand-in for Unity's engine: immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUIContent, Event, RectOffset).
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class RectOffset
    {
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }

        public string text { get; set; } = "";
    }

    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        private static readonly GUIStyle None = new GUIStyle();
        private static readonly Regex Tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");

        public static GUIStyle none => None;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; richText = other.richText;
            wordWrap = other.wordWrap; alignment = other.alignment; clipping = other.clipping;
        }

        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor };

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }

        // One line of text: each visible character is 0.55 × the font size wide (13 when unset), the line 1.3 × tall.
        // For example, "Save" at size 13 is 4 × 13 × 0.55 = 28.6 by 16.9.
        public Vector2 CalcSize(GUIContent content)
        {
            // Font and style padding are ignored here; Unity measures the font's glyphs and adds
            // the style's padding.
            int size = fontSize > 0 ? fontSize : 13;
            return new Vector2(Visible(content?.text).Length * size * 0.55f, size * 1.3f);
        }

        // The text as shown: with rich text on, the markup tags are not drawn.
        internal string Visible(string text) => richText ? Strip(text) : text ?? "";

        internal static string Strip(string text) => Tags.Replace(text ?? "", "");
    }

    public class Event
    {
        internal Event(EventType type, Vector2 screenPoint) { this.type = type; rawType = type; _screen = screenPoint; }

        private readonly Vector2 _screen;

        public static Event current { get; internal set; }

        public EventType type { get; set; }
        public EventType rawType { get; }
        // In GUI space: the screen point through the inverse of GUI.matrix, less the open groups' offsets.
        public Vector2 mousePosition => GUI.ToGui(_screen);
        public Vector2 delta { get; internal set; }
        public int button { get; internal set; }
        public KeyCode keyCode { get; internal set; }
        public char character { get; internal set; }

        public void Use() { type = EventType.Used; }
    }

    // Groups offset and clip (nested); GUI.matrix maps GUI space to screen pixels (top-left origin).
    public static class GUI
    {
        private struct Group { public Vector2 Origin; public Rect Clip; }

        private static readonly List<Group> Groups = new();
        private static string _nextName;
        private static int _fieldIndex, _owner;
        // The focused text field: its control name, or "\0" + owner + order for an unnamed one; null for none.
        internal static string Focused;
        internal static readonly List<Drawn> Record = new();

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        // Each OnGUI call starts with no groups, the identity matrix and white, as in Unity.
        internal static void BeginCall(int owner)
        {
            Groups.Clear(); _nextName = null; _fieldIndex = 0; _owner = owner;
            matrix = Matrix4x4.identity; color = Color.white;
        }

        private static Vector2 Origin => Groups.Count == 0 ? Vector2.zero : Groups[Groups.Count - 1].Origin;

        internal static Vector2 ToGui(Vector2 screen) => (Vector2)matrix.inverse.MultiplyPoint3x4(screen) - Origin;

        private static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Mathf.Max(a.xMin, b.xMin), y0 = Mathf.Max(a.yMin, b.yMin);
            float x1 = Mathf.Min(a.xMax, b.xMax), y1 = Mathf.Min(a.yMax, b.yMax);
            return new Rect(x0, y0, Mathf.Max(0, x1 - x0), Mathf.Max(0, y1 - y0));
        }

        private static Rect Absolute(Rect r) => new Rect(r.x + Origin.x, r.y + Origin.y, r.width, r.height);

        // The mouse is on a control when it is inside the control's rect and inside every open group.
        private static bool Hit(Rect r)
        {
            var e = Event.current;
            if (e == null) return false;
            var p = e.mousePosition;
            if (!r.Contains(p)) return false;
            return Groups.Count == 0 || Groups[Groups.Count - 1].Clip.Contains(p + Origin);
        }

        // Only a Repaint draws: the rect is cut by the groups and the screen, and mapped through the matrix.
        private static void Draw(string kind, Rect r, string text, GUIStyle style, bool always = false)
        {
            var e = Event.current;
            if (e == null || e.type != EventType.Repaint) return;
            text = (style ?? GUIStyle.none).Visible(text);
            // An empty Label or Box records nothing in this stub, while Unity still draws the
            // style's background for it.
            if (text.Length == 0 && !always) return;
            var abs = Absolute(r);
            if (Groups.Count > 0) abs = Intersect(abs, Groups[Groups.Count - 1].Clip);
            if (abs.width <= 0 || abs.height <= 0) return;
            var a = matrix.MultiplyPoint3x4(new Vector3(abs.xMin, abs.yMin, 0));
            var b = matrix.MultiplyPoint3x4(new Vector3(abs.xMax, abs.yMax, 0));
            var screen = new Rect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y));
            screen = Intersect(screen, new Rect(0, 0, Screen.width, Screen.height));
            if (screen.width <= 0 || screen.height <= 0) return;
            Record.Add(new Drawn(text, screen, kind));
        }

        private static string TakeName() { var n = _nextName; _nextName = null; return string.IsNullOrEmpty(n) ? null : n; }

        public static void BeginGroup(Rect position)
        {
            var abs = Absolute(position);
            var clip = Groups.Count > 0 ? Intersect(abs, Groups[Groups.Count - 1].Clip) : abs;
            Groups.Add(new Group { Origin = abs.position, Clip = clip });
        }

        public static void EndGroup()
        {
            if (Groups.Count == 0) { System.Console.Error.WriteLine("GUI.EndGroup without a BeginGroup"); return; }
            Groups.RemoveAt(Groups.Count - 1);
        }

        public static void Label(Rect position, string text) => Draw("label", position, text, null);
        public static void Label(Rect position, string text, GUIStyle style) => Draw("label", position, text, style);
        public static void Label(Rect position, GUIContent content) => Draw("label", position, content?.text, null);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Draw("label", position, content?.text, style);

        public static void Box(Rect position, string text) => Draw("box", position, text, null);
        public static void Box(Rect position, string text, GUIStyle style) => Draw("box", position, text, style);
        public static void Box(Rect position, GUIContent content) => Draw("box", position, content?.text, null);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Draw("box", position, content?.text, style);

        public static bool Button(Rect position, string text) => Button(position, text, null);
        public static bool Button(Rect position, GUIContent content) => Button(position, content?.text, null);
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => Button(position, content?.text, style);

        // True on a MouseDown on the button; the event is used.
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            TakeName();
            Draw("button", position, text, style);
            var e = Event.current;
            // In this stub a press counts as a click; Unity's Button returns true on the MouseUp
            // that ends a press begun on the same button.
            if (e == null || e.type != EventType.MouseDown || !Hit(position)) return false;
            e.Use();
            return true;
        }

        /// <summary>
        /// These draw and record nothing in this stub, unlike Unity, which draws the texture.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }

        public static string TextField(Rect position, string text) => TextField(position, text, -1, null);
        public static string TextField(Rect position, string text, int maxLength) => TextField(position, text, maxLength, null);
        public static string TextField(Rect position, string text, GUIStyle style) => TextField(position, text, -1, style);

        // A MouseDown on the field focuses it, one elsewhere unfocuses it; while focused it takes KeyDown events:
        // a printable character is added (up to maxLength), Backspace takes the last one off.
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            string key = TakeName() ?? "\0" + _owner + ":" + _fieldIndex;
            _fieldIndex++;
            text ??= "";
            var e = Event.current;
            if (e != null && e.rawType == EventType.MouseDown)
            {
                bool hit = Hit(position);
                if (hit && e.type == EventType.MouseDown) { Focused = key; e.Use(); }
                else if (!hit && Focused == key) Focused = null;
            }
            else if (e != null && e.type == EventType.KeyDown && Focused == key)
            {
                // Only Backspace and appending at the end are handled here; Unity's text field
                // also moves a cursor with the arrow keys, deletes with Delete, and supports
                // selection and copy and paste.
                if (e.keyCode == KeyCode.Backspace)
                {
                    if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                    e.Use();
                }
                else if (e.character != 0 && !char.IsControl(e.character))
                {
                    if (maxLength < 0 || text.Length < maxLength) text += e.character;
                    e.Use();
                }
            }
            Draw("field", position, text, null, always: true);
            return text;
        }

        public static void SetNextControlName(string name) { _nextName = name; }

        public static string GetNameOfFocusedControl() => Focused == null || Focused[0] == '\0' ? "" : Focused;

        public static void FocusControl(string name) { Focused = string.IsNullOrEmpty(name) ? null : name; }
    }
}
