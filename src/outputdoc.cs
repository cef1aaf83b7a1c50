/*
 * Exports survey data from AutoCAD into Word tables through Word COM interop. The Savedoc command
 * reads rows through a table adapter and groups them by 幢号. It appends them to the first table of
 * a template the user picks, styles that table and saves a copy next to the template. openkzxs
 * fills a template stored beside the assembly: for each entry of ZHTreeView.zhs that has items in
 * the list it is given, it writes a block of coordinate-comparison and spacing rows, then merges
 * that block's cells. Both commands first kill windowless Word processes, start their own Word
 * instance and quit it at the end, and FORMAT and ZERO shape the numbers that are compared and
 * shown.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using System.Windows.Forms;
using Autodesk.AutoCAD.Colors;
using System.Diagnostics;//杀进程要用
using System.Text.RegularExpressions;//用正则表达式截取字符串
using System.Drawing;
using System.IO; //这个一定要加，不然判断模板文件是不是存在的时候返回false
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Reflection;
using System.Collections.Generic;


using WordApp = Microsoft.Office.Interop.Word;//引用word
using System.Linq;
namespace garsarex
{
    public class outputdoc
    {
        //杀word进程的方法
        public static void killWinWordProcess() //杀进程的方法 要用到System.Diagnostics;
        {
            // Only WINWORD processes whose main window title is empty are killed; Word windows
            // that show a title stay open.
            Process[] procs = Process.GetProcessesByName("WINWORD");
            foreach (Process p in procs)
            {
                if (p.MainWindowTitle == "")
                    p.Kill();
            }
        }
        [CommandMethod("Savedoc")]
        public void savedoc()
        {
            killWinWordProcess();//打开词前先杀死已经打开的一些词文件
            Object FilePath;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "word文件|*.doc;*.docx";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // Only the first selected file is used.
                FilePath = ofd.FileNames.First().ToString();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("返回文件路径失败");
                return;
            }
            // The greedy match keeps everything before the last "模板" in the path, so
            // "D:\a\坐标模板.docx" becomes "D:\a\坐标.docx" and the template itself is not overwritten.
            Object savedocpath = Regex.Match(FilePath.ToString(), @".+(?=(模板))").Value + ".docx";
            object oMissing = System.Reflection.Missing.Value;
            var wordApp = new WordApp.Application();//打开word程序：
            var wordDoc = wordApp.Documents.Open(ref FilePath);//打开word文件模板
            int xns = 7;//设置表格占据总列数
            var table = wordDoc.Tables[1];//选中表格
            // This value is reassigned after the data rows are appended, so the first value is not
            // used.
            var trownum = table.Rows.Count;//用来指定插入位置      
            tempDataSetTableAdapters.ZTCoordTableAdapter tbD = new tempDataSetTableAdapters.ZTCoordTableAdapter();
            tempDataSet.ZTCoordDataTable dataSetB1 = new tempDataSet.ZTCoordDataTable();
            tbD.FillLastTime(dataSetB1);//通知类实例调用table中的适配器填充数据		

            // Rows are grouped by 幢号 so that all points of one building are written next to each
            // other; each data row still gets its own table row, with the group key repeated in
            // column 1.
            foreach (var group in dataSetB1.Rows.Cast<DataRow>().GroupBy(dr => dr["幢号"].ToString()))//输入formdataSet里所有的键值关系
            {

                foreach (DataRow dr in group)
                {
                    // Rows.Add appends at the end, so table.Rows.Count is always the row just
                    // added and the cells below address it.
                    table.Rows.Add(ref oMissing);
                    table.Cell(table.Rows.Count, 1).Range.Text = group.Key;
                    table.Cell(table.Rows.Count, 3).Range.Text = dr["点号"].ToString();
                    table.Cell(table.Rows.Count, 5).Range.Text = dr["总图X"].ToString();
                }

            }
            // trownum is now the last data row; the extra row added next (trownum + 1) holds the
            // picture in column xns.
            trownum = table.Rows.Count;
            table.Rows.Add(ref oMissing);
            table.Rows[trownum + 1].Height = 45;
            string LinkToFile = "d:\\kk.jpg";//用来存放照片
            object Saveinpptaddress = false;//是否链接图片
            object Alink = true;//是否随文档保存图片
            object Range = table.Cell(trownum + 1, xns).Range;//word表格的哪个位置
            // The picture step is skipped when the image file is absent, and the empty row stays.
            if (File.Exists(LinkToFile))
            {
                wordDoc.Application.ActiveDocument.InlineShapes.AddPicture(LinkToFile, ref Saveinpptaddress, ref Alink, ref Range);//在表格指定单元格插入图片
                // InlineShapes[1] is the document's first inline shape; it is sized to 75 by 45
                // points and converted to a floating shape with square wrapping.
                wordDoc.Application.ActiveDocument.InlineShapes[1].Width = 75f;  //设置嵌入图片的大小		
                wordDoc.Application.ActiveDocument.InlineShapes[1].Height = 45f;//设置嵌入图片的大小
                wordDoc.Application.ActiveDocument.InlineShapes[1].ConvertToShape().WrapFormat.Type = WordApp.WdWrapType.wdWrapSquare;
            }
            table.Rows.HeightRule = WordApp.WdRowHeightRule.wdRowHeightAtLeast;
            // 0.8 cm converts to about 22.7 points; with the at-least rule this applies to every
            // row, including the one set to 45 above, until the loop below sets rows 2 to trownum
            // to 20.
            table.Rows.Height = wordApp.CentimetersToPoints(Single.Parse("0.8"));
            table.Range.Font.Size = (float)10.5;
            table.Range.Font.Bold = 0;
            table.Range.ParagraphFormat.Alignment = WordApp.WdParagraphAlignment.wdAlignParagraphCenter;
            table.Range.Cells.VerticalAlignment = WordApp.WdCellVerticalAlignment.wdCellAlignVerticalBottom;
            table.Borders.OutsideLineStyle = WordApp.WdLineStyle.wdLineStyleDouble;//设置表格的边界线和内线的样式
            table.Borders.InsideLineStyle = WordApp.WdLineStyle.wdLineStyleSingle;

            //对表格标题行单独设置字体大小和加粗 对应标题栏格式
            table.Rows[1].Range.Font.Bold = 1;
            table.Rows[1].Range.Font.Size = (float)12;


            //设置第一个单元格的字体大小
            table.Cell(1, 1).Range.Font.Size = 10.5F;

            wordApp.Selection.Cells.Height = 40;//设置表头行高

            for (int i = 2; i <= trownum; i++)
            {
                table.Rows[i].Height = (float)20;//设置其他行高
            }
            // Cell (1,1) must hold at least two paragraphs: the first is right-aligned and the
            // second left-aligned, and together with the diagonal border below this forms a split
            // header cell.
            table.Cell(1, 1).Range.ParagraphFormat.Alignment = WordApp.WdParagraphAlignment.wdAlignParagraphRight;
            table.Cell(1, 1).Range.Paragraphs[2].Format.Alignment = WordApp.WdParagraphAlignment.wdAlignParagraphLeft;
            table.Columns[1].Width = (float)50;
            // The table needs at least xns (7) columns: column 1 gets 50 points and columns 2 to 7
            // get 75 points each.
            for (int j = 2; j <= xns; j++)
            {
                table.Columns[j].Width = (float)(75);
            }

            table.Cell(1, 1).Borders[WordApp.WdBorderType.wdBorderDiagonalDown].Visible = true;
            table.Cell(1, 1).Borders[WordApp.WdBorderType.wdBorderDiagonalDown].Color = WordApp.WdColor.wdColorGray60;
            table.Cell(1, 1).Borders[WordApp.WdBorderType.wdBorderDiagonalDown].LineWidth = WordApp.WdLineWidth.wdLineWidth050pt;


            // Horizontal and vertical borders are the inner grid lines and get a light, thin line;
            // the four outer edges that follow get a darker, wider one.
            SetTableBorderStyle(table, WordApp.WdBorderType.wdBorderHorizontal, WordApp.WdColor.wdColorGray20, WordApp.WdLineWidth.wdLineWidth025pt);//设置表格的分割线
            SetTableBorderStyle(table, WordApp.WdBorderType.wdBorderVertical, WordApp.WdColor.wdColorGray20, WordApp.WdLineWidth.wdLineWidth025pt);//设置表格的分割线
            SetTableBorderStyle(table, WordApp.WdBorderType.wdBorderLeft, WordApp.WdColor.wdColorGray50, WordApp.WdLineWidth.wdLineWidth050pt);//设置表格的边线
            SetTableBorderStyle(table, WordApp.WdBorderType.wdBorderRight, WordApp.WdColor.wdColorGray50, WordApp.WdLineWidth.wdLineWidth050pt);//设置表格的边线
            SetTableBorderStyle(table, WordApp.WdBorderType.wdBorderTop, WordApp.WdColor.wdColorGray50, WordApp.WdLineWidth.wdLineWidth050pt);//设置表格的边线
            SetTableBorderStyle(table, WordApp.WdBorderType.wdBorderBottom, WordApp.WdColor.wdColorGray50, WordApp.WdLineWidth.wdLineWidth050pt);//设置表格的边线

            //保存word文件  

            object saveaddress = savedocpath;//设置文档保存地址
            object format = WordApp.WdSaveFormat.wdFormatDocument;
            // The output goes to the path derived from the template name, so the opened template
            // file itself is left unchanged on disk.
            wordDoc.SaveAs(ref saveaddress, ref format, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
            wordDoc.Close(ref oMissing, ref oMissing, ref oMissing);
            wordApp.Quit(ref oMissing, ref oMissing, ref oMissing);
            System.Windows.Forms.MessageBox.Show("<script>alert('" + savedocpath + ": Word文档创建表格完毕!');</script>");
        }

        /// <summary>
        /// The parameters take any border type, colour and width, whatever their names; the method
        /// makes that border visible and applies the colour and width.
        /// </summary>
        private static void SetTableBorderStyle(WordApp.Table table, WordApp.WdBorderType wdBorderHorizontal, WordApp.WdColor wdColorGray20, WordApp.WdLineWidth wdLineWidth025pt)
        {
            table.Borders[wdBorderHorizontal].Visible = true;
            table.Borders[wdBorderHorizontal].Color = wdColorGray20;
            table.Borders[wdBorderHorizontal].LineWidth = wdLineWidth025pt;
        }


        #region MyRegion
        /// <summary>
        /// 利用openkzxs命令与word交互
        /// </summary>
        public static void openkzxs(List<GHCLENT> listDoc)
        {
            // As in Savedoc, stray windowless Word processes are killed before a new instance
            // starts.
            killWinWordProcess();//打开词前先杀死已经打开的一些词文件
            Object FilePath;
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "word文件|*.docx";
            sfd.RestoreDirectory = true;
            sfd.Title = "规划测量比对表保存路径及文件名：";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                FilePath = sfd.FileName.ToString();
            }
            else
            {
                // Cancelling the dialog returns before Word is started, so nothing needs closing.
                return;
            }

            // The template is looked up in the folder of the running assembly, not in the folder
            // of the chosen output file.
            Object templatePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\\规划测量模板.docx";
            object oMissing = System.Reflection.Missing.Value;
            var wordApp = new WordApp.Application();//打开word程序
            var wordDoc = wordApp.Documents.Open(ref templatePath);//打开word文件模板

            // The filter is registered for the duration of the export and removed at the end; the
            // loop reads its KeyName to detect Escape.
            DotNetARX.MessageFilter msgfiter = new DotNetARX.MessageFilter();
            System.Windows.Forms.Application.AddMessageFilter(msgfiter);
            bool zd = false;
            try
            {
                // 查询并替换标题	 
                object nmissing = WordApp.WdReplace.wdReplaceAll;
                wordApp.Selection.Find.Replacement.ClearFormatting();
                wordApp.Selection.Find.ClearFormatting();
                // Replace-all swaps the template's fixed date line for today's date in yyyy年MM月dd日
                // form.
                wordApp.Selection.Find.Text = "日期： 2021  年 7月 15日";
                wordApp.Selection.Find.Replacement.Text = "日期：" + DateTime.Now.ToString("yyyy年MM月dd日");
                wordApp.Selection.Find.Execute(ref oMissing, ref oMissing, ref oMissing,
                     ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                     ref nmissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                //获取表格对象
                var table = wordDoc.Tables[1];//选中表格
                var trownum = table.Rows.Count;//用来指定插入位置
                table.Borders.OutsideLineStyle = WordApp.WdLineStyle.wdLineStyleSingle;//设置表格的边界线和内线的样式
                table.Borders.InsideLineStyle = WordApp.WdLineStyle.wdLineStyleSingle;
                int jd_num = 0;
                // The progress meter runs from 0 to the number of entries in ZHTreeView.zhs and
                // advances once per entry, skipped ones included.
                Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("输出比对结果", 0, ZHTreeView.zhs.Count);
                foreach (GHCLENT zh in ZHTreeView.zhs)//每个幢
                {
                    Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(jd_num++);//显示进度
                    // Pressing Escape stops the loop and sets zd, so the document is closed
                    // without saving below.
                    if (msgfiter.KeyName == System.Windows.Forms.Keys.Escape)
                    {
                        zd = true;
                        break;
                    }
                    // DoEvents pumps queued window messages during the long loop so the message
                    // filter can see keystrokes.
                    System.Windows.Forms.Application.DoEvents();
                    List<GHCLENT> itemsByZh = listDoc.FindAll(x => x.zh == zh.zh);
                    // Entries with no matching items in listDoc produce no rows at all.
                    if (itemsByZh.Count == 0) continue;
                    string curZH = zh.text;
                    // The table always ends with one blank row: each block first writes into the
                    // existing last row, then adds one. E.g. with 5 rows, the header goes in row 5
                    // and row 6 is added, and the ΔY header goes in row 6.
                    int lineStart = table.Rows.Count;
                    int startindex = lineStart;
                    table.Rows.Add(ref oMissing);
                    table.Cell(lineStart, 1).Range.Text = curZH;
                    table.Cell(lineStart, 2).Range.Text = "建筑角点坐标";
                    table.Cell(lineStart, 3).Range.Text = "定位点号";
                    table.Cell(lineStart, 4).Range.Text = "定位坐标（X/Y)(m)";
                    table.Cell(lineStart, 5).Range.Text = "总图坐标（X/Y)(m)";
                    table.Cell(lineStart, 6).Range.Text = "ΔX";
                    table.Cell(lineStart, 7).Range.Text = "Δ（m)";
                    lineStart++;
                    table.Rows.Add(ref oMissing);
                    table.Cell(lineStart, 6).Range.Text = "ΔY";
                    List<GHCLENT> dwdh = itemsByZh.FindAll(x => x.type == GHCLENT.type_dwdh);
                    // dwStart is the first coordinate row; the block's first two rows are the two
                    // header rows.
                    int dwStart = lineStart + 1;//从这个行开始合并标题行
                    foreach (GHCLENT dw in dwdh)
                    {
                        // Empty xx or yy are replaced with "0" on the object itself, so the
                        // conversion below does not fail on an empty string and the cell shows 0.
                        if (dw.xx == "") dw.xx = "0";
                        if (dw.yy == "") dw.yy = "0";
                        // Both sides are rounded to three decimals before subtracting, so the
                        // difference matches the printed values. E.g. position.Y 100.12349 and xx
                        // "100.123" give dx 0, shown by ZERO as "0". The Y position is paired with
                        // xx and the X position with yy.
                        double dx = (FORMAT(dw.position.Y) - Convert.ToDouble(dw.xx));
                        double dy = (FORMAT(dw.position.X) - Convert.ToDouble(dw.yy));
                        // Planar distance between the two points, e.g. dx 0.003 and dy 0.004 give
                        // 0.005.
                        double dis = Math.Sqrt(dx * dx + dy * dy);
                        // Each point takes two rows: the first holds dh, Y, xx, dx and the
                        // distance; the second holds X, yy and dy.
                        lineStart++;
                        table.Rows.Add(ref oMissing);
                        table.Cell(lineStart, 3).Range.Text = dw.dh;
                        table.Cell(lineStart, 4).Range.Text = dw.position.Y.ToString("f3");
                        table.Cell(lineStart, 5).Range.Text = dw.xx;
                        table.Cell(lineStart, 6).Range.Text = ZERO(dx.ToString("f3"));
                        table.Cell(lineStart, 7).Range.Text = ZERO(dis.ToString("f3"));
                        lineStart++;
                        table.Rows.Add(ref oMissing);
                        table.Cell(lineStart, 4).Range.Text = dw.position.X.ToString("f3");
                        table.Cell(lineStart, 5).Range.Text = dw.yy;
                        table.Cell(lineStart, 6).Range.Text = ZERO(dy.ToString("f3"));
                    }
                    lineStart++;
                    int sizStart = lineStart;
                    table.Rows.Add(ref oMissing);//在合并之前需要增加一行，这样最后一行也会合并进去，如果没有会导致合并时遇到空行退出
                    table.Cell(lineStart, 2).Range.Text = "四至间距";
                    table.Cell(lineStart, 3).Range.Text = "位置";
                    table.Cell(lineStart, 4).Range.Text = "定位间距 (m)";
                    table.Cell(lineStart, 5).Range.Text = "总图间距 (m)";
                    table.Cell(lineStart, 6).Range.Text = "Δ（m)";
                    // Besides the type and the dimToTable flag, the item's zh must equal the
                    // entry's text, not its zh value.
                    List<GHCLENT> siz = itemsByZh.FindAll(x => x.type == GHCLENT.type_dim && x.dimToTable && x.zh == curZH);
                    foreach (GHCLENT sz in siz)
                    {
                        string direct = sz.direction + "侧距" + sz.zhAnother;
                        double ding = sz.distance;
                        double chu = sz.comparedis;
                        double dif = ding - chu;
                        lineStart++;
                        table.Rows.Add(ref oMissing);
                        table.Cell(lineStart, 3).Range.Text = direct;
                        table.Cell(lineStart, 4).Range.Text = ding.ToString("f3");
                        table.Cell(lineStart, 5).Range.Text = chu.ToString("f3");

                        table.Cell(lineStart, 6).Range.Text = dif.ToString("f3");
                    }
                    // If no spacing items exist, sizEnd equals sizStart (the spacing header row
                    // only).
                    int sizEnd = lineStart;
                    table.Rows.Add(ref oMissing);
                    lineStart++;
                    table.Cell(lineStart, 2).Range.Text = "外轮廓概况";
                    table.Cell(lineStart, 3).Range.Text = "与总图相符";
                    int zhEnd = lineStart;
                    //horizontal merge
                    table.Cell(lineStart, 3).Merge(table.Cell(lineStart, 7));
                    // In every spacing row, Δ spans columns 6 and 7.
                    for (int i = sizEnd; i >= sizStart; i--)
                        table.Cell(i, 6).Merge(table.Cell(i, 7));
                    // Merges columns 3 and 7 over each point's two rows, bottom up. E.g. dwStart 5
                    // with two points gives sizStart 9: i = 8 merges rows 7–8, i = 6 merges rows
                    // 5–6, and the loop stops at i = 4.
                    for (int i = sizStart - 1; i > dwStart; i -= 2)
                    {
                        table.Cell(i - 1, 3).Merge(table.Cell(i, 3));
                        table.Cell(i - 1, 7).Merge(table.Cell(i, 7));
                    }
                    // Column 2 is merged over the spacing rows only when there is more than one
                    // such row.
                    if (sizStart < sizEnd)
                        table.Cell(sizStart, 2).Merge(table.Cell(sizEnd, 2));

                    // Column 2 of the header and coordinate rows becomes one cell, and column 1
                    // spans the whole block.
                    table.Cell(startindex, 2).Merge(table.Cell(sizStart - 1, 2));
                    table.Cell(startindex, 1).Merge(table.Cell(zhEnd, 1));
                    // The two header rows are merged in columns 3, 4, 5 and 7; column 6 stays
                    // split so ΔX and ΔY keep separate cells.
                    table.Cell(startindex, 3).Merge(table.Cell(startindex + 1, 3));
                    table.Cell(startindex, 4).Merge(table.Cell(startindex + 1, 4));
                    table.Cell(startindex, 5).Merge(table.Cell(startindex + 1, 5));
                    table.Cell(startindex, 7).Merge(table.Cell(startindex + 1, 7));
                }
                Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();
                if (zd)
                {
                    // After an Escape the document is closed and Word quits without saving to
                    // FilePath.
                    wordDoc.Close(ref oMissing, ref oMissing, ref oMissing);
                    wordApp.Quit(ref oMissing, ref oMissing, ref oMissing);
                    MessageBox.Show("终止Word文档创建!");
                }
                else
                {
                    // SaveAs writes to the path chosen in the dialog, not over the template.
                    wordDoc.SaveAs(ref FilePath, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
                    wordDoc.Close(ref oMissing, ref oMissing, ref oMissing);
                    wordApp.Quit(ref oMissing, ref oMissing, ref oMissing);
                    MessageBox.Show(FilePath + ",  Word文档创建完毕!");
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.Forms.Application.RemoveMessageFilter(msgfiter);
                // On any error the document is closed and Word quits unsaved, and the exception
                // text is shown.
                wordDoc.Close(ref oMissing, ref oMissing, ref oMissing);
                wordApp.Quit(ref oMissing, ref oMissing, ref oMissing);
                MessageBox.Show("转word时出错： " + ex.ToString());
            }
            System.Windows.Forms.Application.RemoveMessageFilter(msgfiter);
        }
        #endregion

        /// <summary>
        /// Replaces "0.000" with "0"; any other text, such as "0.005", is returned unchanged.
        /// </summary>
        public static string ZERO(string v)
        {
            if (v == "0.000") return "0";
            return v;
        }
        public static double FORMAT(double x)
        {
            // Rounds through the three-decimal string form, e.g. 1.23456 → "1.235" → 1.235, so
            // values compare the way they are printed.
            return Convert.ToDouble(x.ToString("f3"));
        }
    }
}
