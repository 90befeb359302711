/*
 * Boots a session in a new temporary root and checks the startup log, the main menu buttons, and
 * that Escape opens and closes the pause panel in game. It then edits the config file the first
 * run wrote so that example modules are off, and boots a second session on the same root. That
 * session must load zero modules and show no EXAMPLES entry under More. The folder is deleted at
 * the end.
 */
using System.IO;
using Xunit;

namespace WELLEBEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_InstallsBothMenus_PausesOnEscape_AndReadsItsConfigNextTime()
        {
            // A unique folder per run keeps config from other runs out of this one.
            string root = Path.Combine(Path.GetTempPath(), "wellebex-start-" + System.Guid.NewGuid().ToString("N"));
            using (var game = new GameSession(root))
            {
                Assert.Contains("WELLEBEX-Lib v0.1.0 initializing...", game.Log);
                Assert.Contains("[WELLEBEXMainMenu] Main Menu Tabbed Mode successfully installed!", game.Log);
                Assert.Contains("loaded successfully with 1 module(s)!", game.Log);
                string menu = game.Tree("MainMenuCanvas");
                foreach (string button in new[] { "StartHostButton", "FindGameButton", "SettingsButton", "QuitGameButton", "\"MORE\"" })
                    Assert.Contains(button, menu);

                game.StartGame();
                // Searching only past the main-menu install line makes the match prove a second,
                // in-game install.
                Assert.Contains("Tabbed Mode successfully installed!", game.Log.Substring(game.Log.IndexOf("Main Menu Tabbed Mode") + 30));
                game.Do("key Escape");
                Assert.True(game.IsActive("InGameUICanvas/pausePanel"));
                game.Do("key Escape");
                Assert.False(game.IsActive("InGameUICanvas/pausePanel"));
            }

            string config = Path.Combine(root, "BepInEx", "config", "mods.jalnodor.zuilib.cfg");
            // Both the path and the exact "EnableExampleModules = true" text must match what the
            // first session wrote, or the replace silently changes nothing.
            File.WriteAllText(config, File.ReadAllText(config).Replace("EnableExampleModules = true", "EnableExampleModules = false"));
            using (var again = new GameSession(root))
            {
                Assert.Contains("loaded successfully with 0 module(s)!", again.Log);
                Assert.DoesNotContain("EXAMPLES", again.Do("click MainMenuCanvas/Buttons/WELLEBEX_MoreButton", "tree MainMenuCanvas"));
            }
            Directory.Delete(root, true);
        }
    }
}
