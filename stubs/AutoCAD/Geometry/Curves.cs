// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry curve entities: 3d and 2d lines and segments, generic curves, points on curves.
using System;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Geometry
{
    public abstract class Entity3d : RXObject
    {
        public bool IsOn(Point3d point) { return IsOn(point, Tolerance.Global); }
        /// <summary>
        /// Entity3d types that do not override this, such as Plane here, report no point as on
        /// them, unlike AutoCAD, which tests the real geometry.
        /// </summary>
        public virtual bool IsOn(Point3d point, Tolerance tolerance) { return false; }
        /// <summary>
        /// Entity3d types that do not override this, such as Plane and DbCurve3d, come back
        /// unchanged in this stub, whereas AutoCAD applies the transform.
        /// </summary>
        public virtual Entity3d TransformBy(Matrix3d transform) { return this; }
    }

    public abstract class Curve3d : Entity3d
    {
        internal abstract double ClosestParam(Point3d p);
        public abstract Point3d EvaluatePoint(double param);
        public PointOnCurve3d GetClosestPointTo(Point3d point) { return new PointOnCurve3d(this, ClosestParam(point)); }
        public double GetDistanceTo(Point3d point) { return EvaluatePoint(ClosestParam(point)).DistanceTo(point); }
        public override bool IsOn(Point3d point, Tolerance tolerance) { return GetDistanceTo(point) <= tolerance.EqualPoint; }
    }

    public class PointOnCurve3d : RXObject
    {
        internal PointOnCurve3d(Curve3d c, double p) { Curve = c; Parameter = p; }
        public Curve3d Curve { get; private set; }
        public double Parameter { get; private set; }
        public Point3d Point { get { return Curve.EvaluatePoint(Parameter); } }
    }

    public abstract class LinearEntity3d : Curve3d
    {
        internal Point3d o; internal Vector3d d; internal bool bounded;
        internal LinearEntity3d(Point3d p1, Point3d p2, bool seg) { o = p1; d = p2 - p1; bounded = seg; }
        public Vector3d Direction { get { return d.GetNormal(); } }
        public override Point3d EvaluatePoint(double param) { return o + d * param; }
        public double GetLength(double fromParameter, double toParameter) { return d.Length * Math.Abs(toParameter - fromParameter); }
        internal override double ClosestParam(Point3d p)
        {
            double l = d.LengthSqrd; if (l == 0) return 0;
            double t = (p - o).DotProduct(d) / l;
            return bounded ? Math.Max(0, Math.Min(1, t)) : t;
        }
        public bool IsParallelTo(LinearEntity3d line, Tolerance tolerance) { return Direction.IsParallelTo(line.Direction, tolerance); }
        public bool IsColinearTo(LinearEntity3d line, Tolerance tolerance)
        {
            if (!IsParallelTo(line, tolerance)) return false;
            Vector3d u = Direction; Vector3d w = line.o - o;
            return (w - u * w.DotProduct(u)).Length <= tolerance.EqualPoint;
        }
        public Point3d[] IntersectWith(LinearEntity3d line) { return IntersectWith(line, Tolerance.Global); }
        public Point3d[] IntersectWith(LinearEntity3d line, Tolerance tolerance)
        {
            double s, t;
            if (!Solve(this, line, out s, out t)) return null;
            Point3d a = EvaluatePoint(s), b = line.EvaluatePoint(t);
            if (a.DistanceTo(b) > Math.Max(tolerance.EqualPoint, 1e-8)) return null;
            if (!InRange(s, tolerance) || !line.InRange(t, tolerance)) return null;
            return new[] { a };
        }
        internal bool InRange(double t, Tolerance tol)
        {
            if (!bounded) return true; double e = d.Length == 0 ? 0 : Math.Max(tol.EqualPoint, 1e-9) / d.Length;
            return t >= -e && t <= 1 + e;
        }
        // parameters of the mutually closest points of two (infinite) lines
        internal static bool Solve(LinearEntity3d p, LinearEntity3d q, out double s, out double t)
        {
            Vector3d r = p.o - q.o; double a = p.d.DotProduct(p.d), b = p.d.DotProduct(q.d), c = q.d.DotProduct(q.d), dd = p.d.DotProduct(r), e = q.d.DotProduct(r);
            double den = a * c - b * b; s = t = 0;
            if (a == 0 || c == 0 || Math.Abs(den) <= 1e-12 * a * c) return false;
            s = (b * e - c * dd) / den; t = (a * e - b * dd) / den; return true;
        }
        public override Entity3d TransformBy(Matrix3d transform)
        {
            Point3d p2 = (o + d).TransformBy(transform); o = o.TransformBy(transform); d = p2 - o; return this;
        }
    }

    public class Line3d : LinearEntity3d
    {
        public Line3d(Point3d point1, Point3d point2) : base(point1, point2, false) { }
    }

    public class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d(Point3d point1, Point3d point2) : base(point1, point2, true) { }
        public double Length { get { return d.Length; } }
    }

    // a database curve seen as a geometry curve (Curve.GetGeCurve)
    internal sealed class DbCurve3d : Curve3d
    {
        readonly Autodesk.AutoCAD.DatabaseServices.Curve c;
        internal DbCurve3d(Autodesk.AutoCAD.DatabaseServices.Curve curve) { c = (Autodesk.AutoCAD.DatabaseServices.Curve)curve.Clone(); }
        public override Point3d EvaluatePoint(double param) { return c.GetPointAtParameter(param); }
        internal override double ClosestParam(Point3d p) { return c.GetParameterAtPoint(c.GetClosestPointTo(p, false)); }
    }

    public abstract class Entity2d : RXObject
    {
        public virtual Entity2d RotateBy(double angle, Point2d wrtPoint) { return this; }
    }

    public abstract class Curve2d : Entity2d
    {
        public abstract Point2d EvaluatePoint(double param);
        public abstract double GetDistanceTo(Point2d point);
        public abstract double GetLength(double fromParameter, double toParameter);
        public virtual Point2d StartPoint { get { return EvaluatePoint(0); } }
        public virtual Point2d EndPoint { get { return EvaluatePoint(1); } }
    }

    public abstract class LinearEntity2d : Curve2d
    {
        internal LinearEntity3d l;
        static Point3d P(Point2d p) { return new Point3d(p.X, p.Y, 0); }
        static Point2d Q(Point3d p) { return new Point2d(p.X, p.Y); }
        internal LinearEntity2d(Point2d p1, Point2d p2, bool seg) { l = seg ? (LinearEntity3d)new LineSegment3d(P(p1), P(p2)) : new Line3d(P(p1), P(p2)); }
        public override Point2d EvaluatePoint(double param) { return Q(l.EvaluatePoint(param)); }
        public override double GetDistanceTo(Point2d point) { return l.GetDistanceTo(P(point)); }
        public override double GetLength(double fromParameter, double toParameter) { return l.GetLength(fromParameter, toParameter); }
        public bool IsColinearTo(LinearEntity2d line, Tolerance tolerance) { return l.IsColinearTo(line.l, tolerance); }
        public Point2d[] IntersectWith(LinearEntity2d line) { return IntersectWith(line, Tolerance.Global); }
        public Point2d[] IntersectWith(LinearEntity2d line, Tolerance tolerance)
        {
            var r = l.IntersectWith(line.l, tolerance); return r == null ? null : new[] { Q(r[0]) };
        }
        public override Entity2d RotateBy(double angle, Point2d wrtPoint) { l.TransformBy(Matrix3d.Rotation(angle, Vector3d.ZAxis, P(wrtPoint))); return this; }
        public override object Clone() { var c = (LinearEntity2d)base.Clone(); c.l = (LinearEntity3d)l.Clone(); return c; }
    }

    public class Line2d : LinearEntity2d
    {
        public Line2d() : base(Point2d.Origin, new Point2d(1, 0), false) { }
        public Line2d(Point2d point1, Point2d point2) : base(point1, point2, false) { }
    }

    public class LineSegment2d : LinearEntity2d
    {
        public LineSegment2d(Point2d point1, Point2d point2) : base(point1, point2, true) { }
        public double Length { get { return l.d.Length; } }
    }
}
