// Plain stand-in for TextMeshPro (not Unity): only the members the game calls.
using UnityEngine;

namespace TMPro
{
    /// <summary>A font: a name and a material; there are no glyphs (nothing is drawn).</summary>
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_Settings
    {
        private static TMP_FontAsset s_DefaultFontAsset;

        /// <summary>The project's default font ("LiberationSans SDF" in TextMeshPro's essentials).</summary>
        public static TMP_FontAsset defaultFontAsset
        {
            get
            {
                if (s_DefaultFontAsset == null)
                {
                    s_DefaultFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
                    s_DefaultFontAsset.name = "LiberationSans SDF";
                    s_DefaultFontAsset.material = new Material(Shader.Find("TextMeshPro/Distance Field"));
                    s_DefaultFontAsset.material.name = "LiberationSans SDF Material";
                }
                return s_DefaultFontAsset;
            }
        }
    }
}
