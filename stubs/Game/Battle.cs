// Stand-in for the game: teams, units, the map and scene settings with their native territory answers,
// the placement brush, the team edge renderer, services, game state and game mode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Landfall.TABS.UI.BattleUI;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>The shapes of the edge between the teams' territories.</summary>
public class TeamEdge
{
    public enum EdgeType { Line5, Circle }
}

namespace Landfall.TABS
{
    public enum Team { Red = 0, Blue = 1, Red6 = 3, Red5 = 4 }

    public sealed class Unit : MonoBehaviour
    {
        public const int Layer = 8;
        public Team Team;
        /// <summary>Set when the unit has been painted in its team's colour.</summary>
        public Color? color;

        public static Unit Spawn(Team team, Vector3 position)
        {
            GameObject go = new GameObject("Unit " + team, typeof(BoxCollider)) { layer = Layer };
            go.transform.position = position;
            BoxCollider box = go.GetComponent<BoxCollider>();
            box.center = new Vector3(0f, 1f, 0f);
            box.size = new Vector3(1f, 2f, 1f);
            Unit unit = go.AddComponent<Unit>();
            unit.Team = team;
            if (team == Team.Red || team == Team.Blue) unit.color = NativeColor(team);
            return unit;
        }

        /// <summary>The game's own blue for Blue, its red otherwise.</summary>
        public static Color32 NativeColor(Team team) { return team == Team.Blue ? new Color32(40, 60, 220, 255) : new Color32(220, 40, 40, 255); }
    }

    public sealed class MapSettings : MonoBehaviour
    {
        public static MapSettings Instance;
        public float m_mapRadius = 100f;
        public Vector3 m_mapCenter = Vector3.zero;
        private void Awake() { Instance = this; }
    }

    public sealed class SceneSettings : MonoBehaviour
    {
        public struct TeamRequestReslut { public Team Team; }

        public static SceneSettings Instance;
        public Vector3 LineCenter = Vector3.zero;
        public float m_Rotation;
        public global::TeamEdge.EdgeType m_EdgeType = global::TeamEdge.EdgeType.Line5;
        public float m_CircleRadius;
        public bool m_TeamIsSwapped;

        private void Awake() { Instance = this; }
        public void SetType(global::TeamEdge.EdgeType type) { m_EdgeType = type; }
        public Team GetTeamTerritory(Vector3 position, ref Quaternion rotation) { return GetTeamTerritoryInternal(position, ref rotation).Team; }

        /// <summary>
        /// Line shapes split at the line through LineCenter turned by m_Rotation (red on its negative side),
        /// the circle at m_CircleRadius (red inside). The rotation faces the other team.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TeamRequestReslut GetTeamTerritoryInternal(Vector3 position, ref Quaternion rotation)
        {
            Vector3 local = Quaternion.Inverse(Quaternion.Euler(0f, m_Rotation, 0f)) * (position - LineCenter);
            bool red = m_EdgeType == global::TeamEdge.EdgeType.Circle
                ? new Vector3(local.x, 0f, local.z).magnitude < m_CircleRadius : local.x < 0f;
            if (m_TeamIsSwapped) red = !red;
            rotation = Quaternion.Euler(0f, m_Rotation + (red ? 90f : -90f), 0f);
            return new TeamRequestReslut { Team = red ? Team.Red : Team.Blue };
        }
    }

    public static class ServiceLocator
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        public static void Register(object service) { services[service.GetType()] = service; }
        public static void Clear() { services.Clear(); }
        public static T GetService<T>() where T : class { return services.TryGetValue(typeof(T), out object s) ? (T)s : null; }
    }

    public static class Localizer
    {
        public enum Language { LANG_EN_US, LANG_FR, LANG_IT, LANG_DE, LANG_ES, LANG_PT_BR, LANG_RU, LANG_CH, LANG_JA }
        public static Language m_locale;
        private static readonly TMPro.TMP_FontAsset[] fonts = new TMPro.TMP_FontAsset[9];

        /// <summary>Switches the language; every text takes the language's font.</summary>
        public static void SetLanguage(Language language)
        {
            m_locale = language;
            foreach (TMPro.TextMeshProUGUI text in Resources.FindObjectsOfTypeAll<TMPro.TextMeshProUGUI>()) text.font = GetCurrentFont();
        }

        /// <summary>Each language has its own font.</summary>
        public static TMPro.TMP_FontAsset GetCurrentFont()
        {
            int i = (int)m_locale;
            return fonts[i] ?? (fonts[i] = new TMPro.TMP_FontAsset { name = "Font " + m_locale });
        }
    }
}

