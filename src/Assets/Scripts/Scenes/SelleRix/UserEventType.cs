/*
 * Kind of user input: none, a play-field click or a choice-field click.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum UserEventType
    {
        NONE,
        PLAY_FIELD_CLICKED,
        CHOICE_FIELD_CLICKED
    }
}
