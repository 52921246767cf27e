/*
 * A two-value enum; Classic is zero, so it is the default value.
 */
namespace Assets.Scripts.Conf
{
    public enum GameShareFormat
    {
        Classic,
        Base64Url
    }
}
