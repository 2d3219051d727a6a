/*
 * Maps world x/z positions to one of four team zone indices and gives each zone's rectangle. Local
 * undoes World's rotation about the centre. At then classifies the local point by quadrant or by
 * stripe, and ZoneBounds returns the matching rectangle. Reversed mirrors indices 0..3 to 3..0 in
 * both methods, so the two stay consistent.
 */
using System;

namespace Dorberel.FourTeams
{
    // Splits the battlefield into four team zones: quadrants around the centre,
    // or four vertical stripes side by side.
    public struct ZoneLayout
    {
        public double CenterX, CenterZ, Rotation;
        public double Extent, CircleRadius;
        public double StripeHalfWidth;
        public bool Circle, Reversed;

        /// <summary>
        /// With StripeHalfWidth unset, Extent 40 gives h=20, so the stripes cover -40..-20, -20..0,
        /// 0..20 and 20..40.
        /// </summary>
        public double HalfWidth { get { return StripeHalfWidth>0.0?StripeHalfWidth:Extent*0.5; } }

        public static double FitHalfWidth(double visibleGroundWidth, double coverage)
        {
            // A quarter of the visible width, or 16% of coverage when the width is 4 or less,
            // capped at 35% of coverage and floored at 1: width 40 with coverage 100 gives 10, and
            // width 200 gives 35.
            double g = visibleGroundWidth>4.0 ? visibleGroundWidth*0.25
                                              : coverage*0.16;
            return Math.Max(1.0, Math.Min(g, coverage*0.35));
        }

        // Zone index, as At returns it, -> its rectangle in the zones' own unrotated frame.
        public void ZoneBounds(int zone, out double x0, out double x1, out double z0, out double z1)
        {
            if(Reversed) zone=3-zone;
            if(Circle)
            {
                x0=zone==0||zone==3 ? -Extent : 0.0;
                x1=zone==0||zone==3 ? 0.0 : Extent;
                z0=zone<2 ? -Extent : 0.0;
                z1=zone<2 ? 0.0 : Extent;
            }
            else
            {
                var h=HalfWidth;
                x0=zone==0 ? -Extent : zone==1 ? -h : zone==2 ? 0.0 : h;
                x1=zone==0 ? -h : zone==1 ? 0.0 : zone==2 ? h : Extent;
                z0=-Extent;
                z1=Extent;
            }
        }

        public void World(double x, double z, out double wx, out double wz)
        {
            var a=Rotation*Math.PI/180.0;
            var c=Math.Cos(a);
            var s=Math.Sin(a);
            wx=CenterX+c*x+s*z;
            wz=CenterZ-s*x+c*z;
        }

        public void Local(double wx, double wz, out double x, out double z)
        {
            var a=Rotation*Math.PI/180.0;
            var c=Math.Cos(a);
            var s=Math.Sin(a);
            wx-=CenterX;
            wz-=CenterZ;
            x=c*wx-s*wz;
            z=s*wx+c*wz;
        }

        // Returns -1 for points on a border between zones.
        public int At(double wx, double wz)
        {
            Local(wx,wz,out var x,out var z);
            int zone;
            if(Circle)
            {
                if(Math.Abs(x)<0.08||Math.Abs(z)<0.08) return -1;
                // Zone 0 is x<0,z<0; zone 1 is x>=0,z<0; zone 2 is both >=0; zone 3 is x<0,z>=0.
                // Extent is not checked, so distant points still get a zone.
                zone=x<0.0?(z<0.0?0:3):(z<0.0?1:2);
            }
            else
            {
                var h=HalfWidth;
                if(Math.Abs(x+h)<0.08||Math.Abs(x)<0.08||Math.Abs(x-h)<0.08) return -1;
                zone=x<-h?0:x<0.0?1:x<h?2:3;
            }
            return Reversed?3-zone:zone;
        }
    }
}
