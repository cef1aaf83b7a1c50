// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry points, vectors, scale, tolerance and point collections.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
        public double EqualVector { get; private set; }
        public double EqualPoint { get; private set; }
        public static Tolerance Global { get { return new Tolerance(1e-12, 1e-10); } }
    }

    /// <summary>
    /// No == or != is declared here, unlike AutoCAD's Point2d, so two Point2d values can be
    /// compared only through Equals or IsEqualTo, both within Tolerance.Global.EqualPoint.
    /// </summary>
    public struct Point2d
    {
        readonly double x, y;
        public Point2d(double x, double y) { this.x = x; this.y = y; }
        public Point2d(double[] xy) : this(xy[0], xy[1]) { }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public static Point2d Origin { get { return new Point2d(0, 0); } }
        public double GetDistanceTo(Point2d point) { return (point - this).Length; }
        public Vector2d GetVectorTo(Point2d point) { return point - this; }
        public bool IsEqualTo(Point2d b) { return IsEqualTo(b, Tolerance.Global); }
        public bool IsEqualTo(Point2d b, Tolerance t) { return GetDistanceTo(b) <= t.EqualPoint; }
        public static Point2d operator +(Point2d p, Vector2d v) { return new Point2d(p.x + v.X, p.y + v.Y); }
        public static Point2d operator -(Point2d p, Vector2d v) { return new Point2d(p.x - v.X, p.y - v.Y); }
        public static Vector2d operator -(Point2d p, Point2d q) { return new Vector2d(p.x - q.x, p.y - q.y); }
        public override bool Equals(object obj) { return obj is Point2d && IsEqualTo((Point2d)obj); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 31); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", x, y); }
    }

    public struct Point3d
    {
        readonly double x, y, z;
        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }
        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public double DistanceTo(Point3d point) { return (point - this).Length; }
        public Vector3d GetVectorTo(Point3d point) { return point - this; }
        public Vector3d GetAsVector() { return new Vector3d(x, y, z); }
        public Point3d TransformBy(Matrix3d leftSide) { return leftSide.Apply(this); }
        public Point2d Convert2d(Plane plane)
        {
            Vector3d v = this - plane.PointOnPlane;
            return new Point2d(v.DotProduct(plane.XAxis), v.DotProduct(plane.YAxis));
        }
        public bool IsEqualTo(Point3d b) { return IsEqualTo(b, Tolerance.Global); }
        public bool IsEqualTo(Point3d b, Tolerance t) { return DistanceTo(b) <= t.EqualPoint; }
        public double[] ToArray() { return new[] { x, y, z }; }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.x + v.X, p.y + v.Y, p.z + v.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.x - v.X, p.y - v.Y, p.z - v.Z); }
        public static Vector3d operator -(Point3d p, Point3d q) { return new Vector3d(p.x - q.x, p.y - q.y, p.z - q.z); }
        public static bool operator ==(Point3d a, Point3d b) { return a.IsEqualTo(b); }
        public static bool operator !=(Point3d a, Point3d b) { return !a.IsEqualTo(b); }
        public override bool Equals(object obj) { return obj is Point3d && IsEqualTo((Point3d)obj); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 31) ^ (z.GetHashCode() * 17); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", x, y, z); }
    }

    public struct Vector2d
    {
        readonly double x, y;
        public Vector2d(double x, double y) { this.x = x; this.y = y; }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Length { get { return Math.Sqrt(x * x + y * y); } }
        public double Angle { get { double a = Math.Atan2(y, x); return a < 0 ? a + 2 * Math.PI : a; } }
        public Vector2d GetNormal() { double l = Length; return l == 0 ? this : new Vector2d(x / l, y / l); }
        public Vector2d DivideBy(double value) { return new Vector2d(x / value, y / value); }
        public Vector2d RotateBy(double angle) { double c = Math.Cos(angle), s = Math.Sin(angle); return new Vector2d(x * c - y * s, x * s + y * c); }
        public double DotProduct(Vector2d v) { return x * v.x + y * v.y; }
        public double GetAngleTo(Vector2d vector)
        {
            double l = Length * vector.Length; if (l == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(vector) / l)));
        }
        public static Vector2d operator *(Vector2d v, double d) { return new Vector2d(v.x * d, v.y * d); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", x, y); }
    }

    public struct Vector3d
    {
        readonly double x, y, z;
        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Vector3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }
        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public double Length { get { return Math.Sqrt(x * x + y * y + z * z); } }
        public double LengthSqrd { get { return x * x + y * y + z * z; } }
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : this / l; }
        public double DotProduct(Vector3d v) { return x * v.x + y * v.y + z * v.z; }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x); }
        public Vector3d GetPerpendicularVector()
        {
            Vector3d a = Math.Abs(x) < 1.0 / 64 && Math.Abs(y) < 1.0 / 64 ? YAxis.CrossProduct(this) : ZAxis.CrossProduct(this);
            return a.GetNormal();
        }
        public Vector3d TransformBy(Matrix3d leftSide) { return leftSide.Apply(this); }
        public Vector3d RotateBy(double angle, Vector3d axis) { return Matrix3d.Rotation(angle, axis, Point3d.Origin).Apply(this); }
        public double GetAngleTo(Vector3d vector)
        {
            double l = Length * vector.Length; if (l == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(vector) / l)));
        }
        public double GetAngleTo(Vector3d vector, Vector3d referenceVector)
        {
            double a = GetAngleTo(vector);
            return referenceVector.DotProduct(CrossProduct(vector)) >= 0 ? a : 2 * Math.PI - a;
        }
        public bool IsParallelTo(Vector3d v, Tolerance t)
        {
            double l = Length * v.Length; return l == 0 || CrossProduct(v).Length / l <= t.EqualVector;
        }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.x, -v.y, -v.z); }
        public static Vector3d operator *(Vector3d v, double d) { return new Vector3d(v.x * d, v.y * d, v.z * d); }
        public static Vector3d operator /(Vector3d v, double d) { return new Vector3d(v.x / d, v.y / d, v.z / d); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", x, y, z); }
    }

    public struct Scale3d
    {
        readonly double x, y, z;
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }
        public double this[int index] { get { return get_Coordinate(index); } }
        public double get_Coordinate(int index) { return index == 0 ? x : index == 1 ? y : z; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", x, y, z); }
    }

    /// <summary>
    /// A plain List&lt;Point3d&gt; here, with no Dispose, unlike AutoCAD's Point3dCollection, which
    /// is a disposable wrapper.
    /// </summary>
    public class Point3dCollection : List<Point3d>
    {
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) : base(points) { }
    }
}
