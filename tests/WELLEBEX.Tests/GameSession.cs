using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace WELLEBEX.Tests
{
    /// <summary>
    /// Drives the start in-process, as the start program does: a fresh game folder, the log captured, typed commands.
    /// </summary>
    public sealed class GameSession : IDisposable
    {
        private readonly TextWriter _console = Console.Out;
        private readonly StringWriter _log = new StringWriter();
        private readonly bool _ownsRoot;

        public GameSession(string gameRoot = null)
        {
            _ownsRoot = gameRoot == null;
            GameRoot = gameRoot ?? Path.Combine(Path.GetTempPath(), "wellebex-test-" + Guid.NewGuid().ToString("N"));
            Console.SetOut(_log);
            GameHost.Start(GameRoot, _log);
        }

        public string GameRoot { get; }

        /// <summary>Everything logged and printed since the start.</summary>
        public string Log => _log.ToString();

        /// <summary>Runs typed commands, each followed by a frame; returns what they printed.</summary>
        public string Do(params string[] commands) => string.Concat(commands.Select(GameHost.Execute));

        public string Tree(string path = "") => GameHost.Execute(("tree " + path).Trim());

        /// <summary>From the main menu into the game, with one more frame for the pause menu's install.</summary>
        public void StartGame() => Do("click MainMenuCanvas/Buttons/StartHostButton", "wait 0.1");

        public GameObject Find(string path)
        {
            int slash = path.IndexOf('/');
            var root = EngineHost.GetRootObjects().FirstOrDefault(go => go.name == (slash < 0 ? path : path.Substring(0, slash)));
            if (root == null || slash < 0) return root;
            return root.transform.Find(path.Substring(slash + 1))?.gameObject;
        }

        public bool IsActive(string path) => Find(path) is GameObject go && go != null && go.activeInHierarchy;

        public void Dispose()
        {
            GameHost.Stop();
            Console.SetOut(_console);
            if (_ownsRoot) try { Directory.Delete(GameRoot, true); } catch (IOException) { }
        }
    }
}
