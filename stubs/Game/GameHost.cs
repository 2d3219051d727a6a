// Stand-in for the game's start-up and its battle scene: the services, the map, the camera, the units'
// placement, and the battle UI laid out on a 1920 by 1080 canvas. Also the game's win-condition discovery.
using System;
using System.Collections.Generic;
using System.Linq;
using Landfall.TABS.GameMode;
using Landfall.TABS.GameState;
using Landfall.TABS.TeamEdge;
using Landfall.TABS.UI.BattleUI;
using Landfall.TABS.UnitPlacement;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Landfall.TABS
{
    public static class GameHost
    {
        public const string BattleScene = "Battle";

        /// <summary>Registers the services, which outlive scene loads, in English.</summary>
        public static void Start()
        {
            ServiceLocator.Clear();
            ServiceLocator.Register(new GameStateManager());
            ServiceLocator.Register(new GameModeService());
            Localizer.m_locale = Localizer.Language.LANG_EN_US;
            SceneManager.Build = Build;
        }

        public static void LoadBattle() { SceneManager.LoadScene(BattleScene); }

        /// <summary>Loads the battle again with the placed armies and enters placement.</summary>
        public static void ReloadBattle()
        {
            List<(Team, Vector3)> army = UnityEngine.Object.FindObjectsOfType<Unit>().Select(u => (u.Team, u.transform.position)).ToList();
            LoadBattle();
            foreach ((Team team, Vector3 position) in army) Unit.Spawn(team, position);
            ServiceLocator.GetService<GameStateManager>().EnterPlacementState();
        }

        private static void Build(string scene)
        {
            new GameObject("Map").AddComponent<MapSettings>();
            new GameObject("SceneSettings").AddComponent<SceneSettings>();
            Box("Ground", new Vector3(0f, -5f, 0f), new Vector3(400f, 10f, 400f));
            Box("Block", new Vector3(60f, 5f, -60f), new Vector3(20f, 10f, 20f));
            GameObject eye = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            eye.transform.position = new Vector3(0f, 40f, -50f);
            eye.transform.rotation = Quaternion.LookRotation(Vector3.zero - eye.transform.position);
            new GameObject("TeamEdge").AddComponent<TeamEdgeRenderer>();
            new GameObject("Brush").AddComponent<UnitPlacementBrush>();

            RectTransform canvas = Rect("Canvas", null, new Vector2(1920f, 1080f), new Vector2(960f, 540f));
            BattleUIController controller = new GameObject("BattleUI").AddComponent<BattleUIController>();
            controller.settingsPanel = SidePanel(canvas);
            controller.placementUI = Hud(canvas);
        }

        private static void Box(string name, Vector3 center, Vector3 size)
        {
            GameObject go = new GameObject(name, typeof(BoxCollider));
            go.transform.position = center;
            go.GetComponent<BoxCollider>().size = size;
        }

        private static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 position)
        {
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.sizeDelta = size;
            rect.localPosition = position;
            return rect;
        }

        private static T Add<T>(string name, Transform parent, Vector2 size, Vector2 position) where T : Component
        {
            return Rect(name, parent, size, position).gameObject.AddComponent<T>();
        }

        private static TextMeshProUGUI Text(string name, Transform parent, Vector2 size, Vector2 position, string text)
        {
            TextMeshProUGUI label = Add<TextMeshProUGUI>(name, parent, size, position);
            label.font = Localizer.GetCurrentFont();
            label.text = text;
            return label;
        }

        private static Button NativeButton(string name, Transform parent, Vector2 size, Vector2 position, string text)
        {
            Button button = Add<Button>(name, parent, size, position);
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            Text("Label", button.transform, size - new Vector2(40f, 12f), Vector2.zero, text);
            return button;
        }

        /// <summary>Closed until opened: its own buttons in a container with no layout group.</summary>
        private static AdditionalSettingsSidePanelComponent SidePanel(Transform canvas)
        {
            RectTransform root = Rect("BattleSettingsPanel", canvas, new Vector2(420f, 900f), new Vector2(700f, 0f));
            root.gameObject.SetActive(false);
            RectTransform buttons = Rect("Buttons", root, new Vector2(360f, 800f), Vector2.zero);
            AdditionalSettingsSidePanelComponent panel = root.gameObject.AddComponent<AdditionalSettingsSidePanelComponent>();
            panel.m_ButtonsContainer = buttons;
            panel.m_MapSettingsButton = NativeButton("MapSettingsButton", buttons, new Vector2(340f, 72f), new Vector2(0f, 250f), "Map settings");
            NativeButton("WeatherButton", buttons, new Vector2(340f, 72f), new Vector2(0f, 160f), "Weather");
            panel.m_BackButton = NativeButton("BackButton", buttons, new Vector2(340f, 72f), new Vector2(0f, -340f), "Back");
            panel.m_OpenCloseButton = NativeButton("CogButton", buttons, new Vector2(72f, 72f), new Vector2(140f, 360f), "");
            panel.m_BackButton.onClick.AddListener(panel.Close);
            return panel;
        }

        private static PlacementUI Hud(Transform canvas)
        {
            RectTransform root = Rect("PlacementUI", canvas, new Vector2(1920f, 1080f), Vector2.zero);
            root.gameObject.SetActive(false);
            PlacementUI hud = root.gameObject.AddComponent<PlacementUI>();
            hud.topButtons = Rect("TopButtons", root, new Vector2(1000f, 200f), new Vector2(0f, 420f));
            hud.redMoney = Money("RedMoney", hud.topButtons, -150f, Unit.NativeColor(Team.Red), out hud.m_ClearRedObject);
            hud.blueMoney = Money("BlueMoney", hud.topButtons, 150f, Unit.NativeColor(Team.Blue), out hud.m_ClearBlueObject);
            hud.m_ClearRedObject.GetComponent<Button>().onClick.AddListener(() => hud.ClearTeam(Team.Red));
            hud.m_ClearBlueObject.GetComponent<Button>().onClick.AddListener(() => hud.ClearTeam(Team.Blue));
            return hud;
        }

        /// <summary>Unit count over cost, each with its symbol on the left, a divider between them, and a clear button below.</summary>
        private static MoneyUI Money(string name, Transform header, float x, Color32 team, out GameObject clear)
        {
            MoneyUI money = Add<MoneyUI>(name, header, new Vector2(300f, 160f), new Vector2(x, 0f));
            money.unitCountText = Text("UnitCount", money.transform, new Vector2(120f, 36f), new Vector2(0f, 20f), "0");
            money.moneyText = Text("Money", money.transform, new Vector2(120f, 36f), new Vector2(0f, -20f), "0");
            Add<Image>("UnitSymbol", money.transform, new Vector2(32f, 32f), new Vector2(-80f, 20f)).sprite = Symbol(team, false);
            Add<Image>("CoinSymbol", money.transform, new Vector2(32f, 32f), new Vector2(-80f, -20f)).sprite = Symbol(team, true);
            Add<Image>("Divider", money.transform, new Vector2(160f, 2f), new Vector2(-20f, 0f));
            Image wipe = Add<Image>("Clear", money.transform, new Vector2(100f, 30f), new Vector2(0f, -60f));
            wipe.color = team;
            wipe.gameObject.AddComponent<Button>().targetGraphic = wipe;
            clear = wipe.gameObject;
            return money;
        }

        /// <summary>A 32 pixel disc in the team colour with a neutral grey part (the base, or the coin's centre) and a soft edge.</summary>
        private static Sprite Symbol(Color32 team, bool coin)
        {
            Texture2D texture = new Texture2D(32, 32) { filterMode = FilterMode.Point };
            Color32[] pixels = new Color32[32 * 32];
            for (int y = 0; y < 32; y++)
                for (int x = 0; x < 32; x++)
                {
                    float dx = x + .5f - 16f, dy = y + .5f - 16f, d = Mathf.Sqrt(dx * dx + dy * dy);
                    bool grey = coin ? d < 6f : dy < -6f;
                    byte alpha = (byte)Mathf.RoundToInt(Mathf.Clamp(14f - d, 0f, 1f) * 255f);
                    pixels[y * 32 + x] = grey ? new Color32(128, 128, 128, alpha) : new Color32(team.r, team.g, team.b, alpha);
                }
            texture.SetPixels32(pixels);
            texture.Apply();
            return Sprite.Create(texture, new UnityEngine.Rect(0f, 0f, 32f, 32f), new Vector2(.5f, .5f), 100f);
        }
    }
}

namespace Landfall.TABS.WinConditions
{
    public abstract class WinCondition { }
    public sealed class KillAllWinCondition : WinCondition { }
    public sealed class TimeLimitWinCondition : WinCondition { }

    public static class WinConditionFinder
    {
        private static List<Type> found;
        /// <summary>Found once, on first use.</summary>
        public static IReadOnlyList<Type> WinConditions => found ?? (found = FindWinConditions());

        /// <summary>Every concrete win condition in the loaded assemblies, the mods' ones included.</summary>
        public static List<Type> FindWinConditions()
        {
            return AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsSubclassOf(typeof(WinCondition)) && !type.IsAbstract).ToList();
        }
    }
}
