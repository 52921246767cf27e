/*
 * Hexagon layout transforms: 60-degree rotation about a point, translation, two flips.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public enum HexaTransformType
    {
        Rotate60AroundPoint,
        MoveByVector,
        FlipAroundHorizontalAxis,
        FlipAroundVerticalAxis
    }
}
