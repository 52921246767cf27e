/*
 * Holds one cell's x and y coordinates, value and move number; ToString prints the coordinates and
 * value but leaves out the move number.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public class PrimitiveCell
    {
        public int x;
        public int y;
        public int value;
        public int moveNr;

        public PrimitiveCell(int x, int y, int value, int moveNr)
        {
            this.x = x;
            this.y = y;
            this.value = value;
            this.moveNr = moveNr;
        }

        public override string ToString()
        {
            return "[" + x + ", " + y + ", " + value + "]";
        }
    }
}
