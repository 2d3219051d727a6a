/*
 * Computes UI row and HUD sizes, replacing NaN or infinite inputs with fixed fallbacks before
 * clamping them to fixed ranges.
 */
using System;

namespace Dorberel.FourTeams
{
    // Pure presentation arithmetic kept free of Unity.
    internal static class UiLayout
    {
        private static double Finite(double value, double fallback)
        {
            return double.IsNaN(value)||double.IsInfinity(value)?fallback:value;
        }

        internal static double RowHeight(double sourceHeight)
        {
            return Math.Max(54.0,Math.Min(96.0,Finite(sourceHeight,72.0)));
        }

        internal static double RowWidth(double sourceWidth, double containerWidth)
        {
            sourceWidth=Finite(sourceWidth,0.0);
            containerWidth=Finite(containerWidth,340.0);
            // The source width is used if it is at least 160, otherwise the container width minus
            // a 24 margin, otherwise 340: source 100 with container 300 gives 276.
            var preferred=sourceWidth>=160.0?sourceWidth:containerWidth>=180.0?containerWidth-24.0:340.0;
            return Math.Max(180.0,Math.Min(480.0,preferred));
        }

        internal static double RowCenter(double lowestAction, double height)
        {
            return lowestAction-12.0-height*0.5;
        }

        internal static double HudPitch(double width)
        {
            // Width plus 40, clamped to 250..350; a NaN width gives 300.
            return Math.Max(250.0,Math.Min(350.0,Finite(width,260.0)+40.0));
        }
    }
}
