/*
 * Computes horizontal anchor ranges for upper-right buttons placed from right to left, each 0.06
 * of width with 0.025 gaps.
 */
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>Upper-right command buttons, stacked right-to-left.</summary>
    public static class UpperMenuActionLayout
    {
        public const float ActionWidthFraction = 0.06f;
        public const float ActionGapFraction = 0.025f;

        /// <summary>
        /// Returns the (min, max) x fractions: index 0 gives 0.94–1.0, index 1 gives 0.855–0.915
        /// and index 4 gives 0.60–0.66.
        /// </summary>
        public static Vector2 SlotFromRight(int indexFromRight)
        {
            float slotSpacing = ActionWidthFraction + ActionGapFraction;
            float right = 1f - indexFromRight * slotSpacing;
            return new Vector2(right - ActionWidthFraction, right);
        }

        public static readonly Vector2 MenuSlot = SlotFromRight(0);
        public static readonly Vector2 GameManagerSlot = SlotFromRight(1);
        public static readonly Vector2 SettingsSlot = SlotFromRight(2);
        public static readonly Vector2 LoginSlot = SlotFromRight(3);
        public static readonly Vector2 MailboxSlot = SlotFromRight(4);
    }
}
