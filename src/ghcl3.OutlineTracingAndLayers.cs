/*
 * Traces an outline polyline by walking from line to line through repeated fence selections in the
 * active drawing, and gathers model-space entities by layer-name fragments to erase, select or
 * copy them. TraceOutline seeds the walk from a given edge or from the leftmost line, probes each
 * reached corner with a small rotated C-shaped fence, takes the next corner from the shortest line
 * hit, and stops on returning to the start, on a revisited point or when nothing is found.
 * LayerEntsTo matches layer names case-insensitively against fragments and applies one mode, and
 * the three commands call it with fixed fragment lists. IsNeedBlockReference applies the same
 * fragment matching to a block reference and, for larger blocks, to its exploded parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms; //Application.StartupPath

using System.Text.RegularExpressions;

using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcDb = Autodesk.AutoCAD.DatabaseServices;
using AcDbApp = Autodesk.AutoCAD.ApplicationServices.Application;
using AcGe = Autodesk.AutoCAD.Geometry;
using AcRx = Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using CadApplication = Autodesk.AutoCAD.ApplicationServices.Application;

using DotNetARX;

namespace garsarex
{
    /// <summary>
    /// 规划垂线
    /// </summary> 
    public partial class ghcl3
    {
        /// <summary>
        /// Returns a Polyline not yet in the database, which the caller must add; its vertices run
        /// from the seed edge's start through each corner found. startLine's direction sets the
        /// first step, since the walk continues from its EndPoint; with startLine null the leftmost
        /// line in lines seeds the walk, run from its lower end upward. Later corners come from
        /// fence selections of LINE entities in the drawing, whatever their layer.
        /// </summary>
        public static Polyline TraceOutline(List<Line> lines, Line startLine = null)
        {
            //用acdoc.database参与数据库操作和位置描述等
            Document acDoc = AcApp.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;
            //用acdoc.editor参与进行图形界面交互操作或提示
            try
            {
                // linesnum counts the vertices in pline and doubles as the index where the next
                // vertex is inserted; it starts at 2 after the seed edge.
                int linesnum;
                Polyline pline = new Polyline();
                using (Transaction acTrans = acDoc.TransactionManager.StartTransaction())
                {
                    try
                    {
                        Point2d pnext;
                        // A C-shaped probe: three sides of a 20 by 20 square around the origin,
                        // open between y = -5 and y = 5 on the +X side. Once +X is turned to point
                        // back along the edge just walked, that edge passes through the gap,
                        // vertices 0 to 2 lie left of the travel direction, 2 to 3 straight ahead
                        // and 3 to 5 to the right.
                        Polyline lrrpoly = new Polyline();
                        lrrpoly.AddVertexAt(0, new Point2d(10, -5), 0, 0, 0);
                        lrrpoly.AddVertexAt(1, new Point2d(10, -10), 0, 0, 0);
                        lrrpoly.AddVertexAt(2, new Point2d(-10, -10), 0, 0, 0);
                        lrrpoly.AddVertexAt(3, new Point2d(-10, 10), 0, 0, 0);
                        lrrpoly.AddVertexAt(4, new Point2d(10, 10), 0, 0, 0);
                        lrrpoly.AddVertexAt(5, new Point2d(10, 5), 0, 0, 0);
                        // StartPoint.X + EndPoint.X is twice the midpoint X, so this finds the
                        // line with the leftmost midpoint; it runs even when startLine is given,
                        // and an empty lines list makes Min throw InvalidOperationException, which
                        // neither catch below handles.
                        double minx = lines.Min(t => t.StartPoint.X + t.EndPoint.X);

                        Line outline = lines.Find(t => t.StartPoint.X + t.EndPoint.X == minx);

                        if (outline == null)
                        {
                            return null;
                        }
                        Point2d pp1 = new Point2d(outline.StartPoint.X, outline.StartPoint.Y);
                        Point2d pp2 = new Point2d(outline.EndPoint.X, outline.EndPoint.Y);
                        Point2d yp1 = default(Point2d);
                        Point2d yp2 = default(Point2d);
                        // Orders the seed so yp1 is its lower end and pp2 its upper end: for
                        // (5,800)-(5,0), yp1 = (5,0) and pp2 = (5,800).
                        if (pp2.Y >= pp1.Y)
                        {
                            yp1 = pp1;
                        }
                        else
                        {
                            yp1 = pp2;
                            pp2 = pp1;
                        }
                        // pp1 is the corner being probed and ppx the start point the walk has to
                        // come back to.
                        pp1 = pp2;
                        Point2d ppx = yp1;

                        // A given startLine replaces the seed as it is, so its direction decides
                        // which way the walk goes.
                        if (startLine != null)
                        {
                            yp1 = new Point2d(startLine.StartPoint.X, startLine.StartPoint.Y);
                            pp2 = new Point2d(startLine.EndPoint.X, startLine.EndPoint.Y);
                            ppx = yp1;
                            pp1 = pp2;
                        }

                        pnext = default(Point2d);

                        pline.AddVertexAt(0, yp1, 0, 0, 0);
                        pline.AddVertexAt(1, pp2, 0, 0, 0);
                        List<Point2d> visitedPoints = new List<Point2d>();
                        visitedPoints.Add(yp1);
                        visitedPoints.Add(pp2);
                        Vector2d sssba = default(Vector2d);
                        linesnum = 2;

                        // The walk ends once the last corner added (pnext) is within 1 unit of the
                        // start ppx, or when 2000 vertices are reached.
                        while (ppx.GetDistanceTo(pnext) > 1 && linesnum < 2000)
                        {
                            //坐标系
                            Vector2d bn90 = pp2.GetVectorTo(yp1);
                            // bn90 points back along the current edge, from its end pp2 to its
                            // start yp1; its angle turns the probe so its +X faces backwards.
                            double ang = bn90.Angle;
                            Point3dList pts_Select = new Point3dList();

                            Point3d p10 = new Point3d(pp1.X, pp1.Y, 0);
                            Point3d b0 = new Point3d();
                            // The probe is rotated about the origin first and only then moved by
                            // b10 onto pp1; in the other order the rotation would swing it away
                            // from the corner.
                            Vector3d b10 = b0.GetVectorTo(p10);

                            Matrix3d m3d = acDocEd.CurrentUserCoordinateSystem;
                            CoordinateSystem3d cs3d = m3d.CoordinateSystem3d;

                            // Cloning keeps lrrpoly unrotated and unmoved for the next pass.
                            Polyline lrrpoly1 = lrrpoly.Clone() as Polyline;
                            lrrpoly1.TransformBy(Matrix3d.Rotation(ang, cs3d.Zaxis, b0));
                            lrrpoly1.TransformBy(Matrix3d.Displacement(b10));

                            SelectionFilter lineFilter = new SelectionFilter(new TypedValueList { { (int)DxfCode.Start, "LINE" } });

                            for (int ilrr = 0; ilrr < 3; ilrr++)
                            {
                                Point3d ppp3 = lrrpoly1.GetPoint3dAt(ilrr);
                                pts_Select.Add(ppp3);
                            }

                            // The left side is tried first; only when it crosses nothing is the
                            // side straight ahead tried, then the right side, so a left turn wins
                            // over going straight and going straight over a right turn.
                            PromptSelectionResult psr45 = acDocEd.SelectFence(pts_Select, lineFilter);
                            if (psr45.Status != PromptStatus.OK)
                            {
                                pts_Select.Clear();

                                Point3d ppp3 = lrrpoly1.GetPoint3dAt(2);
                                pts_Select.Add(ppp3);
                                ppp3 = lrrpoly1.GetPoint3dAt(3);
                                pts_Select.Add(ppp3);
                                psr45 = acDocEd.SelectFence(pts_Select, lineFilter);
                                if (psr45.Status != PromptStatus.OK)
                                {
                                    pts_Select.Clear();

                                    ppp3 = lrrpoly1.GetPoint3dAt(3);
                                    pts_Select.Add(ppp3);
                                    ppp3 = lrrpoly1.GetPoint3dAt(4);
                                    pts_Select.Add(ppp3);
                                    ppp3 = lrrpoly1.GetPoint3dAt(5);
                                    pts_Select.Add(ppp3);
                                    psr45 = acDocEd.SelectFence(pts_Select, lineFilter);
                                }
                            }


                            // (0,0) means no next corner was found; if it is still (0,0) after the
                            // search the walk stops, so a real corner at the origin also ends the
                            // trace.
                            Point2d yppd = new Point2d(0, 0);

                            if (psr45.Status == PromptStatus.OK)
                            {
                                List<Line> hitLines = new List<Line>();
                                foreach (ObjectId objId in psr45.Value.GetObjectIds())
                                {
                                    Line hitLine = acTrans.GetObject(objId, OpenMode.ForRead) as Line;

                                    hitLines.Add(hitLine);
                                }
                                Line lmin = new Line();
                                if (hitLines.Count > 0)
                                {
                                    // Of the lines the probe crossed the shortest is used; on
                                    // equal lengths Find returns the first in selection order.
                                    double min1 = hitLines.Min(t => t.Length);

                                    lmin = hitLines.Find(p => p.Length == min1);

                                    Point2d pox1 = new Point2d(lmin.StartPoint.X, lmin.StartPoint.Y);
                                    Point2d pox2 = new Point2d(lmin.EndPoint.X, lmin.EndPoint.Y);
                                    Point2d yppd2 = default(Point2d);

                                    // An endpoint more than 40 units from the probed corner is the
                                    // far end; if only one end qualifies it is taken, and if
                                    // neither does yppd2 stays (0,0).
                                    if (pp1.GetDistanceTo(pox1) > 40)
                                    {
                                        yppd2 = pox1;
                                    }
                                    if (pp1.GetDistanceTo(pox2) > 40)
                                    {
                                        yppd2 = pox2;
                                    }

                                    Vector2d sssba10 = pp1.GetVectorTo(pox1);
                                    Vector2d sssba20 = pp1.GetVectorTo(pox2);
                                    // When both ends are over 40 away the line runs past the
                                    // corner, so the end with the smaller clockwise angle from the
                                    // back direction bn90, normalised to 0..2π, wins. Travelling
                                    // east (back angle π), an end to the north gives π − π/2 = π/2
                                    // and one to the south π − 3π/2 + 2π = 3π/2, so the left turn
                                    // north is taken.
                                    if (pp1.GetDistanceTo(pox1) > 40 && pp1.GetDistanceTo(pox2) > 40)
                                    {
                                        double aa1 = bn90.Angle - sssba10.Angle;
                                        double aa2 = bn90.Angle - sssba20.Angle;
                                        aa1 = aa1 < 0 ? aa1 + 2 * Math.PI : aa1;
                                        aa2 = aa2 < 0 ? aa2 + 2 * Math.PI : aa2;

                                        if (aa1 < aa2)
                                        {
                                            yppd2 = pox1;
                                        }
                                        else
                                        {
                                            yppd2 = pox2;
                                        }
                                        // An angle under 0.005 rad means that end lies straight
                                        // back along the edge just walked, so the other end is
                                        // taken.
                                        if (aa1 < 0.005)
                                        {
                                            yppd2 = pox2;
                                        }
                                        if (aa2 < 0.005)
                                        {
                                            yppd2 = pox1;
                                        }
                                    }

                                    // The candidate step is checked for crossing lines with a
                                    // fence along it, turned by 0.001 rad, from 1/20 to 1/1.05 of
                                    // its length; a 2100-unit step is probed from 105 to 2000
                                    // units out, so neither endpoint is touched.
                                    sssba = pp1.GetVectorTo(yppd2);
                                    Vector2d sssba1 = sssba.RotateBy(0.001);
                                    Vector2d sssba3X = sssba1.DivideBy(20);
                                    Vector2d sssba2 = sssba1.DivideBy(1.05);

                                    Point2d pnext1 = pp1 + sssba3X;
                                    Point2d pnext2 = pp1 + sssba2;
                                    Point3dList pts_Select2 = new Point3dList();
                                    pts_Select2.Add(new Point3d(pnext1.X, pnext1.Y, 0));
                                    pts_Select2.Add(new Point3d(pnext2.X, pnext2.Y, 0));

                                    PromptSelectionResult psr46 = acDocEd.SelectFence(pts_Select2, lineFilter);

                                    // When a line crosses the step, the first one selected is
                                    // intersected with lmin, extending the crossing line
                                    // (Intersect.ExtendThis), and the first intersection point, if
                                    // any, becomes the candidate corner.
                                    if (psr46.Status == PromptStatus.OK)
                                    {
                                        Line crossLine = new Line();

                                        foreach (ObjectId objId in psr46.Value.GetObjectIds())
                                        {
                                            crossLine = acTrans.GetObject(objId, OpenMode.ForRead) as Line;
                                            break;
                                        }

                                        Point3dCollection p3ds = new Point3dCollection();
                                        IntPtr intptr = new IntPtr();
                                        crossLine.IntersectWith(lmin, Intersect.ExtendThis, new Plane(), p3ds, intptr, intptr);
                                        if (p3ds.Count > 0)
                                        {
                                            double x1 = p3ds[0].X;
                                            double y1 = p3ds[0].Y;
                                            yppd2 = new Point2d(x1, y1);
                                        }
                                    }
                                    yppd = yppd2;

                                    #region 下面是如果，下一点距离上一点的距离=300上下的话，就要看那边有没有线，

                                    // sssba is now the edge just walked (yp1 to pp2) and sssbaqq
                                    // that edge turned 90° counterclockwise, to its left. The
                                    // block applies when that edge is between 190 and 310 long and
                                    // the next step runs the same way as the vector from yp1 back
                                    // to the vertex before it (yp2), so the walk turns back
                                    // parallel to the previous edge.
                                    sssba = yp1.GetVectorTo(pp2);
                                    Vector2d sssbaqq = sssba.RotateBy(90 / 180.0 * Math.PI);

                                    if (sssba.Length > 300 - 110 && sssba.Length < 300 + 10)
                                    {

                                        Vector2d ibe = yp1.GetVectorTo(yp2);
                                        Vector2d ibe1 = pp1.GetVectorTo(yppd);

                                        if (ibe.GetAngleTo(ibe1) < 0.0001)
                                        {
                                            // cc1 sits 1/20 of the edge along it from yp1 and 1/20
                                            // to its left, and cc2 lies 12.5 edge lengths further
                                            // left; for a 300-unit edge cc1 is 15 along and 15 out
                                            // and the fence reaches 3750 units beyond it.
                                            Point2d cc1 = yp1 + sssba.DivideBy(20) + sssbaqq.DivideBy(20);
                                            Point2d cc2 = cc1 + sssbaqq.DivideBy(0.08);

                                            Point3d c1 = new Point3d(cc1.X, cc1.Y, 0);
                                            Point3d c2 = new Point3d(cc2.X, cc2.Y, 0);
                                            Point3dList pts_Select1 = new Point3dList();
                                            pts_Select1.Add(c1);
                                            pts_Select1.Add(c2);

                                            PromptSelectionResult psr47 = acDocEd.SelectFence(pts_Select1, lineFilter);
                                            if (psr47.Status == PromptStatus.OK)
                                            {
                                                LineSegment2d ls2 = null;
                                                Vector2d sssbaiiieq = default(Vector2d);

                                                // Only the first line found is used, oriented so ls2
                                                // starts at the end nearer c1.
                                                foreach (ObjectId objId in psr47.Value.GetObjectIds())
                                                {
                                                    Line sideLine = acTrans.GetObject(objId, OpenMode.ForRead) as Line;

                                                    if (sideLine.StartPoint.DistanceTo(c1) < sideLine.EndPoint.DistanceTo(c1))
                                                    {
                                                        ls2 = new LineSegment2d(sideLine.StartPoint.Convert2d(new Plane()), sideLine.EndPoint.Convert2d(new Plane()));
                                                    }
                                                    else
                                                    {
                                                        ls2 = new LineSegment2d(sideLine.EndPoint.Convert2d(new Plane()), sideLine.StartPoint.Convert2d(new Plane()));
                                                    }

                                                    sssbaiiieq = ls2.StartPoint.GetVectorTo(ls2.EndPoint);
                                                    break;
                                                }

                                                // If that line is shorter than 310 and within 0.1
                                                // rad of the short edge's direction, the walk jumps
                                                // to its near end: decrementing linesnum first makes
                                                // it index the short edge's end vertex, which is
                                                // removed, and the new corner is later inserted in
                                                // its place.
                                                if (ls2.Length < 300 + 10)
                                                {
                                                    if (yp1.GetVectorTo(pp2).GetAngleTo(sssbaiiieq) < 0.1)
                                                    {
                                                        yppd = ls2.StartPoint;
                                                        linesnum--;
                                                        pline.RemoveVertexAt(linesnum);
                                                    }
                                                }
                                            }
                                        }

                                    }
                                    #endregion
                                }
                            }
                        

                            if (yppd.Equals(new Point2d(0, 0)))
                            {
                                break;
                            }

                            // Shifts the window of corners: yp2 and yp1 take the previous two, pp2
                            // the new one, and pp1 follows it so the next probe sits at the new
                            // corner.
                            yp2 = yp1;
                            yp1 = pp2;
                            pp2 = yppd;
                            pnext = yppd;
                            pp1 = yppd;


                            pline.AddVertexAt(linesnum, pnext, 0, 0, 0);

                            linesnum++;
                            // On a miss Find returns default(Point2d), which is (0,0); since a
                            // (0,0) corner has already left the loop, a match here means pnext was
                            // visited before, and the walk stops instead of circling.
                            Point2d visited = visitedPoints.Find(p => p.Equals(pnext));
                            if (visited.Equals(pnext))
                            {
                                break;
                            }

                            visitedPoints.Add(pnext);
                        }

                        // When the walk ended back at the start, the duplicate last vertex is
                        // dropped and the polyline is closed; a walk stopped any other way stays
                        // open.
                        if (pline.GetPoint2dAt(0).GetDistanceTo(pline.GetPoint2dAt(linesnum - 1)) < 1)
                        {
                            pline.RemoveVertexAt(linesnum - 1);
                            pline.Closed = true;
                        }

                        pline.Layer = "墙外轮廓线_设计（单体）";
                        // ColorIndex 1 is red in the AutoCAD Color Index.
                        pline.ColorIndex = 1;

                        acTrans.Commit();
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex0)
                    {
                        // After an AutoCAD error inside the walk the error is shown and the partly
                        // built pline is still returned; other exception types pass through both
                        // catches.
                        AcApp.ShowAlertDialog("using内出错 " + ex0.ToString());
                    }
                }

                return pline;
            }

            catch (Autodesk.AutoCAD.Runtime.Exception ex1)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("(出错了) " + ex1.ToString());
                // An AutoCAD error outside the inner block makes the method return null, which
                // callers check for.
                return null;
            }
        }
        /// <summary>
        /// Returns true when the block reference's layer, or for a block that explodes into more
        /// than 10 entities the layer of any exploded entity, contains one of layernames, compared
        /// in upper case; a block of 10 or fewer pieces is judged by its own layer only. Each name
        /// goes into the regular expression as it is, so characters such as '.' act as pattern
        /// syntax. Any exception is swallowed and the flag as set so far is returned.
        /// </summary>
        public static bool IsNeedBlockReference(BlockReference br, string[] layernames)
        {
            string layername = br.Layer.ToUpper();
            bool flag1 = false;
            try
            {
                foreach (string layname in layernames)
                {
                    Regex re = new Regex(".*" + layname.ToUpper() + ".*", RegexOptions.Singleline);
                    if (re.IsMatch(layername))
                    {
                        flag1 = true; break;
                    }
                }
                if (!flag1)
                {
                    DBObjectCollection exploded = new DBObjectCollection();
                    br.Explode(exploded);
                    if (exploded.Count > 10)
                    {
                        foreach (Entity ent2 in exploded)
                        {
                            string layername2 = ent2.Layer.ToUpper();
                            foreach (string layname2 in layernames)
                            {
                                Regex re2 = new Regex(".*" + layname2.ToUpper() + ".*", RegexOptions.Singleline);
                                if (re2.IsMatch(layername2))
                                {
                                    flag1 = true;
                                    break;
                                }
                            }
                            if (flag1) break;
                        }
                    }
                    // The exploded entities are new objects outside the database, so each is
                    // disposed once checked.
                    foreach (DBObject obj in exploded) obj.Dispose();
                }
            }
            catch { }
            return flag1;
        }



        /// <summary>
        /// Erases every model-space entity whose layer name contains one of these fragments,
        /// ignoring case, and reports how many were erased.
        /// </summary>
        [CommandMethod("DelLayerEntitys")]
        public static void dellayerentity()
        {

            string[] stlayernames = { "_设计_外轮廓闭线", "_总图_四线", "_设计_DOTE层轴线", "_设计_外轮廓散线", "_设计_尺寸标注", "dh", "_设计_外轮廓线1000" };
            int del = LayerEntsTo("_DEL_", stlayernames);

            AcApp.ShowAlertDialog("共删除实体" + del.ToString() + "个。");
        }

        //选中实体
        [CommandMethod("SelLayerEntitys", CommandFlags.Redraw)]
        public static void sellayerentity()
        {

            // Uses the same fragments as the delete command, but the matches become the editor's
            // implied (pick-first) selection and the count is not shown.
            string[] stlayernames = { "_设计_外轮廓闭线", "_总图_四线", "_设计_DOTE层轴线", "_设计_外轮廓散线", "_设计_尺寸标注", "dh", "_设计_外轮廓线1000" };
            int sel = LayerEntsTo("_SEL_", stlayernames);

        }

        /// <summary>
        /// ln picks the action: "_DEL_" erases, "_SEL_" only collects ids for selection, "_总图_四线"
        /// copies each match onto that layer; any other value becomes the target layer name but
        /// matches no case, so entities are only counted. Returns the number of entities processed,
        /// or the count reached when an AutoCAD error was caught.
        /// </summary>
        public static int LayerEntsTo(string ln, string[] layernames)
        {

            string[] stlayernames = layernames;
            //要放的图层名称，可手工输入
            string newlayername = "_总图_四线";
            // "_DEL_", "_SEL_" and "" keep the default target layer, which is still passed to
            // AddLayer below even in the modes that never use it.
            if (ln == "_DEL_" || ln == "_SEL_" || ln == "")
            {

            }
            else
            {
                newlayername = ln;
            }

            int sumnums = 0;
            try
            {

                Document curdoc = AcApp.DocumentManager.MdiActiveDocument;

                Database curdb = curdoc.Database;
                Editor doced = curdoc.Editor;


                using (Transaction curtrans = curdb.TransactionManager.StartTransaction())
                {

                    // features holds every matched id once: it feeds the implied selection, and
                    // its Contains test keeps an entity on a layer matched by two fragments from
                    // being counted or processed twice.
                    List<ObjectId> features = new List<ObjectId>();

                    ObjectId newlayerid = curdb.AddLayer(newlayername);

                    List<string> getalllayers = curdb.GetAllLayers().Select(layer => layer.Name).ToList();
                    foreach (string stlayname in stlayernames)
                    {

                        // Upper-casing both the fragment and each layer name turns the pattern
                        // into a case-insensitive contains test: "dh" matches a layer named
                        // "A_DH_1".
                        Regex re = new Regex(".*" + stlayname.ToUpper() + ".*", RegexOptions.Singleline);

                        foreach (string layn in getalllayers)
                        {
                            if (re.IsMatch(layn.ToUpper()))
                            {

                                // For each matched layer, every model-space entity on exactly that
                                // layer, ignoring case, that was not already collected.
                                List<ObjectId> eids = curdb.GetEntsInModelSpace().Where(ent => ent.Layer.ToUpper() == layn.ToUpper() && !features.Contains(ent.ObjectId))
                                    .Select(ent => ent.ObjectId).ToList();
                                features.AddRange(eids.ToArray());

                                foreach (ObjectId objId in eids)
                                {
                                    Entity ent = curtrans.GetObject(objId, OpenMode.ForRead) as Entity;

                                    sumnums++;

                                    switch (ln)
                                    {
                                        case "_DEL_":
                                            // The entity was opened for read, so it must be
                                            // upgraded to write before Erase.
                                            ent.UpgradeOpen();

                                            ent.Erase(true);
                                            break;

                                        case "_总图_四线":
                                            // The original stays in place; a copy on the target
                                            // layer is added to model space.
                                            Entity entnew2 = ent.Clone() as Entity;
                                            entnew2.LayerId = newlayerid;
                                            curdb.AddToModelSpace(entnew2);
                                            break;
                                    }
                                }

                            }
                        }
                    }
                    if (ln == "_SEL_")
                    {
                        // Setting the implied selection leaves the matches selected in the editor
                        // after the command ends.
                        doced.SetImpliedSelection(features.ToArray());

                    }
                    curtrans.Commit();
                }

            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex2)
            {
                AcApp.ShowAlertDialog("出错了" + ex2.ToString());
            }
            return sumnums;
        }

        /// <summary>
        /// Copies model-space entities on layers containing any of these fragments onto the
        /// "_总图_四线" layer, then runs getdim before reporting how many were copied.
        /// </summary>
        [CommandMethod("GetGHKZX")]
        public static void getghkzx()
        {
            string[] stlayernames = { "规划控制", "GHKZX", "红线", "道路中线", "道路边线" };
            int sum = LayerEntsTo("_总图_四线", stlayernames);

            getdim();

            AcApp.ShowAlertDialog("共转移实体" + sum.ToString() + "个。");


        }



    }


}
