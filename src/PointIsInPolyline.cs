/*
 * Classifies a 2D point against a polyline in its XY projection. It first checks the distance to
 * the nearest point on the curve against a tolerance, then runs an even-odd ray-crossing test over
 * the vertices, with arc segments replaced by chords.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace garsarex
{
    /// <summary>
    /// 点与多段线的关系：1 在内部，0 在边界上（容差内），-1 在外部；多段线为null视为外部
    /// </summary>
    public static class PointIsInPolyline
    {
        public static Point2d ToPoint2d(Point3d pt)
        {
            return new Point2d(pt.X, pt.Y);
        }

        public static int PtRelationToPoly(Polyline pl, Point3d pt, double tol)
        {
            return PtRelationToPoly(pl, ToPoint2d(pt), tol);
        }

        public static int PtRelationToPoly(Polyline pl, Point2d pt, double tol)
        {
            // A polyline with no vertices is also reported as outside.
            if (pl == null || pl.NumberOfVertices == 0)
                return -1;
            int n = pl.NumberOfVertices;
            // An open polyline has one segment fewer, and only those segments are split below. The
            // crossing loop still closes the point list from the last point back to the first.
            int segs = pl.Closed ? n : n - 1;
            //边界
            Point3d closest = pl.GetClosestPointTo(new Point3d(pt.X, pt.Y, 0), false);
            // Any point within tol of the curve counts as boundary, whether it lies inside or
            // outside.
            if (ToPoint2d(closest).GetDistanceTo(pt) <= tol)
                return 0;
            //内部：射线法，圆弧段细分
            List<Point2d> pts = new List<Point2d>();
            for (int i = 0; i < n; i++)
            {
                pts.Add(pl.GetPoint2dAt(i));
                // A bulge of at least 1e-9 marks an arc. Parameters i + k/32 for k = 1 to 31 add
                // 31 chord points; e.g. i = 2 adds points at 2.03125 up to 2.96875.
                if (i < segs && Math.Abs(pl.GetBulgeAt(i)) >= 1e-9)
                {
                    for (int k = 1; k < 32; k++)
                    {
                        pts.Add(ToPoint2d(pl.GetPointAtParameter(i + k / 32.0)));
                    }
                }
            }
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                // An edge counts when it straddles the point's Y and crosses the horizontal ray to
                // the point's right. The straddle test also guarantees that the denominator is not
                // zero.
                if ((pts[i].Y > pt.Y) != (pts[j].Y > pt.Y) &&
                    pt.X < (pts[j].X - pts[i].X) * (pt.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                    inside = !inside;
            }
            return inside ? 1 : -1;
        }
    }
}
