/*
 * Play areas; only NONE is declared, with value 0.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum PlayArea
    {
        NONE
    }
}
