// Plain stand-in for the Unity engine (not Unity): only the members the game calls.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        LinuxPlayer = 13,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2
    }

    /// <summary>The running program as the game sees it; the host sets the data path and the page URL.</summary>
    public static class Application
    {
        internal static string persistentDataPathValue;
        internal static string absoluteURLValue = "";

        /// <summary>Set by the host (Player.SetPersistentDataPath); else a "SelleRix" folder in the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (string.IsNullOrEmpty(persistentDataPathValue))
                {
                    persistentDataPathValue = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelleRix");
                }
                return persistentDataPathValue;
            }
        }

        /// <summary>The page URL of a web build (deep links); set by the host.</summary>
        public static string absoluteURL
        {
            get { return absoluteURLValue; }
        }

        /// <summary>The player's version ("version+build"), as Unity's Player Settings would give it.</summary>
        public static string version
        {
            get { return "0.9.0+1"; }
        }

        public static string identifier
        {
            get { return "com.ixretro.arcoring"; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        /// <summary>The browser is another program: the URL is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OPEN URL: " + url);
        }

        /// <summary>Asks the host to end its loop (Player.QuitRequested).</summary>
        public static void Quit()
        {
            StandIn.Player.QuitRequested = true;
        }
    }
}
