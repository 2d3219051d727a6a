/*
 * Patches the game's territory, placement and cursor-team queries with Harmony so that, while
 * zones are active, they answer from Plugin.Layout's four zones, and hides the native edge effect
 * while zones are drawn. Install must run once before use and throws MissingMethodException if any
 * target is not found. Zone indices become teams through the teams array, and a negative zone
 * leaves the earlier answer alone.
 */
using System;
using System.Reflection;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.TeamEdge;
using Landfall.TABS.UnitPlacement;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Dorberel.FourTeams
{
    /// <summary>Makes every gameplay zone authority answer consistently with the four-team layout.</summary>
    internal static class PlacementZones
    {
        /// <summary>
        /// Zone i belongs to teams[i], so zone 2 maps to purple (4), not to team 2.
        /// </summary>
        private static readonly Team[] teams = { Team.Red, Team.Blue, Team.Red5, Team.Red6 };
        public static void Install(Harmony h)
        {
            Post(h, typeof(SceneSettings), "GetTeamTerritoryInternal", nameof(Territory));
            Post(h, typeof(BrushBehaviourBase), "GetTeamAreaAtPosition", nameof(Area));
            Post(h, typeof(BrushBehaviourBase), "CanPlace", nameof(CanPlace));
            Post(h, typeof(UnitPlacementBrush), "GetTeamAtCursorPosition", nameof(Cursor));
            MethodInfo m = AccessTools.Method(typeof(TeamEdgeRenderer), "RenderEdge", null, null);
            if (m == null) throw new MissingMethodException("TeamEdgeRenderer.RenderEdge");
            h.Patch(m, prefix: new HarmonyMethod(typeof(PlacementZones), nameof(NativeEdge)));
        }
        /// <summary>
        /// Postfixes run at the lowest priority and after the named patches, so their result
        /// overwrites any answer those patches gave.
        /// </summary>
        private static void Post(Harmony h, Type type, string target, string patch)
        {
            MethodInfo m = AccessTools.Method(type, target, null, null);
            if (m == null) throw new MissingMethodException(type.FullName, target);
            h.Patch(m, postfix: new HarmonyMethod(typeof(PlacementZones), patch) { priority = Priority.Last,
                after = new[] { "Mod_Name.MultiTeamInput", "Mod_Name.MultiTeam" } });
        }
        private static void Area(Vector3 position, ref Quaternion rotation, ref Team __result)
        {
            if (!Plugin.ZonesActive) return;
            // Wraps the brush's answer in the territory result type so Territory decides both
            // queries with one rule.
            SceneSettings.TeamRequestReslut result = new SceneSettings.TeamRequestReslut { Team = __result };
            Territory(position, ref rotation, ref result);
            __result = result.Team;
        }
        /// <summary>
        /// On a border (zone -1) the earlier answer stands, as in Cursor.
        /// </summary>
        private static void Territory(Vector3 position, ref Quaternion rotation, ref SceneSettings.TeamRequestReslut __result)
        {
            if (!Plugin.ZonesActive) return;
            int zone = Plugin.Layout.At(position.x, position.z);
            if (zone >= 0) __result.Team = teams[zone];
        }
        private static void CanPlace(Team team, ref Vector3 position, ref bool __result)
        {
            if (!Plugin.ZonesActive) return;
            int zone = Plugin.Layout.At(position.x, position.z);
            // This postfix can only veto: a border point, or a zone owned by another team, turns
            // true into false, as when Blue tries zone 2, which belongs to Red5; it never allows
            // what the game refused.
            if (zone < 0 || team != teams[zone]) __result = false;
        }
        private static void Cursor(UnitPlacementBrush __instance, ref Team __result)
        {
            if (!Plugin.ZonesActive) return;
            Vector3 hit;
            // If the map raycast misses, the cursor team from earlier code stands.
            if (__instance.RaycastMap(out hit))
            {
                int zone = Plugin.Layout.At(hit.x, hit.z);
                if (zone >= 0) __result = teams[zone];
            }
        }
        private static bool NativeEdge(TeamEdgeRenderer __instance, PostProcessRenderContext context, ref PropertySheet __result)
        {
            if (!Plugin.ZonesDrawn) return true;
            // Returning false skips RenderEdge entirely; RenderNothing is looked up and invoked by
            // reflection on each call, and its sheet becomes the result.
            __result = (PropertySheet)AccessTools.Method(
                typeof(TeamEdgeRenderer), "RenderNothing", null, null).Invoke(__instance, new object[] { context });
            return false;
        }
    }
}
