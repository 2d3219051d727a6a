/*
 * Keeps the dependency's TeamMenuUI usable as a team data store while its own window and open
 * button stay hidden. Install adds first-priority prefixes that skip Initialize and Show, and
 * makes TryInstallOpenButton report success without running. Ensure then returns a live instance:
 * either the existing singleton, or a new hidden component created under the caller's transform.
 * PrepareData runs on both paths, so the team list, item dictionary and id counters hold usable
 * values before other code reads them.
 */
using HarmonyLib;
using Landfall.TABS;
using Mod_Name;
using System;
using System.Reflection;
using UnityEngine;

namespace Dorberel.FourTeams
{
    /*
     * Foreign Forces can provide the complete native four-team backend, but it also installs its
     * own settings window. This file stops only that foreign window and preserves all Multi-Team state.
     */
    internal static class BackendBridge
    {
        /// <summary>
        /// s_instance is static, so Ensure and InitializeState write it with a null target.
        /// </summary>
        private static readonly FieldInfo Singleton = AccessTools.Field(typeof(TeamMenuUI), "s_instance");
        private static readonly FieldInfo Teams = AccessTools.Field(typeof(TeamMenuUI), "m_customTeams");
        private static readonly FieldInfo Items = AccessTools.Field(typeof(TeamMenuUI), "m_teamUIItems");
        private static readonly FieldInfo NextId = AccessTools.Field(typeof(TeamMenuUI), "m_nextTeamId");
        private static readonly FieldInfo FfaId = AccessTools.Field(typeof(TeamMenuUI), "m_ffaNextTeamId");
        /// <summary>
        /// Passing true makes GetType throw when the type is absent, which surfaces when this class
        /// is first used; a missing method instead leaves Restore null, which RestorePending
        /// checks.
        /// </summary>
        private static readonly MethodInfo Restore = AccessTools.Method(
            typeof(TeamMenuUI).Assembly.GetType("Mod_Name.MultiTeamCampaignSerialization", true),
            "RestorePendingTeamMaterials");

        internal static void Install(Harmony harmony)
        {
            // Returning false from these prefixes skips the original method bodies, so the window
            // is never built or shown.
            harmony.Patch(AccessTools.Method(typeof(TeamMenuUI), "Initialize"),
                prefix: new HarmonyMethod(typeof(BackendBridge), nameof(InitializeState)) { priority = Priority.First });
            harmony.Patch(AccessTools.Method(typeof(TeamMenuUI), "Show"),
                prefix: new HarmonyMethod(typeof(BackendBridge), nameof(SuppressWindow)) { priority = Priority.First });

            Type input = typeof(TeamMenuUI).Assembly.GetType("Mod_Name.MultiTeamInputPatches", true);
            harmony.Patch(AccessTools.Method(input, "TryInstallOpenButton"),
                prefix: new HarmonyMethod(typeof(BackendBridge), nameof(SuppressExtraButton)) { priority = Priority.First });
            // Patching only affects later calls, so a button that already exists is deactivated
            // here.
            GameObject button = AccessTools.Field(input, "s_openButton").GetValue(null) as GameObject;
            if (button != null) button.SetActive(false);
        }

        /// <summary>
        /// Setting __result to true reports success to callers, while returning false skips
        /// creating the button.
        /// </summary>
        private static bool SuppressExtraButton(ref bool __result)
        {
            __result = true;
            return false;
        }

        private static bool InitializeState(TeamMenuUI __instance)
        {
            PrepareData(__instance);
            Singleton.SetValue(null, __instance);
            Hide(__instance);
            return false;
        }

        private static bool SuppressWindow(TeamMenuUI __instance)
        {
            Hide(__instance);
            return false;
        }

        /// <summary>
        /// Only missing or too-low values are replaced, so existing teams and counters survive
        /// repeated calls; for example NextId 3 becomes 6, 8 stays 8, and FfaId 250 becomes 1000.
        /// </summary>
        internal static void PrepareData(TeamMenuUI menu)
        {
            if (Teams.GetValue(menu) == null)
                Teams.SetValue(menu, new System.Collections.Generic.List<TeamMenuUI.CustomTeamData>());
            if (Items.GetValue(menu) == null)
                Items.SetValue(menu, new System.Collections.Generic.Dictionary<Team, GameObject>());
            if ((int)NextId.GetValue(menu) < 6) NextId.SetValue(menu, 6);
            if ((int)FfaId.GetValue(menu) < 1000) FfaId.SetValue(menu, 1000);
        }

        private static void Hide(TeamMenuUI menu)
        {
            if (menu != null && menu.gameObject.activeSelf) menu.gameObject.SetActive(false);
        }

        /// <summary>
        /// The new GameObject is made inactive before AddComponent, so the component's Awake and
        /// OnEnable are held back. Parenting it to owner ties its lifetime to that transform.
        /// </summary>
        internal static TeamMenuUI Ensure(Transform owner)
        {
            TeamMenuUI menu = TeamMenuUI.Instance;
            if (menu == null)
            {
                var go = new GameObject("FourTeamsState");
                go.SetActive(false);
                go.transform.SetParent(owner, false);
                menu = go.AddComponent<TeamMenuUI>();
                PrepareData(menu);
                Singleton.SetValue(null, menu);
            }
            else
            {
                PrepareData(menu);
                Hide(menu);
            }
            return menu;
        }

        /// <summary>
        /// Plugin.Update calls this on every placement poll.
        /// </summary>
        internal static void RestorePending()
        {
            if (Restore != null) Restore.Invoke(null, null);
        }
    }
}
