/*
 * Checks the four-team placement zones in a running session. It covers which team a placed unit
 * joins, the terrain overlay mesh that stands in for the native team edge, the patched territory
 * queries, the stripe layout after a reload, TerrainZones.Request rebuild tolerances, and the
 * overlay's ground ray and slope handling.
 */
using System.Linq;
using Dorberel.FourTeams;
using Example;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.TeamEdge;
using UnityEngine;
using Xunit;

namespace FourTeams.Tests
{
    public class ZoneTests
    {
        /// <summary>
        /// Places a unit at each point and returns its team, or null where placement was refused.
        /// </summary>
        private static Team?[] PlaceAll(params (float, float)[] spots) { return spots.Select(s => Play.Place(s.Item1, s.Item2)).Select(u => u == null ? (Team?)null : u.Team).ToArray(); }
        private static MeshFilter Surface() { return Play.Named<MeshFilter>("FourTeamsTerrainZones"); }
        /// <summary>
        /// Name of the last sheet drawn by the single TeamEdgeRenderer, used to tell whether the
        /// native edge is drawn.
        /// </summary>
        private static string EdgePass() { return UnityEngine.Object.FindObjectsOfType<TeamEdgeRenderer>().Single().LastSheet.name; }

        /// <summary>Scene territory, brush area and cursor team at a point.</summary>
        private static Team[] Answers(float x, float z)
        {
            Vector3 point = new Vector3(x, 0f, z);
            Quaternion rotation = Quaternion.identity;
            // The brush cursor is moved to the point first, because GetTeamAtCursorPosition reads
            // it.
            Play.UnitPlacementBrush().cursor = point;
            return new[] { SceneSettings.Instance.GetTeamTerritory(point, ref rotation), Play.UnitPlacementBrush().GetTeamAreaAtPosition(point, ref rotation), Play.UnitPlacementBrush().GetTeamAtCursorPosition() };
        }

        [Fact]
        public void UnitsGoToTheirQuadrantsTeamAndBordersAreRefused()
        {
            Play.FourTeams();
            // Points at (±20, ±20) join the four quadrant teams; a point 0.05 from the axis is
            // refused.
            Assert.Equal(new Team?[] { Team.Red, Team.Blue, Team.Red5, Team.Red6, null }, PlaceAll((-20, -20), (20, -20), (20, 20), (-20, 20), (.05f, 20)));
        }

        [Fact]
        public void OverlayDrawsInPlacementInsteadOfTheNativeEdge()
        {
            Play.FourTeams();
            Session.Run("wait 3");
            Assert.True(Surface().sharedMesh.vertices.Length > 0);
            Assert.True(Surface().gameObject.activeInHierarchy);
            // In placement the overlay has vertices and the native edge draws nothing; in battle
            // the overlay hides and the edge returns, and leaving four-team mode removes the
            // overlay.
            Assert.Equal("nothing", EdgePass());
            Session.Run("battle");
            Assert.False(Surface().gameObject.activeInHierarchy);
            Assert.Equal("edge", EdgePass());
            Session.Run("placement");
            Session.Run("panel open");
            Session.Run("click FourTeamsModeRow");
            Assert.Null(Surface());
            Assert.Equal("edge", EdgePass());
        }

        [Fact]
        public void PatchedAnswersKeepTheNativeOneOnBordersAndOutsideFourTeamMode()
        {
            Play.FourTeams();
            Assert.Equal(new[] { Team.Red5, Team.Red5, Team.Red5 }, Answers(20, 20));
            // On a border the patched queries keep the native answer, Red or Blue depending on
            // side, and CanPlace refuses Red there.
            Assert.Equal(new[] { Team.Red, Team.Red, Team.Red }, Answers(.05f, 20));
            Assert.Equal(new[] { Team.Blue, Team.Blue, Team.Blue }, Answers(.05f, -100));
            Assert.False(Play.UnitPlacementBrush().CanPlace(Team.Red, new Vector3(.05f, 0f, 20f)));
            Session.Run("battle");
            // In battle the patches step aside, so (20, 20) gives the native Red and placement is
            // allowed.
            Assert.Equal(new[] { Team.Red, Team.Red, Team.Red }, Answers(20, 20));
            Assert.True(Play.UnitPlacementBrush().CanPlace(Team.Red, new Vector3(20f, 0f, 20f)));
            Assert.Equal(new[] { Team.Blue, Team.Blue, Team.Blue }, Answers(-100, -100));
        }

