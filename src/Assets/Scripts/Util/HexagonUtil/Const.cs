/*
 * Holds a shared tolerance constant for floating-point comparisons in hexagon code.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public class Const
    {
        //浮動小数点計算で発生する誤差を吸収するために使用
        public const float EPSILON = 0.000001f;
    }
}
