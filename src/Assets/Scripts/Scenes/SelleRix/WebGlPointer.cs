using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Input model: drag and tap-hold-drag both use mouse / touch / pen.
    /// No device-class switching.
    /// </summary>
    public static class WebGlPointer
    {
        public static bool IsCoarse => false;
    }
}
