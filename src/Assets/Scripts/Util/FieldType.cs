/*
 * Tells the play field apart from the choose field.
 */
namespace Assets.Scripts.Util
{
    public enum FieldType
    {
        PlayField,
        ChooseField
    }
}
