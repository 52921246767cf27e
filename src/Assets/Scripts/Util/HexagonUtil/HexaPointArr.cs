/*
 * Keeps a column-staggered hexagonal grid: a jagged array of HexaPoint cell centres with world
 * positions, and a same-shaped array of T objects placed on those cells. Init fits the grid inside
 * a rectangle. It first destroys any earlier points and objects, then caches step sizes, cell
 * sizes and borders. Click lookup uses those cached values to turn a world position back into
 * indexes. The neighbour getters turn HexaUtil index offsets into objects and return null off the
 * grid. Init must run before any other call, because pos and data stay null until then.
 */
using UnityEngine;
using System;
using System.Runtime.CompilerServices;

namespace Assets.Scripts.Util.HexagonUtil
{
    public class HexaPointArr<T> : ICellGrid<T> where T : class, Destroyable
    {
        /// <summary>
        /// Cell centres indexed [column][row]; columns alternate in length, so rows must always be
        /// bounded by pos[x].Length rather than one shared count.
        /// </summary>
        private HexaPoint[][] pos;
        /// <summary>
        /// Objects placed on cells, in the same jagged shape as pos; entries stay null until a
        /// setter fills them, and DestroyAllObjects destroys every non-null one.
        /// </summary>
        public T[][] data { get; private set; }
        /// <summary>
        /// Outer bounds of the laid-out grid, which Init places one x radius or half row step
        /// beyond the outermost centres.
        /// </summary>
        public double leftBorderX { get; set; }
        public double rightBorderX { get; set; }
        public double bottomBorderY { get; set; }
        public double topBorderY { get; set; }
        /// <summary>
        /// Extreme centre coordinates that Init reads back from pos: first and last column X, and
        /// first and last row Y of column 0 (even) and column 1 (odd); findClickedIndex rounds
        /// against them.
        /// </summary>
        public double firstColWorldX = 0, lastColWorldX = 0;
        public double evenColFirstRowWorldY = 0, evenColLastRowWorldY = 0;
        public double oddColFirstRowWorldY = 0, oddColLastRowWorldY = 0;
        /// <summary>
        /// worldStepWidth is the X distance between neighbouring columns, which is 1.5 x radii;
        /// worldStepHeight is the Y distance between rows of one column, which is two half row
        /// steps.
        /// </summary>
        public double worldStepWidth = 0, worldStepHeight = 0;
        public double worldCellWidth = 0, worldCellHeight = 0;
        /// <summary>
        /// Starts at 2; Init sets it to x radius plus half row step, and DestroyAllObjects sets it
        /// to 0.
        /// </summary>
        private float commonMult = 2;
        public float CommonMult { get => commonMult; set => commonMult = value; }

        public int GetColumnCount()
        {
            return pos.Length;
        }
        /// <summary>
        /// Even-indexed columns hold the rounded-up half of totHalfRowCount and odd-indexed ones
        /// the rounded-down half, e.g. 5 gives 3 and 2.
        /// </summary>
        public int GetRowCount(int x)
        {
            return pos[x].Length;
        }
        /// <summary>
        /// Range check behind every getter and setter; x is tested before pos[x] is read, so an
        /// out-of-range column never indexes the jagged array.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IndexExists(int x, int y)
        {
            return (x >= 0 && x < pos.Length && y >= 0 && y < pos[x].Length);
        }
        /// <summary>
        /// Returns null instead of throwing for indexes outside the grid, as GetObj does.
        /// </summary>
        public HexaPoint GetPoint(int x, int y)
        {
            if (!IndexExists(x, y))
            {
                return null;
            }
            return pos[x][y];
        }

