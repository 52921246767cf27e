/*
 * Maps share formats to dropdown indices and back through the Formats array. A format not in the
 * array gives index 0 and an out-of-range index gives Classic, so both directions fall back to the
 * first entry.
 */
using System;
using Assets.Scripts.Conf;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Order of the share formats in the settings dropdown.</summary>
    public static class ShareFormatDropdownHelper
    {
        public static readonly GameShareFormat[] Formats = { GameShareFormat.Classic, GameShareFormat.Base64Url };

        public static int IndexOf(GameShareFormat format)
        {
            return Math.Max(0, Array.IndexOf(Formats, format));
        }

        public static GameShareFormat FormatAt(int index)
        {
            return index >= 0 && index < Formats.Length ? Formats[index] : GameShareFormat.Classic;
        }
    }
}
