/*
 * Adds and reads AutoCAD drawing annotations: it copies aligned dimensions that touch site
 * outlines, dimensions a picked line or polyline segment, merges selected lines into a polyline,
 * and finds text inside a polyline. It also holds helpers for layer-name matching, wall-block
 * detection, tagging entities with "ghcl" extended data, and classifying label strings. Most
 * helpers open their own transaction on the active document's database, so they can run inside or
 * outside a caller's transaction. IsWall depends on the shared wallbtrnames list, which is filled
 * on first use and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Data;
using System.Windows;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices.Core;
using DotNetARX;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace garsarex
{
    public partial class ghcl3
    {
        //试用DotNetARX
        [CommandMethod("GetDim")]
        public static void getdim()
        {
            // Only AutoCAD runtime exceptions are caught and shown; any other exception type
            // passes to the caller.
            try
            {
                Document acDoc = Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor ed = acDoc.Editor;

                using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
                {
                    // The returned layer id is assigned to every cloned dimension below, so the
                    // layer must exist before any clone is added.
                    ObjectId acLyrTblId = LayerTools.AddLayer(acCurDb, "_设计_尺寸标注");
                    LayerTools.SetLayerColor(acCurDb, "_设计_尺寸标注", 130);
                    //获取外轮廓，四线和轴线
                    var OutlineList = LinqToCAD.GetEntsInModelSpace<Polyline>(acCurDb).Where(b => b.Layer == "_设计_外轮廓闭线" || b.Layer == "_总图_四线" || b.Layer == "_设计_DOTE层轴线").Select(b => b.ObjectId).ToList();
                    //获取轴线中的线段
                    var AxislineList = LinqToCAD.GetEntsInModelSpace<Line>(acCurDb).Where(b => b.Layer == "_设计_外轮廓闭线" || b.Layer == "_总图_四线" || b.Layer == "_设计_DOTE层轴线").Select(b=>b.ObjectId).ToList();
                    // Matches the exact runtime type, so objects whose type derives from
                    // AlignedDimension are not collected.
                    var AlignedDimList = LinqToCAD.GetEntsInModelSpace(acCurDb).Where(d => d.GetType() == typeof(AlignedDimension)).Select(d => d.ObjectId).ToList();
                    foreach (ObjectId oid in AlignedDimList) {
                        var adim = (AlignedDimension)oid.GetObject(OpenMode.ForRead);
                        var xline1=adim.XLine1Point;
                        var xline2 = adim.XLine2Point;
                        // The outline list also holds polylines on two other layers, but only
                        // those on "_总图_四线" pass the check below.
                        foreach (ObjectId outoid in OutlineList)
                        {
                            Polyline outpl = outoid.GetObject(OpenMode.ForRead) as Polyline;
                            if (outpl.Layer == "_总图_四线")
                            {
                                Curve3d curve = outpl.GetGeCurve();
                                // A dimension qualifies when either extension-line origin lies
                                // within 0.0001 drawing units of the outline, e.g. a point 0.00005
                                // off the boundary is accepted.
                                var d1 = curve.GetDistanceTo(xline1);
                                var d2 = curve.GetDistanceTo(xline2);
                                if (d1<0.0001|| d2 < 0.0001)
                                {
                                    // The original dimension is left in place; the clone is a new
                                    // entity moved to the design dimension layer.
                                    var newdim = adim.Clone() as AlignedDimension;
                                    newdim.LayerId = acLyrTblId;
                                    acCurDb.AddToModelSpace(newdim);
                                    // Leaving the outline loop here means each dimension is copied
                                    // at most once, even if it touches several outlines.
                                    break;
                                }
                            }

                        }
                        foreach (ObjectId lineoid in AxislineList)
                        {
                        }
                    }

                    // Without this commit the cloned dimensions and the new layer settings are
                    // discarded when the transaction is disposed.
                    trans.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Application.ShowAlertDialog("出错了" + ex.ToString());
                return;
            }
        }
        //判断有没有此图层
        public static bool IsLayerName(string ln, string[] layernames)
        {
            bool matched = false;
            try
            {

                // No early exit: every name is still tested after a match, but the result stays
                // true once set.
                foreach (var s in layernames)
                {
                    // Wrapping the name in ".*" and upper-casing both sides gives a
                    // case-insensitive contains test, e.g. ln "a-wall-1" with name "wall" matches
                    // "A-WALL-1"; characters in a name keep their regex meaning.
                    Regex reg = new Regex(@".*" + s.ToUpper() + ".*", RegexOptions.Singleline);
                    if (reg.IsMatch(ln.ToUpper()))
                    {
                        matched = true;
                    }
                }
            }
            catch
            {
                // If building or matching a pattern throws, the result found so far is returned
                // instead of the exception.
                return matched;
            }
            return matched;
        }
        public static bool IsWall(BlockTableRecord btr)
        {
            bool wall = false;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // The cache is built only while it is empty; if no block qualifies it stays empty
                // and this scan runs again on the next call.
                if (wallbtrnames.Count == 0)
                {
                    // Block references are grouped by name, and only definitions referenced more
                    // than 50 times in model space are inspected as likely wall blocks.
                    var bers = LinqToCAD.GetEntsInModelSpace<BlockReference>(db);
                    //取引用数多于50的块
                    var btrids = bers.GroupBy(b => b.Name).Select(g => new { g = g, id = g.First().BlockTableRecord })
                        .OrderByDescending(a => a.g.Count()).Where(a => a.g.Count() > 50).Select(a=>new { id=a.id }).ToList();
                    foreach(var id in btrids)
                    {
                        BlockTableRecord btrtemp = db.TransactionManager.GetObject(id.id, OpenMode.ForRead) as BlockTableRecord;
                        foreach(ObjectId objids in btrtemp)
                        {
                            var ent = db.TransactionManager.GetObject(objids, OpenMode.ForRead) as Entity;
                            // A definition counts as a wall block as soon as one of its entities
                            // has a layer name containing "WALL" in any letter case.
                            if (ent.Layer.ToUpper().IndexOf("WALL") >= 0)
                            {
                                wallbtrnames.Add(btrtemp.Name);
                                break;
                            }
                        }
                    }
                }
                // A cache hit by block name answers immediately; otherwise the given definition's
                // own entities are scanned with the same layer test.
                if (wallbtrnames.Exists(b => b.ToString().Equals(btr.Name)))
                {
                    wall = true;
                }
                else
                {
                    foreach (ObjectId bloentoid in btr)
                    {
                        var bloent = db.TransactionManager.GetObject(bloentoid, OpenMode.ForRead) as Entity;
                        if (bloent.Layer.ToUpper().IndexOf("WALL") >= 0)
                        {
                            wall = true;
                            break;
                        }
                    }
                }
                // Nothing is modified here; the commit just closes the read transaction.
                trans.Commit();
            }
            return wall;
        }
        //写入原层、原色等扩展数据
        public static void setxdata(ref Entity ent, string other=" ")
        {
            // The current color index and layer are captured as "原色：" and "原层：" strings before
            // anything else, so they record the entity's state at tagging time.
            string innercolor = "原色：" + ent.ColorIndex.ToString();
            string layername = "原层：" + ent.Layer.ToString();
            // Uses the working database rather than the active document, so the entity must belong
            // to that database.
            Database acCurDb = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            using (Transaction tran = acCurDb.TransactionManager.StartTransaction())
            {
                // 打开注册程序表  
                RegAppTable regTable =
                    tran.GetObject(acCurDb.RegAppTableId, OpenMode.ForWrite) as RegAppTable;
                // Extended data must name a registered application, so "ghcl" is added to the
                // table once and reused afterwards.
                if (!regTable.Has("ghcl"))
                {
                    RegAppTableRecord regRecord = new RegAppTableRecord();
                    regRecord.Name = "ghcl";
                    regTable.Add(regRecord);
                    tran.AddNewlyCreatedDBObject(regRecord, true);  
                }  
                // Buffer layout is the 1001 application name followed by three 1000 strings:
                // layer, color, then the caller's extra text (a single space by default).
                ResultBuffer xdataBuffer = new ResultBuffer();  
                xdataBuffer.Add(new TypedValue(1001, "ghcl")); // 注册应用程序的名称  
                xdataBuffer.Add(new TypedValue(1000, layername)); // 扩展数据的字符串值  
                xdataBuffer.Add(new TypedValue(1000, innercolor));
                xdataBuffer.Add(new TypedValue(1000, other));
                // Setting XData needs the entity open for write, and it replaces any "ghcl" data
                // the entity already had.
                ent.XData = xdataBuffer;  
                tran.Commit();  
            }  

        }

        public static DBText getZH(Polyline pl,string layname,int color,string txtstlyename)
        {
            DBText TxtForReturns= null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Point3dList pts = new Point3dList();
            // Polyline vertices become the selection polygon; any bulges are ignored, so arcs are
            // treated as straight chords.
            for (int i = 0; i < pl.NumberOfVertices; i++)
            {
                pts.Add(pl.GetPoint3dAt(i));
            }
            // The filter narrows the polygon selection to TEXT on the given layer, color and text
            // style.
            SelectionFilter sfilter = new SelectionFilter(new TypedValueList { { DxfCode.LayerName, layname }, { DxfCode.Color, color }, { DxfCode.Start, "TEXT" }, { DxfCode.TextStyleName, txtstlyename } });                        
            PromptSelectionResult ssPmt = ed.SelectWindowPolygon(pts, sfilter);
            if (ssPmt.Status == PromptStatus.OK)
            {
                if (ssPmt.Value.Count>0)
                {
                    using (Transaction tran = doc.TransactionManager.StartTransaction())
                    {
                        foreach (ObjectId textoid in ssPmt.Value.GetObjectIds())
                        {
                            Entity ent = tran.GetObject(textoid, OpenMode.ForRead) as Entity;
                                // The properties are checked again and the type must be exactly
                                // DBText, so only plain single-line text is kept.
                                if (ent.Layer == layname && ent.ColorIndex == color && ent.GetType() == typeof(DBText))
                                {
                                    DBText text = ent as DBText;
                                    if (text.TextStyleName == txtstlyename)
                                    {
                                        // Each match overwrites the previous one, so the last
                                        // match in selection order is returned.
                                        TxtForReturns = text;
                                    }
                                }
                        }
                        tran.Commit();
                    }
                }
            }
            // Null when the prompt fails, nothing is selected or nothing passes the checks.
            return TxtForReturns;
        }

        /// <summary>
        /// 将选择的直线连接为多段线
        /// </summary>
        [CommandMethod("getspl")]
        public static void getselecttopolyline()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;//获取当前work document
            Database db = doc.Database;//获取当前数据库
            Editor ed = doc.Editor;//创建编辑器
            try
            {
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    PromptSelectionResult psr = ed.GetSelection(pso);
                    // Returning here disposes the transaction without a commit, so cancelling
                    // changes nothing.
                    if (psr.Status != PromptStatus.OK) { return; }
                    ObjectId[] ids = psr.Value.GetObjectIds();
                    List<Line> lines = new List<Line>();
                    foreach (var id in ids)
                    {
                        var ent = id.GetObject(OpenMode.ForRead) as Entity;
                        // Only objects of exact type Line are passed on; polylines and other
                        // entities in the selection are skipped.
                        if (ent.GetType() == typeof(Line))
                        {
                            lines.Add(ent as Line);
                        }
                    }
                    // The polyline built from the lines is added only when TraceOutline returns
                    // one; a null result leaves the drawing unchanged.
                    Polyline pline = TraceOutline(lines, null);
                    if (pline != null)
                    {
                        db.AddToModelSpace(pline);
                    }
                    trans.Commit();

                }
            }
            catch
            {
                // Every exception type is caught here and only a generic message is shown, without
                // details.
                Application.ShowAlertDialog("出错了");
            }
        }

        //检查实体有无XData
        public static bool hasxd(Entity ent)
        {
            Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;//获得当前文档编辑器
            Database database = Application.DocumentManager.MdiActiveDocument.Database;//获得当前文档数据库
            // The XData property returns the data of all registered applications together.
            ResultBuffer xds = ent.XData;
            if (xds != null)
            {
                System.Collections.IEnumerator enumerator = xds.GetEnumerator();
                int i = 0;
                while(enumerator.MoveNext())
                {
                    i++;
                }
                // The first item is an application name (1001), so a buffer with only that entry
                // counts as empty; e.g. the four items written by setxdata give true.
                if (i > 1) { return true; } else { return false; } ;
            }
            else {
                return false;
            }
        }
        //文字内容匹配
        public static string StringContentMatching(string sourse, string sourse2 = "")
        {
            Regex re1, re2;
            // With a second string, the two are tested for a building marker (#, ＃, 楼 or 座) and
            // whichever has one is preferred.
            if (sourse2 != "")
            {
                re1 = new Regex(@".*[#＃楼座]{1}.*", RegexOptions.Singleline);
                if (re1.IsMatch(sourse))
                {
                    return sourse;
                }
                else
                {
                    if (re1.IsMatch(sourse2))
                    {
                        return sourse2;
                    }
                    else
                    {
                        // Neither has a marker, so both are joined, e.g. ("A", "B") gives "AB",
                        // while ("3#", "住宅") gives "3#".
                        return sourse + sourse2;
                    }
                }
            }
            else
            {
                // A single text that contains =, ±, a dot, F, M or m is rejected as an elevation
                // or measurement.
                re2 = new Regex(@".*[=±.FMm]+.*", RegexOptions.Singleline);
                if (re2.IsMatch(sourse))
                {
                    return "";
                }
                // Any run of three or more digits also rejects the text.
                re2 = new Regex(@"[0-9]{3,}", RegexOptions.Singleline);
                if (re2.IsMatch(sourse))
                {
                    return "";
                }
                // Accepts a text made entirely of optional brackets, letters, digits, # and 楼,
                // e.g. "(3#楼)" or "12"; this pattern can match an empty string, so "" is returned
                // unchanged.
                re1 = new Regex(@"[(（]?[a-zA-Z]*[0-9]*[#＃]?[楼]?[)）]?", RegexOptions.Singleline);
                if (sourse == re1.Match(sourse).Value)
                {
                    return re1.Match(sourse).Value;
                }
                // Otherwise accepts any text ending in a room or building word such as 室, 库 or 座,
                // e.g. "配电室"; anything else yields "".
                re1 = new Regex(@"[(（]?.+[室房卫间站楼座所库]{1}[)）]?", RegexOptions.Singleline);
                if (sourse == re1.Match(sourse).Value)
                {
                    return re1.Match(sourse).Value;
                }
                else
                {
                    return "";
                }

            }
        }

        [CommandMethod("BBC")]
        public static void DimensionSegment()
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                bool notselectline = true;
                // Keeps prompting so several segments can be dimensioned in one command;
                // cancelling or any non-OK result ends the loop.
                while (notselectline == true)
                {
                    PromptEntityOptions peo = new PromptEntityOptions("请选择线段：");
                    peo.SetRejectMessage("不是多段线 或 直线。");
                    // Passing true means only these exact classes are accepted, and other picks
                    // get the reject message.
                    peo.AddAllowedClass(typeof(Polyline), true);
                    peo.AddAllowedClass(typeof(Line), true);
                    PromptEntityResult per = ed.GetEntity(peo);
                    if (per.Status == PromptStatus.OK)
                    {
                        using (Transaction trans = db.TransactionManager.StartTransaction())
                        {
                            Point3d ptpick = per.PickedPoint;    //取点击位置最近的点
                            // The style and layer are looked up or created on each pick inside its
                            // own transaction; GetCHDim later reads dimensions from this "尺寸标注"
                            // layer.
                            ObjectId bcstyleId = DimStyleTools.AddDimStyle(db, "biancang");
                            ObjectId acLyrTblId = LayerTools.AddLayer(db, "尺寸标注");
                            var ent = per.ObjectId.GetObject(OpenMode.ForRead) as Entity;
                            //如果是直线
                            AlignedDimension ad = new AlignedDimension();
                            // For a Line the whole line is measured from its start to end point,
                            // and the dimension line passes through the start point.
                            if (ent.GetType() == typeof(Line))
                            {
                                Line line = ent as Line;
                                //定义尺寸文字的位置
                                PromptPointOptions ppo = new PromptPointOptions("请点选放置文字位置：");
                                PromptPointResult ppr = ed.GetPoint(ppo);
                                if (ppr.Status == PromptStatus.OK)
                                {
                                    ad.DimensionStyle = bcstyleId;//设置尺寸标注形式
                                    ad.LayerId = acLyrTblId;
                                    //标注点1 = 实体第一个点
                                    ad.XLine1Point = line.StartPoint;
                                    //标注点2 = 实体第二个点
                                    ad.XLine2Point = line.EndPoint;
                                    ad.DimLinePoint = line.StartPoint;
                                    // The dimension text is placed exactly at the point the user
                                    // picked.
                                    ad.TextPosition = new Point3d(ppr.Value.X, ppr.Value.Y, ppr.Value.Z);
                                    db.AddToModelSpace(ad);
                                }
                            }
                            //如果是轻质
                            if (ent.GetType() == typeof(Polyline))
                            {
                                Polyline polyline = ent as Polyline;
                                //定义尺寸文字的位置
                                PromptPointOptions ppo = new PromptPointOptions("请点选放置文字位置：");
                                PromptPointResult ppr = ed.GetPoint(ppo);
                                if (ppr.Status == PromptStatus.OK)
                                {
                                    //根据距离确认线上的标注点
                                    Point3d p1 = polyline.GetGeCurve().GetClosestPointTo(ptpick).Point;
                                    // The point on the polyline nearest the pick is used to decide
                                    // which segment was meant and where the dimension line runs.
                                    int num = polyline.NumberOfVertices;
                                    Point3d pf = polyline.GetPoint3dAt(0);
                                    // pf trails one vertex behind, so segment i runs from vertex
                                    // i-1 to vertex i; the first segment found that contains the
                                    // nearest point is dimensioned and the loop stops.
                                    for (int i = 0; i < num; i++)
                                    {
                                        Point3d plp1 = polyline.GetPoint3dAt(i);
                                        LineSegment3d ls3d = new LineSegment3d(pf, plp1);
                                        if (ls3d.IsOn(p1))
                                        {
                                            ad.DimensionStyle = bcstyleId;
                                            ad.LayerId = acLyrTblId;
                                            ad.XLine1Point = pf;
                                            ad.XLine2Point = plp1;
                                            ad.DimLinePoint = p1;
                                            ad.TextPosition = new Point3d(ppr.Value.X, ppr.Value.Y, ppr.Value.Z);
                                            db.AddToModelSpace(ad);
                                            break;
                                        }
                                        pf = plp1;
                                    }
                                    //处理闭合的标注
                                    if (polyline.Closed)
                                    {
                                        // A closed polyline's final segment, from the last vertex
                                        // back to the first, is not covered by the loop and is
                                        // tested separately here.
                                        LineSegment3d ls3dt = new LineSegment3d(polyline.GetPoint3dAt(0), polyline.GetPoint3dAt(num - 1));
                                        if (ls3dt.IsOn(p1))
                                        {
                                            ad.DimensionStyle = bcstyleId;
                                            ad.LayerId = acLyrTblId;
                                            ad.XLine1Point = polyline.GetPoint3dAt(0);
                                            ad.XLine2Point = polyline.GetPoint3dAt(num - 1);
                                            ad.DimLinePoint = p1;        //标注点为最近的点
                                            ad.TextPosition = new Point3d(ppr.Value.X, ppr.Value.Y, ppr.Value.Z);
                                            db.AddToModelSpace(ad);
                                        }
                                    }
                                }

                            }
                            trans.Commit();
                        }
                    }
                    else
                    {
                        // Any non-OK result from the entity prompt, such as Escape, ends the
                        // command.
                        notselectline = false;
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Application.ShowAlertDialog("出错了" + ex.ToString());
            }
        }
    }
}
