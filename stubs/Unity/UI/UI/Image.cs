// Plain stand-in for Unity's UI (not Unity): only the members the game calls.
namespace UnityEngine.UI
{
    /// <summary>A picture on a canvas: its sprite and settings (nothing is drawn).</summary>
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple
        }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public bool useSpriteMesh { get; set; }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
