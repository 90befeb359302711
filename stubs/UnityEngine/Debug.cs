// Stand-in for the Unity engine's UnityEngine.Debug: log lines to standard output as BepInEx shows the Unity log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Info   ", message?.ToString(), "", LogType.Log);
        public static void LogWarning(object message) => Write("Warning", message?.ToString(), "", LogType.Warning);
        public static void LogError(object message) => Write("Error  ", message?.ToString(), "", LogType.Error);

        public static void LogException(Exception exception)
        {
            if (exception is System.Reflection.TargetInvocationException { InnerException: not null } tie) exception = tie.InnerException;
            // The engine's trace has no reflection frames (messages are invoked through MethodInfo.Invoke here).
            var lines = (exception.StackTrace ?? "").Split('\n');
            var trace = string.Join("\n", Array.FindAll(lines, l => !l.Contains(" System.Reflection.") && !l.Contains(" System.RuntimeMethodHandle.")));
            Write("Error  ", $"{exception.GetType().Name}: {exception.Message}", trace, LogType.Exception);
        }

        private static void Write(string level, string condition, string stackTrace, LogType type)
        {
            Console.Out.WriteLine($"[{level}: Unity Log] {condition}");
            if (!string.IsNullOrEmpty(stackTrace)) Console.Out.WriteLine(stackTrace);
            Application.Raise(condition, stackTrace, type);
        }
    }
}
