/*
 * Turns block references in model space into plain outline geometry, each tagged with a building
 * number read from nearby text. Running getsty first stores the layer, color, style and height of
 * a sample text in the shared field zh. GetSinglebuilding then builds a selection filter from zh.
 * For each block reference that passes IsNeedBlockReference, it takes the block's closed polylines
 * (plus one converted hatch), finds text inside the largest outline, and picks a name. It adds the
 * transformed outlines, the loose axis entities and a hidden stacked copy to model space, all in
 * one transaction that is committed at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;

using DotNetARX;

namespace garsarex
{
    public partial class ghcl3
    {
        /// <summary>
        /// 获取样本文字的图层、颜色、样式和字高
        /// </summary>
        [CommandMethod("getsty")]
        public static void gettextstyle() { gettextstyle(""); }
        /// <summary>
        /// The tstyle text is inserted into the prompt, so an empty string gives the plain prompt.
        /// The selection filter in GetSinglebuilding reads the layer, color and style from zh; it
        /// does not use the height.
        /// </summary>
        public static void gettextstyle(string tstyle = "")
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;
            Database acCurDb = doc.Database;

            PromptEntityOptions peo1 = new PromptEntityOptions("请选择" + tstyle + "样本文字：");
            peo1.AllowObjectOnLockedLayer = true;
            peo1.AllowNone = false;
            PromptEntityResult per1 = ed.GetEntity(peo1);

            // A cancelled or empty pick returns here and leaves any earlier zh untouched.
            if (per1.Status != PromptStatus.OK){
                return;
            }

            using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
            {
                Entity ent = (trans.GetObject(per1.ObjectId, OpenMode.ForRead)) as Entity;
                // The exact type comparison rejects DBText subclasses as well as MText. In those
                // cases only the alert appears and zh keeps its previous value.
                if (ent.GetType() == typeof(DBText))
                {
                    DBText text = ent as DBText;
                    // A fresh instance replaces the old sample, so each run of getsty overwrites
                    // all four stored values.
                    zh = new zhuanghaostyle();
                    zh.layername = text.Layer;
                    zh.color = text.ColorIndex;
                    zh.textstylename = text.TextStyleName;
                    zh.hight = text.Height;
                }
                else
                {
                    Application.ShowAlertDialog("选中的不是文字。");
                }
                // Nothing was modified, so the commit only ends the read-only transaction.
                trans.Commit();
            }
        }

        [CommandMethod("GetSinglebuilding")]
        public static void GetSinglebuilding()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (Transaction objTrans = db.TransactionManager.StartTransaction())
            {

                // The closed-outline and loose-line layers are set to color 1, and the DOTE axis
                // layer to color 6.
                ObjectId closedLayerId = LayerTools.AddLayer(db, "_设计_外轮廓闭线");
                LayerTools.SetLayerColor(db, "_设计_外轮廓闭线", 1);

                ObjectId looseLayerId = LayerTools.AddLayer(db, "_设计_外轮廓散线");
                LayerTools.SetLayerColor(db, "_设计_外轮廓散线", 1);

                ObjectId dote = LayerTools.AddLayer(db, "_设计_DOTE层轴线");
                LayerTools.SetLayerColor(db, "_设计_DOTE层轴线", 6);
                
                // This layer receives the stacked reference copies. It is switched off and set to
                // color 7, so the copies are hidden by default.
                ObjectId markLayerId = LayerTools.AddLayer(db, "_设计_外轮廓线1000");

                LayerTableRecord standardLayer = objTrans.GetObject(markLayerId, OpenMode.ForWrite) as LayerTableRecord; //获取层对象
                standardLayer.IsOff = true;
                LayerTools.SetLayerColor(db, "_设计_外轮廓线1000", 7);
                // The layer record is only needed for writing while IsOff is set, so it drops back
                // to read mode here.
                standardLayer.DowngradeOpen(); //降级以读方式打开

                try
                {
                    // The name, definition id and reference id of every model-space block
                    // reference are collected up front. The loop below then works from this fixed
                    // list, not from the live model space that it adds to.
                    List<BlockRefInfo<string, ObjectId, ObjectId>> BlockRList = db.GetEntsInModelSpace<BlockReference>().Select(b => new BlockRefInfo<string, ObjectId, ObjectId>(b.Name, b.BlockTableRecord, b.ObjectId)).ToList();

                    // blockCount counts accepted references and also drives the default names and
                    // the vertical offset of the stacked copies. unnamedCount is incremented but
                    // not shown in the final message.
                    int blockCount = 0, unnamedCount = 0, outlineCount = 0,hatchCount = 0,namedCount = 0;
                    foreach (BlockRefInfo<string, ObjectId, ObjectId> tt in BlockRList)
                    {
                        BlockTableRecord bll = objTrans.GetObject(tt.Blockid, OpenMode.ForRead) as BlockTableRecord;
                        BlockReference bl = objTrans.GetObject(tt.BlockR_Id, OpenMode.ForRead) as BlockReference;
                        // The same AXIS/DOTE names are used to filter block references and to pick
                        // loose entities by layer.
                        string[] flname = new string[] { "AXIS", "DOTE" };
                        if (IsNeedBlockReference(bl, flname))
                        {
                            blockCount++;
                            // base1 is the block definition origin and base2 is the insertion
                            // point. With origin (0,0,0) and position (500,200,0), move is
                            // (500,200,0).
                            Point3d base1 = new Point3d(bll.Origin.X, bll.Origin.Y, bll.Origin.Z);
                            Point3d base2 = new Point3d(bl.Position.X, bl.Position.Y, bl.Position.Z);
                            Vector3d move = base1.GetVectorTo(base2);
                            // Only the Z scale factor is applied to the copied geometry, so the X
                            // and Y factors play no part.
                            double bscale = bl.ScaleFactors.Z;
                            Double rotate = bl.Rotation;
                            List<Polyline> BlockPolyline = new List<Polyline>();
                            List<Entity> marks = new List<Entity>();
                            List<Hatch> BlockHatch = new List<Hatch>();
                            List<Entity> looseEntities = new List<Entity>();
                            foreach (ObjectId e in bll)
                            {
                                Entity ent = objTrans.GetObject(e, OpenMode.ForRead) as Entity;
                                if (ent != null)
                                {
                                    // Each entity is cloned, so the block definition is never
                                    // modified and the copies are added to the database
                                    // separately.
                                    Entity ren = ent.Clone() as Entity;
                                    bool isOutline = false;
                                    // The exact type check means only lightweight Polyline objects
                                    // can become outlines; Polyline2d and Polyline3d do not.
                                    if (ren.GetType() == typeof(Polyline))
                                    {
                                        Polyline renpl = ren.Clone() as Polyline;
                                        // An open polyline whose first and last vertices lie less
                                        // than 0.001 apart is treated as closed. For example, ends
                                        // at (0,0) and (0,0.0005) get closed.
                                        if (!renpl.Closed)
                                        {
                                            int vt = renpl.NumberOfVertices; //取出顶点数量
                                            Point3d p3d = renpl.GetPoint3dAt(0);
                                            Point3d pv3d = renpl.GetPoint3dAt(vt - 1);
                                            double juli = p3d.DistanceTo(pv3d);
                                            if (juli < 0.001)
                                            {
                                                renpl.Closed = true;
                                            }
                                        }
                                        if (renpl.Closed)
                                        {
                                            isOutline = true;
                                            BlockPolyline.Add(renpl);
                                        }
                                    }

                                    // Entities on layers that IsLayerName matches against
                                    // AXIS/DOTE become loose entities, unless they were already
                                    // taken as outlines. A second clone goes into marks and stays
                                    // untransformed.
                                    if (IsLayerName(ren.Layer.ToString().ToUpper(), flname) && !isOutline)
                                    {
                                        looseEntities.Add(ren);
                                        marks.Add(ren.Clone() as Entity);
                                    }

                                    if (ren.GetType() == typeof(Hatch))
                                    {
                                        BlockHatch.Add(ren as Hatch);
                                    }
                                }
                            }

                            // A hatch outline is added only when the block holds exactly one
                            // hatch; blocks with zero or several hatches contribute none.
                            if (BlockHatch.Count == 1)
                            {
                                hatchCount++;
                                Polyline hatchOutline = GetHatchPolyline(BlockHatch.First(), 3);
                                hatchOutline.ColorIndex = 180;
                                BlockPolyline.Add(hatchOutline);
                            }
                            // Small outlines are discarded. With a largest area of 400, only
                            // polylines with area above 100 are kept.
                            if (BlockPolyline.Count > 0)
                            {
                                outlineCount++;
                                double maxarea = BlockPolyline.Max(t => t.Area);
                                BlockPolyline.Find(t => t.Area == maxarea);
                                maxarea = maxarea / 4;
                                BlockPolyline = BlockPolyline.FindAll(t => t.Area > maxarea);
                            }
                            string buildingName = "空";
                            // When no outline remains, the search polygon is the rectangle of the
                            // reference's geometric extents. The two synthetic corners get Z 0.
                            Point3dList vt2 = new Point3dList();
                            Point3d V1, V2;
                            V1 = bl.GeometricExtents.MinPoint;
                            V2 = bl.GeometricExtents.MaxPoint;
                            Point3d V3 = new Point3d(V1.X, V2.Y, 0);
                            Point3d V4 = new Point3d(V2.X, V1.Y, 0);
                            vt2.Add(V1);
                            vt2.Add(V3);
                            vt2.Add(V2);
                            vt2.Add(V4);

                            // Outlines replace the extents rectangle: once transformed, the
                            // vertices of the largest one become the text search polygon.
                            if (BlockPolyline.Count > 0)
                            {
                                vt2.Clear();
                                foreach (Polyline iblpl in BlockPolyline)
                                {
                                    iblpl.ConstantWidth = 0;
                                    // The untransformed clone is stored first, so the mark copies
                                    // stay in block definition coordinates.
                                    marks.Add(iblpl.Clone() as Polyline);
                                    // Scaling and then rotation happen about the definition
                                    // origin, and the final displacement moves that origin to the
                                    // insertion point. Changing this order would shift the
                                    // geometry.
                                    iblpl.TransformBy(Matrix3d.Scaling(bscale, base1));
                                    Matrix3d matCS = ed.CurrentUserCoordinateSystem;
                                    CoordinateSystem3d cs = matCS.CoordinateSystem3d;
                                    iblpl.TransformBy(Matrix3d.Rotation(rotate, cs.Zaxis, base1));
                                    iblpl.TransformBy(Matrix3d.Displacement(move));
                                }
                                // The maximum is taken again because the Z scale changed the
                                // areas.
                                double maxarea = BlockPolyline.Max(t => t.Area);
                                Polyline maxpl = BlockPolyline.Find(t => t.Area == maxarea);
                                for (int i = 0; i < maxpl.NumberOfVertices; i++)
                                {
                                    Point3d p3d = maxpl.GetPoint3dAt(i);
                                    vt2.Add(p3d);
                                }
                            }

                            DBText FirstDB = null;
                            // With a stored sample layer, only TEXT matching that layer, color and
                            // style qualifies. Otherwise any single-line TEXT is accepted.
                            TypedValueList AndFilter = new TypedValueList();
                            if (!string.IsNullOrEmpty(zh.layername))
                            {
                                AndFilter.Add(DxfCode.Operator, "<and");
                                AndFilter.Add(0, "TEXT");
                                AndFilter.Add(DxfCode.LayerName, zh.layername);
                                AndFilter.Add(DxfCode.Color, zh.color);
                                AndFilter.Add(DxfCode.TextStyleName, zh.textstylename);
                                AndFilter.Add(DxfCode.Operator, "and>");
                            }
                            else
                            {
                                AndFilter.Add(0, "TEXT");
                            }
                            SelectionFilter selectionFilter = new SelectionFilter(AndFilter);
                            // The crossing polygon also picks text that only touches the outline
                            // boundary.
                            PromptSelectionResult psr = ed.SelectCrossingPolygon(vt2, selectionFilter);
                            if (psr.Status == PromptStatus.OK)
                            {
                                buildingName = "空";
                                FirstDB = null;
                                string onenumber = "";
                                // The first text that StringContentMatching leaves unchanged
                                // becomes the candidate. A later qualifying text replaces it when
                                // StringContentMatching of the candidate and that text returns the
                                // later text.
                                foreach (ObjectId id in psr.Value.GetObjectIds().ToList())
                                {
                                    DBText dbone = objTrans.GetObject(id, OpenMode.ForRead) as DBText;
                                    string t1 = dbone.TextString;
                                    if (t1 == StringContentMatching(t1, ""))
                                    {
                                        if (onenumber == "")
                                        {
                                            onenumber = t1;
                                            FirstDB = dbone;
                                        }
                                        else
                                        {
                                            onenumber = StringContentMatching(onenumber, t1);
                                            if (onenumber == t1)
                                            {
                                                onenumber = t1;
                                                FirstDB = dbone;
                                            }
                                        }
                                    }
                                }


                                if (FirstDB != null)
                                {
                                    buildingName = FirstDB.TextString;
                                    DBText markText = FirstDB.Clone() as DBText;
                                    // The name copy is moved back by the reverse of move, so it
                                    // sits with the other mark copies in definition coordinates.
                                    // Its height is then multiplied by 1000.
                                    markText.TransformBy(Matrix3d.Displacement(base2.GetVectorTo(base1)));
                                    markText.Height *= 1000;
                                    marks.Add(markText);

                                    // A second copy of the chosen text stays in place on the
                                    // closed-outline layer with color 200.
                                    DBText outlineText = FirstDB.Clone() as DBText;
                                    outlineText.LayerId = closedLayerId;
                                    outlineText.ColorIndex = 200;

                                    Tools.AddToModelSpace(db, outlineText);
                                    namedCount++;
                                }
                                else
                                {
                                    unnamedCount++;
                                }

                            }
                            // An unnamed block gets its counter appended, so the third accepted
                            // block without a name becomes "空3".
                            buildingName = buildingName == "空" ? buildingName + blockCount.ToString() : buildingName;
                            if (BlockPolyline.Count > 0)
                            {
                                foreach (Polyline iblpl in BlockPolyline)
                                {
                                    Entity ent = iblpl;
                                    setxdata(ref ent, "幢号 " + buildingName);
                                    // A ByLayer color is replaced by the source layer's color
                                    // before the layer changes, so the outline keeps its original
                                    // look.
                                    if (iblpl.Color.ColorIndex == 256)
                                    {
                                        ObjectId layerId = iblpl.LayerId;
                                        LayerTableRecord ltr = layerId.GetObject(OpenMode.ForRead) as LayerTableRecord;
                                        iblpl.Color = ltr.Color;
                                    }
                                    iblpl.LayerId = closedLayerId;
                                    iblpl.ConstantWidth = 0;
                                    Tools.AddToModelSpace(db, iblpl);
                                }
                            }
                            if (looseEntities.Count > 0)
                            {
                                foreach (Entity en in looseEntities)
                                {
                                    Entity entt = en;
                                    setxdata(ref entt, "幢号 " + buildingName);
                                    // Loose entities are tagged first and then get the same scale,
                                    // rotate and move sequence as the outlines.
                                    en.TransformBy(Matrix3d.Scaling(bscale, base1));
                                    Matrix3d matCS = ed.CurrentUserCoordinateSystem;
                                    CoordinateSystem3d cs = matCS.CoordinateSystem3d;
                                    en.TransformBy(Matrix3d.Rotation(rotate, cs.Zaxis, base1));
                                    en.TransformBy(Matrix3d.Displacement(move));
                                    if (en.Color.ColorIndex == 256)
                                    {
                                        ObjectId layerId = en.LayerId;
                                        en.Color = (layerId.GetObject(OpenMode.ForRead) as LayerTableRecord).Color;
                                    }
                                    // This check still sees the entity's original layer name, so
                                    // entities from DOTE keep a separate target layer.
                                    if (en.Layer.ToUpper() == "DOTE")
                                    {
                                        en.LayerId = dote;
                                    }
                                    else
                                    {
                                        en.LayerId = looseLayerId;
                                    }
                                    Tools.AddToModelSpace(db, en);
                                }
                            }

                            ObjectIdList markIds = new ObjectIdList();
                            // Copies are placed only when the block produced at least one outline.
                            // Loose-entity marks are dropped for blocks without one.
                            if (marks.Count > 0 && BlockPolyline.Count > 0)
                            {
                                foreach (Entity m in marks)
                                {
                                    Entity mm = m;
                                    setxdata(ref mm, "幢号 " + buildingName);
                                    mm.LayerId = markLayerId;
                                    mm.ColorIndex = 256;
                                    // Each block's copies are shifted up by 28000 times its
                                    // counter, so block 2 moves 56000 units and the sets stack in
                                    // a column.
                                    Point3d markPosition = new Point3d(base1.X, base1.Y + 28000 * blockCount, base1.Z);
                                    Vector3d markOffset = base1.GetVectorTo(markPosition);
                                    mm.TransformBy(Matrix3d.Displacement(markOffset));
                                    Tools.AddToModelSpace(db, mm);
                                    markIds.Add(mm.ObjectId);
                                }
                                // The name gets its counter prefix, so block 2 named A becomes
                                // "2：A".
                                buildingName = blockCount.ToString() + "：" + buildingName;
                                ObjectId dictionaryId = db.GroupDictionaryId;
                                DBDictionary dict = dictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
                                if (dict.Contains(buildingName))
                                {
                                    ObjectId id = dict.GetAt(buildingName);
                                }

                            }

                        }
                    }
                    // All entities added above become permanent only with this commit. An AutoCAD
                    // runtime exception aborts the transaction, which discards every addition.
                    objTrans.Commit();
                    ed.WriteMessage("\n搜索了" + blockCount.ToString() + "个块参照, 其中" + outlineCount.ToString() + "个有闭合的多段线；另外" + hatchCount.ToString() + "个图案填充转多段线。 " + namedCount.ToString() + "个取到幢号。\n");
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    objTrans.Abort();
                    Application.ShowAlertDialog("数据库错误：" + ex.ToString());
                }
            }
        }
    }
}
