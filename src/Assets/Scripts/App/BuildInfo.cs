using UnityEngine;

namespace Assets.Scripts.App
{
    /// <summary>Version and build shown in the About box, from the application's version ("1.2.0+42": version 1.2.0, build 42).</summary>
    public static class BuildInfo
    {
        public static string VersionLabel
        {
            get
            {
                string version = Application.version ?? "";
                int plus = version.IndexOf('+');
                return plus >= 0 ? version.Substring(0, plus) : version;
            }
        }

        public static string BuildLabel
        {
            get
            {
                string version = Application.version ?? "";
                int plus = version.IndexOf('+');
                return plus >= 0 ? version.Substring(plus + 1) : version;
            }
        }
    }
}
