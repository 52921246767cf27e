/*
 * Gives index offsets for the six neighbours of a cell in a column-staggered hex grid, where odd
 * columns sit half a row higher. It also gives two-step offsets along the same six directions and
 * classifies how two cells are linked. The one-step diagonal offsets depend on column parity; the
 * two-step ones do not, because two column moves return to the same parity. GetLinkValueType tests
 * these same offsets, and LinkValuesAreParallel groups the resulting link types by axis.
 */
using Assets.Scripts.Util;

namespace Assets.Scripts.Util.HexagonUtil
{
    public class HexaUtil
    {
        public static (int, int) UpIdx(int x, int y) { return (x, y + 1); }
        public static (int, int) Up2Idx(int x, int y) { return (x, y + 2); }
        /// <summary>
        /// From an odd column the upper diagonal neighbours share row y+1 and the lower ones row y;
        /// from an even column they are y and y-1. x % 2 is -1 for a negative odd x, which still
        /// takes the odd branch.
        /// </summary>
        public static (int, int) UpRightIdx(int x, int y) { return (x % 2 != 0) ? (x + 1, y + 1) : (x + 1, y); }
        /// <summary>
        /// Two diagonal steps give (x+2, y+1) for either parity; UpRightIdx twice from (0, 0) goes
        /// to (1, 0), then (2, 1).
        /// </summary>
        public static (int, int) UpRight2Idx(int x, int y) { return (x + 2, y + 1); }
        public static (int, int) UpLeftIdx(int x, int y) { return (x % 2 != 0) ? (x - 1, y + 1) : (x - 1, y); }
        public static (int, int) UpLeft2Idx(int x, int y) { return (x - 2, y + 1); }
        public static (int, int) DownIdx(int x, int y) { return (x, y - 1); }
        public static (int, int) Down2Idx(int x, int y) { return (x, y - 2); }
        public static (int, int) DownLeftIdx(int x, int y) { return (x % 2 != 0) ? (x - 1, y) : (x - 1, y - 1); }
        public static (int, int) DownLeft2Idx(int x, int y) { return (x - 2, y - 1); }
        public static (int, int) DownRightIdx(int x, int y) { return (x % 2 != 0) ? (x + 1, y) : (x + 1, y - 1); }
        public static (int, int) DownRight2Idx(int x, int y) { return (x + 2, y - 1); }

        /// <summary>
        /// True when either value is None, or when both lie on one axis: vertical, up-left to
        /// down-right, or up-right to down-left. One-step and two-step variants and opposite
        /// directions count alike, e.g. UpLeft and DownRight2.
        /// </summary>
        public static bool LinkValuesAreParallel(LinkValueType lv1, LinkValueType lv2)
        {
            if (
                (lv1 == LinkValueType.None) ||
                (lv2 == LinkValueType.None) ||
                (((lv1 == LinkValueType.Up || lv1 == LinkValueType.Up2 || lv1 == LinkValueType.Down || lv1 == LinkValueType.Down2) && (lv2 == LinkValueType.Up || lv2 == LinkValueType.Up2 || lv2 == LinkValueType.Down || lv2 == LinkValueType.Down2))) ||
                (((lv1 == LinkValueType.UpLeft || lv1 == LinkValueType.UpLeft2 || lv1 == LinkValueType.DownRight || lv1 == LinkValueType.DownRight2) && (lv2 == LinkValueType.UpLeft || lv2 == LinkValueType.UpLeft2 || lv2 == LinkValueType.DownRight || lv2 == LinkValueType.DownRight2))) ||
                (((lv1 == LinkValueType.UpRight || lv1 == LinkValueType.UpRight2 || lv1 == LinkValueType.DownLeft || lv1 == LinkValueType.DownLeft2) && (lv2 == LinkValueType.UpRight || lv2 == LinkValueType.UpRight2 || lv2 == LinkValueType.DownLeft || lv2 == LinkValueType.DownLeft2)))
            )
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Finds which of the twelve offsets leads from (x1, y1) to (x2, y2), testing only the four
        /// candidates on the side where x2 lies. Cells not one or two straight steps apart,
        /// including the same cell, give None. Example: (1, 0) to (2, 1) is UpRight, and (0, 0) to
        /// (2, 1) is UpRight2.
        /// </summary>
        public static LinkValueType GetLinkValueType(int x1, int y1, int x2, int y2)
        {
            int idxX, idxY;
            if (x1 == x2)
            {
                (idxX, idxY) = HexaUtil.UpIdx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.Up;
                }

                (idxX, idxY) = HexaUtil.Up2Idx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.Up2;
                }

                (idxX, idxY) = HexaUtil.DownIdx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.Down;
                }

                (idxX, idxY) = HexaUtil.Down2Idx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.Down2;
                }

            }
            else if (x1 < x2)
            {
                (idxX, idxY) = HexaUtil.UpRightIdx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.UpRight;
                }

                (idxX, idxY) = HexaUtil.UpRight2Idx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.UpRight2;
                }

                (idxX, idxY) = HexaUtil.DownRightIdx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.DownRight;
                }

                (idxX, idxY) = HexaUtil.DownRight2Idx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.DownRight2;
                }

            }
            else
            {
                (idxX, idxY) = HexaUtil.UpLeftIdx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.UpLeft;
                }

                (idxX, idxY) = HexaUtil.UpLeft2Idx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.UpLeft2;
                }

                (idxX, idxY) = HexaUtil.DownLeftIdx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.DownLeft;
                }

                (idxX, idxY) = HexaUtil.DownLeft2Idx(x1, y1);
                if (idxX == x2 && idxY == y2)
                {
                    return LinkValueType.DownLeft2;
                }

            }
            return LinkValueType.None;
        }
    }
}