        public T GetObj(int x, int y)
        {
            if (!IndexExists(x, y))
            {
                return null;
            }
            return data[x][y];
        }
        /// <summary>
        /// Looks up by the indexes stored in the point itself, not by its world position.
        /// </summary>
        public T GetObj(HexaPoint p)
        {
            return GetObj(p.IdxX, p.IdxY);
        }
        /// <summary>
        /// Both setters throw ArgumentException for indexes off the grid, unlike the getters, which
        /// return null.
        /// </summary>
        public void SetObjByIdx(T obj, int x, int y)
        {
            if (!IndexExists(x, y))
            {
                throw new ArgumentException("Point by array indexes <" + x + ", "+ y + "> does not exist");
            }
            data[x][y] = obj;
        }
        public void SetObj(T obj, int idxX, int idxY)
        {
            if (!IndexExists(idxX, idxY))
            {
                throw new ArgumentException("Point by position indexes <" + idxX + ", " + idxY + "> does not exist");
            }
            data[idxX][idxY] = obj;
        }

        /// <summary>
        /// Picks the middle column, then the middle row of that column using its own row count; 4
        /// columns with 3 rows in column 1 give (1, 1).
        /// </summary>
        public (int, int) getTruncatedCenterIdx()
        {
            // For even columns count - preceding the center if you look from left
            return ((GetColumnCount()-1)/2, (GetRowCount((GetColumnCount()-1)/2) - 1) / 2);
        }

        /// <summary>
        /// Each neighbour getter maps (x, y) through the matching HexaUtil offset and reads the
        /// result with GetObj, so a neighbour off the grid comes back as null.
        /// </summary>
        public T UpObj(int x, int y) { 
            var idxTup = HexaUtil.UpIdx(x, y);
            int upX = idxTup.Item1, upY = idxTup.Item2;
            return GetObj(upX, upY);
        }

        public T DownObj(int x, int y) {
            var idxTup = HexaUtil.DownIdx(x, y);
            int downX = idxTup.Item1, downY = idxTup.Item2;
            return GetObj(downX, downY);
        }
        public T UpRightObj(int x, int y) {
            var idxTup = HexaUtil.UpRightIdx(x, y);
            int upRightX = idxTup.Item1, upRightY = idxTup.Item2;
            return GetObj(upRightX, upRightY);
        }
        public T UpLeftObj(int x, int y) {
            var idxTup = HexaUtil.UpLeftIdx(x, y);
            int upLeftIdxX = idxTup.Item1, upLeftIdxY = idxTup.Item2;
            return GetObj(upLeftIdxX, upLeftIdxY);
        }
        public T DownRightObj(int x, int y) {
            var idxTup = HexaUtil.DownRightIdx(x, y);
            int downRightX = idxTup.Item1, downRightY = idxTup.Item2;
            return GetObj(downRightX, downRightY);
        }
        public T DownLeftObj(int x, int y) {
            var idxTup = HexaUtil.DownLeftIdx(x, y);
            int downLeftIdxX = idxTup.Item1, downLeftIdxY = idxTup.Item2;
            return GetObj(downLeftIdxX, downLeftIdxY);
        }
        /// <summary>
        /// These left and right variants, here and in the two-step set, always return null.
        /// </summary>
        public T LeftObj(int x, int y) { return null; }
        public T RightObj(int x, int y) { return null; }

        // LinkValue-like second-degree neighbours
        public T Up2Obj(int x, int y) {
            // A two-step offset is two moves in one direction, which brings the column back to the
            // same parity, so HexaUtil applies it without an odd/even test.
            var idxTup = HexaUtil.Up2Idx(x, y);
            int upX = idxTup.Item1, upY = idxTup.Item2;
            return GetObj(upX, upY);
        }
        public T Down2Obj(int x, int y) {
            var idxTup = HexaUtil.Down2Idx(x, y);
            int downX = idxTup.Item1, downY = idxTup.Item2;
            return GetObj(downX, downY);
        }
        public T UpRight2Obj(int x, int y) {
            var idxTup = HexaUtil.UpRight2Idx(x, y);
            int upRightX = idxTup.Item1, upRightY = idxTup.Item2;
            return GetObj(upRightX, upRightY);
        }
        public T UpLeft2Obj(int x, int y) {
            var idxTup = HexaUtil.UpLeft2Idx(x, y);
            int upLeftIdxX = idxTup.Item1, upLeftIdxY = idxTup.Item2;
            return GetObj(upLeftIdxX, upLeftIdxY);
        }
        public T DownRight2Obj(int x, int y) {
            var idxTup = HexaUtil.DownRight2Idx(x, y);
            int downRightX = idxTup.Item1, downRightY = idxTup.Item2;
            return GetObj(downRightX, downRightY);
        }
        public T DownLeft2Obj(int x, int y) {
            var idxTup = HexaUtil.DownLeft2Idx(x, y);
            int downLeftIdxX = idxTup.Item1, downLeftIdxY = idxTup.Item2;
            return GetObj(downLeftIdxX, downLeftIdxY);
        }
        public T Left2Obj(int x, int y) { return null; }
        public T Right2Obj(int x, int y) { return null; }

