/*
 * Drop target of a transfer: folder, stored file, field, clipboard or QR code.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum UserGamesTransferTargetKind
    {
        Folder,
        StorageFile,
        FieldContent,
        SharingClipboard,
        QrCode
    }
}
