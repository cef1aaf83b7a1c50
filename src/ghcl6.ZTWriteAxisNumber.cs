/*
 * Turns the axis grid drawn inside a block reference into tagged, hidden copies in model space.
 * After WriteAxisNumberZTforModeSpc runs, each model-space block reference that explodes into more
 * than five objects is searched in its definition for axis-number markers. A marker is either a
 * nested block whose definition is a circle and an attribute definition, or a circle of the
 * dominant radius holding one text. Lines whose extension passes through a marker close to one of
 * their ends are tagged with that axis in the definition. They are then copied into model space,
 * mapped by the block's scale, rotation and insertion offset, onto a layer that is switched off
 * and not plotted. The copied lines for each axis name are finally reduced to one line, and
 * everything is committed in one transaction.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using Autodesk.AutoCAD.Internal;
using System.Linq;
using System;
using DotNetARX;

namespace garsarex
{
    public partial class ghcl6
    {
        [CommandMethod("ZTWriteAxisNumber", CommandFlags.Redraw)]
        public static void ZTWriteAxisNumber()
        {
            // Runs before this command opens its own lock and transaction.
            WriteAxisNumberZTforModeSpc();
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var d = doc.Database;
            var e = doc.Editor;
            // noms keeps growing across all block references and is compared with the count of
            // marker copies already on the hidden layer.
            int noms = 0; //在模型空间中创建的轴线的编号
            using (doc.LockDocument())
            using (var t = d.TransactionManager.StartTransaction())
            {
                // The returned layer id is used both to configure the layer and as the LayerId of
                // every copy made below.
                var noprintlayer = LayerTools.AddLayer(d, GHCLENT.layer_dw_noprint);

                var lblks = ((from b
                              in LinqToCAD.GetEntsInModelSpace<BlockReference>(d)
                              select b).ToList());
                if (lblks != null && lblks.Count > 0)
                {

                    int jd = 0;
                    // The progress meter is reset once and advanced per block reference.
                    Utils.SetApplicationStatusBarProgressMeter("正在甄选总图轴线", 0, 100);
                    foreach (BlockReference br in lblks)
                    {
                        // Integer percentage: with 8 blocks, the third one gives 2 * 100 / 8 = 25.
                        Utils.SetApplicationStatusBarProgressMeter(jd++ * 100 / lblks.Count);
                        var gent = new GHCLENT(br.ObjectId);
                        // currzh, the zh value of the block reference, is copied onto every
                        // model-space object made from this block.
                        gent.readTag();
                        var currzh = gent.zh;
                        if (br != null)
                        {
                            // Exploding here only counts the pieces; each one is disposed at once
                            // and none is added to the database.
                            DBObjectCollection exploded = new DBObjectCollection();
                            br.Explode(exploded);
                            foreach (DBObject o in exploded) o.Dispose();
                            BlockTableRecord blockTable = t.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            if (blockTable != null && exploded.Count > 5)
                            {
                                var brp = br.Position;
                                var bps = new Point3d(brp.X, brp.Y, brp.Z);
                                // The Z scale factor serves as the single scale for copied
                                // geometry and for the 0.3 and 40 length thresholds.
                                var bs = br.ScaleFactors.get_Coordinate(2);
                                var rotation = br.Rotation;
                                var blkbasepoint = blockTable.Origin;
                                var blkbp = new Point3d(blkbasepoint.X, blkbasepoint.Y, blkbasepoint.Z);
                                // The vector from the definition origin to the insertion point is
                                // the last step of the copy transform. With origin (0,0,0),
                                // insertion (1000,500,0), scale 2 and no rotation, a definition
                                // point (10,0) becomes (20,0) and then (1020,500).
                                var basepnt2car = blkbp.GetVectorTo(bps);
                                // The hidden layer is switched off and made non-plotting each time
                                // a qualifying block is met, then downgraded back to read.
                                var lyr = noprintlayer.GetObject(OpenMode.ForWrite) as LayerTableRecord;
                                lyr.IsOff = true;
                                lyr.IsPlottable = false;
                                lyr.DowngradeOpen();
                                //判断是块参照方式轴线
                                var axisframe = new List<BlockReference>();
                                // Only block references placed directly in the definition are
                                // candidates for axis-number markers.
                                foreach (ObjectId item in blockTable)
                                {
                                    var en = item.GetObject(OpenMode.ForRead) as Entity;
                                    if (en != null)
                                    {
                                        if (en.GetType() == typeof(BlockReference))
                                        {
                                            axisframe.Add(en as BlockReference);
                                        }
                                    }
                                }
                                // Placeholder name that stays when no nested definition qualifies,
                                // leaving blkAxis empty.
                                var axisnumBlkName = "没有轴线号块";
                                foreach (var item in axisframe)
                                {
                                    var blkId = item.BlockTableRecord;
                                    var btr = blkId.GetObject(OpenMode.ForRead) as BlockTableRecord;
                                    // Records the type names of the first two entities; any third
                                    // entity clears both slots, so only definitions with exactly
                                    // two entities can pass the check below.
                                    int indexofEntInBlk = 0;
                                    var entlist = new string[] { "", "" };
                                    foreach (ObjectId p in btr)
                                    {
                                        var en = p.GetObject(OpenMode.ForRead) as Entity;
                                        if (indexofEntInBlk > 1)
                                        {
                                            entlist[0] = "";
                                            entlist[1] = "";
                                        }
                                        else
                                        {
                                            entlist[indexofEntInBlk] = en.GetType().ToString();
                                        }
                                        indexofEntInBlk++;
                                    }
                                    // A one-entity definition leaves the second slot empty and
                                    // fails, so a match needs exactly a circle and an attribute
                                    // definition, in either order. The first match ends the
                                    // search.
                                    if (!Tools.IsNullOrWhiteSpace(entlist[0]))
                                    {
                                        if ((entlist[0] == typeof(Circle).ToString() && entlist[1] == typeof(AttributeDefinition).ToString()) ||
                                            (entlist[1] == typeof(Circle).ToString() && entlist[0] == typeof(AttributeDefinition).ToString()))
                                        {
                                            axisnumBlkName = item.Name;
                                            break;
                                        }
                                    }
                                }
                                // Every nested reference to the matched definition counts as an
                                // axis-number marker.
                                var blkAxis = axisframe.Where(b => b.Name == axisnumBlkName).ToList();
                                var lxp = new List<Line>();
                                var lxpf = new List<Line>();
                                var blockEnt = new GHCLENT(br.ObjectId);
                                var gs = new List<GHCLENT>();
                                if (blkAxis.Count > 0)
                                {
                                    // Two-vertex polylines are exploded so that their straight
                                    // pieces can be handled as Line entities; any non-Line pieces
                                    // are ignored.
                                    var pxClean = new List<Polyline>();
                                    var pxline = new List<Line>();
                                    foreach (ObjectId item in blockTable)
                                    {
                                        var pl = item.GetObject(OpenMode.ForRead) as Polyline;
                                        if (pl != null && pl.NumberOfVertices == 2)
                                        {
                                            pxClean.Add(pl);
                                            DBObjectCollection pieces = new DBObjectCollection();
                                            pl.Explode(pieces);
                                            Line l = new Line();
                                            foreach (var u in pieces)
                                            {
                                                if (u.GetType() == typeof(Line))
                                                {
                                                    l = u as Line;
                                                    pxline.Add(l);
                                                }
                                            }
                                        }
                                    }
                                    //清除炸开的多段线
                                    blockTable.UpgradeOpen();
                                    // The source polylines are erased and the new lines appended,
                                    // which changes the block definition itself when the
                                    // transaction commits.
                                    foreach (var polyline in pxClean)
                                    {
                                        polyline.UpgradeOpen();
                                        polyline.Erase(true);
                                    }
                                    foreach (var line in pxline)
                                    {
                                        blockTable.AppendEntity(line);
                                        t.AddNewlyCreatedDBObject(line, true);
                                    }
                                    blockTable.DowngradeOpen();
                                    //开始处理轴线
                                    foreach (ObjectId item in blockTable)
                                    {
                                        // lxp is declared once per block reference, so lines
                                        // collected here stay in it for the circle branch below.
                                        var ent = item.GetObject(OpenMode.ForRead) as Entity;
                                        if (ent != null)
                                        {
                                            if (ent.GetType() == typeof(Line))
                                            {
                                                lxp.Add(ent as Line);
                                            }
                                        }
                                    }
                                    // Drops lines whose scaled length is 0.3 or less.
                                    lxpf = (from b
                                            in lxp
                                            where b.Length * bs > 0.3
                                            select b).ToList();

                                    // Counts marker copies already in model space, recognised as
                                    // block references on the hidden layer.
                                    var axisMarkIds = (from b
                                               in LinqToCAD.GetEntsInModelSpace<BlockReference>(d)
                                               where b.LayerId == noprintlayer
                                               select b.ObjectId).ToList();
                                    blockEnt.readTag();
                                    // Processing runs when the block has no axis flag yet, or when
                                    // the hidden layer holds fewer marker copies than noms + 1.
                                    // For the first block, with noms 0 and no copies yet, 0 < 1
                                    // lets it run even if it is already flagged.
                                    if (Tools.IsNullOrWhiteSpace(blockEnt.axis) || axisMarkIds.Count < noms + 1)
                                    {
                                        // Flags the block so the first condition is false on later
                                        // runs; an existing type is kept.
                                        blockEnt.axis = "has";
                                        blockEnt.type = Tools.IsNullOrWhiteSpace(blockEnt.type) ? GHCLENT.type_building_axis : blockEnt.type;
                                        blockEnt.writeTag();
                                        foreach (BlockReference blockobj in blkAxis)
                                        {
                                            string axisnum = "";
                                            // When a marker has several attributes, the last one's
                                            // text wins.
                                            foreach (ObjectId id in blockobj.AttributeCollection)
                                            {
                                                AttributeReference obj = t.GetObject(id, OpenMode.ForRead) as AttributeReference;  //id为AttributeReference  的对象ID
                                                if (obj != null)
                                                {
                                                    axisnum = obj.TextString;
                                                }
                                            }
                                            //GET实际轴线信息
                                            var zx = new GHCLENT(blockobj.ObjectId);//获取轴线的属性
                                            // Tags the nested marker inside the definition, not a
                                            // model-space object.
                                            zx.readTag();
                                            zx.axis = axisnum;
                                            zx.type = GHCLENT.type_axis_pos;
                                            zx.writeTag();

                                            //插入轴线演示图
                                            BlockReference block1 = blockobj.Clone() as BlockReference;
                                            // Scale about the definition origin, then rotate about
                                            // the UCS Z axis through the same point, then move by
                                            // the origin-to-insertion vector; this order maps
                                            // definition coordinates to model space.
                                            block1.TransformBy(Matrix3d.Scaling(bs, blkbp));//按图块自己插入比例
                                            var cs = e.CurrentUserCoordinateSystem;
                                            var csin = cs.CoordinateSystem3d; //UCS的坐标系统信息
                                            block1.TransformBy(Matrix3d.Rotation(rotation, csin.Zaxis, blkbp));//按图块插入角度
                                            block1.TransformBy(Matrix3d.Displacement(basepnt2car));//重定位到远点
                                            block1.LayerId = noprintlayer;
                                            // AddToModelSpace gives the clone an ObjectId, which
                                            // the tag object below needs.
                                            d.AddToModelSpace(block1);

                                            // The copy's tag carries the axis name and zh; each
                                            // copy adds one to noms.
                                            var zx2 = new GHCLENT(block1.ObjectId);
                                            zx2.type = GHCLENT.type_axis_pos;
                                            zx2.axis = axisnum;
                                            zx2.zh = currzh;
                                            zx2.readTag();
                                            zx2.writeTag();
                                            noms++;
                                        }
                                        // Each long line is tested against every marker until one
                                        // matches.
                                        foreach (var l in lxpf)
                                        {
                                            var p1 = l.StartPoint;
                                            var p2 = l.EndPoint;
                                            Point2d sp = new Point2d(p1.X, p1.Y);
                                            Point2d ep = new Point2d(p2.X, p2.Y);
                                            foreach (BlockReference bra in blkAxis)
                                            {
                                                var pa = bra.Position;
                                                Point2d pb = new Point2d(pa.X, pa.Y);
                                                Line2d l1 = new Line2d(sp, pb);
                                                Line2d l2 = new Line2d(ep, pb);
                                                // The two 2D lines share the marker point, so they
                                                // are colinear within tolerance only when the marker
                                                // lies on the extension of the axis line.
                                                if (l1.IsColinearTo(l2, new Tolerance(0.0001, 0.001)))
                                                {
                                                    var l1l = l1.GetLength(0, 1);
                                                    var l2l = l2.GetLength(0, 1);
                                                    // GetLength(0,1) measures each Line2d between
                                                    // parameters 0 and 1; the match needs either measure
                                                    // times bs to be at most 40. With bs 1, 35 passes
                                                    // and 60 fails.
                                                    if (l1l * bs <= 40 || l2l * bs <= 40)
                                                    {
                                                        var axisname = "";
                                                        // A name is read only from markers with exactly one
                                                        // attribute; a blank name moves on to the next
                                                        // marker.
                                                        if (bra.AttributeCollection.Count == 1)
                                                        {
                                                            foreach (ObjectId id in bra.AttributeCollection)
                                                            {
                                                                AttributeReference obj = t.GetObject(id, OpenMode.ForRead) as AttributeReference;  //id为AttributeReference  的对象ID
                                                                if (obj != null)
                                                                {
                                                                    axisname = obj.TextString;
                                                                }
                                                            }
                                                        }
                                                        if (Tools.IsNullOrWhiteSpace(axisname))
                                                            continue;
                                                        // Tags the definition line and then places a
                                                        // transformed clone on the hidden layer, the same
                                                        // way the marker copies are placed.
                                                        var zx = new GHCLENT(l.ObjectId);//获取轴线的属性
                                                        zx.readTag();
                                                        zx.type = GHCLENT.type_building_axis;
                                                        zx.axis = axisname;
                                                        zx.writeTag();
                                                        //GET实际轴线信息
                                                        var blockobj = l.Clone() as Line;
                                                        blockobj.TransformBy(Matrix3d.Scaling(bs, blkbp));//按图块自己插入比例
                                                        var cs = e.CurrentUserCoordinateSystem;
                                                        var csin = cs.CoordinateSystem3d; //UCS的坐标系统信息
                                                        blockobj.TransformBy(Matrix3d.Rotation(rotation, csin.Zaxis, blkbp));//按图块插入角度
                                                        blockobj.TransformBy(Matrix3d.Displacement(basepnt2car));//重定位到远点
                                                                                                                    //插入轴线演示图
                                                        blockobj.LayerId = noprintlayer;
                                                        d.AddToModelSpace(blockobj);

                                                        // Only type and zh are assigned here, so the clone's
                                                        // axis value is whatever readTag returns for the new
                                                        // object; gs later groups on that value.
                                                        var zx2 = new GHCLENT(blockobj.ObjectId);
                                                        zx2.readTag();
                                                        zx2.type = GHCLENT.type_building_axis;
                                                        zx2.zh = currzh;
                                                        zx2.writeTag();
                                                        gs.Add(zx2);
                                                        // A line is bound to the first matching marker only.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                //如果遇到圆圈轴线参考点
                                var circlelist = new List<Circle>();
                                var referCircle = new List<Circle>();
                                var numlist = new List<DBText>();
                                // Collects circles and single-line texts lying directly in the
                                // definition, for the circle-marker form.
                                foreach (ObjectId item in blockTable)
                                {
                                    var ent = item.GetObject(OpenMode.ForRead) as Entity;
                                    if (ent != null)
                                    {
                                        if (ent.GetType() == typeof(Circle))
                                        {
                                            circlelist.Add(ent as Circle);
                                        }
                                        if (ent.GetType() == typeof(DBText))
                                        {
                                            numlist.Add(ent as DBText);
                                        }
                                    }

                                }
                                //按半径分组后的圆轴线轴号定位点
                                var listR = (from b
                                            in circlelist
                                            group b by b.Radius into g
                                            select new { a = g, c = g.First() } into a
                                            select new { r = a.c.Radius, c = a.a.Count() } into rc
                                            orderby rc.c descending
                                            select new KeyValuePair<double, int>(rc.r, rc.c)).ToList();
                                //取半径组里定位占比最大的一组（可能有多个）
                                var cl = (from b
                                          in circlelist
                                          where listR.First().Key * 0.95 < b.Radius && listR.First().Key * 1.05 > b.Radius
                                          select b).ToList();
                                // listR holds the distinct exact radii ordered by frequency, and
                                // cl keeps the circles within 5 percent of the most frequent
                                // radius. For radius 400, circles with 380 < r < 420 are kept.
                                if (cl.Count > 0)
                                {
                                    //先把轴号存起来
                                    foreach (var c in cl)
                                    {
                                        // A text counts as inside the circle when its insertion
                                        // point is closer to the centre than the radius.
                                        var axnm = (from b
                                                    in numlist
                                                    where b.Position.DistanceTo(c.Center) < c.Radius
                                                    select b).ToList();
                                        // Only circles with exactly one inside text become
                                        // markers, tagged in the definition with that text as the
                                        // axis name.
                                        if (axnm.Count == 1)
                                        {
                                            //插入圆轴线轴号名（GHCLENT）
                                            var zx = new GHCLENT(c.ObjectId);
                                            zx.readTag();
                                            zx.type = GHCLENT.type_axis_pos;
                                            zx.axis = axnm.First().TextString;
                                            zx.writeTag();
                                            referCircle.Add(c);
                                        }
                                    }
                                }
                                // The same explode-and-collect sequence as the nested-block
                                // branch, run for circle markers.
                                if (referCircle.Count > 0)
                                {
                                    var pxClean = new List<Polyline>();
                                    var pxline = new List<Line>();
                                    foreach (ObjectId item in blockTable)
                                    {
                                        var pl = item.GetObject(OpenMode.ForRead) as Polyline;
                                        if (pl != null && pl.NumberOfVertices == 2)
                                        {
                                            pxClean.Add(pl);
                                            DBObjectCollection pieces = new DBObjectCollection();
                                            pl.Explode(pieces);
                                            Line l = new Line();
                                            foreach (var u in pieces)
                                            {
                                                if (u.GetType() == typeof(Line))
                                                {
                                                    l = u as Line;
                                                    pxline.Add(l);
                                                }
                                            }
                                        }
                                    }
                                    //清除炸开的多段线
                                    blockTable.UpgradeOpen();
                                    foreach (var polyline in pxClean)
                                    {
                                        polyline.UpgradeOpen();
                                        polyline.Erase(true);
                                    }
                                    foreach (var line in pxline)
                                    {
                                        blockTable.AppendEntity(line);
                                        t.AddNewlyCreatedDBObject(line, true);
                                    }
                                    blockTable.DowngradeOpen();
                                    //开始处理轴线
                                    foreach (ObjectId item in blockTable)
                                    {
                                        var ent = item.GetObject(OpenMode.ForRead) as Entity;
                                        if (ent != null)
                                        {
                                            if (ent.GetType() == typeof(Line))
                                            {
                                                lxp.Add(ent as Line);
                                            }
                                        }
                                    }
                                    lxpf = (from b
                                            in lxp
                                            where b.Length * bs > 0.3
                                            select b).ToList();
                                    // Here the existing copies are counted as circles on the
                                    // hidden layer, since this branch copies circles rather than
                                    // block references.
                                    var axisMarkIds = (from b
                                               in LinqToCAD.GetEntsInModelSpace<Circle>(d)
                                               where b.LayerId == noprintlayer
                                               select b.ObjectId).ToList();
                                    blockEnt.readTag();
                                    // The same run condition as the block-marker branch, using the
                                    // circle count and the shared noms.
                                    if (Tools.IsNullOrWhiteSpace(blockEnt.axis) || axisMarkIds.Count < noms + 1)
                                    {
                                        blockEnt.axis = "has";
                                        blockEnt.type = Tools.IsNullOrWhiteSpace(blockEnt.type) ? GHCLENT.type_building_axis : blockEnt.type;
                                        blockEnt.writeTag();
                                        // Each circle copy gets a centred text showing its axis
                                        // name, both on the hidden layer.
                                        foreach (Circle c in referCircle)
                                        {
                                            //插入轴线演示图
                                            Circle block1 = c.Clone() as Circle;
                                            block1.TransformBy(Matrix3d.Scaling(bs, blkbp));//按图块自己插入比例
                                            var cs = e.CurrentUserCoordinateSystem;
                                            var csin = cs.CoordinateSystem3d; //UCS的坐标系统信息
                                            block1.TransformBy(Matrix3d.Rotation(rotation, csin.Zaxis, blkbp));//按图块插入角度
                                            block1.TransformBy(Matrix3d.Displacement(basepnt2car));//重定位到远点
                                            block1.LayerId = noprintlayer;
                                            d.AddToModelSpace(block1);
                                            var text = new DBText();//生成文字
                                            text.LayerId = noprintlayer;
                                            text.Position = block1.Center;
                                            // Text height is 0.7 of the transformed radius: radius
                                            // 400 at scale 2 becomes 800, so the height is 560.
                                            text.Height = block1.Radius * 0.7;
                                            text.VerticalMode = TextVerticalMode.TextVerticalMid;
                                            text.HorizontalMode = TextHorizontalMode.TextMid;
                                            // With middle-centre alignment, AlignmentPoint places
                                            // the text, so it is set to the same centre point.
                                            text.AlignmentPoint = text.Position;
                                            // The axis name comes from the tag written on the
                                            // definition circle during marker detection.
                                            var zx = new GHCLENT(c.ObjectId);
                                            zx.readTag();
                                            text.TextString = zx.axis;
                                            d.AddToModelSpace(text);
                                            var zx2 = new GHCLENT(text.ObjectId);
                                            zx2.readTag();
                                            zx2.type = GHCLENT.type_axis_pos;
                                            zx2.axis = zx.axis;
                                            zx2.zh = currzh;
                                            zx2.writeTag();
                                            noms++;
                                        }
                                        foreach (var l in lxpf)
                                        {
                                            var p1 = l.StartPoint;
                                            var p2 = l.EndPoint;
                                            Point2d sp = new Point2d(p1.X, p1.Y);
                                            Point2d ep = new Point2d(p2.X, p2.Y);
                                            foreach (Circle cr in referCircle)
                                            {
                                                var pa = cr.Center;
                                                Point2d pb = new Point2d(pa.X, pa.Y);
                                                Line2d l1 = new Line2d(sp, pb);
                                                Line2d l2 = new Line2d(ep, pb);
                                                // The same colinearity and 40-unit end-distance test
                                                // as for block markers, against circle centres.
                                                if (l1.IsColinearTo(l2, new Tolerance(0.0001, 0.001)))
                                                {
                                                    var l1l = l1.GetLength(0, 1);
                                                    var l2l = l2.GetLength(0, 1);
                                                    if (l1l * bs <= 40 || l2l * bs <= 40)
                                                    {
                                                        //GET实际轴线信息
                                                        var blockobj = l.Clone() as Line;
                                                        blockobj.TransformBy(Matrix3d.Scaling(bs, blkbp));//按图块自己插入比例
                                                        var cs = e.CurrentUserCoordinateSystem;
                                                        var csin = cs.CoordinateSystem3d; //UCS的坐标系统信息
                                                        blockobj.TransformBy(Matrix3d.Rotation(rotation, csin.Zaxis, blkbp));//按图块插入角度
                                                        blockobj.TransformBy(Matrix3d.Displacement(basepnt2car));//重定位到远点
                                                                                                                    //插入轴线演示图
                                                        blockobj.LayerId = noprintlayer;
                                                        d.AddToModelSpace(blockobj);
                                                        // The axis name comes from the marker circle's tag
                                                        // and is set explicitly on the copied line.
                                                        var update = new GHCLENT(cr.ObjectId);
                                                        update.readTag();
                                                        var zx = new GHCLENT(blockobj.ObjectId);
                                                        zx.readTag();
                                                        zx.type = GHCLENT.type_building_axis;
                                                        zx.axis = update.axis;
                                                        zx.zh = currzh;
                                                        zx.writeTag();
                                                        gs.Add(zx);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                //尝试生成轴线
                                var axisNames = (from b
                                        in gs
                                        group b by b.axis into g
                                        select g.First().axis).ToList();
                                // axisNames holds each distinct axis value in gs; the copied lines
                                // of each name are merged below.
                                foreach (var axisname in axisNames)
                                {
                                    // Reopens the copied lines by objId, longest first, keeping
                                    // their endpoint coordinates.
                                    var axisLines = (from b
                                               in gs
                                               where b.axis == axisname
                                               let c = b.objId.GetObject(OpenMode.ForRead) as Line
                                               orderby c.Length descending
                                               select new { b, line = c } into a
                                               select new { line = a.line, p1x = a.line.StartPoint.X, p1y = a.line.StartPoint.Y, p2x = a.line.EndPoint.X, p2y = a.line.EndPoint.Y }).ToList();
                                    // A name with only one copied line is left as it is.
                                    if (axisLines.Count > 1)
                                    {
                                        var firl = axisLines[0].line;
                                        var lastl = axisLines[1].line;
                                        // A dominant line, more than twice the second and longer
                                        // than 25, is kept alone.
                                        if (firl.Length > lastl.Length * 2 && firl.Length > 25)
                                        {
                                            //删除全部多余数据
                                            for (int i = axisLines.Count - 1; i > 0; i--)
                                            {
                                                // The loop stops before index 0, so the longest line
                                                // survives.
                                                var tmpline = axisLines[i].line;
                                                if (!tmpline.IsWriteEnabled) tmpline.UpgradeOpen();
                                                tmpline.Erase();
                                            }
                                        }
                                        else
                                        {
                                            // Bounding box over all endpoints of the lines for
                                            // this name.
                                            var min_p1x = axisLines.Min(b => b.p1x);
                                            var min_p1y = axisLines.Min(b => b.p1y);
                                            var min_p2x = axisLines.Min(b => b.p2x);
                                            var min_p2y = axisLines.Min(b => b.p2y);
                                            var max_p1x = axisLines.Max(b => b.p1x);
                                            var max_p1y = axisLines.Max(b => b.p1y);
                                            var max_p2x = axisLines.Max(b => b.p2x);
                                            var max_p2y = axisLines.Max(b => b.p2y);
                                            var se_min_x = min_p1x < min_p2x ? min_p1x : min_p2x;
                                            var se_min_y = min_p1y < min_p2y ? min_p1y : min_p2y;
                                            var se_max_x = max_p1x > max_p2x ? max_p1x : max_p2x;
                                            var se_max_y = max_p1y > max_p2y ? max_p1y : max_p2y;
                                            //a是最长线的向量，vb和c是外包矩形两条对角线的向量
                                            var a = firl.StartPoint.Convert2d(new Plane()) - firl.EndPoint.Convert2d(new Plane());
                                            // vb and c are the two diagonals of the bounding box;
                                            // a merged line is made only when the longest line is
                                            // parallel to one of them.
                                            var vb = new Point2d(se_min_x, se_min_y) - new Point2d(se_max_x, se_max_y);
                                            var c = new Point2d(se_min_x, se_max_y) - new Point2d(se_max_x, se_min_y);
                                            Line l = new Line();
                                            // GetAngleTo returns an angle between 0 and pi, so
                                            // parallel vectors give nearly 0 and opposite ones
                                            // nearly pi. With segments (0,0)-(100,0) and
                                            // (150,0)-(300,0), the box is 0..300 by 0..0, vb is
                                            // parallel to the longer segment, and the merged line
                                            // is (0,0)-(300,0).
                                            if (a.GetAngleTo(vb) < 0.0001 || Math.Abs(a.GetAngleTo(vb) - 3.1415926535) < 0.0001)
                                            {
                                                l = new Line(new Point3d(se_min_x, se_min_y, 0), new Point3d(se_max_x, se_max_y, 0));
                                            }
                                            else if (a.GetAngleTo(c) < 0.0001 || Math.Abs(a.GetAngleTo(c) - 3.1415926535) < 0.0001)
                                            {
                                                l = new Line(new Point3d(se_min_x, se_max_y, 0), new Point3d(se_max_x, se_min_y, 0));
                                            }
                                            // When neither diagonal matches, l stays a default
                                            // Line, which fails this length test, and the pieces
                                            // are left untouched.
                                            if (l.Length > 0.300)
                                            {
                                                l.LayerId = noprintlayer;
                                                d.AddToModelSpace(l);
                                                new GHCLENT(l.ObjectId) { type = GHCLENT.type_building_axis, axis = axisname, zh = currzh }.writeTag();
                                                // After the merged line is added, every piece is
                                                // erased, including the longest.
                                                for (int i = axisLines.Count - 1; i > -1; i--)
                                                {
                                                    var tmpline = axisLines[i].line;
                                                    if (!tmpline.IsWriteEnabled) tmpline.UpgradeOpen();
                                                    tmpline.Erase();
                                                }
                                            }
                                        }

                                    }
                                }
                            }
                        }
                    }
                    // Restores the status bar after all block references are processed.
                    Utils.RestoreApplicationStatusBar();
                }
                else
                {
                    // Reached only when model space has no block references.
                    e.WriteMessage("\n没有数据或没有先显示【规划测量】侧边栏");
                }
                // One commit applies the definition edits, the tags and the model-space copies
                // together.
                t.Commit();
            }
        }
    }
}
