/*
 * Tutorial swipe direction, with None meaning no swipe.
 */
namespace Assets.Scripts.Scenes.SelleRix.Tutorial
{
    public enum TutorialSwipeDirection
    {
        None,
        Left,
        Right
    }
}
