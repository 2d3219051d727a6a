using System;

namespace Dorberel.FourTeams
{
    /// Pixel maths for recolouring team atlases, kept free of Unity types.
    internal static class HudPalette
    {
        internal static bool TeamPixel(byte r, byte g, byte b, int originalTeam)
        {
            // For team 0, red must beat both other channels by more than 8, with green and blue
            // close together. For r=200 the allowed gap is 40. Any other team uses the
            // blue-dominant test.
            if (originalTeam == 0)
                return r > g + 8 && r > b + 8 && Math.Abs(g - b) <= Math.Max(12.0, r * 0.2);
            return b > r + 8 && b > g + 8;
        }

        private static byte Channel(double neutral, double span, double target)
        {
            return (byte)Math.Max(0, Math.Min(255, (int)Math.Round(neutral + span * target)));
        }

        /// Unity stores RGB premultiplied by alpha. Divide in the same space the GPU blends; linear 128/128
        /// corresponds to sRGB 188, not to the nonlinear value 128.
        internal static byte Unpremultiply(byte value, byte alpha, bool linearColorSpace)
        {
            // With zero alpha there is no colour to recover.
            if (alpha == 0) return 0;
            if (alpha == byte.MaxValue) return value;
            double normalized = value / 255.0;
            if (linearColorSpace)
                normalized = normalized <= 0.04045
                    ? normalized / 12.92
                    : Math.Pow((normalized + 0.055) / 1.055, 2.4);
            // This is clamped because rounding can leave a value above its alpha.
            normalized = Math.Min(1.0, normalized * 255.0 / alpha);
            if (linearColorSpace)
                normalized = normalized <= 0.0031308
                    ? normalized * 12.92
                    : 1.055 * Math.Pow(normalized, 1.0 / 2.4) - 0.055;
            return Channel(0, 255, normalized);
        }

        /// Converts an original team-coloured mask to any team colour while preserving the source anti-aliasing
        /// and neutral separator split. The team test is the original colour key itself, not a fixed average threshold.
        internal static bool Recolor(byte r, byte g, byte b, int originalTeam, double tr, double tg, double tb,
            out byte nr, out byte ng, out byte nb)
        {
            nr = r; ng = g; nb = b;
            if (!TeamPixel(r, g, b, originalTeam))
                return false;
            // min is the neutral grey part and span is the coloured part. For example, 220,40,40
            // with target 0,0,1 becomes 40,40,220, which keeps the shading.
            double min = Math.Min(r, Math.Min(g, b));
            double span = Math.Max(r, Math.Max(g, b)) - min;
            nr = Channel(min, span, tr);
            ng = Channel(min, span, tg);
            nb = Channel(min, span, tb);
            return true;
        }
    }
}