        // Indexes of neighbours together with their objects
        public (int, int, T) UpIdxObj(int x, int y) {
            // These return the neighbour's indexes even when those lie off the grid, and pair them
            // with a null object in that case.
            var idxTup = HexaUtil.UpIdx(x, y);
            int upX = idxTup.Item1, upY = idxTup.Item2;
            return new ValueTuple<int, int, T>(upX, upY, GetObj(upX, upY));
        }
        public (int, int, T) UpRightIdxObj(int x, int y) {
            var idxTup = HexaUtil.UpRightIdx(x, y);
            int upRightX = idxTup.Item1, upRightY = idxTup.Item2;
            return new ValueTuple<int, int, T>(upRightX, upRightY, GetObj(upRightX, upRightY));
        }
        public (int, int, T) UpLeftIdxObj(int x, int y) {
            var idxTup = HexaUtil.UpLeftIdx(x, y);
            int upLeftIdxX = idxTup.Item1, upLeftIdxY = idxTup.Item2;
            return new ValueTuple<int, int, T>(upLeftIdxX, upLeftIdxY, GetObj(upLeftIdxX, upLeftIdxY));
        }
        public (int, int, T) DownIdxObj(int x, int y) {
            var idxTup = HexaUtil.DownIdx(x, y);
            int downX = idxTup.Item1, downY = idxTup.Item2;
            return new ValueTuple<int, int, T>(downX, downY, GetObj(downX, downY));
        }

        public (int, int, T) DownLeftIdxObj(int x, int y) {
            var idxTup = HexaUtil.DownLeftIdx(x, y);
            int downLeftIdxX = idxTup.Item1, downLeftIdxY = idxTup.Item2;
            return new ValueTuple<int, int, T>(downLeftIdxX, downLeftIdxY, GetObj(downLeftIdxX, downLeftIdxY));
        }

        public (int, int, T) DownRightIdxObj(int x, int y) {
            var idxTup = HexaUtil.DownRightIdx(x, y);
            int downRightX = idxTup.Item1, downRightY = idxTup.Item2;
            return new ValueTuple<int, int, T>(downRightX, downRightY, GetObj(downRightX, downRightY));
        }

        // This one - for calculating width/height needed when you already know grid configuration, but don't want to calculate grid inside
        public static (double xGridWidth, double yGridHeight, double xMargin, double yMargin) getWidthHeightGapsByScalerAndCount(double xDiameter, double yDiameter, int colCnt, int RowCntTotal)
        {
            // Repeats Init's sizing for known cell diameters: columns advance 1.5 radii and rows
            // one y radius, plus a full diameter for the outer cells. For example, xDiameter 2
            // with 3 columns gives a width of 2*1.5*1 + 2 = 5.
            double xRadius = xDiameter / 2, yRadius = yDiameter / 2;
            double xGridWidth = (colCnt - 1) * 3d / 2d * xRadius + 2 * xRadius, yGridHeight = (RowCntTotal - 1) * yRadius + 2 * yRadius;
            double xMargin = 1.5f * xRadius, yMargin = yRadius;
            return (xGridWidth, yGridHeight, xMargin, yMargin);
        }

