/*
 * QR error-correction levels from L (lowest) to H (highest); QrCodeEncoder treats any other value
 * as M.
 */
namespace Assets.Scripts.Util.Qr
{
    public enum QrErrorCorrectionLevel
    {
        L,
        M,
        Q,
        H
    }
}
