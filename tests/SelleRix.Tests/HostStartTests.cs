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

        [Fact]
        public void FirstStartLeadsToTheBoardAndASecondStartSkipsWhatWasDone()
        {
            DispatcherScript disp = HostScene.Start();
            // Once the beta has expired, only the expiry panel is checked.
            if (BetaLicenseService.IsExpired())
            {
                Assert.True(HostScene.WaitFor("BetaExpiryPanel"));
                return;
            }
            Assert.True(HostScene.WaitFor("Lang_English"));
            // The board stays off while the first-run prompts are open.
            Assert.False(disp.GameControllerGO.activeSelf);
            HostScene.Run("click Lang_English");
            Assert.True(HostScene.WaitFor("device_agreement_agree"));
            HostScene.Run("click device_agreement_agree");
            Assert.True(HostScene.WaitFor("AnonymousNameInput"));
            HostScene.Run("type AnonymousNameInput Tester1");
            HostScene.Run("click ConfirmAnonymousName");

            // First run: the tutorial's board, with the top bar, the player's name and the keypad.
            Assert.True(HostScene.WaitFor("PlayField"));
            Assert.True(HostScene.WaitFor("ChoiceField"));
            Assert.True(disp.UpperMenuControllerGO.activeSelf);
            Assert.StartsWith("Tester1", GameObject.Find("UserInfo").GetComponent<TextMeshProUGUI>().text);
            // The first board is the tutorial's.
            Assert.True(disp.TutorialSession != null && disp.TutorialSession.IsRunning);
            // The keypad is 6 columns by 4 rows.
            Assert.Contains("board ChoiceField 6x4", HostScene.Screen());

            // Second start on the same data: no language, agreement or name prompt; the board comes up.
            disp = HostScene.Start();
            Assert.True(HostScene.WaitFor("PlayField"));
            Assert.Null(GameObject.Find("Lang_English"));
            Assert.Null(GameObject.Find("device_agreement_agree"));
            Assert.Null(GameObject.Find("AnonymousNameInput"));
            Assert.True(disp.UpperMenuControllerGO.activeSelf);
        }
    }
}
