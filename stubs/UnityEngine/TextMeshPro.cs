// Stand-in for TextMeshPro (TMPro), written from the plug-in's calls. Nothing renders, so a
// text's preferred size is estimated from its visible characters, font size and lines.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Left, Center, Right, BottomLeft }

    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public sealed class TMP_FontAsset : UnityEngine.Object
    {
        private readonly string glyphs;

        /// <summary>Stand-in only: a font is a name and the characters it holds.</summary>
        public TMP_FontAsset(string name, string glyphs)
        {
            this.name = name;
            this.glyphs = glyphs;
        }

        public bool HasCharacter(char c) => glyphs.IndexOf(c) >= 0;
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; set; }
    }

    public sealed class TextMeshProUGUI : Graphic
    {
        private static readonly Regex Tags = new Regex("<[^>]*>");
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36f;
        public TextAlignmentOptions alignment { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }

        public float alpha
        {
            get => color.a;
            set => color = new Color(color.r, color.g, color.b, value);
        }

        public void ForceMeshUpdate() { }

        /// <summary>Half the font size a character, the widest line.</summary>
        public float preferredWidth => Lines().Max(l => l.Length) * fontSize * 0.5f;

        /// <summary>1.2 times the font size a line, wrapped lines counted when wrapping is on.</summary>
        public float preferredHeight
        {
            get
            {
                float width = enableWordWrapping && rectTransform != null ? rectTransform.rect.width : 0f;
                int lines = Lines().Sum(l => width > 0f ? Math.Max(1, (int)Math.Ceiling(l.Length * fontSize * 0.5f / width)) : 1);
                return lines * fontSize * 1.2f;
            }
        }

        private string[] Lines() => (richText ? Tags.Replace(text ?? "", "") : text ?? "").Split('\n');
    }
}
