/*
 * Outcome of a press: still undecided, a scroll, or an armed drag.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum UserGamesPointerIntent
    {
        Pending,
        Scroll,
        ArmDrag
    }
}
