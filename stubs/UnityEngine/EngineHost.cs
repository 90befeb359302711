// Not part of Unity: the driving surface of this Unity engine stand-in, used by the game stand-in, the start and the tests.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static bool QuitRequested { get; internal set; }

        // Destroys every object (OnDisable/OnDestroy run) and forgets scenes, prefabs, timers, coroutines, time, keys and handlers.
        public static void Reset()
        {
            Engine.Reset();
            EventSystem.ResetForHost();
            QuitRequested = false;
            SceneManager.ClearHandlers();
            Application.ClearHandlers();
        }

        public static void RegisterScene(string name, Action build) => Engine.sceneBuilders[name] = build;

        public static void Step() => Engine.Step();

        public static void RunSeconds(float seconds)
        {
            int frames = (int)Math.Round(seconds * 60f);
            for (int i = 0; i < frames; i++) Engine.Step();
        }

        public static void PressKey(KeyCode key) => Input.pending.Add(key);

        public static void MakePrefab(GameObject root) => Engine.MakePrefab(root);

        public static bool Click(GameObject target) => PointerDispatch.Click(target);
        public static void PointerEnter(GameObject target) => PointerDispatch.Enter(target);
        public static void PointerExit(GameObject target) => PointerDispatch.Exit(target);

        // The active scene's roots in order, then the DontDestroyOnLoad roots.
        public static IEnumerable<GameObject> GetRootObjects()
        {
            var list = Engine.SceneRoots(Engine.activeScene);
            list.AddRange(Engine.SceneRoots(Engine.ddolScene));
            return list;
        }
    }
}
