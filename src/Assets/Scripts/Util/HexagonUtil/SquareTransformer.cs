/*
 * Applies an ordered list of square-grid transforms to integer points, first to last. The
 * transforms are a quarter-turn rotation about a point, translation, and mirroring across a
 * horizontal or vertical line through a point. Unlike the hex version, no parity correction is
 * needed, and steps cannot be removed once added.
 */
using System.Collections.Generic;

namespace Assets.Scripts.Util.HexagonUtil
{
    public class SquareTransformer
    {
        struct TransformElement
        {
            public SquareTransformType type;
            public int x;
            public int y;
        }
        private readonly List<TransformElement> transformCascade = new List<TransformElement>();

        public void addTransformElement(SquareTransformType type, int x, int y)
        {
            transformCascade.Add(new TransformElement { type = type, x = x, y = y });
        }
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
            int dx1, dy1, resX = origX, resY = origY;
            foreach (TransformElement te in transformCascade)
            {
                switch (te.type)
                {
                    // Rotates the offset from the centre 90 degrees counterclockwise, (dx, dy) ->
                    // (-dy, dx); (2, 1) about (1, 1) becomes (1, 2).
                    case SquareTransformType.Rotate90AroundPoint: dx1 = resX - te.x; dy1 = resY - te.y; (resX, resY) = (te.x - dy1, te.y + dx1); break;
                    case SquareTransformType.MoveByVector: resX += te.x; resY += te.y; break;
                    // Mirroring uses 2*axis - value, so (3, 5) flipped about y = 2 becomes (3,
                    // -1).
                    case SquareTransformType.FlipAroundHorizontalAxis: resY = 2 * te.y - resY; break;
                    case SquareTransformType.FlipAroundVerticalAxis: resX = 2 * te.x - resX; break;
                }
            }
            return (resX, resY);
        }
    }
}
