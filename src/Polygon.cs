/*
 * Tests whether a point lies in the quadrilateral p0, p1, p2, p3 by splitting it into two
 * triangles along one diagonal and testing each triangle.
 */
using System.Drawing;

namespace GarmeLix
{
    class Polygon
    {
        PointF p0, p1, p2, p3;

        public Polygon(PointF[] points)
        {
            // With any other count the corners keep their default of (0, 0).
            if (points.Length != 4)
                return;
            p0 = points[0];
            p1 = points[1];
            p2 = points[2];
            p3 = points[3];
        }

        private bool IsPointInTriangle(PointF M, PointF A, PointF B, PointF C)
        {
            // Each det is the cross product of the vectors from M to two corners; M is inside or
            // on an edge when all three are non-negative or all non-positive.
            double detA = (A.X - M.X) * (B.Y - M.Y) - (A.Y - M.Y) * (B.X - M.X);
            double detB = (B.X - M.X) * (C.Y - M.Y) - (B.Y - M.Y) * (C.X - M.X);
            double detC = (C.X - M.X) * (A.Y - M.Y) - (C.Y - M.Y) * (A.X - M.X);

            return (detA >= 0 && detB >= 0 && detC >= 0) ||
                   (detA <= 0 && detB <= 0 && detC <= 0);
        }

        /// <summary>
        /// If p3 falls inside triangle p0 p1 p2, or p1 falls inside p0 p2 p3, the diagonal p0–p2
        /// runs outside the shape, so the split uses p1–p3 instead; otherwise it uses p0–p2.
        /// </summary>
        public bool IsPointInPolygon(PointF point) {
            
            // Using the hyperplan_separator(p0,p2) else probleme for concave polygon
            if(IsPointInTriangle(this.p3,this.p0, this.p1, this.p2) ||  IsPointInTriangle(this.p1, this.p0, this.p2, this.p3))
                return IsPointInTriangle(point, this.p0, this.p1, this.p3) || IsPointInTriangle(point, this.p1, this.p2, this.p3);
 
            
            return IsPointInTriangle(point, this.p0, this.p1, this.p2) || IsPointInTriangle(point, this.p0, this.p2, this.p3);
        }
    }
}
