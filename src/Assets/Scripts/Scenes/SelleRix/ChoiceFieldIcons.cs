/*
 * Resolves a choice field's purpose string to a glyph sprite under Resources, loading each sprite
 * on first request and caching it by resource path. Only the six purposes in the table have icons.
 * The sorting-order constants stack a cell's layers, with higher values drawn above lower ones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Maps choice field purpose values to Resource glyph sprites.
    /// </summary>
    public static class ChoiceFieldIcons
    {
        /// <summary>
        /// From bottom to top: background 3000, cell or plain frame 3010, bordered frame 3020, text
        /// 3030, icon 3040.
        /// </summary>
        public const int BackgroundSortingOrder = 3000;

        /// <summary>Cell background sprite.</summary>
        public const int CellSortingOrder = 3010;

        /// <summary>Alias for sprite-based cell backgrounds.</summary>
        public const int CellBg1SortingOrder = 3010;

        /// <summary>Bordered cell background frame.</summary>
        public const int CellBg2SortingOrder = 3020;

        public const int CellTextSortingOrder = 3030;
        public const int SortingOrder = 3040;
        public const string ChildName = "ChoiceIcon";
        public const float LocalZ = -0.02f;

        /// <summary>Monochrome sprites use ~this fraction of the cell edge.</summary>
        public const float LocalFillFraction = 0.55f;

        /// <summary>
        /// Lookups use the default case-sensitive comparer, so "Choice.Left" has no icon.
        /// </summary>
        private static readonly Dictionary<string, string> PurposeToResource = new Dictionary<string, string>
        {
            {"choice.left", "ChoiceField/LEFT"},
            {"choice.right", "ChoiceField/RIGHT"},
            {"choice.up", "ChoiceField/UP"},
            {"choice.down", "ChoiceField/DOWN"},
            {"choice.undo", "ChoiceField/UNDO"},
            {"choice.redo", "ChoiceField/REDO"},
        };

        /// <summary>
        /// Static, so loaded sprites are shared by every caller for the life of the domain.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Cache =
            new Dictionary<string, Sprite>();

        public static bool TryGetSprite(string purpose, out Sprite sprite)
        {
            sprite = null;
            if (string.IsNullOrEmpty(purpose)) return false;

            if (!PurposeToResource.TryGetValue(purpose, out var resourceName))
                return false;

            // A cached sprite that Unity has since destroyed compares as null, so it is loaded
            // again instead of being returned.
            if (Cache.TryGetValue(resourceName, out sprite) && sprite != null)
                return true;

            sprite = Resources.Load<Sprite>(resourceName);
            if (sprite == null)
            {
                // If nothing loads as a single sprite, takes the first of all sprites found at
                // that path, for example a texture sliced into several sprites.
                var all = Resources.LoadAll<Sprite>(resourceName);
                if (all != null && all.Length > 0)
                {
                    sprite = all[0];
                }
            }

            // Failed loads are not cached, so each later request tries Resources again.
            if (sprite == null) return false;

            Cache[resourceName] = sprite;
            return true;
        }

        /// <summary>
        /// Checks only the purpose table. A true result does not mean the sprite will load.
        /// </summary>
        public static bool IsIconPurpose(string purpose)
        {
            return !string.IsNullOrEmpty(purpose) && PurposeToResource.ContainsKey(purpose);
        }
    }
}
