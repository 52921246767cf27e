using UnityEngine;

namespace Assets.Scripts.App
{
    /// <summary>The START tutorial runs at startup until it has been completed once.</summary>
    public static class TutorialService
    {
        private const string CompletedKey = "TUTORIAL_COMPLETED";

        public static bool ShouldShowAtStartup()
        {
            return PlayerPrefs.GetInt(CompletedKey, 0) == 0;
        }

        public static void MarkCompleted()
        {
            PlayerPrefs.SetInt(CompletedKey, 1);
            PlayerPrefs.Save();
        }
    }
}
