// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUIStyle, GUIStyleState, GUISkin, GUIContent,
// GUIUtility, Event): only the members ChestFinder uses. Nothing is rasterised: during Repaint each
// texture or text drawn is recorded in EngineLoop.Drawn with its screen rect and colour.
namespace UnityEngine
{
    public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint, Layout, Used }
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight, LowerCenter }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill }
    public enum FocusType { Passive }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public int button { get; set; }
        // Where the mouse was on screen, in GUI pixels from the top-left corner.
        internal Vector2 screenMouse;

        /// <summary>In the space of the current GUI.matrix, as Unity gives it.</summary>
        public Vector2 mousePosition
        {
            get
            {
                var m = GUI.matrix;
                float det = m.m00 * m.m11 - m.m01 * m.m10;
                float px = screenMouse.x - m.m03, py = screenMouse.y - m.m13;
                return new Vector2((m.m11 * px - m.m01 * py) / det, (m.m00 * py - m.m10 * px) / det);
            }
        }

        public EventType GetTypeForControl(int controlID) => type;
        public void Use() => type = EventType.Used;
    }

    public static class GUIUtility
    {
        internal static int LastControlID;
        public static int hotControl { get; set; }

        /// <summary>Numbered in call order within one OnGUI call, so a control keeps its id across the events of a frame.</summary>
        public static int GetControlID(int hint, FocusType focus, Rect position) => ++LastControlID;
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor;
        internal GUIStyleState Copy() => (GUIStyleState)MemberwiseClone();
    }

    public class GUIContent
    {
        public string text;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public TextClipping clipping;
        public RectOffset padding = new RectOffset(0, 0, 0, 0), margin = new RectOffset(0, 0, 0, 0), border = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping;
            padding = other.padding; margin = other.margin; border = other.border;
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
        }

        /// <summary>Estimated with half the font size a character, as no font is rasterised.</summary>
        public Vector2 CalcSize(GUIContent content) => new Vector2(content.text.Length * fontSize * 0.5f, fontSize);

        public void Draw(Rect position, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            if (normal.background != null) GUI.Record(normal.background, position);
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle { fontSize = 13 };
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style) => Record(null, position, "\"" + text + "\"");
        public static void DrawTexture(Rect position, Texture image) => Record(image, position);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) => Record(image, position);
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) => Record(image, position);

        internal static void Record(Texture image, Rect position, string text = null)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            var min = matrix.MultiplyPoint3x4(new Vector3(position.x, position.y, 0f));
            var max = matrix.MultiplyPoint3x4(new Vector3(position.xMax, position.yMax, 0f));
            EngineLoop.Drawn.Add(new Drawn(text ?? image.name, image, new Rect(min.x, min.y, max.x - min.x, max.y - min.y), color));
        }
    }
}
