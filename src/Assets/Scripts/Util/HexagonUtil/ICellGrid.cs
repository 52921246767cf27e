/*
 * Generic contract for a grid of destroyable reference-type cells, stored as a jagged array and
 * laid out by Init inside a Rectangle from column and row counts and optional scales. Rows are
 * counted per column, since GetRowCount takes a column index. Cells are reached by index, by a
 * world click position, or through neighbour accessors in eight directions, each of which also has
 * a 2 form.
 */
using UnityEngine;

namespace Assets.Scripts.Util.HexagonUtil
{
    public interface ICellGrid<T> where T : class, Destroyable
    {
        T[][] data { get; }
        double leftBorderX { get; }
        double rightBorderX { get; }
        double bottomBorderY { get; }
        double topBorderY { get; }
        float CommonMult { get; }

        void Init(Rectangle rect, int colCount, int rowCount, float xScale = 1f, float yScale = 1f);
        int GetColumnCount();
        int GetRowCount(int x);
        bool IndexExists(int x, int y);
        HexaPoint GetPoint(int x, int y);
        T GetObj(int x, int y);
        void SetObjByIdx(T obj, int x, int y);
        (int x, int y) getTruncatedCenterIdx();
        T getObjByClick(Vector3 clickWorldPos);

        T UpObj(int x, int y);
        T DownObj(int x, int y);
        T UpRightObj(int x, int y);
        T UpLeftObj(int x, int y);
        T DownRightObj(int x, int y);
        T DownLeftObj(int x, int y);
        T LeftObj(int x, int y);
        T RightObj(int x, int y);

        T Up2Obj(int x, int y);
        T Down2Obj(int x, int y);
        T UpRight2Obj(int x, int y);
        T UpLeft2Obj(int x, int y);
        T DownRight2Obj(int x, int y);
        T DownLeft2Obj(int x, int y);
        T Left2Obj(int x, int y);
        T Right2Obj(int x, int y);
    }
}
