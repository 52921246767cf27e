/*
 * Stores an ordered list of hex-grid transforms and applies them, in the order they were added, to
 * integer cell indexes. The indexes use the same staggered-column layout as HexaUtil. The
 * transforms are 60-degree rotation about a cell, translation, and flips across horizontal or
 * vertical axes. Rotation works in skewed coordinates, where neighbour offsets do not depend on
 * column parity, then converts back; translation and the horizontal flip instead correct for
 * parity directly.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Util.HexagonUtil
{
    public class HexaTransformer
    {
        struct TransformElement
        {
            public HexaTransformType type;
            public int x;
            public int y;
        }
        /// <summary>
        /// doTransform applies these first to last; removeLastTransformElement drops only the most
        /// recent entry and does nothing on an empty list.
        /// </summary>
        private List<TransformElement> transformCascade = new List<TransformElement>();

        public HexaTransformer() { }

        public void addTransformElement(HexaTransformType type, int x, int y)
        {
            transformCascade.Add(new TransformElement { type = type, x = x, y = y });
        }

        public void removeLastTransformElement()
        {
            if (transformCascade.Count > 0)
            {
                transformCascade.RemoveAt(transformCascade.Count - 1);
            }
        }

        // Функция floorDiv2(x) работает следующим образом: при округлении происходит 
        // сдвиг вниз в случае если x < 0. То есть округление происходит к меньшему значению: -1 => -1, 1=>0, 3=>1.
        private int floorDiv2(int x) { return (x - ((x < 0) ? 1 : 0)) / 2; }
        // UrU - convert coordinates of shifted grid (Left Up) to standard (this command) or backward (coordTransUrU2Std)
        public (int, int) coordTransStd2UrU(int x, int y) { return (x, y - floorDiv2(x)); }
        /// <summary>
        /// Subtracting floor(x/2) from y removes the half-row stagger: (3, 5) becomes (3, 4) and
        /// converts back to (3, 5). floorDiv2 keeps negative columns consistent, so (-1, 0) maps to
        /// (-1, 1).
        /// </summary>
        public (int, int) coordTransUrU2Std(int x, int y) { return (x, y + floorDiv2(x)); }

        /// <summary>
        /// Polymorphic version for process VectorInt as array 
        /// </summary>
        public (int x, int y) doTransform(int[] point)
        {
            return doTransform(point[0], point[1]);
        }
        /// <summary>
        /// Polymorphic version for process point as two ints
        /// </summary>
        public (int x, int y) doTransform(int origX, int origY)
        {
            // An empty cascade returns the input unchanged; each step feeds its result to the
            // next, so the order of steps changes the outcome.
            int resX = origX, resY = origY;
            foreach (TransformElement te in transformCascade)
            {
                switch (te.type)
                {
                    // In skewed coordinates, (x, y) -> (-y, x + y) turns an offset 60 degrees
                    // counterclockwise. About (0, 0), the cell above, (0, 1), becomes skewed (-1,
                    // 1), which converts back to (-1, 0), the same cell as HexaUtil.UpLeftIdx(0,
                    // 0).
                    case HexaTransformType.Rotate60AroundPoint:
                        (int centerX, int centerY) = coordTransStd2UrU(te.x, te.y); (int x, int y) = coordTransStd2UrU(resX, resY);
                        // Set origin
                        x -= centerX;
                        y -= centerY;
                        // Rotate by 60 degrees
                        (x, y) = (-y, x + y);
                        // Cancelling origin shift
                        (x, y) = (x + centerX, y + centerY);
                        (resX, resY) = coordTransUrU2Std(x, y);
                        break;
                    // The vector counts as measured from an even column. When both the current
                    // column and the vector's x are odd, the move crosses the stagger and needs
                    // one extra row, so (1, 0) moved by (1, 0) lands on (2, 1), matching
                    // UpRightIdx(1, 0).
                    case HexaTransformType.MoveByVector:
                        if ((resX % 2 != 0) && (te.x % 2 != 0))
                        {
                            resX += te.x;
                            resY += te.y + 1;
                        }
                        else
                        {
                            resX += te.x;
                            resY += te.y;
                        }
                        break;
                    // Mirrors y about row te.y of column te.x; if the point's column parity
                    // differs from the axis column's, the half-step stagger shifts the result by
                    // one. Axis (0, 2) and point (1, 0) give 4 - 1 - 0 = 3. The vertical flip
                    // below needs no such correction, because 2*te.x - x keeps the parity of x.
                    case HexaTransformType.FlipAroundHorizontalAxis:
                        if (resX % 2 == 0)
                        {
                            if (te.x % 2 == 0)
                            {
                                resY = 2 * te.y - resY;
                            }
                            else
                            {
                                resY = 2 * te.y + 1 - resY;
                            }
                        }
                        else
                        {
                            if (te.x % 2 != 0)
                            {
                                resY = 2 * te.y - resY;
                            }
                            else
                            {
                                resY = 2 * te.y - 1 - resY;
                            }
                        }
                        break;

                    // Здесь ничего не надо проверять на сдвиги - просто отражаем относительно центра
                    case HexaTransformType.FlipAroundVerticalAxis: resX = 2 * te.x - resX; break;
                }
            }
            return (resX, resY);
        }
    }
}
