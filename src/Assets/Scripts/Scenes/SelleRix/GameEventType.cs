/*
 * Two kinds of game event: a value change and a state change.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum GameEventType
    {
        VALUE_CHANGED,
        STATE_CHANGED
    }
}
