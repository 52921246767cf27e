using System.Collections;
using QRCoder;
using QRCoder.Exceptions;

namespace Assets.Scripts.Util.Qr
{
    /// <summary>Text to QR module matrix; the encoding itself is done by the QRCoder package.</summary>
    public static class QrCodeEncoder
    {
        // QRCoder surrounds its ModuleMatrix with a quiet zone of this many modules.
        private const int QrCoderQuietZone = 4;

        /// <summary>
        /// Encodes <paramref name="text"/> with the smallest QR version that holds it and
        /// <paramref name="quietZone"/> light modules around it.
        /// </summary>
        public static bool TryEncode(string text, out QrMatrix matrix, out string error, QrErrorCorrectionLevel level, int quietZone)
        {
            matrix = null;
            error = null;
            QRCodeData data;
            try
            {
                data = QRCodeGenerator.GenerateQrCode(text, ToEccLevel(level));
            }
            catch (DataTooLongException ex)
            {
                error = ex.Message;
                return false;
            }

            using (data)
            {
                int coreSize = data.ModuleMatrix.Count - 2 * QrCoderQuietZone;
                int size = coreSize + 2 * quietZone;
                var dark = new bool[size, size];
                for (int y = 0; y < coreSize; y++)
                {
                    BitArray row = data.ModuleMatrix[y + QrCoderQuietZone];
                    for (int x = 0; x < coreSize; x++)
                    {
                        dark[y + quietZone, x + quietZone] = row[x + QrCoderQuietZone];
                    }
                }

                matrix = new QrMatrix(dark);
            }

            return true;
        }

        /// <summary>Byte-mode capacity of QR version 40 at <paramref name="level"/>.</summary>
        public static int MaxByteCapacity(QrErrorCorrectionLevel level)
        {
            switch (level)
            {
                case QrErrorCorrectionLevel.L: return 2953;
                case QrErrorCorrectionLevel.Q: return 1663;
                case QrErrorCorrectionLevel.H: return 1273;
                default: return 2331;
            }
        }

        private static QRCodeGenerator.ECCLevel ToEccLevel(QrErrorCorrectionLevel level)
        {
            switch (level)
            {
                case QrErrorCorrectionLevel.L: return QRCodeGenerator.ECCLevel.L;
                case QrErrorCorrectionLevel.Q: return QRCodeGenerator.ECCLevel.Q;
                case QrErrorCorrectionLevel.H: return QRCodeGenerator.ECCLevel.H;
                default: return QRCodeGenerator.ECCLevel.M;
            }
        }
    }
}
