// Stand-in for Unity's immediate-mode GUI (UnityEngine.dll), written from what the plug-in calls.
// Nothing is drawn: each GUI.Box is recorded for the frame, so the host can print, and a test read,
// what is on screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, MiddleCenter = 4 }
    public enum FontStyle { Normal, Bold }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }

        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; } = new();
    }

    public sealed class GUISkin
    {
        public GUIStyle box { get; } = new();
    }

    /// <summary>One box drawn in the last frame.</summary>
    public readonly record struct GUIBox(Rect Rect, string Text, Color TextColor);

    public static class GUI
    {
        internal static readonly List<GUIBox> boxes = new();

        public static GUISkin skin { get; } = new();

        /// <summary>The boxes of the last frame, for the host.</summary>
        public static IReadOnlyList<GUIBox> Boxes => boxes;

        public static void Box(Rect position, string text, GUIStyle style) => boxes.Add(new GUIBox(position, text, style.normal.textColor));
    }
}
