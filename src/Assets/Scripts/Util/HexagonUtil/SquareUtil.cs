/*
 * Pure index arithmetic for a square grid: neighbour offsets in eight directions at distances one
 * and two, the naming of a step between two cells as one of those sixteen link types, and a test
 * of whether two link types lie on one line. "Up" adds to y and "Right" adds to x, matching
 * SquarePointArr, where higher indices have larger world coordinates. No method checks bounds;
 * SquarePointArr's neighbour getters do that through GetObj.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public static class SquareUtil
    {
        /// <summary>
        /// рассчитывает индексы соседних элементов в квадратной сетке
        /// </summary>
        public static (int x, int y) UpIdx(int x, int y) => (x, y + 1);
        /// <summary>
        /// The "2" variants move two cells in the same direction, skipping the one between.
        /// </summary>
        public static (int x, int y) Up2Idx(int x, int y) => (x, y + 2);

        public static (int x, int y) DownIdx(int x, int y) => (x, y - 1);
        public static (int x, int y) Down2Idx(int x, int y) => (x, y - 2);

        public static (int x, int y) RightIdx(int x, int y) => (x + 1, y);
        public static (int x, int y) Right2Idx(int x, int y) => (x + 2, y);

        public static (int x, int y) LeftIdx(int x, int y) => (x - 1, y);
        public static (int x, int y) Left2Idx(int x, int y) => (x - 2, y);
        
        /// <summary>
        /// A diagonal changes both indices by the same amount, so UpRight2 is (x + 2, y + 2).
        /// </summary>
        public static (int x, int y) UpRightIdx(int x, int y)     => (x + 1, y + 1);
        public static (int x, int y) UpRight2Idx(int x, int y)    => (x + 2, y + 2);

        public static (int x, int y) UpLeftIdx(int x, int y)      => (x - 1, y + 1);
        public static (int x, int y) UpLeft2Idx(int x, int y)     => (x - 2, y + 2);

        public static (int x, int y) DownRightIdx(int x, int y)   => (x + 1, y - 1);
        public static (int x, int y) DownRight2Idx(int x, int y)  => (x + 2, y - 2);

        public static (int x, int y) DownLeftIdx(int x, int y)    => (x - 1, y - 1);
        public static (int x, int y) DownLeft2Idx(int x, int y)   => (x - 2, y - 2);
        
        /// <summary>
        /// None counts as parallel with anything, and opposite directions on one axis count as
        /// parallel too: Up with Down2 is true, while Up with Right is false.
        /// </summary>
        public static bool LinkValuesAreParallel(LinkValueType lv1, LinkValueType lv2)
        {
            if (lv1 == LinkValueType.None || lv2 == LinkValueType.None)
                return true;

            // Each helper groups one axis with both of its directions at distances one and two,
            // giving four axes in all.
            if ((IsVertical(lv1)     && IsVertical(lv2))    ||
                (IsHorizontal(lv1)   && IsHorizontal(lv2))  ||
                (IsUpLeftAxis(lv1)   && IsUpLeftAxis(lv2))  ||
                (IsUpRightAxis(lv1)  && IsUpRightAxis(lv2)) )
            {
                return true;
            }

            return false;
        }
        private static bool IsVertical(LinkValueType lv)  => lv is LinkValueType.Up   or LinkValueType.Up2 or LinkValueType.Down or LinkValueType.Down2;
        private static bool IsHorizontal(LinkValueType lv)  => lv is LinkValueType.Left or LinkValueType.Left2 or LinkValueType.Right or LinkValueType.Right2;
        private static bool IsUpLeftAxis(LinkValueType lv) => lv is LinkValueType.UpLeft or LinkValueType.UpLeft2 or LinkValueType.DownRight or LinkValueType.DownRight2;
        private static bool IsUpRightAxis(LinkValueType lv) => lv is LinkValueType.UpRight or LinkValueType.UpRight2 or LinkValueType.DownLeft or LinkValueType.DownLeft2;
        
        /// <summary>
        /// Возвращает тип связи для смещения от (x1, y1) к (x2, y2)
        /// </summary>
        public static LinkValueType GetLinkValueType(int x1, int y1, int x2, int y2)
        {
            // Only exact offsets of 1 or 2 along an axis or a diagonal are named. (3,4)→(5,6)
            // gives UpRight2, while (0,0)→(1,2) and a cell to itself give None.
            int dx = x2 - x1;
            int dy = y2 - y1;

            // Вертикаль
            if (dx == 0 && dy == 1)   return LinkValueType.Up;
            if (dx == 0 && dy == 2)   return LinkValueType.Up2;
            if (dx == 0 && dy == -1)  return LinkValueType.Down;
            if (dx == 0 && dy == -2)  return LinkValueType.Down2;

            // Горизонталь
            if (dx == 1 && dy == 0)   return LinkValueType.Right;
            if (dx == 2 && dy == 0)   return LinkValueType.Right2;
            if (dx == -1 && dy == 0)  return LinkValueType.Left;
            if (dx == -2 && dy == 0)  return LinkValueType.Left2;

            // Диагонали
            if (dx == 1 && dy == 1)   return LinkValueType.UpRight;
            if (dx == 2 && dy == 2)   return LinkValueType.UpRight2;
            if (dx == -1 && dy == 1)  return LinkValueType.UpLeft;
            if (dx == -2 && dy == 2)  return LinkValueType.UpLeft2;
            if (dx == 1 && dy == -1)  return LinkValueType.DownRight;
            if (dx == 2 && dy == -2)  return LinkValueType.DownRight2;
            if (dx == -1 && dy == -1) return LinkValueType.DownLeft;
            if (dx == -2 && dy == -2) return LinkValueType.DownLeft2;

            return LinkValueType.None;
        }

    }
}
