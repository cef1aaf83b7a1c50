// Stands in for DotNetARX's polyline helpers (CreatePolyline, Offset): written from how src/ calls them.
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace DotNetARX
{
    public static class PolylineTools
    {
        public static void CreatePolyline(this Polyline pline, Point3dCollection pts)
        {
            for (int i = 0; i < pts.Count; i++)
                pline.AddVertexAt(i, new Point2d(pts[i].X, pts[i].Y), 0, 0, 0);
        }

        //offsets the polyline: positive distances to the same side as GetOffsetCurves
        public static DBObjectCollection Offset(this Polyline pline, double dist)
        {
            return pline.GetOffsetCurves(dist);
        }
    }
}
