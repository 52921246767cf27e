/*
 * Declares a single target number display choice, Show, with value 0.
 */
namespace Assets.Scripts.Conf
{
    public enum TargetNumberDisplay
    {
        Show
    }
}
