/*
 * Builds a separate set of axis marks on the layer named GHCLENT.layer_dw_noprint instead of
 * tagging the drawn entities. It finds the axis-number block, collects lines plus the straight
 * pieces of exploded two-vertex polylines longer than 0.3, and copies axis blocks and label
 * circles, each circle with a centred text, onto that layer tagged type_axis_pos. Lines pointing
 * at a bubble within 40 units are copied there tagged type_building_axis and gathered in outDT.
 * Last, each axis's line copies are reduced to the dominant one or merged into one spanning line.
 * removeLimit, compared with entity counts on the layer, gates the block pass and the circle-based
 * line pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using DotNetARX;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// All work runs under one document lock and one transaction committed at the end.
        /// removeLimit counts the block and circle copies this call adds.
        /// </summary>
        public static void WriteAxisNumberZTforModeSpc()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            int removeLimit = 0;

            using (DocumentLock docLock = doc.LockDocument())
            {
                Transaction tr = db.TransactionManager.StartTransaction();
                // Every copy made below is placed on the returned layer by LayerId.
                ObjectId noprintlayer = LayerTools.AddLayer(db, GHCLENT.layer_dw_noprint);

                // The exact type comparison leaves out types derived from BlockReference, such as
                // tables.
                List<BlockReference> blockAll = db.GetEntsInModelSpace()
                    .Where(b => b.GetType() == typeof(BlockReference))
                    .Select(b => b as BlockReference)
                    .ToList();

                #region 找出轴线号块：块定义只含一个圆和一个属性定义
                string axisnumBlkName = "没有轴线号块";
                // Definitions are reached through references, so only blocks inserted in model
                // space can qualify. The first reference whose definition holds exactly one Circle
                // and one AttributeDefinition sets the name.
                foreach (BlockReference nextblock in blockAll)
                {
                    ObjectId objId = nextblock.BlockTableRecord;
                    BlockTableRecord objrecord = objId.GetObject(OpenMode.ForRead) as BlockTableRecord;
                    int e = 0;
                    string[] str = new string[2]; 
                    foreach (ObjectId id in objrecord)
                    {
                        DBObject o = id.GetObject(OpenMode.ForRead) as DBObject;
                        // As in findAxisBubbles, a third entity blanks both slots for good, so
                        // only two-entity definitions can match.
                        if (e > 1)
                        {
                            str[0] = "";
                            str[1] = "";
                        }
                        else
                        { str[e] = o.GetType().ToString(); }
                        e++;
                    }
                    if (!str[0].IsNullOrWhiteSpace())
                    {
                        if (((str[0] == typeof(Circle).ToString()) && (str[1] == typeof(AttributeDefinition).ToString())) ||
                        ((str[1] == typeof(Circle).ToString()) && (str[0] == typeof(AttributeDefinition).ToString())))
                        { axisnumBlkName = nextblock.Name; break; }
                    }

                }
                // Every reference with that name counts as an axis bubble.
                List<BlockReference> blockAxis = blockAll.Where(b => b.Name == axisnumBlkName).ToList();
                #endregion

                #region 提取所有线
                //从图中所有的线里，进行筛选::如原图的图签框，表格线，文本框框等---也可以是统计图中块轴线数据时保存的--记录线
                List<Line> lineAll = db.GetEntsInModelSpace<Line>().ToList();
                List<Line> lineRight = new List<Line>();
                List<GHCLENT> outDT = new List<GHCLENT>();
                // Exploding yields a Line for a straight segment and an Arc for a bulged one; only
                // Lines are kept. The pieces are new in-memory objects, not database entities.
                foreach (Polyline nextpoly in db.GetEntsInModelSpace<Polyline>().Where(b => b.NumberOfVertices == 2).ToList())
                {
                    DBObjectCollection dbocol = new DBObjectCollection();
                    nextpoly.Explode(dbocol);
                    Line linenext = new Line();
                    foreach (Entity en in dbocol)
                    {
                        Type t = en.GetType();
                        if (t == typeof(Line))
                        {
                            linenext = en as Line;
                            lineAll.Add(linenext);
                        }
                    }
                }
                lineRight = lineAll.Where(b => b.Length > 0.3).ToList();

                #endregion

                #region 提取轴线号块和圆圈轴号，并标出对应的轴线

                //统计图中已经生成的标轴线：要用LayerId，不能用Layer，计数时 ObjectId必须要用layerid;
                if (db.GetEntsInModelSpace<BlockReference>().Where(b => b.LayerId == noprintlayer).Select(b => b.ObjectId).ToList().Count()
                        < removeLimit + 1)
                {
                    //有标轴线块(轴线绑定块)
                    foreach (BlockReference nextNumAxisBlk in blockAxis)
                    {
                        // The block pass is reached only when no block reference sits on the
                        // no-print layer, since removeLimit is still 0 and the count must be below
                        // 1. tempText ends as the text of the last attribute reference.
                        string tempText = "";
                        foreach (ObjectId id in nextNumAxisBlk.AttributeCollection)
                        {
                            AttributeReference attRef = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                            if (attRef != null)
                            {
                                tempText = attRef.TextString;
                            }
                        }

                        // The clone, not the original reference, carries the tag, and each clone
                        // raises removeLimit by one.
                        BlockReference nbr = nextNumAxisBlk.Clone() as BlockReference;
                        nbr.LayerId = noprintlayer;
                        db.AddToModelSpace(nbr);
                        GHCLENT data = new GHCLENT(nbr.ObjectId);
                        data.readTag();
                        data.axis = tempText;
                        data.type = GHCLENT.type_axis_pos;
                        data.writeTag();


                        removeLimit++;
                    }

                    //用线进行标轴线：用精度0.0001来统一
                    foreach (Line nextlineRr in lineRight)
                    {
                        Point3d tempP3S = nextlineRr.StartPoint;
                        Point3d tempP3E = nextlineRr.EndPoint;

                        Point2d lineP2S = new Point2d(tempP3S.X, tempP3S.Y);
                        Point2d lineP2E = new Point2d(tempP3E.X, tempP3E.Y);
                        double line_l = nextlineRr.Length;
                        foreach (BlockReference bitem2 in blockAxis)
                        {

                            Point3d tempP3B = bitem2.Position;//找此块的坐标---line:b:line

                            Point2d pb = new Point2d(tempP3B.X, tempP3B.Y);

                            Line2d f00 = new Line2d(lineP2S, pb);
                            Line2d f01 = new Line2d(lineP2E, pb);
                            // As in writeAxisNumber, the test passes only when the block's
                            // insertion point lies on the infinite line through the segment.
                            if (f00.IsColinearTo(f01, new Tolerance(0.0001, 0.0010)))//表示此块在P2S，P2End连线上
                            {
                                double len1 = f00.GetLength(0, 1);//b_start
                                double len2 = f01.GetLength(0, 1);//b_end


                                // One end within 40 drawing units is enough here. For example,
                                // line (0,0)-(100,0) with a block at (-30,0) gives 30 and 130 and
                                // matches, while a block at (50,0) gives 50 and 50 and does not.
                                if (len1 <= 40 || len2 <= 40)
                                {
                                    string axisText = "";
                                    // A label is read only from blocks with exactly one attribute.
                                    // Otherwise axisText stays empty and the next block is tried.
                                    if (bitem2.AttributeCollection.Count == 1)
                                    {

                                        foreach (ObjectId id in bitem2.AttributeCollection)
                                        {
                                            AttributeReference attRef = tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                                            if (attRef != null)
                                            {
                                                axisText = attRef.TextString;
                                            }
                                        }

                                    }
                                    if (!axisText.IsNullOrWhiteSpace())
                                    {
                                        // The matched line is copied to the no-print layer and the
                                        // copy is recorded in outDT for merging. The break gives
                                        // each line at most one block-based copy.
                                        Line newposLine = nextlineRr.Clone() as Line;
                                        newposLine.LayerId = noprintlayer;
                                        db.AddToModelSpace(newposLine);
                                        GHCLENT data = new GHCLENT(newposLine.ObjectId);
                                        data.readTag();
                                        data.type = GHCLENT.type_building_axis;
                                        data.axis = axisText;
                                        data.writeTag();
                                        outDT.Add(data);

                                        break;
                                    }


                                }
                            }
                        }
                    }


                }

                {
                    // The circle section runs whatever the block pass did.
                    List<Circle> circleTemp1 = new List<Circle>();
                    List<Circle> circleAll = db.GetEntsInModelSpace()
                    .Where(b => b.GetType() == typeof(Circle))
                    .Select(b => b as Circle)
                    .ToList();
                    // Exact type matching leaves out AttributeDefinition, which derives from
                    // DBText.
                    List<DBText> textAll = db.GetEntsInModelSpace()
                    .Where(b => b.GetType() == typeof(DBText))
                    .Select(b => b as DBText)
                    .ToList();
                    //有标轴线块
                    var listR = circleAll.GroupBy(b => b.Radius)
                        .Select(g => new { g, r = g.First().Radius })
                        .Select(a => new { gm = a, c = a.g.Count() })
                        .OrderByDescending(a => a.c)
                        .Select(a => new { r = a.gm.r, c = a.c })
                        .ToList();
                    // Same ±5% band as findAxisBubbles, bounds excluded, but there is no minimum
                    // count of circles here.
                    List<Circle> circleSized = circleAll.Where(b => listR.First().r * 0.95 < b.Radius && listR.First().r * 1.05 > b.Radius).ToList();
                    if (circleSized.Count > 0)
                    {
                        foreach (Circle c in circleSized)
                        {
                            // A text counts only if its insertion Position is strictly inside the
                            // circle.
                            List<DBText> textList = textAll.Where(b =>
                                            b.Position.DistanceTo(c.Center) < c.Radius).ToList();
                            if (textList.Count == 1)
                            {
                                // The copied circle carries the label tag and joins circleTemp1,
                                // the only bubbles the line pass below uses.
                                Circle ccN = c.Clone() as Circle;
                                ccN.LayerId = noprintlayer;
                                db.AddToModelSpace(ccN);
                                GHCLENT data = new GHCLENT(ccN.ObjectId);
                                data.readTag();
                                data.type = GHCLENT.type_axis_pos;
                                data.axis = textList.First().TextString;
                                data.writeTag();
                                circleTemp1.Add(ccN);
                                // A new text goes at the circle centre with height 0.7 × radius
                                // (radius 4 gives 2.8). With middle alignment the text is placed
                                // by AlignmentPoint, so that is set to the centre as well.
                                DBText dbtN = new DBText();
                                dbtN.LayerId = noprintlayer;
                                dbtN.Position = c.Center;
                                dbtN.Height = c.Radius * 0.7;
                                dbtN.VerticalMode = TextVerticalMode.TextVerticalMid;
                                dbtN.HorizontalMode = TextHorizontalMode.TextMid;
                                dbtN.AlignmentPoint = dbtN.Position;
                                dbtN.TextString = data.axis;
                                db.AddToModelSpace(dbtN);
                                GHCLENT data1 = new GHCLENT(dbtN.ObjectId);
                                data1.readTag();
                                data1.type = GHCLENT.type_axis_pos;
                                data1.axis = data.axis;
                                data1.writeTag();
                                // Only the circle copy adds to removeLimit, not the text copy.
                                removeLimit++;
                            }

                        }

                    }

                    //有标轴线块(先用线进行标轴线)：轴线在内，用0.0001来统一
                    if (circleTemp1.Count > 0)
                    {
                        // The count includes this call's circle copies. On a run where the layer
                        // was empty, 2 block copies and 5 circle copies give removeLimit 7, and 5
                        // circles < 8 passes. The test fails once the layer holds more circles
                        // than removeLimit.
                        if (db.GetEntsInModelSpace<Circle>().Where(b => b.LayerId == noprintlayer).Select(b => b.ObjectId).ToList().Count()
                                < removeLimit + 1)
                        {
                            //用线进行标轴线
                            foreach (Line nextlineRr in lineRight)
                            {
                                Point3d tempP3S = nextlineRr.StartPoint;
                                Point3d tempP3E = nextlineRr.EndPoint;

                                Point2d lineP2S = new Point2d(tempP3S.X, tempP3S.Y);
                                Point2d lineP2E = new Point2d(tempP3E.X, tempP3E.Y);
                                var templ = nextlineRr.Length;

                                // There is no break, so a line gets one copy for each circle it
                                // matches.
                                foreach (Circle bitem2 in circleTemp1)
                                {

                                    Point3d tempP3B = bitem2.Center;//找此块的坐标---line:b:line

                                    Point2d pb = new Point2d(tempP3B.X, tempP3B.Y);

                                    Line2d f00 = new Line2d(lineP2S, pb);
                                    Line2d f01 = new Line2d(lineP2E, pb);
                                    if (f00.IsColinearTo(f01, new Tolerance(0.0001, 0.0010)))//表示此块在P2S，P2End连线上
                                    {
                                        double len1 = f00.GetLength(0, 1);//b_start
                                        double len2 = f01.GetLength(0, 1);//b_end


                                        if (len1 <= 40 || len2 <= 40)
                                        {
                                            Line newposLine = nextlineRr.Clone() as Line;
                                            newposLine.LayerId = noprintlayer;
                                            db.AddToModelSpace(newposLine);
                                            // The label is read back from the circle copy's tag,
                                            // written above.
                                            GHCLENT data = new GHCLENT(bitem2.ObjectId);
                                            data.readTag();
                                            GHCLENT datanew = new GHCLENT(newposLine.ObjectId);
                                            datanew.readTag();
                                            datanew.type = GHCLENT.type_building_axis;
                                            datanew.axis = data.axis;
                                            datanew.writeTag();
                                            outDT.Add(datanew);


                                        }
                                    }
                                }
                            }
                        }
                    }
                }




                #endregion

                #region 整理轴线11
                // The line copies are merged per distinct axis label.
                foreach (string axisname in outDT.GroupBy(b => b.axis).Select(g => g.First().axis).ToList())
                {
                    // Each copy is opened through its objId and sorted longest first, with its end
                    // coordinates kept for the bounding box.
                    var p = outDT.Select(b => new { b, line = b.objId.GetObject(OpenMode.ForRead) as Line }).Where(a => a.b.axis == axisname).OrderByDescending(a => a.line.Length)
                        .Select(a => new { l = a.line, p1x = a.line.StartPoint.X, p1y = a.line.StartPoint.Y, p2x = a.line.EndPoint.X, p2y = a.line.EndPoint.Y }).ToList();
                    if (p.Count > 1)
                    {
                        Line l1 = p[0].l;
                        Line l2 = p[1].l;
                        // The longest copy is dominant when it is more than twice the second and
                        // over 25 units; for example, 60 against 20. Then every other copy is
                        // erased, the loop stopping at index 1.
                        if ((l1.Length > (l2.Length * 2)) && l1.Length > 25)
                        {
                            for (int i = p.Count - 1; i > 0; i--)
                            {
                                Line lp = p[i].l;
                                lp.UpgradeOpen();
                                lp.Erase();
                            }
                        }
                        else
                        {
                            //坐标最大,最小值
                            double minX1 = p.Min(b => b.p1x);
                            // The minima and maxima below span all start and end points of the
                            // group, giving the group's bounding box.
                            double minY1 = p.Min(b => b.p1y);

                            double minXend = p.Min(b => b.p2x);
                            double minYend = p.Min(b => b.p2y);
                            double maxX1 = p.Max(b => b.p1x);
                            double maxY1 = p.Max(b => b.p1y);
                            double maxXend = p.Max(b => b.p2x);
                            double maxYend = p.Max(b => b.p2y);

                            double miX1 = minX1 < minXend ? minX1 : minXend;
                            double miY1 = minY1 < minYend ? minY1 : minYend;

                            double mX1 = maxX1 > maxXend ? maxX1 : maxXend;
                            double mY1 = maxY1 > maxYend ? maxY1 : maxYend;

                            // The longest copy's direction is taken with Z dropped. a2 is the
                            // box's main diagonal and a2v its other diagonal.
                            Vector2d a1v1 = l1.StartPoint.Convert2d(new Plane()) - l1.EndPoint.Convert2d(new Plane());
                            Vector2d a2 = new Point2d(miX1, miY1) - new Point2d(mX1, mY1);
                            Vector2d a2v = new Point2d(miX1, mY1) - new Point2d(mX1, miY1);
                            Line newLine = new Line();

                            // A copy parallel to a diagonal, in either sense within 0.0001 rad,
                            // yields a corner-to-corner line. For example, (15,0)-(40,0) and
                            // (0,0)-(10,0) give the box 0..40 by 0..0, vectors (-25,0) and
                            // (-40,0), angle 0, and the new line (0,0)-(40,0).
                            if (a1v1.GetAngleTo(a2) < 0.0001 || Math.Abs(a1v1.GetAngleTo(a2) - Math.PI) < 0.0001)
                            {
                                newLine = new Line(new Point3d(miX1, miY1, 0), new Point3d(mX1, mY1, 0));
                            }
                            else if (a1v1.GetAngleTo(a2v) < 0.0001 || Math.Abs(a1v1.GetAngleTo(a2v) - Math.PI) < 0.0001)
                            {
                                newLine = new Line(new Point3d(miX1, mY1, 0), new Point3d(mX1, miY1, 0));
                            }
                            // If neither diagonal matches, newLine stays a default Line of zero
                            // length, so nothing is added or erased. The 0.3 limit matches the
                            // earlier line filter.
                            if (newLine.Length > 0.3)
                            {
                                newLine.LayerId = noprintlayer;
                                db.AddToModelSpace(newLine);
                                // The fresh line's tag is written without readTag. Then all copies
                                // in the group are erased, the longest included, since the loop
                                // runs down to index 0.
                                GHCLENT data = new GHCLENT(newLine.ObjectId);
                                data.type = GHCLENT.type_building_axis;
                                data.axis = axisname;
                                data.writeTag();
                                for (int i = p.Count - 1; i > -1; i--)
                                {
                                    Line lp = p[i].l;
                                    lp.UpgradeOpen();
                                    lp.Erase();
                                }
                            }

                        }

                    }

                }
                #endregion
                // Committing keeps the copies, tags and erasures made above.
                tr.Commit();
            }


        }
    }
}
