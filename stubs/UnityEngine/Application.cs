// Stand-in for the Unity engine's UnityEngine.Application: the log event and Quit (recorded in EngineHost.QuitRequested).
namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Only sets EngineHost.QuitRequested, whereas Unity's Quit shuts the running player down.
        /// </summary>
        public static void Quit() => EngineHost.QuitRequested = true;

        internal static void ClearHandlers() => logMessageReceived = null;

        internal static void Raise(string condition, string stackTrace, LogType type)
        {
            try { logMessageReceived?.Invoke(condition, stackTrace, type); }
            catch { }
        }
    }
}
