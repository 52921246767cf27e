using Assets.Scripts.Conf;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Punto de entrada para compartir un archivo local con el menú nativo "Compartir".
    /// En esta versión sólo valida la ruta y devuelve false.
    /// </summary>
    public static class NativeFileShare
    {
        /// <summary>MIME por defecto para compartir.</summary>
        public const string DefaultMimeType = "application/octet-stream";

        /// <summary>Título por defecto del selector nativo.</summary>
        public static string DefaultChooserTitle => HexLocalization.Get("dialog.share_chooser");

        /// <summary>Authority del FileProvider: debe coincidir con el manifest.</summary>
        public static string FileProviderAuthority => Application.identifier + ".fileprovider";

        /// <summary>Diagnóstico de la última llamada <see cref="TryShareFile"/>.</summary>
        public static string LastError { get; private set; }

        /// <param name="filePath">Ruta absoluta del archivo local.</param>
        /// <param name="mimeType">MIME del intent; por defecto <see cref="DefaultMimeType"/>.</param>
        /// <param name="chooserTitle">Título mostrado en el chooser; null usa el default.</param>
        /// <returns>
        /// Siempre false; <see cref="LastError"/> indica si la ruta está vacía.
        /// </returns>
        public static bool TryShareFile(string filePath, string mimeType = DefaultMimeType, string chooserTitle = null)
        {
            LastError = null;
            if (chooserTitle == null)
                chooserTitle = DefaultChooserTitle;

            if (string.IsNullOrWhiteSpace(filePath))
            {
                LastError = "Empty file path";
                return false;
            }

            return false;
        }
    }
}
