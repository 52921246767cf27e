/*
 * Contradicting-cell choices; unlike BaselessCellTreatment, Disable is 0 and Mark 2.
 */
namespace Assets.Scripts.Conf
{
    public enum ContradictingCellTreatment
    {
        Disable,
        Error,
        Mark
    }
}
