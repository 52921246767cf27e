/*
 * Holds an immutable axis-aligned rectangle given by its lower-left and upper-right corners;
 * HexaPointArr.Init fits its grid inside one. The default is the unit square from (0, 0) to (1,
 * 1). Corners are not reordered, so swapped corners give a negative Width or Height.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public class Rectangle
    {
        public double LeftBottomX { get; }
        public double LeftBottomY { get; }
        public double RightTopX { get; }
        public double RightTopY { get; }
        public Rectangle()
        {
            LeftBottomX = 0;
            LeftBottomY = 0;
            RightTopX = 1;
            RightTopY = 1;
        }
        public Rectangle(double leftBottomX, double leftBottomY, double rightTopX, double rightTopY)
        {
            LeftBottomX = leftBottomX;
            LeftBottomY = leftBottomY;
            RightTopX = rightTopX;
            RightTopY = rightTopY;
        }
        public double MiddleX() { return LeftBottomX + (RightTopX - LeftBottomX) / 2; }
        public double MiddleY() { return LeftBottomY + (RightTopY - LeftBottomY) / 2; }
        public double Width() { return RightTopX - LeftBottomX; }
        public double Height() { return RightTopY - LeftBottomY; }

        public override string ToString()
        {
            return "RECT:{leftbottom:[" + LeftBottomX + "," + LeftBottomY + "],righttop:[" + RightTopX + "," + RightTopY + "]";
        }
    }
}
