namespace Assets.Scripts.Util
{
    /// <summary>
    /// The visible "virtual screen" in screen pixels (origin bottom left): the largest centred area of the
    /// physical screen whose height/width ratio is at least the minimal Y:X ratio; side margins outside it.
    /// </summary>
    public struct VirtualScreenRect
    {
        public float Left;
        public float Right;
        public float Bottom;
        public float Top;
        public float PhysicalWidth;
        public float PhysicalHeight;

        public float Width => Right - Left;
        public float Height => Top - Bottom;
        public bool UsesSideMargins => Width < PhysicalWidth;

        /// <summary>Right edge as a fraction (0..1) of the physical width.</summary>
        public float NormalizedRight => NormalizedX(1f);

        /// <summary>The point at the given fraction (0..1) of the virtual width, as a fraction of the physical width.</summary>
        public float NormalizedX(float fraction)
        {
            if (PhysicalWidth <= 0f)
            {
                return fraction;
            }
            return (Left + fraction * Width) / PhysicalWidth;
        }
    }
}
