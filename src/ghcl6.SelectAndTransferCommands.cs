/*
 * Commands that select tagged entities in the active drawing by their GHCLENT type, and that move
 * or compare those entities between open documents. AddSingle writes a picked set containing a
 * closed polyline to a temporary DWG through Wblock. It then inserts that file into another open
 * document at a zone chosen in OutSelectForm, scaled by 0.001, explodes it and tags each piece.
 * SelectExport reads the tagged entities of the current and the chosen document and selects those
 * in the current one that have no match. The selection commands share one pattern: build a GHCLENT
 * from each model space entity, call readTag and keep the entity by its type.
 */
using Autodesk.AutoCAD.EditorInput;
using System;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using DotNetARX;
using System.Security.Cryptography;
using System.Security.Policy;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// UsePickSet lets the command read the selection made before it started. Session context
        /// lets it switch the active document partway through, which is why it locks each document
        /// itself.
        /// </summary>
        [CommandMethod("AddSingle", CommandFlags.UsePickSet | CommandFlags.Session)]
        public void AddSingle()
        {
            OutSelectForm outselect = new OutSelectForm();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.ApplicationServices.DocumentCollection dm = Application.DocumentManager;
            // With a single open document there is no target to transfer into.
            if (dm.Count == 1)
            {
                Application.ShowAlertDialog("当前没有额外打开的文档。");
                return;
            }
            List<string> docnames = new List<string>();
            System.Collections.IEnumerator docList = dm.GetEnumerator();
            while (docList.MoveNext())
            {
                Document doctemp = docList.Current as Document;
                // Collects the name of every open document except the active one; the form offers
                // these as targets.
                if (doctemp.Name != doc.Name)
                    docnames.Add(doctemp.Name);
            }
            
            List<Entity> selectents = new List<Entity>(); 
            string selectdocname = "";
            GHCLENT selectedZH = null;
            string blockname = "";
            string blockfilename = "";
            // deltx and delty hold half of the selection's width and height after scaling. They
            // are computed in the source document and used to centre the insert in the target.
            double deltx = 0,delty = 0;
            double scale = 0.001;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor editor = doc.Editor;
                // SelectImplied returns the pick-first set. An empty or failed selection stops the
                // command before anything is changed.
                PromptSelectionResult selectAll = editor.SelectImplied();
                if (selectAll.Status != PromptStatus.OK || selectAll.Value.Count == 0)
                {
                    Application.ShowAlertDialog("请先选择单体轴线实体。");
                    return;
                }
                ObjectId[] ids = selectAll.Value.GetObjectIds();
                // Short read-only pass that only looks for a closed polyline. It is committed
                // before the modal dialog opens.
                Transaction trans = db.TransactionManager.StartTransaction();
                bool hasClosedPolyline = false;
                foreach (ObjectId id in ids)
                {
                    Entity ent = id.GetObject(OpenMode.ForRead) as Entity;
                    // The exact type check means only a closed lightweight Polyline satisfies the
                    // requirement.
                    if (ent != null && ent.GetType() == typeof(Polyline) && (ent as Polyline).Closed) { hasClosedPolyline = true; break; }
                }
                trans.Commit();
                if (!hasClosedPolyline)
                {
                    Application.ShowAlertDialog("当前选中集中无闭合多段线，请至少选中一个闭合多段线。");
                    return;
                }
                outselect.docnames = docnames;
                // The form supplies the target document name and the zone entity. Cancelling, or a
                // blank name or zone text, returns without changes.
                Application.ShowModalDialog(outselect);
                if (!outselect.ok)
                {
                    editor.WriteMessageWithReturn("操作取消。");
                    return;
                }
                selectdocname = outselect.selectName;
                if (selectdocname.IsNullOrWhiteSpace())
                    return;
                selectedZH = outselect.selectZH;
                if (selectedZH.text.IsNullOrWhiteSpace())
                    return;
                trans = db.TransactionManager.StartTransaction();
                try
                {
                    // clearGroup is called with the zone text before each selected id is added
                    // under that same group name.
                    clearGroup(db, selectedZH.text);
                    Point3d position = new Point3d(0, 0, 0);
                    List<double> selectxs = new List<double>();
                    List<double> selectys = new List<double>();
                    foreach (ObjectId id in ids)
                    {
                        Entity ent = id.GetObject(OpenMode.ForRead) as Entity; 
                        if (ent == null) continue;
                        addToGroup(db, selectedZH.text, id);
                        GHCLENT temp = new GHCLENT(id);
                        temp.setType(GHCLENT.type_building_axis);
                        temp.zh = selectedZH.text;
                        Type type = ent.GetType();
                        // Extents come only from polylines, text, lines and circles; other types,
                        // including block references, add no points to the bounds.
                        if (type == typeof(Polyline) || type == typeof(DBText) || type == typeof(Line) || type == typeof(Autodesk.AutoCAD.DatabaseServices.Circle))
                        {
                            selectxs.Add(ent.GeometricExtents.MinPoint.X);
                            selectxs.Add(ent.GeometricExtents.MaxPoint.X);
                            selectys.Add(ent.GeometricExtents.MinPoint.Y);
                            selectys.Add(ent.GeometricExtents.MaxPoint.Y);
                        }
                        else if (type == typeof(BlockReference))
                        {
                            Autodesk.AutoCAD.DatabaseServices.BlockReference br = ent as Autodesk.AutoCAD.DatabaseServices.BlockReference;
                        }
                    }
                    // For x values between 1000 and 3000 and y values between 500 and 1500,
                    // position is (1000,500,0), deltx = 2000/2*0.001 = 1 and delty = 0.5. With no
                    // qualifying entities, position stays at the origin and both deltas stay 0.
                    if (selectys.Count > 0 && selectxs.Count > 0)
                    {
                        position = new Point3d(selectxs.Min(),selectys.Min(),0);
                        deltx = (selectxs.Max() - selectxs.Min()) / 2 * scale;
                        delty = (selectys.Max() - selectys.Min()) / 2 * scale;
                    }
                    
                    ObjectIdCollection objIds = new ObjectIdCollection(ids);
                    blockname = GHCLENT.newBlockName(selectedZH.text, true);
                    Database blockdb = new Database(false,true);
                    // Wblock copies every selected id into a new database whose base point is the
                    // lower-left corner computed above.
                    blockdb = db.Wblock(objIds, position);
                    // The block is saved to the system temp folder under the block name, then read
                    // back in the target document and deleted there.
                    blockfilename = System.IO.Path.GetTempPath() + blockname + ".dwg";
                    blockdb.SaveAs(blockfilename, DwgVersion.Current);

                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    editor.WriteMessageWithReturn(ex.ToString());
                }
                trans.Commit();
            }

            // Second phase: find the chosen target by name and make it active, which the Session
            // flag permits. If no document has that name, the command ends here.
            doc = null;
            docList = dm.GetEnumerator();
            while (docList.MoveNext())
            {
                Document doctemp = docList.Current as Document;
                if (doctemp.Name == selectdocname)
                {
                    Application.DocumentManager.MdiActiveDocument = doctemp;
                    doc = doctemp;
                    break;
                }
            }
            if (doc == null)
                return;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor editor = doc.Editor;
                Transaction trans = db.TransactionManager.StartTransaction();
                try
                {
                    using (Database blockdb = new Database(false, true))
                    {
                        blockdb.ReadDwgFile(blockfilename, System.IO.FileShare.Read, true, null);
                        // CloseInput(true) loads the whole file and releases it, so File.Delete
                        // can remove it below. Insert then adds the contents as a block definition
                        // named blockname.
                        blockdb.CloseInput(true);
                        db.Insert(blockname, blockdb, false);
                        LayerTools.AddLayer(db, GHCLENT.layer_dw_axis);
                        // For zone position (500,800), deltx 1 and delty 0.5, the insert point is
                        // (499,799.5). The scaled selection, 2 by 1 units, then has its centre on
                        // the zone position when the rotation is zero.
                        Point3d position = new Point3d(selectedZH.position.X - deltx, selectedZH.position.Y - delty, 0);
                        ObjectId br = BlockTools.InsertBlockReference(Tools.GetModelSpaceId(db), GHCLENT.layer_dw_axis, blockname, position, new Scale3d(scale), selectedZH.rotation);
                        if (br.IsValid)
                        {
                            Autodesk.AutoCAD.DatabaseServices.BlockReference dbRef = br.GetObject(OpenMode.ForWrite) as Autodesk.AutoCAD.DatabaseServices.BlockReference;
                            DBObjectCollection dbs = new DBObjectCollection();
                            // The reference is exploded and then erased, so only the loose copies
                            // remain. Each copy is added to model space, tagged as a
                            // single-building axis of the chosen zone, and put in two groups: the
                            // zone's group and the group named after the block.
                            dbRef.Explode(dbs);
                            dbRef.Erase();
                            List<ObjectId> selectids = new List<ObjectId>();
                            foreach (var item in dbs)
                            {
                                Entity ent = item as Entity;
                                if (ent == null) continue;
                                ObjectId id = Tools.AddToModelSpace(db, ent);
                                if (id.IsValid)
                                {
                                    selectids.Add(id);
                                    GHCLENT temp = new GHCLENT(id);
                                    temp.setType(GHCLENT.type_building_single_axis);
                                    temp.zh = selectedZH.text;
                                    temp.writeTag();
                                    addToGroup(db, ZHTreeView.getGroupNameFromZHList(selectedZH.text), id);
                                    addToGroup(db, blockname, id);
                                }
                            }
                            // The new entities become the pick-first set so the user can act on
                            // them straight away.
                            editor.SetImpliedSelection(selectids.ToArray());
                        }
                        File.Delete(blockfilename);
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    editor.WriteMessageWithReturn(ex.ToString());
                }

                trans.Commit();
            }
            // Zooms to the chosen zone and refreshes the zone display after both documents are
            // unlocked.
            if (selectedZH != null)
                ZHTreeView.ZoomToZH(selectedZH,null);
            showZH();

        }
        /// <summary>
        /// Prompts for a selection and writes it through Wblock to a fixed file path, using the UCS
        /// origin as the base point.
        /// </summary>
        [CommandMethod("CopyEntities", CommandFlags.Redraw)]
        public void CopyEntities()
        {

            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = new Database(false, true);
            db = HostApplicationServices.WorkingDatabase;
            PromptSelectionOptions pso = new PromptSelectionOptions();
            pso.MessageForAdding = "请输入复制到新文件的实体";
            PromptSelectionResult psr = ed.GetSelection(pso);
            if (psr.Status != PromptStatus.OK) return;
            ObjectIdCollection idc = new ObjectIdCollection(psr.Value.GetObjectIds());
            Database blkdb = db.Wblock(idc, db.Ucsorg);
            blkdb.SaveAs(@"C:\test.dwg", DwgVersion.Current);


        }

        /// <summary>
        /// Imports each DWG file at the top level of a chosen folder as a block definition in the
        /// working database. All imports share one transaction that commits after the last file.
        /// </summary>
        [CommandMethod("GetBlocksFromDwgs", CommandFlags.Redraw)]
        public void GetBlocksFromDwgs()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] dwgFiles = System.IO.Directory.GetFiles(fbd.SelectedPath, "*.dwg", System.IO.SearchOption.TopDirectoryOnly);
                using (Transaction t = db.TransactionManager.StartTransaction())
                {
                    foreach (string file in dwgFiles)
                    {
                        // The block name is the file name without its extension; RepairSymbolName
                        // then turns it into a valid symbol name.
                        string bk = SymbolUtilityServices.GetSymbolNameFromPathName(file, "dwg");
                        bk = SymbolUtilityServices.RepairSymbolName(bk, false);
                        using (Database tempDb = new Database(false, true))
                        {
                            tempDb.ReadDwgFile(file, System.IO.FileShare.Read, true, null);
                            tempDb.CloseInput(true);
                            db.Insert(bk, tempDb, false);
                        }
                    }
                    t.Commit();
                }
            }
        }
        /// <summary>
        /// Writes the handle of every model space entity in the working database to the active
        /// document's command line.
        /// </summary>
        [CommandMethod("ModelSpaceIterator", CommandFlags.Redraw)]
        public static void ModelSpaceIterator()
        {
            // 获取当前文档及数据库
            Database db = HostApplicationServices.WorkingDatabase;
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // 以读的方式打开模型空间记录块表记录(BTR),遍历每个实体
                foreach (ObjectId entId in ((BlockTableRecord)trans.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)))
                {
                    // 打开每个实体
                    Entity ent = trans.GetObject(entId, OpenMode.ForRead) as Entity;
                    // 展示该实体的Handle件事
                    doc.Editor.WriteMessage(string.Format("\nHandle: {0}", ent.Handle));
                }
                // 提交更改
                trans.Commit();
            }
        }
        /// <summary>
        /// Returns every model space entity of db whose tag type is non-empty, with both tag and
        /// entity data read. SelectExport uses it to read the target document. On an AutoCAD
        /// exception the error is written to the active editor, the transaction is aborted and the
        /// entries gathered so far are returned.
        /// </summary>
        public static List<GHCLENT> GetTaggedEntities(Database db)
        {
            List<GHCLENT> result = new List<GHCLENT>();

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    BlockTableRecord btr = (BlockTableRecord)trans.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
                    int rowno = 0;

                    foreach (ObjectId entId in btr)
                    {
                        GHCLENT clent = new GHCLENT((trans.GetObject(entId, OpenMode.ForRead) as Entity).ObjectId);
                        clent.readTag();
                        if (!clent.type.IsNullOrWhiteSpace())
                        {
                            rowno++;
                            clent.readEntity();
                            result.Add(clent);
                        }
                    }
                    trans.Commit();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    DotNetARX.Tools.WriteMessageWithReturn(Application.DocumentManager.MdiActiveDocument.Editor, ex.ToString());
                    trans.Abort();
                }
            }

            return result;
        }
        /// <summary>
        /// Selects tagged entities that pass any of the listed type checks. Building axes count
        /// only when they are plain Line objects. The result replaces the pick-first set and its
        /// size is reported.
        /// </summary>
        [CommandMethod("SelectAll", CommandFlags.Redraw)]
        public void SelectAll()
        {
            List<Autodesk.AutoCAD.DatabaseServices.ObjectId> selections = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction();
                List<Entity> ents = LinqToCAD.GetEntsInModelSpace(db);
                if (ents != null)
                {
                    foreach (Entity ent in ents)
                    {
                        GHCLENT clent = new GHCLENT(ent.ObjectId);
                        clent.readTag();
                        if (!clent.type.IsNullOrWhiteSpace())
                        {
                            if (clent.isZH() || clent.isDH() || clent.isBuildingSingle() || clent.isDim() || clent.isDimOther() || clent.isKZX() || clent.isAsistPrint() || clent.isYDHX() || clent.isnoprint() || clent.isCurrentBuilding() || clent.isAxisPos() || clent.isWQX()|| (clent.isBuildingAxis() && ent.GetType() == typeof(Line)))
                                selections.Add(ent.ObjectId);
                        }
                    }
                }
                var selections_all = selections.ToArray();
                ed.SetImpliedSelection(selections_all);
                ed.WriteMessage("总共选中" + selections_all.Length.ToString() + "个规划测量实体");
                trans.Commit();
            }
        }
        /// <summary>
        /// Selects every model space entity with a non-empty tag type; the code matches
        /// SelectAllHasType apart from the message text.
        /// </summary>
        [CommandMethod("AllGHCL", CommandFlags.Redraw)]
        public void ALLGHCL()
        {
            List<Autodesk.AutoCAD.DatabaseServices.ObjectId> selections = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction();
                List<Entity> ents = LinqToCAD.GetEntsInModelSpace(db);
                if (ents != null)
                {
                    foreach (Entity ent in ents)
                    {
                        GHCLENT clent = new GHCLENT(ent.ObjectId);
                        clent.readTag();
                        if (!clent.type.IsNullOrWhiteSpace())
                        {
                                selections.Add(ent.ObjectId);
                        }
                    }
                }
                var selections_all = selections.ToArray();
                ed.SetImpliedSelection(selections_all);
                ed.WriteMessage("总共选中" + selections_all.Length.ToString() + "个规划测量实体");
                trans.Commit();
            }
        }
        [CommandMethod("SelectAllHasType", CommandFlags.Redraw)]
        public void SelectAllHasType()
        {
            List<Autodesk.AutoCAD.DatabaseServices.ObjectId> selections = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction();
                List<Entity> ents = LinqToCAD.GetEntsInModelSpace(db);
                if (ents != null)
                {
                    foreach (Entity ent in ents)
                    {
                        GHCLENT clent = new GHCLENT(ent.ObjectId);
                        clent.readTag();
                        if (!clent.type.IsNullOrWhiteSpace())
                        {
                            selections.Add(ent.ObjectId);
                        }
                    }
                }
                var selections_all = selections.ToArray();
                ed.SetImpliedSelection(selections_all);
                ed.WriteMessage("总共选中" + selections_all.Length.ToString() + "个规划测量实体(幢号、构面线、补充线、点号、标注等)");
                trans.Commit();
            }
        }
        /// <summary>
        /// Selects the tagged entities of the active drawing that have no counterpart in another
        /// open document, then fits the view. No entities are copied.
        /// </summary>
        [CommandMethod("SelectExport", CommandFlags.Redraw)]
        public void SelectExport()
        {
            Document outdoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            string outdocname = outdoc.Name;
            Autodesk.AutoCAD.ApplicationServices.DocumentCollection dm = Application.DocumentManager;
            if (dm.Count == 1)
            {
                Application.ShowAlertDialog("当前没有额外打开的文档。");
                return;
            }
            List<string> docnames = new List<string>();
            System.Collections.IEnumerator docList = dm.GetEnumerator();
            while (docList.MoveNext())
            {
                Autodesk.AutoCAD.ApplicationServices.Document doctemp = docList.Current as Autodesk.AutoCAD.ApplicationServices.Document;
                if (doctemp.Name != outdoc.Name)
                    docnames.Add(doctemp.Name);
            }
            OutSelectForm outselect = new OutSelectForm();
            // Sets the form's mode to TransferGHCL before it is shown.
            outselect.t = OutSelectForm.Outtype.TransferGHCL;
            outselect.docnames = docnames;
            Application.ShowModalDialog(outselect);
            string selectdocname = outselect.selectName;
            if (selectdocname.IsNullOrWhiteSpace())
                return;
            // The active document is read again after the modal dialog closes.
            outdoc = Application.DocumentManager.MdiActiveDocument;
            List<GHCLENT> list1 = new List<GHCLENT>();
            using (outdoc.LockDocument())
            {

                Database db = outdoc.Database;
                Editor editor = outdoc.Editor;
                Transaction trans = db.TransactionManager.StartTransaction();
                try
                {
                    List<Entity> ents = LinqToCAD.GetEntsInModelSpace(db);
                    foreach (Entity ent in ents)
                    {
                        GHCLENT clent = new GHCLENT(ent.ObjectId);
                        clent.readTag();
                        if (clent.type.IsNullOrWhiteSpace())
                            continue;
                        // This type filter is narrower than the one in SelectAll: dimOther, WQX
                        // and building-axis entities are not collected.
                        if (!(clent.isZH() || clent.isKZX() || clent.isDim() || clent.isBuildingSingle() || clent.isDH() || clent.isAsistPrint() || clent.isYDHX() || clent.isnoprint() || clent.isCurrentBuilding() || clent.isAxisPos()))
                            continue;
                        clent.readEntity();
                        list1.Add(clent);
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    editor.WriteMessageWithReturn(ex.ToString());
                }
                trans.Commit();
            }
            if (list1.Count == 0)
            {
                Application.ShowAlertDialog("当前文档中不存在规划测量实体。");
                return;
            }
            outdoc = null;
            docList = dm.GetEnumerator();
            while (docList.MoveNext())
            {
                Autodesk.AutoCAD.ApplicationServices.Document doctemp = docList.Current as Autodesk.AutoCAD.ApplicationServices.Document;
                if (doctemp.Name == selectdocname)
                {
                    outdoc = doctemp;
                    break;
                }
            }
            List<GHCLENT> list2 = new List<GHCLENT>();
            // The target document is locked only to read it; GetTaggedEntities opens and closes
            // its own transaction.
            using (outdoc.LockDocument())
            {
                Database db = outdoc.Database;
                list2 = GetTaggedEntities(db);
            }
            List<GHCLENT> notExists = new List<GHCLENT>();
            List<ObjectId> notExist_Ids = new List<ObjectId>();
            foreach (GHCLENT clent1 in list1)
            {
                // A source entity counts as new when no target entity reports isSame for it. Each
                // source entity is checked against the whole target list.
                int finded = list2.FindIndex(x => x.isSame(clent1));
                if (finded == -1) { notExists.Add(clent1); notExist_Ids.Add(clent1.objId); }

            }
            outdoc = Application.DocumentManager.MdiActiveDocument;
            using (outdoc.LockDocument())
            {
                Editor editor = outdoc.Editor;
                Database db = outdoc.Database;
                editor.WriteMessageWithReturn("选中" + notExist_Ids.Count.ToString() + "个增量实体。");
                if (notExist_Ids.Count > 0)
                {
                    editor.SetImpliedSelection(notExist_Ids.ToArray()); // 设置选中对象
                    // The view is fitted to the drawing's stored extents Extmin and Extmax, not to
                    // the bounds of the selected entities.
                    Point3d minPoint = db.Extmin;
                    Point3d maxPoint = db.Extmax;
                    double selectWidth = maxPoint.X - minPoint.X;
                    double selectHeight = maxPoint.Y - minPoint.Y;

                    double selectCenterX = (minPoint.X + maxPoint.X) / 2;
                    double selectCenterY = (minPoint.Y + maxPoint.Y) / 2;

                    using (Autodesk.AutoCAD.DatabaseServices.ViewTableRecord view = editor.GetCurrentView())
                    {
                        Point3d center = new Point3d(selectCenterX, selectCenterY, 0);
                        // The centre is transformed from world to eye coordinates because
                        // CenterPoint is expressed in view coordinates.
                        center = center.TransformBy(view.WorldToEye());
                        view.CenterPoint = new Point2d(center.X, center.Y);
                        view.Width = selectWidth;
                        view.Height = selectHeight;
                        editor.SetCurrentView(view);
                    }

                }

            }
        }

        /// <summary>
        /// Selects the block references in model space whose tag type equals type_dwdh and reports
        /// how many were found.
        /// </summary>
        [CommandMethod("SelectDH", CommandFlags.Redraw)]
        public void SelectDH()
        {
            List<Autodesk.AutoCAD.DatabaseServices.ObjectId> selections = new List<Autodesk.AutoCAD.DatabaseServices.ObjectId>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Autodesk.AutoCAD.DatabaseServices.Transaction trans = db.TransactionManager.StartTransaction();
                List<Autodesk.AutoCAD.DatabaseServices.BlockReference> ents = LinqToCAD.GetEntsInModelSpace<Autodesk.AutoCAD.DatabaseServices.BlockReference>(db);
                if (ents != null)
                {
                    foreach (Entity ent in ents)
                    {
                        GHCLENT clent = new GHCLENT(ent.ObjectId);
                        clent.readTag();
                        if (clent.type == GHCLENT.type_dwdh)
                        {
                            selections.Add(ent.ObjectId);
                        }
                    }
                }
                var selections_all = selections.ToArray();
                ed.SetImpliedSelection(selections_all);
                ed.WriteMessage("总共选中" + selections_all.Length.ToString() + "个点号");
                trans.Commit();
            }
        }

    }
}
