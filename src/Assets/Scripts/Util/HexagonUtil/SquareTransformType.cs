/*
 * Square-grid counterpart of HexaTransformType, rotating in 90-degree steps about a point.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public enum SquareTransformType
    {
        Rotate90AroundPoint,
        MoveByVector,
        FlipAroundHorizontalAxis,
        FlipAroundVerticalAxis
    }
}
