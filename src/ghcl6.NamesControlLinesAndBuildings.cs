/*
 * Commands and palette helpers that tag drawing entities for building planning. Picked texts
 * become building names (ZH), entities on control layers become control lines, and building blocks
 * or small closed polylines are matched to those names. Work is shared through static state:
 * ZHTreeView.zhs holds the names, pobds and bds hold building candidates, and the ghcl6 palettes
 * (gridZH, gridKZX, paneAttr, ps) show the results. Order matters: createBuilding needs names to
 * exist first, and collectBuildings only finds entities whose building tags createBuilding has
 * already written. Each command locks the document, reads entities through GHCLENT inside a
 * transaction, writes tags and then refreshes its palette.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Internal;

using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using Autodesk.AutoCAD.Windows;
using System.Windows;
using DotNetARX;

using acad_app = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Collections;

namespace garsarex
{
    public partial class ghcl6
    {
        #region 字典操作:数据库初始化时，为图元建立组，设置过使用组名或结果转化为无组
        /// <summary>
        /// Only the group's membership is emptied; the group stays in the group dictionary under
        /// the same name. A null database or a null or empty name returns at once. GetObject here
        /// relies on a transaction the caller has already started.
        /// </summary>
        public static void clearGroup(Database db, string groupName)
        {
            if (null == db || groupName == null || groupName == "")
            {
                return;
            }
            DBDictionary groupDict = db.GroupDictionaryId.GetObject(OpenMode.ForRead) as DBDictionary;

            if (groupDict.Contains(groupName))
            {
                ObjectId groupId = groupDict.GetAt(groupName);
                Group grp = groupId.GetObject(OpenMode.ForRead) as Group;
                // If the dictionary entry is not a Group, the cast gives null and nothing is
                // changed.
                if (null == grp)
                {
                    return;
                }
                // Clear modifies the group, so it is upgraded to write just for that call and then
                // set back to read.
                grp.UpgradeOpen();
                grp.Clear();
                grp.DowngradeOpen();
            }

        }
        #endregion
        #region 函数：根据名称判断是否是楼号
        /// <summary>
        /// Returns true for short texts that carry a building mark and none of the excluded words.
        /// Texts longer than 12 characters are rejected, and a null text throws at Length. The
        /// exclusion list is checked first, so it wins: "3#楼梯" has "#" but contains "楼梯" and
        /// returns false, while "5#楼" returns true. An empty string matches nothing and returns
        /// false.
        /// </summary>
        bool isBuildingName(string text)
        {
            if (text.Length > 12)
            {
                return false;
            }
            // Both the ASCII "#" and the full-width "＃" count as building marks.
            string[] gtypes ={ "#", "＃", "楼", "座", "宿舍", "房", "门卫", "传达室", "间", "站", "楼", "开闭所", "地下室", "地下车库", "库" };

            //不包含任何符号
            string[] bnames ={ "=", "+", "x", "y", "X", "Y", "线", "入口", "出口", "间距", "轮廓线", "屋面", "楼梯", "现状", "围墙", "隔油池"
                                  , "消防", "架空", "住宅", "女儿墙", "标高", "通道", "车道", "坡道", "景观", "车位", "安全", "回车", "停车"
                                  , "化粪池", "车站", "下沉", "上空", "物业", "社区", "一层", "二层", "三层", "四层", "调压站", "用房"
                                  , "预留", "公交站", "减速带", "机房", "广场", "出租", "面积"
                              };

            for (int i = 0; i < bnames.Length; i++)
            {
                if (text.Contains(bnames[i]))
                {
                    return false;
                }
            }

            for (int i = 0; i < gtypes.Length; i++)
            {
                if (text.Contains(gtypes[i]))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion
        #region 取幢名
        // 点选幢名
        [CommandMethod("ZH", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void pickZH()
        {
            // Works only on the implied (pickfirst) selection, so texts must be selected before
            // the command runs. Nothing is prompted for. The names palette is opened first if it
            // is hidden.
            Document doc = acad_app.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            if (ghcl6.gridZH == null || !ghcl6.gridZH.Visible)
            {
                showZH();
            }
            using (DocumentLock dl = doc.LockDocument())
            {
                Transaction trans = db.TransactionManager.StartTransaction();
                try
                {
                    PromptSelectionResult rss = ed.SelectImplied();
                    if (rss.Status == PromptStatus.OK)
                    {
                        List<ObjectId> ids = rss.Value.GetObjectIds().ToList();
                        if (ids.Count > 0)
                        {
                            // index counts only the DBText entities picked. It is used both for
                            // the final message and to place each new name after the current
                            // highest order. For example, with an existing max order of 7 and
                            // three texts picked, they get orders 8, 9 and 10. When the name list
                            // is null or empty, each picked text gets order 0 instead.
                            var index = 0;
                            ed.WriteMessage("\n");
                            foreach (ObjectId id in ids)
                            {
                                Entity ent = id.GetObject(OpenMode.ForRead) as Entity;
                                // This is an exact type test, so types derived from DBText, such
                                // as AttributeDefinition, are reported as non-text and skipped.
                                if (ent.GetType() == typeof(DBText))
                                {
                                    index++;
                                    DBText dbt = (DBText)ent;
                                    GHCLENT gh = new GHCLENT(ent.ObjectId);
                                    // readEntity runs before the type and text are set, so the
                                    // group data it loads goes into writeTag together with the new
                                    // ZH fields.
                                    gh.readEntity();//获取组名
                                    gh.setType(GHCLENT.type_zh);
                                    gh.zh = gh.text = dbt.TextString;
                                    gh.inBlock = false;
                                    if (ZHTreeView.zhs != null && ZHTreeView.zhs.Count > 0)
                                    {
                                        gh.order = ZHTreeView.zhs.Max(x => x.order) + index;
                                    }
                                    else
                                    {
                                        gh.order = 0;
                                    }
                                    gh.writeTag();

                                    // Each name joins the shared ZH group and also a group named
                                    // after its own handle string.
                                    addToGroup(db, ZHTreeView.groupNameZH, gh.objId);
                                    addToGroup(db, gh.objId.Handle.ToString(), gh.objId);

                                    ed.WriteMessage("添加选中的幢号:" + gh.text + "\n");
                                }
                                else
                                {
                                    ed.WriteMessage("跳过非文字实体\n");
                                }
                            }
                            ed.WriteMessage("成功添加" + index.ToString() + "个幢号文字");
                        }
                        else
                        {
                            ed.WriteMessage("当前无选中，请先选中文字实体\n");
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    ed.WriteMessage(ex.ToString() + "\n");
                }
                // The commit still runs after a caught AutoCAD exception, so tags written before
                // the failure are kept. Other exception types leave this method without reaching
                // the commit.
                trans.Commit();
            }
            // Called again so the palette shows the names just added.
            showZH();
        }
        #endregion

        #region 控制显示：属性表
        [CommandMethod("ShowAttr", CommandFlags.Redraw)]
        public void showAttr()
        {
            // Passing null clears the pane until a selection event supplies an entity.
            showPalette(true);
            refreshAttrPane(null);
            ensureZHInited();
        }
        // 控制显示：属性表
        public void refreshAttrPane(GHCLENT ent)
        {
            // Does nothing unless both the palette set and the attribute pane are visible. Errors
            // from the pane update are caught and ignored.
            if (ghcl6.ps == null || !ghcl6.ps.Visible)
            {
                return;
            }
            if (null == paneAttr || !paneAttr.Visible)
            {
                return;
            }
            try
            {
                paneAttr.updateAttrPane(ent, this);
                paneAttr.Visible = true;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                ex.ToString();
            }
        }
        /// <summary>
        /// Runs on every change of the implied selection, but only while the palette named "属性" is
        /// active. No selection sends null to clear the pane. Several ids hide the ZH combo box and
        /// label and fill the pane directly, without the visibility checks in refreshAttrPane. A
        /// single id is read in its own short transaction and then shown.
        /// </summary>
        public void doc_ImpliedSelectionChanged(object sender, EventArgs e)
        {
            if (ghcl6.activedpalettename != "属性")
            {
                return;
            }
            Document doc = acad_app.DocumentManager.MdiActiveDocument;
            if (null == doc)
            {
                return;
            }
            using (DocumentLock dl = doc.LockDocument())
            {
                PromptSelectionResult rss = doc.Editor.SelectImplied();
                if (rss.Status != PromptStatus.OK)
                {
                    refreshAttrPane(null);
                    return;
                }
                ObjectId[] ids = rss.Value.GetObjectIds();
                if (ids.Length > 1)//多选
                {
                    ghcl6.paneAttr.comboBoxZH.Visible = false;
                    ghcl6.paneAttr.labelZH.Visible = false;
                    ghcl6.paneAttr.updateAttrPaneMulti(ids);
                }
                if (ids.Length == 1)//单选
                {
                    GHCLENT gh = new GHCLENT(ids[0]);
                    Document doc1 = acad_app.DocumentManager.MdiActiveDocument;
                    using (DocumentLock dl1 = doc1.LockDocument())
                    {
                        // The transaction is opened so that readEntity and readTag can open the
                        // object. It is committed right after, before the pane is refreshed.
                        Transaction trans = doc1.Database.TransactionManager.StartTransaction();
                        gh.readEntity();//获取组名
                        gh.readTag();
                        trans.Commit();
                    }
                    refreshAttrPane(gh);
                }
            }
        }
        #endregion 

        #region 取控制线数据
        /// <summary>
        /// Tags every model-space entity on a layer accepted by isKZXLayer as a control line. Text
        /// entities also keep their string. The layer match ignores case. Model space is scanned
        /// once for each matching layer. AutoCAD exceptions are swallowed silently, and the grid is
        /// shown either way.
        /// </summary>
        [CommandMethod("CreateKZX", CommandFlags.Redraw)]
        public void createKZX()
        {
            try
            {
                Document doc = acad_app.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                List<GHCLENT> gs = new List<GHCLENT>();
                using (DocumentLock dl = doc.LockDocument())
                {
                    Transaction trans = db.TransactionManager.StartTransaction();
                    //遍历图层
                    foreach (string layn in DotNetARX.LayerTools.GetAllLayers(db).Select(layer => layer.Name).ToList())
                    {
                        if (isKZXLayer(layn))
                        {
                            IEnumerable<ObjectId> Ids = db.GetEntsInModelSpace().Where(ent => ent.Layer.ToUpper() == layn.ToUpper()).Select(ent => ent.ObjectId);
                            if (Ids != null)
                            {
                                foreach (ObjectId id in Ids)
                                {
                                    Entity ent = trans.GetObject(id, OpenMode.ForRead) as Entity;
                                    GHCLENT gh = new GHCLENT(id);
                                    gh.layerName = layn;
                                    // The text is reset first, so non-text entities are tagged
                                    // with an empty text rather than any value readEntity might
                                    // load.
                                    gh.text = "";
                                    gh.setType(GHCLENT.type_kzx);
                                    gh.readEntity();
                                    if (ent.GetType() == typeof(DBText))
                                    {
                                        DBText dt = (DBText)ent;
                                        gh.text = dt.TextString;
                                    }
                                    gh.writeTag();
                                    gs.Add(gh);
                                }
                            }
                        }
                    }
                    ed.WriteMessage("\n共找到" + gs.Count.ToString() + "条控制线");
                    trans.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
            }
            showKZX();
        }
        [CommandMethod("ShowKZX", CommandFlags.Redraw)]
        public void showKZX()
        {
            showPalette(true);
            refreshKZXGrid();
        }
        /// <summary>
        /// Matches when the layer name contains either keyword anywhere, e.g. "规划控制线" or "绿化带-01".
        /// Uppercasing affects only Latin letters, so it has no effect on these keywords.
        /// </summary>
        public bool isKZXLayer(string name)
        {
            string[] names ={"规划控制" ,"绿化带"};
            name = name.ToUpper();
            foreach(string s in names)
            {
                if (name.Contains(s))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 控制显示：控制线详表
        /// <summary>
        /// Does nothing while the control-line grid is hidden. Otherwise it reads the tag of every
        /// model-space entity and keeps those reporting isKZX or isYDHX. It then sorts them by
        /// layer name and numbers them from 1. For example, layers "B", "A", "A" get orders 1 and 2
        /// for the two "A" rows and 3 for "B".
        /// </summary>
        public static void refreshKZXGrid()
        {
            if (gridKZX == null || !gridKZX.Visible)
            {
                return;
            }
            List<GHCLENT> gs = new List<GHCLENT>();
            //处理高度控制线
            Document doc = acad_app.DocumentManager.MdiActiveDocument;
            if (doc is null) return;
            using (DocumentLock dl = doc.LockDocument())
            {
                Database db = doc.Database;
                Transaction trans = db.TransactionManager.StartTransaction();
                List<Entity> ents = db.GetEntsInModelSpace();
                if (ents != null)
                {
                    foreach (Entity ent in ents)
                    {
                        GHCLENT gh = new GHCLENT(ent.ObjectId);

                        gh.readTag();
                        if (gh.isKZX() || gh.isYDHX())
                        {
                            gh.readEntity();
                            gs.Add(gh);
                        }
                    }
                }
                trans.Commit();
            }

            // The same test is applied again after readEntity, so entities whose flags changed
            // while being read are dropped.
            List<GHCLENT> gs0 = new List<GHCLENT>();
            foreach (GHCLENT gh in gs)
            {
                if (gh.isKZX() || gh.isYDHX())
                {
                    gs0.Add(gh);
                }
            }

            // string.CompareTo is culture-sensitive. List.Sort is not stable, so rows on the same
            // layer may come out in any order.
            gs0.Sort((x, y) => (x.layerName.CompareTo(y.layerName)));
            for (int i = 0; i < gs0.Count; i++)
            {
                gs0[i].order = i + 1;
            }
            gridKZX.updateDataGridView(gs0);
        }
        #endregion

        #region 取建筑数据
        //点选总图所选幢
        [CommandMethod("CreateBuilding", CommandFlags.Redraw)]
        public void createBuilding()
        {
            // Requires names that exist and are unique. Blocks are read first, and those larger
            // than 150000 in area are left out. The rest are sorted by ascending area. A block
            // whose outline contains exactly one name gets that name, and that name is marked
            // taken. Leftover blocks then take the first untaken name inside them. Finally, each
            // name gets one building: its smallest matched axis block, or else the smallest
            // qualifying closed polyline.
            ensureZHInited();
            if (0 == ZHTreeView.zhs.Count)
            {
                acad_app.ShowAlertDialog("请先生成幢号：CreateZH");
                return;
            }
            HashSet<string> ztexts_zh = new HashSet<string>();

            foreach (GHCLENT gh in ZHTreeView.zhs)
            {
                ztexts_zh.Add(gh.text);
            }

            // The set drops repeats, so a smaller count means some text is repeated. For example,
            // "1#", "2#", "1#" give a set of 2 against 3 names.
            if (ztexts_zh.Count < ZHTreeView.zhs.Count)
            {
                acad_app.ShowAlertDialog("幢名文字列表中存在重复的幢名，请先确保幢名无重复");
                return;
            }
            ZHTreeView.pobds = new List<GHCLENT>();
            List<GHCLENT> items = new List<GHCLENT>(ZHTreeView.zhs);
            List<GHCLENT> bdsRegion = new List<GHCLENT>();

            Document doc = acad_app.DocumentManager.MdiActiveDocument;
            using (DocumentLock dl = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction trans = db.TransactionManager.StartTransaction();
                try
                {
                    //处理大零散块，roof
                    List<BlockReference> bdrefs = db.GetEntsInModelSpace<BlockReference>();
                    if (bdrefs != null)
                    {
                        int i = 0;
                        // The meter runs from 0 to 100. With 50 blocks, the 26th block (i = 25)
                        // shows 50.
                        Utils.SetApplicationStatusBarProgressMeter("正在读取总图块", 0, 100);
                        foreach (BlockReference bdref in bdrefs)
                        {
                            Utils.SetApplicationStatusBarProgressMeter((i++) * 100 / bdrefs.Count);
                            BlockTableRecord btr = trans.GetObject(bdref.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
                            // The reference is opened again through the transaction, but only its
                            // ObjectId is used, which equals bdref.ObjectId.
                            GHCLENT gh = new GHCLENT((trans.GetObject(bdref.ObjectId, OpenMode.ForRead) as BlockReference).ObjectId);
                            gh.origin = btr.Origin;
                            gh.readBlock(ed);

                            // Oversized blocks are skipped before readTag, so they take no part in
                            // any later matching.
                            if (gh.area > 150000) { continue; }
                            gh.readTag();

                            bdsRegion.Add(gh);
                            ZHTreeView.pobds.Add(gh);
                        }
                        Utils.RestoreApplicationStatusBar();
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    ed.WriteMessage("\n" + ex.ToString() + "\n");
                }
                trans.Commit();
            }

            bdsRegion.Sort((x, y) => (x.area.CompareTo(y.area)));//按面积排序
            List<GHCLENT> zhsjd = new List<GHCLENT>();//含幢号的建筑、大块建筑
            HashSet<string> ztexts_jzzh = new HashSet<string>();
            HashSet<ObjectId> ids_jds_id = new HashSet<ObjectId>();
            foreach (GHCLENT gh in bdsRegion)
            {
                HashSet<string> ztexts_jzzh1 = new HashSet<string>();
                foreach (GHCLENT zh in items)
                {
                    int result = PointIsInPolyline.PtRelationToPoly(gh.pExLine, zh.position, 0.01);
                    // With tolerance 0.01, a name position inside or on the outline counts as
                    // contained.
                    if ((result == 0 || result == 1))//INSIDE or BOUNDARY
                    {
                        ztexts_jzzh1.Add(zh.text);
                    }
                }
                // A block that encloses two or more names, such as an outline around both "1#" and
                // "2#", is not assigned in this pass. Several blocks that each enclose the same
                // single name can all receive it here.
                if (ztexts_jzzh1.Count == 1)
                {
                    ztexts_jzzh.Add(ztexts_jzzh1.First());
                    gh.setBuildingType();
                    gh.zh = ztexts_jzzh1.First();
                    ids_jds_id.Add(gh.objId);
                    zhsjd.Add(gh);
                }
            }
            //建筑
            foreach (GHCLENT gh in bdsRegion)
            {
                if (ids_jds_id.Contains(gh.objId)) continue; //大零散块
                foreach (GHCLENT zh in items)
                {
                    // Only names taken in the first pass are skipped. Names given out in this pass
                    // are not recorded, so two leftover blocks can end up with the same name.
                    if (ztexts_jzzh.Contains(zh.text)) continue;//该zh建筑已取
                    int result = PointIsInPolyline.PtRelationToPoly(gh.pExLine, zh.position, 0.01);
                    if ((result == 0 || result == 1))
                    {
                        gh.zh = zh.text;
                        gh.setBuildingType();
                        zhsjd.Add(gh);
                        break;
                    }
                }
            }
            //处理无块幢号
            List<GHCLENT> ghs = new List<GHCLENT>();
            using (DocumentLock dl = doc.LockDocument())
            {
                Database db = doc.Database;
                Transaction trans = db.TransactionManager.StartTransaction();

                ClosePolylines();

                // Fallback outlines are closed polylines with an area under 5000.
                List<Polyline> bdsPls = db.GetEntsInModelSpace<Polyline>().Where(b => b.Closed && b.Area < 5000).ToList();
                foreach (GHCLENT zh in ZHTreeView.zhs)
                {
                    //处理BR
                    List<GHCLENT> gs0 = zhsjd.FindAll(x => x.zh == zh.zh && x.classType == typeof(BlockReference) && x.isBuildingAxis());
                    if (gs0.Count > 0)
                    {
                        gs0.Sort((x, y) => x.area.CompareTo(y.area));
                        ghs.Add(gs0.First());
                        continue;
                    }
                    Point3d postionZH = zh.position;
                    // OrderBy runs before Where, so First is the smallest-area match. This test
                    // accepts only result 1 and uses a tighter 0.001 tolerance than the block
                    // passes.
                    List<Polyline> bdsPls0 = bdsPls.OrderBy(b => b.Area).Where(b =>PointIsInPolyline.PtRelationToPoly(b, PointIsInPolyline.ToPoint2d( postionZH), 0.001) == 1).ToList();
                    if (bdsPls0.Count > 0)
                    {
                        GHCLENT gh = new GHCLENT(bdsPls0.First().ObjectId);
                        gh.readTag();
                        // The type is set directly instead of through setType, so this polyline is
                        // treated as the building axis when tags are written.
                        gh.type = GHCLENT.type_building_axis;//用于识别
                        gh.zh = zh.zh;
                        gh.readEntity();//push 组
                        ghs.Add(gh);
                    }
                }
                trans.Commit();
            }            

            //取商业块

            doc = acad_app.DocumentManager.MdiActiveDocument;
            using (DocumentLock dl1 = doc.LockDocument())
            {
                Transaction trans1 = doc.Database.TransactionManager.StartTransaction();
                // Tags are written in a separate transaction, after the read transaction has
                // committed. Only entries reporting building axis are written.
                foreach (GHCLENT gl in ghs)
                {
                    if (gl.isBuildingAxis())
                    {
                        gl.writeTag();
                    }
                }
                trans1.Commit();
                doc.Editor.WriteMessage("\n共取" + ghs.Count.ToString() + "个建筑关联块");
            }
            showZH();
            // Runs after the names palette is refreshed.
            ZTWriteAxisNumber();
        }
        /// <summary>
        /// Rebuilds ZHTreeView.bds from the tags already in the drawing. Polylines tagged as
        /// building axis or single building store a cloned outline in pExLine and listClosedPlines.
        /// Block references tagged as building axis are read through readBlock. The list replaces
        /// bds even when it is empty or was cut short by a caught exception. Without an active
        /// document, bds is left unchanged.
        /// </summary>
        public void collectBuildings()//取经济技术指标所有块
        {
            List<GHCLENT> gs = new List<GHCLENT>();
            Document doc = acad_app.DocumentManager.MdiActiveDocument;
            if (doc is null) return;
            using (DocumentLock dl = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction trans = db.TransactionManager.StartTransaction();
                try
                {
                    List<Polyline> gPls = db.GetEntsInModelSpace<Polyline>();
                    if (gPls != null)
                    {
                        foreach (Polyline gpl in gPls)
                        {
                            GHCLENT ent = new GHCLENT(gpl.ObjectId);
                            ent.readTag();
                            ent.readEntity();
                            if (ent.isBuildingAxis())
                            {
                                // Clone makes a copy that is not resident in the database, so the
                                // outline stays usable after the transaction ends.
                                ent.pExLine = gpl.Clone() as Polyline;
                                ent.listClosedPlines.Add(ent.pExLine);

                            }
                            else
                            {
                                if (!ent.isBuildingSingle())
                                {
                                    continue;
                                }
                                ent.pExLine = gpl.Clone() as Polyline;
                                ent.listClosedPlines.Add(ent.pExLine);
                            }
                            gs.Add(ent);
                        }
                    }

                    List<BlockReference> bdrefs = db.GetEntsInModelSpace<BlockReference>();
                    if (bdrefs != null)
                    {
                        foreach (BlockReference bdref in bdrefs)
                        {
                            GHCLENT gp = new GHCLENT(bdref.ObjectId);
                            gp.readTag();
                            if (gp.isBuildingAxis())
                            {
                                gp.readEntity();
                                gp.readBlock(ed);
                                gs.Add(gp);
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    ed.WriteMessage("\n" + ex.ToString() + "\n");
                }
                trans.Commit();
            }
            ZHTreeView.bds = gs;
        }
        #endregion
    }
}
