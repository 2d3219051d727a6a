/*
 * Replaces the per-assembly type-listing step of win-condition discovery with LoadTypes, so an
 * assembly that throws ReflectionTypeLoadException contributes its loadable types instead of
 * breaking the search. The step is found by name inside WinConditionFinder's nested <>c type and
 * must return IEnumerable<Type>, or Install throws. Warnings are written at most once per assembly
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using Landfall.TABS.WinConditions;

namespace Dorberel.FourTeams
{
    /// <summary>Keeps win-condition discovery working when an assembly only partially loads;
    /// the readable types of that assembly are still returned.</summary>
    internal static class SafeDiscovery
    {
        private static readonly HashSet<string> reported = new HashSet<string>();
        private static ManualLogSource log;
        public static void Install(Harmony harmony, ManualLogSource logger)
        {
            log = logger;
            Type closure = typeof(WinConditionFinder)
                .GetNestedType("<>c", BindingFlags.NonPublic);
            MethodInfo m = closure == null ? null : AccessTools.Method(
                closure, "<FindWinConditions>b__3_0", null, null);
            if (m == null || m.ReturnType != typeof(IEnumerable<Type>))
                throw new MissingMethodException("WinConditionFinder discovery signature mismatch");
            harmony.Patch(m, prefix: new HarmonyMethod(typeof(SafeDiscovery), nameof(Scan)));
        }
        private static bool Scan(Assembly assembly, ref IEnumerable<Type> __result)
        {
            // Returning false keeps the original from running, so only this result is used.
            __result = LoadTypes(assembly);
            return false;
        }
        public static Type[] LoadTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e)
            {
                // If LoadTypes runs before Install sets the logger, failures are still filtered
                // but not logged.
                if (reported.Add(assembly.FullName) && log != null)
                {
                    log.LogWarning("Partially unloadable assembly: " + assembly.FullName);
                    foreach (Exception load in e.LoaderExceptions ?? new Exception[0])
                        if (load != null) log.LogWarning(load.ToString());
                }
                // Types holds null for each type that failed to load, so those slots are dropped.
                return (e.Types ?? new Type[0]).Where(t => t != null).ToArray();
            }
        }
    }
}
