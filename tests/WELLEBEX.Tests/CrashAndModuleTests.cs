/*
 * Runs the library in a GameSession and checks its crash reporting and some public helpers:
 * missing-API errors from another mod or from the engine log become one popup naming the mod and
 * the library version it needs, a failing module is reported while loading goes on, images load
 * and cache by path, and ZUIAPI reports and closes open menus. Tests drive the UI with game.Do
 * commands and read back game.Log, game.Tree text and EngineHost.QuitRequested. WriteCrashMod must
 * write its plug-in before the session that loads it starts, and TopPopup finds the newest popup
 * to click.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using WELLEBEX.Core;
using WELLEBEX.Example;
using Xunit;

namespace WELLEBEX.Tests
{
    public class CrashAndModuleTests
    {
        /// <summary>
        /// The popup canvas; every crash report is a child of it, and TopPopup takes the last one.
        /// </summary>
        private const string Popups = "InitUI/PopupCanvas";
        /// <summary>
        /// Ends in a slash, so button names are appended straight to it.
        /// </summary>
        private const string PauseButtons = "InGameUICanvas/pausePanel/Buttons/Buttons/";

        // A real 3x2 PNG.
        private static readonly byte[] Png = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAYAAACddGYaAAAAEUlEQVR4nGP4z8DwH4YZkDkAm34L9XKwuTwAAAAASUVORK5CYII=");

        /// <summary>
        /// The emitted mod's Start throws while plug-ins load; the report must name the mod with
        /// the 1.2.0 version from its BepInPlugin attribute, the 0.2.0 minimum from its
        /// BepInDependency printed as v0.2.0+, and this library's v0.1.0.
        /// </summary>
        [Fact]
        public void AnotherModsMissingCall_WaitsForThePopups_NamesTheModAndItsMinimumVersion()
        {
            // A fresh folder for each run under the temp path, so the emitted CrashMod.dll never
            // meets one left by an earlier run.
            string root = Path.Combine(Path.GetTempPath(), "wellebex-crash-" + Guid.NewGuid().ToString("N"));
            WriteCrashMod(Path.Combine(root, "BepInEx", "plugins"));
            using (var game = new GameSession(root))
            {
                // Its Start ran before the main menu (and the popups) existed: the report waited for the scene load.
                Assert.Contains("MissingMethodException: Method 'WELLEBEX.ZUIAPI.OpenQuickMenu' not found.", game.Log);
                string popup = game.Tree(Popups);
                foreach (string part in new[] { "WELLEBEX-LIB CRASH", "Crash Mod (v1.2.0)", "WELLEBEX.ZUIAPI.OpenQuickMenu", "v0.2.0+", "v0.1.0", "Close Game", "Ignore" })
                    Assert.Contains(part, popup);
                // NoButton dismisses without quitting (the Ignore choice); YesButton, pressed
                // further down, requests the quit (Close Game).
                game.Do($"click {Popups}/{TopPopup(game)}/Buttons/NoButton");
                Assert.DoesNotContain("CRASH", game.Tree(Popups));
                Assert.False(EngineHost.QuitRequested);

                // The mod hands in its own error: reflection's wrapper is peeled, the mod is found from the hint.
                Assembly mod = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "CrashMod");
                // True means handled: the TargetInvocationException is unwrapped to the
                // MissingFieldException, whose type and member give the Attempted Call
                // WELLEBEX.ZUIAPI.Theme.
                Assert.True(WELLEBEXCrashHandler.HandleException(
                    new TargetInvocationException(new MissingFieldException("WELLEBEX.ZUIAPI", "Theme")), "Crash Mod settings", mod));
                Assert.Contains("Compatibility crash caught in Crash Mod settings!\n  Mod: Crash Mod (v1.2.0)\n  Attempted Call: WELLEBEX.ZUIAPI.Theme\n  Expected WELLEBEX-Lib: v0.2.0+", game.Log);
                // Returns false: the text mentions WELLEBEX, but it is not a missing-API
                // exception.
                Assert.False(WELLEBEXCrashHandler.HandleException(new InvalidOperationException("WELLEBEX")));
                // Returns false: once the wrapper is peeled, a NullReferenceException is left,
                // which is not a missing-API error.
                Assert.False(WELLEBEXCrashHandler.HandleException(new TargetInvocationException(new NullReferenceException())));
                // Only the popup from the handled Theme error exists; the two rejected errors
                // added none, and the first popup was closed above.
                Assert.Single(game.Find(Popups).transform.Cast<Transform>());
                game.Do($"click {Popups}/{TopPopup(game)}/Buttons/YesButton");
                Assert.True(EngineHost.QuitRequested);

                // Without a minimum version, the library the caller was built against is expected: this one.
                WELLEBEXCrashHandler.HandleException(new MissingFieldException("WELLEBEX.ZUIAPI", "Accent"), "the tests", typeof(CrashAndModuleTests).Assembly);
                Assert.Contains("Expected WELLEBEX-Lib: v0.1.0\n", game.Log);
            }
            // Runs only after the session is disposed at the end of the using block.
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Goes through UnityEngine.Debug.LogException rather than HandleException: a
        /// MissingMethodException on another mod's type and a non-missing-API error that names
        /// WELLEBEX must both be ignored, and only the TypeLoadException for a WELLEBEX type raises
        /// a popup, which names WELLEBEX-Lib (v0.1.0) itself as the mod.
        /// </summary>
        [Fact]
        public void TheEngineLog_RaisesThePopup_OnlyForMissingApiErrorsThatTouchWELLEBEX()
        {
            using (var game = new GameSession())
            {
                UnityEngine.Debug.LogException(new MissingMethodException("OtherMod.Api", "Run"));
                UnityEngine.Debug.LogException(new InvalidOperationException("WELLEBEX.ZUIAPI failed"));
                Assert.DoesNotContain("CRASH", game.Tree(Popups));

                UnityEngine.Debug.LogException(new TypeLoadException("Could not load type 'WELLEBEX.Screens.ScreenTabs'."));
                string popup = game.Tree(Popups);
                Assert.Contains("WELLEBEX-LIB CRASH", popup);
                Assert.Contains("TypeLoadException", popup);
                Assert.Contains("WELLEBEX.Screens.ScreenTabs", popup);
                Assert.Contains("WELLEBEX-Lib (v0.1.0)", popup);

                // A mod's per-frame update logs the same error again in later frames: no second popup.
                game.Do("wait 0.1");
                UnityEngine.Debug.LogException(new TypeLoadException("Could not load type 'WELLEBEX.Screens.ScreenTabs'."));
                Assert.Single(game.Find(Popups).transform.Cast<Transform>());
            }
        }

        /// <summary>
        /// A Harmony prefix makes ExampleModule.Initialize throw before its body runs; the library
        /// must log the failure, report it as a compatibility crash for that module, still finish
        /// loading, and leave the example's EXAMPLES entry out of the menu while its own
        /// WELLEBEX-LIB entry stays.
        /// </summary>
        [Fact]
        public void AModuleThatThrows_IsReported_AndTheLibraryStillStarts()
        {
            // A distinct Harmony id, so UnpatchAll in finally removes only this test's patch.
            var harmony = new Harmony("wellebex.tests.failing-module");
            harmony.Patch(AccessTools.Method(typeof(ExampleModule), nameof(ExampleModule.Initialize)),
                prefix: new HarmonyMethod(typeof(CrashAndModuleTests), nameof(FailInitialize)));
            try
            {
                using (var game = new GameSession())
                {
                    Assert.Contains("Failed to initialize module WELLEBEX.Example.ExampleModule: System.MissingMethodException", game.Log);
                    Assert.Contains("Compatibility crash caught in Module 'WELLEBEX.Example.ExampleModule'!", game.Log);
                    // The failed module is not counted, yet loading still reaches its summary
                    // line.
                    Assert.Contains("loaded successfully with 0 module(s)!", game.Log);
                    Assert.DoesNotContain("Loaded modular extension", game.Log);
                    Assert.Contains("WELLEBEX.Core.IZUIModule.Setup", game.Tree(Popups));

                    game.Do($"click {Popups}/{TopPopup(game)}/Buttons/NoButton");
                    // Do runs both commands, and its returned text is read as the tree of the
                    // opened MORE menu.
                    string menu = game.Do("click MainMenuCanvas/Buttons/WELLEBEX_MoreButton", "tree MainMenuCanvas/Buttons");
                    Assert.Contains("\"WELLEBEX-LIB\"", menu);
                    Assert.DoesNotContain("EXAMPLES", menu);
                }
            }
            finally
            {
                // Harmony patches apply to the whole process, so the patch must go even when an
                // assertion fails, or later sessions would load a throwing ExampleModule.
                harmony.UnpatchAll(harmony.Id);
            }
        }

        /// <summary>
        /// A prefix with no parameters; the exception it throws leaves ExampleModule.Initialize as
        /// if the method itself had thrown.
        /// </summary>
        private static void FailInitialize() => throw new MissingMethodException("WELLEBEX.Core.IZUIModule", "Setup");

        /// <summary>
        /// A relative name is found under the plug-in folder (star), under the BepInEx root
        /// (icons/moon) or in the working folder (the sun file); star by bare name and by full path
        /// gives one cached Sprite, and each Sprite is named after its file without extension.
        /// </summary>
        [Fact]
        public void Images_LoadFromTheGameFolders_CachedByPath_AndFromBytes()
        {
            using (var game = new GameSession())
            {
                File.WriteAllBytes(Path.Combine(Paths.PluginPath, "star.png"), Png);
                Directory.CreateDirectory(Path.Combine(Paths.BepInExRootPath, "icons"));
                File.WriteAllBytes(Path.Combine(Paths.BepInExRootPath, "icons", "moon.png"), Png);
                // A unique file name keeps repeated runs from sharing the working-folder file,
                // which the finally block removes even when an assertion fails.
                string inWorkingFolder = "wellebex-sun-" + Guid.NewGuid().ToString("N") + ".png";
                File.WriteAllBytes(inWorkingFolder, Png);
                try
                {
                    Sprite star = WELLEBEXImage.Load("star.png");
                    Assert.Equal(("star", 3, 2), (star.name, star.texture.width, star.texture.height));
                    Assert.Same(star, WELLEBEXImage.Load(Path.Combine(Paths.PluginPath, "star.png")));
                    Assert.Equal("moon", WELLEBEXImage.Load("icons/moon.png").name);
                    Assert.Equal(Path.GetFileNameWithoutExtension(inWorkingFolder), WELLEBEXImage.Load(inWorkingFolder).name);

                    // A name found nowhere gives null and a warning, not an exception.
                    Assert.Null(WELLEBEXImage.Load("missing.png"));
                    Assert.Contains("[WELLEBEXImage] Image file or embedded resource not found:", game.Log);
                    Assert.Equal(3, WELLEBEXImage.LoadFromBytes(Png).texture.width);
                    // Bytes that are not an image give null rather than a Sprite.
                    Assert.Null(WELLEBEXImage.LoadFromBytes(Encoding.UTF8.GetBytes("not an image")));
                    Assert.Null(WELLEBEXImage.LoadEmbedded("nothing-embedded.png"));

                    // Empties the path cache, so the next Load builds a new Sprite instead of
                    // returning star.
                    WELLEBEXImage.ClearCache();
                    Assert.NotSame(star, WELLEBEXImage.Load("star.png"));
                }
                finally
                {
                    File.Delete(inWorkingFolder);
                }
            }
        }

        /// <summary>
        /// Opens MORE, its slot 0 and that submenu's slot 1, which shows a panel rather than a
        /// screen, then checks that CloseActivePanel shuts only the panel and leaves the pause menu
        /// up, that CloseAll shuts both, and that the screen and the pause menu each have their own
        /// close call.
        /// </summary>
        [Fact]
        public void ZUIAPI_TellsWhatIsOpen_AndClosesIt()
        {
            using (var game = new GameSession())
            {
                game.StartGame();
                Assert.False(ZUIAPI.IsPauseMenuOpen);
                game.Do("key Escape", $"click {PauseButtons}WELLEBEX_PauseMoreButton", $"click {PauseButtons}WELLEBEX_PauseSlot_0", $"click {PauseButtons}WELLEBEX_PauseSlot_1");
                Assert.True(ZUIAPI.IsPauseMenuOpen && ZUIAPI.IsPanelOpen && !ZUIAPI.IsScreenOpen);

                ZUIAPI.CloseActivePanel();
                Assert.False(ZUIAPI.IsPanelOpen);
                Assert.True(game.IsActive("InGameUICanvas/pausePanel"));

                // The pause buttons still show the same submenu after the panel closed, so slot 1
                // reopens the panel directly.
                game.Do($"click {PauseButtons}WELLEBEX_PauseSlot_1");
                Assert.True(ZUIAPI.IsPanelOpen);
                ZUIAPI.CloseAll();
                Assert.False(ZUIAPI.IsPanelOpen || ZUIAPI.IsPauseMenuOpen);
                Assert.False(game.IsActive("InGameUICanvas/pausePanel"));

                // The example module's screen (EXAMPLES > SCREEN).
                game.Do("key Escape", $"click {PauseButtons}WELLEBEX_PauseMoreButton", $"click {PauseButtons}WELLEBEX_PauseSlot_1", $"click {PauseButtons}WELLEBEX_PauseSlot_3");
                Assert.True(ZUIAPI.IsScreenOpen);
                ZUIAPI.CloseActiveScreen();
                Assert.False(ZUIAPI.IsScreenOpen);

                game.Do("key Escape");
                Assert.True(game.IsActive("InGameUICanvas/pausePanel"));
                ZUIAPI.ClosePauseMenu();
                Assert.False(game.IsActive("InGameUICanvas/pausePanel"));
            }
        }

        /// <summary>
        /// The newest popup is the canvas's last child; the canvas must hold at least one popup.
        /// </summary>
        private static string TopPopup(GameSession game)
        {
            Transform popups = game.Find(Popups).transform;
            return popups.GetChild(popups.childCount - 1).name;
        }

        // Another mod built against a newer WELLEBEX-Lib: [BepInDependency("mods.jalnodor.zuilib", "0.2.0")], and its Start
        // calls ZUIAPI.OpenQuickMenu, which this version lacks, without catching the error.
        private static string WriteCrashMod(string plugins)
        {
            // A PersistedAssemblyBuilder can be saved to disk, so BepInEx loads the mod from the
            // plugins folder like any other DLL; typeof(object).Assembly serves as its core
            // library.
            var assembly = new PersistedAssemblyBuilder(new AssemblyName("CrashMod"), typeof(object).Assembly);
            // Deriving from BaseUnityPlugin makes the type a BepInEx plug-in, whose Start runs
            // once it is loaded.
            TypeBuilder type = assembly.DefineDynamicModule("CrashMod").DefineType("CrashMod.CrashModPlugin", TypeAttributes.Public, typeof(BaseUnityPlugin));
            // GetConstructors()[0] takes BepInPlugin's first constructor, given the GUID, the name
            // and the 1.2.0 version the popup shows.
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(BepInPlugin).GetConstructors()[0], new object[] { "test.crashmod", "Crash Mod", "1.2.0" }));
            // The second argument is the 0.2.0 minimum that the report prints as v0.2.0+.
            type.SetCustomAttribute(new CustomAttributeBuilder(typeof(BepInDependency).GetConstructor(new[] { typeof(string), typeof(string) }), new object[] { "mods.jalnodor.zuilib", "0.2.0" }));
            type.DefineDefaultConstructor(MethodAttributes.Public);
            // DefineMethod with no return type gives a parameterless void Start.
            ILGenerator il = type.DefineMethod("Start", MethodAttributes.Private).GetILGenerator();
            // The IL performs typeof(ZUIAPI).InvokeMember("OpenQuickMenu", InvokeMethod | Public |
            // Static, null, null, null) through reflection, because a method this library lacks
            // cannot be referenced directly; binding finds nothing and throws, uncaught, the
            // MissingMethodException the first test expects.
            il.Emit(OpCodes.Ldtoken, typeof(ZUIAPI));
            il.Emit(OpCodes.Call, typeof(Type).GetMethod(nameof(Type.GetTypeFromHandle)));
            il.Emit(OpCodes.Ldstr, "OpenQuickMenu");
            il.Emit(OpCodes.Ldc_I4, (int)(BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Static));
            // Three nulls: the default binder, no target object for a static call, and no
            // arguments.
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Callvirt, typeof(Type).GetMethod(nameof(Type.InvokeMember), new[] { typeof(string), typeof(BindingFlags), typeof(Binder), typeof(object), typeof(object[]) }));
            // InvokeMember returns an object; popping it leaves the stack empty, as ret in a void
            // method requires.
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Ret);
            // The type must be created before Save writes the assembly.
            type.CreateType();
            Directory.CreateDirectory(plugins);
            string path = Path.Combine(plugins, "CrashMod.dll");
            assembly.Save(path);
            return path;
        }
    }
}
