/*
 * Provides three operations over entities tagged through GHCLENT. The ExportDoc command gathers
 * door-number blocks and tagged aligned dimensions from model space, groups them by building
 * number from ZHTreeView, and passes the ordered list to outputdoc.openkzxs. splitDimByZH turns
 * one dimension into one record for each building it names. ExportMap copies the pre-selected
 * entities of the active drawing into another open drawing: it writes them to a temporary DWG,
 * erases their earlier copies in the target, inserts and explodes the file there, then re-tags,
 * re-layers and recolours the results. matchShape looks for a point shape among the records of one
 * building by testing rotations through ShapeCollection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Colors;
using DotNetARX;
using AcSm = Autodesk.AutoCAD.Windows;
using AcEd = Autodesk.AutoCAD.EditorInput;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// Runs with the Session flag, so the code locks the document itself before touching its
        /// database. UsePickSet lets the command start with an existing selection, though this
        /// method does not read it.
        /// </summary>
        [CommandMethod("ExportDoc", CommandFlags.UsePickSet | CommandFlags.Session)]
        public void openkzxs()
        {
            // When sortfields reports failure the command ends here and shows no message of its
            // own.
            if(!sortfields())
            {
                return;
            }
            // Building data is made ready before the two checks below read ZHTreeView.zhs and
            // ZHTreeView.bds.
            ensureZHInited();
            if (ZHTreeView.zhs.Count == 0)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("请先生成幢号：CreateZH");
                return;
            }
            if (ZHTreeView.bds.Count == 0)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("请先生成单体构面线：CreateBuilding");
                return;
            }
            // Holds the final export order: for each building, its door-number blocks first and
            // then its dimension records.
            List<GHCLENT> listAll = new List<GHCLENT>();

            List<GHCLENT> listAllDoor = new List<GHCLENT>();
            List<GHCLENT> listAllDIM = new List<GHCLENT>();
            // zhtext is not assigned again in this method, so the filter further down keeps every
            // entry of ZHTreeView.zhs.
            string zhtext = "";
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // Only reads tagged data inside this transaction; it is committed once the scan of
                // model space ends.
                Transaction tr = db.TransactionManager.StartTransaction();
                List<Entity> listEnts = LinqToCAD.GetEntsInModelSpace(db);
                if (listEnts != null)
                {
                    foreach (Entity en in listEnts)
                    {
                        var tpEnt = en.GetType();
                        // Compares exact runtime types, so only AlignedDimension objects match
                        // here and other dimension classes fall through.
                        if (tpEnt == typeof(AlignedDimension))
                        {//标注
                            GHCLENT dim = new GHCLENT(en.ObjectId);
                            dim.readTag();
                            // Only dimensions whose tag marks them as dimensions are split per
                            // building; the rest are skipped by the continue.
                            bool bstair = dim.isDim();
                            if(bstair)
                            {
                                splitDimByZH(dim, listAllDIM);
                            }
                            continue;
                        }
                        else if (tpEnt == typeof(BlockReference))
                        {//普通块
                            var ghclent = new GHCLENT(en.ObjectId);
                            ghclent.readTag();
                            // Keeps only blocks tagged as door numbers, and only when both xx and
                            // yy read back as non-blank after readEntity.
                            if (ghclent.type == GHCLENT.type_dwdh)
                            {
                                ghclent.readEntity();
                                if (!Tools.IsNullOrWhiteSpace(ghclent.xx)
                                    && !Tools.IsNullOrWhiteSpace(ghclent.yy))
                                {
                                    listAllDoor.Add(ghclent);
                                }
                            }
                        }
                    }
                }
                tr.Commit();
            }


            // Defaults to every known building.
            List<GHCLENT> listZH = ZHTreeView.zhs;
            if (!Tools.IsNullOrWhiteSpace(zhtext))
            {
                listZH = ZHTreeView.zhs.FindAll(delegate (GHCLENT x) { return x.text == zhtext; });
            }
            foreach (var zh in listZH)
            {
                // Doors are matched on equal zh and then sorted in ascending order of dh.
                var listRes = listAllDoor.FindAll(delegate (GHCLENT x) { return x.zh == zh.zh; });
                listRes.Sort(delegate (GHCLENT x, GHCLENT y) { return x.dh.CompareTo(y.dh); });
                listAll.AddRange(listRes);

                // A dimension split by splitDimByZH can appear once under each of its two
                // buildings, because each record carries its own zh.
                var listResDim = listAllDIM.FindAll(delegate (GHCLENT x) { return x.zh == zh.zh; });
                listResDim.Sort(delegate (GHCLENT x, GHCLENT y) { return x.direction.CompareTo(y.direction); });
                listAll.AddRange(listResDim);
            }
            // Entities whose zh matches no building in listZH are left out of the exported list.
            outputdoc.openkzxs(listAll);
        }



        /// <summary>
        /// Makes up to two records for one tagged dimension, both pointing at the same objId. The
        /// first is filed under dim1 and the second under dim2, and each names the other building
        /// in zhAnother. For example, dim1 "1" and dim2 "2" give two records; dim1 and dim2 both
        /// "1" give one; a blank dim1 with dim2 "2" gives only the second.
        /// </summary>
        public static void splitDimByZH(GHCLENT dim, List<GHCLENT> listAllDIM)
        {
            // The source is read first so that dim1, dim2, comparedis and point1 are available to
            // both branches.
            dim.readEntity();
            dim.readTag();
            if (!Tools.IsNullOrWhiteSpace(dim.dim1))
            {
                // Each record gets a fresh GHCLENT, so setting zh, direction and dimToTable on one
                // does not change the other.
                GHCLENT ghdim1 = new GHCLENT(dim.objId);
                ghdim1.readTag();
                ghdim1.readEntity();
                ghdim1.zh = dim.dim1;
                ghdim1.zhAnother = dim.dim2;
                // dimToTable is set only when the per-side flag equals exactly 1.
                ghdim1.dimToTable = ghdim1.dim1out == 1;
                // Direction runs from point1 towards point2 for the side named in dim1.
                ghdim1.direction = GHCLENT.getDirection(new Point2d(ghdim1.point1.X, ghdim1.point1.Y), new Point2d(ghdim1.point2.X, ghdim1.point2.Y));
                ghdim1.dimRealDis = dim.comparedis;
                listAllDIM.Add(ghdim1);
            }


            // The second record is skipped when dim2 equals dim1, so a building is not listed
            // twice for the same dimension.
            if (!Tools.IsNullOrWhiteSpace(dim.dim2) && dim.dim1 != dim.dim2)
            {
                GHCLENT ghdim2 = new GHCLENT(dim.objId);
                ghdim2.readTag();
                ghdim2.readEntity();
                ghdim2.zh = ghdim2.dim2;
                ghdim2.zhAnother = ghdim2.dim1;
                ghdim2.dimToTable = ghdim2.dim2out == 1;
                // Direction is taken with the points swapped, so the two records of one dimension
                // face opposite ways.
                ghdim2.direction = GHCLENT.getDirection(new Point2d(ghdim2.point2.X, ghdim2.point2.Y), new Point2d(ghdim2.point1.X, dim.point1.Y));
                ghdim2.dimRealDis = dim.comparedis;
                listAllDIM.Add(ghdim2);
            }
        }



        /// <summary>
        /// Moves the pre-selected entities into another open drawing and replaces the copies made
        /// there earlier. It needs a pick-set made before the command starts, which UsePickSet
        /// allows, and at least one other open document.
        /// </summary>
        [CommandMethod("ExportMap", CommandFlags.UsePickSet | CommandFlags.Session)]
        public void exportMap()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            string docname = doc.Name;
            DocumentCollection DocMgr = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager;
            // The collection includes the active document, so a count of one means there is no
            // target.
            if(DocMgr.Count <= 1)
            {
                Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("当前没有额外打开的文档。");
                return;
            }
            doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            List<GHCLENT> listSrcs = new List<GHCLENT>();
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();
                try
                {
                    // SelectImplied returns the selection made before the command; an empty or
                    // failed result ends the command.
                    PromptSelectionResult psRes = ed.SelectImplied();
                    if (psRes.Status != PromptStatus.OK || psRes.Value.Count == 0)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("请先选择增量实体。");
                        tr.Abort();
                        return;
                    }
                    // Every selected object is wrapped and its tag and geometry are read; this
                    // list drives the matching, the write-out and the re-tagging later on.
                    foreach (ObjectId id in psRes.Value.GetObjectIds())
                    {
                        GHCLENT g = new GHCLENT(id);
                        g.readTag();
                        g.readEntity();
                        listSrcs.Add(g);
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception err)
                {
                    Tools.WriteMessageWithReturn(ed, err.ToString());
                }
                if (listSrcs.Count == 0)
                {
                    Autodesk.AutoCAD.ApplicationServices.Application.ShowAlertDialog("当前文档中不存在规划测量实体。");
                    tr.Abort();
                    return;
                }
                tr.Commit();
            }            
            // The dialog lists every open document except the active one, compared by name.
            List<string> docnames = new List<string>();
            foreach (Document document in DocMgr)
            {
                if (document.Name == doc.Name)
                {
                    continue;
                }
                docnames.Add(document.Name);
            }
            // The form is used in TransferGHCL mode; the command stops unless it returns ok and a
            // non-blank document name.
            OutSelectForm form = new OutSelectForm();
            form.t = OutSelectForm.Outtype.TransferGHCL;
            form.docnames = docnames;
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(form);
            if(!form.ok)
            {
                return;
            }
            string otherdocname = form.selectName;
            if(Tools.IsNullOrWhiteSpace(otherdocname))
            {
                return;
            }
            // Looks up the chosen target document by name.
            doc = null;
            foreach (Document document in DocMgr)
            {
                if (document.Name == otherdocname)
                {
                    doc = document;
                    break;
                }
            }
            List<GHCLENT> listSrcsAnother = new List<GHCLENT>();
            using (DocumentLock docLock = doc.LockDocument())
            {
                // Reads the target's tagged entities while holding that document's lock.
                listSrcsAnother = GetTaggedEntities(doc.Database);
            }

            // listNeed collects target entities whose handlesrc equals a selected source's handle,
            // which are the earlier copies to erase. listObjIds holds every selected id, whether
            // or not it has a match.
            List<GHCLENT> listNeed = new List<GHCLENT>();
            List<ObjectId> listObjIds = new List<ObjectId>();
            {
                foreach (var ghcl in listSrcs)
                {
                    listObjIds.Add(ghcl.objId);
                    // FindIndex returns only the first match, so at most one target entity is
                    // queued for each source.
                    int index = listSrcsAnother.FindIndex(delegate (GHCLENT x) { return x.handlesrc == ghcl.handle; });
                    if (index != -1)
                    {
                        listNeed.Add(listSrcsAnother[index]);
                    }
                }
            }


            // tickname names both the temporary DWG in the system temp folder and the block
            // definition created when that file is inserted into the target.
            string tickname = GHCLENT.newTickName("更新");
            string filepath = System.IO.Path.GetTempPath() + tickname + ".dwg";
            // Returns to the active drawing to write the selection out.
            doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Point3d oldUcsOrigin = new Point3d();
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // The dialog shows how many selected entities will go. The pick-set is set again
                // afterwards, so the selection stays in place whether or not the user confirms.
                var confirmForm = new FormYesNo();
                confirmForm.labelInfo.Text = "将会有" + listObjIds.Count + "个实体更新到目标DWG中，是否继续?";
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(confirmForm);
                ed.SetImpliedSelection(listObjIds.ToArray());
                if(!confirmForm.ok)
                {
                    Tools.WriteMessageWithReturn(ed, "操作取消。");
                    return;
                }
                // The UCS origin is the base point for Wblock and later the insertion point in the
                // target. Both use the same point, so the entities keep their coordinates after
                // the round trip.
                oldUcsOrigin = db.Ucsorg;
                Transaction tr = db.TransactionManager.StartTransaction();

                try
                {
                    int indexall = 0;
                    Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("输出实体", 0, listNeed.Count);
                    ObjectIdCollection objIds = new ObjectIdCollection();
                    // setSelfHanleSrc is called on every source before Wblock and recoverHanldeSrc
                    // after the save, so whatever it writes is present only while the copies are
                    // made.
                    foreach (GHCLENT g in listSrcs)
                    {
                        Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(indexall++);
                        g.setSelfHanleSrc();
                        objIds.Add(g.objId);
                    }
                    Database dbnew = new Database(false, true);
                    // Wblock copies the listed objects into a new database, and SaveAs writes it
                    // in AC1015 format to the temporary path.
                    Database newDB = db.Wblock(objIds, oldUcsOrigin);
                    Tools.WriteMessageWithReturn(ed, filepath);
                    newDB.SaveAs(filepath, DwgVersion.AC1015);
                    foreach(GHCLENT g in listSrcs)
                    {
                        g.recoverHanldeSrc();
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception err)
                {
                    Tools.WriteMessageWithReturn(ed, err.ToString());
                    tr.Abort();
                    Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();
                    return;
                }
                Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();
                tr.Commit();
            }
            // Makes the target the current document before its database is changed; if the name is
            // no longer open the command ends.
            doc = null;
            foreach(Document document in DocMgr)
            {
                if (document.Name == otherdocname)
                {
                    DocMgr.MdiActiveDocument = document;
                    doc = document;
                    break;
                }
            }
            if (doc == null)
            {
                return;
            }
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();
                try
                {
                    {
                        // AddLayer makes sure each layer exists and returns its id. These ids are
                        // used below to move imported entities onto layers chosen by tag type.
                        ObjectId Layer_zh = LayerTools.AddLayer(db, GHCLENT.layer_zh);
                        ObjectId Layer_dw_dh = LayerTools.AddLayer(db, GHCLENT.layer_dw_dh);
                        ObjectId Layer_dw_axis = LayerTools.AddLayer(db, GHCLENT.layer_dw_axis);
                        ObjectId Layer_dw_out = LayerTools.AddLayer(db, GHCLENT.layer_dw_out);
                        ObjectId Layer_dw_wqx = LayerTools.AddLayer(db, GHCLENT.layer_dw_wqx);
                        ObjectId Layer_ghkzx = LayerTools.AddLayer(db, GHCLENT.layer_ghkzx);
                        ObjectId Layer_dw_noprint = LayerTools.AddLayer(db, GHCLENT.layer_dw_noprint);
                        ObjectId Layer_dw_asistprint = LayerTools.AddLayer(db, GHCLENT.layer_dw_asistprint);
                        ObjectId Layer_ydhx = LayerTools.AddLayer(db, GHCLENT.layer_ydhx);
                        ObjectId Layer_currentbuilding = LayerTools.AddLayer(db, GHCLENT.layer_currentbuilding);
                        ObjectId Layer_dw_dim = LayerTools.AddLayer(db, GHCLENT.layer_dw_dim);

                        // Makes sure these text and dimension styles exist. Only the 华文细黑, 宋体 and
                        // 平行 ids are used in the fix-up loop; 边长 and 垂直 are only created.
                        ObjectId Style_FZXHJW = TextStyleTools.AddTextStyle(db, "华文细黑", "STXIHEI.TTF");
                        ObjectId Style_STKT = TextStyleTools.AddTextStyle(db, "宋体", "宋体");
                        ObjectId Style_PX = DimStyleTools.AddDimStyle(db, "平行");
                        ObjectId Style_BC = DimStyleTools.AddDimStyle(db, "边长");
                        ObjectId Style_CZ = DimStyleTools.AddDimStyle(db, "垂直");

                        // Layer colours are AutoCAD colour index values.
                        LayerTools.SetLayerColor(db, GHCLENT.layer_zh, 40);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_dw_dh, 62);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_dw_axis, 200);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_dw_out, 9);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_dw_wqx, 200);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_ghkzx, 7);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_dw_noprint, 9);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_dw_asistprint, 23);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_ydhx, 1);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_currentbuilding, 4);
                        LayerTools.SetLayerColor(db, GHCLENT.layer_dw_dim, 161);
                        //删除旧实体
                        int indexall = 0;
                        // The progress meter counts the erasures of earlier copies.
                        Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("导入实体", 0, listNeed.Count);

                        // Earlier copies are erased one at a time; a failure on one is written out
                        // and the loop moves on to the next.
                        foreach (var doorAnother in listNeed)
                        {
                            Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(indexall++);
                            try
                            {
                                Entity en = doorAnother.objId.GetObject(OpenMode.ForWrite) as Entity;
                                if (en != null)
                                {
                                    en.Erase();
                                }
                            }
                            catch (Autodesk.AutoCAD.Runtime.Exception err)
                            {
                                ed.WriteMessage(err.ToString());
                            }
                        }
                        // Loads the temporary DWG into a side database. CloseInput(true) reads it
                        // fully, so the file can be deleted further down while the database is
                        // still open.
                        using (Database dbnew = new Database(false, true))
                        {
                            dbnew.ReadDwgFile(filepath, FileShare.Read, true, null);
                            dbnew.CloseInput(true);
                            // Insert turns the whole side drawing into a block definition named
                            // tickname and returns its id.
                            ObjectId idblocouter = db.Insert(tickname, dbnew, false);
                            Point3d instPt = oldUcsOrigin;
                            // A reference at the saved origin with scale 1 and rotation 0 is
                            // placed only so that it can be exploded into loose entities.
                            ObjectId insId = BlockTools.InsertBlockReference(Tools.GetModelSpaceId(db), "0", tickname, instPt, new Scale3d(1.0), 0.0);
                            if (insId.IsValid)
                            {
                                BlockReference ins = insId.GetObject(OpenMode.ForWrite) as BlockReference;
                                DBObjectCollection objs = new DBObjectCollection();

                                // Explode yields new objects that are not yet in the database;
                                // each one is appended to model space below.
                                ins.Explode(objs);
                                foreach (DBObject obj in objs)
                                {
                                    Entity t = obj as Entity;
                                    if (t == null)
                                    {
                                        continue;
                                    }
                                    ObjectId addId = Tools.AddToModelSpace(db, t);
                                    if (addId.IsValid)
                                    {
                                        // Tag and geometry are read back from each appended entity
                                        // so the rules below can use its type and direction.
                                        GHCLENT tt = new GHCLENT(addId);
                                        tt.readEntity();
                                        tt.readTag();
                                        // An untagged block reference is paired with a source
                                        // block of the same class and the same block name,
                                        // ignoring case, at a distance under 0.001 and with an
                                        // equal rotation. The source's tag is then written onto
                                        // it.
                                        if (tt.classType == typeof(BlockReference) && Tools.IsNullOrWhiteSpace(tt.type))
                                        {
                                            foreach (var dh in listSrcs)
                                            {
                                                if (dh.classType == tt.classType && dh.btrName.ToUpper() == tt.btrName.ToUpper())
                                                {
                                                    if (dh.position.DistanceTo(tt.position) < 0.001 && dh.rotation == tt.rotation)
                                                    {
                                                        // The source's objId is pointed at the new entity so
                                                        // that writeTag writes there, with handlesrc set to
                                                        // the source's own handle. Both fields are put back
                                                        // afterwards, and tt.readTag reloads the tag that
                                                        // was just written.
                                                        ObjectId addot = dh.objId;
                                                        dh.objId = tt.objId;
                                                        dh.handleold = dh.handlesrc;
                                                        dh.handlesrc = addot.Handle.ToString();
                                                        dh.writeTag();
                                                        dh.objId = addot;
                                                        dh.handlesrc = dh.handleold;
                                                        tt.readTag();
                                                    }
                                                }
                                            }
                                        }
                                        // Colour is set to ByLayer (256) unless it is already 200
                                        // or the entity is a control line or a door number.
                                        if (t.ColorIndex != 200 && tt.type != GHCLENT.type_kzx && tt.type != GHCLENT.type_dwdh)
                                        {
                                            t.ColorIndex = 256;   //随层
                                        }
                                        // Each tag type moves the entity onto its matching layer;
                                        // an entity whose type matches none of these keeps the
                                        // layer it came with.
                                        if (tt.type == GHCLENT.type_zh)
                                        {
                                            t.LayerId = Layer_zh;
                                        }
                                        if (tt.type == GHCLENT.type_dwdh)
                                        {
                                            t.LayerId = Layer_dw_dh;
                                        }
                                        if (tt.type == GHCLENT.type_building_single_axis)
                                        {
                                            t.LayerId = Layer_dw_axis;
                                        }
                                        if (tt.type == GHCLENT.type_building_single_out)
                                        {
                                            t.LayerId = Layer_dw_out;
                                        }
                                        if (tt.type == GHCLENT.type_wqx)
                                        {
                                            t.LayerId = Layer_dw_wqx;
                                        }
                                        if (tt.type == GHCLENT.type_kzx)
                                        {
                                            t.LayerId = Layer_ghkzx;
                                        }
                                        if (tt.type == GHCLENT.type_noprint)
                                        {
                                            t.LayerId = Layer_dw_noprint;
                                        }
                                        if (tt.type == GHCLENT.type_asistprint)
                                        {
                                            t.LayerId = Layer_dw_asistprint;
                                        }
                                        if (tt.type == GHCLENT.type_ydhx)
                                        {
                                            t.LayerId = Layer_ydhx;
                                        }
                                        if (tt.type == GHCLENT.type_currentbuilding)
                                        {
                                            t.LayerId = Layer_currentbuilding;
                                        }
                                        if (tt.type == GHCLENT.type_dim)
                                        {
                                            t.LayerId = Layer_dw_dim;
                                        }
                                        // Direction overrides any earlier colour: east 140, south
                                        // 150, west 160, north 170.
                                        if (tt.direction == "东")
                                        {
                                            t.ColorIndex = 140;
                                        }
                                        if (tt.direction == "南")
                                        {
                                            t.ColorIndex = 150;
                                        }
                                        if (tt.direction == "西")
                                        {
                                            t.ColorIndex = 160;
                                        }
                                        if (tt.direction == "北")
                                        {
                                            t.ColorIndex = 170;
                                        }
                                        // Any single-line text that is not already in the 宋体 style
                                        // is switched to 华文细黑.
                                        if (t.GetType() == typeof(DBText))
                                        {
                                            DBText text = t as DBText;
                                            if (text.TextStyleId != Style_STKT)
                                            {
                                                text.TextStyleId = Style_FZXHJW;
                                            }
                                        }
                                        // Lightweight polylines lose their constant width.
                                        if (t.GetType() == typeof(Polyline))
                                        {
                                            (t as Polyline).ConstantWidth = 0;
                                        }
                                        // Aligned dimensions in any style other than 垂直, 边长 or 无引线
                                        // are moved to the 平行 style.
                                        if (t.GetType() == typeof(AlignedDimension))
                                        {
                                            AlignedDimension dim = t as AlignedDimension;
                                            if (dim.DimensionStyleName != "垂直"
                                                && dim.DimensionStyleName != "边长" && dim.DimensionStyleName != "无引线")
                                            {
                                                dim.DimensionStyle = Style_PX;
                                            }


                                        }


                                    }
                                }
                                // The temporary reference is erased once its contents have been
                                // copied out.
                                ins.Erase();

                            }
                            // The tickname block definition is erased when no references to it
                            // remain, so it does not stay behind in the target.
                            BlockTableRecord blockTableRecord = (BlockTableRecord)idblocouter.GetObject(OpenMode.ForRead);
                            ObjectIdCollection blockRefs = blockTableRecord.GetBlockReferenceIds(true, true);
                            if (blockRefs == null || blockRefs.Count == 0)
                            {
                                if (!blockTableRecord.IsWriteEnabled) blockTableRecord.UpgradeOpen();
                                blockTableRecord.Erase();
                            }

                            // The temporary DWG is deleted inside the using block, after the side
                            // database has fully read it.
                            System.IO.File.Delete(filepath);
                        }
                        Tools.WriteMessageWithReturn(ed, "共更新" + listSrcs.Count + "个实体。");
                    }
                    // The whole import, erasures included, is committed together; any AutoCAD
                    // exception above aborts all of it.
                    tr.Commit();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception err)
                {
                    ed.WriteMessage(err.ToString());
                    tr.Abort();
                }
                Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();

                // A zoom to extents is queued to run after the command finishes.
                doc.SendStringToExecute("zoom e ", false, false, false);
            }

        }



        /// <summary>
        /// Finds where the shape given by listSrcPts occurs among the records of building zh. Each
        /// candidate with 2 to 2000 points is turned into one ShapeCollection per locate point, or
        /// per point when matchLocatePts is false. bestMatchAngle then gives a match count and a
        /// rotation, using tolerances of 0.05. result is set only when the method returns true.
        /// </summary>
        public bool matchShape(List<Point3d> listSrcPts, List<GHCLENT> listAll, string zh,
            ref MatchResult result, bool matchLocatePts = true)
        {



            // A null point list or a null record list returns false at once.
            if (listSrcPts == null || listAll == null)
            {
                return false;
            }
            // 0.001 is passed with 0 to transformVectors to build the source's vector set.
            double dis = 0.001;

            ShapeCollection shaSrc = new ShapeCollection(listSrcPts);
            List<Vector3d> listBuilding = shaSrc.transformVectors(dis, 0);

            List<GHCLENT> listInZH = new List<GHCLENT>();
            // Only records whose zh equals the requested zh are candidates.
            listInZH.AddRange(listAll.FindAll(delegate (GHCLENT x) { return x.zh == zh; }));
            List<MatchResult> listResult = new List<MatchResult>();

            bool bFound = false;
            foreach (var item in listInZH)
            {
                if(bFound && item.zh != zh)
                {
                    continue;
                }
                // Candidates with fewer than 2 or more than 2000 points are skipped.
                if (item.listPoints.Count < 2 || item.listPoints.Count > 2000)
                {
                    continue;
                }
                List<ShapeCollection> listFlags = new List<ShapeCollection>();
                if (matchLocatePts)
                {
                    listFlags = ShapeCollection.createForEachPoint(item.listLocatePts);
                }
                else
                {
                    listFlags = ShapeCollection.createForEachPoint(item.listPoints);
                }
                foreach (var sha in listFlags)
                {
                    double rotation = 0;
                    //获取看时候相同
                    int matchCnt = ShapeCollection.bestMatchAngle(listBuilding, sha.listShapeVec, ref rotation,
                        0.05, 0.05);
                    // A base point that matches no vector gives no result.
                    if (matchCnt == 0)
                    {
                        continue;
                    }
                    // Folds the angle into the range -π to π; for example 5.9 rad becomes about
                    // -0.38 rad, which then passes the quarter-turn filter.
                    if (rotation > Math.PI)
                    {
                        rotation -= 2 * Math.PI;
                    }
                    MatchResult matchres = new MatchResult();
                    matchres.matchCnt = matchCnt;
                    matchres.rotation = rotation;
                    matchres.zh = item.zh;
                    matchres.insertPt = sha.basePt;
                    listResult.Add(matchres);

                    // bFound is set once some base point of the requested building matches every
                    // source vector.
                    if (item.zh == zh && listBuilding.Count == matchCnt)
                    {
                        bFound = true;
                    }
                }
            }
            if (listResult.Count == 0)
            {
                return false;
            }
            // Keeps only rotations under a quarter turn in either direction.
            listResult = listResult.FindAll(delegate (MatchResult x) { return Math.Abs(x.rotation) < Math.PI / 2; });
            if (listResult.Count == 0)
            {
                return false;
            }
            // The highest match count wins, and ties go to the smallest absolute rotation. For
            // example, counts 4, 6 and 6 with rotations 0.3 and -0.1 on the two sixes pick the
            // -0.1 result.
            int maxCnt = listResult.Max(x => x.matchCnt);
            List<MatchResult> listCanResuse = listResult.FindAll(delegate (MatchResult x) { return x.matchCnt == maxCnt && x.zh == zh; });
            if(listCanResuse.Count > 0)
            {
                listCanResuse.Sort(delegate (MatchResult x, MatchResult y) { return Math.Abs(x.rotation).CompareTo(Math.Abs(y.rotation)); });
                result = listCanResuse[0];
                return true;
            }
            // Picks from results whose zh differs from the requested one, using the same highest
            // count and smallest rotation.
            List<MatchResult> listNotSimilarCanResuse = listResult.FindAll(delegate (MatchResult x) { return x.matchCnt == maxCnt && x.zh != zh; });
            if (listNotSimilarCanResuse.Count > 0)
            {
                listNotSimilarCanResuse.Sort(delegate (MatchResult x, MatchResult y) { return Math.Abs(x.rotation).CompareTo(Math.Abs(y.rotation)); });
                result = listNotSimilarCanResuse[0];
                return true;
            }
            return false;
        }
    }
}
