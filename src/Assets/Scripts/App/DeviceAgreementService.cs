/*
 * Records in PlayerPrefs which device-agreement version was accepted, and asks for acceptance
 * until that version equals the current one.
 */
using UnityEngine;

namespace Assets.Scripts.App
{
    /// <summary>The first-run legal documents, accepted on this device per version.</summary>
    public static class DeviceAgreementService
    {
        private const string CurrentVersion = "2.0";
        private const string AcceptedVersionKey = "DEVICE_AGREEMENT_VERSION";

        public static bool NeedsAcceptance()
        {
            // A missing key reads as "", so a first run needs acceptance; any other stored version
            // does too.
            return PlayerPrefs.GetString(AcceptedVersionKey, "") != CurrentVersion;
        }

        public static void AcceptLocally(string version)
        {
            PlayerPrefs.SetString(AcceptedVersionKey, version ?? "");
            PlayerPrefs.Save();
        }
    }
}
