/*
 * Unit-tests the helpers that need no running game. ZoneLayout is checked for zone lookup, zone
 * bounds and coordinate transforms. UiLayout is checked for row and HUD sizing. HudPalette is
 * checked for pixel keying, recoloring and unpremultiplying, and the Translations table for
 * completeness and fallbacks.
 */
using System;
using System.Linq;
using Dorberel.FourTeams;
using Xunit;

namespace FourTeams.Tests
{
    public class ZoneLayoutTests
    {
        /// <summary>
        /// Fixtures over an extent of 100: one layout of circle quadrants, and one of stripes whose
        /// middle pair spans -10..0 and 0..10 while the outer ones reach the extent.
        /// </summary>
        private static readonly ZoneLayout circle = new ZoneLayout { Circle = true, Extent = 100, CircleRadius = 30 };
        private static readonly ZoneLayout stripes = new ZoneLayout { Extent = 100, StripeHalfWidth = 10 };

        [Fact]
        public void AtNamesQuadrantsAndStripesWithBordersAndReversal()
        {
            // Quadrants are numbered 0 to 3 in the order (-,-), (+,-), (+,+), (-,+).
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { circle.At(-5, -5), circle.At(5, -5), circle.At(5, 5), circle.At(-5, 5) });
            // A point inside an axis border band gets -1: points 0.07 from the axis are refused
            // and 0.09 is accepted, so the band edge lies between them.
            Assert.Equal(new[] { -1, -1, 2 }, new[] { circle.At(.07, 5), circle.At(5, -.07), circle.At(.09, 5) });
            Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { stripes.At(-15, 0), stripes.At(-5, 0), stripes.At(5, 0), stripes.At(15, 0) });
            // Stripe borders at -10, 0 and 10 refuse points 0.05 away.
            Assert.Equal(new[] { -1, -1, -1 }, new[] { stripes.At(-10.05, 0), stripes.At(.05, 0), stripes.At(9.95, 0) });
            ZoneLayout reversedCircle = circle, reversedStripes = stripes;
            reversedCircle.Reversed = reversedStripes.Reversed = true;
            // Reversal maps zone i to 3 - i, so quadrant 0 reads 3 and quadrant 2 reads 1, while a
            // point on an axis still gives -1.
            Assert.Equal(new[] { 3, 1, -1 }, new[] { reversedCircle.At(-5, -5), reversedCircle.At(5, 5), reversedCircle.At(0, 5) });
            Assert.Equal(new[] { 3, 0 }, new[] { reversedStripes.At(-15, 0), reversedStripes.At(15, 0) });
        }

        [Fact]
        public void ZoneBoundsCoverQuadrantsAndStripes()
        {
            double x0, x1, z0, z1;
            circle.ZoneBounds(3, out x0, out x1, out z0, out z1);
            // Quadrant 3 spans x from -100 to 0 and z from 0 to 100, with the extent as its outer
            // edge.
            Assert.Equal(new[] { -100.0, 0, 0, 100 }, new[] { x0, x1, z0, z1 });
            stripes.ZoneBounds(1, out x0, out x1, out z0, out z1);
            // Stripes run the full depth, z from -100 to 100.
            Assert.Equal(new[] { -10.0, 0, -100, 100 }, new[] { x0, x1, z0, z1 });
            stripes.ZoneBounds(3, out x0, out x1, out z0, out z1);
            Assert.Equal(new[] { 10.0, 100 }, new[] { x0, x1 });
            ZoneLayout reversed = stripes;
            reversed.Reversed = true;
            // Bounds take the reversed index, so x = 15, which is zone 0 when reversed, still
            // reports 10..100.
            reversed.ZoneBounds(reversed.At(15, 0), out x0, out x1, out z0, out z1);
            Assert.Equal(new[] { 10.0, 100 }, new[] { x0, x1 });
        }

        [Fact]
        public void WorldAndLocalAreInverses()
        {
            ZoneLayout turned = new ZoneLayout { CenterX = 3, CenterZ = -4, Rotation = 37 };
            // Local undoes World to nine decimals; at 90 degrees the local point (1, 0) maps to
            // the center (3, -4) plus (0, -1), giving (3, -5).
            turned.World(12, -7, out double wx, out double wz);
            turned.Local(wx, wz, out double x, out double z);
            Assert.Equal(12, x, 9);
            Assert.Equal(-7, z, 9);
            turned.Rotation = 90;
            turned.World(1, 0, out wx, out wz);
            Assert.Equal(3, wx, 9);
            Assert.Equal(-5, wz, 9);
        }

        [Fact]
        public void HalfWidthFallsBackAndFitClamps()
        {
            // With no stripe half width set, HalfWidth is half the extent, so 80 gives 40.
            Assert.Equal(40, new ZoneLayout { Extent = 80 }.HalfWidth);
            Assert.Equal(12, new ZoneLayout { Extent = 80, StripeHalfWidth = 12 }.HalfWidth);
            // Results stay within bounds set by the second argument: (40, 100) gives 10, while (4,
            // 100) and (400, 100) are held at 16 and 35.
            Assert.Equal(10, ZoneLayout.FitHalfWidth(40, 100));
            Assert.Equal(16, ZoneLayout.FitHalfWidth(4, 100));
            Assert.Equal(35, ZoneLayout.FitHalfWidth(400, 100));
            Assert.Equal(1, ZoneLayout.FitHalfWidth(2, 3));
        }
    }

    public class UiLayoutTests
    {
        [Fact]
        public void RowSizesClampAndReplaceNonFiniteInput()
        {
            // A NaN height becomes 72 and other heights clamp to 54..96; non-finite widths give
            // 316, and a NaN HUD pitch becomes 300.
            Assert.Equal(new[] { 72.0, 54, 96, 80 }, new[] { UiLayout.RowHeight(double.NaN), UiLayout.RowHeight(10), UiLayout.RowHeight(200), UiLayout.RowHeight(80) });
            Assert.Equal(new[] { 276.0, 340, 480, 200, 316 }, new[] { UiLayout.RowWidth(100, 300), UiLayout.RowWidth(100, 100), UiLayout.RowWidth(500, 300), UiLayout.RowWidth(200, 300), UiLayout.RowWidth(double.NaN, double.PositiveInfinity) });
            Assert.Equal(152, UiLayout.RowCenter(200, 72));
            Assert.Equal(new[] { 300.0, 250, 350, 290 }, new[] { UiLayout.HudPitch(double.NaN), UiLayout.HudPitch(100), UiLayout.HudPitch(400), UiLayout.HudPitch(250) });
        }
    }

    public class HudPaletteTests
    {
        [Fact]
        public void TeamPixelKeysOnRedForTeamZeroAndBlueOtherwise()
        {
            // Team 0 keys on red-dominant pixels: blue 80 against red 200 still counts and blue 90
            // does not, grey or dark pixels never count, and other teams key on blue.
            Assert.True(HudPalette.TeamPixel(220, 40, 40, 0));
            Assert.True(HudPalette.TeamPixel(200, 40, 80, 0));
            Assert.False(HudPalette.TeamPixel(200, 40, 90, 0));
            Assert.False(HudPalette.TeamPixel(128, 128, 128, 0));
            Assert.False(HudPalette.TeamPixel(45, 40, 40, 0));
            Assert.True(HudPalette.TeamPixel(40, 60, 220, 1));
            Assert.False(HudPalette.TeamPixel(220, 40, 40, 1));
        }

        [Fact]
        public void RecolorKeepsNeutralPartAndShading()
        {
            // The neutral part is kept and the rest scaled by the target: (110, 20, 20) has a
            // neutral 20 and a remainder of 90, so (.6, .24, .8) gives 20 + 54, 20 + 21.6 and 20 +
            // 72, that is (74, 42, 92).
            Assert.True(HudPalette.Recolor(220, 40, 40, 0, 0, 0, 1, out byte r, out byte g, out byte b));
            Assert.Equal(new byte[] { 40, 40, 220 }, new[] { r, g, b });
            Assert.True(HudPalette.Recolor(110, 20, 20, 0, .6, .24, .8, out r, out g, out b));
            Assert.Equal(new byte[] { 74, 42, 92 }, new[] { r, g, b });
            // A non-team pixel returns false and is left unchanged.
            Assert.False(HudPalette.Recolor(128, 128, 128, 0, 0, 0, 1, out r, out g, out b));
            Assert.Equal(new byte[] { 128, 128, 128 }, new[] { r, g, b });
        }

        [Fact]
        public void UnpremultiplyInGammaAndLinearSpace()
        {
            // In gamma space the value is scaled by 255 / alpha: 64 at alpha 128 gives 128, alpha
            // 0 gives 0, and 200 at alpha 100 caps at 255. Linear space turns 64 at 128 into 90.
            Assert.Equal(0, HudPalette.Unpremultiply(90, 0, false));
            Assert.Equal(90, HudPalette.Unpremultiply(90, 255, true));
            Assert.Equal(128, HudPalette.Unpremultiply(64, 128, false));
            Assert.Equal(90, HudPalette.Unpremultiply(64, 128, true));
            Assert.Equal(255, HudPalette.Unpremultiply(200, 100, false));
        }
    }

    public class TranslationsTests
    {
        [Fact]
        public void EveryEntryHasNineTextsAndGetFallsBack()
        {
            // Every entry needs nine non-empty texts; Get returns the key for an unknown key and
            // the English text for an out-of-range index.
            Assert.All(Translations.Entries.Values, texts => Assert.Equal(9, texts.Count(t => t.Length > 0)));
            Assert.Equal("missing", Translations.Get("missing", 1));
            Assert.Equal("Enable 4 teams", Translations.Get("enable", 9));
            Assert.Equal("Enable 4 teams", Translations.Get("enable", -1));
            Assert.Equal("Activer 4 équipes", Translations.Get("enable", 1));
            Assert.Equal("Équipe ", Translations.Get("teamPrefix", 1));
        }
    }
}
