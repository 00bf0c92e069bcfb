// Stand-in for Unity's immediate-mode GUI (IMGUI: GUI, GUIStyle, GUISkin, GUIContent, Event). It is
// the renderer and draws no pixels here: during a Repaint event each Label, Button and TextField
// records what it drew in GUI.Drawn, which the host reads and clears; that list is the screen.
// Buttons answer a MouseDown inside their rect, and text fields a KeyDown inside theirs.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum EventType { MouseDown, KeyDown, Repaint, Used }

    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public char character { get; set; }

        public void Use()
        {
            type = EventType.Used;
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public static readonly GUIStyle none = new GUIStyle();

        public GUIStyle()
        {
            normal = new GUIStyleState();
            hover = new GUIStyleState();
            active = new GUIStyleState();
            onNormal = new GUIStyleState();
            onHover = new GUIStyleState();
            onActive = new GUIStyleState();
        }

        public GUIStyle(GUIStyle other) : this()
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            richText = other.richText;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
            normal.textColor = other.normal.textColor;
            hover.textColor = other.hover.textColor;
            active.textColor = other.active.textColor;
            onNormal.textColor = other.onNormal.textColor;
            onHover.textColor = other.onHover.textColor;
            onActive.textColor = other.onActive.textColor;
        }

        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }
        public GUIStyleState normal { get; private set; }
        public GUIStyleState hover { get; private set; }
        public GUIStyleState active { get; private set; }
        public GUIStyleState onNormal { get; private set; }
        public GUIStyleState onHover { get; private set; }
        public GUIStyleState onActive { get; private set; }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle textField = new GUIStyle();
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();

        public string text = "";
    }

    /// <summary>One control drawn in a Repaint frame: "label", "button" or "field".</summary>
    public struct DrawnControl
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public Color Color;
    }

    public static class GUI
    {
        public static Color color = Color.white;
        public static GUISkin skin = new GUISkin();

        /// <summary>What the Repaint frames drew since the host last cleared it.</summary>
        public static readonly List<DrawnControl> Drawn = new List<DrawnControl>();

        public static void DrawTexture(Rect position, Texture2D image)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Record("label", position, text, style);
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Record("button", position, content.text, style);
            Event e = Event.current;
            return e.type == EventType.MouseDown && position.Contains(e.mousePosition);
        }

        /// <summary>A KeyDown inside the field appends its character, or takes the last one off for '\b'.</summary>
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            Record("field", position, text, style);
            Event e = Event.current;
            if (e.type != EventType.KeyDown || !position.Contains(e.mousePosition)) return text;
            e.Use();
            if (e.character != '\b') return text + e.character;
            return text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            return scrollPosition;
        }

        public static void EndScrollView()
        {
        }

        private static void Record(string kind, Rect position, string text, GUIStyle style)
        {
            if (Event.current.type == EventType.Repaint)
                Drawn.Add(new DrawnControl { Kind = kind, Rect = position, Text = text, Color = style.normal.textColor });
        }
    }
}
