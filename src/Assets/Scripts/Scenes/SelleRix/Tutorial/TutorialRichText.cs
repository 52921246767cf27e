/*
 * Wraps the content of every mark block in a color tag set to a given font color and keeps the
 * mark's attributes as they were. The top and bottom text bars run tutorial text through it before
 * they assign it to their labels.
 */
namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    using System.Text.RegularExpressions;
    using UnityEngine;
    using Assets.Scripts.Scenes.SelleRix.Ui;

    /// <summary>
    /// Wraps the content of mark tags in a color tag with the label's font color.
    /// </summary>
    public static class TutorialRichText
    {
        /// <summary>
        /// The lazy (.*?) together with Singleline pairs each opening mark with the nearest closing
        /// tag, even across line breaks. A mark nested inside another is therefore not paired as
        /// nested.
        /// </summary>
        private static readonly Regex MarkBlock =
            new Regex("<mark=([^>]+)>(.*?)</mark>",
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public static string KeepStandardFontInsideMark(string text, Color fontColor)
        {
            if (string.IsNullOrEmpty(text))
                return text ?? string.Empty;

            // This case-insensitive check skips the regex when no mark tag is present. For
            // example, "<mark=yellow>A</mark>" with black becomes
            // "<mark=yellow><color=#000000>A</color></mark>".
            if (text.IndexOf("<mark", System.StringComparison.OrdinalIgnoreCase) < 0)
                return text;

            string hex = ColorToTmpHex(fontColor);
            return MarkBlock.Replace(text, delegate(Match m)
            {
                string attrs = m.Groups[1].Value;
                string inner = m.Groups[2].Value;
                return "<mark=" + attrs + "><color=" + hex + ">" + inner + "</color></mark>";
            });
        }

        /// <summary>
        /// Goes through Color32, so each channel becomes a byte from 0 to 255 and alpha is dropped.
        /// For example, (1, 0, 1) gives #FF00FF.
        /// </summary>
        public static string ColorToTmpHex(Color color)
        {
            Color32 c = color;
            return string.Format("#{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
        }
    }
}
