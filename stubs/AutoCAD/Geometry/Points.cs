// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry points, vectors, scale, tolerance and point collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Tolerance
    {
        public Tolerance(double equalVector, double equalPoint) { EqualVector = equalVector; EqualPoint = equalPoint; }
        public double EqualVector { get; private set; }
        public double EqualPoint { get; private set; }
        public static Tolerance Global { get { return new Tolerance(1e-12, 1e-10); } }
    }

    public struct Point2d
    {
        readonly double x, y;
        public Point2d(double x, double y) { this.x = x; this.y = y; }
        public Point2d(double[] xy) : this(xy[0], xy[1]) { }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double this[int i] { get { return i == 0 ? x : y; } }
        public static Point2d Origin { get { return new Point2d(0, 0); } }
        public double GetDistanceTo(Point2d point) { return (point - this).Length; }
        public Vector2d GetVectorTo(Point2d point) { return point - this; }
        public Vector2d GetAsVector() { return new Vector2d(x, y); }
        public Point2d Add(Vector2d v) { return this + v; }
        public Point2d Subtract(Vector2d v) { return this - v; }
        public Point2d RotateBy(double angle, Point2d center) { return center + (this - center).RotateBy(angle); }
        public bool IsEqualTo(Point2d b) { return IsEqualTo(b, Tolerance.Global); }
        public bool IsEqualTo(Point2d b, Tolerance t) { return GetDistanceTo(b) <= t.EqualPoint; }
        public double[] ToArray() { return new[] { x, y }; }
        public static Point2d operator +(Point2d p, Vector2d v) { return new Point2d(p.x + v.X, p.y + v.Y); }
        public static Point2d operator -(Point2d p, Vector2d v) { return new Point2d(p.x - v.X, p.y - v.Y); }
        public static Vector2d operator -(Point2d p, Point2d q) { return new Vector2d(p.x - q.x, p.y - q.y); }
        public static bool operator ==(Point2d a, Point2d b) { return a.IsEqualTo(b); }
        public static bool operator !=(Point2d a, Point2d b) { return !a.IsEqualTo(b); }
        public override bool Equals(object obj) { return obj is Point2d && IsEqualTo((Point2d)obj); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 31); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1})", x, y); }
    }

    public struct Point3d
    {
        readonly double x, y, z;
        public Point3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }
        public Point3d(double[] xyz) : this(xyz[0], xyz[1], xyz.Length > 2 ? xyz[2] : 0) { }
        public Point3d(Plane plane, Point2d pt) { this = plane.PointOnPlane + plane.XAxis * pt.X + plane.YAxis * pt.Y; }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double Z { get { return z; } }
        public double this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public double DistanceTo(Point3d point) { return (point - this).Length; }
        public Vector3d GetVectorTo(Point3d point) { return point - this; }
        public Vector3d GetAsVector() { return new Vector3d(x, y, z); }
        public Point3d Add(Vector3d v) { return this + v; }
        public Point3d Subtract(Vector3d v) { return this - v; }
        public Point3d MultiplyBy(double d) { return new Point3d(x * d, y * d, z * d); }
        public Point3d DivideBy(double d) { return new Point3d(x / d, y / d, z / d); }
        public Point3d TransformBy(Matrix3d leftSide) { return leftSide.Apply(this); }
        public Point3d RotateBy(double angle, Vector3d axis, Point3d center) { return TransformBy(Matrix3d.Rotation(angle, axis, center)); }
        public Point2d Convert2d(Plane plane)
        {
            Vector3d v = this - plane.PointOnPlane;
            return new Point2d(v.DotProduct(plane.XAxis), v.DotProduct(plane.YAxis));
        }
        public Point3d OrthoProject(Plane plane) { Vector3d n = plane.Normal; return this - n * (this - plane.PointOnPlane).DotProduct(n); }
        public bool IsEqualTo(Point3d b) { return IsEqualTo(b, Tolerance.Global); }
        public bool IsEqualTo(Point3d b, Tolerance t) { return DistanceTo(b) <= t.EqualPoint; }
        public double[] ToArray() { return new[] { x, y, z }; }
        public static Point3d operator +(Point3d p, Vector3d v) { return new Point3d(p.x + v.X, p.y + v.Y, p.z + v.Z); }
        public static Point3d operator -(Point3d p, Vector3d v) { return new Point3d(p.x - v.X, p.y - v.Y, p.z - v.Z); }
        public static Vector3d operator -(Point3d p, Point3d q) { return new Vector3d(p.x - q.x, p.y - q.y, p.z - q.z); }
        public static Point3d operator *(Matrix3d m, Point3d p) { return m.Apply(p); }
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
        public Vector2d(double[] xy) : this(xy[0], xy[1]) { }
        public double X { get { return x; } }
        public double Y { get { return y; } }
        public double this[int i] { get { return i == 0 ? x : y; } }
        public static Vector2d XAxis { get { return new Vector2d(1, 0); } }
        public static Vector2d YAxis { get { return new Vector2d(0, 1); } }
        public double Length { get { return Math.Sqrt(x * x + y * y); } }
        public double LengthSqrd { get { return x * x + y * y; } }
        public double Angle { get { double a = Math.Atan2(y, x); return a < 0 ? a + 2 * Math.PI : a; } }
        public Vector2d GetNormal() { double l = Length; return l == 0 ? this : new Vector2d(x / l, y / l); }
        public Vector2d GetPerpendicularVector() { return new Vector2d(-y, x); }
        public Vector2d Negate() { return new Vector2d(-x, -y); }
        public Vector2d MultiplyBy(double d) { return new Vector2d(x * d, y * d); }
        public Vector2d DivideBy(double value) { return new Vector2d(x / value, y / value); }
        public Vector2d RotateBy(double angle) { double c = Math.Cos(angle), s = Math.Sin(angle); return new Vector2d(x * c - y * s, x * s + y * c); }
        public double DotProduct(Vector2d v) { return x * v.x + y * v.y; }
        public double GetAngleTo(Vector2d vector)
        {
            double l = Length * vector.Length; if (l == 0) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(vector) / l)));
        }
        public bool IsParallelTo(Vector2d v) { return IsParallelTo(v, Tolerance.Global); }
        public bool IsParallelTo(Vector2d v, Tolerance t)
        {
            double l = Length * v.Length; return l == 0 || Math.Abs(x * v.y - y * v.x) / l <= t.EqualVector;
        }
        public bool IsEqualTo(Vector2d v) { return (this - v).Length <= Tolerance.Global.EqualVector; }
        public bool IsZeroLength() { return Length <= Tolerance.Global.EqualVector; }
        public double[] ToArray() { return new[] { x, y }; }
        public static Vector2d operator +(Vector2d a, Vector2d b) { return new Vector2d(a.x + b.x, a.y + b.y); }
        public static Vector2d operator -(Vector2d a, Vector2d b) { return new Vector2d(a.x - b.x, a.y - b.y); }
        public static Vector2d operator -(Vector2d v) { return new Vector2d(-v.x, -v.y); }
        public static Vector2d operator *(Vector2d v, double d) { return new Vector2d(v.x * d, v.y * d); }
        public static Vector2d operator *(double d, Vector2d v) { return new Vector2d(v.x * d, v.y * d); }
        public static Vector2d operator /(Vector2d v, double d) { return new Vector2d(v.x / d, v.y / d); }
        public static bool operator ==(Vector2d a, Vector2d b) { return a.IsEqualTo(b); }
        public static bool operator !=(Vector2d a, Vector2d b) { return !a.IsEqualTo(b); }
        public override bool Equals(object obj) { return obj is Vector2d && IsEqualTo((Vector2d)obj); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 31); }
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
        public double this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public double Length { get { return Math.Sqrt(x * x + y * y + z * z); } }
        public double LengthSqrd { get { return x * x + y * y + z * z; } }
        public Vector3d GetNormal() { double l = Length; return l == 0 ? this : this / l; }
        public Vector3d Negate() { return -this; }
        public Vector3d MultiplyBy(double d) { return this * d; }
        public Vector3d DivideBy(double d) { return this / d; }
        public double DotProduct(Vector3d v) { return x * v.x + y * v.y + z * v.z; }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(y * v.z - z * v.y, z * v.x - x * v.z, x * v.y - y * v.x); }
        public Vector3d GetPerpendicularVector()
        {
            Vector3d a = Math.Abs(x) < 1.0 / 64 && Math.Abs(y) < 1.0 / 64 ? YAxis.CrossProduct(this) : ZAxis.CrossProduct(this);
            return a.GetNormal();
        }
        public Vector3d TransformBy(Matrix3d leftSide) { return leftSide.Apply(this); }
        public Vector3d RotateBy(double angle, Vector3d axis) { return Matrix3d.Rotation(angle, axis, Point3d.Origin).Apply(this); }
        public Point3d Convert3dPoint() { return new Point3d(x, y, z); }
        public Vector2d Convert2d(Plane plane) { return new Vector2d(DotProduct(plane.XAxis), DotProduct(plane.YAxis)); }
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
        public bool IsParallelTo(Vector3d v) { return IsParallelTo(v, Tolerance.Global); }
        public bool IsParallelTo(Vector3d v, Tolerance t)
        {
            double l = Length * v.Length; return l == 0 || CrossProduct(v).Length / l <= t.EqualVector;
        }
        public bool IsPerpendicularTo(Vector3d v) { double l = Length * v.Length; return l == 0 || Math.Abs(DotProduct(v)) / l <= Tolerance.Global.EqualVector; }
        public bool IsEqualTo(Vector3d v) { return IsEqualTo(v, Tolerance.Global); }
        public bool IsEqualTo(Vector3d v, Tolerance t) { return (this - v).Length <= t.EqualVector; }
        public bool IsZeroLength() { return Length <= Tolerance.Global.EqualVector; }
        public double[] ToArray() { return new[] { x, y, z }; }
        public static Vector3d operator +(Vector3d a, Vector3d b) { return new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3d operator -(Vector3d a, Vector3d b) { return new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3d operator -(Vector3d v) { return new Vector3d(-v.x, -v.y, -v.z); }
        public static Vector3d operator *(Vector3d v, double d) { return new Vector3d(v.x * d, v.y * d, v.z * d); }
        public static Vector3d operator *(double d, Vector3d v) { return v * d; }
        public static Vector3d operator *(Matrix3d m, Vector3d v) { return m.Apply(v); }
        public static Vector3d operator /(Vector3d v, double d) { return new Vector3d(v.x / d, v.y / d, v.z / d); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.IsEqualTo(b); }
        public static bool operator !=(Vector3d a, Vector3d b) { return !a.IsEqualTo(b); }
        public override bool Equals(object obj) { return obj is Vector3d && IsEqualTo((Vector3d)obj); }
        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() * 31) ^ (z.GetHashCode() * 17); }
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
        public bool IsEqualTo(Scale3d s) { return Math.Abs(x - s.x) < 1e-10 && Math.Abs(y - s.y) < 1e-10 && Math.Abs(z - s.z) < 1e-10; }
        public double[] ToArray() { return new[] { x, y, z }; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", x, y, z); }
    }

    public class Point3dCollection : IList<Point3d>, IList
    {
        readonly List<Point3d> list = new List<Point3d>();
        public Point3dCollection() { }
        public Point3dCollection(Point3d[] points) { list.AddRange(points); }
        public int Count { get { return list.Count; } }
        public Point3d this[int index] { get { return list[index]; } set { list[index] = value; } }
        public int Add(Point3d value) { list.Add(value); return list.Count - 1; }
        public void AddRange(Point3dCollection c) { list.AddRange(c.list); }
        public void Clear() { list.Clear(); }
        public bool Contains(Point3d value) { return list.Contains(value); }
        public int IndexOf(Point3d value) { return list.IndexOf(value); }
        public void Insert(int index, Point3d value) { list.Insert(index, value); }
        public void Remove(Point3d value) { list.Remove(value); }
        public void RemoveAt(int index) { list.RemoveAt(index); }
        public void CopyTo(Point3d[] array, int index) { list.CopyTo(array, index); }
        public IEnumerator<Point3d> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
        void ICollection<Point3d>.Add(Point3d item) { list.Add(item); }
        bool ICollection<Point3d>.Remove(Point3d item) { return list.Remove(item); }
        bool ICollection<Point3d>.IsReadOnly { get { return false; } }
        object IList.this[int index] { get { return list[index]; } set { list[index] = (Point3d)value; } }
        int IList.Add(object value) { return Add((Point3d)value); }
        bool IList.Contains(object value) { return value is Point3d && list.Contains((Point3d)value); }
        int IList.IndexOf(object value) { return value is Point3d ? list.IndexOf((Point3d)value) : -1; }
        void IList.Insert(int index, object value) { list.Insert(index, (Point3d)value); }
        void IList.Remove(object value) { if (value is Point3d) list.Remove((Point3d)value); }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }
}
