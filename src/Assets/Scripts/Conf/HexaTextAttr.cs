/*
 * A serializable style for a cell in one state: two background colours, a text colour and four
 * text-style flags, with one shared default.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Conf
{
    /// <summary>How a cell in a given state looks: two background colours, text colour and text style.</summary>
    [Serializable]
    public class HexaTextAttr
    {
        /// <summary>
        /// The reference is readonly but its fields are public, so changing them alters the default
        /// for every user of defaultAttr.
        /// </summary>
        public static readonly HexaTextAttr defaultAttr = new HexaTextAttr(
            new Color(0.3f, 0.6f, 0.65f, 1.0f), Color.white, Color.black, false, false, false, false);

        public Color Bg1Color;
        public Color Bg2Color;
        public Color TextColor;
        public bool IsBold;
        public bool IsItalic;
        public bool IsUnderline;
        public bool IsStrikethrough;

        /// <summary>
        /// Leaves every colour at (0, 0, 0, 0), fully transparent, and every flag false.
        /// </summary>
        public HexaTextAttr()
        {
        }

        public HexaTextAttr(Color bg1Color, Color bg2Color, Color textColor,
            bool isBold, bool isItalic, bool isUnderline, bool isStrikethrough)
        {
            Bg1Color = bg1Color;
            Bg2Color = bg2Color;
            TextColor = textColor;
            IsBold = isBold;
            IsItalic = isItalic;
            IsUnderline = isUnderline;
            IsStrikethrough = isStrikethrough;
        }
    }
}
