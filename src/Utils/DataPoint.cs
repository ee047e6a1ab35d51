/*
 * A 2D point that can't be changed from outside the class, built either from two doubles or from a
 * PointF whose float coordinates widen to double.
 */
using System.Drawing;

namespace GarmeLix.Utils
{
    public class DataPoint
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public DataPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
		public DataPoint(PointF pointF)
        {
            X = pointF.X;
            Y = pointF.Y;
        }
    }
}
