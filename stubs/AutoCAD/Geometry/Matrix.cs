// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry matrices, coordinate systems and planes.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d
    {
        readonly double[] m;
        public Matrix3d(double[] data) { m = (double[])data.Clone(); }
        double[] M { get { return m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; } }
        public double this[int row, int column] { get { return M[row * 4 + column]; } }
        public static Matrix3d Identity { get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); } }
        public bool IsIdentity { get { return IsEqualTo(Identity); } }
        public bool IsEqualTo(Matrix3d b) { var a = M; var c = b.M; for (int i = 0; i < 16; i++) if (Math.Abs(a[i] - c[i]) > 1e-10) return false; return true; }

        internal Point3d Apply(Point3d p)
        {
            var a = M;
            double w = a[12] * p.X + a[13] * p.Y + a[14] * p.Z + a[15]; if (w == 0) w = 1;
            return new Point3d((a[0] * p.X + a[1] * p.Y + a[2] * p.Z + a[3]) / w, (a[4] * p.X + a[5] * p.Y + a[6] * p.Z + a[7]) / w, (a[8] * p.X + a[9] * p.Y + a[10] * p.Z + a[11]) / w);
        }
        internal Vector3d Apply(Vector3d v)
        {
            var a = M;
            return new Vector3d(a[0] * v.X + a[1] * v.Y + a[2] * v.Z, a[4] * v.X + a[5] * v.Y + a[6] * v.Z, a[8] * v.X + a[9] * v.Y + a[10] * v.Z);
        }
        // uniform scale of the transform (length of a transformed unit vector in the plane of the entity)
        internal double ScaleFactor { get { return Apply(Vector3d.XAxis).Length; } }
        internal double Determinant2d { get { var a = M; return a[0] * a[5] - a[1] * a[4]; } }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var x = a.M; var y = b.M; var r = new double[16];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) { double s = 0; for (int k = 0; k < 4; k++) s += x[i * 4 + k] * y[k * 4 + j]; r[i * 4 + j] = s; }
            return new Matrix3d(r);
        }
        public Matrix3d PreMultiplyBy(Matrix3d leftSide) { return leftSide * this; }
        public Matrix3d PostMultiplyBy(Matrix3d rightSide) { return this * rightSide; }

        public Matrix3d Inverse()
        {
            var a = (double[])M.Clone(); var inv = Identity.M;
            for (int c = 0; c < 4; c++)
            {
                int p = c; for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c])) p = r;
                if (Math.Abs(a[p * 4 + c]) < 1e-300) throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.eInvalidInput);
                for (int k = 0; k < 4; k++) { double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t; t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t; }
                double d = a[c * 4 + c];
                for (int k = 0; k < 4; k++) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
                for (int r = 0; r < 4; r++) if (r != c)
                    {
                        double f = a[r * 4 + c]; if (f == 0) continue;
                        for (int k = 0; k < 4; k++) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
                    }
            }
            return new Matrix3d(inv);
        }

        public static Matrix3d Displacement(Vector3d vector)
        {
            return new Matrix3d(new double[] { 1, 0, 0, vector.X, 0, 1, 0, vector.Y, 0, 0, 1, vector.Z, 0, 0, 0, 1 });
        }
        public static Matrix3d Scaling(double scaleAll, Point3d center)
        {
            double s = scaleAll, t = 1 - s;
            return new Matrix3d(new double[] { s, 0, 0, center.X * t, 0, s, 0, center.Y * t, 0, 0, s, center.Z * t, 0, 0, 0, 1 });
        }
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal(); double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            double x = u.X, y = u.Y, z = u.Z;
            var r = new Matrix3d(new double[] {
                t*x*x + c,   t*x*y - s*z, t*x*z + s*y, 0,
                t*x*y + s*z, t*y*y + c,   t*y*z - s*x, 0,
                t*x*z - s*y, t*y*z + s*x, t*z*z + c,   0,
                0, 0, 0, 1 });
            Vector3d cv = center.GetAsVector();
            return Displacement(cv) * r * Displacement(-cv);
        }
        public static Matrix3d Mirroring(Line3d line)
        {
            Vector3d d = line.Direction.GetNormal(); Point3d o = line.PointOnLine;
            Vector3d n = d.CrossProduct(Vector3d.ZAxis).GetNormal();
            return Mirroring(new Plane(o, n));
        }
        public static Matrix3d Mirroring(Plane plane)
        {
            Vector3d n = plane.Normal.GetNormal(); double x = n.X, y = n.Y, z = n.Z;
            var r = new Matrix3d(new double[] { 1 - 2 * x * x, -2 * x * y, -2 * x * z, 0, -2 * x * y, 1 - 2 * y * y, -2 * y * z, 0, -2 * x * z, -2 * y * z, 1 - 2 * z * z, 0, 0, 0, 0, 1 });
            Vector3d cv = plane.PointOnPlane.GetAsVector();
            return Displacement(cv) * r * Displacement(-cv);
        }
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis, Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return Basis(toOrigin, toXAxis, toYAxis, toZAxis) * Basis(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse();
        }
        static Matrix3d Basis(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }
        public static Matrix3d PlaneToWorld(Vector3d normal) { return PlaneToWorld(new Plane(Point3d.Origin, normal)); }
        public static Matrix3d PlaneToWorld(Plane plane) { return Basis(plane.PointOnPlane, plane.XAxis, plane.YAxis, plane.Normal); }
        public static Matrix3d WorldToPlane(Vector3d normal) { return PlaneToWorld(normal).Inverse(); }
        public static Matrix3d WorldToPlane(Plane plane) { return PlaneToWorld(plane).Inverse(); }

        public CoordinateSystem3d CoordinateSystem3d
        {
            get
            {
                var a = M;
                return new CoordinateSystem3d(new Point3d(a[3], a[7], a[11]), new Vector3d(a[0], a[4], a[8]), new Vector3d(a[1], a[5], a[9]), new Vector3d(a[2], a[6], a[10]));
            }
        }
        public Vector3d Translation { get { var a = M; return new Vector3d(a[3], a[7], a[11]); } }
        public double[] ToArray() { return (double[])M.Clone(); }
        public override bool Equals(object obj) { return obj is Matrix3d && IsEqualTo((Matrix3d)obj); }
        public override int GetHashCode() { return 0; }
        public static bool operator ==(Matrix3d a, Matrix3d b) { return a.IsEqualTo(b); }
        public static bool operator !=(Matrix3d a, Matrix3d b) { return !a.IsEqualTo(b); }
    }

    public struct CoordinateSystem3d
    {
        public CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis)
            : this(origin, xAxis, yAxis, xAxis.CrossProduct(yAxis)) { }
        internal CoordinateSystem3d(Point3d origin, Vector3d xAxis, Vector3d yAxis, Vector3d zAxis) : this()
        {
            Origin = origin; Xaxis = xAxis; Yaxis = yAxis; Zaxis = zAxis;
        }
        public Point3d Origin { get; private set; }
        public Vector3d Xaxis { get; private set; }
        public Vector3d Yaxis { get; private set; }
        public Vector3d Zaxis { get; private set; }
    }

    public class Plane : Entity3d
    {
        public Plane() : this(Point3d.Origin, Vector3d.ZAxis) { }
        public Plane(Point3d origin, Vector3d normal)
        {
            PointOnPlane = origin; Normal = normal.GetNormal();
            XAxis = Normal.GetPerpendicularVector(); YAxis = Normal.CrossProduct(XAxis).GetNormal();
        }
        public Plane(Point3d origin, Vector3d uAxis, Vector3d vAxis)
        {
            PointOnPlane = origin; XAxis = uAxis.GetNormal(); Normal = uAxis.CrossProduct(vAxis).GetNormal(); YAxis = Normal.CrossProduct(XAxis);
        }
        public Point3d PointOnPlane { get; private set; }
        public Vector3d Normal { get; private set; }
        internal Vector3d XAxis { get; private set; }
        internal Vector3d YAxis { get; private set; }
        public CoordinateSystem3d GetCoordinateSystem() { return new CoordinateSystem3d(PointOnPlane, XAxis, YAxis, Normal); }
        public double DistanceTo(Point3d point) { return Math.Abs((point - PointOnPlane).DotProduct(Normal)); }
        public override bool IsOn(Point3d point, Tolerance tolerance) { return DistanceTo(point) <= tolerance.EqualPoint; }
        public override Entity3d TransformBy(Matrix3d transform)
        {
            var o = PointOnPlane.TransformBy(transform);
            var x = XAxis.TransformBy(transform); var y = YAxis.TransformBy(transform);
            PointOnPlane = o; Normal = x.CrossProduct(y).GetNormal(); XAxis = x.GetNormal(); YAxis = Normal.CrossProduct(XAxis);
            return this;
        }
    }
}
