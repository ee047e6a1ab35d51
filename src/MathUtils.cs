/*
 * Stateless 2D geometry and statistics helpers over doubles, PointF and Utils.DataPoint. They
 * cover line fits and crossings, side-of-vector and point-in-region tests, ellipse ratios and
 * boundary points, projections onto segments and polylines, quadratic roots, and averages and
 * deviations. Higher tests build on lower ones: IsPointRightToVector rests on
 * GetVectorialCrossProduct, and the quadrilateral and band tests rest on the triangle test. The
 * polyline projection combines the segment projection with IsPointOnSegment.
 */
using System.Drawing;
using System.Linq;

namespace GarmeLix;
public class MathUtils
{
    /// <summary>
    /// Sixteen unit-circle points, running counter-clockwise from (1,0) through the multiples of 30
    /// and 45 degrees, stored as floats.
    /// </summary>
    public static PointF[] KnownCirclePoints = [
        new PointF(1, 0),
            new PointF((float)Math.Sqrt(3) / 2, 0.5f),
            new PointF((float)Math.Sqrt(2) / 2, (float)Math.Sqrt(2) / 2),
            new PointF(0.5f, (float)Math.Sqrt(3) / 2),
            new PointF(0, 1),
            new PointF(-0.5f, (float)Math.Sqrt(3) / 2),
            new PointF(-(float)Math.Sqrt(2) / 2, (float)Math.Sqrt(2) / 2),
            new PointF(-(float)Math.Sqrt(3) / 2, 0.5f),
            new PointF(-1, 0),
            new PointF(-(float)Math.Sqrt(3) / 2, -0.5f),
            new PointF(-(float)Math.Sqrt(2) / 2, -(float)Math.Sqrt(2) / 2),
            new PointF(-0.5f, -(float)Math.Sqrt(3) / 2),
            new PointF(0, -1),
            new PointF(0.5f, -(float)Math.Sqrt(3) / 2),
            new PointF((float)Math.Sqrt(2) / 2, -(float)Math.Sqrt(2) / 2),
            new PointF((float)Math.Sqrt(3) / 2, -0.5f)
        ];

    /// <summary>
    /// Vertical input (xA == xB) gives m = 0 and b = yA, which is a horizontal line through A.
    /// Example: (1,2) and (3,6) give m = 2 and b = 0.
    /// </summary>
    public static void GetLinearFunction(double xA, double yA, double xB, double yB, out double m, out double b)
    {
        m = 0;
        if (xA != xB)
        {
            m = ((yA - yB) / (xA - xB));
        }
        b = yA - (m * xA);        
    }
    public static void GetLinearFunction(Utils.DataPoint a, Utils.DataPoint b, out double m, out double n)
    {
        m = 0;
        if (a.X != b.X)
        {
            m = ((a.Y - b.Y) / (a.X - b.X));
        }
        n = a.Y - (m * a.X);
    }
    /// <summary>
    /// Equal slopes return -1 with (0,0), whether the lines are parallel or identical; otherwise
    /// the method returns 0. Example: y = x and y = -x + 2 meet at x = (0 - 2) / (-1 - 1) = 1, y =
    /// 1.
    /// </summary>
    public static int GetLinearCrossingPoint(double m1, double b1, double m2, double b2, out double x, out double y)
    {
        x = 0;
        y = 0;
        if (m1 == m2)
        {
            return -1;
        }
        x = (b1 - b2) / (m2 - m1);
        
        y = (m2 * x) + b2;
        return 0;
    }

    /// <summary>
    /// Computes the perpendicular distance to the full line through A and B as |cross| / |AB|, with
    /// no clamping to the segment ends. A equal to B makes bot zero.
    /// </summary>
    public static double GetDistancePointToSegment(double xP, double yP, double xA, double yA, double xB, double yB)
    {
        var top = ((yB - yA) * xP) - ((xB - xA) * yP) + (xB * yA) - (yB * xA);
        var bot = Math.Sqrt(((yB - yA) * (yB - yA)) + ((xB - xA) * (xB - xA)));
        return Math.Abs(top) / bot;
    }

