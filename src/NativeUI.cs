/*
 * Adds two things to the game's placement UI: a clickable row in the additional-settings side
 * panel that calls the plugin's ToggleMode, and two extra count-and-budget HUD blocks for two more
 * teams. The HUD blocks copy their fonts, symbols and dividers from the game's red and blue
 * MoneyUI. Harmony postfixes on the panels' Awake, OnOpen and OnClose pass each instance to the
 * plugin, and Tick also polls, re-running the attach methods and refreshing row visibility,
 * labels, HUD positions and numbers. If building throws, the half-built objects are removed and
 * that component is skipped for ten seconds; Reset destroys everything generated and clears those
 * cooldowns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using GamepadUI.Core;
using GamepadUI.StateManager;
using HarmonyLib;
using Landfall.TABS;
using Landfall.TABS.GameMode;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dorberel.FourTeams {
    /// <summary>
    /// Belongs to one Plugin. Keeps every generated menu row and HUD block in a list, so Tick can
    /// refresh them and Reset can destroy them.
    /// </summary>
    internal sealed class NativeUI {
        private readonly Plugin plugin;
        /// <summary>
        /// The PlacementUI the current HUD blocks were built against. ClearHud sets it back to
        /// null, which lets AttachHud build again.
        /// </summary>
        private PlacementUI placementUI;
        internal NativeUI(Plugin owner) { plugin = owner; }

        /// <summary>
        /// Teams shown by the extra blocks. ExtraRedTeam's block sits left of the red side's count
        /// text and ExtraBlueTeam's sits right of the blue side's, because AttachHud passes them
        /// -shift and +shift.
        /// </summary>
        private const Team ExtraRedTeam = Team.Red5;
        private const Team ExtraBlueTeam = Team.Red6;
        /// <summary>
        /// Reflection handles to private members of the side panel and placement UI. Back, Cog and
        /// Navigation are null-checked where they are used.
        /// </summary>
        private static readonly FieldInfo Buttons = AccessTools.Field(typeof(AdditionalSettingsSidePanelComponent), "m_ButtonsContainer");
        private static readonly FieldInfo Template = AccessTools.Field(typeof(AdditionalSettingsSidePanelComponent), "m_MapSettingsButton");
        private static readonly FieldInfo Back = AccessTools.Field(typeof(AdditionalSettingsSidePanelComponent), "m_BackButton");
        private static readonly FieldInfo Cog = AccessTools.Field(typeof(AdditionalSettingsSidePanelComponent), "m_OpenCloseButton");
        private static readonly FieldInfo Header = AccessTools.Field(typeof(PlacementUI), "topButtons");
        private static readonly MethodInfo Navigation = AccessTools.Method(typeof(AdditionalSettingsSidePanelComponent), "RebuildNavigation");
        private static readonly MethodInfo ClearTeam = AccessTools.Method(typeof(PlacementUI), "ClearTeam");
        /// <summary>
        /// Injected settings rows. There can be one per side panel, and destroyed ones are pruned
        /// in Tick.
        /// </summary>
        private readonly List<MenuRow> rows = new List<MenuRow>();
        /// <summary>
        /// The extra HUD blocks. There are two after a complete AttachHud, and zero after ClearHud.
        /// </summary>
        private readonly List<TeamHud> displays = new List<TeamHud>();
        private readonly HudStyle hudStyle = new HudStyle();
        /// <summary>
        /// Maps a Unity instance ID to the unscaled time before which that failed component is not
        /// tried again.
        /// </summary>
        private readonly Dictionary<int, float> retryAfter = new Dictionary<int, float>();

        /// <summary>
        /// Patches the same three lifecycle methods on both classes, so each Awake, OnOpen and
        /// OnClose passes the instance on. The postfixes are the private static methods below,
        /// found by name.
        /// </summary>
        internal static void Install(Harmony harmony) {
            foreach (string method in new[] {"Awake", "OnOpen", "OnClose"}) {
                harmony.Patch(AccessTools.Method(typeof(AdditionalSettingsSidePanelComponent), method), postfix: new HarmonyMethod(typeof(NativeUI), "SettingsAvailable"));
                harmony.Patch(AccessTools.Method(typeof(PlacementUI), method), postfix: new HarmonyMethod(typeof(NativeUI), "HudAvailable"));
            }
        }
        /// <summary>
        /// Harmony fills the parameter only because it is named __instance. Before the plugin's
        /// static Instance exists, this does nothing.
        /// </summary>
        private static void SettingsAvailable(AdditionalSettingsSidePanelComponent __instance) {
            if (Plugin.Instance != null) Plugin.Instance.AttachSettings(__instance);
        }
        private static void HudAvailable(PlacementUI __instance) {
            if (Plugin.Instance != null) Plugin.Instance.AttachHud(__instance);
        }
        /// <summary>
        /// True if the component never failed, or if its cooldown has passed. For example, a
        /// failure at unscaled time 5 blocks it until 15.
        /// </summary>
        private bool CanRetry(Component target) {
            float due;
            return !retryAfter.TryGetValue(target.GetInstanceID(), out due) || Time.unscaledTime >= due;
        }
        /// <summary>
        /// Uses unscaled time, so the ten-second wait is not stretched by pausing or by changes to
        /// Time.timeScale.
        /// </summary>
        private void Failed(Component target, Exception error) {
            retryAfter[target.GetInstanceID()] = Time.unscaledTime + 10f;
            plugin.Report(error);
        }
        /// <summary>
        /// Creates an inactive child with its pivot and both anchors at the center, so sizeDelta is
        /// its real size. Because it starts inactive, callers can add components before it shows.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 position) {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.SetActive(false);
            // Passing false keeps the new object's local values instead of keeping its world
            // position.
            go.transform.SetParent(parent, false);
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = size;
            rect.localPosition = new Vector3(position.x, position.y, 0f);
            return rect;
        }
        /// <summary>
        /// Builds a label that copies font, material, size, style, color and alignment from a game
        /// label. Auto-sizing and no word wrap make long text shrink rather than wrap.
        /// </summary>
        private static TextMeshProUGUI Text(string name, Transform parent, TextMeshProUGUI source, Vector2 size, Vector2 position) {
            RectTransform rect = Rect(name, parent, size, position);
            TextMeshProUGUI text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            text.font = source.font;
            text.fontSharedMaterial = source.fontSharedMaterial;
            text.fontSize = source.fontSize;
            text.fontStyle = source.fontStyle;
            text.color = source.color;
            text.alignment = source.alignment;
            text.enableAutoSizing = true;
            text.fontSizeMax = source.fontSize;
            // The smallest auto size is capped at 14. A 36-point source gets the range 14 to 36; a
            // 10-point source stays at 10.
            text.fontSizeMin = Mathf.Min(source.fontSize, 14f);
            text.enableWordWrapping = false;
            text.raycastTarget = false;
            text.margin = Vector4.zero;
            text.text = "0";
            rect.gameObject.SetActive(true);
            return text;
        }
        /// <summary>
        /// Copies font and material again only when the game label's font differs from the copy's,
        /// so most calls return at once.
        /// </summary>
        private static void UpdateFont(TextMeshProUGUI text, TextMeshProUGUI source) {
            if (source == null || source.font == null || text.font == source.font) return;
            text.font = source.font;
            text.fontSharedMaterial = source.fontSharedMaterial;
        }
        /// <summary>
        /// The axis-aligned box of the rect's four world corners, given in the parent's local
        /// space, so rects under different transforms can be compared.
        /// </summary>
        private static Bounds BoundsIn(Transform parent, RectTransform rect) {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            Bounds result = new Bounds(parent.InverseTransformPoint(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++) result.Encapsulate(parent.InverseTransformPoint(corners[i]));
            return result;
        }
        /// <summary>
        /// Uses rect.rect.center rather than the position, so the answer is the visual middle even
        /// when the pivot isn't centered.
        /// </summary>
        private static Vector2 CenterIn(Transform parent, RectTransform rect) {
            return parent.InverseTransformPoint(rect.TransformPoint(rect.rect.center));
        }
        /// <summary>
        /// Gives the button's box in parent space. A box taller than 180 or wider than 700 is too
        /// big for one row, so it is replaced by a 72-high box around the button's label instead.
        /// </summary>
        private static Bounds ActionBounds(Transform parent, Button button) {
            RectTransform template = button.transform as RectTransform;
            Bounds result = BoundsIn(parent, template);
            if (result.size.y > 180f || result.size.x > 700f) {
                TextMeshProUGUI label = button.GetComponentInChildren<TextMeshProUGUI>(true);
                if (label != null) {
                    Bounds visible = BoundsIn(parent, label.rectTransform);
                    // The width is the label width plus 78, for the icon and padding, passed
                    // through UiLayout.RowWidth with 340.
                    result = new Bounds(visible.center, new Vector3((float)UiLayout.RowWidth(visible.size.x + 78f, 340f), 72f, 0f));
                    // AttachSettings puts the mode label 28 right of the row center. Moving the
                    // row 28 left therefore puts that label exactly on the game label's center.
                    result.center += Vector3.left * 28f;
                }
            }
            return result;
        }
        /// <summary>
        /// Links an injected row to the panel, container and template button it copies, so
        /// PositionRow and UpdateRow can read the game's layout again later.
        /// </summary>
        private sealed class MenuRow {
            internal AdditionalSettingsSidePanelComponent Panel;
            internal Transform Container;
            internal Button Source, Button;
            internal GameObject Root;
            internal TextMeshProUGUI Label;
        }
        /// <summary>
        /// If a live row already exists for this panel, it is only refreshed. Otherwise a row is
        /// built from the panel's private container and map-settings button. The row uses a clear
        /// Image as the click target and a Button without transition that toggles the mode.
        /// </summary>
        internal void AttachSettings(AdditionalSettingsSidePanelComponent panel) {
            MenuRow existing = rows.FirstOrDefault(r => r.Panel == panel && r.Root != null);
            if (existing != null) { UpdateRow(existing); return; }
            if (panel == null || !CanRetry(panel)) return;
            GameObject clone = null;
            try {
            Transform container = (Transform)Buttons.GetValue(panel);
            Button template = (Button)Template.GetValue(panel);
            // These early returns record no failure, so a panel whose parts are not ready is
            // simply tried again on the next call.
            if (container == null || template == null) return;
            TextMeshProUGUI templateText = template.GetComponentInChildren<TextMeshProUGUI>(true);
            if (templateText == null || templateText.font == null) return;
            RectTransform source = template.transform as RectTransform;
            RectTransform parentRect = container as RectTransform;
            // A template without a RectTransform throws, which starts the ten-second cooldown.
            if (source == null) throw new InvalidOperationException("Native battle settings button has no RectTransform");
            Bounds rowBounds = ActionBounds(container, template);
            float height = (float)UiLayout.RowHeight(rowBounds.size.y);
            // Uses 340 as the available width when the container is not a RectTransform.
            float rowWidth = (float)UiLayout.RowWidth(rowBounds.size.x, parentRect != null ? parentRect.rect.width : 340f);
            RectTransform row = Rect("FourTeamsModeRow", container, new Vector2(rowWidth, height), Vector2.zero);
            // Stored before any further setup, so the catch block can destroy a half-built row.
            clone = row.gameObject;
            Image background = clone.AddComponent<Image>();
            background.color = Color.clear;
            background.raycastTarget = true;
            Button button = clone.AddComponent<Button>();
            button.targetGraphic = background;
            button.transition = Selectable.Transition.None;
            BindModeButton(button);
            // The icon sits 28 in from the row's left edge. With a row 340 wide, it spans -163 to
            // -121, and the label (262 wide at +28) spans -103 to 159.
            RectTransform icon = Rect("FourTeamsIcon", row, new Vector2(42f, 42f), new Vector2(-rowWidth * .5f + 28f, 0f));
            FourHeadsIcon painted = icon.gameObject.AddComponent<FourHeadsIcon>();
            painted.color = Color.white;
            painted.raycastTarget = false;
            icon.gameObject.SetActive(true);
            TextMeshProUGUI label = Text("FourTeamsModeLabel", row, templateText, new Vector2(rowWidth - 78f, height - 8f), new Vector2(28f, 0f));
            label.alignment = TextAlignmentOptions.MidlineLeft;
            label.enableWordWrapping = true;
            MenuRow generated = new MenuRow {Panel = panel, Container = container, Source = template, Root = clone, Button = button, Label = label};
            // Inside a layout group, the row gets preferred and minimum sizes and the group places
            // it. Otherwise it is positioned by hand against the game's buttons.
            if (container.GetComponent<LayoutGroup>() != null) {
                LayoutElement layout = clone.AddComponent<LayoutElement>();
                layout.preferredWidth = rowWidth;
                layout.preferredHeight = height;
                layout.minHeight = height;
            } else {
                PositionRow(generated);
            }
            rows.Add(generated);
            UpdateRow(generated);
            } catch (Exception error) {
                if (clone != null) UnityEngine.Object.Destroy(clone);
                Failed(panel, error);
            }
        }
        /// <summary>
        /// Replaces onClick entirely so that only ToggleMode runs. Automatic navigation lets
        /// gamepad focus reach the row.
        /// </summary>
        private void BindModeButton(Button button) {
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(plugin.ToggleMode);
            UnityEngine.UI.Navigation navigation = button.navigation;
            navigation.mode = UnityEngine.UI.Navigation.Mode.Automatic;
            button.navigation = navigation;
        }
        /// <summary>
        /// Starts from the template's bottom edge and lowers it to the lowest bottom edge of any
        /// other active row-sized button in the container. This row, the back button and the cog
        /// are left out.
        /// </summary>
        private static void PositionRow(MenuRow row) {
            if (row.Container.GetComponent<LayoutGroup>() != null) return;
            RectTransform rect = row.Root.transform as RectTransform;
            Button back = Back != null ? Back.GetValue(row.Panel) as Button : null;
            Button cog = Cog != null ? Cog.GetValue(row.Panel) as Button : null;
            Bounds template = ActionBounds(row.Container, row.Source);
            float top = template.min.y;
            Button[] natives = row.Container.GetComponentsInChildren<Button>(true);
            foreach (Button native in natives) {
                if (native == row.Button || native == back || native == cog || !native.gameObject.activeSelf) continue;
                RectTransform nativeRect = native.transform as RectTransform;
                if (nativeRect == null) continue;
                Bounds nativeBounds = ActionBounds(row.Container, native);
                // Only oversized buttons whose label could not be found still have their full box
                // here, and they are skipped.
                if (nativeBounds.size.y > 180f || nativeBounds.size.x > 700f) continue;
                top = Mathf.Min(top, nativeBounds.min.y);
            }
            // UiLayout.RowCenter turns that lowest edge and the row height into the vertical
            // center; the row is centered horizontally with the template.
            rect.localPosition = new Vector3(template.center.x, (float)UiLayout.RowCenter(top, rect.sizeDelta.y), 0f);
        }
        /// <summary>
        /// The row shows only during placement, and only while the panel is active and not
        /// backgrounded. It is interactable only when shown, so a hidden row cannot be triggered.
        /// </summary>
        private void UpdateRow(MenuRow row) {
            bool visible = plugin.InPlacement && row.Panel.IsActive && !row.Panel.IsBackgrounded;
            if (visible) PositionRow(row);
            bool changed = row.Root.activeSelf != visible;
            if (changed) row.Root.SetActive(visible);
            row.Button.interactable = visible;
            row.Label.text = plugin.ModeLabel;
            UpdateFont(row.Label, row.Source.GetComponentInChildren<TextMeshProUGUI>(true));
            // When the row has just appeared, the container layout is marked dirty and the panel's
            // private RebuildNavigation runs so the new button joins gamepad navigation.
            // RebuildNavigation is skipped while the panel is not active and enabled.
            if (changed && visible) {
                RectTransform parentRect = row.Container as RectTransform;
                if (parentRect != null) LayoutRebuilder.MarkLayoutForRebuild(parentRect);
                if (Navigation != null && row.Panel.isActiveAndEnabled) Navigation.Invoke(row.Panel, null);
            }
        }
        /// <summary>
        /// One extra team's block. It keeps the game texts it copies and its horizontal Shift, so
        /// UpdateCounts can follow the game's layout every frame.
        /// </summary>
        private sealed class TeamHud {
            internal GameObject Root;
            internal TextMeshProUGUI Count, Cost, CountSource, CostSource;
            internal Transform Header;
            internal float Shift;
            internal Team Team;
        }
        /// <summary>
        /// Builds both blocks from the red and blue MoneyUI, one beside each. It does nothing if it
        /// already holds two blocks for this hud, or while the hud is cooling down.
        /// </summary>
        internal void AttachHud(PlacementUI hud) {
            if (hud == null || (placementUI == hud && displays.Count == 2) || !CanRetry(hud)) return;
            ClearHud();
            try {
            MoneyUI red = (MoneyUI)AccessTools.Field(typeof(PlacementUI), "redMoney").GetValue(hud);
            MoneyUI blue = (MoneyUI)AccessTools.Field(typeof(PlacementUI), "blueMoney").GetValue(hud);
            // Returning here while the money texts or their fonts are missing starts no cooldown,
            // so Tick tries again.
            if (red == null || blue == null || red.unitCountText == null || blue.unitCountText == null || red.moneyText == null || blue.moneyText == null) return;
            if (red.unitCountText.font == null || blue.unitCountText.font == null) return;
            Component headerComponent = Header.GetValue(hud) as Component;
            // Uses the private header if there is one, and otherwise the parent of the red count
            // text.
            Transform header = headerComponent != null ? headerComponent.transform : red.unitCountText.transform.parent;
            // A text less than one unit tall has not been laid out yet, so its measurements would
            // be wrong.
            if (BoundsIn(header, red.unitCountText.rectTransform).size.y < 1f || BoundsIn(header, blue.unitCountText.rectTransform).size.y < 1f) return;
            GameObject redNativeClear = (GameObject)AccessTools.Field(typeof(PlacementUI), "m_ClearRedObject").GetValue(hud);
            GameObject blueNativeClear = (GameObject)AccessTools.Field(typeof(PlacementUI), "m_ClearBlueObject").GetValue(hud);
            // Both blocks use the wider game side's width, and UiLayout.HudPitch turns that width
            // into their offset.
            float width = Mathf.Max(HudWidth(header, red, redNativeClear), HudWidth(header, blue, blueNativeClear));
            float shift = (float)UiLayout.HudPitch(width);
            // Set before building; if building throws, ClearHud sets it back to null.
            placementUI = hud;
            // nativeTeam 0 and 1 tell hudStyle which game side each copy comes from.
            AddTeamHud(header, red, redNativeClear, -shift, ExtraRedTeam, Plugin.Colors[2], 0);
            AddTeamHud(header, blue, blueNativeClear, shift, ExtraBlueTeam, Plugin.Colors[3], 1);
            } catch (Exception error) {
                ClearHud();
                Failed(hud, error);
            }
        }
        /// <summary>
        /// Width of the box that holds the count text, the money text and, if present, the game's
        /// clear button, all in parent space.
        /// </summary>
        private static float HudWidth(Transform parent, MoneyUI source, GameObject clear) {
            Bounds result = BoundsIn(parent, source.unitCountText.rectTransform);
            result.Encapsulate(BoundsIn(parent, source.moneyText.rectTransform));
            if (clear != null && clear.transform is RectTransform) result.Encapsulate(BoundsIn(parent, (RectTransform)clear.transform));
            return result.size.x;
        }
        /// <summary>
        /// Accepts only game Image or RawImage graphics that are outside the clear button and not
        /// under any object whose name starts with FourTeams, so generated copies are never used as
        /// sources.
        /// </summary>
        private static bool OriginalGraphic(Graphic graphic, GameObject clear) {
            if (!(graphic is Image || graphic is RawImage)) return false;
            if (clear != null && graphic.transform.IsChildOf(clear.transform)) return false;
            for (Transform current = graphic.transform; current != null; current = current.parent) {
                if (current.name.StartsWith("FourTeams", StringComparison.Ordinal)) return false;
            }
            return true;
        }
        /// <summary>
        /// Picks the icon-sized graphic nearest the label's center. Icon-sized means 12 to 150
        /// wide, 18 to 150 tall, and less than three times as wide as tall. Its vertical center
        /// must be within 0.6 of its height plus 12 of the label's, so a 40-tall icon must be
        /// within 36. Returns null if none fits.
        /// </summary>
        private static Graphic SymbolFor(Graphic[] candidates, Transform parent, TextMeshProUGUI label, Graphic exclude) {
            Vector2 center = CenterIn(parent, label.rectTransform);
            return candidates
                .Where(g => g != exclude)
                .Where(g => {
                    Vector3 size = BoundsIn(parent, g.rectTransform).size;
                    Vector2 symbolCenter = CenterIn(parent, g.rectTransform);
                    return size.x >= 12f && size.y >= 18f && size.x <= 150f && size.y <= 150f && size.x < size.y * 3f && Mathf.Abs(symbolCenter.y - center.y) < size.y * .6f + 12f;
                })
                .OrderBy(g => (CenterIn(parent, g.rectTransform) - center).sqrMagnitude)
                .FirstOrDefault();
        }
        /// <summary>
        /// Passes each Image and RawImage in the symbol's hierarchy, including the symbol itself,
        /// to hudStyle. A missing symbol throws, so AttachHud clears everything and starts the
        /// cooldown.
        /// </summary>
        private void CopySymbol(Transform parent, Graphic symbol, Transform space, Vector2 origin, int nativeTeam, Color color, bool teamSymbol) {
            if (symbol == null) throw new InvalidOperationException("Native team HUD symbol is not available");
            foreach (Graphic graphic in symbol.GetComponentsInChildren<Graphic>(true)) {
                if (!(graphic is Image || graphic is RawImage)) continue;
                hudStyle.Graphic(parent, graphic, space, origin, nativeTeam, color, teamSymbol);
            }
        }
        /// <summary>
        /// Builds a 260 by 130 block at the game's count-text center plus shift. It is marked
        /// ignoreLayout so a layout group on the header does not move it. It stays inactive until
        /// Tick shows it.
        /// </summary>
        private void AddTeamHud(Transform parent, MoneyUI source, GameObject nativeClear, float shift, Team team, Color color, int nativeTeam) {
            Vector2 center = CenterIn(parent, source.unitCountText.rectTransform);
            RectTransform root = Rect("FourTeamsHud" + (int)team, parent, new Vector2(260f, 130f), center + Vector2.right * shift);
            TeamHud display = new TeamHud { Root = root.gameObject, Team = team, Header = parent, Shift = shift, CountSource = source.unitCountText, CostSource = source.moneyText };
            // Added to displays before the rest is built, so ClearHud destroys it if a later step
            // throws.
            displays.Add(display);
            LayoutElement ignore = root.gameObject.AddComponent<LayoutElement>();
            ignore.ignoreLayout = true;
            display.Count = HudStyle.Text(root, "UnitCount", source.unitCountText, parent, center);
            display.Cost = HudStyle.Text(root, "UnitCost", source.moneyText, parent, center);
            // Candidates come from the header and from the parents of both texts. Distinct removes
            // graphics found more than once.
            Graphic[] candidates = parent.GetComponentsInChildren<Graphic>(true)
                .Concat(source.unitCountText.transform.parent.GetComponentsInChildren<Graphic>(true))
                .Concat(source.moneyText.transform.parent.GetComponentsInChildren<Graphic>(true))
                .Distinct()
                .Where(g => OriginalGraphic(g, nativeClear))
                .ToArray();
            Graphic countSymbol = SymbolFor(candidates, parent, source.unitCountText, null);
            // The count's symbol is excluded, so the cost never reuses the same icon.
            Graphic costSymbol = SymbolFor(candidates, parent, source.moneyText, countSymbol);
            CopySymbol(root, countSymbol, parent, center, nativeTeam, color, true);
            CopySymbol(root, costSymbol, parent, center, nativeTeam, color, false);
            Vector2 countCenter = CenterIn(parent, source.unitCountText.rectTransform), costCenter = CenterIn(parent, source.moneyText.rectTransform);
            // A game divider is a graphic 50 to 240 wide and more than 0 but at most 6 tall. Its
            // center must lie between the count and cost centers vertically and within 90 of the
            // count horizontally. The candidate nearest their midpoint wins.
            Graphic nativeDivider = candidates.Where(g => { Bounds b = BoundsIn(parent, g.rectTransform); Vector3 c = b.center; return b.size.x >= 50f && b.size.x <= 240f && b.size.y <= 6f && b.size.y > 0f && c.y >= Mathf.Min(countCenter.y, costCenter.y) && c.y <= Mathf.Max(countCenter.y, costCenter.y) && Mathf.Abs(c.x - countCenter.x) < 90f; })
                .OrderBy(g => Mathf.Abs(CenterIn(parent, g.rectTransform).y - (countCenter.y + costCenter.y) * .5f)).FirstOrDefault();
            if (nativeDivider != null) {
                hudStyle.Graphic(root, nativeDivider, parent, center, nativeTeam, color, false);
            } else {
                float left = Mathf.Min(BoundsIn(parent, source.unitCountText.rectTransform).min.x, BoundsIn(parent, countSymbol.rectTransform).min.x);
                float right = Mathf.Max(BoundsIn(parent, source.unitCountText.rectTransform).max.x, BoundsIn(parent, countSymbol.rectTransform).max.x);
                RectTransform divider = Rect("Divider", root, new Vector2(right - left, 2f), new Vector2((left + right) * .5f - center.x, (countCenter.y + costCenter.y) * .5f - center.y));
                Image line = divider.gameObject.AddComponent<Image>();
                line.color = Color.white;
                line.raycastTarget = false;
                divider.gameObject.SetActive(true);
            }
            // If building the clear button fails, the error is only reported, and the block stays
            // without a clear button.
            try {
                Button clear = HudClear.Create(hudStyle, root, nativeClear, parent, center, nativeTeam, color);
                if (clear != null) { BindClear(clear, team); clear.gameObject.SetActive(true); }
            } catch (Exception error) {
                plugin.Report(error);
            }
        }
        /// <summary>
        /// Replaces onClick so only this handler runs. A click calls the private ClearTeam with the
        /// extra team and then refreshes the numbers at once, but only during placement with
        /// four-team mode on.
        /// </summary>
        private void BindClear(Button button, Team team) {
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => {
                if (placementUI == null || !plugin.InPlacement || !plugin.FourEnabled) return;
                try { ClearTeam.Invoke(placementUI, new object[] {team}); UpdateCounts(); }
                catch (Exception error) { plugin.Report(error); }
            });
        }
        /// <summary>
        /// Returns unless a game mode with team layouts exists. For each block, it moves it to the
        /// current count-text center plus Shift, copies the game rects, text style and graphics
        /// again, then shows the unit count and budget, using 0 when either is missing.
        /// </summary>
        private void UpdateCounts() {
            GameModeService service = ServiceLocator.GetService<GameModeService>();
            var mode = service != null ? service.CurrentGameMode : null;
            if (mode == null || mode.TeamLayouts == null) return;
            foreach (TeamHud display in displays) {
                Vector2 center = CenterIn(display.Header, display.CountSource.rectTransform);
                display.Root.transform.localPosition = new Vector3(center.x + display.Shift, center.y, 0f);
                HudStyle.ApplyRect(display.Count.rectTransform, display.CountSource.rectTransform, display.Header, center);
                HudStyle.ApplyRect(display.Cost.rectTransform, display.CostSource.rectTransform, display.Header, center);
                HudStyle.CopyTextStyle(display.Count, display.CountSource);
                HudStyle.CopyTextStyle(display.Cost, display.CostSource);
                hudStyle.Refresh(display.Root.transform, display.Header, center);
                var layout = mode.TeamLayouts.GetTeamLayout(display.Team);
                display.Count.text = (layout != null ? layout.Count : 0).ToString();
                int budget = mode.BattleBudget != null ? mode.BattleBudget.GetBudget(display.Team) : 0;
                display.Cost.text = budget.ToString();
            }
        }
        /// <summary>
        /// Runs every frame. It prunes destroyed rows, attaches missing UI, and updates row and
        /// block visibility and numbers.
        /// </summary>
        internal void Tick() {
            // A null check on a Unity object is also true once it is destroyed, so rows from
            // unloaded panels are dropped here.
            rows.RemoveAll(r => r.Panel == null || r.Root == null);
            if (plugin.InPlacement && rows.Count == 0) {
                // Searches for panels only while no row exists. FindObjectsOfTypeAll also returns
                // assets and prefabs, and the scene check keeps only scene instances.
                foreach (AdditionalSettingsSidePanelComponent panel in Resources.FindObjectsOfTypeAll<AdditionalSettingsSidePanelComponent>()) {
                    if (panel.gameObject.scene.IsValid()) AttachSettings(panel);
                }
            }
            if (plugin.InPlacement && PlacementUI.Instance != null) AttachHud(PlacementUI.Instance);
            foreach (MenuRow row in rows) UpdateRow(row);
            // The blocks show only in four-team mode during placement, and only while the
            // placement UI is active and not backgrounded.
            bool visible = plugin.FourEnabled && plugin.InPlacement && placementUI != null && placementUI.IsActive && !placementUI.IsBackgrounded;
            foreach (TeamHud display in displays) if (display.Root != null && display.Root.activeSelf != visible) display.Root.SetActive(visible);
            if (visible) UpdateCounts();
        }
        /// <summary>
        /// Destroys both blocks, forgets the copied graphics, and clears placementUI so the next
        /// AttachHud builds again.
        /// </summary>
        private void ClearHud() {
            foreach (TeamHud display in displays) if (display.Root != null) UnityEngine.Object.Destroy(display.Root);
            displays.Clear();
            hudStyle.Clear();
            placementUI = null;
        }
        /// <summary>
        /// Also clears the retry cooldowns, so components that failed earlier are tried at once on
        /// the next attach.
        /// </summary>
        internal void Reset() {
            foreach (MenuRow row in rows) if (row.Root != null) UnityEngine.Object.Destroy(row.Root);
            rows.Clear();
            retryAfter.Clear();
            ClearHud();
        }
    }
}
