/*
 * Lays a uniform grid of square cells inside a rectangle and keeps two jagged arrays indexed
 * [column][row]: point positions and stored objects of type T. Init must run before any lookup. It
 * destroys the previous contents, picks the largest square cell that fits both dimensions, centres
 * the grid in the rectangle, and records first and last centres, steps and outer borders.
 * Neighbour getters pair SquareUtil index offsets with bounds-checked GetObj and return null off
 * the grid. Click lookups round a world position to an index and fall back to scanning every point
 * when that index lies outside.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace Assets.Scripts.Util.HexagonUtil
{
    public class SquarePointArr<T> : ICellGrid<T>
     where T : class, Destroyable
    {
        private HexaPoint[][] pos;
        /// <summary>
        /// Holds 2 before the first Init and cell size × xScale × yScale after it.
        /// </summary>
        public float CommonMult { get; private set; } = 2f;
        public T[][] data { get; private set; }
        public double leftBorderX  { get; private set; }
        public double rightBorderX { get; private set; }
        public double bottomBorderY{ get; private set; }
        public double topBorderY   { get; private set; }
        /// <summary>
        /// These public fields are written only by Init and are read by the click-to-index
        /// conversion.
        /// </summary>
        public double firstColWorldX;
        public double lastColWorldX;
        public double firstRowWorldY;
        public double lastRowWorldY;
        public double worldStepWidth;
        public double worldStepHeight;
        public double worldCellWidth;
        public double worldCellHeight;

        /// <summary>
        /// Requires Init to have run, because pos is null before that.
        /// </summary>
        public int GetColumnCount()   => pos.Length;
        public int GetRowCount(int x) => pos[x].Length;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IndexExists(int x, int y)
            => x >= 0 && x < pos.Length && y >= 0 && y < pos[x].Length;

        public HexaPoint GetPoint(int x, int y) => IndexExists(x,y) ? pos[x][y] : null;

        public T GetObj(int x, int y)
        {
            return IndexExists(x, y) ? data[x][y] : null;
        }

        /// <summary>
        /// p must not be null, since its index fields are read directly.
        /// </summary>
        public T GetObj(HexaPoint p) => GetObj(p.IdxX, p.IdxY);
        

        /// <summary>
        /// Unlike GetObj, which returns null off the grid, this throws for an index outside the
        /// grid.
        /// </summary>
        public void SetObjByIdx(T obj, int x, int y)
        {
            if (!IndexExists(x, y))
                throw new ArgumentException($"Point by array indexes <{x}, {y}> does not exist");

            data[x][y] = obj;
        }

        /// <summary>
        /// Integer division picks the lower of two middle cells; for 4 columns and 5 rows it gives
        /// ((4-1)/2, (5-1)/2) = (1, 2).
        /// </summary>
        public (int x, int y) getTruncatedCenterIdx()
        {
            return ((GetColumnCount() - 1) / 2,
                    (GetRowCount((GetColumnCount()-1)/2) - 1) / 2);
        }

        /// <summary>
        /// Each getter returns null when the offset index falls off the grid. "Up" raises y, which
        /// Init maps to a larger world Y.
        /// </summary>
        public T UpObj(int x, int y) { var (nx, ny) = SquareUtil.UpIdx(x, y); return GetObj(nx, ny); }
        public T DownObj(int x, int y) { var (nx, ny) = SquareUtil.DownIdx(x, y); return GetObj(nx, ny); }
        public T UpRightObj(int x, int y) { var (nx, ny) = SquareUtil.UpRightIdx(x, y); return GetObj(nx, ny); }
        public T UpLeftObj(int x, int y) { var (nx, ny) = SquareUtil.UpLeftIdx(x, y); return GetObj(nx, ny); }
        public T DownRightObj(int x, int y) { var (nx, ny) = SquareUtil.DownRightIdx(x, y); return GetObj(nx, ny); }
        public T DownLeftObj(int x, int y) { var (nx, ny) = SquareUtil.DownLeftIdx(x, y); return GetObj(nx, ny); }
        public T LeftObj(int x, int y) { var (nx, ny) = SquareUtil.LeftIdx(x, y); return GetObj(nx, ny); }
        public T RightObj(int x, int y) { var (nx, ny) = SquareUtil.RightIdx(x, y); return GetObj(nx, ny); }

        /// <summary>
        /// The two-step getters skip one cell, and the cell in between is not checked.
        /// </summary>
        public T Up2Obj(int x, int y) { var (nx, ny) = SquareUtil.Up2Idx(x, y); return GetObj(nx, ny); }
        public T Down2Obj(int x, int y) { var (nx, ny) = SquareUtil.Down2Idx(x, y); return GetObj(nx, ny); }
        public T UpRight2Obj(int x, int y) { var (nx, ny) = SquareUtil.UpRight2Idx(x, y); return GetObj(nx, ny); }
        public T UpLeft2Obj(int x, int y) { var (nx, ny) = SquareUtil.UpLeft2Idx(x, y); return GetObj(nx, ny); }
        public T DownRight2Obj(int x, int y) { var (nx, ny) = SquareUtil.DownRight2Idx(x, y); return GetObj(nx, ny); }
        public T DownLeft2Obj(int x, int y) { var (nx, ny) = SquareUtil.DownLeft2Idx(x, y); return GetObj(nx, ny); }
        public T Left2Obj(int x, int y) { var (nx, ny) = SquareUtil.Left2Idx(x, y); return GetObj(nx, ny); }
        public T Right2Obj(int x, int y) { var (nx, ny) = SquareUtil.Right2Idx(x, y); return GetObj(nx, ny); }

        public void Init(Rectangle rect, int colCount, int rowCount, float xScale = 1f, float yScale = 1f)
        {
            // Old points and objects are destroyed before the arguments are checked, so an invalid
            // count leaves pos and data null.
            DestroyAllObjects();
            if (rect == null)
                rect = new Rectangle();
            if (colCount < 1 || rowCount < 1)
                throw new ArgumentException("colCount and rowCount must be >= 1");

            double totalW = rect.Width();
            double totalH = rect.Height();

            double maxCellW = totalW / colCount;
            double maxCellH = totalH / rowCount;
            // Example: a 10×6 rectangle with 5 columns and 2 rows gives maxCellW 2 and maxCellH 3,
            // so the cell is 2, the grid is 10×4 and leftoverY is 2.
            double cellSize = Math.Min(maxCellW, maxCellH);
            
            double gridW = cellSize * colCount;
            double gridH = cellSize * rowCount;

            double leftoverX = totalW - gridW;
            double leftoverY = totalH - gridH;

            double halfCell = cellSize / 2d;
            
            pos = new HexaPoint[colCount][];
            data = new T[colCount][];

            // Half the leftover centres the grid, and halfCell moves from a cell edge to its
            // centre. In the example above, startX is the left edge + 1 and startY is the bottom
            // edge + 2.
            double startX = rect.LeftBottomX + leftoverX / 2d + halfCell;
            double startY = rect.LeftBottomY + leftoverY / 2d + halfCell;

            for (int i = 0; i < colCount; i++)
            {
                pos[i]  = new HexaPoint[rowCount];
                data[i] = new T[rowCount];

                double x = startX + i * cellSize;

                for (int j = 0; j < rowCount; j++)
                {
                    double y = startY + j * cellSize;
                    pos[i][j] = new HexaPoint((float)x, (float)y, i, j);
                }
            }

            firstColWorldX = pos[0][0].WorldX;
            lastColWorldX  = pos[colCount - 1][0].WorldX;

            firstRowWorldY = pos[0][0].WorldY;
            lastRowWorldY  = pos[0][rowCount - 1].WorldY;

            // The steps are measured from the float-rounded centres. A single column or row falls
            // back to cellSize, so the click division below never divides by zero.
            worldStepWidth  = colCount > 1 ? (lastColWorldX - firstColWorldX) / (colCount - 1) : cellSize;
            worldStepHeight = rowCount > 1 ? (lastRowWorldY - firstRowWorldY) / (rowCount - 1) : cellSize;

            worldCellWidth  = cellSize;
            worldCellHeight = cellSize;

            // The borders lie half a cell outside the outer centres, which is the grid's outer
            // edge.
            leftBorderX   = firstColWorldX - halfCell;
            rightBorderX  = lastColWorldX + halfCell;
            bottomBorderY = firstRowWorldY - halfCell;
            topBorderY    = lastRowWorldY + halfCell;
            
            CommonMult = (float)cellSize * xScale * yScale;
        }

        /// <summary>
        /// Destroys both the points and the stored objects and skips null entries, then resets the
        /// arrays and CommonMult.
        /// </summary>
        private void DestroyAllObjects()
        {
            if (pos != null)
            {
                foreach (var col in pos)
                {
                    if (col == null)
                        continue;
                    
                    foreach (var p in col)
                    {
                        p?.Destroy();
                    }
                }
            }

            if (data != null)
            {
                foreach (var col in data)
                {
                    if (col == null)
                        continue;
                    foreach (var obj in col)
                    {
                        obj?.Destroy();
                    }
                }
            }

            pos = null;
            data = null;
            CommonMult = 0f;
        }

        private (int x, int y) findClickedIndex(Vector3 clickWorldPos)
        {
            double clickX = clickWorldPos.x;
            double clickY = clickWorldPos.y;

            // Example: with firstColWorldX 1 and a step of 2, a click at x 4.2 gives 1.6, which
            // rounds to index 2. Math.Round sends an exact .5 to the even index.
            int ix = (int)Math.Round((clickX - firstColWorldX) / worldStepWidth);
            int iy = (int)Math.Round((clickY - firstRowWorldY) / worldStepHeight);

            if (!IndexExists(ix, iy))
                return FindNearestExistingIndex(clickX, clickY);
            return (ix, iy);
        }
        
        /// <summary>
        /// A linear scan over every point; the strict &lt; keeps the first of equally near points,
        /// and the result is (0, 0) when pos is null.
        /// </summary>
        private (int ix, int iy) FindNearestExistingIndex(double srcX, double srcY)
        {
            int bestIx = 0, bestIy = 0;
            double bestDistSqr = double.PositiveInfinity;

            if (pos == null)
                return (bestIx, bestIy);

            for (int ix = 0; ix < pos.Length; ix++)
            {
                var row = pos[ix];
                if (row == null)
                    continue;

                for (int iy = 0; iy < row.Length; iy++)
                {
                    var p = row[iy];
                    if (p == null)
                        continue;

                    double dx = srcX - p.WorldX;
                    double dy = srcY - p.WorldY;
                    double distSqr = dx * dx + dy * dy;

                    if (distSqr < bestDistSqr)
                    {
                        bestDistSqr = distSqr;
                        bestIx = ix;
                        bestIy = iy;
                    }
                }
            }

            return (bestIx, bestIy);
        }

        /// <summary>Точка-индекс-мир при клике по мировым coords</summary>
        public HexaPoint getPointByClick(Vector3 clickWorldPos)
        {
            var (ix, iy) = findClickedIndex(clickWorldPos);
            return GetPoint(ix, iy);
        }

        /// <summary>Объект при клике</summary>
        public T getObjByClick(Vector3 clickWorldPos)
        {
            var (ix, iy) = findClickedIndex(clickWorldPos);
            return GetObj(ix, iy);
        }

        /// <summary>Индексы в data при клике</summary>
        public (int ix, int iy, T obj) getIdxAndObjByClick(Vector3 clickWorldPos)
        {
            var (ix, iy) = findClickedIndex(clickWorldPos);
            return (ix, iy, GetObj(ix, iy));
        }
        
        public override string ToString()
        {
            var sb = new StringBuilder();
            for (int i = 0; i < pos.Length; i++)
            {
                sb.Append("Column").Append(i).Append(": ");
                for (int j = 0; j < pos[i].Length; j++)
                {
                    sb.Append(pos[i][j]).Append(' ');
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }
    }
}
