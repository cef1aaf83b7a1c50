/*
 * Links aligned dimensions in model space to the buildings their end points sit on, and records
 * that link in each dimension's tag. Both commands first require extracted building names with no
 * duplicate text. They then sort the shared ZHTreeView.bds list by area, so smaller outlines are
 * tested first. createDIMbak checks every aligned dimension in the drawing with a 0.55 tolerance.
 * createDIM instead rebuilds each building outline, offsets it outward and fence-selects only the
 * dimensions crossing that ring, using a far tighter tolerance; getFencePoints supplies the
 * cleaned point lists for both the rebuilt outline and the fence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Runtime;
using DotNetARX;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// Unlike createDIM, this variant calls createBuilding when no buildings exist, and it
        /// classifies every aligned dimension in model space rather than only those near a
        /// building.
        /// </summary>
        [CommandMethod("CreateDIMbak", CommandFlags.Modal)]
        public void createDIMbak()
        {
            ensureZHInited();
            if (ZHTreeView.zhs.Count == 0)
            {
                Application.ShowAlertDialog("请先提取幢号。");
                return;
            }
            //重名检测
            HashSet<string> s = new HashSet<string>();
            foreach (GHCLENT zhent in ZHTreeView.zhs)
            {
                s.Add(zhent.text);
            }
            if (s.Count < ZHTreeView.zhs.Count)
            {
                Application.ShowAlertDialog("幢名文字列表中存在重复的幢名，请先确保幢名无重复"); return;
            }
            if (ZHTreeView.bds.Count == 0)
            {
                createBuilding();
            }
            if (ZHTreeView.bds.Count == 0)
            {
                int n = ZHTreeView.pobds.Count;
            }
            List<GHCLENT> bds = ZHTreeView.bds;
            // bds refers to the same list as ZHTreeView.bds, so this sort reorders the shared
            // list. With ascending area, an end point on two nested outlines keeps the smaller
            // building's name, because once dim1 or dim2 is filled, later matches are ignored.
            bds.Sort(delegate (GHCLENT x, GHCLENT y) { return x.area.CompareTo(y.area); });

            Document doc = Application.DocumentManager.MdiActiveDocument;

            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction trans = db.TransactionManager.StartTransaction();
                int num = 0;
                List<Entity> ents = LinqToCAD.GetEntsInModelSpace(db);
                if (ents != null)
                {
                    foreach (Entity ent in ents)
                    {
                        // This is an exact type test, so classes derived from AlignedDimension are
                        // skipped.
                        if (ent.GetType() != typeof(AlignedDimension)) { continue; };
                        AlignedDimension adim = ent as AlignedDimension;
                        GHCLENT dimghc = new GHCLENT(adim.ObjectId);
                        dimghc.readEntity();
                        foreach (GHCLENT bd in bds)
                        {
                            // An end point counts as on the outline within 0.55 drawing units.
                            if ((dimghc.dim1 == "") && bd.pointOnBuilding(dimghc.point1, 0.55)) { dimghc.dim1 = bd.zh; }
                            if ((dimghc.dim2 == "") && bd.pointOnBuilding(dimghc.point2, 0.55)) { dimghc.dim2 = bd.zh; }

                        }
                        if (dimghc.dim1 != "" || dimghc.dim2 != "")
                        {
                            dimghc.setType(GHCLENT.type_dim);
                            dimghc.dimpos = "";
                            // dimout codes: 1 means only the first end is on a building, 2 only
                            // the second, and 3 two different buildings. 4 means both ends are on
                            // the same building; that case skips tagging and counting, so such a
                            // dimension is left untouched.
                            if (dimghc.dim1 != dimghc.dim2 && dimghc.dim1 != "" && dimghc.dim2 != "") { dimghc.dimout = 3; }
                            else if (dimghc.dim1 == "") { dimghc.dimout = 2; }
                            else if (dimghc.dim2 == "") { dimghc.dimout = 1; }
                            else if (dimghc.dim1 == dimghc.dim2) { dimghc.dimout = 4; continue; }
                            else { dimghc.dimout = 0; }

                            dimghc.writeTag();
                            if (!(dimghc.dimpos.IsNullOrWhiteSpace()))
                            {
                                if (!adim.IsWriteEnabled) adim.UpgradeOpen();
                                adim.Suffix = dimghc.dimpos;
                                // A position of 轴 shows as no suffix; any other dimpos text is
                                // shown after the measurement.
                                if (adim.Suffix == "轴") { adim.Suffix = ""; }
                                adim.DowngradeOpen();
                            }
                            num++;
                        }

                    }
                }
                trans.Commit();
                ed.WriteMessage("\n共取" + num + "个四至间距");
                // refreshDIM and showZH run after the commit, so they see the newly written tags.
                refreshDIM();
                showZH();
            }
        }

        /// <summary>
        /// Requires buildings from the earlier steps and, unlike createDIMbak, never builds them
        /// itself.
        /// </summary>
        [CommandMethod("CreateDIM", CommandFlags.Modal)]
        public void createDIM()
        {
            ensureZHInited();
            refreshDIM();
            if (ZHTreeView.zhs.Count == 0)
            {
                Application.ShowAlertDialog("请先提取幢号。");
                return;
            }
            //重名检测
            HashSet<string> s = new HashSet<string>();
            foreach (GHCLENT zhent in ZHTreeView.zhs)
            {
                s.Add(zhent.text);
            }
            if (s.Count < ZHTreeView.zhs.Count)
            {
                Application.ShowAlertDialog("幢名文字列表中存在重复的幢名，请先确保幢名无重复"); return;
            }
            if (ZHTreeView.bds.Count == 0)
            {
                Application.ShowAlertDialog("未提取单体。请确保完成前面步骤再执行本功能。");
                return;
            }

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            // Editor.SelectFence only picks objects shown in the current view, so zooming to the
            // drawing extents first keeps off-screen dimensions from being missed.
            ed.ZoomWindow(db.Extmin, db.Extmax);
            List<GHCLENT> bds = ZHTreeView.bds;
            bds.Sort(delegate (GHCLENT x, GHCLENT y) { return x.area.CompareTo(y.area); });
            int num = 0;
            using (doc.LockDocument())
            {
                Transaction trans = db.TransactionManager.StartTransaction();
                int n = 0;
                // The meter runs from 0 to the building count and is stepped once per building,
                // including buildings skipped below.
                Utils.SetApplicationStatusBarProgressMeter("生成标注", 0, ZHTreeView.bds.Count());

                foreach (GHCLENT bd in ZHTreeView.bds)
                {
                    Utils.SetApplicationStatusBarProgressMeter(n++);
                    Polyline pl = (bd.objId.GetObject(OpenMode.ForRead)) as Polyline;
                    if (pl == null) { continue; }

                    // With is95closed false, the rebuilt outline gets only the cleaned vertices
                    // and arc midpoints, with no extra closing point, before it is closed.
                    Point3dList pnts = getFencePoints(pl, false);
                    Polyline polybd = new Polyline();
                    int i = 0;
                    foreach (Point3d pnt in pnts)
                    {
                        // Arc midpoints become vertices with bulge 0, so each curved side is
                        // approximated by two chords.
                        polybd.AddVertexAt(i, pnt.Convert2d(new Plane()), 0, 0, 0);
                        i++;
                    }
                    polybd.Closed = true;
                    Polyline polybdx = polybd;
                    // Which side a given offset sign lands on depends on vertex order, so both
                    // +0.65 and -0.65 are tried. The first curve larger than the rebuilt outline,
                    // which is the outward ring, is kept in polybdx. If none is larger, polybdx
                    // stays the unoffset outline.
                    DBObjectCollection insideholes = polybd.Offset(0.65);
                    DBObjectCollection outsideholes = polybd.Offset(-0.65);
                    foreach (Entity ent in insideholes)
                    {
                        Polyline bdpl = (ent as Polyline);
                        if (bdpl != null)
                        {
                            if (bdpl.Area> polybd.Area)
                            {
                                polybdx = bdpl;
                                break;
                            }
                            else
                            {
                                foreach (Entity enty in outsideholes)
                                {
                                    Polyline bdply = (enty as Polyline);
                                    if (bdply != null)
                                    {
                                        if (bdply.Area > polybdx.Area)
                                        {
                                            polybdx = bdply;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Outlines with fewer than four vertices produce no fence and are skipped.
                    if (polybdx.NumberOfVertices >= 4)
                    {
                        Point3dList p95all = new Point3dList();
                        // With is95closed true, the last fence point lies 95% of the way from the
                        // final vertex back to the first. For example, final (10,0) and first
                        // (0,0) give (0.5,0), so the fence nearly closes without returning to its
                        // start.
                        p95all = getFencePoints(polybdx);
                        PromptSelectionResult per = ed.SelectFence(p95all);

                        List<Entity> entsa = new List<Entity>();
                        if (per.Status == PromptStatus.OK)
                        {
                            foreach (ObjectId oi in per.Value.GetObjectIds())
                                {
                                    AlignedDimension pldim = (oi.GetObject(OpenMode.ForRead)) as AlignedDimension;
                                    if (pldim == null) {continue; }
                                entsa.Add(pldim);
                                }
                            if (entsa != null)
                            {
                                foreach (Entity entx in entsa)
                                {
                                    if (entx.GetType() != typeof(AlignedDimension)) { continue; }
                                    AlignedDimension pldim = (entx as AlignedDimension);
                                    GHCLENT dimghc = new GHCLENT(pldim.ObjectId);
                                    // readTag runs before the end-point checks, so a dim1 or dim2
                                    // already stored in the tag is kept and only empty ends are
                                    // matched.
                                    dimghc.readTag();
                                    dimghc.readEntity();
                                    foreach (GHCLENT ds in bds)
                                    {
                                        // A tolerance of 0.00055 is a thousand times tighter than
                                        // createDIMbak's 0.55, so end points must lie almost
                                        // exactly on an outline.
                                        if ((dimghc.dim1 == "") && ds.pointOnBuilding(dimghc.point1, 0.00055)) { dimghc.dim1 = ds.zh; }
                                        if ((dimghc.dim2 == "") && ds.pointOnBuilding(dimghc.point2, 0.00055)) { dimghc.dim2 = ds.zh; }
                                    }
                                    dimghc.setType(GHCLENT.type_dim);
                                    dimghc.dimout = 0;

                                    // The five tests are mutually exclusive, so exactly one code
                                    // applies: 0 for no end matched, 1 first only, 2 second only,
                                    // 3 two different buildings, 4 the same building.
                                    if (dimghc.dim1 == "" && dimghc.dim2 == "") { dimghc.dimout = 0; }
                                    if (dimghc.dim1 != "" && dimghc.dim2 == "") { dimghc.dimout = 1; }
                                    if (dimghc.dim1 == "" && dimghc.dim2 != "") { dimghc.dimout = 2; }
                                    if (dimghc.dim1 != "" && dimghc.dim2 != "" && dimghc.dim1 != dimghc.dim2) { dimghc.dimout = 3; }
                                    if (dimghc.dim1 != "" && dimghc.dim2 != "" && dimghc.dim1 == dimghc.dim2) { dimghc.dimout = 4; }
                                    // A dimension with both ends on one building keeps code 4, but
                                    // its type is cleared, so it is not marked as a spacing
                                    // dimension.
                                    if (dimghc.dim1 != "" && dimghc.dim1 == dimghc.dim2) { dimghc.type = ""; }

                                    dimghc.writeTag();
                                    if (!(dimghc.dimpos.IsNullOrWhiteSpace()))
                                    {
                                        if (!pldim.IsWriteEnabled) pldim.UpgradeOpen();
                                        pldim.Suffix = dimghc.dimpos;
                                        if (pldim.Suffix == "轴") { pldim.Suffix = ""; }
                                        pldim.DowngradeOpen();
                                    }
                                    // A dimension crossed by the fences of several buildings is
                                    // processed and counted once per fence.
                                    num++;
                                }
                            }
                        }
                    }
                }
                Utils.RestoreApplicationStatusBar();

                trans.Commit();
                ed.WriteMessage("\n共选出" + num + "个幢相关间距标注。");
            }
            showZH();


        }


        /// <summary>
        /// Returns the polyline's vertices with near-duplicates and fold-back spikes removed, plus
        /// the midpoint of each arc segment, inserted before that segment's end vertex. A closing
        /// vertex within 0.01 of the start is dropped first. When is95closed is true, one extra
        /// point is appended 95% of the way from the last kept vertex back to the first.
        /// </summary>
        public static Point3dList getFencePoints(Polyline pl, bool is95closed = true)
        {
            Point3dList bdpnts = new Point3dList();
            int num = pl.NumberOfVertices;
            if (pl.GetPoint3dAt(0).DistanceTo(pl.GetPoint3dAt(num - 1)) < 0.01) { num--; }
            Point3d oldpt3 = pl.GetPoint3dAt(0);
            for (int i = 0; i < num; i++)
            {
                if (i == 0) { bdpnts.Add(pl.GetPoint3dAt(i)); continue; }
                // A vertex within 0.1 of the last kept vertex is dropped; the start vertex is
                // always kept.
                if (oldpt3.DistanceTo(pl.GetPoint3dAt(i)) < 0.1) { continue; }
                var v1 = pl.GetPoint3dAt(i).Convert2d(new Plane()) - pl.GetPoint3dAt(i - 1).Convert2d(new Plane());
                Vector2d v2 = new Vector2d();
                if (i < (num - 1)) { v2 = pl.GetPoint3dAt(i).Convert2d(new Plane()) - pl.GetPoint3dAt(i + 1).Convert2d(new Plane()); }
                if (i == num - 1) { v2 = pl.GetPoint3dAt(i).Convert2d(new Plane()) - pl.GetPoint3dAt(0).Convert2d(new Plane()); }
                // v1 points into the vertex and v2 points in from the next one, so an angle near
                // zero means the outline doubles back. Example: (0,0), (5,0), (2,0) give v1 (5,0)
                // and v2 (3,0), angle 0, so (5,0) is dropped. Straight-through collinear points
                // give an angle of π and are kept.
                if (v1.GetAngleTo(v2) < 0.001) { continue; }
                Point3d pt1 = pl.GetPoint3dAt(i - 1);
                Point3d pt3 = pl.GetPoint3dAt(i);
                // This is the bulge of the segment from i-1 to i. The closing segment from the
                // last vertex to the first is never examined, so an arc there adds no midpoint.
                double bulge = pl.GetBulgeAt(i - 1);
                if (bulge != 0)
                {
                    double x1 = pt1.X;
                    double y1 = pt1.Y;
                    double x3 = pt3.X;
                    double y3 = pt3.Y;
                    // The centre is the chord midpoint shifted by dist/2 times the chord's
                    // perpendicular. Example: (0,0) to (2,0) with bulge 1 gives dist 0, centre
                    // (1,0), radius 1, direction (0,-1) and arc midpoint (1,-1).
                    double dist = (1.0 / bulge - bulge) / 2.0;
                    double x2 = 0.5 * (x1 + x3 - dist * (y3 - y1));
                    double y2 = 0.5 * (y1 + y3 + dist * (x3 - x1));
                    //从圆心沿弦的法向（凸出一侧）做一条线，与圆弧的交点即弧中点
                    Point3d pt2 = new Point3d(x2, y2, 0);
                    Point2d mid = new Point2d((x1 + x3) / 2.0, (y1 + y3) / 2.0);
                    Point2d center = new Point2d(x2, y2);
                    Vector2d vector = new Vector2d(y3 - y1, x1 - x3) * bulge;
                    Vector2d norm = vector.GetNormal();
                    double r2 = pt2.DistanceTo(pt1);
                    Point2d bulgept = center + norm * r2;
                    Point3d bulgept0=new Point3d(bulgept.X, bulgept.Y, 0);
                    bdpnts.Add(bulgept0);

                }
                bdpnts.Add(pl.GetPoint3dAt(i));
                if (i == num - 1&is95closed)
                {
                    Point2d bulgept = pl.GetPoint3dAt(i).Convert2d(new Plane()) - v2 * 0.95;
                    bdpnts.Add(new Point3d(bulgept.X, bulgept.Y, 0));
                }


                oldpt3 = pl.GetPoint3dAt(i);
            }


            return bdpnts;
        }

    }
}
