/*
 * Looks up what lies at a drawing point through GetEntitiesAtPoint, reading each hit entity's tag
 * and ranking or filtering the hits by tag type, zh value or geometry. GetTypeAtPoint and
 * GetEntityAtPoint apply the same type priority. GetZHAtPoint returns the first non-blank zh.
 * pointthrough_Intersect snaps a point to an axis end, an axis crossing or a polyline vertex. The
 * file also holds standalone commands: CheckReg reports what sortfields returns, two commands
 * print cursor or origin coordinate conversions, and SelectTextInCircle selects text sitting on
 * small circles.
 */
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using DotNetARX;
using ghclog;
using System.Windows.Forms;
using DataTable = System.Data.DataTable;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Data;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// Returns the highest-ranked tag type among entities within tol of the point, or an empty
        /// string. The ranking runs type_wqx, type_kzx, type_ydhx, type_currentbuilding,
        /// type_building_single_out, type_building_single_axis, type_originlocateline,
        /// type_building_axis. Example: a point on both a building axis and a kzx line yields
        /// type_kzx.
        /// </summary>
        public static string GetTypeAtPoint(Point3d p3d, double tol = 0.002)
        {
            string resstr = "";
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor editor = doc.Editor;
            using (DocumentLock dl = doc.LockDocument())
            {
                // The transaction only wraps the tag reads; it is committed without changes.
                Transaction tr = db.TransactionManager.StartTransaction();
                List<Entity> es = GetEntitiesAtPoint(p3d, "ALL", tol);
                List<string> ss = new List<string>();
                if (es != null && es.Count > 0)
                {
                    foreach (Entity en in es)
                    {
                        GHCLENT ghclent = new GHCLENT(en.ObjectId);
                        ghclent.readTag();
                        // Entities with a blank tag type play no part in the ranking.
                        if (!DotNetARX.Tools.IsNullOrWhiteSpace(ghclent.type))
                        {
                            ss.Add(ghclent.type);
                        }
                    }
                }
                if (ss.Count > 0)
                {


                    // The order of these checks is the priority; the first type present wins.
                    if (ss.Contains(GHCLENT.type_wqx))
                    {
                        resstr = GHCLENT.type_wqx;
                    }
                    else if (ss.Contains(GHCLENT.type_kzx))
                    {
                        resstr = GHCLENT.type_kzx;
                    }
                    else if (ss.Contains(GHCLENT.type_ydhx))
                    {
                        resstr = GHCLENT.type_ydhx;
                    }
                    else if (ss.Contains(GHCLENT.type_currentbuilding))
                    {
                        resstr = GHCLENT.type_currentbuilding;
                    }
                    else if (ss.Contains(GHCLENT.type_building_single_out))
                    {
                        resstr = GHCLENT.type_building_single_out;
                    }
                    else if (ss.Contains(GHCLENT.type_building_single_axis))
                    {
                        resstr = GHCLENT.type_building_single_axis;
                    }
                    else if (ss.Contains(GHCLENT.type_originlocateline))
                    {
                        resstr = GHCLENT.type_originlocateline;
                    }
                    else if (ss.Contains(GHCLENT.type_building_axis))
                    {
                        resstr = GHCLENT.type_building_axis;
                    }
                    else
                    {
                        resstr = "";
                    }
                }
                tr.Commit();
            }
            return resstr;
        }
        /// <summary>
        /// Same ranking as GetTypeAtPoint, written as a chain of overwrites: each later type that
        /// is present replaces the earlier pick, so type_wqx ends up highest. Within one type the
        /// first entity in hit order wins. Returns null when no tagged entity is near.
        /// </summary>
        public static GHCLENT GetEntityAtPoint(Point3d p3d, double tol = 0.002)
        {
            GHCLENT ghclent = null;
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (DocumentLock dl = doc.LockDocument())
            {
                Transaction tr = db.TransactionManager.StartTransaction();
                List<Entity> es = GetEntitiesAtPoint(p3d, "ALL", tol);
                List<GHCLENT> gs = new List<GHCLENT>();
                if (es != null && es.Count > 0)
                {
                    foreach (Entity en in es)
                    {
                        GHCLENT ghclent1 = new GHCLENT(en.ObjectId);
                        ghclent1.readTag();
                        // Records the runtime entity class, so callers can tell a Line from a
                        // Polyline without reopening it.
                        ghclent1.classType = en.GetType();
                        if (!DotNetARX.Tools.IsNullOrWhiteSpace(ghclent1.type))
                        {
                            gs.Add(ghclent1);
                        }
                    }
                }
                if (gs.Count > 0)
                {
                    // Checked from lowest to highest priority, so moving these blocks changes
                    // which entity is returned.
                    List<GHCLENT> llss = gs.Where(b => b.type == GHCLENT.type_building_axis).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                    llss = gs.Where(b => b.type == GHCLENT.type_originlocateline).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                    llss = gs.Where(b => b.type == GHCLENT.type_building_single_axis).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                    llss = gs.Where(b => b.type == GHCLENT.type_building_single_out).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                    llss = gs.Where(b => b.type == GHCLENT.type_currentbuilding).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                    llss = gs.Where(b => b.type == GHCLENT.type_ydhx).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                    llss = gs.Where(b => b.type == GHCLENT.type_kzx).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                    llss = gs.Where(b => b.type == GHCLENT.type_wqx).ToList();
                    if (llss.Count > 0)
                    {
                        ghclent = llss.First();
                    }
                }
                tr.Commit();
            }
            return ghclent;
        }
        /// <summary>
        /// Returns zh from the first tagged entity, in hit order, whose zh is non-blank, whatever
        /// its type; empty when none. DrawPoint calls this with tol 0.1.
        /// </summary>
        public static string GetZHAtPoint(Point3d p3d, double tol = 0.002)
        {
            string resstr = "";
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (DocumentLock dl = doc.LockDocument())
            {
                Transaction tr = db.TransactionManager.StartTransaction();
                List<Entity> es = GetEntitiesAtPoint(p3d, "ALL", tol);
                List<GHCLENT> gs = new List<GHCLENT>();
                if (es != null && es.Count > 0)
                {
                    foreach (Entity en in es)
                    {
                        GHCLENT ghclent = new GHCLENT(en.ObjectId);
                        ghclent.readTag();
                        if (!DotNetARX.Tools.IsNullOrWhiteSpace(ghclent.type))
                        {
                            gs.Add(ghclent);
                        }
                    }
                }
                if (gs.Count > 0)
                {
                    List<GHCLENT> llss = gs.Where(b => !DotNetARX.Tools.IsNullOrWhiteSpace(b.zh)).ToList();
                    if (llss.Count > 0)
                    {
                        resstr = llss.First().zh;
                    }
                }
                tr.Commit();
            }
            return resstr;
        }
        /// <summary>
        /// Snaps p3d onto axis geometry and returns the snapped point, or (0,0,0) when nothing
        /// matches.
        /// </summary>
        public static Point3d pointthrough_Intersect(Point3d p3d, double tol = 0.1)
        {
            Document doc = AcApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Point3d pointa = new Point3d();
            using (DocumentLock dl = doc.LockDocument())
            {
                Transaction tr = db.TransactionManager.StartTransaction();
                try
                {
                    // Only lines and polylines are fetched. Exact class tests apply: lines count
                    // only when tagged type_building_axis, and polylines only when tagged
                    // type_building_single_axis.
                    List<Entity> es = GetEntitiesAtPoint(p3d, "L+PL", tol);
                    List<Line> ll = new List<Line>();
                    List<Polyline> pl = new List<Polyline>();
                    if (es != null && es.Count > 0)
                    {
                        foreach (Entity en in es)
                        {
                            GHCLENT gen = new GHCLENT(en.ObjectId);
                            gen.readTag();
                            if (!DotNetARX.Tools.IsNullOrWhiteSpace(gen.type))
                            {
                                if (en.GetType() == typeof(Line) && gen.type == GHCLENT.type_building_axis)
                                {
                                    ll.Add(en as Line);
                                }
                                else if (en.GetType() == typeof(Polyline) && gen.type == GHCLENT.type_building_single_axis)
                                {
                                    pl.Add(en as Polyline);
                                }
                            }
                        }
                    }
                    if (ll.Count > 0)
                    {
                        Line l = ll.First();
                        // The ends of the first line are matched with a fixed 0.002, not with tol.
                        if (l.StartPoint.DistanceTo(p3d) < 0.002)
                        {
                            pointa = l.StartPoint;
                        }
                        else if (l.EndPoint.DistanceTo(p3d) < 0.002)
                        {
                            pointa = l.EndPoint;
                        }
                        else if (ll.Count > 1)
                        {
                            Line2d l2 = new Line2d(l.StartPoint.Convert2d(new Plane()), l.EndPoint.Convert2d(new Plane()));
                            foreach (Line item in ll)
                            {
                                if (!item.Equals(l))
                                {
                                    Line2d l3 = new Line2d(item.StartPoint.Convert2d(new Plane()), item.EndPoint.Convert2d(new Plane()));
                                    Point2d[] p2ds = l2.IntersectWith(l3);
                                    if (p2ds != null && p2ds.Length > 0)
                                    {
                                        pointa = new Point3d(p2ds[0].X, p2ds[0].Y, 0);
                                        break;
                                    }
                                    else
                                    {
                                        if (item.StartPoint.DistanceTo(p3d) < 0.002)
                                        {
                                            pointa = item.StartPoint;
                                            break;
                                        }
                                        else if (item.EndPoint.DistanceTo(p3d) < 0.002)
                                        {
                                            pointa = item.EndPoint;
                                            break;
                                        }
                                    }
                                }

                            }
                            
                        }

                    }
                    // A point within 0.001 of the origin means the lines gave nothing, so polyline
                    // vertices are tried; a real snap at the origin also ends up here.
                    if (pointa.DistanceTo(new Point3d()) < 0.001)
                    {
                        if (pl.Count > 0)
                        {
                            // zuixiaofz holds the smallest vertex distance over all polylines so
                            // far, not per polyline, so a later polyline counts only if it has a
                            // closer vertex. Example: with tol 0.1 and nearest vertices 0.5 and
                            // then 0.05 away, the second polyline's vertex is returned.
                            double zuixiaofz = 1000000;
                            foreach (Polyline item in pl)
                            {
                                Point3d p3dz = new Point3d();
                                for (int i = 0; i < item.NumberOfVertices; i++)
                                {
                                    Point3d p3danow = item.GetPoint3dAt(i);
                                    if (zuixiaofz > p3danow.DistanceTo(p3d))
                                    {
                                        zuixiaofz = p3danow.DistanceTo(p3d);
                                        p3dz = p3danow;
                                        // Stops scanning this polyline once a vertex lies within
                                        // 0.001.
                                        if (zuixiaofz < 0.001)
                                        {
                                            break;
                                        }
                                    }
                                }
                                // tol is applied only here, to polyline vertices.
                                if (zuixiaofz < tol)
                                {
                                    pointa = p3dz;
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // AutoCAD runtime exceptions are dropped, and the point found so far is
                    // returned.
                    ex.ToString();
                }

                tr.Commit();
            }
            return pointa;
        }
        /// <summary>
        /// The Session flag runs the command in application context; it only prints whether
        /// sortfields returned true.
        /// </summary>
        [CommandMethod("CheckReg", CommandFlags.Session)]
        public void setlayers()
        {
            bool zhuceyizhuceweinzhuce = sortfields();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock dl = doc.LockDocument())
            {
                Editor editor = doc.Editor;
                if (zhuceyizhuceweinzhuce)
                {
                    editor.WriteMessage("\n已注册\n");
                }
                else
                {
                    editor.WriteMessage("\n未注册\n");
                }
            }
        }

        [CommandMethod("Hola")]
        public static void MyCommanderIsMyWife() //获取当前鼠标的位置在AutoCAD图形窗口的点击位置
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            // CVPORT gives the number of the current viewport, which the conversion needs.
            int currentViewportNumber = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("CVPORT"));
            // Cursor.Position is in screen pixels; PointToWorld maps it to a world point in that
            // viewport, and the result is printed.
            ed.WriteMessage(EditorExtension.PointToWorld(ed, Cursor.Position, currentViewportNumber).ToString()); // Cursor.Position为当前鼠标位置
        }
        [CommandMethod("Mola")]
        public static void MyCommanderIsMyDaughter()
        {
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            int currentViewportNumber = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Application.GetSystemVariable("CVPORT"));
            // Maps the world origin to screen coordinates in the current viewport and prints them.
            ed.WriteMessage(ed.PointToScreen(new Point3d(0, 0, 0), currentViewportNumber).ToString());
        }
        /// <summary>
        /// Returns true only when ExecCDlgLicenseRegGHCL returns 1; any other value, or any
        /// exception, gives false.
        /// </summary>
        public static bool sortfields()
        {
            int resnum = 0;
            try
            {
                resnum=ExecCDlgLicenseRegGHCL();
            }
            catch(System.Exception ex)
            {
                // The exception text goes to the editor only when a document is open.
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                if (doc != null)
                {
                    Editor editor = doc.Editor;
                    using (DocumentLock dl = doc.LockDocument())
                    {
                        DotNetARX.Tools.WriteMessageWithReturn(editor, ex.ToString());
                    }
                }
                return false;
            }
            if (resnum == 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Selects each single-line text whose insertion point is closer than its height to the
        /// centre of a circle whose radius is smaller than that height.
        /// </summary>
        [CommandMethod("SelectTextInCircle",CommandFlags.Session)]
        public static void SelectTextInCircle()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            List<ObjectId> selectedIds = new List<ObjectId>();
            using (DocumentLock dl = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor editor = doc.Editor;

                Transaction tr = db.TransactionManager.StartTransaction();
                // Every text is tested against every circle, so the work grows with texts times
                // circles.
                List<DBText> texts = db.GetEntsInModelSpace<DBText>().ToList();
                List<Circle> circles = db.GetEntsInModelSpace<Circle>().ToList();
                foreach (DBText item in texts)
                {
                    Point3d p3d = item.Position;
                    double height = item.Height;
                    foreach (Circle circle in circles)
                    {
                        Point3d circenter = circle.Center;
                        double circleradiu = circle.Radius;
                        // Both limits scale with text height. Example: height 3.5 accepts a circle
                        // of radius 2 whose centre is 1 away, but not one of radius 4. The break
                        // adds each text at most once.
                        if (circenter.DistanceTo(p3d) < height && circleradiu < height)
                        {
                            selectedIds.Add(item.ObjectId);
                            break;
                        }
                    }
                }
                editor.WriteMessage("\n共选择" + selectedIds.Count.ToString() + "个圆内文字。");
                // Sets the pickfirst set, so a following command with UsePickSet receives these
                // texts as its preselection.
                editor.SetImpliedSelection(selectedIds.ToArray());
                tr.Commit();
            }

        }
    }
}
