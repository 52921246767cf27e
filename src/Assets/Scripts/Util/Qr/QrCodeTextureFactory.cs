/*
 * Renders a QR module matrix into a point-filtered Texture2D, where each dark module becomes a
 * black square of pixelsPerModule by pixelsPerModule pixels and each light module becomes white.
 * EncodeToPng builds such a texture, encodes it to PNG bytes, and destroys it. The caller then
 * receives only the bytes.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Util.Qr
{
    /// <summary>QR matrix to Texture2D.</summary>
    public static class QrCodeTextureFactory
    {
        public static Texture2D Create(QrMatrix matrix, int pixelsPerModule = 1)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException(nameof(matrix));
            }

            // Values below 1 are raised to 1, so the texture is never zero-sized for a non-empty
            // matrix.
            if (pixelsPerModule < 1)
            {
                pixelsPerModule = 1;
            }

            int texSize = matrix.Size * pixelsPerModule;
            var tex = new Texture2D(texSize, texSize, TextureFormat.RGB24, false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
                name = "QrCode",
            };

            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            var pixels = new Color32[texSize * texSize];

            for (int y = 0; y < matrix.Size; y++)
            {
                for (int x = 0; x < matrix.Size; x++)
                {
                    var c = matrix.IsDark(x, y) ? black : white;
                    // SetPixels32 fills rows from the bottom up, so matrix row y is flipped. For
                    // Size 21 and 8 px per module, row 0 starts at pixel row 160.
                    int destY = (matrix.Size - 1 - y) * pixelsPerModule;
                    int destX = x * pixelsPerModule;
                    for (int py = 0; py < pixelsPerModule; py++)
                    {
                        for (int px = 0; px < pixelsPerModule; px++)
                        {
                            pixels[(destY + py) * texSize + destX + px] = c;
                        }
                    }
                }
            }

            tex.SetPixels32(pixels);
            // Uploads without mipmaps and keeps the texture readable, which EncodeToPNG requires.
            tex.Apply(false, false);
            return tex;
        }

        public static byte[] EncodeToPng(QrMatrix matrix, int pixelsPerModule = 8)
        {
            var tex = Create(matrix, pixelsPerModule);
            try
            {
                return tex.EncodeToPNG();
            }
            finally
            {
                // Frees the temporary texture even if encoding throws.
                UnityEngine.Object.DestroyImmediate(tex);
            }
        }
    }
}
