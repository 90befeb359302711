// Stand-in for BepInEx 5's Chainloader: loads BepInEx/plugins, orders the plug-ins by [BepInDependency] and adds each to one kept object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        public static void Start(string gameRoot)
        {
            Paths.SetGameRoot(gameRoot);
            Directory.CreateDirectory(Paths.PluginPath);
            Directory.CreateDirectory(Paths.ConfigPath);
            File.WriteAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), "");
            PluginInfos.Clear();
            var log = new ManualLogSource("BepInEx");

            var found = new Dictionary<string, (PluginInfo Info, Type Type)>();
            foreach (string path in Directory.GetFiles(Paths.PluginPath, "*.dll"))
            {
                foreach (Type type in LoadAssembly(path).GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null) continue;
                    var info = new PluginInfo { Metadata = metadata, Dependencies = type.GetCustomAttributes<BepInDependency>().ToList(), Location = path };
                    // A repeated GUID silently keeps the last type found; BepInEx itself loads one
                    // plug-in per GUID and logs the others as skipped.
                    found[metadata.GUID] = (info, type);
                }
            }

            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            var loaded = new HashSet<string>();
            void Load(string guid)
            {
                if (!loaded.Add(guid)) return;
                var (info, type) = found[guid];
                foreach (var dependency in info.Dependencies)
                    if (found.ContainsKey(dependency.DependencyGUID)) Load(dependency.DependencyGUID);
                log.LogInfo($"Loading [{info.Metadata.Name} {info.Metadata.Version}]");
                PluginInfos[guid] = info;
                info.Instance = (BaseUnityPlugin)manager.AddComponent(type);
            }
            foreach (string guid in found.Keys.ToList()) Load(guid);
            log.LogInfo("Chainloader startup complete");
        }

        // An assembly the process already resolves by name (the start's own output, a test's references) is used as it is,
        // so that one copy of each plug-in is loaded.
        private static Assembly LoadAssembly(string path)
        {
            try { return Assembly.Load(AssemblyName.GetAssemblyName(path)); }
            catch (FileNotFoundException) { return Assembly.LoadFrom(path); }
        }
    }
}
