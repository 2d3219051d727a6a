// Stand-in for the multi-team mod that the plugin depends on: its plugin, its team window and team data,
// its team colours, its open button on the placement HUD, and its own English texts.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using Landfall.TABS;
using Landfall.TABS.GameState;
using UnityEngine;
using UnityEngine.UI;

namespace Mod_Name
{
    [BepInPlugin("Mod_Name.MultiTeam", "Multi Team", "1.1.1")]
    public sealed class MultiTeamPlugin : BaseUnityPlugin
    {
        private bool buttonInstalled;

        private void Awake()
        {
            GameObject window = new GameObject("TeamMenu", typeof(RectTransform));
            window.transform.SetParent(transform, false);
            window.AddComponent<TeamMenuUI>();
            Logger.LogInfo("Multi Team 1.1.1 loaded");
        }

        /// <summary>Keeps trying to put its open button on the placement HUD until that succeeds.</summary>
        private void Update()
        {
            GameStateManager state = ServiceLocator.GetService<GameStateManager>();
            if (!buttonInstalled && state != null && state.GameState == GameState.Placement)
                buttonInstalled = MultiTeamInputPatches.TryInstallOpenButton();
        }
    }

    public sealed class TeamMenuUI : MonoBehaviour
    {
        public sealed class CustomTeamData
        {
            public Team team;
            public string name;
            public bool isSelected;
            public Color color;
        }

        private static TeamMenuUI s_instance;
        // The window's own controls, which read the ids, the selection and the mode, are left out.
#pragma warning disable 169, 414
        private List<CustomTeamData> m_customTeams;
        private Dictionary<Team, GameObject> m_teamUIItems;
        private int m_nextTeamId, m_ffaNextTeamId;
        private CustomTeamData m_selectedTeamForPlacement;
        private bool m_freeForAllMode;
#pragma warning restore 169, 414
        public string m_conditionsText, m_targetText, m_slotText, m_timeTitleText, m_timeConfirmText, m_pickPromptText;

        public static TeamMenuUI Instance => s_instance;

        private void Awake() { Initialize(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Initialize()
        {
            m_customTeams = new List<CustomTeamData>();
            m_teamUIItems = new Dictionary<Team, GameObject>();
            m_nextTeamId = 2;
            m_ffaNextTeamId = 100;
            s_instance = this;
            Show();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            gameObject.SetActive(true);
            RefreshWinConConditionList();
        }

        public List<CustomTeamData> GetAllCustomTeams() { return m_customTeams; }

        /// <summary>Adds the team, or updates its colour and name when it is already there.</summary>
        public void AddTeamFromSerialization(Team team, Color color, string name)
        {
            CustomTeamData data = m_customTeams.Find(t => t.team == team);
            if (data == null) m_customTeams.Add(data = new CustomTeamData { team = team });
            data.color = color;
            data.name = name;
        }

        private static bool Chinese => Localizer.m_locale == Localizer.Language.LANG_CH;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RefreshWinConConditionList()
        {
            m_conditionsText = Chinese ? "当前无胜利条件" : "No win conditions";
            m_targetText = Chinese ? "未选择" : "Not selected";
            m_slotText = "Empty";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeTimeInputPanel()
        {
            m_timeTitleText = Chinese ? "存活时间（秒）" : "Survive Time (seconds)";
            m_timeConfirmText = Chinese ? "确认" : "Confirm";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeUnitPickPrompt()
        {
            m_pickPromptText = Chinese ? "点击选择一个敌方单位（ESC 取消）" : "Click an enemy unit to select (ESC to cancel)";
        }
    }

    public static class MultiTeamPatches
    {
        private static readonly Dictionary<Team, Color> colors = new Dictionary<Team, Color>();

        public static void RegisterTeamColor(Team team, Color color, float opacity, float emission) { colors[team] = color; }

        internal static bool TryGetTeamColor(Team team, out Color color) { return colors.TryGetValue(team, out color); }

        /// <summary>The registered colour, else the game's red and blue.</summary>
        public static Color GetTeamColor(Team team)
        {
            if (colors.TryGetValue(team, out Color color)) return color;
            return Unit.NativeColor(team);
        }
    }

    public static class MultiTeamCampaignSerialization
    {
        /// <summary>Paints units of registered teams that are not painted yet.</summary>
        public static void RestorePendingTeamMaterials()
        {
            foreach (Unit unit in Object.FindObjectsOfType<Unit>())
                if (unit.color == null && MultiTeamPatches.TryGetTeamColor(unit.Team, out Color color)) unit.color = color;
        }
    }

    public static class MultiTeamInputPatches
    {
        private static GameObject s_openButton;

        /// <summary>Puts the team window's open button on the placement HUD; false while there is no HUD.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TryInstallOpenButton()
        {
            PlacementUI hud = PlacementUI.Instance;
            if (hud == null || hud.topButtons == null) return false;
            s_openButton = new GameObject("MultiTeamOpenButton", typeof(RectTransform), typeof(Image));
            s_openButton.transform.SetParent(hud.topButtons, false);
            s_openButton.AddComponent<Button>().onClick.AddListener(() => { if (TeamMenuUI.Instance != null) TeamMenuUI.Instance.Show(); });
            return true;
        }
    }

    public static class TeamEnumExtension
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTeamName(this Team team)
        {
            return team == Team.Red ? "Red" : team == Team.Blue ? "Blue" : "Team " + (int)team;
        }
    }

    public static class MultiTeamBattlePatches
    {
        private static string Name(Team team) { return "<color=#" + ColorUtility.ToHtmlStringRGB(MultiTeamPatches.GetTeamColor(team)) + ">" + team.GetTeamName() + "</color>"; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMultiTeamWinDescription(Team winningTeam) { return Name(winningTeam) + " is the last team standing!"; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMustKillWinDescription(Team winningTeam) { return Name(winningTeam) + " took down the target!"; }
    }

    public static class ColorPickerLocalization
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetOpacityText(int value) { return "Opacity " + value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetEmissionText(int value) { return "Emission " + value; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSmoothnessText(int value) { return "Smoothness " + value; }
    }

    public static class TeamMenuUILocalization
    {
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetTitleText() { return "Teams"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetAddTeamButtonText() { return "Add team"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetCloseButtonText() { return "Close"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetConfirmButtonText() { return "OK"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetDeleteButtonText() { return "Remove team"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetTeamNamePrefix() { return "Team "; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetClearTeamButtonText() { return "Clear"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetUnitsFormat() { return "{0} units, {1} gold"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetWinConButtonText() { return "Win conditions"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetAddTimeLimitText() { return "Add time limit"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetAddMustKillText() { return "Add must-kill target"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetDeleteConditionText() { return "Remove"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetFreeForAllButtonText() { return "Free for all: off"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetFreeForAllButtonOnText() { return "Free for all: on"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetClearAllUnitsButtonText() { return "Clear all units"; }
        [MethodImpl(MethodImplOptions.NoInlining)] public static string GetOpenButtonText() { return "Teams"; }
    }
}
