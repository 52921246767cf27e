/*
 * Context menu actions for user games: folders, lists, rename, delete.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum UserGamesContextMenuItem
    {
        CreateFolder,
        CreateListFromFolder,
        Rename,
        Delete
    }
}
