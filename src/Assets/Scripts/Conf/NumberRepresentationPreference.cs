/*
 * Lists the number display choices: decimal, or base 2, 4, 8 or 16 with variants.
 */
namespace Assets.Scripts.Conf
{
    public enum NumberRepresentationPreference
    {
        Decimal,
        Base2,
        Base2C6,
        Base4,
        Base4C4,
        Base8,
        Base8C4,
        Base8C3S,
        Base8C2,
        Base16,
        Base16C4,
        Base16C2
    }
}
