/*
 * Keeps a PlayerPrefs flag for the first-run language choice. An unset flag reads as 0, which
 * means a choice is still needed.
 */
using UnityEngine;

namespace Assets.Scripts.App
{
    /// <summary>The language is chosen once, on the first start.</summary>
    public static class FirstRunLanguageService
    {
        private const string SelectedKey = "FIRST_RUN_LANGUAGE_SELECTED";

        public static bool NeedsSelection()
        {
            return PlayerPrefs.GetInt(SelectedKey, 0) == 0;
        }

        public static void MarkSelected()
        {
            PlayerPrefs.SetInt(SelectedKey, 1);
            PlayerPrefs.Save();
        }
    }
}
