// Stand-in for Unity's TextGenerator and TextGenerationSettings (UnityEngine): text is not laid out,
// so sizes are a plain estimate: each character (rich-text tags left out) is half the font size wide,
// each line the font size times the line spacing high, times the scale factor; every character
// counts as visible.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public struct TextGenerationSettings
    {
        public Font font;
        public Color color;
        public int fontSize;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public TextAnchor textAnchor;
        public Vector2 generationExtents;
        public Vector2 pivot;
    }

    public sealed class TextGenerator
    {
        private static readonly Regex s_Tags = new Regex("<[^<>]*>");

        private int m_CharacterCount;
        private int m_LineCount;

        public TextGenerator() { }

        public TextGenerator(int initialCapacity) { }

        public int characterCount { get { return m_CharacterCount; } }

        public int characterCountVisible { get { return m_CharacterCount; } }

        public int lineCount { get { return m_LineCount; } }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            string shown = Shown(str, settings);
            m_CharacterCount = shown.Length;
            m_LineCount = shown.Length == 0 ? 0 : Lines(shown, settings).Length;
            return true;
        }

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            int widest = 0;
            foreach (string line in Lines(Shown(str, settings), settings))
                widest = Math.Max(widest, line.Length);
            return widest * CharWidth(settings);
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            string shown = Shown(str, settings);
            if (shown.Length == 0) return 0f;
            return Lines(shown, settings).Length * LineHeight(settings);
        }

        private static string Shown(string str, TextGenerationSettings settings)
        {
            if (str == null) return "";
            return settings.richText ? s_Tags.Replace(str, "") : str;
        }

        // The lines of the text, wrapped at the width of the extents when it has one.
        private static string[] Lines(string shown, TextGenerationSettings settings)
        {
            int perLine = settings.generationExtents.x > 0f
                ? Math.Max(1, (int)(settings.generationExtents.x / CharWidth(settings)))
                : int.MaxValue;
            System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
            foreach (string line in shown.Split('\n'))
            {
                string rest = line;
                while (rest.Length > perLine)
                {
                    lines.Add(rest.Substring(0, perLine));
                    rest = rest.Substring(perLine);
                }
                lines.Add(rest);
            }
            return lines.ToArray();
        }

        // Sizes in the units of the extents (scaled by the scale factor).
        private static float CharWidth(TextGenerationSettings settings)
        {
            return (settings.fontSize > 0 ? settings.fontSize : 14) * 0.5f * Scale(settings);
        }

        private static float LineHeight(TextGenerationSettings settings)
        {
            float spacing = settings.lineSpacing > 0f ? settings.lineSpacing : 1f;
            return (settings.fontSize > 0 ? settings.fontSize : 14) * spacing * Scale(settings);
        }

        private static float Scale(TextGenerationSettings settings)
        {
            return settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
        }
    }
}
