/*
 * Copies geometry from the DOOR, WALL and WINDOW layers onto an outline layer as the getwall
 * command. It creates two outline layers. It then explodes every model-space block reference. From
 * blocks passing IsNeedBlockReference that break into more than 50 pieces, it gathers lines on
 * those layers, looking one nesting level deeper. Small blocks on the WINDOW layer become outline
 * lines, either as two parallel lines spanning the block's X scale or as their own exploded lines.
 * Next it clones every model-space line on the three layers, and every text matching zh's layer,
 * colour, style and height. All additions run in one transaction, committed at the end or aborted
 * when an AutoCAD runtime exception is caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DotNetARX;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace garsarex
{
    public partial class ghcl3
    {

        [CommandMethod("getwall")]
        public static void GetWall()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;//获取当前图纸
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // gettextstyle is called before the transaction opens; the text query near the end
            // compares against zh.layername, zh.color, zh.textstylename and zh.hight, so those
            // values must be in place by the time that query runs.
            gettextstyle("【层次】");

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Two layers are created, the first with colour index 1 and the second with colour
                // index 7. Only the second layer's id is kept, so every entity this command adds
                // lands on the second layer and nothing here places entities on the first.
                LayerTools.AddLayer(db, "墙外轮廓线_设计");
                LayerTools.SetLayerColor(db, "墙外轮廓线_设计", 1);
                ObjectId outlineLayerId = LayerTools.AddLayer(db, "墙外轮廓线_设计（单体）");
                LayerTools.SetLayerColor(db, "墙外轮廓线_设计（单体）", 7);
                try
                {
                    // strs serves as both the block filter handed to IsNeedBlockReference and the
                    // layer filter handed to IsLayerName; layeraxis holds the same three names for
                    // the Exists test in the line query after the loop.
                    string[] strs = new string[] { "DOOR", "WALL", "WINDOW" };
                    List<string> layeraxis = new List<string>();
                    layeraxis.AddRange(strs);
                    // The block references are gathered into a list before anything is added, and
                    // the loop only adds lines, so the list never changes while it is walked.
                    List<BlockRefInfo<string, ObjectId, ObjectId>> all = (from b in db.GetEntsInModelSpace<BlockReference>()
                                                                select new BlockRefInfo<string, ObjectId, ObjectId>(b.Name, b.BlockTableRecord, b.ObjectId)).ToList();

                    // t counts every block that passes IsNeedBlockReference, whatever its exploded
                    // size, and is reported after the commit.
                    int t = 0;
                    foreach (BlockRefInfo<string, ObjectId, ObjectId> a in all)
                    {

                        BlockTableRecord blocktable = trans.GetObject(a.Blockid, OpenMode.ForRead) as BlockTableRecord;
                        BlockReference block1 = trans.GetObject(a.BlockR_Id, OpenMode.ForRead) as BlockReference;
                        DBObjectCollection dbobts = new DBObjectCollection();
                        // Every reference is exploded, even ones the filter rejects, because the
                        // piece count also drives the small-block WINDOW branch further down.
                        // Explode yields new entities outside the database; only those later
                        // passed to AddToModelSpace end up in the drawing.
                        block1.Explode(dbobts);
                        List<Entity> nlines = new List<Entity>();
                        if (IsNeedBlockReference(block1, strs))
                        {//转换炸开大于50的大坞
                            // Only large blocks, with more than 50 exploded pieces, are harvested
                            // here; a filtered block with 50 or fewer pieces adds nothing in this
                            // branch and is only counted.
                            if (dbobts.Count > 50)
                            {
                                foreach (Entity dbob in dbobts)
                                {
                                    if (dbob != null)
                                    {
                                        Entity dbob1 = dbob;

                                        // A piece is kept only if its upper-cased layer passes
                                        // IsLayerName and its type is exactly Line; the GetType
                                        // equality excludes any class derived from Line.
                                        if (IsLayerName(dbob1.Layer.ToString().ToUpper(), strs) && dbob1.GetType() == typeof(Line))
                                        {
                                            nlines.Add(dbob1);
                                        }
                                        // A block reference nested inside a large block is
                                        // exploded one level further. If it also has more than 50
                                        // pieces, its qualifying lines join nlines and continue
                                        // skips the WINDOW handling for it; deeper nesting is not
                                        // followed.
                                        if (dbob1.GetType() == typeof(BlockReference))
                                        {
                                            BlockReference block = dbob1 as BlockReference;

                                            DBObjectCollection dbobts1 = new DBObjectCollection();
                                            block.Explode(dbobts1);
                                            if (dbobts1.Count > 50)
                                            {
                                                foreach (Entity dbob2 in dbobts1)
                                                {
                                                    if (dbob2 != null)
                                                    {
                                                        Entity dbob3 = dbob2;
                                                        if (IsLayerName(dbob3.Layer.ToString().ToUpper(), strs) && dbob3.GetType() == typeof(Line))
                                                        {
                                                            nlines.Add(dbob3);
                                                        }
                                                    }

                                                }
                                                continue;
                                            }

                                            // A nested block with 50 or fewer pieces is converted
                                            // only when its layer is exactly WINDOW
                                            // (case-sensitive comparison); nested blocks on other
                                            // layers contribute nothing.
                                            if (block.Layer == "WINDOW")
                                            {
                                                LayerTableRecord layuser = trans.GetObject(block.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                                // The window layer's colour index is captured so
                                                // that exploded window lines keep that colour after
                                                // moving to the outline layer.
                                                int colindex = layuser.Color.ColorIndex;

                                                if (block.Name.ToUpper().IndexOf("DORLIB") > 0)
                                                {
                                                    double width1 = block.ScaleFactors.X / 2;
                                                    Point3d p1 = block.Position;
                                                    Point3d p3 = new Point3d(p1.X - width1, p1.Y + 100, p1.Z);
                                                    Point3d p4 = new Point3d(p1.X + width1, p1.Y + 100, p1.Z);
                                                    Point3d p5 = new Point3d(p1.X - width1, p1.Y - 100, p1.Z);
                                                    Point3d p6 = new Point3d(p1.X + width1, p1.Y - 100, p1.Z);
                                                    Line lineadd1 = new Line(p3, p4);
                                                    Line lineadd2 = new Line(p5, p6);
                                                    lineadd1.LayerId = outlineLayerId;
                                                    lineadd1.ColorIndex = 256;
                                                    lineadd2.LayerId = outlineLayerId;
                                                    lineadd2.ColorIndex = 256;

                                                    lineadd1.AddToModelSpace(db);
                                                    lineadd2.AddToModelSpace(db);
                                                }
                                                else
                                                {
                                                    // Other window blocks contribute their own exploded
                                                    // Line pieces, recoloured with the window layer's
                                                    // colour index instead of ByLayer.
                                                    foreach (Entity dbob4 in dbobts1)
                                                    {
                                                        if (dbob4.GetType() == typeof(Line))
                                                        {
                                                            dbob4.LayerId = outlineLayerId;
                                                            dbob4.ColorIndex = colindex;
                                                            dbob4.AddToModelSpace(db);
                                                        }
                                                    }
                                                }


                                            }
                                        }
                                    }
                                }
                            }


                            // Collected lines go to the outline layer with colour index 256, which
                            // is ByLayer, so they display in that layer's colour.
                            if (nlines.Count > 0)
                            {
                                foreach (Entity dbob5 in nlines)
                                {
                                    dbob5.LayerId = outlineLayerId;
                                    dbob5.ColorIndex = 256;
                                    dbob5.AddToModelSpace(db);
                                }
                            }
                            t++;
                        }

                        // This test runs for every reference, not only those passing
                        // IsNeedBlockReference, so any small block on the WINDOW layer is
                        // converted by the same two rules used for nested windows.
                        if (dbobts.Count <= 50)
                        {
                            if (block1.Layer == "WINDOW")
                            {
                                LayerTableRecord layuser = trans.GetObject(block1.LayerId, OpenMode.ForRead) as LayerTableRecord;
                                int colindex = layuser.Color.ColorIndex;
                                if (block1.Name.ToUpper().IndexOf("DORLIB") > 0)
                                {
                                    double width1 = block1.ScaleFactors.X / 2;
                                    Point3d p1 = block1.Position;
                                    Point3d p3 = new Point3d(p1.X - width1, p1.Y + 100, p1.Z);
                                    Point3d p4 = new Point3d(p1.X + width1, p1.Y + 100, p1.Z);
                                    Point3d p5 = new Point3d(p1.X - width1, p1.Y - 100, p1.Z);
                                    Point3d p6 = new Point3d(p1.X + width1, p1.Y - 100, p1.Z);
                                    Line lineadd1 = new Line(p3, p4);
                                    Line lineadd2 = new Line(p5, p6);
                                    lineadd1.LayerId = outlineLayerId;
                                    lineadd1.ColorIndex = 256;
                                    lineadd2.LayerId = outlineLayerId;
                                    lineadd2.ColorIndex = 256;

                                    lineadd1.AddToModelSpace(db);
                                    lineadd2.AddToModelSpace(db);
                                }

                                else
                                {
                                    foreach (Entity dbob in dbobts)
                                    {
                                        if (dbob.GetType() == typeof(Line))
                                        {
                                            dbob.LayerId = outlineLayerId;
                                            dbob.ColorIndex = colindex;
                                            dbob.AddToModelSpace(db);

                                        }
                                    }
                                }
                            }

                        }

                    }

                    // Every model-space line whose upper-cased layer name is exactly DOOR, WALL or
                    // WINDOW is cloned. Lines created above already sit on the outline layer, so
                    // they are not matched again.
                    List<Line> lines = (from a in db.GetEntsInModelSpace<Line>()
                                        where layeraxis.Exists(name => name.ToString() == a.Layer.ToString().ToUpper())
                                        select a).ToList();
                    if (lines.Count > 0)
                    {

                        foreach (Line li in lines)
                        {
                            // Clone leaves the original where it is; only the copy moves to the
                            // outline layer and is added.
                            Entity n = li.Clone() as Entity;
                            n.LayerId = outlineLayerId;
                            n.ColorIndex = 256;
                            n.AddToModelSpace(db);
                        }

                    }
                    // A text is copied only when its layer, colour index, style name and height
                    // all equal zh's values; the height test is exact double equality.
                    List<DBText> dBTexts = (from a in db.GetEntsInModelSpace<DBText>()
                                            where a.Layer == zh.layername && a.ColorIndex == zh.color && a.TextStyleName == zh.textstylename && a.Height == zh.hight
                                            select a).ToList();
                    if (dBTexts.Count > 0)
                    {
                        foreach (DBText li in dBTexts)
                        {
                            DBText n = li.Clone() as DBText;
                            n.LayerId = outlineLayerId;
                            n.ColorIndex = 256;
                            n.AddToModelSpace(db);


                        }
                    }
                    // There is one commit, after the block pass, the line pass and the text pass
                    // have all finished.
                    trans.Commit();
                    ed.WriteMessage("\n转换了" + t.ToString() + "个大块。\n");
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // Only AutoCAD runtime exceptions are caught here; the transaction is rolled
                    // back and the error text is shown in an alert.
                    trans.Abort();
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("数据库错误：" + ex.ToString());
                }
            }


        }
    }
}
