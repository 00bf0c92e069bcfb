using UnityEngine;

namespace BifrostGateway
{
    /// <summary>
    /// Themed UI for the gateway panel, drawn with immediate-mode IMGUI.
    /// A 1x1 texture with <c>filterMode = Point</c> and a filled <c>GUI.DrawTexture</c> is a stable
    /// solid pixel that does not depend on the host build's <c>GUI.skin</c>.
    /// </summary>
    internal static class GatewayTheme
    {
        /// <summary>Dimmed full-screen backdrop behind the window.</summary>
        internal static readonly Color Backdrop = new Color(0f, 0f, 0f, 0.76f);

        /// <summary>Window background.</summary>
        internal static readonly Color WindowBg = new Color(0.08f, 0.10f, 0.14f, 0.98f);

        /// <summary>Gold accent, used for the outer window frame.</summary>
        internal static readonly Color WindowBorder = new Color(0.74f, 0.58f, 0.28f, 1f);

        /// <summary>Thin inner frame line that gives the gold border a double rule.</summary>
        internal static readonly Color WindowBorderInner = new Color(0.18f, 0.23f, 0.32f, 0.85f);

        /// <summary>Card background.</summary>
        internal static readonly Color CardBg = new Color(0.09f, 0.11f, 0.16f, 0.96f);
        /// <summary>
        /// Fill used instead of CardBg while the mouse is over an enabled card.
        /// </summary>
        internal static readonly Color CardBgHover = new Color(0.14f, 0.17f, 0.24f, 0.98f);
        internal static readonly Color CardBorder = new Color(0.22f, 0.28f, 0.38f, 0.85f);

        /// <summary>Card border while the mouse is over the card.</summary>
        internal static readonly Color CardBorderHover = new Color(0.74f, 0.58f, 0.28f, 1f);

        /// <summary>
        /// Defined for the panel's header and field areas; nothing in this class reads them.
        /// </summary>
        internal static readonly Color HeaderBg = new Color(0.12f, 0.16f, 0.22f, 1f);
        internal static readonly Color FieldBg = new Color(0.05f, 0.06f, 0.09f, 0.95f);

        /// <summary>
        /// Text colours are passed straight to Text(), so each distinct colour becomes its own
        /// cached style.
        /// </summary>
        internal static readonly Color GoldText = new Color(1.0f, 0.84f, 0.38f, 1f);
        internal static readonly Color WhiteText = new Color(0.92f, 0.95f, 0.98f, 1f);
        internal static readonly Color MutedText = new Color(0.60f, 0.66f, 0.75f, 1f);
        internal static readonly Color CyanText = new Color(0.40f, 0.80f, 1.0f, 1f);
        internal static readonly Color GreenText = new Color(0.38f, 0.88f, 0.48f, 1f);
        internal static readonly Color AmberText = new Color(0.95f, 0.70f, 0.28f, 1f);
        internal static readonly Color RedText = new Color(0.95f, 0.38f, 0.38f, 1f);

        /// <summary>
        /// Created lazily on first use and kept for the whole session; HideAndDontSave keeps it
        /// alive across scene loads.
        /// </summary>
        private static Texture2D s_white;

        /// <summary>A single white pixel; tinted with <c>GUI.color</c> when drawn as a flat fill.</summary>
        internal static Texture2D White
        {
            get
            {
                // Unity's overloaded null check also catches a texture that was destroyed, so it
                // is rebuilt rather than drawn as a dead object.
                if (s_white == null)
                {
                    s_white = new Texture2D(1, 1, TextureFormat.RGBA32, false)
                    {
                        name = "BifrostGateway.White",
                        hideFlags = HideFlags.HideAndDontSave,
                        filterMode = FilterMode.Point,
                        wrapMode = TextureWrapMode.Clamp
                    };
                    // Apply uploads the pixel to the GPU; without it the texture would draw with
                    // its initial contents.
                    s_white.SetPixel(0, 0, Color.white);
                    s_white.Apply();
                }

                return s_white;
            }
        }

        internal static void DrawRect(Rect rect, Color color)
        {
            // A zero or negative size draws nothing, so the call returns before touching
            // GUI.color.
            if (rect.width <= 0f || rect.height <= 0f)
            {
                return;
            }

            // GUI.color is global state that tints everything drawn after it, so it is restored to
            // keep the tint from leaking.
            Color previous = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, White);
            GUI.color = previous;
        }

        /// <summary>
        /// Outline drawn as four edge strips.
        /// </summary>
        internal static void DrawBorder(Rect rect, Color color, float thickness)
        {
            if (rect.width <= 0f || rect.height <= 0f || thickness <= 0f)
            {
                return;
            }

            // The horizontal strips span the full width, and the vertical strips overlap them at
            // the corners, so each corner is filled exactly once per colour.
            DrawRect(new Rect(rect.x, rect.y, rect.width, thickness), color);
            DrawRect(new Rect(rect.x, rect.yMax - thickness, rect.width, thickness), color);
            DrawRect(new Rect(rect.x, rect.y, thickness, rect.height), color);
            DrawRect(new Rect(rect.xMax - thickness, rect.y, thickness, rect.height), color);
        }

        /// <summary>
        /// Fills the window background and draws the double rule of the gold border: an outer
        /// <see cref="WindowBorder"/> rim and a thin dark <see cref="WindowBorderInner"/> line four pixels in.
        /// </summary>
        internal static void DrawFrame(Rect rect)
        {
            // Order matters: background first, then the borders on top of it.
            DrawRect(rect, WindowBg);
            DrawBorder(rect, WindowBorder, 2f);
            // For rects smaller than 8 pixels the inset size goes non-positive and DrawBorder
            // skips the inner line.
            DrawBorder(
                new Rect(rect.x + 4f, rect.y + 4f, rect.width - 8f, rect.height - 8f),
                WindowBorderInner,
                1f);
        }

