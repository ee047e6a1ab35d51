/*
 * Scales points into the unit square, using X and Y bounds captured from a reference list at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace GarmeLix.Utils
{
    public class Normalizer2D
    {
        public double XMin { get; private set; }
        public double XMax { get; private set; }
        public double YMin { get; private set; }
        public double YMax { get; private set; }
        /// <summary>
        /// Min and Max throw on an empty list, so at least one point is required.
        /// </summary>
        public Normalizer2D(List<DataPoint> points)
        {
            XMin = points.Min(p => p.X);
            XMax = points.Max(p => p.X);
            YMin = points.Min(p => p.Y);
            YMax = points.Max(p => p.Y);
        }
        /// <summary>
        /// Maps each axis as (v − min)/(max − min), so with X from 2 to 6, X = 3 gives 0.25. Points
        /// outside the reference range land outside 0..1, and equal bounds divide by zero.
        /// </summary>
        public DataPoint Normalize(DataPoint p)
        {
            return new DataPoint((p.X - XMin) / (XMax - XMin), (p.Y - YMin) / (YMax - YMin));
        }
        /// <summary>
        /// Replaces each list entry in place with a new point.
        /// </summary>
        public void Normalize(List<DataPoint> points)
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i] = new DataPoint((points[i].X - XMin) / (XMax - XMin), (points[i].Y - YMin) / (YMax - YMin));
            }
        }
    }
}
