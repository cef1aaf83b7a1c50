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
            if (pl == null || pl.NumberOfVertices == 0)
                return -1;
            int n = pl.NumberOfVertices;
            int segs = pl.Closed ? n : n - 1;
            if (n == 1)
                return Dist(pl.GetPoint2dAt(0), pt) <= tol ? 0 : -1;
            //边界
            for (int i = 0; i < segs; i++)
            {
                Point2d a = pl.GetPoint2dAt(i), b = pl.GetPoint2dAt((i + 1) % n);
                double bulge = pl.GetBulgeAt(i);
                double d = Math.Abs(bulge) < 1e-9 ? DistToSegment(pt, a, b) : DistToArc(pt, a, b, bulge);
                if (d <= tol)
                    return 0;
            }
            //内部：射线法，圆弧段细分
            List<Point2d> pts = new List<Point2d>();
            for (int i = 0; i < n; i++)
            {
                Point2d a = pl.GetPoint2dAt(i), b = pl.GetPoint2dAt((i + 1) % n);
                double bulge = (i < segs) ? pl.GetBulgeAt(i) : 0;
                pts.Add(a);
                if (Math.Abs(bulge) >= 1e-9)
                {
                    Point2d c = ArcCenter(a, b, bulge);
                    double sweep = 4 * Math.Atan(bulge), a0 = Math.Atan2(a.Y - c.Y, a.X - c.X), r = Dist(a, c);
                    for (int k = 1; k < 32; k++)
                    {
                        double ang = a0 + sweep * k / 32;
                        pts.Add(new Point2d(c.X + r * Math.Cos(ang), c.Y + r * Math.Sin(ang)));
                    }
                }
            }
            bool inside = false;
            for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            {
                if ((pts[i].Y > pt.Y) != (pts[j].Y > pt.Y) &&
                    pt.X < (pts[j].X - pts[i].X) * (pt.Y - pts[i].Y) / (pts[j].Y - pts[i].Y) + pts[i].X)
                    inside = !inside;
            }
            return inside ? 1 : -1;
        }

        private static double Dist(Point2d a, Point2d b)
        {
            return Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        private static double DistToSegment(Point2d p, Point2d a, Point2d b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            double t = len2 < 1e-18 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            return Dist(p, new Point2d(a.X + t * dx, a.Y + t * dy));
        }

        private static Point2d ArcCenter(Point2d a, Point2d b, double bulge)
        {
            //弦中点沿法向偏移 d = 弦长/2 * (1/bulge - bulge)/2
            double mx = (a.X + b.X) / 2, my = (a.Y + b.Y) / 2, dx = b.X - a.X, dy = b.Y - a.Y;
            double f = (1 / bulge - bulge) / 4;
            return new Point2d(mx - dy * f, my + dx * f);
        }

        private static double DistToArc(Point2d p, Point2d a, Point2d b, double bulge)
        {
            Point2d c = ArcCenter(a, b, bulge);
            double r = Dist(a, c), sweep = 4 * Math.Atan(bulge);
            double a0 = Math.Atan2(a.Y - c.Y, a.X - c.X), ap = Math.Atan2(p.Y - c.Y, p.X - c.X);
            double rel = (ap - a0) * Math.Sign(sweep);
            while (rel < 0) rel += 2 * Math.PI;
            while (rel >= 2 * Math.PI) rel -= 2 * Math.PI;
            if (rel <= Math.Abs(sweep))
                return Math.Abs(Dist(p, c) - r);
            return Math.Min(Dist(p, a), Dist(p, b));
        }
    }
}
