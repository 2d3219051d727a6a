// Stand-in for the mod loader: plugin attributes, the plugin base class, log sources, the loading of
// plugins, and the Harmony extension that the loader's own Harmony build provides.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { this.DependencyGUID = DependencyGUID; this.Flags = Flags; }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            // Without a BepInPlugin attribute, the log source here is named after the type,
            // whereas BepInEx throws from this constructor in that case.
            Logger = new ManualLogSource(info != null ? info.Name : GetType().Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }
        public void LogInfo(object data) { Log("Info", data); }
        public void LogWarning(object data) { Log("Warning", data); }
        public void LogError(object data) { Log("Error", data); }
        private void Log(string level, object data) { Console.WriteLine("[" + level.PadRight(7) + ":" + SourceName + "] " + data); }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource log = new ManualLogSource("BepInEx");

        /// <summary>
        /// Creates every plugin found in the assemblies, dependencies first, on one object kept across
        /// scene loads. A plugin whose hard dependency is absent is refused.
        /// </summary>
        public static GameObject Load(params Assembly[] assemblies)
        {
            // Two plugins with the same GUID make ToDictionary throw here, whereas BepInEx keeps
            // the newest version and skips the rest with a warning. This stub also checks no
            // dependency versions.
            Dictionary<string, Type> plugins = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .ToDictionary(t => t.GetCustomAttribute<BepInPlugin>().GUID);
            GameObject manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            Dictionary<string, bool> loaded = new Dictionary<string, bool>();
            foreach (string guid in plugins.Keys) Load(guid, plugins, loaded, manager);
            return manager;
        }

        private static bool Load(string guid, Dictionary<string, Type> plugins, Dictionary<string, bool> loaded, GameObject manager)
        {
            if (loaded.TryGetValue(guid, out bool done)) return done;
            loaded[guid] = false;
            Type type = plugins[guid];
            BepInPlugin info = type.GetCustomAttribute<BepInPlugin>();
            foreach (BepInDependency dependency in type.GetCustomAttributes<BepInDependency>())
            {
                if ((dependency.Flags & BepInDependency.DependencyFlags.HardDependency) == 0) continue;
                if (!plugins.ContainsKey(dependency.DependencyGUID) || !Load(dependency.DependencyGUID, plugins, loaded, manager))
                {
                    log.LogError("Could not load [" + info.Name + " " + info.Version + "] because it has a missing dependency: " + dependency.DependencyGUID);
                    return false;
                }
            }
            log.LogInfo("Loading [" + info.Name + " " + info.Version + "]");
            manager.AddComponent(type);
            return loaded[guid] = true;
        }
    }
}

namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>Removes every patch made under this instance's id.</summary>
        public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); }
    }
}
