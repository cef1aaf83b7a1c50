/*
 * Commands for a coordinate-table workflow. CalculateJC matches each detection row in the local
 * dataset to its nearest positioning point and stores the offsets. WriteCoordText reads those rows
 * back and lays out text tables to the right of the drawing extents, then adds a note and a frame
 * block, all scaled by one factor derived from the extents diagonal. When no rows qualify for the
 * first table, WriteCoordText can hand over to CalculateJC, after which the command must be run
 * again. Smaller commands set the dimension scale from an inserted frame, list an entity's XData,
 * and insert point-number labels one at a time or as a prefixed numbered series.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Data;
using System.Data.OleDb;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;

using DotNetARX;


namespace garsarex
{
    public partial class ghcl3
    {

        //写坐标表
        [CommandMethod("WriteCoord")]
        public static void WriteCoordText() { WriteCoordText(28); }
        /// <summary>
        /// totalrow is the number of points written down one column block before the layout moves
        /// right; the parameterless command entry passes 28.
        /// </summary>
        public static void WriteCoordText(int totalrow=28)
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // The extents are read before anything is added, so the table and the frame are
                // placed against the drawing as it was when the command started.
                Point3d p1 = db.Extmin;
                Point3d p2 = db.Extmax;
                //算坐标距离
                double dx = p2.X - p1.X;
                double dy = p2.Y - p1.Y;
                //计算坐标描述对图形尺寸的比例
                double d = Math.Sqrt(dx * dx + dy * dy);
                // The diagonal is clamped to the range 50 to 10000 before it is divided by 680.
                // Example: extents of 300 by 400 give d = 500 and ds ≈ 0.735, and every drawing
                // with a diagonal under 50 gets ds ≈ 0.074.
                d = d < 50 ? 50 : d;
                d = d > 10000 ? 10000 : d;
                double ds = d / 680;
                //写坐标位置                
                Point3d pw = new Point3d(p2.X + 13 * ds, p2.Y, 0);
                //写坐标参数
                double unit = 1 * ds,
                        w = 3 * ds,
                        w1 = 5 * ds,
                        w2 = 3.2 * ds;

                // The table starts 13·ds to the right of the upper-right extents corner. X and Y
                // then move as a cursor, while pw keeps the top-row Y for each new column block.
                // With ds = 0.735, unit is 0.735 and the column widths w, w1 and w2 are about 2.2,
                // 3.7 and 2.4.
                double X = pw.X;
                double Y = pw.Y;
                //创建事务
                using (Transaction trans = db.TransactionManager.StartTransaction())
                {
                    //创建图层
                    DotNetARX.LayerTools.AddLayer(db, "tk");
                    //修改图层颜色
                    DotNetARX.LayerTools.SetLayerColor(db, "tk", 62);
                    //有检测点就输出检测点坐标表
                    //从Jc_zb表读取数据
                    garsarex.tempDataSetTableAdapters.jcJianCeTableAdapter jc = new garsarex.tempDataSetTableAdapters.jcJianCeTableAdapter();
                    tempDataSet.jcJianCeDataTable jcAl = new tempDataSet.jcJianCeDataTable();


                    // When CountDinWeiX reports any rows, the five-column table (point number,
                    // measured X/Y, positioning X/Y, dX/dY, dS) is filled from FillByHasJC;
                    // otherwise the user is asked how to proceed.
                    if (jc.CountDinWeiX() > 0)
                    {
                        //创建相应文字对象
                        DBText headDid = new DBText();
                        headDid.TextString = "点号";
                        //计算插入位置
                        headDid.Position = new Point3d(X, Y + unit, 0);
                        headDid.Height = 0.6 * unit;
                        headDid.Layer = "tk";
                        // Colour 256 is ByLayer, so the text takes the colour of layer tk. Headers
                        // sit one unit above the first data row, with a text height of 0.6 unit.
                        headDid.ColorIndex = 256;
                        //增加到绘图区域
                        Tools.AddToModelSpace(db, headDid);
                        //下一个表头
                        DBText headXY = headDid.Clone() as DBText;
                        // Every later header and data text is a clone of this first header, so all
                        // of them share its height, layer and colour.
                        headXY.TextString = "X / Y";
                        headXY.Position = new Point3d(X + unit + w, Y + unit, 0);
                        Tools.AddToModelSpace(db, headXY);
                        //下一个表头
                        DBText headdwXY = headDid.Clone() as DBText;
                        headdwXY.TextString = "定位X/Y";
                        headdwXY.Position = new Point3d(X + w + w1, Y + unit, 0);
                        Tools.AddToModelSpace(db, headdwXY);
                        //下一个表头
                        DBText headdXY = headDid.Clone() as DBText;
                        headdXY.TextString = "dX/dY";
                        headdXY.Position = new Point3d(X + w + w1 * 2, Y + unit, 0);
                        Tools.AddToModelSpace(db, headdXY);
                        //下一个表头
                        DBText headD = headDid.Clone() as DBText;
                        headD.TextString = "dS";
                        headD.Position = new Point3d(X + w + w1 * 2 + w2, Y + unit, 0);
                        Tools.AddToModelSpace(db, headD);

                        //从数据库读取数据
                        jc.FillByHasJC(jcAl);
                        int fz = 0; //一小块写几个点就折行的计数器
                        foreach (var j in jcAl)
                        {
                            // Each numeric field is parsed from its string form and reformatted
                            // with three decimals; e.g. 1234.5 becomes 1234.500.
                            string pDH = j["ZouDH"].ToString();

                            string pX = Convert.ToDouble(j["ZouX"].ToString()).ToString("f3");
                            string pY = Convert.ToDouble(j["ZouY"].ToString()).ToString("f3");

                            string pdX = Convert.ToDouble(j["DinWeiX"].ToString()).ToString("f3");
                            string pdY = Convert.ToDouble(j["DinWeiY"].ToString()).ToString("f3");

                            string pzdX = Convert.ToDouble(j["Xdw_z"].ToString()).ToString("f3");
                            string pzdY = Convert.ToDouble(j["Ydw_z"].ToString()).ToString("f3");
                            string pzdS = Convert.ToDouble(j["Ddw_z"].ToString()).ToString("f3");

                            //点号
                            DBText ptDH = headDid.Clone() as DBText;
                            ptDH.TextString = pDH;
                            ptDH.Position = new Point3d(X, Y, 0);
                            Tools.AddToModelSpace(db, ptDH);
                            //X/Y
                            DBText ptXY = headDid.Clone() as DBText;
                            ptXY.TextString = pX;
                            ptXY.Position = new Point3d(X + w, Y, 0);
                            Tools.AddToModelSpace(db, ptXY);
                            // The second value of a pair sits 0.9 unit below the first in the same
                            // column, so each point uses two lines and successive points are
                            // 2·unit apart.
                            DBText ptXY1 = headDid.Clone() as DBText;
                            ptXY1.TextString = pY;
                            ptXY1.Position = new Point3d(X + w, Y - unit * 0.9, 0);
                            Tools.AddToModelSpace(db, ptXY1);

                            //定位XY
                            //定位X
                            DBText ptdwXY = headDid.Clone() as DBText;
                            ptdwXY.TextString = pdX;
                            ptdwXY.Position = new Point3d(X + w + w1, Y, 0);
                            Tools.AddToModelSpace(db, ptdwXY);
                            //定位Y
                            DBText ptdwXY1 = headDid.Clone() as DBText;
                            ptdwXY1.TextString = pdY;
                            ptdwXY1.Position = new Point3d(X + w + w1, Y - unit * 0.9, 0);
                            Tools.AddToModelSpace(db, ptdwXY1);

                            //定位偏差 dx dy
                            //dx
                            DBText ptdXY = headDid.Clone() as DBText;
                            ptdXY.TextString = pzdX;
                            ptdXY.Position = new Point3d(X + w + w1 * 2, Y, 0);
                            Tools.AddToModelSpace(db, ptdXY);
                            //dy
                            DBText ptdXY1 = headDid.Clone() as DBText;
                            ptdXY1.TextString = pzdY;
                            ptdXY1.Position = new Point3d(X + w + w1 * 2, Y - unit * 0.9, 0);
                            Tools.AddToModelSpace(db, ptdXY1);

                            //距离偏差
                            DBText ptD = headDid.Clone() as DBText;
                            ptD.TextString = pzdS;
                            ptD.Position = new Point3d(X + w + w1 * 2 + w2, Y - unit * 0.9, 0);
                            Tools.AddToModelSpace(db, ptD);

                            //换行
                            fz++;
                            // Example with totalrow = 28: after the 28th point fz becomes 28, and
                            // 29 > 28 resets it to 0. Each column block therefore holds 28 points,
                            // and the 29th starts at the top of the next block.
                            if ((fz + 1) > totalrow)//一小块写满totalrow行就折行
                            {
                                fz = 0;
                                // The block shift is w + 2·w1 + 2·w2, i.e. 19.4·ds, which is one
                                // w2 wider than the start of the dS column.
                                X = X + w + w1 * 2 + w2 * 2;//最后jd偏差之间留出两个单位的距离
                            }
                            // Y is recomputed from pw.Y instead of being decremented, so after a
                            // wrap it returns to the top row.
                            Y = pw.Y - fz * 2 * unit;
                        }
                        // After the first table, the cursor moves right by one more block width
                        // and back to the top, so the second table starts beside the first.
                        X = X + w + w1 * 2 + w2 * 2; ;
                        Y = pw.Y;
                    }
                    else
                    {
                        //没有检测点就提示是否运行定位，或者提示先运行计算检测点
                        PromptIntegerOptions od = new PromptIntegerOptions("没有检测点，是定位项目？ 1.是定位  2.先计算检测点δ后重新执行写坐标命令。 ");
                        od.DefaultValue = 1;
                        od.AllowNone = false;
                        var iResult = ed.GetInteger(od);
                        // Cancelling the prompt ends the command without committing the
                        // transaction. Entering 1 continues to the second table. Any other number
                        // runs CalculateJC and stops, so WriteCoord must be run again to draw the
                        // computed results.
                        if (iResult.Status != PromptStatus.OK) return;
                        if (iResult.Value != 1)
                        {
                            CalculateJC();
                            return;
                        }
                    }

                    //没检测点的补充定位坐标

                    if (jc.CountDinWeiXNull() > 0)
                    {
                        // The second table lists only point numbers and measured X/Y from
                        // FillByNoJC, using just the first two column positions.
                        DBText headDid = new DBText();
                        headDid.TextString = "点号";
                        //计算插入位置
                        headDid.Position = new Point3d(X, Y + unit, 0);
                        headDid.Height = 0.6 * unit;
                        headDid.Layer = "tk";
                        headDid.ColorIndex = 256;
                        //增加到绘图区域
                        Tools.AddToModelSpace(db, headDid);
                        //下一个表头
                        DBText headXY = headDid.Clone() as DBText;
                        headXY.TextString = "X / Y";
                        headXY.Position = new Point3d(X + unit + w, Y + unit, 0);
                        Tools.AddToModelSpace(db, headXY);

                        //从数据库读取数据
                        jc.FillByNoJC(jcAl);
                        int fz = 0; //一小块写几个点就折行的计数器
                        foreach (var j in jcAl)
                        {
                            string pDH = j["ZouDH"].ToString();

                            string pX = Convert.ToDouble(j["ZouX"].ToString()).ToString("f3");
                            string pY = Convert.ToDouble(j["ZouY"].ToString()).ToString("f3");


                            //点号
                            DBText ptDH = headDid.Clone() as DBText;
                            ptDH.TextString = pDH;
                            ptDH.Position = new Point3d(X, Y, 0);
                            Tools.AddToModelSpace(db, ptDH);
                            //X/Y
                            DBText ptXY = headDid.Clone() as DBText;
                            ptXY.TextString = pX;
                            ptXY.Position = new Point3d(X + w, Y, 0);
                            Tools.AddToModelSpace(db, ptXY);
                            DBText ptXY1 = headDid.Clone() as DBText;
                            ptXY1.TextString = pY;
                            ptXY1.Position = new Point3d(X + w, Y - unit * 0.9, 0);
                            Tools.AddToModelSpace(db, ptXY1);


                            //换行
                            fz++;
                            if ((fz + 1) > totalrow)//一小块写满totalrow行就折行
                            {
                                fz = 0;
                                // Blocks of this table are w + w1 (8·ds) apart, narrower than in
                                // the first table because only two columns are written.
                                X = X + w + w1;
                            }
                            Y = pw.Y - fz * 2 * unit;
                        }
                    }



                    //计算完了，开始写其他备注文字


                    DBText ts = new DBText();
                    ts.TextString = "注：杭州坐标系，1985国家高程基准(复测)，单位(米)。";
                    // The note uses the style returned by AddTextStyle. It has height 2·ds and
                    // sits near the lower-left extents corner.
                    var tsid = TextStyleTools.AddTextStyle(db, "华文细黑", "STXIHEI.TTF");
                    ts.TextStyleId = tsid;
                    ts.Height = 2 * ds;
                    ts.Position = new Point3d(p1.X + 4.5 * ds, p1.Y + 5 * ds, 0);
                    ts.Layer = "tk";
                    ts.ColorIndex = 256;
                    Tools.AddToCurrentSpace(db, ts);

                    //写块属性
                    Dictionary<string, string> dicbattr = new Dictionary<string, string>();
                    // The keys are attribute tags of the frame block and the values are the
                    // placeholder texts written into them, with the current date under the date
                    // tag.
                    dicbattr.Add("灰线号", @"（     ）灰：    （      区）");
                    dicbattr.Add("工程编号", "工程编号：");
                    dicbattr.Add("项目名称", "项目名称");
                    dicbattr.Add("编制", "编 制 者");
                    dicbattr.Add("日期", DateTime.Now.ToString("yyyy.MM.dd"));

                    // Frame blocks are inserted at scale 0.8·ds, so positions inside the frame are
                    // written as block-unit offsets multiplied by 0.8·ds.
                    Point3d otherPt = new Point3d(p1.X + 2.5 * ds, p1.Y + 2 * ds, 0);


                    //生成工程图框
                    BlockTable bt = (BlockTable)db.BlockTableId.GetObject(OpenMode.ForRead);
                    // The attributed frame is used when it is defined, and the plain frame only
                    // otherwise. With neither block defined, only the table and the note are
                    // drawn.
                    if (bt.Has("gctkhasatt"))
                    {
                        var o = BlockTools.InsertBlockReference(db.CurrentSpaceId, "tk", "gctkhasatt", otherPt, new Scale3d(ds * 0.8), 0, dicbattr);
                        BlockReference b = o.GetObject(OpenMode.ForWrite) as BlockReference;
                        // The second block goes at (360, 230)·0.8·ds from the lower-left extents
                        // corner.
                        otherPt = new Point3d(p1.X + 360 * ds * 0.8, p1.Y + 230 * ds * 0.8, 0);
                        BlockTools.InsertBlockReference(db.CurrentSpaceId, "tk", "zbz", otherPt, new Scale3d(ds * 0.8), 0);
                        b = o.GetObject(OpenMode.ForWrite) as BlockReference;
                    }
                    else if (bt.Has("gctk"))
                    {
                        var o = BlockTools.InsertBlockReference(db.CurrentSpaceId, "tk", "gctk", otherPt, new Scale3d(ds * 0.8), 0);
                        BlockReference b = o.GetObject(OpenMode.ForWrite) as BlockReference;
                        //日期
                        DBText _dt = ts.Clone() as DBText;
                        // The plain frame has no attributes, so the same placeholders are written
                        // as separate texts cloned from the note and placed in the frame's scaled
                        // coordinates.
                        _dt.TextString = DateTime.Now.ToString("yyyy.MM.dd");
                        _dt.Position = new Point3d(p1.X + 353 * ds * 0.8, p1.Y - 2.7 * ds * 0.8, 0);
                        Tools.AddToCurrentSpace(db, _dt);

                        //灰线号
                        var kaitiId = TextStyleTools.AddTextStyle(db, "kaiti", "华文中宋");
                        DBText _hx = ts.Clone() as DBText;
                        _hx.TextStyleId = kaitiId;
                        _hx.TextString = @"（     ）灰：    （      区）";
                        _hx.Position = new Point3d(p1.X + 4 * ds * 0.8, p1.Y + 254.5 * ds * 0.8, 0);
                        Tools.AddToCurrentSpace(db, _hx);
                        //工程编号：
                        DBText _gcbh = _hx.Clone() as DBText;
                        _gcbh.TextString = "工程编号：";
                        _gcbh.Position = new Point3d(p1.X + 335 * ds * 0.8, p1.Y + 254.5 * ds * 0.8, 0);
                        Tools.AddToCurrentSpace(db, _gcbh);
                        //工程名称：
                        DBText _gcmc = _hx.Clone() as DBText;
                        _gcmc.TextString = "工程名称：";
                        // With centred alignment the text is placed by AlignmentPoint rather than
                        // by Position.
                        _gcmc.HorizontalMode = TextHorizontalMode.TextCenter;
                        _gcmc.AlignmentPoint = new Point3d(p1.X + 180 * ds * 0.8, p1.Y + 257.5 * ds * 0.8, 0);
                        _gcmc.Height = 3 * ds;
                        Tools.AddToCurrentSpace(db, _gcmc);
                    }

                    ed.WriteMessage("\n绘图框、写坐标完成！");
                    trans.Commit();

                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are reported here; other exceptions propagate to
                // the caller.
                Application.ShowAlertDialog("出错了" + ex.ToString());
            }

        }





        //计算点位检偏差，并把相关数据存入Jc_zb表
        [CommandMethod("JS")]
        public static void CalculateJC()
        {
            try
            {
                garsarex.tempDataSetTableAdapters.jcJianCeTableAdapter jc = new garsarex.tempDataSetTableAdapters.jcJianCeTableAdapter();
                tempDataSet.jcJianCeDataTable jcAl = new tempDataSet.jcJianCeDataTable();
                // Every detection row and every positioning row is loaded into memory; changes are
                // written back only by jc.Update at the end.
                jc.Fill(jcAl);

                garsarex.tempDataSetTableAdapters.jcDinWeiTableAdapter dw = new garsarex.tempDataSetTableAdapters.jcDinWeiTableAdapter();
                tempDataSet.jcDinWeiDataTable dwAl = new tempDataSet.jcDinWeiDataTable();
                dw.Fill(dwAl);
                int matchedCount = 0;
                //把定位点的点号和坐标放到定位结构列表
                List<dhxy> listdhxy = new List<dhxy>();
                foreach (var j in dwAl)
                {
                    listdhxy.Add(new dhxy(j.DinWeiDH, j.DWX, j.DWY));
                }

                //检测点依次循环
                foreach (var j in jcAl)
                {
                    var pdX = j.ZouX;
                    var pdY = j.ZouY;
                    //在结构列表中找到距离最小的点号,坐标
                    List<dhxy> l = listdhxy
                        .Where(b => (b.DWX - pdX) * (b.DWX - pdX) + (b.DWY - pdY) * (b.DWY - pdY) == listdhxy.Min(t => (t.DWX - pdX) * (t.DWX - pdX) + (t.DWY - pdY) * (t.DWY - pdY)))
                        .ToList();
                    // The candidates are all points at the minimum squared distance, and with ties
                    // the first in positioning-table order wins. If the positioning table is
                    // empty, First throws and the catch block below reports it.
                    string ldDH = l.First().DinWeiDH;
                    double ldX = l.First().DWX;
                    double ldY = l.First().DWY;
                    // Example: measured point (100.00, 200.00) and nearest point (100.12, 199.95)
                    // give d = 0.13.
                    double ldD = Math.Sqrt((ldX - pdX) * (ldX - pdX) + (ldY - pdY) * (ldY - pdY));
                    //确定是同一个点的，在检测表中记录定位坐标，与误差
                    if (ldD < 0.4)
                    {
                        // Only matches closer than 0.4 are recorded. Offsets are positioning minus
                        // measured, so the example stores dX = 0.12, dY = -0.05 and dS = 0.13.
                        // Rows farther away keep the values they already had.
                        matchedCount++;
                        j.DinWeiDH = ldDH;
                        j.DinWeiX = ldX;
                        j.DinWeiY = ldY;
                        j.Xdw_z = ldX - pdX;
                        j.Ydw_z = ldY - pdY;
                        j.Ddw_z = ldD;
                    }


                }
                // Update writes all modified detection rows back through the table adapter in one
                // call.
                jc.Update(jcAl);
                Application.ShowAlertDialog("共计算检测点 " + matchedCount.ToString() + " 个。");
            }
            catch (System.Exception ex)
            {
                // Unlike WriteCoordText, this catch reports every exception type.
                Application.ShowAlertDialog("出错了" + ex.ToString());
            }


        }



        /// <summary>
        /// Lists every XData item of the entity as "type code : value" lines, including items of
        /// all applications; returns an empty string when the entity has none.
        /// </summary>
        public static string getxdatastr(Entity ent)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            string outstr = "";

            {
                using (Transaction trans = acCurDb.TransactionManager.StartTransaction())
                {
                    //get the XData for the entity
                    ResultBuffer resBuf = ent.XData;
                    if (resBuf != null)
                    {
                        foreach (TypedValue value in resBuf)
                        {
                            outstr += value.TypeCode + " : " + value.Value + "\n";
                        }
                    }
                }
            }
            return outstr;
        }




        //一次性设定所有标注样式的文字高度、文字的单位比例因子，按图框中坐标表的长度计算，而不是数字点位的范围，点位范围是模糊参考。
        [CommandMethod("setdim")]
        public void setdim()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // Only model-space references named exactly gctk are matched; with none found, no
                // style is changed.
                var btr = LinqToCAD.GetEntsInModelSpace<BlockReference>(db).Where(b => b.Name == "gctk").ToList();
                if (btr.Count > 0)
                {
                    BlockReference br = btr.First();
                    // ds is the frame width divided by 460; e.g. a width of 920 gives a Dimscale
                    // of 2, so text height 1.7 draws as 3.4 units.
                    Point3d p1 = br.GeometricExtents.MinPoint;
                    Point3d p2 = br.GeometricExtents.MaxPoint;
                    //计算比例
                    double ds = (p2.X - p1.X) / (360 + 100.0);

                    var dimstyleId = db.DimStyleTableId;
                    DimStyleTable dimstyleTable = dimstyleId.GetObject(OpenMode.ForRead) as DimStyleTable;
                    if (dimstyleTable != null)
                    {

                        foreach (var dimstyleObj in dimstyleTable)
                        {
                            DimStyleTableRecord dimstyleTx = dimstyleObj.GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                            if (dimstyleTx != null)
                            {
                                // Every dimension style in the table gets the same two values, not
                                // only the current style.
                                dimstyleTx.Dimtxt = 1.7;
                                dimstyleTx.Dimscale = ds;
                            }
                        }
                    }
                }
                trans.Commit();
            }

        }






        //在测量点位或者线路建筑物中插入点号
        [CommandMethod("dh1")]
        public static void InsertDH1()
        {
            try
            {
                Document acDoc = Application.DocumentManager.MdiActiveDocument;
                Database db = acDoc.Database;
                Editor ed = acDoc.Editor;

                PromptPointOptions pto = new PromptPointOptions("\n请点选插入点");
                // Pressing Enter at the point prompt ends the command without inserting anything.
                pto.AllowNone = true;
                PromptPointResult dr = ed.GetPoint(pto);
                if (dr.Status == PromptStatus.OK)
                {

                    // With spaces disallowed, a space ends the input as Enter does, so a point
                    // number cannot contain spaces.
                    PromptStringOptions ps = new PromptStringOptions("\n请输入点号");
                    ps.AllowSpaces = false;
                    string DH = ed.GetString(ps).StringResult;

                    insertdh(dr.Value, DH, "");//非参照块输入点号
                    ed.WriteMessage("\nOK!\n");

                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Application.ShowAlertDialog("插入点号出错了" + ex.ToString());
            }
        }



        public static void ContinuousInsertDH()
        {
            //插入带前缀的连续点号，起始序号为0时逐个输入点号
            try
            {
                Document acDoc = Application.DocumentManager.MdiActiveDocument;
                Database db = acDoc.Database;
                Editor ed = acDoc.Editor;

                PromptStringOptions opStr = new PromptStringOptions("\n请输入点号前缀");
                opStr.AllowSpaces = false;
                string prefix = ed.GetString(opStr).StringResult;

                PromptIntegerOptions opInt = new PromptIntegerOptions("\n请输入起始序号");
                // A start of 0 switches to typing each point number; any other value numbers the
                // points upward from it.
                int number = ed.GetInteger(opInt).Value;
                int startNumber = number;

                PromptPointOptions pto = new PromptPointOptions("\n请点选点号插入点");
                pto.AllowNone = true;
                PromptPointResult dr = ed.GetPoint(pto);
                // The loop continues until the point prompt returns anything other than OK, such
                // as Enter or Esc.
                while (dr.Status == PromptStatus.OK)
                {
                    Point3d il = dr.Value;
                    if (startNumber == 0)
                    {
                        opStr.Message = "\n请输入点号";
                        var DH1 = ed.GetString(opStr).StringResult;
                        insertdh(il, DH1, "");//非参照块输入点号
                    }
                    else
                    {
                        // Example: prefix J with start 7 gives J07, J08, J09, J10; without a
                        // prefix no leading zero is added.
                        string zeroPad = (number < 10 && prefix != "") ? "0" : "";
                        insertdh(il, prefix + zeroPad + number.ToString(), "");

                        number++;
                        pto.Message = "\n请点选点号插入点, 当前点号" + prefix + number.ToString();
                    }
                    dr = ed.GetPoint(pto);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Application.ShowAlertDialog("插入点号出错了" + ex.ToString());
            }
        }

    }
}
