/*
 * Moves game data between the game and the operating system: JSON text through Unity's system copy
 * buffer, PNG images through Win32 clipboard calls, and files through native Windows save and open
 * dialogs. An image copy opens the clipboard once, clears it, and writes a registered "PNG" format
 * and then a CF_DIB bitmap built from the decoded texture before closing it. Text reads trim the
 * buffer and turn empty or failing reads into localized error strings. The file methods put
 * UserCancelledToken in error when a dialog is dismissed, so callers can tell a cancel from a real
 * failure.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Game export/import IO.
    /// </summary>
    public static class PlatformGameIO
    {
        /* ##### Public ##### */

        public const string UserCancelledToken = "__USER_CANCELLED__";

        /* ##### Win32 clipboard interop ##### */

        private const uint CfDib   = 0x0008u;
        /// <summary>
        /// Allocation flag for GlobalAlloc, because clipboard data is handed over as a moveable
        /// global memory handle.
        /// </summary>
        private const uint GmemMoveable = 0x0002u;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseClipboard();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool EmptyClipboard();

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr SetClipboardData(uint uFormat, IntPtr hMem);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint RegisterClipboardFormatW(string lpszFormat);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        /* ##### Clipboard — Win32 multi-format ##### */

        /// <summary>
        /// Copy full JSON payload for import/export without requiring any visual render flow.
        /// </summary>
        public static bool CopyPayloadToClipboard(string json)
        {
            // Null and empty payloads are rejected first, so the clipboard is never overwritten
            // with nothing.
            if (string.IsNullOrEmpty(json))
            {
                return false;
            }

            try
            {
                // Any exception from the copy buffer is logged and reported as false instead of
                // being thrown on.
                GUIUtility.systemCopyBuffer = json;
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"CopyPayloadToClipboard failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Windows: writes PNG and CF_DIB in one transaction so Discord
        /// receives a real image rather than a plain-text base64 string.
        /// </summary>
        public static bool CopyImageToClipboard(byte[] pngBytes)
        {
            // A null or empty image returns false without touching the clipboard.
            if (pngBytes == null || pngBytes.Length == 0)
            {
                return false;
            }

            try
            {
                // Exceptions from interop or image decoding are logged and turned into false.
                return CopyImageToClipboardWindows(pngBytes);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"CopyImageToClipboard failed: {ex.Message}");
                return false;
            }
        }

        private static bool CopyImageToClipboardWindows(byte[] pngBytes)
        {
            // If the clipboard cannot be opened, for example while another process holds it,
            // nothing is written and the copy fails.
            if (!OpenClipboard(IntPtr.Zero))
            {
                return false;
            }

            try
            {
                // Clearing while the clipboard is open means the PNG and DIB written next replace
                // all earlier formats together.
                EmptyClipboard();

                // If registration returns 0, the PNG format is skipped and only the DIB is tried;
                // a PNG write that fails, however, ends the copy with false.
                uint cfPng = RegisterClipboardFormatW("PNG");
                if (cfPng != 0 && !SetClipboardBytes(cfPng, pngBytes))
                {
                    return false;
                }

                // LoadImage replaces the texture's size and contents with those of the decoded
                // PNG.
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                try
                {
                    if (ImageConversion.LoadImage(tex, pngBytes))
                    {
                        byte[] dib = TextureToDib(tex);
                        if (dib != null)
                        {
                            // The DIB step is best-effort: a decode failure or a failed write
                            // leaves only the PNG format, and the method still returns true.
                            SetClipboardBytes(CfDib, dib);
                        }
                    }
                }
                finally
                {
                    // Textures are native objects, so destroying it here stops each copy from
                    // leaving one behind.
                    UnityEngine.Object.DestroyImmediate(tex);
                }

                return true;
            }
            finally
            {
                // Closing in finally releases the clipboard to other applications even after an
                // early return or an exception.
                CloseClipboard();
            }
        }

        private static bool SetClipboardBytes(uint format, byte[] data)
        {
            // Moveable global memory sized exactly to the data.
            IntPtr hMem = GlobalAlloc(GmemMoveable, (UIntPtr)(uint)data.Length);
            if (hMem == IntPtr.Zero) return false;
            IntPtr ptr = GlobalLock(hMem);
            // If the lock fails, the block is freed so it does not leak.
            if (ptr == IntPtr.Zero) { GlobalFree(hMem); return false; }
            try   { Marshal.Copy(data, 0, ptr, data.Length); }
            finally { GlobalUnlock(hMem); }
            // On success Windows takes ownership of hMem, so it is freed here only when
            // SetClipboardData fails.
            if (SetClipboardData(format, hMem) == IntPtr.Zero)
            {
                GlobalFree(hMem);
                return false;
            }
            return true;
        }

        /// <summary>Convert a Unity texture to a BGRA bottom-up DIB (24 bpp, no palette).</summary>
        private static byte[] TextureToDib(Texture2D tex)
        {
            if (tex == null)
            {
                return null;
            }

            int w = tex.width, h = tex.height;
            Color32[] pixels = tex.GetPixels32();
            // Each DIB row is padded to a multiple of 4 bytes. For a 5-pixel row, 15 bytes round
            // up to (15+3)/4*4 = 16.
            int rowBytes = ((w * 3) + 3) / 4 * 4;
            int pixelDataSize = rowBytes * h;
            // A 40-byte BITMAPINFOHEADER is followed directly by pixel rows, with no file header
            // or palette. Bytes never written stay zero, which covers the high bytes of biSize and
            // the compression and resolution fields.
            byte[] dib = new byte[40 + pixelDataSize];

            // BITMAPINFOHEADER (all little-endian)
            dib[0] = 40;                             // biSize = 40
            WriteInt32(dib,  4, w);                  // biWidth
            WriteInt32(dib,  8, h);                  // biHeight (positive = bottom-up)
            dib[12] = 1;                             // biPlanes
            dib[14] = 24;                            // biBitCount
            // biCompression = 0 (BI_RGB = uncompressed)
            WriteInt32(dib, 20, pixelDataSize);      // biSizeImage

            // GetPixels32 returns rows starting at the bottom, the same order a positive-height
            // DIB expects, so rows are copied without flipping.
            for (int y = 0; y < h; y++)
            {
                int srcY   = y;
                int rowOff = 40 + y * rowBytes;
                for (int x = 0; x < w; x++)
                {
                    Color32 p = pixels[srcY * w + x];
                    // Each pixel takes 3 bytes in B, G, R order; alpha is dropped and padding
                    // bytes stay zero.
                    int off = rowOff + x * 3;
                    dib[off]     = p.b;
                    dib[off + 1] = p.g;
                    dib[off + 2] = p.r;
                }
            }
            return dib;
        }

        /// <summary>
        /// Writes value little-endian: 640 (0x280) becomes the bytes 0x80, 0x02, 0x00, 0x00.
        /// </summary>
        private static void WriteInt32(byte[] buffer, int offset, int value)
        {
            buffer[offset]     = (byte)(value & 0xFF);
            buffer[offset + 1] = (byte)((value >> 8)  & 0xFF);
            buffer[offset + 2] = (byte)((value >> 16) & 0xFF);
            buffer[offset + 3] = (byte)((value >> 24) & 0xFF);
        }

        /// <summary>
        /// Reads text via GUIUtility.systemCopyBuffer.
        /// Returns false with a localised <paramref name="error"/> on failure.
        /// </summary>
        public static bool TryReadClipboard(out string text, out string error)
        {
            return TryReadClipboardFallback(out text, out error);
        }

        private static bool TryReadClipboardFallback(out string text, out string error)
        {
            text  = null;
            error = null;
            try
            {
                text = GUIUtility.systemCopyBuffer;
                // Whitespace-only text counts as empty: text is reset to null and the
                // clipboard.empty message is returned.
                if (string.IsNullOrWhiteSpace(text))
                {
                    text  = null;
                    error = HexLocalization.Get("clipboard.empty");
                    return false;
                }
                text = text.Trim();
                return true;
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"TryReadClipboard fallback failed: {ex.Message}");
                // Any exception is reported with the same clipboard-denied message, whatever its
                // type.
                error = HexLocalization.Get("io.clipboard_denied");
                return false;
            }
        }

        /* ##### File export / import ##### */

        /// <summary>
        /// Windows: opens native Save dialog, user picks destination and filename.
        /// Returns false with <paramref name="error"/> == UserCancelledToken if cancelled.
        /// </summary>
        public static bool TryExportPayloadToFile(string json, string suggestedBaseName, out string savedPath, out string error)
        {
            savedPath = null;
            error     = null;
            if (string.IsNullOrEmpty(json))
            {
                error = HexLocalization.Get("io.empty_content");
                return false;
            }

            // The file extension is chosen by GamePayloadFile from the JSON content.
            string extension = GamePayloadFile.GetExportExtension(json);
            // Without a usable base name, the default name is the local time formatted as
            // yyyyMMdd_HHmmss, followed by the extension.
            string defaultName = string.IsNullOrWhiteSpace(suggestedBaseName)
                ? DateTime.Now.ToString("yyyyMMdd_HHmmss") + extension
                : suggestedBaseName + extension;
            // Any false from the save dialog is reported as a cancel.
            if (!WindowsNativeFileDialog.TrySaveFile(defaultName, out savedPath))
            {
                error     = UserCancelledToken;
                return false;
            }

            try
            {
                GamePayloadFile.ExportPayloadJsonToFile(json, savedPath);
                return true;
            }
            catch (Exception ex)
            {
                // On a write failure, error holds the raw exception message rather than a
                // localized string, and savedPath is cleared.
                error     = ex.Message;
                savedPath = null;
                return false;
            }
        }

        /// <summary>
        /// Windows: opens native file-picker. Returns UserCancelledToken in error if cancelled.
        /// </summary>
        public static bool TryPickImportFile(out string filePath, out string error)
        {
            filePath = null;
            error    = null;
            // Only picks a path; the file is neither opened nor checked here.
            if (!WindowsNativeFileDialog.TryOpenFile(out filePath))
            {
                error = UserCancelledToken;
                return false;
            }
            return true;
        }
    }
}
