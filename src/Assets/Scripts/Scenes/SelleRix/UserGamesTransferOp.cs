/*
 * Operations a user-games transfer can stand for, between the field, storage, the sharing
 * clipboard and QR codes; None is the empty value.
 */
namespace Assets.Scripts.Scenes.SelleRix
{
    public enum UserGamesTransferOp
    {
        None,
        SaveFieldToFolder,
        ShareField,
        GenerateQrFromField,
        PasteClipboardToFolder,
        PasteClipboardToField,
        MoveStoredItem,
        ShareStoredFile,
        LoadStoredFile,
        UniteIntoGameList,
        GenerateQrFromStoredFile
    }
}
