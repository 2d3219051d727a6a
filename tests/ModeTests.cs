/*
 * Drives the four-team row in the additional settings side panel through Session.Run commands. It
 * checks the row's label, the added teams, the scene edge shape, where the row sits, recovery
 * after a reload, and retry after a failed attach. Panel finds the single side panel component,
 * including inactive objects.
 */
using System.Linq;
using Dorberel.FourTeams;
using Example;
using Landfall.TABS;
using Mod_Name;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FourTeams.Tests
{
    public class ModeTests
    {
        private static AdditionalSettingsSidePanelComponent Panel() { return Resources.FindObjectsOfTypeAll<AdditionalSettingsSidePanelComponent>().Single(); }

        [Fact]
        public void RowEnablesFourTeamsAndDisablingWaitsForExtraUnitsToBeCleared()
        {
            Session.Start();
            Session.Run("placement");
            Session.Run("panel open");
            Assert.Equal("Enable 4 teams", Play.Label);
            Assert.True(Play.Named<Button>("FourTeamsModeRow").gameObject.activeInHierarchy);
            Assert.Equal(84, Play.Named<FourHeadsIcon>("FourTeamsIcon").vertices.currentVertCount);
            Session.Run("click FourTeamsModeRow");
            Assert.Equal("Return to 2 teams", Play.Label);
            // Enabling adds Red5 as Purple and Red6 as Yellow, using the third and fourth plugin
            // colors, and switches the scene edge to a circle.
            Assert.Equal(new[] { (Team.Red5, "Purple", Plugin.Colors[2]), (Team.Red6, "Yellow", Plugin.Colors[3]) },
                TeamMenuUI.Instance.GetAllCustomTeams().Select(t => (t.team, t.name, t.color)));
            SceneSettings scene = SceneSettings.Instance;
            Assert.Equal(TeamEdge.EdgeType.Circle, scene.m_EdgeType);
            Assert.InRange(scene.m_CircleRadius, 6f, 50f);
            // The radius is the stripe half width times 1.4, clamped to 6..50; for example, a half
            // width of 10 gives 14.
            Assert.Equal(scene.m_CircleRadius, Mathf.Clamp((float)Plugin.Layout.StripeHalfWidth * 1.4f, 6f, 50f), 3);
            Session.Run("click FourTeamsModeRow");
            // Disabling restores the Line5 edge and the enable label.
            Assert.Equal(TeamEdge.EdgeType.Line5, scene.m_EdgeType);
            Assert.Equal("Enable 4 teams", Play.Label);

            Session.Run("click FourTeamsModeRow");
            // With a unit at (20, 20), which lies in Red5's quadrant, disabling is refused, the
            // label asks for the units to be cleared, and the mode stays on.
            Play.Place(20, 20);
            Session.Run("click FourTeamsModeRow");
            Assert.Equal("Clear purple and yellow units first", Play.Label);
            Assert.True(Plugin.Instance.FourEnabled);
            // The refusal text is temporary; after the wait the label reads "Return to 2 teams"
            // again.
            Session.Run("wait 4");
            Assert.Equal("Return to 2 teams", Play.Label);
            Session.Run("panel background");
            // After the panel background command the row is not interactable.
            Assert.False(Play.Named<Button>("FourTeamsModeRow").interactable);
        }

        [Fact]
        public void RowSitsUnderTheLowestNativeButtonOrInTheLayoutGroup()
        {
            Session.Start();
            Session.Run("placement");
            Session.Run("panel open");
            // With no layout group the row goes under the lowest native button: 160 - 36 - 12 - 36
            // gives y = 76.
            Assert.Equal(new Vector3(0f, 160f - 36f - 12f - 36f, 0f), Play.Named<Button>("FourTeamsModeRow").transform.localPosition);

            Session.Start();
            // With a VerticalLayoutGroup the row is left at the origin for the group to place, and
            // it gets a LayoutElement with preferred height 72.
            Panel().m_ButtonsContainer.gameObject.AddComponent<VerticalLayoutGroup>();
            Session.Run("placement");
            Button row = Play.Named<Button>("FourTeamsModeRow");
            Assert.Equal(72f, row.GetComponent<LayoutElement>().preferredHeight);
            Assert.Equal(Vector3.zero, row.transform.localPosition);
        }

        [Fact]
        public void ModeComesBackAfterAReloadWithExtraUnits()
        {
            Play.FourTeams();
            Play.Place(20, 20);
            // A reload with an extra unit placed turns the mode off at first; a quarter second
            // later it is back on, using stripes instead of the circle.
            GameHost.ReloadBattle();
            Assert.False(Plugin.Instance.FourEnabled);
            Session.Wait(.25f);
            Assert.True(Plugin.Instance.FourEnabled);
            Assert.False(Plugin.Layout.Circle);
        }

        [Fact]
        public void EnablingWithoutSceneSettingsShowsTheFailure()
        {
            Session.Start();
            Session.Run("placement");
            Session.Run("panel open");
            // Without SceneSettings, enabling fails, the label points to the log, and the mode
            // stays off.
            UnityEngine.Object.Destroy(SceneSettings.Instance.gameObject);
            Session.Run("click FourTeamsModeRow");
            Assert.Equal("Could not enable teams; see LogOutput.log", Play.Label);
            Assert.False(Plugin.Instance.FourEnabled);
        }

        [Fact]
        public void FailedAttachWaitsTenSecondsBeforeTheNextTry()
        {
            Session.Start();
            AdditionalSettingsSidePanelComponent panel = Panel();
            Button native = panel.m_MapSettingsButton;
            // The native map settings button is swapped for a plain button with only a label, so
            // the attach at placement fails; the native button is put back right after.
            GameObject plain = new GameObject("PlainButton");
            panel.m_MapSettingsButton = plain.AddComponent<Button>();
            TextMeshProUGUI label = new GameObject("Label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            label.font = native.GetComponentInChildren<TextMeshProUGUI>(true).font;
            label.transform.SetParent(plain.transform);
            Session.Run("placement");
            panel.m_MapSettingsButton = native;
            // No retry happens within nine seconds, and the row appears once ten seconds have
            // passed.
            Session.Wait(9f);
            Assert.Null(Play.Named<Button>("FourTeamsModeRow"));
            Session.Wait(1f);
            Assert.NotNull(Play.Named<Button>("FourTeamsModeRow"));
        }
    }
}
