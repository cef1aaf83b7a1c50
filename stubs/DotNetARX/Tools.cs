// Stands in for DotNetARX's Tools, LinqToCAD and ViewTableTools: written from how src/ calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace DotNetARX
{
    public static class Tools
    {
        public static ObjectId GetModelSpaceId(this Database db)
        {
            return SymbolUtilityServices.GetBlockModelSpaceId(db);
        }

        public static ObjectId AddToModelSpace(this Database db, Entity ent)
        {
            return AddToSpace(db, db.GetModelSpaceId(), ent);
        }

        public static ObjectId AddToModelSpace(this Entity ent, Database db)
        {
            return AddToSpace(db, db.GetModelSpaceId(), ent);
        }

        public static ObjectIdCollection AddToModelSpace(this Database db, params Entity[] ents)
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (Entity ent in ents)
                ids.Add(AddToSpace(db, db.GetModelSpaceId(), ent));
            return ids;
        }

        public static ObjectId AddToCurrentSpace(this Database db, Entity ent)
        {
            return AddToSpace(db, db.CurrentSpaceId, ent);
        }

        internal static ObjectId AddToSpace(Database db, ObjectId spaceId, Entity ent)
        {
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)trans.GetObject(spaceId, OpenMode.ForWrite);
                ObjectId id = space.AppendEntity(ent);
                trans.AddNewlyCreatedDBObject(ent, true);
                trans.Commit();
                return id;
            }
        }

        //the centre of the geometric extents
        public static Point3d GetCenter(this Entity ent)
        {
            Extents3d ext = ent.GeometricExtents;
            return new Point3d((ext.MinPoint.X + ext.MaxPoint.X) / 2, (ext.MinPoint.Y + ext.MaxPoint.Y) / 2, (ext.MinPoint.Z + ext.MaxPoint.Z) / 2);
        }

        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsInt(this string s)
        {
            return int.TryParse(s, out int i);
        }

        public static void WriteMessageWithReturn(this Editor ed, object message)
        {
            ed.WriteMessage("\n" + message);
        }

        public static string GetCurrentPath()
        {
            return Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
        }
    }

    public static class LinqToCAD
    {
        public static List<Entity> GetEntsInModelSpace(this Database db)
        {
            return db.GetEntsInModelSpace<Entity>();
        }

        public static List<T> GetEntsInModelSpace<T>(this Database db) where T : Entity
        {
            List<T> ents = new List<T>();
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                BlockTableRecord space = (BlockTableRecord)trans.GetObject(db.GetModelSpaceId(), OpenMode.ForRead);
                foreach (ObjectId id in space)
                    if (trans.GetObject(id, OpenMode.ForRead) is T ent)
                        ents.Add(ent);
                trans.Commit();
            }
            return ents;
        }
    }

    public static class ViewTableTools
    {
        //sets the current view to the window pt1-pt2, keeping the view's aspect ratio
        public static void ZoomWindow(this Editor ed, Point3d pt1, Point3d pt2)
        {
            ViewTableRecord view = ed.GetCurrentView();
            double w = Math.Abs(pt2.X - pt1.X), h = Math.Abs(pt2.Y - pt1.Y);
            if (view.Width > 0 && view.Height > 0)
            {
                double ratio = view.Width / view.Height;
                if (w < h * ratio) w = h * ratio; else h = w / ratio;
            }
            view.CenterPoint = new Point2d((pt1.X + pt2.X) / 2, (pt1.Y + pt2.Y) / 2);
            if (w > 0)
            {
                view.Width = w;
                view.Height = h;
            }
            ed.SetCurrentView(view);
        }
    }
}
