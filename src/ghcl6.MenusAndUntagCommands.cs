/*
 * Provides the menu-building, right-click and untagging commands. GHCLMenu writes a cuix file with
 * one macro per command and a pull-down menu that refers to those macros by element ID.
 * AddContextMenuSetZH registers right-click menus whose items all go through ghcl_Click, which
 * picks the action by the item's text. The cursor-based actions use the point stored by the point
 * monitor, find texts there with GetTextsAtPoint, and add or remove the building-number tag and
 * groups. UZH and UGHCL do the same for the pickfirst selection, and GetEntitiesAtPoint is a
 * fence-based finder filtered by type codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Customization;

using DotNetARX;

using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// Generates the cuix menu file under a document lock and saves it.
        /// </summary>
        [CommandMethod("GHCLMenu", CommandFlags.Redraw)]
        public void GHCLMenu()//创建规划测量菜单
        {
            //提取当前文件夹路径
            string filepath = DotNetARX.Tools.GetCurrentPath() + ".\\ghcl.cuix";
            // The path actually used is the process working directory plus the file name; it
            // replaces the value computed on the line above.
            filepath = Environment.CurrentDirectory + "\\ghcl.cuix";
            //设置菜单组
            string mygruop = "ghcl";
            //获取当前文档
            Document doc = Application.DocumentManager.MdiActiveDocument;
            //文档锁定
            using (DocumentLock l = doc.LockDocument())
            {
                //创建自定义菜单
                CustomizationSection csCUIx = CUITools.AddCui(doc, filepath, mygruop);
                //创建新的宏，添加右键命令
                MyTools.AddMacro1(csCUIx, "1.提取幢号", "^C^CCreateZH ", "ID_CreateZH", "自动提取幢号: CreateZH", "");
                // Each macro starts with ^C^C to cancel any running command, and its trailing
                // space acts as Enter; the ID given here is what the menu items below refer to.
                MyTools.AddMacro1(csCUIx, "提取单体轴线和外轮廓", "^C^CLocateAxis ", "ID_LocateAxis", "提取单体轴线: LocateAxis", "");
                MyTools.AddMacro1(csCUIx, "补充单体轴线和外轮廓", "^C^CAppendAxis ", "ID_AppendAxis", "提取单体外轮廓: AppendAxis", "");
                MyTools.AddMacro1(csCUIx, "地下室插入方式", "^C^CLocate ", "ID_Locate", "地下室插入方式: Locate", "");
                MyTools.AddMacro1(csCUIx, "刷新单体轴线信息", "^C^CRefreshAxis ", "ID_RefreshAxis", "刷新单体轴线信息: RefreshAxis", "");
                MyTools.AddMacro1(csCUIx, "2.幢号关联建筑", "^C^CCreateBuilding ", "ID_CreateBuilding", "自动关联幢号和建筑:  CreateBuilding", "");
                MyTools.AddMacro1(csCUIx, "3.提取控制线", "^C^CCreateKZX ", "ID_CreateKZX", "自动提取控制线:   CreateKZX", "");
                MyTools.AddMacro1(csCUIx, "4.提取总图坐标", "^C^CCreateDH ", "ID_CreateDH", "自动提取定位点:  CreateDH", "");
                MyTools.AddMacro1(csCUIx, "5.提取间距", "^C^CCreateDIM ", "ID_CreateDIM", "自动提取间距:   CreateDIM", "");
                MyTools.AddMacro1(csCUIx, "显示规划测量列表", "^C^CShowZHAll ", "ID_ShowZHAll", "幢号列表:   ShowZHAll", "");
                MyTools.AddMacro1(csCUIx, "插点号", "^C^CDH ", "ID_DH", "打点:  DH", "");
                MyTools.AddMacro1(csCUIx, "补点号", "^C^CBDH ", "ID_BDH", "补点:  BDH", "");
                MyTools.AddMacro1(csCUIx, "按幢重排点号", "^C^CSortDH ", "ID_SortDH", "按幢重排点号", "");
                MyTools.AddMacro1(csCUIx, "刷新标注", "^C^CRefreshDIM ", "ID_RefreshDIM", "刷新标注:   RefreshDIM", "");
                MyTools.AddMacro1(csCUIx, "插入边长标注", "^C^CBBC ", "ID_DimLengthOfSide", "插入边长标注:  BBC", "");
                MyTools.AddMacro1(csCUIx, "插入坐标和图廓", "^C^CWriteCoord ", "ID_WriteCoord", "插入坐标和图廓:  WriteCoord", "");
                MyTools.AddMacro1(csCUIx, "选中无属性实体", "^C^CSelectNoAtt ", "ID_SelectNoAtt", "选中无属性实体", "");
                MyTools.AddMacro1(csCUIx, "插入线说明文字", "^C^CWriteBZ ", "ID_WriteBZ", "插入线说明文字", "");
                MyTools.AddMacro1(csCUIx, "插入坐标展点", "^C^CDrawPoint ", "ID_DrawPoint", "插入坐标展点", "");
                MyTools.AddMacro1(csCUIx, "调整文字尺寸", "^C^CSetPrintScale ", "ID_SetPrintScale", "调整文字尺寸", "");
                MyTools.AddMacro1(csCUIx, "输出比对结果表", "^C^CExportDoc ", "ID_ExportDoc", "输出比对结果表:  ExportDoc", "");
                MyTools.AddMacro1(csCUIx, "更新目标DWG", "^C^CExportMap ", "ID_ExportMap", "更新目标DWG:  ExportMap", "");
                MyTools.AddMacro1(csCUIx, "打开插件安装目录", "^C^CBundleFolder ", "ID_BundleFolder", "打开插件安装目录:  BundleFolder", "");
                MyTools.AddMacro1(csCUIx, "规测实体全选中", "^C^CSelectAll ", "ID_SelectAll", "全选规测实体:  SelectAll", "");
                MyTools.AddMacro1(csCUIx, "关于注册", "^C^CCheckReg ", "ID_CheckReg", "检测是否注册:  CheckReg", "");

                //创建菜单
                System.Collections.Specialized.StringCollection keywords = new System.Collections.Specialized.StringCollection();
                keywords.Add("规划测量");
                // The pop menu gets a keyword alias and its own ID; items are added only when it
                // was created.
                PopMenu aimenu = CUITools.AddPopMenu(csCUIx.MenuGroup, "规划测量", keywords, "ID_GHCL");
                if (aimenu != null)
                {
                    // Each item names a macro by element ID, so every ID used here must match one
                    // registered above.
                    MyTools.AddMenuItem1(aimenu, -1, "显示规划测量侧栏", "ID_ShowZHAll");
                    CUITools.AddSeparator(aimenu, -1);
                    MyTools.AddMenuItem1(aimenu, -1, "1.提取幢号", "ID_CreateZH");
                    MyTools.AddMenuItem1(aimenu, -1, "2.幢号关联建筑", "ID_CreateBuilding");
                    //添加子菜单
                    PopMenu aimenuI = CUITools.AddSubMenu(aimenu, -1, "3.插入单体图", "ID_MyModify");
                    MyTools.AddMenuItem1(aimenuI, -1, "插入单体构面线（闭合）", "ID_LocateAxis");
                    MyTools.AddMenuItem1(aimenuI, -1, "插入单体补充线", "ID_AppendAxis");
                    MyTools.AddMenuItem1(aimenuI, -1, "以参照线校正（地下室等）", "ID_Locate");

                    MyTools.AddMenuItem1(aimenu, -1, "4.提取规划控制线", "ID_CreateKZX");
                    MyTools.AddMenuItem1(aimenu, -1, "5.提取间距标注", "ID_CreateDIM");
                    MyTools.AddMenuItem1(aimenu, -1, "6.提取总图坐标点", "ID_CreateDH");

                    CUITools.AddSeparator(aimenu, -1);
                    MyTools.AddMenuItem1(aimenu, -1, "选中规测实体", "ID_SelectAll");
                    MyTools.AddMenuItem1(aimenu, -1, "增量转入成果DWG", "ID_ExportMap");

                    CUITools.AddSeparator(aimenu, -1);
                    MyTools.AddMenuItem1(aimenu, -1, "插入点号", "ID_DH");
                    MyTools.AddMenuItem1(aimenu, -1, "按幢重排点号", "ID_SortDH");
                    MyTools.AddMenuItem1(aimenu, -1, "插入坐标列表和图廓", "ID_WriteCoord");
                    MyTools.AddMenuItem1(aimenu, -1, "插入线实体文字说明", "ID_WriteBZ");
                    MyTools.AddMenuItem1(aimenu, -1, "插入单体边长标注", "ID_DimLengthOfSide");
                    MyTools.AddMenuItem1(aimenu, -1, "插、取坐标点", "ID_DrawPoint");
                    CUITools.AddSeparator(aimenu, -1);
                    MyTools.AddMenuItem1(aimenu, -1, "刷新标注", "ID_RefreshDIM");
                    MyTools.AddMenuItem1(aimenu, -1, "选中无属性实体", "ID_SelectNoAtt");
                    MyTools.AddMenuItem1(aimenu, -1, "调整文字尺寸", "ID_SetPrintScale");
                    CUITools.AddSeparator(aimenu, -1);
                    MyTools.AddMenuItem1(aimenu, -1, "输出比对结果表DOC", "ID_ExportDoc");
                    CUITools.AddSeparator(aimenu, -1);
                    MyTools.AddMenuItem1(aimenu, -1, "打开插件安装目录位置", "ID_BundleFolder");
                    MyTools.AddMenuItem1(aimenu, -1, "关于注册", "ID_CheckReg");

                }
                //保存cui
                csCUIx.SaveAs(filepath);
                // Reports where the generated menu file was written.
                doc.Editor.WriteMessage("\n已保存菜单文件： " + filepath);
            }
        }
        [CommandMethod("BundleFolder", CommandFlags.Redraw)]
        public void BundleFolder()//打开插件安装目录位置
        {
            string aimfolder= @"C:\ProgramData\Autodesk\ApplicationPlugins\ghcl.bundle\Contents";
            // Opens the plugin's bundle folder in Explorer and also copies the folder path to the
            // clipboard.
            System.Diagnostics.Process.Start("Explorer.exe", aimfolder);
            System.Windows.Forms.Clipboard.SetText(aimfolder);
        }
        [CommandMethod("AddContextMenuSetZH", CommandFlags.Redraw)]
        public void AddContextMenuSetZH()//自定义右键菜单
        {
            // Registration is skipped when bDefMenuAdded is already set.
            if (bDefMenuAdded)
                return;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.PreTranslateMessage += new PreTranslateMessageEventHandler(Application_PreTranslateMessage);
            Autodesk.AutoCAD.Windows.ContextMenuExtension cme = new Autodesk.AutoCAD.Windows.ContextMenuExtension();
            cme.Title = "规划测量";

            Autodesk.AutoCAD.Windows.MenuItem mi;
            // Default context menu, shown without a selection, with the two cursor-based
            // building-number actions.
            mi = new Autodesk.AutoCAD.Windows.MenuItem("鼠标处文字添加幢号属性");
            // Every item shares ghcl_Click, so these labels must equal the strings it compares.
            mi.Click += new EventHandler(ghcl_Click);
            cme.MenuItems.Add(mi);
            mi = new Autodesk.AutoCAD.Windows.MenuItem("取消鼠标处幢号属性");
            mi.Click += new EventHandler(ghcl_Click);
            cme.MenuItems.Add(mi);
            Autodesk.AutoCAD.ApplicationServices.Application.AddDefaultContextMenuExtension(cme);
            // This menu is attached only to DBText objects and acts on the selected text.
            cme = new Autodesk.AutoCAD.Windows.ContextMenuExtension();
            cme.Title = "规划测量幢号";
            mi = new Autodesk.AutoCAD.Windows.MenuItem("添加幢号属性");
            mi.Click += new EventHandler(ghcl_Click);
            cme.MenuItems.Add(mi);
            mi = new Autodesk.AutoCAD.Windows.MenuItem("取消幢号属性");
            mi.Click += new EventHandler(ghcl_Click);
            cme.MenuItems.Add(mi);
            Autodesk.AutoCAD.ApplicationServices.Application.AddObjectContextMenuExtension(Autodesk.AutoCAD.Runtime.RXClass.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.DBText)), cme);

            // This menu is attached to every Entity and removes any plugin tag from the selection.
            cme = new Autodesk.AutoCAD.Windows.ContextMenuExtension();
            cme.Title = "规划测量";
            mi = new Autodesk.AutoCAD.Windows.MenuItem("取消规划测量属性");
            mi.Click += new EventHandler(ghcl_Click);
            cme.MenuItems.Add(mi);
            Autodesk.AutoCAD.ApplicationServices.Application.AddObjectContextMenuExtension(Autodesk.AutoCAD.Runtime.RXClass.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Entity)), cme);
        }

        /// <summary>
        /// Dispatches on the clicked item's text under a lock on the active document; text it does
        /// not list does nothing.
        /// </summary>
        void ghcl_Click(object sender, System.EventArgs e)
        {
            Autodesk.AutoCAD.Windows.MenuItem mi = sender as Autodesk.AutoCAD.Windows.MenuItem;
            using (DocumentLock l = Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                if (mi.Text == "鼠标处文字添加幢号属性")
                {
                    this.AddZHAtCursor();
                }
                else if (mi.Text == "取消鼠标处幢号属性")
                {
                    this.RemoveZHAtCursor();
                }
                else if (mi.Text == "添加幢号属性")
                {
                    this.pickZH();
                }
                else if (mi.Text == "取消幢号属性")
                {
                    this.UZH();
                }
                else if (mi.Text == "取消规划测量属性")
                {
                    this.UGHCL();
                }
            }
        }


        void Application_PreTranslateMessage(object sender, PreTranslateMessageEventArgs e)
        {
            int text = e.Message.message;
        }

        /// <summary>
        /// 锁定点
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void ed_PointMonitor(object sender, PointMonitorEventArgs e)//监测定点
        {
            // Point-monitor handler: the computed cursor point is kept in the static rpt, which
            // the at-cursor actions read when a menu item is clicked.
            Autodesk.AutoCAD.ApplicationServices.Document doc = ((Editor)sender).Document;
            rpt = e.Context.ComputedPoint;
            e.Context.GetPickedEntities();
        }

        /// <summary>
        /// 从鼠标点击处提取幢号相关实体，保存为ZH变量
        /// </summary>
        public void AddZHAtCursor()
        {
            bool issetzh = false;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            //文档锁定
            using (DocumentLock l = doc.LockDocument())
            {
                int cvport = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
                // Only the first text whose extents contain the stored point is used; with none,
                // nothing changes and the grid is not refreshed.
                List<DBText> dbts = GetTextsAtPoint(rpt);

                if(dbts.Count>0)
                {
                    Transaction incTrans = db.TransactionManager.StartTransaction();
                    DBText dbt = dbts[0];
                    GHCLENT zh = new GHCLENT(dbt.ObjectId);
                    zh.readEntity();
                    zh.setType(GHCLENT.type_zh);
                    zh.zh = dbt.TextString;
                    // The new entry is ordered after the highest existing order; for example,
                    // orders 1 to 5 give 6.
                    zh.order = ZHTreeView.zhs.Max(x => x.order)+1;
                    zh.writeTag();

                    // The text joins the shared building-number group and also a group named by
                    // its own handle.
                    addToGroup(db, ZHTreeView.groupNameZH, zh.objId);
                    addToGroup(db, zh.objId.Handle.ToString(), zh.objId);
                    ed.WriteMessage("\n添加鼠标处幢号：" + zh.text + "\n");
                    issetzh = true;
                    incTrans.Commit();
                }
            }
            // The grid is refreshed after the lock is released.
            if (issetzh)
            {
                this.showZH();
            }
        }
        /// <summary>
        /// 从鼠标点击处提取幢号相关实体，解除保存的幢号
        /// </summary>
        public void RemoveZHAtCursor()
        {
            bool issetzh = false;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            //文档锁定
            using (DocumentLock l = doc.LockDocument())
            {
                int cvport = Convert.ToInt32(Application.GetSystemVariable("CVPORT"));
                List<DBText> dbts = GetTextsAtPoint(rpt);

                if (dbts.Count > 0)
                {
                    Transaction incTrans = db.TransactionManager.StartTransaction();
                    DBText dbt = dbts[0];
                    GHCLENT zh = new GHCLENT(dbt.ObjectId);
                    zh.readEntity();
                    zh.setType(GHCLENT.type_zh);
                    // Clears the tag and takes the text out of the same two groups AddZHAtCursor
                    // put it in.
                    zh.clearTag();

                    removeFromGroup(db, ZHTreeView.groupNameZH, zh.objId);
                    removeFromGroup(db, zh.objId.Handle.ToString(), zh.objId);

                    ed.WriteMessage("\n取消鼠标处幢号：" + zh.text + "\n");
                    issetzh = true;
                    incTrans.Commit();
                }
            }
            if (issetzh)
            {
                this.showZH();
            }
        }

        /// <summary>
        /// 取消幢号属性
        /// </summary>
        [CommandMethod("UZH", CommandFlags.UsePickSet)]
        public void UZH()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument; //当前图形文件
            Database db = doc.Database;//当前图形数据库
            Editor ed = doc.Editor;//当前图形编辑器
            // Opens the building-number grid first if it is not shown.
            if (gridZH == null || !gridZH.Visible)
            {
                showZH();
            }
            //文档锁定
            using (DocumentLock l = doc.LockDocument())
            {
                //启动数据库事务
                Transaction incTrans = db.TransactionManager.StartTransaction();
                try
                {
                    PromptSelectionResult selRes = ed.SelectImplied();//获取当前选择集
                    if (selRes.Status == PromptStatus.OK)//如果选择成功
                    {
                        List<ObjectId> lstId = selRes.Value.GetObjectIds().ToList();//建立实体id列表
                        if (lstId.Count > 0)//取消幢号属性
                        {
                            // When more than one object is selected, confirmation is required;
                            // cancelling aborts the transaction and leaves all tags as they were.
                            if (lstId.Count > 1)//超过一条，再次确认
                            {
                                FormYesNo aim = new FormYesNo() { labelInfo = { Text = ("取消选中的" + lstId.Count.ToString() + "个幢号属性，请确认？") } };
                                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(aim);
                                if (!aim.ok)//取消操作
                                {
                                    Tools.WriteMessageWithReturn(ed, "操作取消");
                                    incTrans.Abort();
                                    return;
                                }
                            }
                            //循环开始
                            int count = 0;
                            ed.WriteMessage("\n");
                            foreach (ObjectId item in lstId)
                            {
                                Entity ent = item.GetObject(OpenMode.ForRead) as Entity;
                                if (ent.GetType() == typeof(DBText))//幢号属性
                                {
                                    DBText dbt = (DBText)ent;
                                    GHCLENT zh = new GHCLENT(dbt.ObjectId);

                                    zh.readTag();//读取门牌
                                    // Only texts tagged as building numbers are cleared and
                                    // counted, but every selected text is removed from the two
                                    // groups.
                                    if (zh.isZH())//读取道路和城市绿地
                                    {
                                        zh.clearTag();
                                        count++;
                                    }

                                    removeFromGroup(db, ZHTreeView.groupNameZH, zh.objId);
                                    removeFromGroup(db, zh.objId.Handle.ToString(), zh.objId);

                                    ed.WriteMessage("取消选中的幢号:" + zh.text + "\n");
                                }
                                else
                                {
                                    // Entities that are not DBText are skipped, and a message says
                                    // so.
                                    ed.WriteMessage("跳过非幢号文字实体\n");
                                }
                            }
                            ed.WriteMessage("取消" + count.ToString() + "个幢号文字\n");
                        }
                    }
                    else
                    {
                        ed.WriteMessage("当前没有选中，请先选中幢号文字\n");
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    Application.ShowAlertDialog("错误：" + ex.ToString());
                }
                // Commit runs even after a caught AutoCAD exception, keeping the changes made
                // before it.
                incTrans.Commit();//关闭事务
            }
            // Refreshes the grid so it reflects the cleared tags.
            showZH();
        }

        /// <summary>
        /// 取消规划测量属性
        /// </summary>
        [CommandMethod("UGHCL", CommandFlags.UsePickSet)]
        public void UGHCL()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument; //当前图形文件
            Database db = doc.Database;//当前图形数据库
            Editor ed = doc.Editor;//当前图形编辑器
            if (gridZH == null || !gridZH.Visible)
            {
                showZH();
            }
            //文档锁定
            using (DocumentLock l = doc.LockDocument())
            {
                //启动数据库事务
                Transaction incTrans = db.TransactionManager.StartTransaction();
                try
                {
                    PromptSelectionResult selRes = ed.SelectImplied();//获取当前选择集

                    if (selRes.Status == PromptStatus.OK)//如果选择成功
                    {
                        List<ObjectId> lstId = selRes.Value.GetObjectIds().ToList();//建立实体id列表
                        if (lstId.Count > 0)//循环开始
                        {
                            int count = 0;
                            foreach (ObjectId item in lstId)
                            {
                                Entity ent = item.GetObject(OpenMode.ForRead) as Entity;
                                GHCLENT zh = new GHCLENT(ent.ObjectId);

                                zh.readTag();//读取门牌
                                // Any entity with a plugin type is untagged and taken out of the
                                // building-number group, its handle group and the groups derived
                                // from its zh, dim1 and dim2 values; entities with no type are
                                // left alone and not counted.
                                if (!Tools.IsNullOrWhiteSpace(zh.type))
                                {
                                    zh.clearTag();
                                    count++;
                                    removeFromGroup(db, ZHTreeView.groupNameZH, zh.objId);
                                    removeFromGroup(db, zh.objId.Handle.ToString(), zh.objId);
                                    removeFromGroup(db, ZHTreeView.getGroupNameFromZHList(zh.zh), zh.objId);
                                    removeFromGroup(db, ZHTreeView.getGroupNameFromZHList(zh.dim1), zh.objId);
                                    removeFromGroup(db, ZHTreeView.getGroupNameFromZHList(zh.dim2), zh.objId);
                                    ed.WriteMessage("\n取消选中的规划测量属性:" + zh.type + "\n");
                                }
                            }
                            ed.WriteMessage("取消" + count.ToString() + "个规划测量属性\n");
                        }
                    }
                    else
                    {
                        ed.WriteMessage("当前没有选中，请先选中实体\n");
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    Application.ShowAlertDialog("错误：" + ex.ToString());
                }
                incTrans.Commit();//关闭事务
            }
            showZH();//单独处理
        }

        /// <summary>
        /// Returns the model-space texts whose geometric extents strictly contain pt in X and Y. Z
        /// is ignored and a point on an edge is excluded; for example, extents (0,0)-(10,3) include
        /// (5,1) but not (10,1). Order follows model-space enumeration, and an empty list means no
        /// hit.
        /// </summary>
        public static List<DBText> GetTextsAtPoint(Point3d pt)//查找范围包含该点的文字
        {
            List<DBText> acDBTexts = new List<DBText>();
            Document doc = Application.DocumentManager.MdiActiveDocument; //当前图形文件
            Database acCurDb = doc.Database;//当前图形数据库
            Editor ed = doc.Editor;//当前图形编辑器
            using (DocumentLock l = doc.LockDocument())
            {
                // Opens its own transaction under its own document lock and commits it before
                // returning the texts.
                Transaction acTrans = acCurDb.TransactionManager.StartTransaction();//启动事务
                List<DBText> blist = acCurDb.GetEntsInModelSpace<DBText>();
                if (blist != null)
                {
                    foreach (DBText acpl in blist)
                    {
                        if(pt.X>acpl.GeometricExtents.MinPoint.X)
                        {
                            if (pt.X < acpl.GeometricExtents.MaxPoint.X)
                            {
                                if (pt.Y < acpl.GeometricExtents.MaxPoint.Y)
                                {
                                    if (pt.Y > acpl.GeometricExtents.MinPoint.Y)
                                    {
                                        acDBTexts.Add(acpl);//把区域内的文字存入列表
                                    }
                                }
                            }
                        }
                    }
                }
                acTrans.Commit();
            }
            return acDBTexts;
        }

        /// <summary>
        /// Finds entities that cross a tiny fence around point and returns those of the requested
        /// types. type is one code or several joined by '+': L lines, PL polylines, P points, B
        /// block references, A arcs, C circles, T texts, ALL every one of these. For example, "l+t"
        /// returns lines, then texts. Unknown codes add nothing, and a repeated code adds its
        /// entities twice.
        /// </summary>
        public static List<Entity> GetEntitiesAtPoint(Point3d point, string type = "L", double tol = 0.001)//在鼠标处按tol容差查找实体，type可以为多种类型
        {
            List<Entity> enlines = new List<Entity>();//用于存储线
            List<Entity> enpolylines = new List<Entity>();//用于存储多段线
            List<Entity> enpoint = new List<Entity>();//用于存储点
            List<Entity> enblockref = new List<Entity>();//用于存储块
            List<Entity> enArc = new List<Entity>();//用于存储弧
            List<Entity> enCircle = new List<Entity>();//用于存储圈
            List<Entity> enall = new List<Entity>();//用于存储全部实体
            List<Entity> enreturn = new List<Entity>();//用于存储返回实体
            List<Entity> ldbText = new List<Entity>();//用于存储文字

            Document doc = Application.DocumentManager.MdiActiveDocument; //当前图形文件
            Database acCurDb = doc.Database;//当前图形数据库
            Editor ed = doc.Editor;//当前图形编辑器
            using (DocumentLock l = doc.LockDocument())
            {
                Transaction acTrans = acCurDb.TransactionManager.StartTransaction();//启动事务
                try
                {

                    // The fence runs round a square of half-width tol and ends slightly past its
                    // first corner, at 1.1 times tol, so the path closes on itself. With tol 0.001
                    // at (10,10) it goes (9.999,9.999), (9.999,10.001), (10.001,10.001),
                    // (10.001,9.999), (9.9989,9.9989); only entities crossing this path are found.
                    Point3d ptq = new Point3d(point.X - tol, point.Y - tol, 0);//大致范围
                    Point3d ptw = new Point3d(point.X - tol, point.Y + tol, 0);//大致范围
                    Point3d pte = new Point3d(point.X + tol, point.Y + tol, 0);//大致范围
                    Point3d ptr = new Point3d(point.X + tol, point.Y - tol, 0);//大致范围
                    Point3d pts = new Point3d(point.X - tol * 1.1, point.Y - tol * 1.1, 0);//大致范围
                    Point3dCollection pt3ds = new Point3dCollection();
                    pt3ds.Add(ptq);
                    pt3ds.Add(ptw);
                    pt3ds.Add(pte);
                    pt3ds.Add(ptr);
                    pt3ds.Add(pts);

                    // Upper-casing lets lower-case codes match the case labels.
                    type = type.ToUpper();//全大写，防止误判

                    PromptSelectionResult selRes = ed.SelectFence(pt3ds);//在周围抓取点
                    if (selRes.Status == PromptStatus.OK)
                    {
                        foreach (ObjectId acObjId in selRes.Value.GetObjectIds())
                        {
                            Entity acObj = acObjId.GetObject(OpenMode.ForRead) as Entity;//将实体读出
                            #region 各种实体列出
                            // Uses exact type tests: each matching entity goes into one typed list
                            // and into the ALL list, and other types are ignored.
                            if (acObj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Line)) { enlines.Add(acObj); enall.Add(acObj); }//线
                            if (acObj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Polyline)) { enpolylines.Add(acObj); enall.Add(acObj); }//线
                            if (acObj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.DBPoint)) { enpoint.Add(acObj); enall.Add(acObj); }//点
                            if (acObj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.BlockReference)) { enblockref.Add(acObj); enall.Add(acObj); }//块
                            if (acObj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Arc)) { enArc.Add(acObj); enall.Add(acObj); }//弧线
                            if (acObj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.Circle)) { enCircle.Add(acObj); enall.Add(acObj); }//圈圈
                            if (acObj.GetType() == typeof(Autodesk.AutoCAD.DatabaseServices.DBText)) { ldbText.Add(acObj); enall.Add(acObj); }//文字
                            #endregion
                        }
                        List<string> lists = new List<string>();
                        if (type.Contains("+"))
                        {
                            lists = type.Split('+').ToList();//解析复合命令，这招好
                        }
                        else
                        {
                            lists.Add(type);
                        }
                        foreach (string item in lists)//列出需要的选择集
                        {
                            switch (item)
                            {
                                case "L":
                                    if (enlines.Count > 0)
                                    {
                                        enreturn.AddRange(enlines.ToArray());
                                    }
                                    break;
                                case "PL":
                                    if (enpolylines.Count > 0)
                                    {
                                        enreturn.AddRange(enpolylines.ToArray());
                                    }
                                    break;
                                case "P":
                                    if (enpoint.Count > 0)
                                    {
                                        enreturn.AddRange(enpoint.ToArray());
                                    }
                                    break;
                                case "B":
                                    if (enblockref.Count > 0)
                                    {
                                        enreturn.AddRange(enblockref.ToArray());
                                    }
                                    break;
                                case "A":
                                    if (enArc.Count > 0)
                                    {
                                        enreturn.AddRange(enArc.ToArray());
                                    }
                                    break;
                                case "C":
                                    if (enCircle.Count > 0)
                                    {
                                        enreturn.AddRange(enCircle.ToArray());
                                    }
                                    break;
                                case "T":
                                    if (ldbText.Count > 0)
                                    {
                                        enreturn.AddRange(ldbText.ToArray());
                                    }
                                    break;
                                case "ALL":
                                    if (enall.Count > 0)
                                    {
                                        enreturn.AddRange(enall.ToArray());
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // A failed selection returns null rather than an empty list, so callers
                        // must check for null.
                        enreturn = null;//无返回值
                    }
                    acTrans.Commit();//关闭事务
                }
                catch (System.Exception)
                {
                    // On any exception the transaction is aborted, and the list built so far is
                    // still returned.
                    acTrans.Abort();//关闭事务
                }
                return enreturn;
            }

        }
    }

}
