/*
 * Ends the application through Unity's Application.Quit.
 */
using UnityEngine;

namespace Assets.Scripts.App
{
    public static class AppLifecycle
    {
        public static void Quit()
        {
            Application.Quit();
        }
    }
}