        /// <summary>
        /// Leaves pos and data null; Init must run before any lookup.
        /// </summary>
        public HexaPointArr() { }
        // TotalRowCount means number of rows if all columns were even-numbered
        public void Init(Rectangle rect, int colCount, int totHalfRowCount, float xScale = 1, float yScale = 1)
        {
            // Re-initialising destroys every earlier point and non-null object and clears the
            // cached geometry before the new arrays are built.
            DestroyAllObjects();
            // Creating default rectangle with width = height = 1
            if (rect == null)
            {
                rect = new Rectangle();
            }

            double width = rect.Width(), height = rect.Height();

            // First fit, one axis at a time. Width gives the x radius, since a grid is
            // (3*colCount+1)/2 radii wide. Height gives the half row step, since a grid is
            // totHalfRowCount+1 steps tall.
            double singleWidth = 2 * width / (3 * colCount + 1), singleHeight = height / (totHalfRowCount + 1);
            double widthGap = 0, heightGap = 0;
            // cos 30 degrees, the ratio of a regular hexagon's half row step to its x radius; the
            // branch below uses it to keep cells regular.
            double polySideCos = Math.Sqrt(3) / 2;

            // If the width-fitted cell would be taller than the height allows, height limits the
            // grid. The radius is then derived from height, and the spare width becomes widthGap.
            // Example: a 10 by 10 rectangle with 3 columns and 5 half rows gives 2 and 1.667;
            // 2*0.866 = 1.732 > 1.667, so the radius becomes 1.9245, the grid is 5*1.9245 = 9.62
            // wide and widthGap is 0.38.
            if (singleWidth * polySideCos > singleHeight)
            {
                double xStepWidth = singleHeight / polySideCos;
                double gridHeight = (colCount - 1) * 3d / 2d * xStepWidth + 2 * xStepWidth;
                widthGap = width - gridHeight;
                singleWidth = xStepWidth;
            }
            else
            {
                // Otherwise width limits the grid: the half row step shrinks to match the radius,
                // and the spare height becomes heightGap.
                double yStepWidth = singleWidth * polySideCos;
                double gridHeight = (totHalfRowCount - 1) * yStepWidth + 2 * yStepWidth;
                heightGap = height - gridHeight;
                singleHeight = yStepWidth;
            }

            int maxEvenHexRows = totHalfRowCount / 2;
            int maxOddHexRows = totHalfRowCount - maxEvenHexRows;

            // Columns advance 1.5 radii and rows within a column two half steps; the gaps are
            // halved so the grid sits centred in the rectangle.
            double XStep = singleWidth + singleWidth / 2;
            double YStep = singleHeight * 2;

            double gridPosOffsetX = singleWidth + widthGap / 2;
            double gridPosOffsetY = singleHeight + heightGap / 2;

            // Odd-indexed columns start one half step higher, which produces the stagger that
            // HexaUtil's parity-dependent offsets assume.
            double yAddOffset = gridPosOffsetY + singleHeight;

            pos = new HexaPoint[colCount][];
            data = new T[colCount][];

            double filedPosCommonOffsetX = rect.LeftBottomX + gridPosOffsetX;
            double evenFiledSizeInitialOffsetY = rect.LeftBottomY + gridPosOffsetY;
            double oddFiledSizeInitialOffsetY = rect.LeftBottomY + yAddOffset;

            // Starts true for column 0 and flips on each pass, so column 0 and every even index
            // use the lower start Y and maxOddHexRows.
            bool isOddColumn = true;
            for (int i = 0; i < colCount; ++i)
            {
                double rectPosX = filedPosCommonOffsetX + i * XStep;
                double rectPosY = isOddColumn ? evenFiledSizeInitialOffsetY : oddFiledSizeInitialOffsetY;
                int halfRowCount = isOddColumn ? maxOddHexRows : maxEvenHexRows;
                pos[i] = new HexaPoint[halfRowCount];
                data[i] = new T[halfRowCount];
                for (int j = 0; j < halfRowCount; ++j)
                {
                    double rectPosYValue = rectPosY + j * YStep;
                    // Positions are narrowed to float for HexaPoint; the cached doubles below are
                    // read back from these points.
                    pos[i][j] = new HexaPoint((float)(rectPosX), (float)(rectPosYValue), i, j);
                }
                isOddColumn = !isOddColumn;
            }
            // These reads need at least two columns and at least one row in column 1.
            // worldStepHeight also needs two or more rows in column 0, because double division by
            // zero gives NaN rather than an exception.
            firstColWorldX = pos[0][0].WorldX;
            lastColWorldX = pos[GetColumnCount() - 1][0].WorldX;
            evenColFirstRowWorldY = pos[0][0].WorldY;
            evenColLastRowWorldY = pos[0][GetRowCount(0) - 1].WorldY;
            oddColFirstRowWorldY = pos[1][0].WorldY;
            oddColLastRowWorldY = pos[1][GetRowCount(1) - 1].WorldY;
            worldStepWidth = (lastColWorldX - firstColWorldX) / (GetColumnCount() - 1);
            // worldStepWidth is 1.5 radii, so 4/3 of it is the full two-radius cell width; the
            // cell height equals the row step of two half steps.
            worldCellWidth = worldStepWidth * 4 / 3;
            worldStepHeight = (evenColLastRowWorldY - evenColFirstRowWorldY) / (GetRowCount(0) - 1);
            worldCellHeight = worldStepHeight;
            // The top border uses whichever column parity reaches higher, since the two parities
            // end at different Y.
            leftBorderX = firstColWorldX - singleWidth;
            rightBorderX = lastColWorldX + singleWidth;
            bottomBorderY = evenColFirstRowWorldY - singleHeight;
            topBorderY = Math.Max(evenColLastRowWorldY, oddColLastRowWorldY) + singleHeight;
            CommonMult = (float)(singleWidth + singleHeight);

            if (data == null)
            {
                data = new T[pos.Length][];
            }

            // Хак если data собрана раньше pos
            for (int i = 0; i < pos.Length; i++)
            {
                for (int j = 0; j < pos[i].Length; ++j)
                {
                    if (data[i] == null)
                    {
                        data[i] = new T[pos[i].Length];
                    }
                }
            }
        }
        /// <summary>
        /// Expects every pos entry to be non-null, as Init fills them all, while empty data cells
        /// are skipped; afterwards commonMult is 0, not its starting value of 2.
        /// </summary>
        private void DestroyAllObjects()
        {
            if (pos != null)
            {
                foreach (var posRow in pos)
                {
                    foreach (var posE in posRow)
                    {
                        posE.Destroy();
                    }
                }
            }
            if (data != null)
            {
                foreach (var dataRow in data)   // dataRow имеет тип T[]
                {
                    foreach (var dataE in dataRow)
                    {
                        dataE?.Destroy();
                    }
                }
            }
            pos = null;
            data = null;
            firstColWorldX = 0;
            lastColWorldX = 0;
            evenColFirstRowWorldY = 0;
            evenColLastRowWorldY = 0;
            oddColFirstRowWorldY = 0;
            oddColLastRowWorldY = 0;
            worldStepWidth = 0;
            worldCellWidth = 0;
            worldStepHeight = 0;
            worldCellHeight = 0;
            commonMult = 0;
        }

