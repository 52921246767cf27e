/*
 * Stored user-games entry: a folder, a single game or a game list.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum UserGamesEntryKind
    {
        Folder,
        Game,
        GameList
    }
}
