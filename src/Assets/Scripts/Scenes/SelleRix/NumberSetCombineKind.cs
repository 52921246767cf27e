/*
 * Combinations: add and multiply, subtract and divide from either side.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum NumberSetCombineKind
    {
        Add,
        RightSubtract,
        LeftSubtract,
        Multiply,
        RightDivide,
        LeftDivide
    }
}
