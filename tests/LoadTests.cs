/*
 * Checks plugin startup and teardown through the test host. Session.Start boots the game and
 * Play.Capture collects its log. TeamMenuUI state is read by reflection through the Field helper.
 * The first test also covers a menu created after startup and the removal of every Harmony patch
 * once the plugin is destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using Dorberel.FourTeams;
using Example;
using HarmonyLib;
using Landfall.TABS;
using Mod_Name;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FourTeams.Tests
{
    public class LoadTests
    {
        /// <summary>
        /// Reads a private int field of TeamMenuUI by name through Harmony reflection; the unboxing
        /// cast throws if the field holds another type.
        /// </summary>
        private static int Field(TeamMenuUI menu, string name) { return (int)AccessTools.Field(typeof(TeamMenuUI), name).GetValue(menu); }

        [Fact]
        public void LoaderStartsBothPluginsAndTheMultiTeamWindowStaysHidden()
        {
            string log = Play.Capture(Session.Start);
            Assert.Contains("[Info   :Four Teams] Four Teams 1.0.2 loaded", log);
            Assert.DoesNotContain("failed to install", log);
            // Show is called, but the window must stay inactive, so the multi-team menu never
            // opens on its own.
            TeamMenuUI.Instance.Show();
            Assert.False(TeamMenuUI.Instance.gameObject.activeSelf);
            Session.Run("placement");
            Assert.Null(Play.Named<Button>("MultiTeamOpenButton"));

            // A menu added after startup becomes Instance, starts inactive, and already has its
            // collections and both counters set, here 6 and 1000.
            TeamMenuUI late = new GameObject("Late").AddComponent<TeamMenuUI>();
            Assert.False(late.gameObject.activeSelf);
            Assert.Same(late, TeamMenuUI.Instance);
            Assert.NotNull(late.GetAllCustomTeams());
            Assert.NotNull(AccessTools.Field(typeof(TeamMenuUI), "m_teamUIItems").GetValue(late));
            Assert.Equal(new[] { 6, 1000 }, new[] { Field(late, "m_nextTeamId"), Field(late, "m_ffaNextTeamId") });

            UnityEngine.Object.Destroy(Plugin.Instance);
            Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("dorberel.tabs.fourteams"));
        }

        [Fact]
        public void PrepareDataOnlyRaisesCountersAndKeepsCollections()
        {
            Session.Start();
            TeamMenuUI menu = TeamMenuUI.Instance;
            List<TeamMenuUI.CustomTeamData> teams = menu.GetAllCustomTeams();
            AccessTools.Field(typeof(TeamMenuUI), "m_nextTeamId").SetValue(menu, 9);
            AccessTools.Field(typeof(TeamMenuUI), "m_ffaNextTeamId").SetValue(menu, 999);
            // PrepareData lifts m_ffaNextTeamId from 999 to 1000 but leaves m_nextTeamId at 9, and
            // the team list keeps the same instance.
            BackendBridge.PrepareData(menu);
            Assert.Same(teams, menu.GetAllCustomTeams());
            Assert.Equal(new[] { 9, 1000 }, new[] { Field(menu, "m_nextTeamId"), Field(menu, "m_ffaNextTeamId") });
        }
    }
}