        /// <summary>
        /// Draws a clickable card. Returns true when activated. No <c>GUI.Button</c> skin background
        /// is used, so the host skin cannot repaint the card.
        /// </summary>
        internal static bool Button(Rect rect, string label, bool enabled, Color textColor,
            int fontSize = 15)
        {
            if (!enabled)
            {
                // A disabled card is drawn at reduced alpha (0.5 fill, 0.4 border and text) and
                // has no hit area, so it can never report a click.
                DrawRect(rect, new Color(CardBg.r, CardBg.g, CardBg.b, 0.5f));
                DrawBorder(rect, new Color(CardBorder.r, CardBorder.g, CardBorder.b, 0.4f), 1f);
                Label(rect, label, fontSize, true, TextAnchor.MiddleCenter,
                    new Color(textColor.r, textColor.g, textColor.b, 0.4f));
                return false;
            }

            // Hover is worked out by hand because GUIStyle.none has no hover state that could tint
            // the card.
            bool hovered = rect.Contains(Event.current.mousePosition);
            DrawRect(rect, hovered ? CardBgHover : CardBg);
            DrawBorder(rect, hovered ? CardBorderHover : CardBorder, 1f);

            // The invisible button over the card keeps Unity's own hover and click detection.
            bool pressed = GUI.Button(rect, GUIContent.none, GUIStyle.none);
            if (pressed)
            {
                // Consuming the event keeps controls drawn later in the same frame from also
                // reacting to this click.
                Event.current.Use();
            }

            // The label goes after the invisible button so it is drawn over the card.
            GUI.Label(rect, label, Text(fontSize, true, TextAnchor.MiddleCenter, textColor));
            return pressed;
        }

        internal static void Label(
            Rect rect,
            string text,
            int fontSize,
            bool bold,
            TextAnchor anchor,
            Color color)
        {
            // Null text is replaced by an empty string so GUI.Label gets a real string.
            GUI.Label(rect, text ?? "", Text(fontSize, bold, anchor, color));
        }

        /// <summary>Label that interprets <c>&lt;color=#RRGGBB&gt;</c> and <c>&lt;size&gt;</c> markup.</summary>
        internal static void RichLabel(Rect rect, string richText, int fontSize, bool bold,
            TextAnchor anchor)
        {
            // The style colour is white so that inline color tags set the visible colours;
            // unmarked text shows white.
            GUI.Label(rect, richText, Text(fontSize, bold, anchor, Color.white));
        }

        /// <summary>
        /// Themed single-line text field, styled from the live <c>GUI.skin.textField</c>.
        /// </summary>
        internal static string TextField(Rect rect, string value, int fontSize)
        {
            // Forced to white so a tint left by a caller does not colour the field; it is restored
            // afterwards.
            Color previous = GUI.color;
            GUI.color = Color.white;
            string result = GUI.TextField(rect, value ?? "", Field(fontSize));
            GUI.color = previous;
            return result;
        }

        private static readonly System.Collections.Generic.Dictionary<string, GUIStyle> TextStyles =
            new System.Collections.Generic.Dictionary<string, GUIStyle>();
        private static readonly System.Collections.Generic.Dictionary<string, GUIStyle> FieldStyles =
            new System.Collections.Generic.Dictionary<string, GUIStyle>();

        /// <summary>
        /// Styles are built from the live <c>GUI.skin.label</c>, then the colours and sizes are set
        /// on every state, then the result is cached per combination.
        /// </summary>
        private static GUIStyle Text(int fontSize, bool bold, TextAnchor anchor, Color color)
        {
            // The key holds every setting the style depends on, alpha included, so 0.4-alpha
            // disabled text gets its own style and not the opaque one.
            string key = fontSize + "|" + (bold ? "b" : "n") + "|" + anchor + "|" + Hex(color) + "|" + color.a;
            GUIStyle cached;
            if (TextStyles.TryGetValue(key, out cached))
            {
                return cached;
            }

            // Cloning GUI.skin.label keeps the host font, and the cache keeps the allocation to
            // once per combination.
            GUIStyle style = new GUIStyle(GUI.skin.label)
            {
                fontSize = fontSize,
                fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
                alignment = anchor,
                richText = true,
                wordWrap = false,
                clipping = TextClipping.Clip
            };
            // Every state gets the same colour so hover or press never changes the text colour.
            style.normal.textColor = color;
            style.hover.textColor = color;
            style.active.textColor = color;
            style.onNormal.textColor = color;
            style.onHover.textColor = color;
            style.onActive.textColor = color;

            TextStyles[key] = style;
            return style;
        }

        private static GUIStyle Field(int fontSize)
        {
            string key = fontSize.ToString();
            GUIStyle cached;
            if (FieldStyles.TryGetValue(key, out cached))
            {
                return cached;
            }

            // Rich text is turned off so whatever the user types is shown as plain characters.
            GUIStyle style = new GUIStyle(GUI.skin.textField)
            {
                fontSize = fontSize,
                alignment = TextAnchor.MiddleLeft,
                richText = false
            };

            FieldStyles[key] = style;
            return style;
        }

        internal static string Hex(Color color)
        {
            // Each channel is rounded and clamped to 0..255, e.g. 0.74 becomes 189 and then "BD",
            // and HDR values above 1 become FF.
            int r = Mathf.Clamp(Mathf.RoundToInt(color.r * 255f), 0, 255);
            int g = Mathf.Clamp(Mathf.RoundToInt(color.g * 255f), 0, 255);
            int b = Mathf.Clamp(Mathf.RoundToInt(color.b * 255f), 0, 255);
            return r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }
    }
}
