/*
 * Runs the getpol command, which traces closed outline polylines with TraceOutline and adds them
 * to model space. Each text on the layer 墙外轮廓线_设计（单体） seeds a trace from a near-horizontal line
 * found by a fence straight above it. From each traced outline a short horizontal fence off its
 * leftmost near-vertical side looks for a vertical line of a neighbouring outline, which is traced
 * in turn, walking left until nothing is found and then right the same way from the first outline.
 * Every outline found from a text carries XData under the application name garsarex holding that
 * text's string. With no texts on the layer one outline is traced from the leftmost line on the
 * layer and added without XData.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using DotNetARX;
using System.Data;
using System.Windows.Forms;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using Exception = System.Exception;

using System.Data.OleDb;
using Excel = NetOffice.ExcelApi;
using CADApp = Autodesk.AutoCAD.ApplicationServices.Application;
namespace garsarex
{
    public partial class ghcl3
    {
        [CommandMethod("getpol")]

        public static void GetPolyline()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            try
            {

                using (Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction())
                {


                    // The layer id, not its name, is what the line and text queries below compare
                    // against.
                    ObjectId outlineLayerId = LayerTools.AddLayer(db, "墙外轮廓线_设计（单体）");
                    // wallLines only gives TraceOutline its leftmost-line seed; the corners it
                    // traces come from fence selections of LINE entities on any layer.
                    List<Line> wallLines = db.GetEntsInModelSpace<Line>().Where(a => a.LayerId == outlineLayerId).ToList();

                    List<DBText> text = db.GetEntsInModelSpace<DBText>().Where(a => a.LayerId == outlineLayerId).ToList();
                    if (text.Count > 0)
                    {

                        // The meter advances one step per label text.
                        var apro = new ProgressMeter();
                        apro.SetLimit(text.Count);
                        apro.Start("正在构线中...");
                        foreach (var item in text)
                        {
                            apro.MeterProgress();
                            // DoEvents lets the window process pending messages so the progress
                            // meter repaints during the long loop.
                            System.Windows.Forms.Application.DoEvents();
                            // A vertical fence from the text's insertion point to 30000 units
                            // above it, at Z 0, finds the lines stacked over the label; Editor
                            // fence selection only sees entities shown in the current view, so
                            // those lines must be on screen.
                            Point3d Point3d1 = new Point3d(item.Position.X, item.Position.Y, 0);
                            Point3d Point3d2 = new Point3d(item.Position.X, item.Position.Y + 30000, 0);
                            Point3dList linepointlist = new Point3dList();
                            linepointlist.Add(Point3d1);
                            linepointlist.Add(Point3d2);
                            // DXF group 0 is the entity type, so only LINE entities are selected.
                            SelectionFilter filter = new SelectionFilter(new TypedValueList() { { 0, "LINE" } });

                            PromptSelectionResult res = ed.SelectFence(linepointlist, filter);
                            string sid = item.TextString;
                            // When the fence crosses nothing, this text produces no outline.
                            if (res.Status == PromptStatus.OK)
                            {
                                // Keeps the first crossed line, in selection order, whose ends
                                // differ in Y by under 10 units; if none is that flat, baseLine is
                                // left as the last line examined.
                                Line baseLine = new Line();
                                foreach (ObjectId sle in res.Value.GetObjectIds())
                                {
                                    baseLine = trans.GetObject(sle, OpenMode.ForRead) as Line;
                                    if (Math.Abs(baseLine.StartPoint.Y - baseLine.EndPoint.Y) < 10)
                                    {
                                        break;
                                    }

                                }

                                // edgeLine always starts at the end with the larger X:
                                // (0,5000)-(6000,5000) becomes start (6000,5000), end (0,5000), so
                                // TraceOutline walks leftward along it and probes next at its left
                                // end.
                                Line edgeLine = baseLine.StartPoint.X > baseLine.EndPoint.X ? new Line(baseLine.StartPoint, baseLine.EndPoint) : new Line(baseLine.EndPoint, baseLine.StartPoint);

                                Polyline lastpol = new Polyline();


                                if (edgeLine != null)
                                {
                                    // A null result after TraceOutline's own error report leaves
                                    // lastpol null, so no neighbours are searched for this text.
                                    lastpol = TraceOutline(wallLines, edgeLine);
                                    if (lastpol != null)
                                    {
                                        // XData needs its application name registered in the
                                        // RegAppTable first, so garsarex is added once when
                                        // absent; the same block runs before every outline added.
                                        RegAppTable pRat = (RegAppTable)trans.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                                        if (!pRat.Has("garsarex"))
                                        {
                                            RegAppTableRecord pRata = new RegAppTableRecord();
                                            pRata.Name = "garsarex";
                                            pRat.Add(pRata);
                                            trans.AddNewlyCreatedDBObject(pRata, true);
                                        }
                                        // Group 1001 names the application and the 1000 string
                                        // after it stores the label text, tying the outline to the
                                        // text it was found from.
                                        ResultBuffer resbuf = new ResultBuffer();
                                        resbuf.Add(new TypedValue(1001, "garsarex"));
                                        resbuf.Add(new TypedValue(1000, item.TextString));
                                        lastpol.XData = resbuf;
                                        db.AddToModelSpace(lastpol);
                                    }
                                }

                                if (lastpol != null)
                                {
                                    // A dummy non-null line only lets the while loop make its
                                    // first pass; each pass clears edgeLine and goes on only if a
                                    // new neighbour edge is found.
                                    edgeLine = new Line(new Point3d(0, 0, 0), new Point3d(1, 1, 0));
                                    // lastpol1 keeps the outline traced from the text so the
                                    // rightward walk can start from it again after the leftward
                                    // one.
                                    Polyline lastpol1 = lastpol;
                                    while (edgeLine != null && lastpol != null)
                                    {
                                        edgeLine = null;
                                        List<Line> lineChain = new List<Line>();

                                        // Starting at the last vertex makes the first segment the
                                        // closing one back to vertex 0, so n vertices give n
                                        // segments whether or not the polyline is closed.
                                        int vertices = lastpol.NumberOfVertices;

                                        Point3d start = lastpol.GetPoint3dAt(vertices - 1);

                                        for (int i = 0; i < vertices; i++)
                                        {
                                            //Find the next vertex
                                            Point3d end = lastpol.GetPoint3dAt(i);

                                            //Create a line from them
                                            Line toadd = new Line(start, end);
                                            //Add it to our chain
                                            lineChain.Add(toadd);
                                            //Update the start point of our next line to the 
                                            //endpoint of the last line
                                            start = end;
                                        }

                                        // Get the minimum sum of end X values
                                        double minx = lineChain.Min(t => t.StartPoint.X + t.EndPoint.X);



                                        // Now, return the line with exactly that sum
                                        Line sideLine = lineChain.Find(t => t.StartPoint.X + t.EndPoint.X == minx);
                                        // The segment with the smallest StartPoint.X + EndPoint.X
                                        // has the leftmost midpoint; the walk continues only if
                                        // its ends differ in X by under 10, otherwise edgeLine
                                        // stays null and the leftward walk ends.
                                        if (sideLine != null
                                            && Math.Abs(sideLine.StartPoint.X - sideLine.EndPoint.X) < 10)
                                        {


                                            // A horizontal fence from 10 to 501 units left of that
                                            // side's midpoint looks across the gap for the
                                            // neighbour's wall; for a side from (1000,0) to
                                            // (1000,800) it runs from (990,400) to (499,400).
                                            Point3d Point3d1x = new Point3d(sideLine.StartPoint.X - 10, sideLine.StartPoint.Y / 2 + sideLine.EndPoint.Y / 2, 0);
                                            Point3d Point3d2x = new Point3d(sideLine.StartPoint.X - 501, sideLine.StartPoint.Y / 2 + sideLine.EndPoint.Y / 2, 0);

                                            Point3dList linepointlist1 = new Point3dList();
                                            linepointlist1.Add(Point3d1x);
                                            linepointlist1.Add(Point3d2x);


                                            PromptSelectionResult res2 = ed.SelectFence(linepointlist1, filter);
                                            if (res2.Status == PromptStatus.OK)
                                            {

                                                // edgeLine ends up as the first crossed line whose
                                                // ends differ in X by under 10; a non-vertical hit
                                                // is dropped by resetting edgeLine, and if none
                                                // qualifies the walk stops.
                                                foreach (ObjectId sle in res2.Value.GetObjectIds())
                                                {
                                                    Line hitLine = trans.GetObject(sle, OpenMode.ForRead) as Line;
                                                    if (hitLine.StartPoint.Y > hitLine.EndPoint.Y)
                                                    {
                                                        // On the left the neighbour edge starts at its upper
                                                        // end: (900,0)-(900,800) becomes (900,800) to
                                                        // (900,0).
                                                        edgeLine = new Line(hitLine.StartPoint, hitLine.EndPoint);
                                                    }
                                                    else
                                                    {
                                                        edgeLine = new Line(hitLine.EndPoint, hitLine.StartPoint);
                                                    }
                                                    if (Math.Abs(hitLine.StartPoint.X - hitLine.EndPoint.X) < 10)
                                                    {
                                                        break;
                                                    }
                                                    edgeLine = null;
                                                }
                                                if (edgeLine != null)
                                                {
                                                    // The neighbour outline becomes lastpol, so the next
                                                    // pass looks further left from its leftmost side; a
                                                    // null trace also ends the loop.
                                                    lastpol = TraceOutline(wallLines, edgeLine);
                                                    if (lastpol != null)
                                                    {
                                                        RegAppTable pRat = (RegAppTable)trans.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                                                        if (!pRat.Has("garsarex"))
                                                        {
                                                            RegAppTableRecord pRata = new RegAppTableRecord();
                                                            pRata.Name = "garsarex";
                                                            pRat.Add(pRata);
                                                            trans.AddNewlyCreatedDBObject(pRata, true);
                                                        }
                                                        ResultBuffer resbuf = new ResultBuffer();
                                                        resbuf.Add(new TypedValue(1001, "garsarex"));
                                                        resbuf.Add(new TypedValue(1000, item.TextString));
                                                        lastpol.XData = resbuf;
                                                        db.AddToModelSpace(lastpol);
                                                    }
                                                }
                                            }
                                        }
                                    }




                                    // The rightward walk repeats the same steps from the first
                                    // outline: rightmost segment by largest X sum, fence to the
                                    // right, hit edges oriented the other way.
                                    edgeLine = new Line(new Point3d(0, 0, 0), new Point3d(1, 1, 0));
                                    lastpol = lastpol1;

                                    while (edgeLine != null && lastpol != null)
                                    {

                                        edgeLine = null;
                                        List<Line> lineChain = new List<Line>();

                                        int vertices = lastpol.NumberOfVertices;

                                        Point3d start = lastpol.GetPoint3dAt(vertices - 1);

                                        for (int i = 0; i < vertices; i++)
                                        {
                                            //Find the next vertex
                                            Point3d end = lastpol.GetPoint3dAt(i);

                                            //Create a line from them
                                            Line toadd = new Line(start, end);
                                            //Add it to our chain
                                            lineChain.Add(toadd);
                                            //Update the start point of our next line to the 
                                            //endpoint of the last line
                                            start = end;
                                        }

                                        // Get the maximum sum of end X values
                                        double maxx = lineChain.Max(t => t.StartPoint.X + t.EndPoint.X);



                                        // Now, return the line with exactly that sum
                                        Line sideLine = lineChain.Find(t => t.StartPoint.X + t.EndPoint.X == maxx);
                                        // Same near-vertical test as on the left, applied to the
                                        // segment with the rightmost midpoint.
                                        if (sideLine != null
                                            && Math.Abs(sideLine.StartPoint.X - sideLine.EndPoint.X) < 10)
                                        {



                                            // For a side at X = 7000 with midpoint Y 400 the fence
                                            // runs from (7010,400) to (7501,400).
                                            Point3d Point3d1x = new Point3d(sideLine.StartPoint.X + 10, sideLine.StartPoint.Y / 2 + sideLine.EndPoint.Y / 2, 0);
                                            Point3d Point3d2x = new Point3d(sideLine.StartPoint.X + 501, sideLine.StartPoint.Y / 2 + sideLine.EndPoint.Y / 2, 0);
                                            Point3dList linepointlist1 = new Point3dList();
                                            linepointlist1.Add(Point3d1x);
                                            linepointlist1.Add(Point3d2x);


                                            PromptSelectionResult res2 = ed.SelectFence(linepointlist1, filter);
                                            if (res2.Status == PromptStatus.OK)
                                            {

                                                foreach (ObjectId sle in res2.Value.GetObjectIds())
                                                {
                                                    Line hitLine = trans.GetObject(sle, OpenMode.ForRead) as Line;
                                                    // Here the neighbour edge starts at its lower end:
                                                    // (7200,800)-(7200,0) becomes (7200,0) to
                                                    // (7200,800).
                                                    if (hitLine.StartPoint.Y < hitLine.EndPoint.Y)
                                                    {
                                                        edgeLine = new Line(hitLine.StartPoint, hitLine.EndPoint);
                                                    }
                                                    else
                                                    {
                                                        edgeLine = new Line(hitLine.EndPoint, hitLine.StartPoint);
                                                    }
                                                    if (Math.Abs(hitLine.StartPoint.X - hitLine.EndPoint.X) < 10)
                                                    {
                                                        break;
                                                    }
                                                    edgeLine = null;
                                                }


                                                if (edgeLine != null)
                                                {
                                                    // Each new outline drives the next pass further
                                                    // right until no near-vertical side or neighbour is
                                                    // found.
                                                    lastpol = TraceOutline(wallLines, edgeLine);
                                                    if (lastpol != null)
                                                    {
                                                        RegAppTable pRat = (RegAppTable)trans.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                                                        if (!pRat.Has("garsarex"))
                                                        {
                                                            RegAppTableRecord pRata = new RegAppTableRecord();
                                                            pRata.Name = "garsarex";
                                                            pRat.Add(pRata);
                                                            trans.AddNewlyCreatedDBObject(pRata, true);
                                                        }
                                                        ResultBuffer resbuf = new ResultBuffer();
                                                        resbuf.Add(new TypedValue(1001, "garsarex"));
                                                        resbuf.Add(new TypedValue(1000, item.TextString));
                                                        lastpol.XData = resbuf;
                                                        db.AddToModelSpace(lastpol);
                                                    }
                                                }

                                            }
                                        }
                                    }

                                }
                            }
                        }
                        apro.Stop();
                    }
                    else
                    {
                        // With no label texts the layer is traced once from its leftmost line, and
                        // the result gets no XData.
                        Polyline p1 = TraceOutline(wallLines, null);
                        if (p1 != null)
                        {
                            db.AddToModelSpace(p1);
                        }
                    }

                    // Commit makes the added outlines and any new registered application
                    // permanent; leaving the using block without it discards those changes.
                    trans.Commit();

                }

            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are caught and shown here; any other exception
                // type propagates out of the command.
                CADApp.ShowAlertDialog("出错了 " + ex.ToString());
            }

        }
    }
}
