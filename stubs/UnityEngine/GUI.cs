// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine.IMGUIModule): GUI, GUIStyle,
// GUIContent, Event and their enums. Nothing is drawn; GUI.Label hands its text to EngineLoop,
// which prints the labels of a frame when they change.
namespace UnityEngine
{
    public enum EventType { Repaint, Layout }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
    }

    public sealed class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
    }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
            border = other.border;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            richText = other.richText;
            clipping = other.clipping;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset(0, 0, 0, 0);
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool richText { get; set; }
        public TextClipping clipping { get; set; }
    }

    public sealed class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
        public GUIStyle label { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static int depth { get; set; }
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        /// <summary>
        /// Position and style are ignored and only the text reaches EngineLoop, while Unity's
        /// GUI.Label draws the text inside the rectangle with that style.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => EngineLoop.AddLabel(text);
    }
}
