using System.IO;
using System.Reflection;
using Assets.Scripts.App;
using Assets.Scripts.Auth;
using Assets.Scripts.Scenes.SelleRix;
using Prefabs;
using SelleRix.Host;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace SelleRix.Tests
{
    /// <summary>For tests of the jobs: the host's scene and its typed commands, as a player runs them.</summary>
    public static class HostScene
    {
        /// <summary>What the host does at start (url: its --url, the page address); the init methods read gserver_api.txt, so the stand-in's address is set again.</summary>
        public static DispatcherScript Start(string url = "")
        {
            // Kept across Player.Reset, since the init methods overwrite the address from
            // gserver_api.txt.
            string baseUrl = GServerAPIConfig.BaseUrl;
            Player.Reset();
            // A new start is a new process: the login session is read again from PlayerPrefs.
            typeof(AuthSession).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Set before the init methods run, so they see the page address.
            Player.SetAbsoluteUrl(url);
            Player.RunInitializeOnLoadMethods(typeof(DispatcherScript).Assembly);
            GServerAPIConfig.ResetForTests(baseUrl);
            return SceneBuilder.Build();
        }

        /// <summary>
        /// A first start on fresh data through the first-run prompts (language, device agreement, player name)
        /// to the board (url: the host's --url). Once the beta has expired it asserts that the start stops at the
        /// expiry panel and returns null; the callers end there.
        /// </summary>
        public static DispatcherScript StartToBoard(string playerName = "Tester1", string url = "")
        {
            DispatcherScript disp = Start(url);
            // Checked after the start, which shows the expiry panel instead of the prompts.
            if (BetaLicenseService.IsExpired())
            {
                Assert.True(WaitFor("BetaExpiryPanel"));
                return null;
            }
            Assert.True(WaitFor("Lang_English"));
            Run("click Lang_English");
            Assert.True(WaitFor("device_agreement_agree"));
            Run("click device_agreement_agree");
            Assert.True(WaitFor("AnonymousNameInput"));
            Run("type AnonymousNameInput " + playerName);
            Run("click ConfirmAnonymousName");
            Assert.True(WaitFor("PlayField"));
            return disp;
        }

        /// <summary>
        /// StartToBoard, then the menu's New game, which ends the first-run tutorial: a generated game in play.
        /// Null when the beta has expired (as StartToBoard).
        /// </summary>
        public static DispatcherScript StartToGeneratedGame()
        {
            DispatcherScript disp = StartToBoard();
            if (disp == null)
                return null;
            Run("click MenuButton");
            Run("click B_NewGame");
            // At most 300 frames for startup to finish; a timeout falls through to the state
            // asserts below.
            for (int i = 0; i < 300 && !disp.IsStartupComplete; i++)
            {
                Commands.RunFrames(1);
            }
            Run("wait 0.2");
            Assert.Equal(MainStateType.InGame, disp.MainState);
            Assert.Equal(GameModeType.Hexplayer, disp.GameMode);
            return disp;
        }

        /// <summary>Runs real-time frames until an active object of that name exists (false after 30 s).</summary>
        public static bool WaitFor(string name)
        {
            // 900 single frames at 30 per second make up the 30 s limit.
            for (int i = 0; i < 900 && GameObject.Find(name) == null; i++)
            {
                Commands.RunFrames(1);
            }
            return GameObject.Find(name) != null;
        }

        /// <summary>Runs real-time frames until the condition holds (false after the given seconds).</summary>
        public static bool WaitUntil(System.Func<bool> condition, double seconds = 15)
        {
            // The loop runs seconds × 30 frames, so the default 15 s gives 450.
            for (int i = 0; i < seconds * 30 && !condition(); i++)
            {
                Commands.RunFrames(1);
            }
            return condition();
        }

        /// <summary>Runs one typed command (click, type, key, tapcell, ...), as the host reads it.</summary>
        public static void Run(string line)
        {
            Assert.True(Commands.Run(line, TextWriter.Null));
        }

        /// <summary>Taps the keypad key that shows this text (as the screen prints it).</summary>
        public static void Keypad(string text)
        {
            FieldScript keypad = GameObject.Find("ChoiceField").GetComponent<FieldScript>();
            for (int x = 0; x < keypad.HpArr.GetColumnCount(); x++)
            {
                for (int y = 0; y < keypad.HpArr.GetRowCount(x); y++)
                {
                    HexaScript key = keypad.HpArr.GetObj(x, y);
                    // Inactive keys are skipped; keys with no text are matched by their Purpose.
                    if (key != null && key.gameObject.activeSelf && (key.Text.Length > 0 ? key.Text : key.Purpose) == text)
                    {
                        HostScene.Run("tapcell ChoiceField " + x + " " + y);
                        return;
                    }
                }
            }
            Assert.Fail("no keypad key " + text);
        }

        /// <summary>Taps the cell, types the value and confirms, with the keypad or with the keyboard.</summary>
        public static void Enter(int x, int y, int value, bool keypad)
        {
            HostScene.Run("tapcell " + x + " " + y);
            // A negative value begins with '-', which the keypad matches by its text and the
            // keyboard sends as Minus.
            foreach (char c in value.ToString())
            {
                if (keypad) Keypad(c.ToString());
                else HostScene.Run("key " + (c == '-' ? "Minus" : "Alpha" + c));
            }
            if (keypad) Keypad("OK");
            else HostScene.Run("key Return");
        }

        /// <summary>What the `screen` command prints.</summary>
        public static string Screen()
        {
            StringWriter screen = new StringWriter();
            // The command's result is not checked; only the printed text is returned.
            Commands.Run("screen", screen);
            return screen.ToString();
        }
    }
}
