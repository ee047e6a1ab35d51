/*
 * Converts between rectangular and polar coordinates and between radians and degrees, rotates
 * points, and wraps or unwraps phase angles in radians. Polar DataPoint arrays carry the radius in
 * X and the angle in Y, and the array converters read and write them that way.
 */
using GarmeLix.Utils;
using System;

namespace GarmeLix
{
    class PolarUtils
    {
        public static void RectToPolar(double x, double y, out double r, out double teta)
        {
            r = 0;
            teta = 0;

            r = Math.Sqrt(x * x + y * y);
            // On the y axis the angle is set to ±π/2 directly. At the origin, both radius and
            // angle stay 0.
            if (x != 0)
                teta = Math.Atan2(y, x);
            else if (y > 0)
                teta = Math.PI / 2;
            else if (y < 0)
                teta = -Math.PI / 2;

        }
        public static DataPoint[] RectToPolar(DataPoint[] xys, bool unwrap)
        {
            DataPoint[] polars = new DataPoint[xys.Length];
            double[] angles = new double[xys.Length];
            for (int i = 0; i < polars.Length; i++)
            {
                double r, teta;
                RectToPolar(xys[i].X, xys[i].Y, out r, out teta);
                polars[i] = new DataPoint(r, teta);
                angles[i] = teta;
            }
            // Only the angles are unwrapped; the radii are copied through unchanged.
            if (unwrap)
            {
                angles = Unwrap(angles);
                for (int i = 0; i < polars.Length; i++)
                    polars[i] = new DataPoint(polars[i].X, angles[i]);
            }
            return polars;
        }
        public static void PolarToRect(double r, double teta, out double x, out double y)
        {
            x = 0;
            y = 0;

            x = r * Math.Cos(teta);
            y = r * Math.Sin(teta);
        }
        public static DataPoint[] PolarToRect(DataPoint[] polars)
        {
            DataPoint[] rects = new DataPoint[polars.Length];
            for (int i = 0; i < polars.Length; i++)
            {
                PolarToRect(polars[i].X, polars[i].Y, out double x, out double y);
                rects[i] = new DataPoint(x, y);
            }
            return rects;
        }

        public static void RadianToDegree(double radian, out double degree) => degree = 180 * (radian / Math.PI);
        public static double RadianToDegree(double radian) => 180 * (radian / Math.PI);
        public static double[] RadianToDegree(double[] radians)
        {
            double[] degrees = new double[radians.Length];
            for (int n = 0; n < degrees.Length; n++)
                degrees[n] = 180 * (radians[n] / Math.PI);
            return degrees;
        }

        public static void DegreeToRadian(double degree, out double radian) => radian = degree * (Math.PI / 180);
        public static double DegreeToRadian(double degree) => degree * (Math.PI / 180);

        /// <summary>
        /// Computes Xr = X·cos + Y·sin and Yr = −X·sin + Y·cos, which turns the point clockwise by
        /// angle: (1,0) with π/2 gives (0,−1). The int overload truncates the results toward zero.
        /// </summary>
        public static void Rotate(int X, int Y, double angle, out int Xr, out int Yr)
        {
            double ca = Math.Cos(angle);
            double sa = Math.Sin(angle);
            Xr = (int)((X) * ca + (Y) * sa);
            Yr = (int)((-X) * sa + (Y) * ca);
        }
        public static void Rotate(double X, double Y, double angle, out double Xr, out double Yr)
        {
            double ca = Math.Cos(angle);
            double sa = Math.Sin(angle);
            Xr = (X) * ca + (Y) * sa;
            Yr = (-X) * sa + (Y) * ca;
        }

        /// <summary>
        /// Applies only one correction step, so the result lands in [−π, π] only when a1−a2 lies
        /// within ±3π. For 3.0 and −3.0, the raw difference 6.0 becomes about −0.283.
        /// </summary>
        public static double AngleDiff(double a1, double a2)
        {
            double r = a1 - a2;
            if (r < -Math.PI)
                r += Math.PI * 2;
            if (r > Math.PI)
                r -= Math.PI * 2;
            return r;
        }

        public static double[] UnwrapFrom20(double[] phases)
        {
            UnwrapFrom20(phases, out double[] unwrapped);
            return unwrapped;
        }
        /// <summary>
        /// Unwraps outward from index 9 in both directions. That entry keeps its raw value and
        /// every other entry is shifted by whole turns relative to it. phases needs at least 10
        /// entries.
        /// </summary>
        public static void UnwrapFrom20(double[] phases, out double[] unwrapped)
        {
            unwrapped = new double[phases.Length];
            int offset = 0;
            int center = 9;
            for (int n = center; n < phases.Length - 1; n++)
            {
                unwrapped[n] = phases[n] + (Math.PI * 2) * offset;
                if (Math.Abs(phases[n + 1] - phases[n]) > Math.PI)
                {
                    if (phases[n + 1] < phases[n])
                        offset++;
                    else
                        offset--;
                }
            }
            unwrapped[phases.Length - 1] = phases[phases.Length - 1] + (Math.PI * 2) * offset;

            offset = 0;
            for (int n = center; n > 0; n--)
            {
                unwrapped[n] = phases[n] - (Math.PI * 2) * offset;
                // Walking left, a rise of more than π counts as a wrap. offset grows, so a full
                // turn is subtracted from that point and from all points further left.
                if (Math.Abs(phases[n - 1] - phases[n]) > Math.PI)
                {
                    if (phases[n - 1] > phases[n])
                        offset++;
                    else
                        offset--;
                }
            }
            unwrapped[0] = phases[0] - (Math.PI * 2) * offset;
        }

        /// <summary>
        /// Each time neighbours differ by more than π, a turn is added on a drop or removed on a
        /// rise, and the change applies to every later point. For example, {3.0, −3.0} becomes
        /// {3.0, about 3.283}.
        /// </summary>
        public static void Unwrap(double[] phases, out double[] unwrapped)
        {
            unwrapped = new double[phases.Length];
            int offset = 0;
            for (int n = 0; n < phases.Length - 1; n++)
            {
                unwrapped[n] = phases[n] + (Math.PI * 2) * offset;
                if (Math.Abs(phases[n + 1] - phases[n]) > Math.PI)
                {
                    if (phases[n + 1] < phases[n])
                        offset++;
                    else
                        offset--;
                }
            }
            unwrapped[phases.Length - 1] = phases[phases.Length - 1] + (Math.PI * 2) * offset;
        }
        public static double[] Unwrap(double[] phases)
        {
            Unwrap(phases, out double[] unwrapped);
            return unwrapped;
        }
        /// <summary>
        /// Shifts each value by at most one turn and tests the input rather than the result, so
        /// values beyond ±3π stay outside ±π.
        /// </summary>
        public static double[] WrapToPi(double[] phases)
        {
            double[] wrapped = new double[phases.Length];
            System.Array.Copy(phases, wrapped, wrapped.Length);
            for (int n = 0; n < phases.Length; n++)
            {
                if (phases[n] > Math.PI) wrapped[n] -= 2 * Math.PI;
                if (phases[n] < -Math.PI) wrapped[n] += 2 * Math.PI;
            }
            return wrapped;
        }
    }
}
