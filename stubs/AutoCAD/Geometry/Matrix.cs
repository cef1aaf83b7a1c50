// Stand-in for AutoCAD's Autodesk.AutoCAD.Geometry matrices, coordinate systems and planes.
using System;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Matrix3d
    {
        readonly double[] m;
        public Matrix3d(double[] data) { m = (double[])data.Clone(); }
        /// <summary>
        /// A default Matrix3d acts as the identity in this stub, while AutoCAD's Matrix3d struct
        /// starts with all zero elements.
        /// </summary>
        double[] M { get { return m ?? new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }; } }
        public static Matrix3d Identity { get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); } }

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
        static Matrix3d Basis(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }
        public static Matrix3d PlaneToWorld(Vector3d normal) { return PlaneToWorld(new Plane(Point3d.Origin, normal)); }
        public static Matrix3d PlaneToWorld(Plane plane) { return Basis(plane.PointOnPlane, plane.XAxis, plane.YAxis, plane.Normal); }

        public CoordinateSystem3d CoordinateSystem3d { get { var a = M; return new CoordinateSystem3d(new Vector3d(a[2], a[6], a[10])); } }
    }

    /// <summary>
    /// Only the Z axis is filled in here, whereas AutoCAD's CoordinateSystem3d also gives Origin,
    /// Xaxis and Yaxis.
    /// </summary>
    public struct CoordinateSystem3d
    {
        internal CoordinateSystem3d(Vector3d zAxis) : this() { Zaxis = zAxis; }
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
        public Point3d PointOnPlane { get; private set; }
        public Vector3d Normal { get; private set; }
        internal Vector3d XAxis { get; private set; }
        internal Vector3d YAxis { get; private set; }
    }
}
