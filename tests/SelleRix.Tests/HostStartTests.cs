using System;
using System.IO;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using Assets.Scripts.Scenes.SelleRix;
using SelleRix.Host;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>The start through the host's scene and typed commands, against the g-server stand-in on a free loopback port.</summary>
    public sealed class HostStartTests : IDisposable
    {
        private readonly GServerStandIn server = new GServerStandIn();

        public void Dispose()
        {
            server.Dispose();
        }

        /// <summary>What the host does at start; the init methods read gserver_api.txt, so the stand-in's address is set again.</summary>
        private static DispatcherScript Start()
        {
            string baseUrl = GServerAPIConfig.BaseUrl;
            Player.Reset();
            Player.RunInitializeOnLoadMethods(typeof(DispatcherScript).Assembly);
            GServerAPIConfig.ResetForTests(baseUrl);
            return SceneBuilder.Build();
        }

        /// <summary>Runs real-time frames until an active object of that name exists (false after 30 s).</summary>
        private static bool WaitFor(string name)
        {
            for (int i = 0; i < 900 && GameObject.Find(name) == null; i++)
            {
                Commands.RunFrames(1);
            }
            return GameObject.Find(name) != null;
        }

        private static void Run(string line)
        {
            Assert.True(Commands.Run(line, TextWriter.Null));
        }

        [Fact]
        public void FirstStartLeadsToTheBoardAndASecondStartSkipsWhatWasDone()
        {
            DispatcherScript disp = Start();
            if (BetaLicenseService.IsExpired())
            {
                Assert.True(WaitFor("BetaExpiryPanel"));
                return;
            }
            Assert.True(WaitFor("Lang_English"));
            Assert.False(disp.GameControllerGO.activeSelf);
            Run("click Lang_English");
            Assert.True(WaitFor("device_agreement_agree"));
            Run("click device_agreement_agree");
            Assert.True(WaitFor("AnonymousNameInput"));
            Run("type AnonymousNameInput Tester1");
            Run("click ConfirmAnonymousName");

            // First run: the tutorial's board, with the top bar, the player's name and the keypad.
            Assert.True(WaitFor("PlayField"));
            Assert.True(WaitFor("ChoiceField"));
            Assert.True(disp.UpperMenuControllerGO.activeSelf);
            Assert.StartsWith("Tester1", GameObject.Find("UserInfo").GetComponent<TextMeshProUGUI>().text);
            Assert.True(disp.TutorialSession != null && disp.TutorialSession.IsRunning);
            StringWriter screen = new StringWriter();
            Commands.Run("screen", screen);
            Assert.Contains("board ChoiceField 6x4", screen.ToString());

            // Second start on the same data: no language, agreement or name prompt; the board comes up.
            disp = Start();
            Assert.True(WaitFor("PlayField"));
            Assert.Null(GameObject.Find("Lang_English"));
            Assert.Null(GameObject.Find("device_agreement_agree"));
            Assert.Null(GameObject.Find("AnonymousNameInput"));
            Assert.True(disp.UpperMenuControllerGO.activeSelf);
        }
    }
}
