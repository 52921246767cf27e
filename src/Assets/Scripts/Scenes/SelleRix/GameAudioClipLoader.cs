using UnityEngine;

namespace Assets.Scripts.Scenes.SelleRix
{
    /// <summary>
    /// Loads AudioClip by file name from Resources/Media.
    /// </summary>
    public static class GameAudioClipLoader
    {
        private const string ResourcesClipPath = "Media/";
        private const string EditorMediaFolder = "Assets/Resources/Media/";

        public static AudioClip LoadClip(string fileName)
        {
            AudioClip fromResources = Resources.Load<AudioClip>(ResourcesClipPath + fileName);
            if (fromResources != null)
            {
                return fromResources;
            }

#if UNITY_EDITOR
            return UnityEditor.AssetDatabase.LoadAssetAtPath<AudioClip>(EditorMediaFolder + fileName);
#else
            return null;
#endif
        }
    }
}
