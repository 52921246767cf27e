// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine.UI
{
    /// <summary>A ScrollRect's bar: its settings only (nothing is drawn).</summary>
    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            BottomToTop
        }

        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
    }
}
