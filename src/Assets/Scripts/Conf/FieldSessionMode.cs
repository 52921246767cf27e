/*
 * Five field session modes; GeneratedPlay, value 0, is the default.
 */
namespace Assets.Scripts.Conf
{
    public enum FieldSessionMode
    {
        GeneratedPlay,
        OwnPlay,
        Edit,
        CompetitionPlay,
        Progress
    }
}
