/*
 * Neighbour direction: ICellGrid's eight accessor directions, each in a plain and a 2 form, plus
 * None.
 */
namespace Assets.Scripts.Util.HexagonUtil
{
    public enum LinkValueType
    {
        None,
        Up,
        Up2,
        Down,
        Down2,
        Left,
        Left2,
        Right,
        Right2,
        UpLeft,
        UpLeft2,
        UpRight,
        UpRight2,
        DownLeft,
        DownLeft2,
        DownRight,
        DownRight2
    }
}
