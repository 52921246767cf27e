/*
 * Targeting modes with UNKNOWN at -1; Standard and DynamicColor are aliases of ValueAndPosition.
 */
namespace Assets.Scripts.Conf
{
    public enum TargetingMode
    {
        UNKNOWN = -1,
        ValueAndPosition = 0,
        PositionOnly = 1,
        ValueOnly = 2,
        // names of the default mode
        Standard = ValueAndPosition,
        DynamicColor = ValueAndPosition
    }
}
