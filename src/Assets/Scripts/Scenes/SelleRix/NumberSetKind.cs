/*
 * Kinds of number set: integers, cyclic, permutation and direct sum.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum NumberSetKind
    {
        Integers,
        Cyclic,
        Permutation,
        DirectSum
    }
}
