// The start: plays the game stand-in with both plugins loaded, one command a line from standard input.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using Dorberel.FourTeams;
using Landfall.TABS;
using Landfall.TABS.GameState;
using Landfall.TABS.TeamEdge;
using Landfall.TABS.UnitPlacement;
using Landfall.TABS.WinConditions;
using Mod_Name;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Start must run before Run, because Run looks up the services and scene objects that Start
    /// creates. Every command ends with frames being run, so per-frame work such as
    /// TeamEdgeRenderer.Update has happened before the next command or printout.
    /// </summary>
    public static class Session
    {
        /// <summary>Starts the game afresh, loads both plugins and the battle scene.</summary>
        public static void Start()
        {
            Engine.Reset();
            // The services and the scene builder are registered before the plugins are created.
            // The battle scene is loaded only after that, so the plugins already exist when the
            // scene is built.
            GameHost.Start();
            Chainloader.Load(typeof(MultiTeamPlugin).Assembly, typeof(Plugin).Assembly);
            GameHost.LoadBattle();
            // A quarter second at 60 frames a second is 15 frames, which lets the freshly built
            // scene run its first updates.
            Wait(.25f);
        }

        /// <summary>
        /// Seconds become frames at a fixed 60 a second, rounded: 0.25 gives 15 frames and 0.01
        /// gives 1 (0.6 rounds up). Zero or a negative time runs no frames.
        /// </summary>
        public static void Wait(float seconds) { for (int i = Mathf.RoundToInt(seconds * 60f); i > 0; i--) Engine.Frame(); }

        /// <summary>
        /// Parsing uses the invariant culture, so 12.5 reads the same on any locale. Text that is
        /// not a number throws FormatException, and null throws ArgumentNullException; either ends
        /// the loop in Main.
        /// </summary>
        private static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

        /// <summary>Runs one command, then 0.25 s of frames.</summary>
        public static void Run(string line)
        {
            // Everything after the first # is ignored, and runs of spaces collapse: "place 10 -5 #
            // red side" gives place, 10 and -5. A blank or comment-only line returns before Wait,
            // so it runs no frames.
            string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            GameStateManager state = ServiceLocator.GetService<GameStateManager>();
            // FindObjectsOfTypeAll also finds the panel while its object is inactive, which it is
            // until opened. The panel and the state are looked up for every command, because a
            // reload builds new scene objects.
            AdditionalSettingsSidePanelComponent panel = Resources.FindObjectsOfTypeAll<AdditionalSettingsSidePanelComponent>().FirstOrDefault();
            // The argument is null when the line has only the command word.
            string argument = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "placement": state.EnterPlacementState(); break;
                case "battle": state.EnterBattleState(); break;
                case "panel":
                    // Any argument other than open or close, or none at all, calls Background.
                    if (argument == "open") panel.Open();
                    else if (argument == "close") panel.Close();
                    else panel.Background();
                    break;
                case "click":
                    // The first active button whose hierarchy path ends with the argument is
                    // clicked. For example, "Buttons/BackButton" matches
                    // Canvas/BattleSettingsPanel/Buttons/BackButton. The match is on the raw
                    // string, so "Button" matches any name ending in Button. FindObjectsOfType
                    // skips inactive objects, so buttons on a closed panel are not found.
                    Button button = UnityEngine.Object.FindObjectsOfType<Button>().FirstOrDefault(b => Path(b.transform).EndsWith(argument, StringComparison.Ordinal));
                    if (button == null) Console.WriteLine("no active button " + argument);
                    else button.OnPointerClick(new PointerEventData());
                    break;
                case "place":
                    // The command names no team: the brush takes the team from the territory under
                    // x, z. It returns null when the spot is refused.
                    Unit unit = UnityEngine.Object.FindObjectsOfType<UnitPlacementBrush>().First().Place(Number(words[1]), Number(words[2]));
                    Console.WriteLine(unit == null ? "refused at " + words[1] + " " + words[2] : "placed team " + (int)unit.Team + " at " + words[1] + " " + words[2]);
                    break;
                // The argument is an index into Localizer.Language, so 1 selects LANG_FR. The int
                // cast truncates, so 1.9 also gives 1.
                case "lang": Localizer.SetLanguage((Localizer.Language)(int)Number(argument)); break;
                case "wait": Wait(Number(argument)); break;
                case "reload": GameHost.ReloadBattle(); break;
                case "win": Console.WriteLine(MultiTeamBattlePatches.GetMultiTeamWinDescription((Team)(int)Number(argument))); break;
                case "texts": Texts(); break;
                case "scan":
                    // Given a path, that assembly is loaded first, so its WinCondition subclasses
                    // are listed too. FindWinConditions searches anew on each call, unlike the
                    // cached WinConditionFinder.WinConditions.
                    if (argument != null) Assembly.LoadFrom(argument);
                    Console.WriteLine("win conditions: " + string.Join(", ", WinConditionFinder.FindWinConditions().Select(t => t.Name)));
                    break;
                case "show": Show(); break;
                default: Console.WriteLine("unknown command " + words[0]); break;
            }
            // Frames run after every command, the unknown ones included.
            Wait(.25f);
        }

        /// <summary>
        /// Names are joined with slashes from the root down, for example
        /// Canvas/BattleSettingsPanel/Buttons/BackButton.
        /// </summary>
        private static string Path(Transform t) { return t.parent == null ? t.name : Path(t.parent) + "/" + t.name; }

        private static void Texts()
        {
            // Each public static method declared on TeamMenuUILocalization is invoked with no
            // arguments. A method that takes parameters would make Invoke throw
            // TargetParameterCountException. Without FlattenHierarchy, object's static methods are
            // not included.
            foreach (MethodInfo method in typeof(TeamMenuUILocalization).GetMethods(BindingFlags.Public | BindingFlags.Static))
                Console.WriteLine(method.Name + ": " + method.Invoke(null, null));
            Console.WriteLine("colours: " + ColorPickerLocalization.GetOpacityText(50) + " | " + ColorPickerLocalization.GetEmissionText(50) + " | " + ColorPickerLocalization.GetSmoothnessText(50));
            // Team numbers 0 to 7 are covered, including 2, 5, 6 and 7, which have no named Team;
            // casting an int to an enum never checks the value.
            Console.WriteLine("teams: " + string.Join(" | ", Enumerable.Range(0, 8).Select(i => i + " " + ((Team)i).GetTeamName())));
            TeamMenuUI menu = TeamMenuUI.Instance;
            // These calls run before the m_ text fields are read, so the printout shows what the
            // calls leave in those fields.
            menu.RefreshWinConConditionList();
            menu.InitializeTimeInputPanel();
            menu.InitializeUnitPickPrompt();
            Console.WriteLine("menu: " + string.Join(" | ", menu.m_conditionsText, menu.m_targetText, menu.m_slotText, menu.m_timeTitleText, menu.m_timeConfirmText, menu.m_pickPromptText));
        }

        private static void Show()
        {
            Console.WriteLine("state " + ServiceLocator.GetService<GameStateManager>().GameState);
            // FindObjectsOfTypeAll lists mode rows on inactive objects too, so hidden rows are
            // still reported. The label lookup passes true so that inactive children are searched
            // as well.
            foreach (Button row in Resources.FindObjectsOfTypeAll<Button>().Where(b => b.name == "FourTeamsModeRow"))
                Console.WriteLine("mode row \"" + row.GetComponentInChildren<TextMeshProUGUI>(true).text + "\" " + (row.gameObject.activeInHierarchy ? "shown" : "hidden") + (row.interactable ? "" : ", not interactable"));
            SceneSettings scene = SceneSettings.Instance;
            Console.WriteLine("edge " + scene.m_EdgeType + ", circle radius " + scene.m_CircleRadius.ToString("0.##", CultureInfo.InvariantCulture));
            MeshFilter surface = Resources.FindObjectsOfTypeAll<MeshFilter>().FirstOrDefault(m => m.name == "FourTeamsTerrainZones");
            // When no FourTeamsTerrainZones mesh exists, the overlay reads building if
            // Plugin.ZonesActive is set and none otherwise.
            string overlay = surface != null ? surface.sharedMesh.vertices.Length + " vertices, " + (surface.gameObject.activeInHierarchy ? "shown" : "hidden") : Plugin.ZonesActive ? "building" : "none";
            TeamEdgeRenderer edge = UnityEngine.Object.FindObjectsOfType<TeamEdgeRenderer>().First();
            // LastSheet is null until the renderer's first Update. After that it names the sheet
            // RenderEdge last returned.
            Console.WriteLine("overlay " + overlay + "; edge pass " + (edge.LastSheet != null ? edge.LastSheet.name : "none"));
            Console.WriteLine("team window " + (TeamMenuUI.Instance.gameObject.activeInHierarchy ? "shown" : "hidden") + ", open button " + (Resources.FindObjectsOfTypeAll<Button>().Any(b => b.name == "MultiTeamOpenButton") ? "built" : "absent"));
            Console.WriteLine("teams " + string.Join(", ", TeamMenuUI.Instance.GetAllCustomTeams().Select(t => (int)t.team + " " + t.name + " #" + ColorUtility.ToHtmlStringRGB(t.color))));
            // Units are counted for team numbers 0, 1, 4 and 3 in that order, which are Red, Blue,
            // Red5 and Red6 in the stub's enum.
            Console.WriteLine("units " + string.Join(", ", new[] { 0, 1, 4, 3 }.Select(i => i + ": " + UnityEngine.Object.FindObjectsOfType<Unit>().Count(u => (int)u.Team == i))));
            PlacementUI hud = PlacementUI.Instance;
            // Instance is set in PlacementUI.Awake. The HUD object starts inactive, and Unity runs
            // Awake only on first activation, so hud is null until placement has opened it.
            if (hud != null)
                Console.WriteLine("hud red " + hud.redMoney.unitCountText.text + "/" + hud.redMoney.moneyText.text + ", blue " + hud.blueMoney.unitCountText.text + "/" + hud.blueMoney.moneyText.text);
            foreach (RectTransform display in Resources.FindObjectsOfTypeAll<RectTransform>().Where(r => r.name.StartsWith("FourTeamsHud", StringComparison.Ordinal)))
            {
                TextMeshProUGUI[] texts = display.GetComponentsInChildren<TextMeshProUGUI>(true);
                // The symbol is the first image whose sprite name ends in _FourTeams, found among
                // inactive children too.
                Image symbol = display.GetComponentsInChildren<Image>(true).FirstOrDefault(i => i.sprite != null && i.sprite.name.EndsWith("_FourTeams", StringComparison.Ordinal));
                // The pixel taken is the first fully opaque one whose channels are not all equal,
                // which passes over grey and soft-edged pixels. With no symbol, default(Color32)
                // prints as #000000.
                Color32 pixel = symbol != null ? symbol.sprite.texture.GetPixels32().FirstOrDefault(p => p.a == 255 && (p.r != p.g || p.g != p.b)) : default(Color32);
                // texts[0] and texts[1] are read as count and cost, in the order
                // GetComponentsInChildren returns them.
                Console.WriteLine(display.name + " " + texts[0].text + "/" + texts[1].text + " " + (display.gameObject.activeInHierarchy ? "shown" : "hidden") + ", symbol #" + ColorUtility.ToHtmlStringRGB(pixel));
            }
        }
    }

    public static class Program
    {
        public static void Main()
        {
            Session.Start();
            // Commands are read until standard input ends and ReadLine returns null. An exception
            // thrown by any command ends the program.
            for (string line; (line = Console.ReadLine()) != null;) Session.Run(line);
        }
    }
}
