/*
 * Immutable point pairing a world-space position with integer grid indices. The indices are
 * optional and fall back to zero. ToString renders both for logging.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public class HexaPoint
    {
        public float WorldX { get; }
        public float WorldY { get; }
        public int IdxX { get; }
        public int IdxY { get; }

        /// <summary>
        /// Omitted indices stay 0, so a point made from world coordinates alone reports index
        /// [0;0].
        /// </summary>
        public HexaPoint(float x, float y, int posidxx = 0, int posidxy = 0)
        {
            WorldX = x;
            WorldY = y;
            IdxX = posidxx;
            IdxY = posidxy;
        }

        public override string ToString()
        {
            // For example, indices (2,3) at world (1.5,4) print as {idx:[2;3], world:[1.5;4]}.
            return "{idx:[" + IdxX + ";" + IdxY + "], world:[" + WorldX + ";" + WorldY + "]}";
        }

        public void Destroy()
        {
        }
    }
}
