/*
 * Runs an AutoCAD palette set with three panes and the commands ShowZH, ShowZHAll and CreateZH,
 * which read and write GHCLENT tags on model-space entities. CreateZH picks qualifying DBText
 * entities, numbers them, tags them and adds them to groups. It then calls showZH, which builds
 * the palette and calls refreshZHGrid. refreshZHGrid sorts the tagged entities into lists,
 * renumbers the trunk orders and hands the lists to the tree pane. The static fields ps, gridZH,
 * gridKZX and paneAttr are shared by every method and created lazily. The bDefMenuAdded and
 * bZHInited flags make one-time setup run once per session.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using DotNetARX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;


using cadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace garsarex
{
    public partial class ghcl6
    {
        private static Point3d rpt { get; set; }

        #region regdll
        [DllImport("WalkReg64D.dll", EntryPoint = "?ExecCDlgLicenseRegGHCL@@YAHXZ", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ExecCDlgLicenseRegGHCLD();

        [DllImport("WalkReg64.dll", EntryPoint = "?ExecCDlgLicenseRegGHCL@@YAHXZ", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int ExecCDlgLicenseRegGHCL();
        #endregion

        ////显示面板
        #region 面板相关
        [CommandMethod("ShowZH", CommandFlags.Modal)]
        public void showZH()
        {
            // showPalette must run first: refreshZHGrid returns at once while gridZH is still
            // null, so the reverse order would leave the tree empty the first time.
            showPalette();
            refreshZHGrid();
        }

        /// <summary>
        /// Creates the palette set and its panes on first use, then shows or hides them all
        /// together, so it can be called again without adding duplicate panes or handlers.
        /// </summary>
        public void showPalette(bool show = true)
        {
            // The document-manager and palette events are wired only here, together with creating
            // ps, so each handler is attached once per session.
            if (ps == null)
            {
                ps = new Autodesk.AutoCAD.Windows.PaletteSet("", typeof(Autodesk.AutoCAD.Windows.PaletteSet).GUID);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentCreated += new Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentCreated);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentDestroyed += new Autodesk.AutoCAD.ApplicationServices.DocumentDestroyedEventHandler(DocumentManager_DocumentDestroyed);
                Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.DocumentActivated += new Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentActivated);

                ps.Load += new Autodesk.AutoCAD.Windows.PalettePersistEventHandler(ps_load);
                ps.Save += new Autodesk.AutoCAD.Windows.PalettePersistEventHandler(ps_save);
                ps.PaletteActivated += new Autodesk.AutoCAD.Windows.PaletteActivatedEventHandler(ps_activedpalettename);
            }
            // Each pane is created and added under its tab name only if its field is still null.
            if (gridZH == null)
            {
                gridZH = new ZHTreeView();
                ps.Add("幢相关", gridZH);
            }

            if (gridKZX == null)
            {
                gridKZX = new KZXDataGridView();
                ps.Add("控制线", gridKZX);
            }

            if (paneAttr == null)
            {
                paneAttr = new GHCLENTAttrPane();
                ps.Add("属性", paneAttr);
            }

            // The single show flag drives both the set and each pane;
            // DocumentManager_DocumentActivated passes false to hide them for a drawing that does
            // not own the panes.
            ps.Visible = show;

            if (gridZH != null)
            {
                gridZH.Visible = show;
            }
            if (gridKZX != null)
            {
                gridKZX.Visible = show;
            }

            if (paneAttr != null)
            {
                paneAttr.Visible = show;
            }
            // The point monitor is attached only to the editor of the document that is active on
            // the first call, because the flag blocks any later call from attaching it again.
            if (!bDefMenuAdded)
            {
                cadApp.DocumentManager.MdiActiveDocument.Editor.PointMonitor += new PointMonitorEventHandler(ed_PointMonitor);

                AddContextMenuSetZH();

                bDefMenuAdded = true;
            }

            Document doc = cadApp.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {

                // Removing before adding leaves exactly one subscription on this document, however
                // many times showPalette runs; removing an absent handler does nothing.
                doc.ImpliedSelectionChanged -= new System.EventHandler(doc_ImpliedSelectionChanged);
                doc.ImpliedSelectionChanged += new System.EventHandler(doc_ImpliedSelectionChanged);
            }
        }

        /// <summary>
        /// Shows all panes, then makes sure the drawing has a text style and four named dimension
        /// styles. Existing styles with those names are left untouched, so changes the user made to
        /// them survive.
        /// </summary>
        [CommandMethod("ShowZHAll", CommandFlags.Modal)]
        public void showZHAll()
        {
            showZH();
            showKZX();
            showAttr();

            Document doc = cadApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Transaction tr = db.TransactionManager.StartTransaction();

                // Each style below uses this text style, text height 2.0 and two decimal places.
                // It keeps the text aligned with the dimension line both inside and outside the
                // extension lines.
                ObjectId textStyleId = TextStyleTools.AddTextStyle(db, "华文细黑", "STXIHEI.TTF");
                DimStyleTable dimStyles = db.DimStyleTableId.GetObject(OpenMode.ForRead) as DimStyleTable;

                if (!dimStyles.Has("平行"))
                {
                    DimStyleTableRecord style = DimStyleTools.AddDimStyle(db, "平行").GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                    style.Dimscale = 1.0;
                    style.Dimtxsty = textStyleId;
                    style.Dimtxt = 2.0;
                    style.Dimdec = 2;
                    style.Dimtoh = false;
                    style.Dimtih = false;
                    // A Dimtmove value of 2 lets the dimension text be moved freely without adding
                    // a leader.
                    style.Dimtmove = 2;
                }
                if (!dimStyles.Has("垂直"))
                {
                    DimStyleTableRecord style = DimStyleTools.AddDimStyle(db, "垂直").GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                    style.Dimscale = 1.0;
                    style.Dimtxsty = textStyleId;
                    style.Dimtxt = 2.0;
                    style.Dimdec = 2;
                    style.Dimtoh = false;
                    style.Dimtih = false;
                    style.Dimtmove = 2;
                }
                if (!dimStyles.Has("边长"))
                {
                    DimStyleTableRecord style = DimStyleTools.AddDimStyle(db, "边长").GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                    style.Dimscale = 1.0;
                    style.Dimtxsty = textStyleId;
                    style.Dimtxt = 2.0;
                    style.Dimdec = 2;
                    style.Dimtoh = false;
                    style.Dimtih = false;
                    style.Dimtmove = 2;
                    // Suppressing both dimension lines and both extension lines leaves only the
                    // text of this style visible.
                    style.Dimsd1 = true;
                    style.Dimsd2 = true;
                    style.Dimse1 = true;
                    style.Dimse2 = true;
                }
                // Same settings as the previous style, including the suppressed dimension and
                // extension lines.
                if (!dimStyles.Has("无引线"))
                {
                    DimStyleTableRecord style = DimStyleTools.AddDimStyle(db, "无引线").GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                    style.Dimscale = 1.0;
                    style.Dimtxsty = textStyleId;
                    style.Dimtxt = 2.0;
                    style.Dimdec = 2;
                    style.Dimtoh = false;
                    style.Dimtih = false;
                    style.Dimsd1 = true;
                    style.Dimsd2 = true;
                    style.Dimse1 = true;
                    style.Dimse2 = true;
                    style.Dimtmove = 2;
                }
                // The new style records were opened through DotNetARX calls and not through tr.
                // Committing here still ends the transaction that was started above.
                tr.Commit();
            }
        }

        /// <summary>
        /// Replaces oldZH in the zh, dim1 and dim2 fields of each entity and writes the tag once
        /// per changed entity. It returns the number of entities changed, not the number of fields.
        /// For example, an entity with zh "A" and dim1 "A" renamed from A to B counts as 1. It
        /// returns 0 for a null list, a blank name or identical names.
        /// </summary>
        public static int renameZH(List<GHCLENT> list, string oldZH, string newZH)
        {
            int changed = 0;
            if (Tools.IsNullOrWhiteSpace(oldZH) || Tools.IsNullOrWhiteSpace(newZH) || oldZH == newZH || list == null)
            {
                return 0;
            }
            for (int i = 0; i < list.Count; i++)
            {
                bool bChanged = false;
                if (list[i].zh == oldZH)
                {
                    list[i].zh = newZH;
                    bChanged = true;
                }
                if (list[i].dim1 == oldZH)
                {
                    list[i].dim1 = newZH;
                    bChanged = true;
                }
                if (list[i].dim2 == oldZH)
                {
                    list[i].dim2 = newZH;
                    bChanged = true;
                }
                if (bChanged)
                {
                    changed++;
                    list[i].writeTag();
                }
            }
            return changed;
        }

        /// <summary>
        /// One-time initialisation guarded by bZHInited. It shows the palette, then registers the
        /// context menu.
        /// </summary>
        public void ensureZHInited()
        {
            if (!bZHInited)
            {
                showZH();
                bZHInited = true;
                AddContextMenuSetZH();
            }
        }

        /// <summary>
        /// Subscribes the active document to selection changes when a new document is created. It
        /// uses MdiActiveDocument rather than the document carried in the event arguments.
        /// </summary>
        private void DocumentManager_DocumentCreated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            Document doc = cadApp.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.ImpliedSelectionChanged += new System.EventHandler(doc_ImpliedSelectionChanged);
            }
        }

        /// <summary>
        /// Unsubscribes the active document's selection handler when a document is destroyed, then
        /// calls dropClosedDocAxes.
        /// </summary>
        private void DocumentManager_DocumentDestroyed(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentDestroyedEventArgs e)
        {
            Document doc = cadApp.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.ImpliedSelectionChanged -= new System.EventHandler(doc_ImpliedSelectionChanged);
            }
            dropClosedDocAxes();
        }

        private void DocumentManager_DocumentActivated(object sender, Autodesk.AutoCAD.ApplicationServices.DocumentCollectionEventArgs e)
        {
            Document doc = cadApp.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.ImpliedSelectionChanged -= new System.EventHandler(doc_ImpliedSelectionChanged);
                doc.ImpliedSelectionChanged += new System.EventHandler(doc_ImpliedSelectionChanged);

                // Runs only after both grids exist. The palette stays visible only when the
                // activated drawing's name matches ZHTreeView.paneDocName, and is hidden
                // otherwise.
                if (gridZH != null && gridKZX != null)
                {
                    showPalette(ZHTreeView.paneDocName == doc.Name);
                }
            }
        }

        /// <summary>
        /// The palette load and save events are handled with empty bodies, so no pane state is
        /// persisted or restored.
        /// </summary>
        void ps_save(object sender, Autodesk.AutoCAD.Windows.PalettePersistEventArgs e)
        {
        }

        void ps_load(object sender, Autodesk.AutoCAD.Windows.PalettePersistEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Rebuilds the tree from model space and does nothing until the tree pane exists and a
        /// document is open. Trunk, block, positioning and dimension-derived lists are filled in
        /// one pass inside a locked transaction. Trunk orders are renumbered, and the tree is
        /// updated after the transaction commits.
        /// </summary>
        public static void refreshZHGrid(bool bRestoreSelection = true)
        {
            if (gridZH == null)
            {
                return;
            }
            List<GHCLENT> trunks = new List<GHCLENT>();
            List<GHCLENT> dws = new List<GHCLENT>();
            List<GHCLENT> blocks = new List<GHCLENT>();
            List<GHCLENT> upstair = new List<GHCLENT>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
            {
                return;
            }

            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;

                Transaction tr = db.TransactionManager.StartTransaction();

                List<Entity> list = LinqToCAD.GetEntsInModelSpace(db);

                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // An exact GetType comparison is used, so only these four concrete entity
                        // types are inspected and derived types are skipped.
                        Type type = (item).GetType();

                        //过滤数
                        if (type == typeof(DBText) ||
                           type == typeof(Polyline) ||
                           type == typeof(AlignedDimension) ||
                            type == typeof(BlockReference))
                        {
                            GHCLENT itemGHCLENT = new GHCLENT(item.ObjectId);

                            // The tag must be read first because every check below depends on the
                            // stored tag type. The first check that matches decides the list, so
                            // an entity lands in one list at most.
                            itemGHCLENT.readTag();
                            if ( itemGHCLENT.isZH())
                            {
                                itemGHCLENT.readEntity();
                                // For trunk entries the zh value is taken from the entity's text,
                                // not from the tag.
                                itemGHCLENT.zh = itemGHCLENT.text;
                                trunks.Add(itemGHCLENT);
                            }
                            else if (itemGHCLENT.isBuildingAxis())
                            {
                                itemGHCLENT.readEntity();
                                itemGHCLENT.readBlock(ed);
                                blocks.Add(itemGHCLENT);
                            }
                            else if (itemGHCLENT.isBuildingSingle())
                            {
                                itemGHCLENT.readEntity();
                                blocks.Add(itemGHCLENT);
                            }
                            else if (itemGHCLENT.isDim())
                            {
                                itemGHCLENT.readEntity();
                                // Dimension entities are not added directly; splitDimByZH receives
                                // the entity and the upstair list.
                                splitDimByZH(itemGHCLENT, upstair);
                            }
                            else if (itemGHCLENT.type == GHCLENT.type_dwdh)
                            {
                                itemGHCLENT.readEntity();
                                dws.Add(itemGHCLENT);
                            }
                        }
                    }

                    // Sorting by stored order and then renumbering turns gaps into a 1..n
                    // sequence. For example, orders 2, 5, 9 become 1, 2, 3. Only entries whose
                    // number actually changes get their tag rewritten.
                    trunks.Sort((GHCLENT x, GHCLENT y) => x.order.CompareTo(y.order));

                    //更改多余的序号
                    for (int i = 0; i < trunks.Count; i++)
                    {
                        int m = i + 1;
                        if (trunks[i].order != m)
                        {
                            trunks[i].order = i + 1;
                            trunks[i].writeTag();
                        }
                    }
                }
                tr.Commit();
            }

            // The list update happens outside the document lock, after the tags have been
            // committed.
            gridZH.updateZHDataGridView(trunks, blocks, dws, upstair, bRestoreSelection);
        }
        /// <summary>
        /// 根据文字定义建筑物
        /// </summary>
        #region doZH 
        [CommandMethod("CreateZH", CommandFlags.Modal)]
        public void createZH()
        {
            // Appends trunk entries built from text entities. When trunks already exist the user
            // is asked first. Cancelling stops the command, and continuing skips texts whose
            // string already matches an existing zh.
            showZH();

            bool bAddMode = true;
            // bAddMode stays true only when there are no existing entries, and then every
            // qualifying text is taken.
            if (ZHTreeView.zhs.Count > 0)
            {
                FormYesNo fyn = new FormYesNo();

                fyn.labelInfo.Text = "本文档已有幢号，是否继续追加提取幢号？";
                cadApp.ShowModalDialog(fyn);

                if (fyn.ok == false)
                {
                    return;
                }
                bAddMode = false;
            }
            List<GHCLENT> trunks = new List<GHCLENT>();
            //原始数据
            Document doc = cadApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                
                Transaction tr = db.TransactionManager.StartTransaction();


                try
                {
                    List<DBText> blist = LinqToCAD.GetEntsInModelSpace<DBText>(db);
                    if (blist != null)
                    {
                        foreach (DBText item in blist)
                        {
                            // A text qualifies when isBuildingName accepts its string, it is
                            // visible, and isInTextColumn does not report it as part of an aligned
                            // column of texts.
                            if (isBuildingName(item.TextString) && item.Visible && !isInTextColumn(item))
                            {
                                if (bAddMode == true || ZHTreeView.zhs.Exists(x => x.zh == item.TextString) == false)
                                {
                                    GHCLENT itemGHCLENT = new GHCLENT(item.ObjectId); //实体
                                    itemGHCLENT.readEntity();
                                    itemGHCLENT.zh = itemGHCLENT.text;
                                    itemGHCLENT.setType(GHCLENT.type_zh);
                                    trunks.Add(itemGHCLENT);
                                }
                            }
                        }
                    }

                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // Only AutoCAD runtime exceptions are caught. The message is printed, the
                    // transaction still commits, and the entries gathered so far are kept.
                    doc.Editor.WriteMessageWithReturn(ex.ToString());
                }
                tr.Commit();            
            }
            //排序
            trunks.Sort((GHCLENT x, GHCLENT y) => x.text.CompareTo(y.text));

            doc = cadApp.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                Database db = doc.Database;
                Transaction tr = db.TransactionManager.StartTransaction();
                for (int i = 0; i < trunks.Count; i++)
                {
                    // Numbering restarts at 1 even in append mode, so new entries can share
                    // numbers with existing ones until showZH runs refreshZHGrid, which renumbers
                    // them.
                    trunks[i].order = i + 1;
                    trunks[i].writeTag();
                    // Each trunk text joins the shared group named by ZHTreeView.groupNameZH and a
                    // group of its own, named after its handle string.
                    addToGroup(db, ZHTreeView.groupNameZH, trunks[i].objId);

                    addToGroup(db, trunks[i].objId.Handle.ToString(), trunks[i].objId);
                }
                tr.Commit();
            }
            showZH();
        }

        /// <summary>
        /// Returns true when the text appears to sit in a column or row of similar texts. It fences
        /// across the text perpendicular to its rotation and requires at least three hits. The
        /// nearest three must match its style, height and rotation exactly. At least three hits
        /// must lie at the same offset from the fence line, within a tolerance of height/30. The
        /// method returns false when the fence hits fewer than three texts.
        /// </summary>
        public static bool isInTextColumn( DBText text)
        {
            bool ok = false;
            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                //获取文字定位点.
                using (doc.LockDocument())
                {
                    Transaction tr = db.TransactionManager.StartTransaction();

                    Point3d text3dposition = text.Position;
                    Point2d textposition = new Point2d(text3dposition.X, text3dposition.Y);
                    double textWidthFactor = text.WidthFactor;
                    double textHeight = text.Height;
                    double textRotation = text.Rotation;
                    ObjectId textStyleId = text.TextStyleId;

                    //新建射线.
                    Point2d p = new Point2d(text3dposition.X - textHeight * 6 + textHeight * 3 / 4, text3dposition.Y);
                    Point2d pc = new Point2d(text3dposition.X + textHeight / 2, text3dposition.Y);
                    Point2d q = new Point2d(text3dposition.X + textHeight * 6 + textHeight * 3 / 4, text3dposition.Y);

                    Line2d jie = new Line2d(p, q);

                    // Rotation is in radians, and 1.5707963 is about a quarter turn. In the
                    // example above the segment becomes vertical at x = 1, from (1,-11.5) to
                    // (1,12.5).
                    jie.RotateBy(textRotation + 1.5707963, pc);

                    Point2d pointStart = jie.EvaluatePoint(0.0);
                    Point2d pointEnd = jie.EvaluatePoint(1.0);

                    Point3d startPointDashed = new Point3d(pointStart.X, pointStart.Y, 0.0);
                    Point3d endPointDashed = new Point3d(pointEnd.X, pointEnd.Y, 0.0);

                    Point3dList ptCollection = new Point3dList();
                    ptCollection.Add(startPointDashed);
                    ptCollection.Add(endPointDashed);

                    // The filter uses DXF code 0 with TEXT, so the fence only collects single-line
                    // text entities.
                    SelectionFilter filter = new SelectionFilter
                                        (new TypedValueList { 
                                            { 0, "TEXT" } });

                    //框选
                    PromptSelectionResult result =
                      ed.SelectFence(ptCollection, filter);

                    if (result.Status == PromptStatus.OK)
                    {
                        ObjectId[] ssNames = result.Value.GetObjectIds();
                        // Requiring more than two ids ensures the three nearest entries read below
                        // exist.
                        if (ssNames.Length > 2)
                        {
                            List<DBText> hs = ssNames  
                                                //所有选定文字
                                                .  Select(b => b.GetObject(OpenMode.ForRead) as DBText)
                                                .ToList()
                                                //获得 距离
                                                .  Select(b => new { dist = b.Position.DistanceTo(text3dposition), b }) 
                                                .OrderBy(a => a.dist) //根据距离排序
                                                .Select(a => a.b)
                                                .ToList();
                            int iErr = 0;

                            for (int k = 0; k < 3; k++)//取最近三个
                            {
                                DBText dbs = hs[k];
                                // Height and rotation are compared with exact double equality, so
                                // any tiny difference counts as a mismatch.
                                if (dbs.TextStyleId != textStyleId || dbs.Height != textHeight || dbs.Rotation != textRotation)
                                {
                                    iErr++;
                                }
                            }
                            // Line2d measures distance to the infinite line. In the example the
                            // text is 1 unit from x = 1, and a hit aligns if its own distance is
                            // within 2/30 ≈ 0.067 of that value.
                            var distTruck = jie.GetDistanceTo(textposition);
                            //对齐
                            int iAlign = 0;
                            for (int i = 0; i < hs.Count; i++)
                            {
                                DBText dbs = hs[i];
                                Point2d posiPt = new Point2d(dbs.Position.X, dbs.Position.Y);
                                var dist = jie.GetDistanceTo(posiPt);
                                if (Math.Abs(distTruck - dist) < textHeight / 30)
                                {
                                    iAlign++;
                                }
                            }
                            if (iAlign < 3)
                            {
                                iErr++;
                            }
                            if (iErr > 0)
                            {
                                ok = false;
                            }
                            else
                            {
                                ok = true;
                            }
                        }
                        else
                        {
                            ok = false;
                        }
                    }
                tr.Commit();
                }
            }catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                cadApp.ShowAlertDialog("出错" + ex);
            }
            return ok;
        }
        #endregion

        #region ix/ios
        /// <summary>
        /// Adds one entity to the named group, creating the group if it does not exist. It does
        /// nothing for a null database, a null or empty name, or an id that cannot be opened as an
        /// Entity. Exceptions thrown while appending to an existing group are caught and ignored.
        /// </summary>
        public static void addToGroup(Database db, string groupName, ObjectId id)
        {
            if (db == null || groupName == null || groupName == "")
            {
                return;
            }
            
            Entity e1 = null;
            try
            {
                e1 = id.GetObject(OpenMode.ForRead) as Entity;
            }catch(Autodesk.AutoCAD.Runtime.Exception)
            {
                e1 = null;
            }
            if (e1 == null)
            {
                return;
            }
            DBDictionary groupDict = db.GroupDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
            ObjectIdList objList = new ObjectIdList();
            objList.Add(id);
            if (groupDict.Contains(groupName))
            {
                //获取ObjectId
                ObjectId grp = groupDict.GetAt(groupName);
                try
                {
                    GroupTools.AppendEntityToGroup(grp, objList);
                }catch(Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    ex.ToString();
                }
            }
            else
            { //创建关联
                GroupTools.CreateGroup(db, groupName, objList);
            }
        }

        /// <summary>
        /// Removes one entity from the named group if the group exists. The group is opened for
        /// read, upgraded to write for Remove, then downgraded again. Removal exceptions are
        /// ignored, and a missing group or non-entity id makes the call do nothing.
        /// </summary>
        public static void removeFromGroup(Database db, string groupName, ObjectId id)
        {
            if (db == null || groupName == null || groupName == "")
            {
                return;
            }
            Entity e1 = null;
            try
            {
                e1 = id.GetObject(OpenMode.ForRead) as Entity;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
                e1 = null;
            }
            if (e1 == null)
            {
                return;
            }
            DBDictionary groupDict = db.GroupDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;
            ObjectIdList objList = new ObjectIdList();
            objList.Add(id);
            if (groupDict.Contains(groupName))
            {
                //获取ObjectId
                ObjectId grp = groupDict.GetAt(groupName);

                Group group = grp.GetObject(OpenMode.ForRead) as Group;
                if (group == null)
                {
                    return;
                }
                group.UpgradeOpen();
                try
                {
                    group.Remove(objList);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    ex.ToString();
                }
                group.DowngradeOpen();
            }
        }

        /// <summary>
        /// Removes the id from the group of every entry in ZHTreeView.zhs. Each group name comes
        /// from ZHTreeView.getGroupNameFromZHList applied to the entry's text.
        /// </summary>
        public static void removeFromZHGroups(Database db, ObjectId id)
        {
            if (db == null || ZHTreeView.zhs == null)
            {
                return;
            }
            //原始数据
            foreach (GHCLENT item in ZHTreeView.zhs)
            {
                string groupName = ZHTreeView.getGroupNameFromZHList(item.text);
                removeFromGroup(db, groupName, id);
            }
        }

        /// <summary>
        /// Scans all of model space, including types that refreshZHGrid ignores. It clears the tag
        /// of every entity whose tag zh equals the given value and takes it out of that zh's group.
        /// The trunk text itself keeps its tag because entities of type_zh are skipped.
        /// </summary>
        public static void untagZHEntities(Database db, string zh)
        {
            if (db == null || zh == null || zh == "")
            {
                return;
            }
            List<Entity> list = LinqToCAD.GetEntsInModelSpace(db);
            if (list == null)
            {
                return;
            }
            foreach (Entity item in list)//modelspace
            {
                GHCLENT GHCLENT = new GHCLENT(item.ObjectId);//实体
                GHCLENT.readTag();
                if (GHCLENT.zh == zh)//过滤数
                {
                    if (GHCLENT.type != GHCLENT.type_zh)
                    {
                        GHCLENT.clearTag();
                        removeFromGroup(db, ZHTreeView.getGroupNameFromZHList(zh), GHCLENT.objId);
                    }
                }
            }
        }
        #endregion
    }
}
