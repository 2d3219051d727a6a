/*
 * Checks that texts follow the game language. Session.Run("lang N") switches the language by
 * index, and menu texts, color picker texts, team names, win messages and IL string literals are
 * compared with the expected translations. LocalizeLiterals runs on hand-built instruction lists,
 * and RefreshBackend on the purple team that four-team mode adds.
 */
using System.Linq;
using System.Reflection.Emit;
using Dorberel.FourTeams;
using Example;
using HarmonyLib;
using Landfall.TABS;
using Mod_Name;
using UnityEngine;
using Xunit;

namespace FourTeams.Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Returns the single custom team on Team.Red5 and throws if there is none or more than
        /// one.
        /// </summary>
        private static TeamMenuUI.CustomTeamData Purple() { return TeamMenuUI.Instance.GetAllCustomTeams().Single(t => t.team == Team.Red5); }

        [Fact]
        public void MultiTeamTextsTeamNamesAndLiteralsFollowTheLanguage()
        {
            Session.Start();
            Assert.Equal("Team menu", TeamMenuUILocalization.GetTitleText());
            Session.Run("lang 1");
            Assert.Equal("Menu des équipes", TeamMenuUILocalization.GetOpenButtonText());
            Assert.Equal("Opacité : 50%", ColorPickerLocalization.GetOpacityText(50));
            Session.Run("placement");
            Session.Run("panel open");
            Assert.Equal("Activer 4 équipes", Play.Label);
            Session.Run("click FourTeamsModeRow");
            Session.Run("lang 3");
            // Switching the language after the four-team row is clicked renames both added teams
            // at once.
            Assert.Equal(new[] { "Violett", "Gelb" }, TeamMenuUI.Instance.GetAllCustomTeams().Select(t => t.name));
            Session.Run("lang 7");
            TeamMenuUI.Instance.RefreshWinConConditionList();
            TeamMenuUI.Instance.InitializeUnitPickPrompt();
            // Index 7 is checked against Translations.Get rather than literals, so these asserts
            // follow the table.
            Assert.Equal(Translations.Get("noConditions", 7), TeamMenuUI.Instance.m_conditionsText);
            Assert.Equal(Translations.Get("pickUnit", 7), TeamMenuUI.Instance.m_pickPromptText);
            Assert.Equal("<color=#993DCC>紫色</color>队获胜！", MultiTeamBattlePatches.GetMultiTeamWinDescription(Team.Red5));
            Assert.Equal("黄色", Team.Red6.GetTeamName());
            // A team value with no custom team falls back to a numbered name.
            Assert.Equal("Team 7", ((Team)7).GetTeamName());
        }

        [Fact]
        public void LocalizeLiteralsReplacesOnlyExactLiteralsKeepingLabelsAndMovingTheBlockEnd()
        {
            // A label and two exception block markers are attached to the literal to check that
            // the rewrite keeps them in the right places.
            Label label = new DynamicMethod("Menu", null, null).GetILGenerator().DefineLabel();
            CodeInstruction literal = new CodeInstruction(OpCodes.Ldstr, "Confirm");
            literal.labels.Add(label);
            literal.blocks.Add(new ExceptionBlock(ExceptionBlockType.BeginCatchBlock));
            literal.blocks.Add(new ExceptionBlock(ExceptionBlockType.EndExceptionBlock));
            // Only the exact literal "Confirm" is rewritten: its operand becomes "confirm" and a
            // call is inserted after it, giving three instructions, while "Confirm!" passes
            // through unchanged.
            CodeInstruction[] result = GameLocalization.LocalizeLiterals(new[] { literal, new CodeInstruction(OpCodes.Ldstr, "Confirm!") }).ToArray();
            Assert.Equal(3, result.Length);
            Assert.Equal("confirm", result[0].operand);
            // The label and BeginCatchBlock stay on the first instruction, while EndExceptionBlock
            // moves to the inserted call, so the block still closes after the whole replacement.
            Assert.Equal(new[] { label }, result[0].labels);
            Assert.Equal(new[] { ExceptionBlockType.BeginCatchBlock }, result[0].blocks.Select(b => b.blockType));
            Assert.Equal(OpCodes.Call, result[1].opcode);
            Assert.Equal(new[] { ExceptionBlockType.EndExceptionBlock }, result[1].blocks.Select(b => b.blockType));
            Assert.Equal("Confirm!", result[2].operand);
        }

        [Fact]
        public void MustKillVictoryNamesTheTeamInItsColour()
        {
            Play.FourTeams();
            Assert.Equal("<color=#993DCC>Purple</color> wins!", MultiTeamBattlePatches.GetMustKillWinDescription(Team.Red5));
        }

        [Fact]
        public void RefreshBackendRenamesOnChangeOrWhenForcedAndOnlyInFourTeamMode()
        {
            Play.FourTeams();
            Purple().name = "x";
            // Without force and with an unchanged language, a hand-edited name is kept; a forced
            // refresh restores the translated name.
            GameLocalization.RefreshBackend(false);
            Assert.Equal("x", Purple().name);
            GameLocalization.RefreshBackend(true);
            Assert.Equal("Purple", Purple().name);
            Purple().name = "x";
            // A language change makes even an unforced refresh rename the team.
            Localizer.SetLanguage(Localizer.Language.LANG_DE);
            GameLocalization.RefreshBackend(false);
            Assert.Equal("Violett", Purple().name);
            // A new menu whose serialized team is named "x" is still renamed by an unforced
            // refresh.
            new GameObject("Menu").AddComponent<TeamMenuUI>().AddTeamFromSerialization(Team.Red5, Plugin.Colors[2], "x");
            GameLocalization.RefreshBackend(false);
            Assert.Equal("Violett", Purple().name);
            // Once four-team mode is left, even a forced refresh no longer renames.
            Session.Run("click FourTeamsModeRow");
            Purple().name = "x";
            GameLocalization.RefreshBackend(true);
            Assert.Equal("x", Purple().name);
        }
    }
}