        /// <summary>
        /// Maps a world position to indexes in two stages. First it rounds to the nearest centre on
        /// the column and row lattice. Then it checks whether the click is closer to the centre of
        /// the adjacent-column cell on the click's side. Indexes that do not exist fall back to a
        /// full search. Needs Init, because it divides by the cached steps.
        /// </summary>
        private (int, int) findClickedIndex(Vector3 clickWorldPos)
        {
            // Работа по конкретным координатам мира. 
            // 1. Мир поделен вертикально на столбцы (learX, learY). Розыск ближайшей. 
            double learX = clickWorldPos.x;
            double learY = clickWorldPos.y;
            double modLearX;

            modLearX = learX;

            // Math.Round uses banker's rounding, so a click exactly midway between two columns or
            // rows goes to the even index.
            int closestColIdx = (int)Math.Round((modLearX - firstColWorldX) / worldStepWidth);
            double closestXWorldPos = firstColWorldX + closestColIdx * worldStepWidth;

            int closestRowIdx = 0;
            double closestYWorldPos;
            // Holds the column parity as 0 or 1; adding 2 keeps it at 1 for column -1, where C# %
            // alone would give -1.
            int isEvenColumn = (closestColIdx + 2) % 2;

            // 2. В зависимости от столбца (в каждом свои значения точек по оси Y).
            if (isEvenColumn == 0)
            {
                closestRowIdx = (int)Math.Round((learY - evenColFirstRowWorldY) / worldStepHeight);
                closestYWorldPos = evenColFirstRowWorldY + worldStepHeight * closestRowIdx;
            }
            else
            {
                closestRowIdx = (int)Math.Round((learY - oddColFirstRowWorldY) / worldStepHeight);
                closestYWorldPos = oddColFirstRowWorldY + worldStepHeight * closestRowIdx;
            }

            int dxCellToRight = 0, dxCellToLeft = 0, dyCellToUp = 0, dyCellToDown = 0;

            // Определяем - выше или ниже основной точки кликнули
            // В горизонтальной плоскости проверяем направление без сдвигов - потому что столбцы чётные или нечётные уже высчитаны
            if (learX >= closestXWorldPos)
            {
                dxCellToRight = 1;
                dxCellToLeft = 1;
            }
            else
            {
                dxCellToRight = -1;
                dxCellToLeft = -1;
            }

            // В вертикальной проверяем направление с сдвигами - потому что столбцы чётные или нечётные уже высчитаны.
            if (learY >= closestYWorldPos)
            {
                // Row offset of the side neighbour: from an even column the upper one keeps y and
                // the lower one is y-1; from an odd column they are y+1 and y, matching
                // HexaUtil.UpRightIdx and DownRightIdx.
                dyCellToUp = isEvenColumn;
                dyCellToDown = 1;
            }
            else
            {
                dyCellToUp = isEvenColumn - 1;
                dyCellToDown = -1;
            }

            // Смещение в столбцах нужно проверять для вычисления центра столбца - связанного со смещением в рядах
            double XCentre = closestXWorldPos + dxCellToLeft * worldStepWidth;
            // XCentre and YCentre give the centre of that side neighbour: one column step across
            // and half a row step up or down from the rounded point.
            double YCentre;

            // А вот сдвиг столбцов от смещения в рядах здесь не учитывается - если выбран смещенный ряд, то все нормально, всё будет в рамках столбца
            // если не смещённый - то это вниз, где так или иначе происходит смещение от чётности/нечётности, так как центр прямоугольника для 
            // сравнения выбирается всегда на линии столбца в сторону куда щёлкнули
            if (isEvenColumn == 0)
            {
                YCentre = evenColFirstRowWorldY + closestRowIdx * worldStepHeight + dyCellToDown * worldStepHeight / 2;
            }
            else
            {
                YCentre = oddColFirstRowWorldY + closestRowIdx * worldStepHeight + dyCellToDown * worldStepHeight / 2;
            }

            double distToGridPointByClick, distToGridCenterByClick;

            int closestPointIdxX = closestColIdx;
            int closestPointIdxY = closestRowIdx;

            // Окончательный выбор между центральной точкой и столбцом+рядом из первой выбранной точки + знаки, заданные в начале метода
            distToGridPointByClick = (learX - closestXWorldPos) * (learX - closestXWorldPos) + (learY - closestYWorldPos) * (learY - closestYWorldPos);
            // Squared distances are enough for the comparison. Example with first X 0, column step
            // 1.5, even first Y 0, odd first Y 1 and row step 2: a click at (0.7, 1.0) rounds to
            // column 0, row 0 at (0, 0), at distance 1.49. The neighbour centre (1.5, 1) is only
            // 0.64 away, so the result moves to (1, 0).
            distToGridCenterByClick = (learX - XCentre) * (learX - XCentre) + (learY - YCentre) * (learY - YCentre);
            if (distToGridPointByClick > distToGridCenterByClick)
            {
                // Compare vertical shifts
                // For point of vertices in first row consider the fact we are in row with active shifts and should not make it - IE select column closer to even one
                // so original value of dyCellToUp (which depends on number of column ODD/EVEN) stays
                closestPointIdxX += dxCellToRight;
                closestPointIdxY += dyCellToUp;
            }

            // Clicks outside the grid, or past the end of a shorter column, give indexes that do
            // not exist; these are resolved by checking every point.
            if (!IndexExists(closestPointIdxX, closestPointIdxY))
            {
                return FindNearestExistingIndex(learX, learY);
            }

            return (closestPointIdxX, closestPointIdxY);
        }

