// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
namespace UnityEngine
{
    /// <summary>Something drawn; here only state (nothing is drawn).</summary>
    public class Renderer : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set { enabledValue = value; }
        }

        public int sortingOrder { get; set; }

        public virtual Bounds bounds
        {
            // Always zero size; Unity's renderers take their bounds from what they draw.
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    /// <summary>A sprite on a GameObject: sprite, colour, sorting and world bounds.</summary>
    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        /// <summary>The sprite's bounds scaled and moved by the transform (no rotation).</summary>
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = sprite.bounds;
                Vector3 s = transform.lossyScale;
                Vector3 size = Vector3.Scale(b.size, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(b.center), size);
            }
        }
    }
}
