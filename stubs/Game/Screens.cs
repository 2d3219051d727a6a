// Stand-in for the game's battle screens: the battle settings side panel, the placement HUD with each
// team's unit count and cost, and the controller that opens and closes them with the game state.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GamepadUI.Core;
using Landfall.TABS.GameMode;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Landfall.TABS
{
    public sealed class AdditionalSettingsSidePanelComponent : GamepadUIComponent
    {
        public Transform m_ButtonsContainer;
        public Button m_MapSettingsButton, m_BackButton, m_OpenCloseButton;
        /// <summary>The selectables a gamepad moves through, top to bottom.</summary>
        public List<Selectable> NavigationOrder = new List<Selectable>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() { RebuildNavigation(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnOpen() { RebuildNavigation(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClose() { NavigationOrder.Clear(); }

        private void RebuildNavigation()
        {
            NavigationOrder = m_ButtonsContainer.GetComponentsInChildren<Selectable>()
                .Where(s => s.interactable).OrderByDescending(s => s.transform.localPosition.y).ToList();
        }
    }

    public sealed class MoneyUI : MonoBehaviour
    {
        public TextMeshProUGUI unitCountText, moneyText;
    }

    public sealed class PlacementUI : GamepadUIComponent
    {
        public static PlacementUI Instance;
        public RectTransform topButtons;
        public MoneyUI redMoney, blueMoney;
        public GameObject m_ClearRedObject, m_ClearBlueObject;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() { Instance = this; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnOpen() { Update(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnClose() { }

        /// <summary>Shows the red and blue unit counts and costs.</summary>
        private void Update()
        {
            BattleGameMode mode = ServiceLocator.GetService<GameModeService>().CurrentGameMode;
            foreach ((MoneyUI money, Team team) in new[] { (redMoney, Team.Red), (blueMoney, Team.Blue) })
            {
                money.unitCountText.text = mode.TeamLayouts.GetTeamLayout(team).Count.ToString();
                money.moneyText.text = mode.BattleBudget.GetBudget(team).ToString();
            }
        }

        public void ClearTeam(Team team)
        {
            foreach (Unit unit in FindObjectsOfType<Unit>()) if (unit.Team == team) Destroy(unit.gameObject);
        }
    }
}

namespace Landfall.TABS.UI.BattleUI
{
    public sealed class BattleUIController : MonoBehaviour
    {
        public PlacementUI placementUI;
        public AdditionalSettingsSidePanelComponent settingsPanel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterPlacementState() { placementUI.Open(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnEnterBattleState()
        {
            settingsPanel.Close();
            placementUI.Close();
        }
    }
}