        /// <summary>
        /// Linear scan for the smallest squared distance, where ties keep the first point found in
        /// column-then-row order. A null or empty grid returns (0, 0), which GetPoint and GetObj
        /// turn into null when that cell does not exist.
        /// </summary>
        private (int, int) FindNearestExistingIndex(double srcX, double srcY)
        {
            int bestI = 0, bestJ = 0;
            double bestDist = double.PositiveInfinity;

            if (pos == null)
            {
                return (bestI, bestJ);
            }

            for (int i = 0; i < pos.Length; i++)
            {
                var col = pos[i];
                if (col == null) continue;

                for (int j = 0; j < col.Length; j++)
                {
                    var p = col[j];
                    if (p == null) continue;

                    double dx = srcX - p.WorldX;
                    double dy = srcY - p.WorldY;
                    double d = dx * dx + dy * dy;

                    if (d < bestDist)
                    {
                        bestDist = d;
                        bestI = i;
                        bestJ = j;
                    }
                }
            }

            return (bestI, bestJ);
        }

        /// <summary>
        /// All three click lookups share findClickedIndex, so each resolves to an existing cell
        /// once the grid has points; the object there can still be null if none was set.
        /// </summary>
        public HexaPoint getPointByClick(Vector3 clickWorldPos)
        {
            var closestIndexes = findClickedIndex(clickWorldPos);
            int closestIdxX = closestIndexes.Item1, closestIdxY = closestIndexes.Item2;
            return GetPoint(closestIdxX, closestIdxY);
        }
        public T getObjByClick(Vector3 clickWorldPos)
        {
            var closestIndexes = findClickedIndex(clickWorldPos);
            int closestIdxX = closestIndexes.Item1, closestIdxY = closestIndexes.Item2;
            return GetObj(closestIdxX, closestIdxY);
        }
        public (int, int, T) getIdxAndObjByClick(Vector3 clickWorldPos)
        {
            var closestIndexes = findClickedIndex(clickWorldPos);
            int closestIdxX = closestIndexes.Item1, closestIdxY = closestIndexes.Item2;
            T closestObj = GetObj(closestIdxX, closestIdxY);
            return (closestIdxX, closestIdxY, closestObj);
        }

        /// <summary>
        /// Lists each column's points in row order, one line per column; needs Init to have run,
        /// since pos is read directly.
        /// </summary>
        public override string ToString()
        {
            var ret = new System.Text.StringBuilder();
            for (int i = 0; i < pos.Length; ++i)
            {
                ret.Append("Column" + i + ": ");
                for (int j = 0; j < pos[i].Length; ++j)
                {
                    ret.Append(pos[i][j]).Append(" ");
                }
                ret.Append("\n");
            }
            return ret.ToString();
        }
    }
}
