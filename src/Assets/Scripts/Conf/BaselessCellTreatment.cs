/*
 * Ways to treat a baseless cell; IndicateError shares Error's value.
 */
namespace Assets.Scripts.Conf
{
    public enum BaselessCellTreatment
    {
        Mark,
        Disable,
        Error,
        IndicateError = Error
    }
}
