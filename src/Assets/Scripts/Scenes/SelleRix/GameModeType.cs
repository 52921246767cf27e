/*
 * Game modes; Normal, Default and Main are all aliases of Hexplayer, value 0.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum GameModeType
    {
        Hexplayer = 0,
        Hexcreator,
        Tutorial,
        // the default play mode
        Normal = Hexplayer,
        Default = Hexplayer,
        Main = Hexplayer
    }
}
