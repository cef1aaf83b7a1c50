// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices curves: Curve, Line, Polyline (bulges), Circle, Arc, Ellipse, Spline, and their shared segment math.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum SegmentType { Line = 0, Arc = 1, Coincident = 2, Point = 3, Empty = 4 }

    // a line or circular-arc piece of a curve over the parameter range [P0, P1]
    internal struct Seg
    {
        public bool Arc, Ext; public Point3d A, B, C; public double R, SA, SW, P0, P1;
        public static Seg L(Point3d a, Point3d b, double p0, double p1) { return new Seg { A = a, B = b, P0 = p0, P1 = p1 }; }
        public static Seg Ar(Point3d c, double r, double sa, double sw, double p0, double p1) { return new Seg { Arc = true, C = c, R = r, SA = sa, SW = sw, P0 = p0, P1 = p1 }; }
        public Point3d At(double f) { if (!Arc) return A + (B - A) * f; double a = SA + SW * f; return new Point3d(C.X + R * Math.Cos(a), C.Y + R * Math.Sin(a), C.Z); }
        public Point3d Start { get { return At(0); } }
        public Point3d End { get { return At(1); } }
        // fraction along the segment of the point nearest to p (in XY)
        public double Closest(Point3d p, bool ext)
        {
            if (!Arc)
            {
                Vector3d d = B - A; double l = d.X * d.X + d.Y * d.Y; if (l == 0) return 0;
                double t = ((p.X - A.X) * d.X + (p.Y - A.Y) * d.Y) / l;
                return ext ? t : Math.Max(0, Math.Min(1, t));
            }
            double f = Frac(Math.Atan2(p.Y - C.Y, p.X - C.X));
            if (f <= 1 || ext) return f;
            double d0 = At(0).DistanceTo(p), d1 = At(1).DistanceTo(p); return d0 <= d1 ? 0 : 1;
        }
        public double Frac(double ang)
        {
            if (SW == 0) return 0;
            double d = SW > 0 ? ang - SA : SA - ang; d %= 2 * Math.PI; if (d < 0) d += 2 * Math.PI;
            double f = d / Math.Abs(SW);
            if (f > 1 && (2 * Math.PI - d) * R < 1e-9) f = 0;
            return f;
        }
        public IEnumerable<Point3d> Sample()
        {
            if (!Arc) { yield return A; yield return B; yield break; }
            int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(SW) / (Math.PI / 16)));
            for (int i = 0; i <= n; i++) yield return At((double)i / n);
            for (int k = 0; k < 4; k++) { double f = Frac(k * Math.PI / 2); if (f <= 1) yield return At(f); }
        }
    }

    internal static class Geo
    {
        internal const double Eps = 1e-9;
        internal static List<Seg> Ring(List<Point3d> pts)
        {
            var r = new List<Seg>();
            for (int i = 0; i + 1 < pts.Count; i++) r.Add(Seg.L(pts[i], pts[i + 1], i, i + 1));
            return r;
        }
        internal static Seg Bulge(Point3d p0, Point3d p1, double b, double p)
        {
            if (b == 0 || p0.DistanceTo(p1) < 1e-12) return Seg.L(p0, p1, p, p + 1);
            double th = 4 * Math.Atan(b); Vector3d c = p1 - p0; double d = c.Length;
            Vector3d n = new Vector3d(-c.Y, c.X, 0) / d;
            Point3d ctr = p0 + c * 0.5 + n * (d / 2 / Math.Tan(th / 2));
            return Seg.Ar(ctr, ctr.DistanceTo(p0), Math.Atan2(p0.Y - ctr.Y, p0.X - ctr.X), th, p, p + 1);
        }
        internal static double Dist2d(List<Seg> segs, Point3d p)
        {
            double best = double.MaxValue; var q = new Point3d(p.X, p.Y, 0);
            foreach (var s in segs) { var c = s.At(s.Closest(p, false)); best = Math.Min(best, new Point3d(c.X, c.Y, 0).DistanceTo(q)); }
            return best;
        }
        internal static double Area(List<Seg> segs)
        {
            if (segs.Count == 0) return 0;
            double a = 0;
            foreach (var s in segs)
            {
                if (!s.Arc) a += s.A.X * s.B.Y - s.B.X * s.A.Y;
                else { double a0 = s.SA, a1 = s.SA + s.SW; a += s.R * s.C.X * (Math.Sin(a1) - Math.Sin(a0)) - s.R * s.C.Y * (Math.Cos(a1) - Math.Cos(a0)) + s.R * s.R * s.SW; }
            }
            Point3d e = segs[segs.Count - 1].End, b0 = segs[0].Start;
            a += e.X * b0.Y - b0.X * e.Y;
            return a / 2;
        }
        static bool In(double t, bool ext) { return ext || (t >= -Eps && t <= 1 + Eps); }
        internal static List<Point3d> Intersect(List<Seg> a, List<Seg> b)
        {
            var r = new List<Point3d>();
            foreach (var s in a) foreach (var t in b) foreach (var p in Intersect(s, t)) if (!r.Any(q => q.DistanceTo(p) < 1e-8)) r.Add(p);
            return r;
        }
        static IEnumerable<Point3d> Intersect(Seg s, Seg t)
        {
            if (s.Arc && !t.Arc) { foreach (var p in Intersect(t, s)) yield return p; yield break; }
            if (!s.Arc && !t.Arc)
            {
                Vector3d d1 = s.B - s.A, d2 = t.B - t.A; double den = d1.X * d2.Y - d1.Y * d2.X;
                if (Math.Abs(den) <= 1e-12 * d1.Length * d2.Length) yield break;
                Vector3d w = t.A - s.A; double u = (w.X * d2.Y - w.Y * d2.X) / den, v = (w.X * d1.Y - w.Y * d1.X) / den;
                if (In(u, s.Ext) && In(v, t.Ext)) yield return s.At(u);
                yield break;
            }
            var pts = new List<Point3d>();
            if (!s.Arc)
            {
                Vector3d d = s.B - s.A; double dx = s.A.X - t.C.X, dy = s.A.Y - t.C.Y;
                double qa = d.X * d.X + d.Y * d.Y, qb = 2 * (dx * d.X + dy * d.Y), qc = dx * dx + dy * dy - t.R * t.R;
                double disc = qb * qb - 4 * qa * qc; if (qa == 0 || disc < -1e-9 * qa * t.R * t.R) yield break;
                disc = Math.Sqrt(Math.Max(0, disc));
                foreach (var u in new[] { (-qb - disc) / (2 * qa), (-qb + disc) / (2 * qa) }) if (In(u, s.Ext)) pts.Add(s.At(u));
            }
            else
            {
                double dx = t.C.X - s.C.X, dy = t.C.Y - s.C.Y, d = Math.Sqrt(dx * dx + dy * dy);
                if (d < 1e-12 || d > s.R + t.R + 1e-9 || d < Math.Abs(s.R - t.R) - 1e-9) yield break;
                double a = (s.R * s.R - t.R * t.R + d * d) / (2 * d), h = Math.Sqrt(Math.Max(0, s.R * s.R - a * a));
                double mx = s.C.X + a * dx / d, my = s.C.Y + a * dy / d;
                pts.Add(new Point3d(mx - h * dy / d, my + h * dx / d, s.C.Z)); pts.Add(new Point3d(mx + h * dy / d, my - h * dx / d, s.C.Z));
                pts = pts.Where(p => s.Ext || s.Frac(Math.Atan2(p.Y - s.C.Y, p.X - s.C.X)) <= 1 + Eps).ToList();
            }
            foreach (var p in pts) if (t.Ext || t.Frac(Math.Atan2(p.Y - t.C.Y, p.X - t.C.X)) <= 1 + Eps) yield return p;
        }
        // angle and scale of the X direction after a transform, in XY
        internal static double Rot(Matrix3d m, double rotation, out double scale)
        {
            var v = new Vector3d(Math.Cos(rotation), Math.Sin(rotation), 0).TransformBy(m);
            scale = v.Length; return new Vector2d(v.X, v.Y).Angle;
        }
        internal static bool Mirrors(Matrix3d m) { return m.Determinant2d < 0; }
    }

    /// <summary>
    /// All curve math here runs through Seg lists in the XY plane, with arcs at their centre's Z.
    /// So, unlike AutoCAD, no curve has a Normal or a tilted plane.
    /// </summary>
    public abstract class Curve : Entity
    {
        public virtual Point3d StartPoint { get { return Segs()[0].Start; } set { throw new Exception(ErrorStatus.eNotApplicable); } }
        public virtual Point3d EndPoint { get { var s = Segs(); return s[s.Count - 1].End; } set { throw new Exception(ErrorStatus.eNotApplicable); } }
        internal virtual bool IsClosedCurve { get { return false; } }
        public double Area { get { return Math.Abs(Geo.Area(Segs())); } }
        internal double SignedArea { get { return Geo.Area(Segs()); } }
        public virtual Curve3d GetGeCurve() { return new DbCurve3d(this); }

        Seg SegAt(double param, out double f)
        {
            var l = Segs(); if (l.Count == 0) throw new Exception(ErrorStatus.eInvalidInput);
            var s = l[l.Count - 1]; foreach (var x in l) if (param <= x.P1 + Geo.Eps) { s = x; break; }
            f = s.P1 == s.P0 ? 0 : (param - s.P0) / (s.P1 - s.P0); return s;
        }
        /// <summary>
        /// AutoCAD throws for a parameter outside the curve's range. Here the first or last segment
        /// is extrapolated: 12 on a Line of length 10 gives a point 2 past its end.
        /// </summary>
        public Point3d GetPointAtParameter(double value) { double f; var s = SegAt(value, out f); return s.At(f); }
        /// <summary>
        /// AutoCAD throws when the point is not on the curve. Here any point gives the parameter of
        /// its nearest curve point.
        /// </summary>
        public double GetParameterAtPoint(Point3d point)
        {
            double best = double.MaxValue, par = 0;
            foreach (var s in Segs()) { double f = s.Closest(point, false), d = s.At(f).DistanceTo(point); if (d < best - 1e-12) { best = d; par = s.P0 + (s.P1 - s.P0) * f; } }
            return par;
        }
        public Point3d GetClosestPointTo(Point3d givenPoint, bool extend)
        {
            Point3d best = givenPoint; double bd = double.MaxValue;
            foreach (var s in ExtSegs(extend)) { var p = s.At(s.Closest(givenPoint, s.Ext)); double d = p.DistanceTo(givenPoint); if (d < bd) { bd = d; best = p; } }
            return best;
        }
        /// <summary>
        /// Ellipse and Spline keep this throwing version, although AutoCAD offsets both.
        /// </summary>
        public virtual DBObjectCollection GetOffsetCurves(double offsetDist) { throw new Exception(ErrorStatus.eNotApplicable); }
        internal override List<Point3d> ShapePoints()
        {
            var l = Segs(); var r = new List<Point3d>();
            foreach (var s in l) { if (r.Count == 0) r.Add(s.Start); if (s.Arc) { int n = Math.Max(2, (int)Math.Ceiling(Math.Abs(s.SW) / (Math.PI / 8))); for (int i = 1; i <= n; i++) r.Add(s.At((double)i / n)); } else r.Add(s.End); }
            if (IsClosedCurve && r.Count > 0 && r[r.Count - 1].DistanceTo(r[0]) > 1e-12) r.Add(r[0]);
            return r;
        }
        internal static DBObjectCollection One(Entity e) { var c = new DBObjectCollection(); c.Add(e); return c; }
    }

    public class Line : Curve
    {
        Point3d a, b;
        public Line() { }
        public Line(Point3d pointer1, Point3d pointer2) { a = pointer1; b = pointer2; }
        [P] public override Point3d StartPoint { get { return a; } set { W(); a = value; } }
        [P] public override Point3d EndPoint { get { return b; } set { W(); b = value; } }
        public double Length { get { return a.DistanceTo(b); } }
        public double Angle { get { return new Vector2d(b.X - a.X, b.Y - a.Y).Angle; } }
        internal override List<Seg> Segs() { return new List<Seg> { Seg.L(a, b, 0, Length) }; }
        internal override void TransformCore(Matrix3d m) { a = a.TransformBy(m); b = b.TransformBy(m); }
        public override Curve3d GetGeCurve() { return new LineSegment3d(a, b); }
        internal override string DxfName { get { return "LINE"; } }
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var d = (b - a).GetNormal(); var n = new Vector3d(d.Y, -d.X, 0) * offsetDist;
            var l = (Line)Clone(); l.a = a + n; l.b = b + n; return One(l);
        }
    }

    public class Polyline : Curve
    {
        internal struct Vtx { public Point2d P; public double B, SW, EW; }
        internal List<Vtx> v = new List<Vtx>();
        bool closed; double elevation;
        public Polyline() { }
        internal override void CopyLists() { base.CopyLists(); v = new List<Vtx>(v); }
        [P] public bool Closed { get { return closed; } set { W(); closed = value; } }
        internal override bool IsClosedCurve { get { return closed; } }
        [P] public double Elevation { get { return elevation; } set { W(); elevation = value; } }
        public int NumberOfVertices { get { return v.Count; } }
        public double ConstantWidth
        {
            get { return v.Count == 0 ? 0 : v[0].SW; }
            set { W(); for (int i = 0; i < v.Count; i++) { var x = v[i]; x.SW = x.EW = value; v[i] = x; } }
        }
        void Chk(int i) { if (i < 0 || i >= v.Count) throw new Exception(ErrorStatus.eInvalidIndex); }
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            W(); if (index < 0 || index > v.Count) throw new Exception(ErrorStatus.eInvalidIndex);
            v.Insert(index, new Vtx { P = pt, B = bulge, SW = startWidth, EW = endWidth });
        }
        public void RemoveVertexAt(int index) { Chk(index); W(); v.RemoveAt(index); }
        public Point2d GetPoint2dAt(int value) { Chk(value); return v[value].P; }
        public Point3d GetPoint3dAt(int value) { Chk(value); return new Point3d(v[value].P.X, v[value].P.Y, elevation); }
        public double GetBulgeAt(int index) { Chk(index); return v[index].B; }
        int NextOf(int index) { return index + 1 < v.Count ? index + 1 : closed ? 0 : -1; }
        public SegmentType GetSegmentType(int index)
        {
            if (index < 0 || index >= v.Count) return SegmentType.Empty;
            if (v.Count == 1) return SegmentType.Point;
            int j = NextOf(index); if (j < 0) return SegmentType.Empty;
            if (v[index].P.GetDistanceTo(v[j].P) < 1e-12) return SegmentType.Coincident;
            return v[index].B == 0 ? SegmentType.Line : SegmentType.Arc;
        }
        public LineSegment3d GetLineSegmentAt(int index)
        {
            int j = NextOf(index); if (index < 0 || j < 0) throw new Exception(ErrorStatus.eInvalidIndex);
            return new LineSegment3d(GetPoint3dAt(index), GetPoint3dAt(j));
        }
        internal override List<Seg> Segs()
        {
            var r = new List<Seg>();
            if (v.Count == 1) r.Add(Seg.L(GetPoint3dAt(0), GetPoint3dAt(0), 0, 0));
            for (int i = 0; i < v.Count; i++) { int j = NextOf(i); if (j < 0) break; r.Add(Geo.Bulge(GetPoint3dAt(i), GetPoint3dAt(j), v[i].B, i)); }
            return r;
        }
        internal override List<Seg> ExtSegs(bool extend)
        {
            var l = Segs();
            if (extend && !closed && l.Count > 0) { var s = l[0]; if (!s.Arc) { s.Ext = true; l[0] = s; } s = l[l.Count - 1]; if (!s.Arc) { s.Ext = true; l[l.Count - 1] = s; } }
            return l;
        }
        internal override void TransformCore(Matrix3d m)
        {
            bool mir = Geo.Mirrors(m); double sc = m.ScaleFactor;
            for (int i = 0; i < v.Count; i++)
            {
                var x = v[i]; var p = GetPoint3dAt(i).TransformBy(m);
                x.P = new Point2d(p.X, p.Y); if (mir) x.B = -x.B; x.SW *= sc; x.EW *= sc; v[i] = x;
                if (i == 0) elevation = p.Z;
            }
        }
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var s in Segs())
            {
                Curve c;
                if (!s.Arc) c = new Line(s.A, s.B);
                else { double a0 = s.SW > 0 ? s.SA : s.SA + s.SW, a1 = s.SW > 0 ? s.SA + s.SW : s.SA; c = new Arc(s.C, s.R, a0, a1); }
                c.layer = layer; c.color = color; c.visible = visible; entitySet.Add(c);
            }
        }
        /// <summary>
        /// AutoCAD trims and joins offsets and may return several curves. This stub returns one
        /// polyline with the same vertices moved: two line segments meet at their lines'
        /// intersection, and other vertices take the start of their offset segment. A positive
        /// distance moves the lines of a closed polyline outward in either winding.
        /// </summary>
        public override DBObjectCollection GetOffsetCurves(double offsetDist)
        {
            var segs = Segs(); if (segs.Count == 0) return new DBObjectCollection();
            double dist = closed && SignedArea < 0 ? -offsetDist : offsetDist;
            var off = segs.Select(s =>
            {
                if (s.Arc) { var t = s; t.R = s.R + (s.SW > 0 ? dist : -dist); return t; }
                var d = (s.B - s.A).GetNormal(); var n = new Vector3d(d.Y, -d.X, 0) * dist; return Seg.L(s.A + n, s.B + n, s.P0, s.P1);
            }).ToList();
            var p = (Polyline)Clone();
            for (int i = 0; i < v.Count; i++)
            {
                int k = i < off.Count ? i : off.Count - 1; Point3d q = i < off.Count ? off[i].Start : off[k].End;
                int prev = i > 0 ? i - 1 : closed ? off.Count - 1 : -1;
                if (prev >= 0 && i < off.Count && !off[i].Arc && !off[prev].Arc)
                {
                    var hit = new Line3d(off[prev].A, off[prev].B).IntersectWith(new Line3d(off[i].A, off[i].B));
                    if (hit != null) q = hit[0];
                }
                else if (i == off.Count && !closed && prev >= 0) q = off[prev].End;
                var x = p.v[i]; x.P = new Point2d(q.X, q.Y); p.v[i] = x;
            }
            return One(p);
        }
        internal override string DxfName { get { return "LWPOLYLINE"; } }
    }

    public class Circle : Curve
    {
        Point3d center; double radius;
        public Circle() { }
        [P] public Point3d Center { get { return center; } set { W(); center = value; } }
        [P] public double Radius { get { return radius; } set { W(); radius = value; } }
        internal override bool IsClosedCurve { get { return true; } }
        internal override List<Seg> Segs() { return new List<Seg> { Seg.Ar(center, radius, 0, 2 * Math.PI, 0, 2 * Math.PI) }; }
        internal override void TransformCore(Matrix3d m) { center = center.TransformBy(m); radius *= m.ScaleFactor; }
        public override DBObjectCollection GetOffsetCurves(double offsetDist) { var c = (Circle)Clone(); c.radius += offsetDist; return One(c); }
        internal override string DxfName { get { return "CIRCLE"; } }
    }

    public class Arc : Curve
    {
        Point3d center; double radius, sa, ea;
        public Arc() { }
        public Arc(Point3d center, double radius, double startAngle, double endAngle) { this.center = center; this.radius = radius; sa = startAngle; ea = endAngle; }
        [P] public Point3d Center { get { return center; } set { W(); center = value; } }
        [P] public double Radius { get { return radius; } set { W(); radius = value; } }
        [P] public double StartAngle { get { return sa; } set { W(); sa = value; } }
        [P] public double EndAngle { get { return ea; } set { W(); ea = value; } }
        double Sweep { get { double s = (ea - sa) % (2 * Math.PI); if (s <= 0) s += 2 * Math.PI; return s; } }
        internal override List<Seg> Segs() { return new List<Seg> { Seg.Ar(center, radius, sa, Sweep, sa, sa + Sweep) }; }
        internal override void TransformCore(Matrix3d m)
        {
            Point3d p0 = StartPoint.TransformBy(m), p1 = EndPoint.TransformBy(m);
            center = center.TransformBy(m); radius *= m.ScaleFactor;
            double a0 = Math.Atan2(p0.Y - center.Y, p0.X - center.X), a1 = Math.Atan2(p1.Y - center.Y, p1.X - center.X);
            if (Geo.Mirrors(m)) { sa = a1; ea = a0; } else { sa = a0; ea = a1; }
        }
        public override DBObjectCollection GetOffsetCurves(double offsetDist) { var c = (Arc)Clone(); c.radius += offsetDist; return One(c); }
        internal override string DxfName { get { return "ARC"; } }
    }

    public class Ellipse : Curve
    {
        Point3d center; Vector3d major = Vector3d.XAxis; double ratio = 1, sa, ea = 2 * Math.PI;
        public Ellipse() { }
        [P] public Point3d Center { get { return center; } set { W(); center = value; } }
        [P] public Vector3d MajorAxis { get { return major; } set { W(); major = value; } }
        [P] public double RadiusRatio { get { return ratio; } set { W(); ratio = value; } }
        [P] public double StartAngle { get { return sa; } set { W(); sa = value; } }
        [P] public double EndAngle { get { return ea; } set { W(); ea = value; } }
        /// <summary>
        /// AutoCAD takes Normal crossed with MajorAxis times the ratio. This stub turns MajorAxis a
        /// quarter turn in XY and drops its Z.
        /// </summary>
        public Vector3d MinorAxis { get { return new Vector3d(-major.Y, major.X, 0) * ratio; } }
        internal override bool IsClosedCurve { get { return Math.Abs(ea - sa - 2 * Math.PI) < 1e-9; } }
        /// <summary>
        /// AutoCAD's ellipse is exact. Here it becomes 64 chords whose parameters step evenly from
        /// StartAngle, so Area, closest points and intersections are approximate.
        /// </summary>
        internal override List<Seg> Segs()
        {
            double sw = ea - sa; if (sw <= 0) sw += 2 * Math.PI; int n = 64; var r = new List<Seg>(); Vector3d mi = MinorAxis;
            Func<double, Point3d> at = t => center + major * Math.Cos(t) + mi * Math.Sin(t);
            for (int i = 0; i < n; i++) { double t0 = sa + sw * i / n, t1 = sa + sw * (i + 1) / n; r.Add(Seg.L(at(t0), at(t1), t0, t1)); }
            return r;
        }
        internal override void TransformCore(Matrix3d m) { center = center.TransformBy(m); major = major.TransformBy(m); }
        internal override string DxfName { get { return "ELLIPSE"; } }
    }

    public class Spline : Curve
    {
        internal List<Point3d> pts = new List<Point3d>();
        public Spline() { }
        internal override void CopyLists() { base.CopyLists(); pts = new List<Point3d>(pts); }
        /// <summary>
        /// AutoCAD's spline is a smooth NURBS curve. Here it is the straight chords through pts,
        /// with parameter i at point i and no closing chord.
        /// </summary>
        internal override List<Seg> Segs() { return Geo.Ring(pts); }
        internal override void TransformCore(Matrix3d m) { pts = pts.Select(p => p.TransformBy(m)).ToList(); }
        internal override string DxfName { get { return "SPLINE"; } }
    }
}
