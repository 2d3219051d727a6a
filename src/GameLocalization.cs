/*
 * Replaces text from the mod's localization helpers, colour-picker labels, team-name lookup and
 * win descriptions with strings looked up by key for the active locale. Install resolves each
 * target by name in the assembly that defines TeamMenuUI and throws if one is missing. It then
 * attaches prefixes that set the result and skip the original, a postfix for team names, and a
 * transpiler that turns fixed string literals into calls to Text. The locale is read by reflection
 * on every lookup. RefreshBackend remembers the last language and menu in static fields so that
 * renaming only runs after a change, and Reset clears that memory.
 */
using HarmonyLib;
using Landfall.TABS;
using Mod_Name;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using TMPro;
using UnityEngine;

namespace Dorberel.FourTeams
{
    /// Serves text following the currently selected locale.
    ///
    /// The mod's own helper texts, colour picker labels, team names and victory descriptions are replaced by
    /// prefixes and postfixes that read the active locale, and the exact literals used by the team menu are
    /// remapped to translation keys.
    internal static class GameLocalization
    {
        /// <summary>
        /// Private static field of Localizer; if it is not found, Locale is null and Language falls
        /// back to 0.
        /// </summary>
        private static readonly FieldInfo Locale = AccessTools.Field(typeof(Localizer), "m_locale");
        /// <summary>
        /// Passing true to GetType makes type initialization throw when the type is absent; Victory
        /// invokes this method statically with a null target.
        /// </summary>
        private static readonly MethodInfo TeamColor =
            AccessTools.Method(typeof(TeamMenuUI).Assembly.GetType("Mod_Name.MultiTeamPatches", true), "GetTeamColor", new[] { typeof(Team) });

        /// <summary>
        /// Indexed by the integer value of a Team, so the order must follow the enum; values
        /// outside 0–5 get the prefix-plus-number fallback in TeamName.
        /// </summary>
        private static readonly string[] TeamKeys = { "red", "blue", "green", "yellow", "purple", "orange" };

        /// <summary>
        /// These two values are the only teams RefreshBackend renames.
        /// </summary>
        private const Team YellowTeam = Team.Red6;
        private const Team PurpleTeam = Team.Red5;

        /// <summary>
        /// Maps a patched helper's method name to its translation key. HelperText finds the key
        /// through the original method's name, so each entry must match a method in
        /// TeamMenuUILocalization. GetTitleText and GetOpenButtonText share "title".
        /// </summary>
        private static readonly Dictionary<string, string> Methods = new Dictionary<string, string>
        {
            { "GetTitleText", "title" },
            { "GetAddTeamButtonText", "addTeam" },
            { "GetCloseButtonText", "close" },
            { "GetConfirmButtonText", "confirm" },
            { "GetDeleteButtonText", "deleteTeam" },
            { "GetTeamNamePrefix", "teamPrefix" },
            { "GetClearTeamButtonText", "clear" },
            { "GetUnitsFormat", "unitsFormat" },
            { "GetWinConButtonText", "winConditions" },
            { "GetAddTimeLimitText", "addTime" },
            { "GetAddMustKillText", "addKill" },
            { "GetDeleteConditionText", "delete" },
            { "GetFreeForAllButtonText", "ffa" },
            { "GetFreeForAllButtonOnText", "ffaOn" },
            { "GetClearAllUnitsButtonText", "clearAll" },
            { "GetOpenButtonText", "title" },
        };

        /// <summary>
        /// Exact literals from the transpiled TeamMenuUI methods, in either of two languages,
        /// mapped to one key each; a literal that differs by any character passes through
        /// LocalizeLiterals unchanged.
        /// </summary>
        internal static readonly Dictionary<string, string> LiteralKeys = new Dictionary<string, string>
        {
            { "No win conditions", "noConditions" }, { "当前无胜利条件", "noConditions" },
            { "Not selected", "notSelected" }, { "未选择", "notSelected" },
            { "Empty", "empty" },
            { "Survive Time (seconds)", "surviveTitle" }, { "存活时间（秒）", "surviveTitle" },
            { "Confirm", "confirm" }, { "确认", "confirm" },
            { "Click an enemy unit to select (ESC to cancel)", "pickUnit" }, { "点击选择一个敌方单位（ESC 取消）", "pickUnit" },
        };

        /// <summary>
        /// Restored by Reset; together with lastMenu this records what RefreshBackend last saw.
        /// </summary>
        private static int lastLanguage = -1;
        private static TeamMenuUI lastMenu;

        /// <summary>
        /// Reads the static field with a null instance and casts through the Localizer.Language
        /// enum, giving the index that Translations.Get receives.
        /// </summary>
        internal static int Language => Locale != null ? (int)(Localizer.Language)Locale.GetValue(null) : 0;
        internal static string Text(string key) => Translations.Get(key, Language);
        /// <summary>
        /// Example: a team whose value is 3 maps to key "yellow"; a value of 7 gives
        /// Text("teamPrefix") followed by "7".
        /// </summary>
        internal static string TeamName(Team team) { int i = (int)team; return i >= 0 && i < TeamKeys.Length ? Text(TeamKeys[i]) : Text("teamPrefix") + i; }

        internal static void Font(TextMeshProUGUI text)
        {
            if (text == null) return;
            TMP_FontAsset font = Localizer.GetCurrentFont();
            // Assigns only when the font differs, and keeps the current font when no locale font
            // is available.
            if (font != null && text.font != font) text.font = font;
        }

