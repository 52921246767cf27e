/*
 * Origin of a dragged item: stored file or folder, field, clipboard, or None.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum UserGamesTransferSourceKind
    {
        None,
        StorageFile,
        StorageFolder,
        FieldContent,
        SharingClipboard
    }
}
