/*
 * Tags grid-axis lines with the label of the axis bubble they point at. writeAxisNumber picks one
 * layer as the axis layer from statistics on the model-space lines, then calls findAxisBubbles.
 * findAxisBubbles finds labels in two ways: references to the first block whose definition holds
 * just one circle and one attribute definition, and circles of the drawing's most common radius
 * that enclose exactly one text. It stamps each bubble with type_axis_pos through GHCLENT's
 * readTag/writeTag and returns them with their labels. writeAxisNumber then stamps each line or
 * two-vertex polyline on the axis layer that lines up with a nearby bubble with that bubble's
 * label and type_originlocateline.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using DotNetARX;
using System.Drawing.Imaging;

using Autodesk.AutoCAD.Runtime;

using acgi = Autodesk.AutoCAD.Windows;
using acap = Autodesk.AutoCAD.ApplicationServices.Application;
using adb = Autodesk.AutoCAD.DatabaseServices;
using ade = Autodesk.AutoCAD.EditorInput;
using adm = Autodesk.AutoCAD.Geometry;

using garsarex;

namespace garsarex
{
    public partial class ghcl6
    {

        [CommandMethod("WriteAxisNumber", CommandFlags.Modal)]
        public static void writeAxisNumber()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var acadDatabase = doc.Database;
            var editor = doc.Editor;

            var axs = new List<adb.ObjectId>();
            using (doc.LockDocument())
            {
                // The transaction covers all tag writes below. The query groups every model-space
                // Line by layer, records the layer's number of distinct colour indexes, its
                // average line length and its line count, and orders the layers by line count,
                // busiest first.
                var tr = acadDatabase.TransactionManager.StartTransaction();
                // 轴网数
                var axislayers = (from b in acadDatabase.GetEntsInModelSpace<adb.Line>()
                                  group b by b.Layer into g

                                  let lyn = g.First().Layer
                                  let clors = (from l in g
                                               group l by l.ColorIndex).Count()
                                  select new { layername = lyn, colorcount = clors, lineg = g }
                                     into a

                                  let length = a.lineg.Average(l => l.Length)
                                  select new { ln = a, length = length }
                                     into b

                                  let linecount = b.ln.lineg.Count()
                                  select new { c = b, linecount = linecount }
                                     into c

                                  orderby c.linecount descending
                                  select new
                                  {
                                      ln = c.c.ln.layername,
                                      clr = c.c.ln.colorcount,
                                      leng = c.c.length,
                                      linecount = c.linecount
                                  }).ToList();

                // DOTE is the layer used when the drawing has no lines at all, and it is also the
                // preferred substring in the layer choice below.
                string layern = "DOTE";
                int cnt = axislayers.Count;
                if (cnt > 0)
                {
                    // Once there are more than three layers, only the busier half is kept, by
                    // integer division. For example, 7 layers leave the top 3 and 3 layers leave
                    // all 3. The kept layers are then reordered by average line length, longest
                    // first.
                    cnt = cnt > 3 ? cnt / 2 : cnt;
                    var axlist = axislayers.Take(cnt).OrderByDescending(
                        b => b.leng
                        ).ToList();

                    if (axlist.Count > 0)
                    {
                        layern = axlist.First().ln;
                        // The check compares in upper case, so DOTE matches in any case. If the
                        // longest-average layer lacks it, the first kept layer in length order
                        // whose name contains it is used instead; if none does, the
                        // longest-average layer stays.
                        if (!layern.ToUpper().Contains("DOTE"))
                        {
                            foreach (var bs in axlist)
                            {
                                if (bs.ln.ToUpper().Contains("DOTE"))
                                {
                                    layern = bs.ln;
                                    break;
                                }
                            }
                        }
                    }

                    // findAxisBubbles opens its own lock and transactions and writes tags on the
                    // bubbles itself. Each returned object carries the label in axis and the
                    // position read in the loops below.
                    var axl = findAxisBubbles();

                    var ss = (from b in acadDatabase.GetEntsInModelSpace<adb.Line>()
                              where b.Layer == layern
                              select b).ToList();

                    // m drives the status-bar progress with integer arithmetic. For example, the
                    // third of 8 lines shows 2 * 100 / 8 = 25.
                    int m = 0;
                    // With no lines on the chosen layer the method leaves here, before any
                    // progress meter is shown or the transaction is committed.
                    if (ss.Count == 0)
                        return;

                    Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("正在甄选轴线Line", 0, 100);

                    foreach (var bx in ss)
                    {
                        Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(m++ * 100 / ss.Count);
                        var sp = bx.StartPoint;
                        var ep = bx.EndPoint;

                        var pt1 = new adm.Point2d(sp.X, sp.Y);
                        var pt2 = new adm.Point2d(ep.X, ep.Y);

                        var ll = bx.Length;
                        // Every bubble is tried against every line. A line that qualifies for
                        // several bubbles is written each time and ends with the label of the last
                        // match.
                        foreach (var ls in axl)
                        {
                            var pos = ls.position;
                            var pt = new adm.Point2d(pos.X, pos.Y);

                            // The two 2D lines from each end of the segment to the bubble are
                            // collinear only when the bubble lies on the infinite line through the
                            // segment; Z is ignored.
                            var ln1 = new adm.Line2d(pt1, pt);
                            var ln2 = new adm.Line2d(pt2, pt);

                            //2*0 __.__ 2*X
                            if (ln1.IsColinearTo(ln2, new adm.Tolerance(0.0001, 0.001)))
                            {
                                var ln1l = ln1.GetLength(0, 1);
                                var ln2l = ln2.GetLength(0, 1);
                                // Both distances must be at most twice the segment length. This
                                // admits bubbles between the ends or on the extension near either
                                // end. For example, segment (0,0)-(10,0) with a bubble at (15,0)
                                // gives 15 and 5, both within 20, so the line is tagged; a bubble
                                // at (25,0) gives 25 and is skipped.
                                if (ln1l <= (ll * 2) && ln2l <= (ll * 2))
                                {
                                    // readTag loads the entity's current tag before axis and type
                                    // are replaced and written back.
                                    var garsarex = new GHCLENT(bx.ObjectId);
                                    garsarex.readTag();
                                    garsarex.axis = ls.axis;
                                    garsarex.type = GHCLENT.type_originlocateline;
                                    garsarex.writeTag();
                                    axs.Add(bx.ObjectId);
                                }
                            }
                        }
                    }

                    Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();


                    // Two-vertex polylines on the same layer get the same test, with vertices 0
                    // and 1 as ends and their straight distance as length. Only the point
                    // tolerance differs: 0.0001 here against 0.001 for lines.
                    var ss2 = (from b in acadDatabase.GetEntsInModelSpace<adb.Polyline>()
                               where b.Layer == layern && b.NumberOfVertices == 2
                               select b).ToList();

                    m = 0;

                    Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("正在甄选轴线Polyline", 0, 100);

                    foreach (var bx in ss2)
                    {
                        Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(m++ * 100 / ss2.Count);

                        var sp = bx.GetPoint3dAt(0);
                        var ep = bx.GetPoint3dAt(1);

                        var pt1 = new adm.Point2d(sp.X, sp.Y);
                        var pt2 = new adm.Point2d(ep.X, ep.Y);

                        var ll = sp.DistanceTo(ep);
                        foreach (var ls in axl)
                        {
                            var pos = ls.position;
                            var pt = new adm.Point2d(pos.X, pos.Y);

                            var ln1 = new adm.Line2d(pt1, pt);
                            var ln2 = new adm.Line2d(pt2, pt);

                            //2*0 __.__ 2*X
                            if (ln1.IsColinearTo(ln2, new adm.Tolerance(0.0001, 0.0001)))
                            {
                                var ln1l = ln1.GetLength(0, 1);
                                var ln2l = ln2.GetLength(0, 1);
                                if (ln1l <= (ll * 2) && ln2l <= (ll * 2))
                                {
                                    var garsarex = new GHCLENT(bx.ObjectId);
                                    garsarex.readTag();
                                    garsarex.axis = ls.axis;
                                    garsarex.type = GHCLENT.type_originlocateline;
                                    garsarex.writeTag();
                                    axs.Add(bx.ObjectId);
                                }
                            }
                        }
                    }

                    Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();
                }

                // Committing keeps the tags written on lines and polylines.
                tr.Commit();
            }
        }

        /// <summary>
        /// Collects axis bubbles in two passes, each under its own document lock and transaction,
        /// and returns block-reference bubbles first, then circle bubbles; a drawing can contribute
        /// both kinds.
        /// </summary>
        public static List<GHCLENT> findAxisBubbles()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            var axs = new List<adb.ObjectId>();
            var axl = new List<GHCLENT>();
            var acadDatabase = doc.Database;
            var editor = doc.Editor;

            using (doc.LockDocument())
            {
                var tr = acadDatabase.TransactionManager.StartTransaction();
                try
                {
                    //1.块对象包含一个圆和一个属性定义
                    var bt = acadDatabase.BlockTableId.GetObject(adb.OpenMode.ForRead) as adb.BlockTable;
                    // The search keeps the first block table record, in table order, whose
                    // definition holds exactly two entities: one Circle and one
                    // AttributeDefinition, in either order.
                    var axisnumBlkName = "";
                    foreach (adb.ObjectId btrId in bt)
                    {
                        var btr = btrId.GetObject(adb.OpenMode.ForRead) as adb.BlockTableRecord;
                        var m = 0;

                        string[] strs = new string[2];
                        foreach (adb.ObjectId entId in btr)
                        {
                            var ent = entId.GetObject(adb.OpenMode.ForRead) as adb.Entity;
                            // Once a third entity is seen, both slots are blanked and stay blank,
                            // so larger definitions fail the check. A one-entity definition leaves
                            // strs[1] null and also fails.
                            if (m > 1)
                            {
                                strs[0] = "";
                                strs[1] = "";
                            }
                            else
                            {
                                strs[m] = ent.GetType().ToString();
                            }
                            m++;
                        }

                        // An empty definition leaves strs[0] null and is skipped here.
                        if (!Tools.IsNullOrWhiteSpace(strs[0]))
                        {
                            if ((strs[0] == typeof(adb.Circle).ToString()
                                    && strs[1] == typeof(adb.AttributeDefinition).ToString())
                                || (strs[1] == typeof(adb.Circle).ToString()
                                    && strs[0] == typeof(adb.AttributeDefinition).ToString()))
                            {
                                axisnumBlkName = btr.Name;
                                break;
                            }
                        }
                    }

                    //2.选择图纸内的所有图块参照
                    int m1 = 0;

                    Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("正在甄选轴线标号", 0, 100);

                    // Only model-space references whose Name equals the found definition's name
                    // are examined.
                    var refResult = (from b in acadDatabase.GetEntsInModelSpace<adb.BlockReference>()
                                     where b.Name == axisnumBlkName
                                     select b).ToList();

                    if (refResult != null && refResult.Count > 0)
                    {
                        foreach (adb.BlockReference br in refResult)
                        {
                            Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(m1++ * 100 / refResult.Count);
                            //3.对于每个图块中的属性
                            foreach (adb.ObjectId attId in br.AttributeCollection)
                            {
                                // Only the first attribute with non-blank text is used per
                                // reference; the break below stops the attribute loop there.
                                var attRef = attId.GetObject(adb.OpenMode.ForRead) as adb.AttributeReference;

                                if (!Tools.IsNullOrWhiteSpace(attRef.TextString))
                                {
                                    // readEntity is called besides readTag. The returned object's
                                    // position field is what writeAxisNumber reads later.
                                    var garsarex = new GHCLENT(br.ObjectId);
                                    garsarex.readTag();
                                    garsarex.readEntity();
                                    garsarex.axis = attRef.TextString;
                                    garsarex.type = GHCLENT.type_axis_pos;
                                    garsarex.writeTag();

                                    axl.Add(garsarex);

                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // Only AutoCAD runtime exceptions are caught and printed. The status bar is
                    // still restored and the transaction committed, so tags written before the
                    // failure persist.
                    Tools.WriteMessageWithReturn(editor, ex.ToString());
                }

                Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();
                tr.Commit();
            }

            using (doc.LockDocument())
            {
                var tr = acadDatabase.TransactionManager.StartTransaction();

                // The second pass works on every Circle and DBText in model space.
                var cls = (from b in acadDatabase.GetEntsInModelSpace<adb.Circle>()
                           select b).ToList();

                var dts = (from b in acadDatabase.GetEntsInModelSpace<adb.DBText>()
                           select b).ToList();

                // Circles are grouped by exact radius and the groups are sorted by size, so
                // listR.First().r is the most frequent radius. An empty circle list makes First()
                // throw.
                var listR = (from b in cls
                             group b by b.Radius into g
                             select new
                             {
                                 rg = g,
                                 rrd = g.First().Radius
                             } into a
                             select new
                             {
                                 rg = a,
                                 c = a.rg.Count()
                             } into c
                             orderby c.c descending
                             select new { r = c.rg.rrd, c = c.c }).ToList();

                // A circle qualifies if its radius lies within ±5% of the most frequent radius,
                // bounds excluded. For example, r = 5 gives 4.75 < R < 5.25.
                var spcircles = (from b in cls
                                 where listR.First().r * 0.95 < b.Radius
                                     && listR.First().r * 1.05 > b.Radius
                                 select b).ToList();

                //use this to aovid some unknow circles like hcs
                //for title block and so on 
                if (spcircles.Count > 3)
                {
                    // This runs only with at least four circles in the band. A circle whose radius
                    // encloses the insertion Position of exactly one DBText becomes a bubble
                    // labelled with that text; circles holding no text or several texts are
                    // skipped.
                    foreach (var c in spcircles)
                    {
                        var txts = (from b in dts
                                    where b.Position.DistanceTo(c.Center) < c.Radius
                                    select b).ToList();

                        if (txts.Count == 1)
                        {
                            // Circle bubbles get readEntity and type_axis_pos just like block
                            // bubbles, so callers treat both kinds alike.
                            var garsarex = new GHCLENT(c.ObjectId);
                            garsarex.readTag();
                            garsarex.readEntity();
                            garsarex.type = GHCLENT.type_axis_pos;
                            garsarex.axis = txts.First().TextString;
                            garsarex.writeTag();

                            axl.Add(garsarex);
                        }
                    }
                }

                tr.Commit();
            }

            return axl;
        }
    }
}