        internal static void Install(Harmony harmony)
        {
            Assembly asm = typeof(TeamMenuUI).Assembly;
            Type menuText = asm.GetType("Mod_Name.TeamMenuUILocalization", true);
            // All helper getters share one prefix, which tells them apart by the original method's
            // name.
            foreach (var pair in Methods)
                harmony.Patch(Required(menuText, pair.Key), prefix: new HarmonyMethod(typeof(GameLocalization), nameof(HelperText)));

            Type color = asm.GetType("Mod_Name.ColorPickerLocalization", true);
            harmony.Patch(Required(color, "GetOpacityText"), prefix: new HarmonyMethod(typeof(GameLocalization), nameof(Opacity)));
            harmony.Patch(Required(color, "GetEmissionText"), prefix: new HarmonyMethod(typeof(GameLocalization), nameof(Emission)));
            harmony.Patch(Required(color, "GetSmoothnessText"), prefix: new HarmonyMethod(typeof(GameLocalization), nameof(Smoothness)));

            foreach (string name in new[] { "RefreshWinConConditionList", "InitializeTimeInputPanel", "InitializeUnitPickPrompt" })
                harmony.Patch(Required(typeof(TeamMenuUI), name), transpiler: new HarmonyMethod(typeof(GameLocalization), nameof(LocalizeLiterals)));

            // A postfix lets the original run and overwrites its result only for teams inside
            // TeamKeys.
            harmony.Patch(Required(asm.GetType("Mod_Name.TeamEnumExtension", true), "GetTeamName"),
                postfix: new HarmonyMethod(typeof(GameLocalization), nameof(TeamNameResult)));

            Type battle = asm.GetType("Mod_Name.MultiTeamBattlePatches", true);
            // The second positional argument is the prefix; both targets need a Team parameter
            // named winningTeam, because Harmony binds prefix arguments by name.
            harmony.Patch(Required(battle, "GetMultiTeamWinDescription"), new HarmonyMethod(typeof(GameLocalization), nameof(Victory)));
            harmony.Patch(Required(battle, "GetMustKillWinDescription"), new HarmonyMethod(typeof(GameLocalization), nameof(Victory)));
        }

        private static MethodInfo Required(Type type, string name) =>
            AccessTools.Method(type, name) ?? throw new MissingMethodException(type.FullName, name);

        private static bool HelperText(MethodBase __originalMethod, ref string __result)
        {
            // Only names from Methods are patched, so the lookup always finds a key; returning
            // false skips the original method.
            __result = Text(Methods[__originalMethod.Name]);
            return false;
        }

        /// <summary>
        /// __0 binds the first argument by position and is passed to the translated format as {0}.
        /// </summary>
        private static bool Opacity(int __0, ref string __result) { __result = string.Format(Text("opacity"), __0); return false; }
        private static bool Emission(int __0, ref string __result) { __result = string.Format(Text("emission"), __0); return false; }
        private static bool Smoothness(int __0, ref string __result) { __result = string.Format(Text("smoothness"), __0); return false; }
        private static void TeamNameResult(Team team, ref string __result) { if ((int)team >= 0 && (int)team < TeamKeys.Length) __result = TeamName(team); }

        private static bool Victory(Team winningTeam, ref string __result)
        {
            // Example: a pure red team colour gives "FF0000", so {0} in the victory text becomes
            // "<color=#FF0000>" + team name + "</color>".
            Color color = (Color)TeamColor.Invoke(null, new object[] { winningTeam });
            string span = "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + TeamName(winningTeam) + "</color>";
            __result = string.Format(Text("victory"), span);
            return false;
        }

        /// Replaces only the exact literal constants present today. An exception block that ends on the literal
        /// is moved to the added call so the block still closes after the whole replacement.
        internal static IEnumerable<CodeInstruction> LocalizeLiterals(IEnumerable<CodeInstruction> instructions)
        {
            foreach (CodeInstruction code in instructions)
            {
                if (code.opcode == OpCodes.Ldstr && LiteralKeys.TryGetValue(code.operand as string, out string key))
                {
                    // The copy keeps the original's labels and blocks, so jumps that target the
                    // literal still land on the key load.
                    CodeInstruction replacement = new CodeInstruction(code);
                    replacement.operand = key;
                    // The call takes the key from the stack and pushes the translated string,
                    // leaving the stack as the single ldstr did.
                    CodeInstruction call = new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(GameLocalization), nameof(Text)));
                    call.blocks.AddRange(replacement.blocks.FindAll(b => b.blockType == ExceptionBlockType.EndExceptionBlock));
                    replacement.blocks.RemoveAll(b => b.blockType == ExceptionBlockType.EndExceptionBlock);
                    yield return replacement;
                    yield return call;
                    continue;
                }
                yield return code;
            }
        }

        /// Renames the added yellow and purple teams after the locale or the menu changed.
        internal static void RefreshBackend(bool force)
        {
            TeamMenuUI current = TeamMenuUI.Instance;
            int language = Language;
            // force makes the rename run even when neither language nor menu changed.
            bool changed = language != lastLanguage || current != lastMenu || force;
            if (changed && current != null)
                foreach (var data in current.GetAllCustomTeams())
                    if (Plugin.Instance != null && Plugin.Instance.FourEnabled && (data.team == YellowTeam || data.team == PurpleTeam))
                        data.name = TeamName(data.team);
            // Recorded even when no menu exists, so a repeated call with the same state does
            // nothing.
            lastLanguage = language;
            lastMenu = current;
        }

        /// <summary>
        /// After Reset the next RefreshBackend call treats its state as changed.
        /// </summary>
        internal static void Reset() { lastLanguage = -1; lastMenu = null; }
    }
}