    /// <summary>
    /// Follows the line through A and B, so an xP outside them extrapolates. Example: xP = 2
    /// between (0,0) and (4,8) gives k = 0.5 and a result of 4.
    /// </summary>
    public static double GetLinearInterpolation(double xP, double xA, double yA, double xB, double yB)
    {
        var k = (xP - xA) / (xB - xA);
        return yA + (k * (yB - yA));
    }

    /// <summary>
    /// Returns uy·vx − ux·vy, the negative of the usual u × v, so it is positive when v turns
    /// clockwise from u.
    /// </summary>
    public static double GetVectorialCrossProduct(double xA, double yA, double xB, double yB, double xC, double yC, double xD, double yD)
    {
        var ux = xB - xA;
        var uy = yB - yA;
        var vx = xD - xC;
        var vy = yD - yC;
        return (uy * vx) - (ux * vy);
    }

    /// <summary>
    /// Example: with A (0,0) and B (1,0), P (0.5,-1) gives 1 and P (0.5,1) gives -1. So, with y up,
    /// true means P is on the right when walking from A to B, and points on the line give false.
    /// </summary>
    public static bool IsPointRightToVector(double xA, double yA, double xB, double yB, double xP, double yP)
    {
        if (GetVectorialCrossProduct(xA, yA, xB, yB, xA, yA, xP, yP)  > 0)
        {
            return true;
        }
        return false;
    }
    internal static bool IsPointRightToVector(Utils.DataPoint pA, Utils.DataPoint pB, Utils.DataPoint pP)
    {
        return IsPointRightToVector(pA.X, pA.Y, pB.X, pB.Y, pP.X, pP.Y);
    }

    /// <summary>
    /// Only the first count entries are read, and a constant series makes the denominator zero.
    /// </summary>
    public static double GetPearsonCorrelationCoefficient(double[] X, double[] Y, int count)
    {
        double sumX = 0;
        double sumY = 0;
        double sumXY = 0;
        double sumX2 = 0;
        double sumY2 = 0;

        double n = count;
        for (var i = 0; i < n; i++)
        {
            sumX += X[i];
            sumY += Y[i];
            sumXY += X[i] * Y[i];
            sumX2 += X[i] * X[i];
            sumY2 += Y[i] * Y[i];
        }

        return ((n * sumXY) - (sumX * sumY)) /
            Math.Sqrt(((n * sumX2) - (sumX * sumX)) * ((n * sumY2) - (sumY * sumY)));
    }

    /// <summary>
    /// M counts as inside when the three edge cross products share a sign in either winding. Zeros
    /// fit both signs, so edge and vertex points are inside.
    /// </summary>
    private static bool IsPointInTriangle(Utils.DataPoint M, Utils.DataPoint A, Utils.DataPoint B, Utils.DataPoint C)
    {
        double ccw1 = (A.X - M.X) * (B.Y - M.Y) - (A.Y - M.Y) * (B.X - M.X);
        double ccw2 = (B.X - M.X) * (C.Y - M.Y) - (B.Y - M.Y) * (C.X - M.X);
        double ccw3 = (C.X - M.X) * (A.Y - M.Y) - (C.Y - M.Y) * (A.X - M.X);
        return (ccw1 >= 0 && ccw2 >= 0 && ccw3 >= 0) || (ccw1 <= 0 && ccw2 <= 0 && ccw3 <= 0);
    }