namespace Landfall.TABS.GameState
{
    public enum GameState { Menu, Placement, Battle }

    public sealed class GameStateManager
    {
        public GameState GameState { get; private set; }

        public void EnterPlacementState()
        {
            GameState = GameState.Placement;
            foreach (BattleUIController ui in UnityEngine.Object.FindObjectsOfType<BattleUIController>()) ui.OnEnterPlacementState();
        }

        public void EnterBattleState()
        {
            GameState = GameState.Battle;
            foreach (BattleUIController ui in UnityEngine.Object.FindObjectsOfType<BattleUIController>()) ui.OnEnterBattleState();
        }
    }
}

namespace Landfall.TABS.GameMode
{
    public sealed class GameModeService
    {
        public BattleGameMode CurrentGameMode { get; } = new BattleGameMode();
    }

    public sealed class BattleGameMode
    {
        public TeamLayouts TeamLayouts { get; } = new TeamLayouts();
        public BattleBudget BattleBudget { get; } = new BattleBudget();
    }

    public sealed class TeamLayouts
    {
        /// <summary>The units placed for the team.</summary>
        public List<Unit> GetTeamLayout(Team team) { return UnityEngine.Object.FindObjectsOfType<Unit>().Where(u => u.Team == team).ToList(); }
    }

    public sealed class BattleBudget
    {
        /// <summary>
        /// Every placed unit costs this same fixed amount in this stub, unlike the game, where each
        /// unit type has its own gold cost; so the budget here is just the team's unit count times
        /// 100, and three red units give 300.
        /// </summary>
        public const int UnitCost = 100;
        private readonly TeamLayouts layouts = new TeamLayouts();
        /// <summary>What the team's placed units cost.</summary>
        public int GetBudget(Team team) { return layouts.GetTeamLayout(team).Count * UnitCost; }
    }
}

namespace Landfall.TABS.TeamEdge
{
    /// <summary>The edge between territories, drawn as a post-process pass each frame.</summary>
    public sealed class TeamEdgeRenderer : MonoBehaviour
    {
        private readonly PostProcessRenderContext context = new PostProcessRenderContext();
        private readonly PropertySheet edge = new PropertySheet("edge"), nothing = new PropertySheet("nothing");
        public PropertySheet LastSheet { get; private set; }

        private void Update() { LastSheet = RenderEdge(context); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PropertySheet RenderEdge(PostProcessRenderContext context) { return edge; }

        public PropertySheet RenderNothing(PostProcessRenderContext context) { return nothing; }
    }
}

namespace Landfall.TABS.UnitPlacement
{
    public class BrushBehaviourBase : MonoBehaviour
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Team GetTeamAreaAtPosition(Vector3 position, ref Quaternion rotation) { return SceneSettings.Instance.GetTeamTerritory(position, ref rotation); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanPlace(Team team, Vector3 position)
        {
            Quaternion rotation = Quaternion.identity;
            return GetTeamAreaAtPosition(position, ref rotation) == team;
        }
    }

    public sealed class UnitPlacementBrush : BrushBehaviourBase
    {
        private readonly RaycastHit[] hits = new RaycastHit[16];
        /// <summary>Where the cursor points, on the horizontal plane.</summary>
        public Vector3 cursor;

        /// <summary>The nearest ground (not a unit) straight below the cursor.</summary>
        public bool RaycastMap(out Vector3 hit)
        {
            int count = Physics.RaycastNonAlloc(new Ray(new Vector3(cursor.x, 1000f, cursor.z), Vector3.down), hits, 2000f, ~(1 << Unit.Layer), QueryTriggerInteraction.Ignore);
            hit = Vector3.zero;
            if (count == 0) return false;
            hit = hits.Take(count).OrderBy(h => h.distance).First().point;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Team GetTeamAtCursorPosition()
        {
            Quaternion rotation = Quaternion.identity;
            return RaycastMap(out Vector3 hit) ? GetTeamAreaAtPosition(hit, ref rotation) : Team.Red;
        }

        /// <summary>Places one unit of the cursor's team at x, z; null when the spot is refused.</summary>
        public Unit Place(float x, float z)
        {
            cursor = new Vector3(x, 0f, z);
            Team team = GetTeamAtCursorPosition();
            if (!RaycastMap(out Vector3 hit) || !CanPlace(team, hit)) return null;
            return Unit.Spawn(team, hit);
        }
    }
}
