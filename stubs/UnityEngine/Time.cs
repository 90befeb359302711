// Stand-in for the Unity engine's UnityEngine.Time: a fixed 1/60 s frame driven by EngineHost.Step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double scaled, unscaled, realtime;

        public static int frameCount { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static float time => (float)scaled;
        public static float unscaledTime => (float)unscaled;
        public static float realtimeSinceStartup => (float)realtime;

        // The clocks and the frame count go on across a reset, as a process's clock does, so no frame or time that a
        // plug-in's static state remembers lies ahead of them.
        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = 1f / 60f;
            timeScale = 1f;
        }

        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = 1f / 60f;
            deltaTime = unscaledDeltaTime * timeScale;
            scaled += deltaTime;
            unscaled += unscaledDeltaTime;
            realtime += unscaledDeltaTime;
        }
    }
}
