using Assets.Scripts.Util;
using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Coeficiente de escala de UI segun DPI del dispositivo y ancho de la pantalla virtual.
    /// </summary>
    public static class MobileUiDpiScale
    {
        /// <summary>DPI de referencia.</summary>
        public const float ReferenceDpi = 160f;

        /// <summary>Tope inferior de la escala por DPI.</summary>
        public const float MinScale = 1.5f;

        /// <summary>Tope superior (evitar UI enorme en pantallas extremas).</summary>
        public const float MaxScale = 3.0f;

        /// <summary>
        /// Coeficiente usado cuando <see cref="Screen.dpi"/> no esta disponible.
        /// </summary>
        public const float FallbackScale = 2.0f;

        /// <summary>Ancho de referencia del menu movil (punto de diseño 400x280).</summary>
        private const float DesignVirtualWidth = 400f;

        /// <summary>Escala minima al ajustar al ancho de la pantalla virtual.</summary>
        private const float MinVirtualScreenScale = 1f;

        /// <summary>
        /// Escala segun DPI del dispositivo, limitada entre <see cref="MinScale"/> y <see cref="MaxScale"/>.
        /// </summary>
        public static float ComputeScale()
        {
            float dpi = Screen.dpi;
            if (dpi <= 0f)
                return FallbackScale;

            return Mathf.Clamp(dpi / ReferenceDpi, MinScale, MaxScale);
        }

        /// <summary>Escala DPI limitada por el ancho de la pantalla virtual respecto al diseño del menu.</summary>
        public static float ComputeScaleForVirtualScreen(float minimalYXRatioPercent)
        {
            return ComputeScaleForVirtualScreen(Screen.width, Screen.height, minimalYXRatioPercent);
        }

        /// <summary>Igual pero con resolución física explícita.</summary>
        public static float ComputeScaleForVirtualScreen(float physicalWidth, float physicalHeight, float minimalYXRatioPercent)
        {
            float dpiScale = ComputeScale();
            VirtualScreenRect v = VirtualScreen.Compute(physicalWidth, physicalHeight, minimalYXRatioPercent);
            float fitScale = v.Width / DesignVirtualWidth;
            return Mathf.Clamp(Mathf.Min(dpiScale, fitScale), MinVirtualScreenScale, MaxScale);
        }
    }
}
