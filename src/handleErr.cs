/*
 * Reads a defect list from Sheet1 of an Excel workbook and turns it into an AutoCAD table. It also
 * labels the drawing entities whose handles the sheet names, then wires up a selection handler
 * that jumps from a table cell back to its entity. ExcelToCadTable collects column A labels and
 * the handle and comment text from column C. It closes Excel and then, in one transaction,
 * resolves each handle, places yellow labels at entity centres, adds the table and labels to model
 * space, and registers ObjectSelectEvent. Later, picking a single handle cell in that table on the
 * same layer zooms to the entity and highlights it. The previously highlighted entity is
 * unhighlighted; it is kept in static state shared across instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Windows;
using DotNetARX;
using NetOffice.ExcelApi;

using ExcelApp = NetOffice.ExcelApi.Application;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Internal;

namespace garsarex
{
    public class handleErr
    {
        /// <summary>
        /// Command EtoCAD: one pass from file prompt to committed table; nothing is written to the
        /// drawing unless the whole transaction succeeds.
        /// </summary>
        [CommandMethod("EtoCAD")]
        public void ExcelToCadTable()
        {
            // Declared outside the try so the outer catch can still quit the Excel process if
            // anything fails after it starts.
            ExcelApp excelApp = null;
            try
            {
                Document doc = AcApp.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                excelApp = new ExcelApp();

                // Suppresses Excel's own dialogs so opening or closing the workbook cannot block
                // the command waiting for input.
                excelApp.DisplayAlerts = false;
                excelApp.Visible = true;

                PromptOpenFileOptions openOpts = new PromptOpenFileOptions("请选择Excel文件");
                openOpts.DialogCaption = "选择Excel文件";
                openOpts.Filter = "Excel工作簿(*.xls,*.xlsx)|*.xls*|所有文件(*.*)|*.*";
                openOpts.FilterIndex = 0;

                // On cancel, Excel is already running, so it must be quit and disposed here before
                // returning or the process would stay alive.
                PromptFileNameResult open = ed.GetFileNameForOpen(openOpts);
                if (open.Status != PromptStatus.OK)
                {
                    excelApp.Quit();
                    excelApp.Dispose();
                    return;
                }

                string excelFile = open.StringResult;
                object missing = Missing.Value;

                Workbook wb = excelApp.Workbooks.Open(excelFile, 0, OpenMode.ForRead, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing, missing);
                excelApp.Visible = false;
                // The worksheet is looked up by the literal name Sheet1; a workbook without it
                // throws and lands in the outer catch.
                NetOffice.ExcelApi.Worksheet sheet = (NetOffice.ExcelApi.Worksheet)wb.Worksheets["Sheet1"];
                // Scale factor from the drawing's extents diagonal, clamped to 50..10000, so all
                // sizes below stay proportional to the drawing. Example: extents 3000 by 4000 give
                // diagonal 5000 and beishu 0.06; a diagonal of 20 is raised to 50, giving 6.
                double dist = db.Extmax.X - db.Extmin.X;
                double dist1 = db.Extmax.Y - db.Extmin.Y;
                double dist2 = Math.Sqrt(dist * dist + dist1 * dist1);
                dist2 = dist2 < 50 ? 50 : dist2;
                dist2 = dist2 > 10000 ? 10000 : dist2;
                double beishu = 300.0 / dist2;

                List<String> sList = new List<string>();
                List<DBText> dbList = new List<DBText>();
                List<DBText> cmtList = new List<DBText>();

                String sValue, sValue2;//定义变量存储从excel中读取的单元格内容

                // Data starts at row 2 (row 1 is the sheet's header) and stops at the first row
                // whose column A is null or blank, so rows after a gap are ignored.
                for (int i = 2; sheet.Cells[i, 1].Value != null && sheet.Cells[i, 1].Value.ToString().Trim() != ""; i++)
                {
                    DBText dbtxt = new DBText();
                    DBText cmttxt = new DBText();
                    sValue = sheet.Cells[i, 1].Value.ToString();
                    // Convert.ToString turns an empty cell into an empty string, so MidStr below
                    // never receives null.
                    cmttxt.TextString = Convert.ToString(sheet.Cells[i, 3].Value);
                    sValue2 = cmttxt.TextString;
                    // The handle is the text between the marker and the next comma; when no comma
                    // follows, the closing full-width parenthesis is tried as the end instead. If
                    // neither matches, the handle text stays empty and later resolves to
                    // ObjectId.Null.
                    sValue2 = MidStr(sValue2, "句柄：", ",");
                    if (string.IsNullOrEmpty(sValue2))
                    {
                        sValue2 = MidStr(cmttxt.TextString, "句柄：", "）");
                    }
                    // dbtxt carries only the handle string for now; its position and style are set
                    // later, once the handle is known to resolve.
                    dbtxt.TextString = sValue2;
                    sList.Add(sValue);
                    dbList.Add(dbtxt);
                    cmtList.Add(cmttxt);
                }
                // Excel is closed before the AutoCAD transaction starts; setting excelApp to null
                // stops the outer catch from quitting it a second time.
                wb.DisposeChildInstances();
                wb.Close();
                excelApp.Quit();
                excelApp.Dispose();
                excelApp = null;

                //以下是AutoCAD开始插入表格
                using (Transaction myTran = db.TransactionManager.StartTransaction())
                {
                    // Only AutoCAD runtime exceptions are caught here and abort the transaction;
                    // any other exception propagates to the outer catch, and the using block
                    // disposes the uncommitted transaction.
                    try //加入异常处理功能
                    {
                        double[] pt1 = new double[3];
                        double cmtX, cmtY, cmtZ;
                        // The two DBPoints only hold the extents corners for the midpoint
                        // calculation; they are never added to the database.
                        DBPoint pt1DB = new DBPoint();
                        DBPoint pt2DB = new DBPoint();
                        ObjectId originIds;
                        Entity entOrigin = null;


                        // The selection handler calls AddLayer with the same name to recognise
                        // this table, so both names must stay identical.
                        ObjectId layer = LayerTools.AddLayer(db, "缺陷反馈");
                        ObjectId textStyle = TextStyleTools.AddTextStyle(db, "华文细黑", "STXIHEI.TTF");
                        // Table origin is 10 units right of the drawing's maximum X at its maximum
                        // Y. Each coordinate is capped at 55000000, and a negative value is
                        // replaced by 80000.
                        double locationX = db.Extmax.X + 10;
                        double locationY = db.Extmax.Y;
                        locationX = locationX > 55000000 ? 55000000 : locationX;
                        locationX = locationX < 0 ? 80000 : locationX;
                        locationY = locationY > 55000000 ? 55000000 : locationY;
                        locationY = locationY < 0 ? 80000 : locationY;

                        Point3d location = new Point3d(locationX, locationY, 0);

                        Table tb = new Table();
                        tb.Position = location;
                        // Two extra rows: row 0 holds the title and row 1 the column headers, so
                        // data row m goes into table row m + 2.
                        tb.SetSize(dbList.Count + 2, 3);
                        tb.SetRowHeight(1 * beishu);
                        tb.Columns[2].Alignment = CellAlignment.MiddleLeft;
                        tb.Rows[1].Alignment = CellAlignment.MiddleCenter;
                        tb.Cells[0, 0].TextString = "缺陷反馈表";
                        tb.Cells[1, 0].TextString = "序号";
                        tb.Cells[1, 1].TextString = "句柄号";
                        tb.Cells[1, 2].TextString = "缺陷类型";
                        // Column widths scale with beishu; with beishu 0.06 they become 1.8, 3.36
                        // and 31.2 units.
                        tb.Columns[0].Width = 30 * beishu;
                        tb.Columns[1].Width = 56 * beishu;
                        tb.Columns[2].Width = 520 * beishu;
                        // Counts rows whose handle does not resolve to an object in the current
                        // drawing.
                        int delnumber = 0;
                        for (int m = 0; m < sList.Count; m++)
                        {
                            originIds = HandleToObjectId(dbList[m].TextString);
                            if (!originIds.IsNull)
                            {
                                entOrigin = (Entity)originIds.GetObject(OpenMode.ForRead);
                                pt1DB.Position = entOrigin.GeometricExtents.MinPoint;
                                pt2DB.Position = entOrigin.GeometricExtents.MaxPoint;
                                // The label point is the midpoint of the entity's bounding box,
                                // halved before adding; for extents from (10,20) to (30,60) it is
                                // (20,40).
                                cmtX = pt1DB.Position.X / 2 + pt2DB.Position.X / 2;
                                cmtY = pt1DB.Position.Y / 2 + pt2DB.Position.Y / 2;
                                cmtZ = 0.0;

                                dbList[m].Position = new Point3d(cmtX, cmtY, cmtZ);
                                dbList[m].LayerId = layer;
                                dbList[m].Height = 2 * beishu;//缺陷点文字的高度
                                dbList[m].TextStyleId = textStyle;//文字风格
                                dbList[m].ColorIndex = 2;//黄色

                                // The comment text sits 2.1 × beishu below the handle label, just
                                // over one text height of 2 × beishu, so the two lines do not
                                // overlap.
                                cmtList[m].Position = new Point3d(cmtX, cmtY - 2.1 * beishu, cmtZ);
                                cmtList[m].LayerId = layer;
                                cmtList[m].Height = 2 * beishu;
                                cmtList[m].TextStyleId = textStyle;
                                cmtList[m].ColorIndex = 2;

                                // The handle column is filled only for resolved handles, so rows
                                // with unknown handles show an empty handle cell. The selection
                                // handler later reads its handle from this column.
                                tb.Cells[m + 2, 1].TextString = dbList[m].TextString; //表格中的每列分别放入相应的标题及数据
                                tb.Cells[m + 2, 1].BackgroundColor = Color.FromColorIndex(ColorMethod.ByColor, 136);//蓝色
                            }
                            else
                            {
                                delnumber++;
                            }

                            // Sequence label and comment are written for every row, resolved or
                            // not, so the table keeps one row per sheet row.
                            tb.Cells[m + 2, 0].TextString = sList[m];

                            tb.Cells[m + 2, 2].TextString = cmtList[m].TextString;
                        }

                        if (delnumber > 0)
                        {
                            AcApp.ShowAlertDialog("错误：" + delnumber.ToString() + "个句柄没有对应实体,当前DWG文件与质检时不一致。");
                        }
                        //以下删除无效句柄
                        for (int i = 0; i < dbList.Count; i++)
                        {
                            // Second pass drops unresolved entries so only labels with real
                            // positions are added to model space. The i-- keeps the index on the
                            // element that shifted into the removed slot.
                            originIds = HandleToObjectId(dbList[i].TextString);
                            if (originIds.IsNull)
                            {
                                dbList.Remove(dbList[i]);
                                cmtList.Remove(cmtList[i]);
                                i--;
                            }
                        }

                        tb.LayerId = layer;
                        tb.Cells.TextStyleId = textStyle;

                        // The table and the surviving handle labels are appended to model space
                        // inside myTran, so they only persist through the Commit below.
                        db.AddToModelSpace(tb);
                        Entity[] DBArray = dbList.ToArray();
                        db.AddToModelSpace(DBArray);

                        // Removing before adding keeps a single handler registered even when the
                        // command is run several times.
                        ObjectSelectEvent oEvent = new ObjectSelectEvent();
                        oEvent.RemoveDocEvent();
                        oEvent.AddDocEvent();

                        myTran.Commit();
                    }



                    catch (Autodesk.AutoCAD.Runtime.Exception e)
                    {
                        myTran.Abort();
                        AcApp.ShowAlertDialog("数据库错误：" + e.ToString()); //弹出信息
                    }
                }
            }
            catch (System.Exception e)
            {
                // Reached for failures outside the inner AutoCAD catch, including Excel errors;
                // Excel is shut down only if it was not already closed above.
                if (excelApp != null) { excelApp.Quit(); excelApp.Dispose(); }
                AcApp.ShowAlertDialog("系统错误：" + e.ToString());
            }
        }




        /// <summary>
        /// handle转Entity
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>

        public ObjectId HandleToObjectId(object handle)
        {
            // Every failure path yields ObjectId.Null rather than throwing, so callers test IsNull
            // instead of catching.
            try
            {
                Document doc = AcApp.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                //将外部句柄转换到图形对象
                if (handle == null)
                {
                    return ObjectId.Null;
                }
                ObjectId id = ObjectId.Null;
                // A Handle is passed straight to GetObjectId without creating a new object and
                // without reading erased objects.
                if (handle is Autodesk.AutoCAD.DatabaseServices.Handle)
                    return db.GetObjectId(false, (Autodesk.AutoCAD.DatabaseServices.Handle)handle, 0);
                if (handle is string)//Handle值转换到Entity
                {
                    string shdl = handle.ToString().Trim();
                    if (shdl == "")
                    {
                        return ObjectId.Null;
                    }
                    if (shdl == "0")
                    {
                        return ObjectId.Null;

                    }
                    // Strings are parsed as hexadecimal, as AutoCAD handles are written; "1A3"
                    // becomes 419. Text that is not hex throws, and the catch returns Null.
                    long mhandleValue = Convert.ToInt64(shdl, 16);
                    if (mhandleValue == 0)
                    {
                        return ObjectId.Null;

                    }
                    return db.GetObjectId(false, new Handle(mhandleValue), 0);
                }
                // Integer inputs are taken as the numeric handle value directly, with no hex
                // parsing.
                if (handle is int || handle is long)//Handle值转换到Entity
                {
                    long mhandleValue = Convert.ToInt64(handle);
                    if (mhandleValue == 0)
                    {
                        return ObjectId.Null;

                    }
                    return db.GetObjectId(false, new Handle(mhandleValue), 0);
                }
                // Any other argument type is not recognised and yields Null.
                return ObjectId.Null;
            }
            catch
            {
                return Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
            }
        }
        /// <summary>
        /// 截取间字符串
        /// </summary>
        /// <param name="sourse">源字符串</param>
        /// <param name="startstr">开始</param>
        /// <param name="endstr">结束</param>
        /// <returns></returns>

        public static string MidStr(string sourse, string startstr, string endstr)
        {
            {
                // Lookbehind and lookahead keep the delimiters out of the result, and the lazy
                // match with Singleline stops at the first end delimiter, even across line breaks.
                // For "x句柄：2F1,y" with a comma as end, the result is "2F1".
                System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex("(?<=(" + startstr + "))[.\\s\\S]*?(?=(" + endstr + "))", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.Singleline);
                // Match.Value is an empty string when there is no match, which is what triggers
                // the fallback delimiter in ExcelToCadTable.
                return rg.Match(sourse).Value;
            }
        }
    }






    /// <summary>
    /// Links a click on a handle cell in the defect table to the drawing entity it names, through
    /// the document's implied-selection event.
    /// </summary>
    public class ObjectSelectEvent
    {
        //以下两个变量共同实现成句柄表一行选择命令中，自动定位画线功能
        private Editor ed = AcApp.DocumentManager.MdiActiveDocument.Editor;
        /// <summary>
        /// Static so the highlight left by one selection can be removed at the next, even when
        /// another instance is handling the event.
        /// </summary>
        private static Entity sEntity = null;
        /// <summary>
        /// Static so a fresh instance (as created in ExcelToCadTable) can unsubscribe the delegate
        /// an earlier instance registered.
        /// </summary>
        private static System.EventHandler jump = null;

        [CommandMethod("AddJump")]
        public void AddDocEvent()
        {
            //设置选择集改变事件处理器
            AcApp.DocumentManager.MdiActiveDocument.ImpliedSelectionChanged -= jump;
            // The new delegate is stored in jump as it is subscribed, so RemoveDocEvent and the
            // next AddDocEvent can remove exactly this one.
            AcApp.DocumentManager.MdiActiveDocument.ImpliedSelectionChanged += jump = new System.EventHandler(this.doc_ImpliedSelectionChanged);
        }

        [CommandMethod("DelJump")]
        public void RemoveDocEvent()
        {
            //取消选择集改变事件处理器
            AcApp.DocumentManager.MdiActiveDocument.ImpliedSelectionChanged -= jump;
        }

        /// <summary>
        /// Runs for every change of the pickfirst selection; it acts only when exactly one object,
        /// a table on the defect layer, has a single handle cell sub-selected.
        /// </summary>
        public void doc_ImpliedSelectionChanged(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Reads the current pickfirst set; an empty or failed selection simply ends the
                // handler.
                PromptSelectionResult result = ed.SelectImplied();
                if (result.Status != PromptStatus.OK)
                {
                    return;
                }
                ObjectId[] ids = result.Value.GetObjectIds();
                if (ids.Count() == 1)
                {
                    ObjectId id1 = ids[0];
                    Database tdb = AcApp.DocumentManager.MdiActiveDocument.Database;
                    using (Transaction myTran = tdb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The document is locked because the handler may write to the table
                            // (background colour) from an event rather than from a command.
                            DocumentLock hDocLock = AcApp.DocumentManager.MdiActiveDocument.LockDocument();
                            // To examine the sub-selection, the entity must first be opened with OpenMode.ForRead.
                            Table eTable = myTran.GetObject(id1, OpenMode.ForRead) as Table;
                            //判断是表格对象且有subselection,且有句柄反馈层
                            if (eTable != null && eTable.HasSubSelection)
                            {
                                // Gets the layer id by the same name ExcelToCadTable used, so only
                                // tables placed on that layer are treated as defect tables.
                                ObjectId hlayer = LayerTools.AddLayer(tdb, "缺陷反馈");
                                if (eTable.LayerId == hlayer)//这种情况下不会显示sf层，这样就一定是句柄反馈表
                                {
                                    CellRange range = eTable.SubSelection;
                                    if (range.IsSingleCell)//经过研究，这种情况下是表格判断为句柄表了
                                    {
                                        CellReference cellRef = range.First();
                                        // Column 1 is where ExcelToCadTable wrote the handle
                                        // strings; clicks in other columns are ignored.
                                        if (cellRef.Column == 1)//说明选择了一单元格，符合定位情况，
                                        {
                                            string handle = eTable.Cells[cellRef.Row, cellRef.Column].TextString;
                                            ObjectId id2 = HandleToObjectId(handle);
                                            if (!id2.IsNull)
                                            {
                                                try
                                                {
                                                    Entity ent = myTran.GetObject(id2, OpenMode.ForRead) as Entity;
                                                    // The zoom window is the entity's extents widened by
                                                    // 1 unit on each side, so the entity is not drawn
                                                    // against the view border.
                                                    Point3d MaxPt = new Point3d(ent.GeometricExtents.MaxPoint.X + 1, ent.GeometricExtents.MaxPoint.Y + 1, 0);
                                                    Point3d MinPt = new Point3d(ent.GeometricExtents.MinPoint.X - 1, ent.GeometricExtents.MinPoint.Y - 1, 0);
                                                    ViewTableTools.ZoomWindow(ed, MaxPt, MinPt);
                                                    ent.Highlight();
                                                    // The previously highlighted entity is reopened by
                                                    // its id in this transaction before being
                                                    // unhighlighted.
                                                    if (sEntity != null)
                                                    {
                                                        ((Entity)myTran.GetObject(sEntity.ObjectId, OpenMode.ForRead)).Unhighlight();
                                                    }
                                                    sEntity = ent;
                                                    // The table was opened for read; it must be upgraded
                                                    // to write before the cell background can change.
                                                    // Colour 250 marks cells already visited.
                                                    eTable.UpgradeOpen();
                                                    range.BackgroundColor = Color.FromColorIndex(ColorMethod.ByColor, 250);//浅灰色
                                                }

                                                catch
                                                {
                                                    // Any failure while opening, zooming or recolouring
                                                    // ends up here, so one alert covers all of them.
                                                    AcApp.ShowAlertDialog("句柄对应实体已经被删除。");
                                                }
                                            }
                                            else
                                            {
                                                AcApp.ShowAlertDialog("文档中已经没有句柄对应的实体。");
                                            }
                                            //以下几行关键是执行之后把选择集清空。从而下一次选择才能定位
                                            ObjectId[] idArray = new ObjectId[] { };
                                            // Clearing the pickfirst set means picking the same
                                            // cell again produces a new selection change and
                                            // repeats the jump.
                                            ed.SetImpliedSelection(idArray);
                                        }
                                    }
                                }
                            }
                            // Committing keeps the recoloured cell; the lock is released only
                            // after the commit.
                            myTran.Commit();
                            hDocLock.Dispose();
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            myTran.Abort();
                            AcApp.ShowAlertDialog("事件数据库错误：" + ex.ToString()); //弹出信息
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any non-AutoCAD exception unsubscribes the handler so it stops firing; AddJump
                // (or EtoCAD) registers it again.
                RemoveDocEvent();//如果出现部分卡顿情况，需要取消事件处理后，重新加载

                AcApp.ShowAlertDialog("事件系统错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// handle转Entity
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>

        public ObjectId HandleToObjectId(object handle)
        {
            // Same conversion as handleErr.HandleToObjectId: hex strings, integers or Handle
            // values map to an ObjectId, and anything unusable gives ObjectId.Null.
            try
            {
                Document doc = AcApp.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                //将外部句柄转换到图形对象
                if (handle == null)
                {
                    return ObjectId.Null;
                }
                ObjectId id = ObjectId.Null;
                if (handle is Autodesk.AutoCAD.DatabaseServices.Handle)
                    return db.GetObjectId(false, (Autodesk.AutoCAD.DatabaseServices.Handle)handle, 0);
                if (handle is string)//Handle值转换到Entity
                {
                    string shdl = handle.ToString().Trim();
                    if (shdl == "")
                    {
                        return ObjectId.Null;
                    }
                    if (shdl == "0")
                    {
                        return ObjectId.Null;

                    }
                    long mhandleValue = Convert.ToInt64(shdl, 16);
                    if (mhandleValue == 0)
                    {
                        return ObjectId.Null;

                    }
                    return db.GetObjectId(false, new Handle(mhandleValue), 0);
                }
                if (handle is int || handle is long)//Handle值转换到Entity
                {
                    long mhandleValue = Convert.ToInt64(handle);
                    if (mhandleValue == 0)
                    {
                        return ObjectId.Null;

                    }
                    return db.GetObjectId(false, new Handle(mhandleValue), 0);
                }
                return ObjectId.Null;
            }
            catch
            {
                return Autodesk.AutoCAD.DatabaseServices.ObjectId.Null;
            }
        }
    }
}
