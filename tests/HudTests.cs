/*
 * Drives placement through the session to test the extra-team HUD displays. Helpers find each
 * display by its FourTeamsHud name and read every text under it, inactive ones included, in
 * count-then-cost order. Tests cover the counts and costs, recoloured unit symbols and their
 * caching, tint rules on copied graphics, the fallback divider, deferred attaching and the guarded
 * Clear button.
 */
using System.Linq;
using Dorberel.FourTeams;
using Example;
using HarmonyLib;
using Landfall.TABS;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace FourTeams.Tests
{
    public class HudTests
    {
        private static RectTransform Display(int team) { return Play.Named<RectTransform>("FourTeamsHud" + team); }
        private static string[] Texts(int team) { return Display(team).GetComponentsInChildren<TextMeshProUGUI>(true).Select(t => t.text).ToArray(); }
        /// <summary>
        /// Counts live units of one team across the scene; the clear tests compare this before and
        /// after a click.
        /// </summary>
        private static int Units(Team team) { return UnityEngine.Object.FindObjectsOfType<Unit>().Count(u => u.Team == team); }
        /// <summary>
        /// Single throws unless exactly one PlacementUI exists, inactive ones included.
        /// </summary>
        private static PlacementUI Hud() { return Resources.FindObjectsOfTypeAll<PlacementUI>().Single(); }

        [Fact]
        public void ExtraTeamsShowCountsCostsRecolouredSymbolsAndClear()
        {
            Play.FourTeams();
            Play.Place(20, 20);
            Play.Place(25, 25);
            Play.Place(-20, 20);
            Session.Run("wait 0.25");
            // Display 4 must show the two units placed at positive x (2 units, cost 200), and
            // display 3 the one at negative x.
            Assert.Equal(new[] { "2", "200" }, Texts(4));
            Assert.Equal(new[] { "1", "100" }, Texts(3));
            Color32[] pixels = Display(4).GetComponentsInChildren<Image>(true).First(i => i.name == "UnitSymbol").sprite.texture.GetPixels32();
            // The recoloured symbol must hold both a pixel of exactly these bytes and an untouched
            // mid-grey pixel, so grey parts survive the repaint.
            Assert.Contains(pixels, p => p.r == 148 && p.g == 83 && p.b == 184 && p.a == 255);
            Assert.Contains(pixels, p => p.r == 128 && p.g == 128 && p.b == 128 && p.a == 255);
            Session.Run("click FourTeamsHud4/ClearTeam");
            // After clearing display 4, Red5 is empty while Red6 keeps its unit, so the button
            // clears only its own team.
            Assert.Equal(0, Units(Team.Red5));
            Assert.Equal(1, Units(Team.Red6));
            Assert.Equal(new[] { "0", "0" }, Texts(4));
            Session.Run("click FourTeamsHud3/ClearTeam");
            Session.Run("click FourTeamsModeRow");
            Assert.False(Display(4).gameObject.activeInHierarchy);
        }

        [Fact]
        public void TeamSpriteRendersOncePerSpriteAndColourAndKeepsSpritesWithoutTeamColour()
        {
            Session.Start();
            HudStyle style = new HudStyle();
            // TeamSprite is private, so it is reached through reflection; the middle argument is
            // always 0 here.
            Sprite Paint(Sprite sprite, Color color) { return (Sprite)AccessTools.Method(typeof(HudStyle), "TeamSprite").Invoke(style, new object[] { sprite, 0, color }); }
            Sprite native = Hud().redMoney.GetComponentsInChildren<Image>(true).First(i => i.name == "UnitSymbol").sprite;
            Sprite purple = Paint(native, Plugin.Colors[2]);
            Assert.NotSame(native, purple);
            // Painting the same sprite again with the same colour must return the cached instance,
            // not a new one.
            Assert.Same(purple, Paint(native, Plugin.Colors[2]));
            Assert.NotSame(purple, Paint(native, Plugin.Colors[3]));
            Texture2D grey = new Texture2D(4, 4);
            grey.SetPixels32(Enumerable.Repeat(new Color32(128, 128, 128, 255), 16).ToArray());
            Sprite plain = Sprite.Create(grey, new Rect(0f, 0f, 4f, 4f), new Vector2(.5f, .5f));
            // A sprite made only of mid-grey pixels comes back unchanged, with no copy made.
            Assert.Same(plain, Paint(plain, Plugin.Colors[2]));
        }

        [Fact]
        public void TintReplacesOnlyTeamColouredTintsAndIsWhiteOnARepaintedSprite()
        {
            Session.Start();
            Session.Run("placement");
            Transform header = Hud().topButtons;
            Image symbol = Hud().redMoney.GetComponentsInChildren<Image>(true).First(i => i.name == "UnitSymbol");
            Sprite native = symbol.sprite;
            HudStyle style = new HudStyle();
            Color red = new Color32(220, 40, 40, 255), grey = new Color32(128, 128, 128, 255);
            // Overwrites the native symbol's colour and sprite in place and never restores them,
            // so each call sees the previous call's changes unless it sets both.
            Graphic Copy(Color tint, Sprite sprite, bool teamSymbol)
            {
                symbol.color = tint;
                symbol.sprite = sprite;
                return style.Graphic(header, symbol, header, Vector2.zero, 0, Plugin.Colors[2], teamSymbol);
            }
            Assert.Equal(Plugin.Colors[2], Copy(red, null, true).color);
            // Once the sprite itself has been repainted the copy's tint must be white, so the team
            // colour is not applied twice.
            Assert.Equal(Color.white, Copy(red, native, true).color);
            Assert.Equal(red, Copy(red, null, false).color);
            Assert.Equal(grey, Copy(grey, null, true).color);
        }

        [Fact]
        public void DisplayDrawsItsOwnDividerWhenTheHudHasNone()
        {
            Session.Start();
            foreach (Image divider in Resources.FindObjectsOfTypeAll<Image>().Where(i => i.name == "Divider")) UnityEngine.Object.Destroy(divider.gameObject);
            Session.Run("placement");
            // With every native Divider destroyed, the display must build one of its own.
            Assert.Contains(Display(4).GetComponentsInChildren<Image>(true), i => i.name == "Divider");
        }

        [Fact]
        public void AttachWaitsWhileANativeTextHasNoHeight()
        {
            Session.Start();
            RectTransform count = Hud().redMoney.unitCountText.rectTransform;
            count.sizeDelta = new Vector2(120f, 0f);
            Session.Run("placement");
            // While the native count text has zero height, the display is not attached; after the
            // height becomes 36 and a wait of 0.25, it must appear.
            Assert.Null(Display(4));
            count.sizeDelta = new Vector2(120f, 36f);
            Session.Wait(.25f);
            Assert.NotNull(Display(4));
        }

        [Fact]
        public void ClearIsIgnoredOutsideFourTeamPlacement()
        {
            Play.FourTeams();
            Play.Place(20, 20);
            Button clear = Display(4).GetComponentsInChildren<Button>(true).Single();
            Session.Run("battle");
            // Invoking onClick directly skips Button's active and interactable check, so the
            // handler itself must ignore clicks outside four-team placement.
            clear.onClick.Invoke();
            Assert.Equal(1, Units(Team.Red5));
        }
    }
}
