/*
 * Maps a screen pixel to world coordinates in the current view. It projects the view centre and a
 * far point to its right onto the screen, then derives drawing units per pixel from the two screen
 * positions.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using garsarex;

namespace ghclog
{
    public static class EditorExtension
    {
        /// <summary>
        /// 屏幕点转为世界坐标：屏幕与当前视图（DCS）同向，由视图中心及其右侧远处一点的屏幕位置得出每像素的图形单位
        /// </summary>
        public static Point3d PointToWorld(this Editor ed, System.Drawing.Point pt, int viewportNumber)
        {
            using (ViewTableRecord view = ed.GetCurrentView())
            {
                Matrix3d eyeToWorld = view.WorldToEye().Inverse();
                Point2d c = view.CenterPoint;
                System.Drawing.Point s0 = ed.PointToScreen(new Point3d(c.X, c.Y, 0).TransformBy(eyeToWorld), viewportNumber);
                System.Drawing.Point s1 = ed.PointToScreen(new Point3d(c.X + view.Width * 1000, c.Y, 0).TransformBy(eyeToWorld), viewportNumber);
                // Example: a view 100 units wide samples a point 100000 units to the right; if
                // that point lands 50000 pixels to the right, unit is 2 drawing units per pixel.
                double unit = view.Width * 1000 / (s1.X - s0.X);
                // Screen Y grows downward, so the pixel offset is subtracted; the point is built
                // in eye coordinates and then mapped back to world.
                return new Point3d(c.X + (pt.X - s0.X) * unit, c.Y - (pt.Y - s0.Y) * unit, 0).TransformBy(eyeToWorld);
            }
        }
    }
}
