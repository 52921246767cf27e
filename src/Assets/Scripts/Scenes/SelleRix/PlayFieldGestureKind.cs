/*
 * Gestures on the play field: none, pinch or pan.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum PlayFieldGestureKind
    {
        None,
        Pinch,
        Pan
    }
}