        [Fact]
        public void LineShapeAfterAReloadGivesFourStripes()
        {
            Play.FourTeams();
            Play.Place(20, 20);
            Session.Run("reload");
            float h = (float)Plugin.Layout.HalfWidth;
            // After a reload the layout is stripes, so points at ±0.5 and ±1.5 half widths fall in
            // the four stripes in order.
            Assert.Equal(new Team?[] { Team.Red, Team.Blue, Team.Red5, Team.Red6 }, PlaceAll((-1.5f * h, 30), (-.5f * h, 30), (.5f * h, 30), (1.5f * h, 30)));
        }

        [Fact]
        public void RequestIgnoresJitterAndRebuildsPastTheTolerances()
        {
            Session.Start();
            TerrainZones zones = new GameObject("Zones").AddComponent<TerrainZones>();
            ZoneLayout layout = new ZoneLayout { Extent = 50, StripeHalfWidth = 10 };
            object Build() { return AccessTools.Field(typeof(TerrainZones), "build").GetValue(zones); }
            zones.Request(layout);
            object first = Build();
            // Small changes of 0.02 in center, 0.09 in rotation and 0.04 in half width keep the
            // same build object; an extent change of 0.06 makes a new one.
            layout.CenterX += .02; layout.Rotation += .09; layout.StripeHalfWidth += .04;
            zones.Request(layout);
            Assert.Same(first, Build());
            layout.Extent += .06;
            zones.Request(layout);
            Assert.NotSame(first, Build());
        }

        [Fact]
        public void RayGroundSkipsUnitsTriggersIgnoredLayerAndMovingBodies()
        {
            Session.Start();
            Unit.Spawn(Team.Red, Vector3.zero);
            GameObject trigger = new GameObject("Trigger", typeof(BoxCollider));
            trigger.transform.position = new Vector3(0f, 5f, 0f);
            trigger.GetComponent<BoxCollider>().isTrigger = true;
            GameObject ignored = new GameObject("Ignored", typeof(BoxCollider)) { layer = 2 };
            ignored.transform.position = new Vector3(0f, 11f, 0f);
            GameObject moving = new GameObject("Moving", typeof(BoxCollider), typeof(Rigidbody));
            moving.transform.position = new Vector3(0f, 8f, 0f);
            object[] args = { new Ray(new Vector3(0f, 20f, 0f), Vector3.down), 100f, null };
            bool RayGround() { return (bool)AccessTools.Method(typeof(TerrainZones), "RayGround").Invoke(Plugin.Instance.GetComponent<TerrainZones>(), args); }
            // The downward ray from y = 20 skips the trigger, the box on layer 2 at y = 11, the
            // moving body at y = 8 and the unit, and hits the ground reported at y 0.075.
            Assert.True(RayGround());
            Assert.Equal(.075f, ((Vector3)args[2]).y, 3);
            moving.GetComponent<Rigidbody>().isKinematic = true;
            Assert.True(RayGround());
            // Once the body is kinematic it counts, so the hit sits on its top at 8.5 plus the
            // same 0.075.
            Assert.Equal(8.575f, ((Vector3)args[2]).y, 3);
        }

        [Fact]
        public void OverlaySkipsQuadsOverSteepFolds()
        {
            Play.FourTeams();
            Session.Run("wait 3");
            Mesh mesh = Surface().sharedMesh;
            // Each triangle's vertical span is the gap between its highest and lowest vertex;
            // every span stays under 6 while some vertices lie above 10, so high ground is covered
            // and steep folds are skipped.
            float[] spans = Enumerable.Range(0, mesh.triangles.Length / 3).Select(i => new[] { 0, 1, 2 }.Select(k => mesh.vertices[mesh.triangles[i * 3 + k]].y))
                .Select(ys => ys.Max() - ys.Min()).ToArray();
            Assert.True(spans.Max() < 6f);
            Assert.Contains(mesh.vertices, v => v.y > 10f);
        }
    }
}
