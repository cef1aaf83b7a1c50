/*
 * Commands that tidy model-space entities, each working inside a document lock and a transaction
 * that is committed at the end. They erase proxy entities, close polylines whose ends meet, and
 * copy building names from extent outlines onto nearby lines, polylines and arcs. They also
 * normalise layers, colours, text styles and dimension styles from the type stored in each
 * entity's tag. SelectNoAtt chains its normalisation pass with SetSuffix and then a reporting pass
 * that leaves the remaining unclassified entities selected. SetGlobalScale only recommends a paper
 * size from a picked window, and GetMostFrequentZH picks the building name that appears most often
 * as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetARX;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// Erases every proxy entity in model space and reports how many were found. The erasures
        /// take effect through the commit at the end.
        /// </summary>
        [CommandMethod("DelPoxyEntity", CommandFlags.Redraw | CommandFlags.Modal)]
        public static void DelProxyEntity()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;//当前工作的图纸对象

            Database acDb = acDoc.Database;//获取到数据库对象
            Editor ed = acDoc.Editor;
            using (DocumentLock docLock = acDoc.LockDocument())
            {

                Transaction trans = acDb.TransactionManager.StartTransaction();

                List<ProxyEntity> proys = (from ProxyEntity b in acDb.GetEntsInModelSpace<ProxyEntity>() select b).ToList();
                if (proys.Count > 0)
                {
                    foreach (ProxyEntity pro in proys)
                    {
                        // Erase needs write access, which UpgradeOpen provides.
                        pro.UpgradeOpen();
                        pro.Erase();
                    }
                }
                ed.WriteMessage("\n共有代理实体" + proys.Count.ToString() + "个。");

                trans.Commit();
            }

        }
        /// <summary>
        /// For each polyline tagged as a single-building extent, writes that building's name into
        /// the tag of every nearby Line, Polyline or Arc that has no name yet. An entity counts as
        /// nearby when a corner of its bounding box lies inside the extent's bounding box.
        /// </summary>
        [CommandMethod("WriteZHtoaxis", CommandFlags.Redraw | CommandFlags.Modal)]
        public static void WriteZHtoaxis()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;//当前工作的图纸对象

            Database acDb = acDoc.Database;//获取到数据库对象
            Editor ed = acDoc.Editor;
            using (DocumentLock docLock = acDoc.LockDocument())
            {

                Transaction trans = acDb.TransactionManager.StartTransaction();
                int writtenaxis = 0;
                // These are exact type tests, so subclasses are excluded. The extent polylines
                // themselves are in this list, so they receive their own name if their tag has
                // none.
                List<Entity> all = (from Entity t in acDb.GetEntsInModelSpace() where t.GetType() == typeof(Line) || t.GetType() == typeof(Polyline) || t.GetType() == typeof(Arc) select t).ToList();
                List<Polyline> pls = (from Polyline s in acDb.GetEntsInModelSpace<Polyline>() select s).ToList();
                List<GHCLENT> extents = new List<GHCLENT>();
                foreach (Polyline pl in pls)
                {
                    GHCLENT de = new GHCLENT(pl.ObjectId);
                    de.readTag();
                    if (de.type == GHCLENT.type_building_single_extent)
                    {
                        extents.Add(de);
                    }
                }
                if (extents.Count > 0)
                {
                    foreach (GHCLENT extent in extents)
                    {
                        Polyline plr = extent.objId.GetObject(OpenMode.ForRead) as Polyline;
                        Extents3d ext3d = plr.GeometricExtents;
                        // && binds tighter than ||, so an entity is taken when its min corner or
                        // its max corner lies inside the extent box. An entity spanning the box
                        // with both corners outside is not taken.
                        List<Entity> axis = (from Entity b in all where b.GeometricExtents.MinPoint.X >= ext3d.MinPoint.X && b.GeometricExtents.MinPoint.Y >= ext3d.MinPoint.Y && b.GeometricExtents.MinPoint.X <= ext3d.MaxPoint.X && b.GeometricExtents.MinPoint.Y <= ext3d.MaxPoint.Y || b.GeometricExtents.MaxPoint.X >= ext3d.MinPoint.X && b.GeometricExtents.MaxPoint.Y >= ext3d.MinPoint.Y && b.GeometricExtents.MaxPoint.X <= ext3d.MaxPoint.X && b.GeometricExtents.MaxPoint.Y <= ext3d.MaxPoint.Y select b).ToList();
                        if (axis.Count > 0)
                        {
                            foreach (Entity ah in axis)
                            {


                                GHCLENT de = new GHCLENT(ah.ObjectId);
                                de.readTag();

                                // Tags are reread for each extent. An entity inside several
                                // extents therefore keeps the name of the first extent in list
                                // order, because later extents find zh already set.
                                if (de.zh.IsNullOrWhiteSpace())
                                {
                                    de.zh = extent.zh;
                                    de.writeTag();
                                    writtenaxis++;
                                }
                            }
                        }
                    }

                }
                ed.WriteMessage("\n有幢范围 " + extents.Count.ToString() + "个；赋幢号实体" + writtenaxis.ToString() + "个。");
                trans.Commit();
            }

        }
        /// <summary>
        /// Only reports a paper size; nothing in the drawing changes. Cancelling either pick leaves
        /// the using block, so the transaction ends without a commit.
        /// </summary>
        [CommandMethod("SetGlobalScale", CommandFlags.Redraw | CommandFlags.Modal)]
        public static void SetGlobalScale()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;//当前工作的图纸对象


            Database acDb = acDoc.Database;//获取到数据库对象
            Editor ed = acDoc.Editor;
            using (DocumentLock docLock = acDoc.LockDocument())
            using (Transaction trans = acDb.TransactionManager.StartTransaction())
            {




                PromptPointOptions ppno = new PromptPointOptions("\n获取出图比例：框选仅包含所有出图要素的范围,请输入第一点");

                PromptPointResult 平面选点结果 = ed.GetPoint(ppno);
                if (平面选点结果.Status != PromptStatus.OK) { return; }
                Point3d 平面基点 = 平面选点结果.Value;

                PromptCornerOptions pco = new PromptCornerOptions("\n获取出图比例：框选仅包含所有出图要素的范围,请输入第二点", 平面基点);
                PromptPointResult 参照点 = ed.GetCorner(pco);
                if (参照点.Status != PromptStatus.OK) { return; }
                Point3d corner = 参照点.Value;
                // The window is compared regardless of orientation: l is the longer and s the
                // shorter of its width and height.
                double w = Math.Abs(平面基点.X - corner.X);
                double h = Math.Abs(平面基点.Y - corner.Y);
                double l = w > h ? w : h;
                double s = w > h ? h : w;
                string paperSize = "";
                // A3 applies when l is at most 380 and s at most 240. Otherwise the size is A2,
                // moving to A1 once l exceeds 502 or s exceeds 380, and to A0 once l exceeds 734
                // or s exceeds 554. Example: a 600 by 300 window exceeds A3 and 502 but not 734 or
                // 554, so the result is A1.
                if (l > 380 || s > 240)
                {
                    paperSize = "A2";
                    if (l > 502 || s > 380)
                    {
                        paperSize = "A1";
                        if (l > 734 || s > 554)
                        {
                            paperSize = "A0";
                        }
                    }
                }
                else
                {
                    paperSize = "A3";
                }
                ed.WriteMessage("\n推荐出图图纸尺寸：  " + paperSize);
                trans.Commit();
            }

        }
        /// <summary>
        /// Closes polylines whose first and last vertices compare equal by removing the duplicate
        /// last vertex and setting Closed, then returns how many were changed. Polylines already
        /// marked closed are changed too if their ends coincide.
        /// </summary>
        public static int ClosePolylines()
        {
            int nom = 0;
            Document acDoc = Application.DocumentManager.MdiActiveDocument;//当前工作的图纸对象


            Database acDb = acDoc.Database;//获取到数据库对象
            Editor ed = acDoc.Editor;
            using (DocumentLock docLock = acDoc.LockDocument())
            {

                Transaction trans = acDb.TransactionManager.StartTransaction();
                foreach (Polyline pl in (from Polyline b in acDb.GetEntsInModelSpace<Polyline>() where b.GetPoint3dAt(0) == b.GetPoint3dAt(b.NumberOfVertices - 1) select b).ToList())
                {
                    pl.UpgradeOpen();
                    pl.RemoveVertexAt(pl.NumberOfVertices - 1);
                    pl.Closed = true;
                    pl.DowngradeOpen();
                    nom++;
                }
                trans.Commit();
            }
            return nom;

        }
        /// <summary>
        /// Shows the FormTextSizeAdjust dialog modally; the command does nothing else.
        /// </summary>
        [CommandMethod("SetPrintScale", CommandFlags.UsePickSet | CommandFlags.Redraw | CommandFlags.Modal)]
        public static void SetPrintScale()
        {
            FormTextSizeAdjust frm = new FormTextSizeAdjust();
            Application.ShowModalDialog(frm);
        }
        /// <summary>
        /// Works in three passes. It first normalises every model-space entity from its tag, then
        /// runs SetSuffix. Finally it selects the entities still lacking a type, plus aligned
        /// dimensions that have a type but no position and are not in the 边长 style.
        /// </summary>
        [CommandMethod("SelectNoAtt", CommandFlags.Redraw | CommandFlags.Modal)]
        public static void SelectNoAtt()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;//当前工作的图纸对象

            Database acDb = acDoc.Database;//获取到数据库对象
            Editor ed = acDoc.Editor;
            using (DocumentLock docLock = acDoc.LockDocument())
            {

                Transaction trans = acDb.TransactionManager.StartTransaction();
                try
                {
                    // Layers, text styles and dimension styles are created or looked up first, so
                    // their ids can be assigned in the loop.
                    ObjectId id_zh = LayerTools.AddLayer(acDb, GHCLENT.layer_zh);
                    ObjectId id_dh = LayerTools.AddLayer(acDb, GHCLENT.layer_dw_dh);
                    ObjectId id_dw_axis = LayerTools.AddLayer(acDb, GHCLENT.layer_dw_axis);
                    ObjectId id_dw_out = LayerTools.AddLayer(acDb, GHCLENT.layer_dw_out);
                    ObjectId id_dw_wqx = LayerTools.AddLayer(acDb, GHCLENT.layer_dw_wqx);
                    ObjectId id_dw_kzx = LayerTools.AddLayer(acDb, GHCLENT.layer_ghkzx);
                    ObjectId id_dw_noprint = LayerTools.AddLayer(acDb, GHCLENT.layer_dw_noprint);
                    ObjectId id_dw_asistprint = LayerTools.AddLayer(acDb, GHCLENT.layer_dw_asistprint);
                    ObjectId id_ydhx = LayerTools.AddLayer(acDb, GHCLENT.layer_ydhx);
                    ObjectId id_cure = LayerTools.AddLayer(acDb, GHCLENT.layer_currentbuilding);
                    ObjectId id_dim = LayerTools.AddLayer(acDb, GHCLENT.layer_dw_dim);

                    ObjectId id_ts_1 = TextStyleTools.AddTextStyle(acDb, "华文细黑", "STXIHEI.TTF");
                    ObjectId id_ts_3 = TextStyleTools.AddTextStyle(acDb, "宋体", "宋体");
                    ObjectId id_dims = DimStyleTools.AddDimStyle(acDb, "平行");
                    DimStyleTools.AddDimStyle(acDb, "边长");
                    DimStyleTools.AddDimStyle(acDb, "垂直");
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_zh, 40);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_dw_dh, 3);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_dw_axis, 200);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_dw_out, 9);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_dw_wqx, 200);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_ghkzx, 7);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_dw_noprint, 9);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_dw_asistprint, 23);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_ydhx, 1);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_currentbuilding, 4);
                    LayerTools.SetLayerColor(acDb, GHCLENT.layer_dw_dim, 161);
                    int k = 0;
                    foreach (Entity b in (from Entity b in acDb.GetEntsInModelSpace() select b).ToList())
                    {

                        if (b != null)
                        {
                            GHCLENT de = new GHCLENT(b.ObjectId);
                            de.readEntity();
                            de.readTag();
                            if (!b.IsWriteEnabled) b.UpgradeOpen();
                            // Colour index 200 is kept, and every other colour is reset to 256
                            // (ByLayer), so the layer colours set above take effect. A 东, 南, 西 or
                            // 北 direction in the tag then overrides this with 140, 150, 160 or
                            // 170.
                            if (b.ColorIndex != 200)
                            {
                                b.ColorIndex = 256;
                            }
                            // An entity whose type matches none of these constants keeps its
                            // current layer.
                            if (de.type == GHCLENT.type_zh)//字号转换
                            {
                                b.LayerId = id_zh;

                            }
                            if (de.type == GHCLENT.type_dwdh)//点位传换
                            {
                                b.LayerId = id_dh;

                            }
                            if (de.type == GHCLENT.type_building_single_axis)//轴线
                            {
                                b.LayerId = id_dw_axis;

                            }
                            if (de.type == GHCLENT.type_building_single_out)//外皮线
                            {
                                b.LayerId = id_dw_out;
                            }
                            if (de.type == GHCLENT.type_wqx)//外墙线
                            {
                                b.LayerId = id_dw_wqx;
                            }
                            if (de.type == GHCLENT.type_kzx)//控制线
                            {
                                b.LayerId = id_dw_kzx;
                            }
                            if (de.type == GHCLENT.type_noprint)//不打印
                            {
                                b.LayerId = id_dw_noprint;
                            }
                            if (de.type == GHCLENT.type_asistprint)//辅助打印
                            {
                                b.LayerId = id_dw_asistprint;
                            }
                            if (de.type == GHCLENT.type_ydhx)
                            {
                                b.LayerId = id_ydhx;
                            }
                            if (de.type == GHCLENT.type_currentbuilding)
                            {
                                b.LayerId = id_cure;
                            }

                            if (de.type == GHCLENT.type_dim)
                            {
                                b.LayerId = id_dim;
                            }



                            if (de.direction == "东")
                            {
                                b.ColorIndex = 140;
                            }
                            if (de.direction == "南")
                            {
                                b.ColorIndex = 150;
                            }
                            if (de.direction == "西")
                            {
                                b.ColorIndex = 160;
                            }
                            if (de.direction == "北")
                            {
                                b.ColorIndex = 170;
                            }

                            if (b.GetType() == typeof(DBText))
                            {
                                DBText text = b as DBText;
                                // Text already in either of the two registered styles is left
                                // alone; any other style is replaced by 华文细黑.
                                if (text.TextStyleId != id_ts_1 && text.TextStyleId != id_ts_3)
                                {
                                    if (!text.IsWriteEnabled) text.UpgradeOpen();
                                    text.TextStyleId = id_ts_1;
                                    text.DowngradeOpen();
                                    k++;
                                }


                            }
                            if (b.GetType() == typeof(Polyline))
                            {
                                Polyline pl = b as Polyline;
                                if (pl.ConstantWidth != 0)
                                {
                                    if (!pl.IsWriteEnabled) pl.UpgradeOpen();
                                    pl.ConstantWidth = 0;
                                    pl.DowngradeOpen();
                                    k++;
                                }

                            }
                            if (b.GetType() == typeof(AlignedDimension))
                            {
                                AlignedDimension ald = b as AlignedDimension;
                                // Aligned dimensions outside the three named styles are switched
                                // to 平行.
                                if (ald.DimensionStyleName != "平行" && ald.DimensionStyleName != "垂直" && ald.DimensionStyleName != "边长")
                                {
                                    if (!ald.IsWriteEnabled) ald.UpgradeOpen();
                                    ald.DimensionStyle = id_dims;
                                    ald.DowngradeOpen();
                                    k++;
                                }
                            }

                            b.DowngradeOpen();
                        }
                    }

                }
                catch (Autodesk.AutoCAD.Runtime.Exception e)
                {
                    // An AutoCAD runtime error stops the pass at that entity but is only printed,
                    // and the commit below still keeps the changes made before it. Other exception
                    // types are not caught here.
                    ed.WriteMessage(e.ToString());
                }


                trans.Commit();
            }

            // SetSuffix takes its own lock and transaction, so it runs between this command's
            // first and second locked blocks.
            SetSuffix();

            using (DocumentLock docLock2 = acDoc.LockDocument())
            {

                Transaction trans = acDb.TransactionManager.StartTransaction();
                // This is the id of the 边长 style, used to exempt side-length dimensions from the
                // missing-position check.
                ObjectId dims_ad = DimStyleTools.AddDimStyle(acDoc.Database, "边长");
                List<Entity> lists = (from Entity b in acDb.GetEntsInModelSpace() select b).ToList();
                List<ObjectId> nonhavedims = new List<ObjectId>();
                int nums = 0;
                if (lists.Count > 0)
                {
                    foreach (Entity b in lists)
                    {
                        GHCLENT de = new GHCLENT(b.ObjectId);
                        de.readTag();
                        if (de.type.IsNullOrWhiteSpace())
                        {


                            nonhavedims.Add(b.ObjectId);
                        }
                        else
                        {
                            if (b.GetType() == typeof(AlignedDimension))
                            {
                                AlignedDimension ad = b as AlignedDimension;
                                // nums counts these dimensions separately, so the first message
                                // reports only the entities that have no type at all.
                                if (de.dimpos.IsNullOrWhiteSpace() && ad.DimensionStyle != dims_ad)
                                {
                                    nums++;
                                    nonhavedims.Add(b.ObjectId);
                                }
                            }

                        }
                    }
                }
                ed.WriteMessage("\n共有" + (nonhavedims.Count - nums).ToString() + "个实体未赋属性。");
                if (nums > 0)
                {
                    ed.WriteMessage("\n共有 " + nums.ToString() + " 个对齐标注未设定（轴外挂檐）\n");
                }
                trans.Commit();
                // Sets the pickfirst selection to the collected entities, so a following command
                // can act on them directly.
                ed.SetImpliedSelection(nonhavedims.ToArray());
            }
        }
        /// <summary>
        /// Copies each aligned dimension's tagged position into its suffix, showing 轴 as no suffix,
        /// and reports how many dimensions have a position and how many lack one. Dimensions
        /// without a position keep their current suffix.
        /// </summary>
        [CommandMethod("SetSuffix", CommandFlags.Redraw | CommandFlags.Modal)]
        public static void SetSuffix()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;//当前工作的图纸对象


            Database acDb = acDoc.Database;//获取到数据库对象
            Editor ed = acDoc.Editor;
            using (DocumentLock docLock = acDoc.LockDocument())
            {

                Transaction trans = acDb.TransactionManager.StartTransaction();
                List<AlignedDimension> ads = new List<AlignedDimension>();

                List<Entity> dims = (from Entity b in acDb.GetEntsInModelSpace() where b.GetType() == typeof(AlignedDimension) select b).ToList();
                if (dims.Count > 0)
                {
                    // The where clause kept only exact AlignedDimension entities, so this typed
                    // foreach cannot hit another type.
                    foreach (AlignedDimension adi in dims)
                    {
                        GHCLENT de = new GHCLENT(adi.ObjectId);
                        de.readTag();
                        if (de.dimpos.IsNullOrWhiteSpace())
                        {
                            ads.Add(adi);
                        }
                        else
                        {
                            adi.UpgradeOpen();
                            adi.Suffix = de.dimpos;
                            if (adi.Suffix == "轴")
                            {
                                adi.Suffix = "";
                            }
                            adi.DowngradeOpen();

                        }

                    }

                }
                ed.WriteMessage("\n共有" + (dims.Count - ads.Count).ToString() + " 个对齐标注已设定（轴外挂檐）； 还有 " + ads.Count.ToString() + " 个未设定。\n");
                trans.Commit();
            }

        }
        /// <summary>
        /// Returns the name from ZHTreeView.zhs that matches the most DBText strings in model
        /// space. It returns an empty string when there are no names or none appears.
        /// </summary>
        public static string GetMostFrequentZH() {

            string zh = "";
            Document acDoc = Application.DocumentManager.MdiActiveDocument;//当前工作的图纸对象


            Database acDb = acDoc.Database;//获取到数据库对象
            Editor ed = acDoc.Editor;
            using (DocumentLock docLock = acDoc.LockDocument())
            {

                Transaction trans = acDb.TransactionManager.StartTransaction();
                if (ZHTreeView.zhs != null && ZHTreeView.zhs.Count > 0)
                {
                    List<DBText> texts = (from DBText b in acDb.GetEntsInModelSpace<DBText>() select b).ToList();

                    List<List<string>> names = new List<List<string>>();
                    foreach (GHCLENT zhb in ZHTreeView.zhs)
                    {

                        // Each list holds one copy of the name per matching text, so its length is
                        // that name's occurrence count.
                        List<string> zhshave = (from DBText b in texts where b.TextString == zhb.zh select b.TextString).ToList();
                        if (zhshave.Count > 0)
                        {
                            names.Add(zhshave);
                        }

                    }
                    if (names.Count > 0)
                    {
                        // orderby is stable, so on a tie the name that comes earlier in zhs wins.
                        // Example: names A and B with texts A, B, B give lists [A] and [B, B], so
                        // B is returned.
                        zh = (from List<string> b in names orderby b.Count descending select b).Select(b => b.First()).ToList().First();
                    }
                }
                trans.Commit();
            }
            return zh;
        }
    }
}
