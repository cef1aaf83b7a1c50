using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using garsarex;

namespace ghclog
{
    public static class EditorExtension
    {
        /// <summary>
        /// 屏幕点转为世界坐标：取当前视图中心及远处两点的屏幕位置，按仿射关系反算
        /// </summary>
        public static Point3d PointToWorld(this Editor ed, System.Drawing.Point pt, int viewportNumber)
        {
            Point3d p0, px, py;
            using (ViewTableRecord view = ed.GetCurrentView())
            {
                Matrix3d eyeToWorld = view.WorldToEye().Inverse();
                p0 = new Point3d(view.CenterPoint.X, view.CenterPoint.Y, 0).TransformBy(eyeToWorld);
                px = new Point3d(view.CenterPoint.X + view.Width * 1000, view.CenterPoint.Y, 0).TransformBy(eyeToWorld);
                py = new Point3d(view.CenterPoint.X, view.CenterPoint.Y + view.Height * 1000, 0).TransformBy(eyeToWorld);
            }
            System.Drawing.Point s0 = ed.PointToScreen(p0, viewportNumber);
            System.Drawing.Point sx = ed.PointToScreen(px, viewportNumber);
            System.Drawing.Point sy = ed.PointToScreen(py, viewportNumber);
            double ax = sx.X - s0.X, ay = sx.Y - s0.Y, bx = sy.X - s0.X, by = sy.Y - s0.Y;
            double det = ax * by - ay * bx;
            if (Math.Abs(det) < 1e-12)
                return p0;
            double dx = pt.X - s0.X, dy = pt.Y - s0.Y;
            double u = (dx * by - dy * bx) / det, v = (ax * dy - ay * dx) / det;
            return p0 + (px - p0) * u + (py - p0) * v;
        }
    }
}