    /// <summary>
    /// If p3 lies in triangle p0 p1 p2, or p1 lies in p0 p2 p3, that vertex is the inward corner,
    /// and the split runs along p1–p3. Otherwise it runs along p0–p2. Splitting through the inward
    /// corner keeps both triangles within the shape.
    /// </summary>
    public static bool IsPointInQuadrilateral(Utils.DataPoint point, Utils.DataPoint p0, Utils.DataPoint p1, Utils.DataPoint p2, Utils.DataPoint p3)
    {
        if (IsPointInTriangle(p3, p0, p1, p2) || IsPointInTriangle(p1, p0, p2, p3))
            return IsPointInTriangle(point, p0, p1, p3) || IsPointInTriangle(point, p1, p2, p3);

        return IsPointInTriangle(point, p0, p1, p2) || IsPointInTriangle(point, p0, p2, p3);
    }
    /// <summary>
    /// Returns the index of the first cell, bounded by line1[i-1], line1[i], line2[i] and
    /// line2[i-1], that holds p. Unequal lengths or fewer than two points give -1.
    /// </summary>
    internal static int IsPointBetweenVectorLines(Utils.DataPoint p, List<Utils.DataPoint> line1, List<Utils.DataPoint> line2)
    {
        if (line1.Count < 2 || line1.Count != line2.Count)
        {
            return -1;
        }
        for (var i = 1; i < line1.Count; i++)
        {
            if (IsPointInQuadrilateral(p, line1[i - 1], line1[i], line2[i], line2[i - 1]))
            {
                return i - 1;
            }
        }
        // Outside every cell, p still maps to 0 when it is right of line1[1]→line1[0], of
        // line2[0]→line2[1] and of line2[0]→line1[0].
        if (IsPointRightToVector(line1[1], line1[0], p) &&
            IsPointRightToVector(line2[0], line2[1], p) &&
            IsPointRightToVector(line2[0], line1[0], p))
        {
            return 0;
        }
        return -1;
    }
    /// <summary>
    /// Returns true as soon as p is right of any one segment.
    /// </summary>
    internal static bool IsPointRightToVectorLine(List<Utils.DataPoint> points, Utils.DataPoint p)
    {
        if (points.Count < 2)
        {
            return false;
        }
        for (var i = 1; i < points.Count; i++)
        {
            if (IsPointRightToVector(points[i - 1].X, points[i - 1].Y, points[i].X, points[i].Y, p.X, p.Y))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Divides by the count and takes avg from the caller. An empty array gives NaN, and the sample
    /// version below gives NaN for a single value.
    /// </summary>
    public static double GetStandardDeviation(double[] xs, double avg)
    {
        double sd = 0;
        for (int i = 0; i < xs.Length; i++)
        {
            sd += ((xs[i] - avg) * (xs[i] - avg));
        }
        sd /= xs.Length;
        return Math.Sqrt(sd);
    }
    public static double GetStandardDeviationSample(double[] xs, double avg)
    {
        double sd = 0;
        for (int i = 0; i < xs.Length; i++)
        {
            sd += ((xs[i] - avg) * (xs[i] - avg));
        }
        sd /= xs.Length - 1;
        return Math.Sqrt(sd);
    }

    public static double GetDistanceBetweenPoints(double xA, double yA, double xB, double yB)
    {
        return Math.Sqrt(((xA - xB) * (xA - xB)) + ((yA - yB) * (yA - yB)));
    }
    public static double GetDistanceBetweenPoints(PointF p1, PointF p2)
    {
        return Math.Sqrt(((p1.X - p2.X) * (p1.X - p2.X)) + ((p1.Y - p2.Y) * (p1.Y - p2.Y)));
    }
    public static double GetDistanceBetweenPoints(Utils.DataPoint p1, Utils.DataPoint p2)
    {
        return Math.Sqrt(((p1.X - p2.X) * (p1.X - p2.X)) + ((p1.Y - p2.Y) * (p1.Y - p2.Y)));
    }

    public static double GetAmplitude(double x, double y)
    {
        return Math.Sqrt((x * x) + (y * y));
    }

    /// <summary>
    /// Applies Heron's formula to the three side lengths. For nearly collinear points, rounding can
    /// push the product below zero and yield NaN.
    /// </summary>
    public static double GetTriangleArea(PointF p1, PointF p2, PointF p3)
    {
        var a = GetDistanceBetweenPoints(p1, p2);
        var b = GetDistanceBetweenPoints(p2, p3);
        var c = GetDistanceBetweenPoints(p3, p1);
        var s = (a + b + c) / 2;
        return Math.Sqrt(s * (s - a) * (s - b) * (s - c));
    }


    public static bool IsPointInCircle(PointF pC, PointF p, double radius)
    {
        return GetDistanceBetweenPoints(pC, p) <= radius;
    }

    /// <summary>
    /// width and height are full axis lengths, halved here into semi-axes, and the boundary counts
    /// as inside.
    /// </summary>
    public static bool IsPointInEllipse(PointF p, PointF pC, double width, double height)
    {
        return (Math.Pow((p.X - pC.X) / (width / 2), 2) + (Math.Pow((p.Y - pC.Y) / (height / 2), 2))) <= 1;
    }

    /// <summary>
    /// u is the radius at teta, from PolarUtils.RectToPolar, of the ellipse with semi-axes width
    /// and height. The result is r / u.
    /// </summary>
    public static double GetDistanceRatioToEllipseCenterUsingPolar(PointF p, PointF pC, double width, double height)
    {
        PolarUtils.RectToPolar(p.X - pC.X, p.Y - pC.Y, out var r, out var teta);
        var ct = Math.Cos(teta);
        var st = Math.Sin(teta);
        var u = Math.Sqrt(1 / ((ct * ct / (width * width)) + (st * st / (height * height))));
        return r / u;
    }

    /// <summary>
    /// k scales the offset onto the ellipse x²/width² + y²/height² = 1 along the ray from the
    /// center. Example: width 2, height 1 and offset (4,0) give k = 0.5, boundary point (2,0) and
    /// ratio 2.
    /// </summary>
    public static double GetDistanceRatioToEllipseCenter(PointF p, PointF pC, double width, double height)
    {
        double x = p.X - pC.X;
        double y = p.Y - pC.Y;
        if (x == 0 && (y == 0))
        {
            return 0;
        }

        var k = width * height / Math.Sqrt((width * width * y * y) + (height * height * x * x));
        var cx = k * x;
        if (x < 0)
        {
            cx = -cx;
        }
        var cy = k * y;
        if (y < 0)
        {
            cy = -cy;
        }
        return Math.Sqrt(((x * x) + (y * y)) / ((cx * cx) + (cy * cy)));
    }

    /// <summary>
    /// Moves along the ray from pC through p, not to the nearest boundary point, and width and
    /// height act as semi-axes.
    /// </summary>
    public static PointF GetProjectionPointOnEllipse(PointF p, PointF pC, double width, double height)
    {
        double x = p.X - pC.X;
        double y = p.Y - pC.Y;
        // Gives NaN when p equals pC. k is positive, so the result stays in the quadrant of p
        // around pC.
        var k = width * height / Math.Sqrt((width * width * y * y) + (height * height * x * x));
        var cx = k * x;
        var cy = k * y;
        cx += pC.X;
        cy += pC.Y;
        return new PointF((float)cx, (float)cy);
    }
    
    /// <summary>
    /// u is the ellipse radius at teta with semi-axes width and height. The offset from
    /// PolarUtils.PolarToRect is added to pC.
    /// </summary>
    public static PointF GetPointOnEllipseForAngle(PointF pC, double width, double height, double teta)
    {
        var cos = Math.Cos(teta);
        var sin = Math.Sin(teta);
        var u = Math.Sqrt(1 / ((cos * cos / (width * width)) + (sin * sin / (height * height))));
        PolarUtils.PolarToRect(u, teta, out var x, out var y);
        return new PointF(pC.X + (float)x, pC.Y + (float)y);
    }

    /// <summary>
    /// Sums in float, so empty arrays give NaN coordinates.
    /// </summary>
    public static void GetCentroid(double[] xs, double[] ys, out PointF centroid)
    {
        float x = 0;
        float y = 0;
        for (var i = 0; i < xs.Length; i++)
        {
            x += (float)xs[i];
            y += (float)ys[i];
        }
        x /= xs.Length;
        y /= xs.Length;
        centroid = new PointF(x, y);
    }

    public static double GetAverage(double[] values)
    {
        double avg = 0;
        for (var i = 0; i < values.Length; i++)
        {
            avg += values[i];
        }
        return avg / values.Length;
    }

    /// <summary>
    /// Returns the two roots of ax² + bx + c with the minus root first, or two NaNs for a negative
    /// discriminant. An a of zero divides by zero.
    /// </summary>
    private static double[] getPoly2Root(double a, double b, double c)
    {
        var disc = (b * b) - (4 * a * c);
        if (disc < 0)
        {
            return [double.NaN, double.NaN];
        }
        return [(-b - Math.Sqrt(disc)) / (2 * a), (-b + Math.Sqrt(disc)) / (2 * a)];
    }

    /// <summary>
    /// Finds the x values where y = a·x + b meets y = aP·x² + bP·x + cP, via −aP·x² + (a − bP)·x +
    /// (b − cP) = 0. Example: y = x and y = x² give {1, 0}, because the negative leading term puts
    /// the larger root first.
    /// </summary>
    public static double[] GetLineToPoly2Roots(double a, double b, double aP, double bP, double cP)
    {
        return getPoly2Root(-aP, a - bP, b - cP);
    }

    /// <summary>
    /// Projects onto the full line through a and b, so the result can lie off the segment. a equal
    /// to b makes lengthSquared zero.
    /// </summary>
    public static Utils.DataPoint GetOrthogonalProjection(Utils.DataPoint p, Utils.DataPoint a, Utils.DataPoint b)
    {
        var ab = new Utils.DataPoint(b.X - a.X, b.Y - a.Y);
        var ap = new Utils.DataPoint(p.X - a.X, p.Y - a.Y);
        var dotProduct = (ab.X * ap.X) + (ab.Y * ap.Y);
        var lengthSquared = (ab.X * ab.X) + (ab.Y * ab.Y);

        var x = a.X + dotProduct * ab.X / lengthSquared;
        var y = a.Y + dotProduct * ab.Y / lengthSquared;

        return new Utils.DataPoint(x, y);
    }
    /// <summary>
    /// Keeps the projections that land on their own segment, returning a single one as is, or the
    /// nearest of several. With none, the nearest vertex decides: an end vertex uses its one
    /// segment, and an inner vertex uses whichever adjacent segment's projection is closer. That
    /// fallback projects onto the extended line, and the method needs at least two points.
    /// </summary>
    public static Utils.DataPoint GetOrthogonalProjection(Utils.DataPoint p, List<Utils.DataPoint> linePoints)
    {
        var distances = new double[linePoints.Count];
        var possibleProjections = new List<Utils.DataPoint>();
        var distNoZero = false;
        for (var i = 0; i < linePoints.Count - 1; i++)
        {
            var projection = GetOrthogonalProjection(p, linePoints[i], linePoints[i + 1]);
            if (IsPointOnSegment(projection, linePoints[i], linePoints[i + 1]))
            {
                possibleProjections.Add(projection);
            }
            distances[i] = GetDistanceBetweenPoints(p, linePoints[i]);
        }
        if(possibleProjections.Count == 1)
        {
            return possibleProjections[0];
        }
        else if (possibleProjections.Count > 1)
        {
            var proj = new Utils.DataPoint(0,0);
            var minDist = -1.0;
            foreach(var possibleProj in possibleProjections)
            {
                var dist = GetDistanceBetweenPoints(p, possibleProj);
                if (minDist == -1 || dist < minDist)
                {
                    minDist = dist;
                    proj = possibleProj;
                }
            }
            return proj;
        }
        // The loop skips the last vertex, so its distance is filled here, and Min ties go to the
        // lowest index.
        distances[^1] = GetDistanceBetweenPoints(p, linePoints[^1]);

        var min = distances.Min();
        var minI = Array.IndexOf(distances, min);
        if (minI == 0)
        { //ta no primeiro ponto ou mais proximo dele
            return GetOrthogonalProjection(p, linePoints[0], linePoints[1]);
        }
        if (minI == linePoints.Count-1)
        {
            return GetOrthogonalProjection(p, linePoints[^2], linePoints[^1]);
        }
        var projLowItem = GetOrthogonalProjection(p, linePoints[minI - 1], linePoints[minI]);
        var projHighItem = GetOrthogonalProjection(p, linePoints[minI], linePoints[minI + 1]);
        var distLow = GetDistanceBetweenPoints(p, projLowItem);
        var distHigh = GetDistanceBetweenPoints(p, projHighItem);
        if (distLow < distHigh)
        {
            return projLowItem;
        }
        return projHighItem;
    }
    /// <summary>
    /// The tolerance applies to the raw cross product, so it loosens as ab gets longer.
    /// </summary>
    public static bool IsPointOnLine(Utils.DataPoint p, Utils.DataPoint a, Utils.DataPoint b)
    {
        var tolerance = 0.000001;
        return Math.Abs(((p.Y - a.Y) * (b.X - a.X)) - ((p.X - a.X) * (b.Y - a.Y))) < tolerance;
    }
    /// <summary>
    /// After the collinearity check, a dot product between 0 and |ab|² places p between a and b,
    /// with the endpoints included.
    /// </summary>
    public static bool IsPointOnSegment(Utils.DataPoint p, Utils.DataPoint a, Utils.DataPoint b)
    {
        var tolerance = 0.000001;
        if (Math.Abs(((p.Y - a.Y) * (b.X - a.X)) - ((p.X - a.X) * (b.Y - a.Y))) > tolerance)
            return false;

        var dotProduct = ((p.X - a.X) * (b.X - a.X)) + ((p.Y - a.Y) * (b.Y - a.Y));
        if (dotProduct < 0)
            return false;

        var lengthSquared = ((b.X - a.X) * (b.X - a.X)) + ((b.Y - a.Y) * (b.Y - a.Y));
        if (dotProduct > lengthSquared)
            return false;

        return true;
    }

    /// <summary>
    /// The length comes from refs, so xs must be at least as long.
    /// </summary>
    internal static double GetMeanSquaredError(double[] refs, double[] xs)
    {
        double sd = 0;
        for (int i = 0; i < refs.Length; i++)
        {
            sd += ((xs[i] - refs[i]) * (xs[i] - refs[i]));
        }
        return sd / refs.Length;
    }


    /// <summary>
    /// Compares p.Y with both lines' heights at p.X, inclusive and in either order. A vertical
    /// input pair becomes a horizontal line through its first point.
    /// </summary>
    public static bool IsPointBetweenLines(Utils.DataPoint p, Utils.DataPoint a1, Utils.DataPoint b1, Utils.DataPoint a2, Utils.DataPoint b2)
    {
        GetLinearFunction(a1, b1, out var m1, out var n1);
        GetLinearFunction(a2, b2, out var m2, out var n2);
        var yL1 = (m1 * p.X) + n1;
        var yL2 = (m2 * p.X) + n2;
        return (yL1 <= p.Y && p.Y <= yL2) || (yL1 >= p.Y && p.Y >= yL2);
    }
    /// <summary>
    /// Between A and B the weight is distA / (distA + distB); beyond B it is distA / (distA −
    /// distB). Example with values 10 and 20: distances 1 and 3 between give 12.5, while 3 and 1
    /// beyond B give k = 1.5 and 25.
    /// </summary>
    public static double InterpolateDistanceValue(double distA, double valA, double distB, double valB, bool isXBetweenAB)
    {
        double k;
        if (isXBetweenAB)
        {
            k = distA / (distA + distB);
        }
        else
        {
            k = distA / (distA - distB);
        }
        return valA + (k * (valB - valA));
    }
}
