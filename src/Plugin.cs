/*
 * Adds a mode with two extra teams on top of the dependency's team backend, toggled during
 * placement. Awake resolves reflected members, installs each patch group under its own error
 * logging, and hooks scene loads. Update polls the game state every 0.2 seconds and keeps the
 * backend present; if Red5 or Red6 teams and units already exist, it turns the mode back on.
 * EnableFour registers the two teams with colors, switches the map edge to a circle and asks
 * TerrainZones to draw zones from ReadLayout. ToggleMode turns the mode off only when no Red5 or
 * Red6 units remain, and scene loads reset everything.
 */
using BepInEx;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.UI.BattleUI;
using Mod_Name;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dorberel.FourTeams
{
    [BepInPlugin("dorberel.tabs.fourteams", "Four Teams", "1.0.2")]
    [BepInDependency("Mod_Name.MultiTeam", BepInDependency.DependencyFlags.HardDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// EnableFour uses entries 2 and 3 for Red5 and Red6.
        /// </summary>
        internal static readonly Color[] Colors =
        {
            new Color(.83F, .22F, .23F), new Color(.20F, .43F, .83F), new Color(.60F, .24F, .80F), new Color(1F, .84F, .18F)
        };
        internal static Plugin Instance;
        private Harmony harmony;
        private bool enabledFour;
        private bool placement;
        /// <summary>
        /// Zero means not yet measured, and ReadLayout then falls back to 16% of the extent; scene
        /// loads reset it to zero.
        /// </summary>
        private double stripeHalfWidth;
        /// <summary>
        /// Edge shape saved before switching to a circle, and restored when the mode is turned off.
        /// </summary>
        private TeamEdge.EdgeType previousShape;
        private FieldInfo selectedField;
        private FieldInfo ffaField;
        private MethodInfo registerColor;
        private float nextRefresh;
        /// <summary>
        /// While unscaled time is below this, ModeLabel shows feedbackKey instead of enable or
        /// disable; using unscaled time keeps a paused game from freezing the message.
        /// </summary>
        private float feedbackUntil;
        private string feedbackKey;
        private TerrainZones terrain;
        private NativeUI ui;

        internal bool FourEnabled => enabledFour;
        internal bool InPlacement => placement;
        internal string ModeLabel => GameLocalization.Text(Time.unscaledTime < feedbackUntil ? feedbackKey : enabledFour ? "disable" : "enable");
        internal static bool ZonesActive => Instance != null && Instance.enabledFour && Instance.placement;
        internal static bool ZonesDrawn => ZonesActive && Instance.terrain != null && Instance.terrain.Ready;

        internal static ZoneLayout Layout => Instance.ReadLayout();

        private ZoneLayout ReadLayout()
        {
            SceneSettings scene = SceneSettings.Instance;
            Vector3 center = scene != null ? scene.LineCenter : Vector3.zero;
            // Example: a map radius of 100 gives 125, a radius of 5 gives 6.25, which is clamped
            // up to 12, and with no MapSettings the extent is 80; the default stripe half-width at
            // 125 is 20.
            float extent = MapSettings.Instance != null ? Mathf.Clamp(MapSettings.Instance.m_mapRadius * 1.25F, 12F, 320F) : 80F;
            return new ZoneLayout {
                CenterX = center.x, CenterZ = center.z, Extent = extent,
                StripeHalfWidth = stripeHalfWidth > 0 ? stripeHalfWidth : extent * .16D,
                Rotation = scene != null ? scene.m_Rotation : 0F,
                Circle = scene != null && scene.m_EdgeType == TeamEdge.EdgeType.Circle,
                CircleRadius = scene != null ? Mathf.Max(3F, scene.m_CircleRadius) : 30F,
                Reversed = scene != null && scene.m_TeamIsSwapped
            };
        }

        /// <summary>
        /// Instance is set first because the static properties and patch callbacks read it.
        /// </summary>
        private void Awake()
        {
            Instance = this;
            harmony = new Harmony("dorberel.tabs.fourteams");
            terrain = gameObject.AddComponent<TerrainZones>();
            Assembly foreign = typeof(TeamMenuUI).Assembly;
            registerColor = AccessTools.Method(foreign.GetType("Mod_Name.MultiTeamPatches", true), "RegisterTeamColor",
                new[] { typeof(Team), typeof(Color), typeof(float), typeof(float) });
            selectedField = AccessTools.Field(typeof(TeamMenuUI), "m_selectedTeamForPlacement");
            ffaField = AccessTools.Field(typeof(TeamMenuUI), "m_freeForAllMode");
            // Throwing here ends Awake before any patch or scene hook is installed.
            if (registerColor == null || selectedField == null || ffaField == null)
                throw new InvalidOperationException("Foreign Forces 1.1.1 API mismatch");
            ui = new NativeUI(this);
            Install("data backend", () => BackendBridge.Install(harmony));
            // Ensure runs right after the backend patches, so a TeamMenuUI exists from startup.
            BackendBridge.Ensure(transform);
            Install("battle settings and HUD", () => NativeUI.Install(harmony));
            Install("map discovery", () => SafeDiscovery.Install(harmony, Logger));
            Install("placement zones", () => PlacementZones.Install(harmony));
            Install("translations", () => GameLocalization.Install(harmony));
            Install("placement state", () => Patch(typeof(BattleUIController), "OnEnterPlacementState", nameof(EnterPlacement)));
            Install("battle state", () => Patch(typeof(BattleUIController), "OnEnterBattleState", nameof(EnterBattle)));
            SceneManager.sceneLoaded += SceneLoaded;
            Logger.LogInfo("Four Teams 1.0.2 loaded: native four-team UI; Foreign Forces 1.1.1 dependency.");
        }

        /// <summary>
        /// Each group is isolated: a failure is logged and later groups still install.
        /// </summary>
        private void Install(string part, Action action)
        {
            try { action(); }
            catch (Exception e) { Logger.LogError("FourTeams: failed to install " + part + ": " + e); }
        }

        /// <summary>
        /// A missing target throws here, and Install catches and logs the exception.
        /// </summary>
        private void Patch(Type type, string target, string callback)
        {
            MethodInfo method = AccessTools.Method(type, target);
            if (method == null) throw new MissingMethodException(type.FullName, target);
            harmony.Patch(method, postfix: new HarmonyMethod(typeof(Plugin), callback));
        }
        /// <summary>
        /// These postfixes set placement at once, without waiting for the next Update poll.
        /// </summary>
        private static void EnterPlacement() { if (Instance != null) { Instance.placement = true; Instance.Refresh(); } }
        private static void EnterBattle() { if (Instance != null) { Instance.placement = false; Instance.Refresh(); } }

        internal void AttachSettings(AdditionalSettingsSidePanelComponent panel) { if (ui != null) ui.AttachSettings(panel); }
        internal void AttachHud(PlacementUI hud) { if (ui != null) ui.AttachHud(hud); }
        /// <summary>
        /// Shows the "failed" label for four seconds after logging.
        /// </summary>
        internal void Report(Exception error) { Logger.LogError(error); feedbackKey = "failed"; feedbackUntil = Time.unscaledTime + 4F; }
        /// <summary>
        /// A new scene starts with the mode off. The selected placement team is cleared, the zones
        /// are removed, and the measured stripe width is discarded.
        /// </summary>
        private void SceneLoaded(Scene scene, LoadSceneMode mode) { if (enabledFour && TeamMenuUI.Instance != null) selectedField.SetValue(TeamMenuUI.Instance, null); if (terrain != null) terrain.Clear(); placement = enabledFour = false; stripeHalfWidth = 0; feedbackUntil = 0F; if (ui != null) ui.Reset(); }

        private TeamMenuUI Backend() { return BackendBridge.Ensure(transform); }

        /// <summary>
        /// Throws without SceneSettings, which ToggleMode passes to Report. The stripe width is
        /// measured before the edge becomes a circle. A radius under 3 becomes the stripe width
        /// times 1.4, clamped to 6–50; for example, 20 gives 28 and 2 gives 6.
        /// </summary>
        private void EnableFour()
        {
            SceneSettings scene = SceneSettings.Instance;
            if (scene == null) throw new InvalidOperationException("Map settings are not ready");
            TeamMenuUI menu = Backend();
            ffaField.SetValue(menu, false);
            registerColor.Invoke(null, new object[] { Team.Red5, Colors[2], 1F, 0F });
            registerColor.Invoke(null, new object[] { Team.Red6, Colors[3], 1F, 0F });
            menu.AddTeamFromSerialization(Team.Red5, Colors[2], GameLocalization.TeamName(Team.Red5));
            menu.AddTeamFromSerialization(Team.Red6, Colors[3], GameLocalization.TeamName(Team.Red6));
            stripeHalfWidth = terrain.MeasureStripeHalfWidth(ReadLayout());
            previousShape = scene.m_EdgeType;
            scene.SetType(TeamEdge.EdgeType.Circle);
            if (scene.m_CircleRadius < 3F) scene.m_CircleRadius = Mathf.Clamp((float)stripeHalfWidth * 1.4F, 6F, 50F);
            enabledFour = true;
            selectedField.SetValue(menu, null);
            // Clearing the selected team and every team's isSelected flag leaves nothing picked
            // for placement.
            foreach (var team in menu.GetAllCustomTeams()) team.isSelected = false;
            try { GameLocalization.RefreshBackend(true); }
            catch (Exception e) { Logger.LogWarning("FourTeams translation refresh: " + e.Message); }
            // The layout is read again after SetType, so Circle and CircleRadius reflect the new
            // edge.
            terrain.Request(ReadLayout());
            Logger.LogInfo("Four team zones enabled with cross and circle; sectors extend beyond the circle.");
        }

        internal void ToggleMode()
        {
            try {
                // Outside placement the toggle does nothing.
                if (!placement) return;
                feedbackUntil = 0F;
                if (!enabledFour) { EnableFour(); }
                else if (UnityEngine.Object.FindObjectsOfType<Unit>().Any(u => u.Team == Team.Red5 || u.Team == Team.Red6)) { feedbackKey = "removeExtra"; feedbackUntil = Time.unscaledTime + 4F; }
                else { selectedField.SetValue(Backend(), null); enabledFour = false; terrain.Clear(); if (SceneSettings.Instance != null) SceneSettings.Instance.SetType(previousShape); }
                Refresh();
            } catch (Exception e) { Report(e); }
        }

        private void Update()
        {
            // Throttles the work below to every 0.2 seconds of unscaled time.
            if (Time.unscaledTime < nextRefresh) return;
            nextRefresh = Time.unscaledTime + .2F;
            GameStateManager state = ServiceLocator.GetService<GameStateManager>();
            // Recomputed each poll from the game state, overriding whatever the postfixes set.
            placement = state != null && state.GameState == GameState.Placement;
            TeamMenuUI menu = TeamMenuUI.Instance;
            if (placement)
            {
                menu = Backend();
                BackendBridge.RestorePending();
            }
            // Turns the mode back on when the backend already holds Red5 or Red6 teams and such
            // units exist, without running EnableFour. The earlier shape is not recorded on this
            // path, so Line5 is stored as the one to restore.
            if (placement && menu != null && !enabledFour && menu.GetAllCustomTeams().Any(t => t.team == Team.Red5 || t.team == Team.Red6) && UnityEngine.Object.FindObjectsOfType<Unit>().Any(u => u.Team == Team.Red5 || u.Team == Team.Red6))
            {
                previousShape = TeamEdge.EdgeType.Line5;
                stripeHalfWidth = terrain.MeasureStripeHalfWidth(ReadLayout());
                enabledFour = true;
            }
            // While the mode is on, each poll clears the selected team, keeps free-for-all off and
            // re-requests the zones.
            if (placement && menu != null && enabledFour) { selectedField.SetValue(menu, null); ffaField.SetValue(menu, false); terrain.Request(ReadLayout()); }
            try { GameLocalization.RefreshBackend(false); }
            catch (Exception e) { Logger.LogWarning("FourTeams translation refresh: " + e.Message); }
            Refresh();
        }

        private void Refresh()
        {
            // Zones are shown only when placement and the mode are both on.
            if (terrain != null) terrain.Show(placement && enabledFour);
            if (ui != null) ui.Tick();
        }

        /// <summary>
        /// Undoes Awake: unhooks scene loads, removes every patch under this Harmony id, destroys
        /// TerrainZones and resets the UI and translations. Instance is cleared only if it still
        /// points here.
        /// </summary>
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= SceneLoaded;
            if (harmony != null) harmony.UnpatchSelf();
            if (terrain != null) Destroy(terrain);
            if (ui != null) ui.Reset();
            GameLocalization.Reset();
            if (Instance == this) Instance = null;
        }
    }
}
