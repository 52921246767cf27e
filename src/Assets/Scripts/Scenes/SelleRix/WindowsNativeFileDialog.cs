/*
 * Shows the native Windows open and save file dialogs through comdlg32 and returns the chosen
 * path. Each call allocates an unmanaged UTF-16 buffer of MaxPath characters. It builds the dialog
 * structure around that buffer with a localized title and filter and the foreground window as
 * owner, runs the dialog, and reads the path back. The buffer is freed in a finally block, and a
 * false return covers cancellation, API failure and an empty path.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    internal static class WindowsNativeFileDialog
    {
        /// <summary>
        /// Size of the path buffer in characters; the buffer itself is twice this many bytes.
        /// </summary>
        private const int MaxPath = 260;
        private const int OFN_EXPLORER = 0x00080000;
        private const int OFN_FILEMUSTEXIST = 0x00001000;
        private const int OFN_PATHMUSTEXIST = 0x00000800;
        private const int OFN_OVERWRITEPROMPT = 0x00000002;
        private const int OFN_NOCHANGEDIR = 0x00000008;

        /// <summary>
        /// Sequential layout mirrors the Win32 OPENFILENAME structure field for field. CharSet.Auto
        /// marshals the strings as UTF-16 on Windows, matching the Unicode buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct OpenFileName
        {
            public int structSize;
            public IntPtr dlgOwner;
            public IntPtr instance;
            public string filter;
            public string customFilter;
            public int maxCustFilter;
            public int filterIndex;
            public IntPtr file;
            public int maxFile;
            public IntPtr fileTitle;
            public int maxFileTitle;
            public string initialDir;
            public string title;
            public int flags;
            public short fileOffset;
            public short fileExtension;
            public string defExt;
            public IntPtr custData;
            public IntPtr hook;
            public string templateName;
            public IntPtr reservedPtr;
            public int reservedInt;
            public int flagsEx;
        }

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("comdlg32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetOpenFileName(ref OpenFileName ofn);

        [DllImport("comdlg32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetSaveFileName(ref OpenFileName ofn);

        /// <summary>
        /// Display names and patterns alternate, separated by NUL characters, and the list ends
        /// with a double NUL.
        /// </summary>
        private static string BuildFilter()
        {
            return HexLocalization.Get("dialog.filter_arcohex") + "\0*.arcohex.json\0" +
                   HexLocalization.Get("dialog.filter_json") + "\0*.json\0" +
                   HexLocalization.Get("dialog.filter_all") + "\0*.*\0\0";
        }

        public static bool TryOpenFile(out string path)
        {
            path = null;
            IntPtr buffer = AllocFileBuffer(null);
            try
            {
                var ofn = CreateOfn(buffer, HexLocalization.Get("dialog.import_title"), null, isSave: false);
                // The buffer is freed in the finally block even after a failure or a cancel.
                if (!GetOpenFileName(ref ofn)) { LogDialogFailure("GetOpenFileName"); return false; }
                path = BufferToPath(buffer);
                return !string.IsNullOrEmpty(path);
            }
            finally { Marshal.FreeCoTaskMem(buffer); }
        }

        public static bool TrySaveFile(string defaultFileName, out string path)
        {
            path = null;
            // An empty name becomes a local timestamp plus the default payload extension.
            if (string.IsNullOrWhiteSpace(defaultFileName))
                defaultFileName = DateTime.Now.ToString("yyyyMMdd_HHmmss") + GamePayloadFile.DefaultExtension;
            IntPtr buffer = AllocFileBuffer(defaultFileName);
            try
            {
                // defExt is given without a dot, and the dialog appends it when the typed name has
                // no extension. Names ending in .txt get txt; all others get json.
                var defExt = defaultFileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase) ? "txt" : "json";
                var ofn = CreateOfn(buffer, HexLocalization.Get("dialog.export_title"), defExt, isSave: true);
                if (!GetSaveFileName(ref ofn)) { LogDialogFailure("GetSaveFileName"); return false; }
                path = BufferToPath(buffer);
                return !string.IsNullOrEmpty(path);
            }
            finally { Marshal.FreeCoTaskMem(buffer); }
        }

        private static OpenFileName CreateOfn(IntPtr fileBuffer, string title, string defExt, bool isSave)
        {
            // Both modes require an existing folder and leave the process working directory
            // unchanged. Save adds an overwrite prompt, and open requires the file to exist.
            int flags = OFN_EXPLORER | OFN_PATHMUSTEXIST | OFN_NOCHANGEDIR;
            if (isSave)
            {
                flags |= OFN_OVERWRITEPROMPT;
            }
            else
            {
                flags |= OFN_FILEMUSTEXIST;
            }

            return new OpenFileName
            {
                structSize = Marshal.SizeOf(typeof(OpenFileName)),
                dlgOwner = GetForegroundWindow(),
                filter = BuildFilter(),
                file = fileBuffer,
                maxFile = MaxPath,
                title = title,
                defExt = defExt,
                flags = flags
            };
        }

        private static IntPtr AllocFileBuffer(string initialFileName)
        {
            IntPtr buffer = Marshal.AllocCoTaskMem(MaxPath * 2);
            // Zeroing the whole buffer guarantees the string is NUL-terminated.
            for (int i = 0; i < MaxPath; i++) Marshal.WriteInt16(buffer, i * 2, 0);
            if (!string.IsNullOrEmpty(initialFileName))
            {
                byte[] bytes = Encoding.Unicode.GetBytes(initialFileName);
                // At most MaxPath-1 characters are copied, so the last character stays NUL. Longer
                // names are cut.
                int len = Math.Min(bytes.Length, (MaxPath - 1) * 2);
                Marshal.Copy(bytes, 0, buffer, len);
            }
            return buffer;
        }

        /// <summary>
        /// Reads UTF-16 characters up to the first NUL.
        /// </summary>
        private static string BufferToPath(IntPtr buffer) => Marshal.PtrToStringUni(buffer);

        private static void LogDialogFailure(string apiName)
        {
            int error = Marshal.GetLastWin32Error();
            // Only a nonzero last error is logged, so a failure that leaves the error at 0 returns
            // false without a warning.
            if (error != 0)
                Debug.LogWarning(apiName + " failed, Win32 error " + error);
        }
    }
}
