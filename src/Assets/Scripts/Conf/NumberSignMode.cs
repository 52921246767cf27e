namespace Assets.Scripts.Conf
{
    public enum NumberSignMode
    {
        AllIntegers,
        NonNegative,
        PositiveOnly,
        // Z plus/minus: all integers
        ZPM = AllIntegers
    }
}
