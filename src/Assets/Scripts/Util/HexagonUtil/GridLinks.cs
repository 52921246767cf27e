/*
 * Answers link-type queries for two grid coordinates by forwarding each call unchanged to the
 * SquareUtil methods of the same names.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public static class GridLinks
    {
        public static LinkValueType GetLinkValueType(int x1, int y1, int x2, int y2)
        {
            return SquareUtil.GetLinkValueType(x1, y1, x2, y2);
        }

        public static bool LinkValuesAreParallel(LinkValueType lv1, LinkValueType lv2)
        {
            return SquareUtil.LinkValuesAreParallel(lv1, lv2);
        }
    }
}
