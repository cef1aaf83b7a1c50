/*
 * Exercises the commands that move entities between drawings, write Word and defect-table output,
 * and a set of small tools. Each runs through Cad.Run scripts whose "@" lines answer dialogs,
 * prompts and file pickers. xUnit builds a new instance per test, so the constructor gives every
 * test its own empty temporary folder as the current directory. Dispose puts back the current
 * directory and tempDataSet.StorePath. Word results are checked by opening the .docx as a zip,
 * reading word/document.xml and flattening each table row into its cell texts. Parallel runs are
 * off for the assembly, so these process-wide settings are never shared by two running tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using AcadHost;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace garsarex.Tests
{
    /// <summary>图间、输出与工具：SelectExport、ExportMap、ExportDoc（openkzxs）、Savedoc、EtoCAD、AddJump/DelJump、CopyEntities、GetBlocksFromDwgs、选择命令、GHCLMenu、BundleFolder、Hola/Mola。</summary>
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// Cad.Run opens these as d1.dwg and d2.dwg, the names the dialogs choose.
        /// </summary>
        const string Src = "export-src.dwg", Dst = "export-dst.dwg";
        readonly string dir = Path.Combine(Path.GetTempPath(), "garsarex-tests", "export-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Both values are captured at construction, before a test changes them, so Dispose can put
        /// them back.
        /// </summary>
        readonly string oldDir = Environment.CurrentDirectory, oldStore = tempDataSet.StorePath;

        // 各测试在自己的空文件夹里运行（C:\test.dwg、d:\kk.jpg、ghcl.cuix 都相对于当前文件夹）
        public ExportTests()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDir;
            // The Savedoc tests point the store at their own file; restoring it keeps later tests
            // on the earlier store.
            tempDataSet.StorePath = oldStore;
        }

        // 与 garsarex.dll 一同发布的 Word 模板（测试输出文件夹里）
        static readonly string Template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "规划测量模板.docx");

        /// <summary>
        /// A .docx is a zip, and the document body is its word/document.xml entry.
        /// </summary>
        static string DocXml(string docx)
        {
            using (var zip = ZipFile.OpenRead(docx))
                return new StreamReader(zip.GetEntry("word/document.xml").Open()).ReadToEnd();
        }

        static List<string[]> WordRows(string docx)
        {
            // This is the WordprocessingML main namespace. Each w:tr becomes the array of its w:tc
            // texts, joining every w:t run of a cell, so an empty cell reads as "".
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            return XDocument.Parse(DocXml(docx)).Descendants(w + "tr").Select(tr => tr.Elements(w + "tc").Select(tc => string.Concat(tc.Descendants(w + "t").Select(t => t.Value))).ToArray()).ToList();
        }

        [Fact]
        public void SelectExport_selects_the_tagged_entities_the_target_lacks()
        {
            string output = Cad.Run("SelectExport\n@comboBoxDWG=d2.dwg\n@click buttonOK", Src, Dst);
            Assert.Contains("选中2个增量实体。", output);
            // The two entities found are left in the source drawing's pickfirst set.
            Assert.Equal("2D0 2E0", Cad.PickedHandles());
        }

        [Fact]
        public void ExportMap_copies_the_picked_entities_into_the_target_in_place_of_their_earlier_copies()
        {
            // "@ok" answers the confirmation question that follows the dialog.
            string output = Cad.Run("PICK ALL\nExportMap\n@comboBoxDWG=d2.dwg\n@click buttonOK\n@ok", Src, Dst);
            Assert.Contains("共更新7个实体。", output);
            // Afterwards the target drawing is the active one.
            Assert.EndsWith("d2.dwg", Cad.Doc.Name);
            var kzx = Cad.Ents<Polyline>().Single(p => Cad.Tag(p).StartsWith("666;10;"));
            Assert.Equal(GHCLENT.layer_ghkzx, kzx.Layer);
            // The copied control line records its source's handle, 2C0, after handlesrc.
            Assert.Contains("handlesrc;2C0;", Cad.Tag(kzx));
            Assert.Equal(GHCLENT.layer_dw_dh, Cad.Ents<BlockReference>().Single().Layer);
            Assert.Equal(4, Cad.Ents<DBText>().Count);
            // Switch to the source drawing: none of its tags may gain a handlesrc field.
            Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Cast<Document>().First();
            Assert.DoesNotContain(Cad.Ents<Entity>(), e => Cad.Tag(e).Contains("handlesrc"));
        }

        [Fact]
        public void ExportMap_cancelled_at_the_question_leaves_the_target()
        {
            // "@cancel" answers the confirmation question this time.
            string output = Cad.Run("PICK ALL\nExportMap\n@comboBoxDWG=d2.dwg\n@click buttonOK\n@cancel", Src, Dst);
            Assert.Contains("操作取消。", output);
            Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Cast<Document>().Last();
            // The target keeps exactly its three original entities, by handle.
            Assert.Equal(new[] { "1A3", "1A4", "1B0" }, Cad.Ents<Entity>().Select(e => e.Handle.ToString()));
        }

        [Fact]
        public void ExportMap_cancelled_at_the_target_leaves_the_tags_so_a_later_export_into_that_drawing_keeps_its_own_entities()
        {
            // The first export is cancelled at the drawing choice; the second runs from d2 into
            // d1.
            string output = Cad.Run("PICK ALL\nExportMap\n@cancel\nDOC 2\nPICK ALL\nExportMap\n@comboBoxDWG=d1.dwg\n@click buttonOK\n@ok", Src, Dst);
            // Only three entities are updated, and d1's own entity 1A3 keeps its original tag.
            Assert.Contains("共更新3个实体。", output);
            Assert.EndsWith("d1.dwg", Cad.Doc.Name);
            Assert.Equal("666;13;zh;1#楼;order;1;", Cad.Tag("1A3"));
        }

        [Fact]
        public void ExportDoc_stops_at_the_licence_check_and_openkzxs_behind_it_writes_the_comparison_table()
        {
            // Loading WalkReg64.dll fails at the licence check, and no dialog appears in the rest
            // of the script.
            string output = Cad.Run("ExportDoc\nShowZH", Src);
            Assert.Contains("DllNotFoundException: WalkReg64.dll", output);
            Assert.DoesNotContain("[对话框]", output);
            // 检查之后 ExportDoc 所做的：定位点号与距离标注的 GHCLENT 交给 openkzxs
            Cad.Doc.ImpliedSelectionChanged += (s, e) =>
            {
                var list = new List<GHCLENT>();
                // The outer transaction stays open around the reads while Cad.Ents opens its own.
                using (Transaction tr = Cad.Db.TransactionManager.StartTransaction())
                {
                    foreach (Entity en in Cad.Ents<Entity>())
                    {
                        var g = new GHCLENT(en.ObjectId);
                        g.readTag();
                        // Point entities are read in full before they are added; dimensions go
                        // through splitDimByZH, which appends to the same list.
                        if (g.isDH()) { g.readEntity(); list.Add(g); }
                        else if (g.isDim()) ghcl6.splitDimByZH(g, list);
                    }
                    tr.Commit();
                }
                outputdoc.openkzxs(list);
            };
            // openkzxs 在 garsarex.dll 旁找模板；测试运行器把 garsarex.dll 影子复制到了别处
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(ghcl6).Assembly.Location), "规划测量模板.docx");
            // The template is copied next to the shadow-copied plug-in only when none is there
            // yet.
            if (!File.Exists(shipped)) File.Copy(Template, shipped);
            string docx = Path.Combine(dir, "比对表.docx");
            // "@file" answers the save dialog of openkzxs with the output path.
            Host.Run("PICK ALL\n@file " + docx);
            var rows = WordRows(docx);
            // rows[1] is the header row for the first building.
            Assert.Equal(new[] { "1#楼", "建筑角点坐标", "定位点号", "定位坐标（X/Y)(m)", "总图坐标（X/Y)(m)", "ΔX", "Δ（m)" }, rows[1]);
            // J1's X row: 0.020 − 0.000 = 0.020, and the last cell 0.054 is √(0.020² + 0.050²),
            // using the Y difference from the next row.
            Assert.Contains(rows, r => r.SequenceEqual(new[] { "", "", "J1", "0.020", "0.000", "0.020", "0.054" }));
            Assert.Contains(rows, r => r.SequenceEqual(new[] { "", "", "", "20.050", "20.000", "0.050", "" }));
            // A distance row has six cells: its label, measured 10.000, site 9.900 and the
            // difference 0.100.
            Assert.Contains(rows, r => r.SequenceEqual(new[] { "", "", "北侧距2#楼", "10.000", "9.900", "0.100" }));
            Assert.Contains(rows, r => r[0] == "2#楼");
            // The date is today's, in the yyyy年MM月dd日 pattern.
            Assert.Contains("日期：" + DateTime.Now.ToString("yyyy年MM月dd日"), DocXml(docx));
        }

        [Fact]
        public void Savedoc_adds_a_row_with_the_picture_to_the_chosen_template()
        {
            File.Copy(Template, Path.Combine(dir, "规划测量模板.docx"));
            // The picture goes in a folder named "d:" under the current folder; its four bytes are
            // checked back as the image's length.
            Directory.CreateDirectory("d:");
            File.WriteAllBytes(Path.Combine("d:", "kk.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            // File.Exists 在 Mono 下按原样查名为 d:\kk.jpg 的文件（MONO_IOMAP 只换写入的路径），由 cp 放一份
            System.Diagnostics.Process.Start("cp", "d:/kk.jpg 'd:\\kk.jpg'").WaitForExit();
            // The data store is a file the test writes, holding one ZTCoord record.
            tempDataSet.StorePath = Path.Combine(dir, "store.xml");
            File.WriteAllText(tempDataSet.StorePath, "<tempDataSet><ZTCoord><ID>1</ID><幢号>1#楼</幢号><点号>J1</点号><总图X>100.5</总图X><总图Y>200.5</总图Y></ZTCoord></tempDataSet>");
            string output = Cad.Run("Savedoc\n@file " + Path.Combine(dir, "规划测量模板.docx"), "<Drawing/>");
            Assert.DoesNotContain("[提示]", output);
            // The result is saved as 规划测量.docx beside the chosen template.
            string docx = Path.Combine(dir, "规划测量.docx");
            Assert.Contains(docx + ": Word文档创建表格完毕!", output);
            Assert.Equal(4, WordRows(docx).Count);
            // The record's building, point and site X land in cells 0, 2 and 4 of the added row.
            Assert.Equal(new[] { "1#楼", "", "J1", "", "100.5", "", "" }, WordRows(docx)[2]);
            using (var zip = ZipFile.OpenRead(docx)) Assert.Equal(4, zip.GetEntry("word/media/image1.jpg").Length);
            // The text after the last "<w:tr" is the last row, which must hold the inline picture.
            Assert.Contains("<wp:inline", DocXml(docx).Split(new[] { "<w:tr" }, StringSplitOptions.None).Last());
        }

        [Fact]
        public void Savedoc_without_the_picture_still_saves_the_table()
        {
            File.Copy(Template, Path.Combine(dir, "规划测量模板.docx"));
            tempDataSet.StorePath = Path.Combine(dir, "store.xml");
            // An empty store and no picture file.
            File.WriteAllText(tempDataSet.StorePath, "<tempDataSet />");
            string output = Cad.Run("Savedoc\n@file " + Path.Combine(dir, "规划测量模板.docx"), "<Drawing/>");
            Assert.Contains(Path.Combine(dir, "规划测量.docx") + ": Word文档创建表格完毕!", output);
        }

        [Fact]
        public void Savedoc_with_the_file_dialog_cancelled_stops()
        {
            // With no "@file" line the file dialog returns no path.
            string output = Cad.Run("Savedoc", "<Drawing/>");
            Assert.Contains("[消息框] 返回文件路径失败", output);
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void EtoCAD_makes_the_defect_table_and_the_handle_texts()
        {
            // The xlsx path answers the command's file prompt.
            Cad.Run("EtoCAD\n" + Cad.Data("缺陷反馈.xlsx"), Src);
            Table t = Cad.Ents<Table>().Single();
            Assert.Equal("缺陷反馈", t.Layer);
            Assert.Equal("缺陷反馈表", t.Cells[0, 0].TextString);
            // Each record fills its number, handle and description cells.
            Assert.Equal(new[] { "1", "1A3", "句柄：1A3,文字与总图不符" }, Enumerable.Range(0, 3).Select(c => t.Cells[2, c].TextString));
            Assert.Equal(new[] { "2", "2B4", "尺寸未标注（句柄：2B4）" }, Enumerable.Range(0, 3).Select(c => t.Cells[3, c].TextString));
            var texts = Cad.Ents<DBText>().Where(x => x.Layer == "缺陷反馈").ToList();
            Assert.Equal(new[] { "1A3", "2B4" }, texts.Select(x => x.TextString));
            // The second handle text sits at (10,10), the point the view centres on when its cell
            // is clicked.
            Assert.Equal(new Point3d(10, 10, 0), texts[1].Position);
        }

        [Fact]
        public void EtoCAD_takes_a_row_with_an_empty_description()
        {
            Cad.Run("EtoCAD\n" + Cad.Data("缺陷反馈-无说明.xlsx"), Src);
            Table t = Cad.Ents<Table>().Single();
            // The record with an empty description leaves its handle cell empty too, and only 1A3
            // gets a handle text.
            Assert.Equal(new[] { "2", "", "" }, Enumerable.Range(0, 3).Select(c => t.Cells[3, c].TextString));
            Assert.Equal(new[] { "1A3" }, Cad.Ents<DBText>().Where(x => x.Layer == "缺陷反馈").Select(x => x.TextString));
        }

        [Fact]
        public void Clicking_a_handle_cell_zooms_to_its_entity_until_DelJump_and_again_after_AddJump()
        {
            Cad.Run("EtoCAD\n" + Cad.Data("缺陷反馈.xlsx"), Src);
            Table t = Cad.Ents<Table>().Single();
            // Builds a PICK at the middle of column 1 in row r and takes every row to be as tall
            // as row 0. x = left + width of column 0 + half of column 1, and y = top −
            // height·(r+0.5); for r=3 the point lies 3.5 row heights down.
            Func<int, string> cell = r => "PICK " + (t.Position.X + t.Columns[0].Width + t.Columns[1].Width / 2) + "," + (t.Position.Y - t.Rows[0].Height * (r + 0.5));
            Host.Run(cell(3));
            // A clicked handle cell turns colour 250, and the view centres on its entity at
            // (10,10).
            Assert.Equal(250, t.Cells[3, 1].BackgroundColor.ColorIndex);
            Assert.True(new Point2d(10, 10).GetDistanceTo(Cad.Doc.Editor.GetCurrentView().CenterPoint) < 1e-6);
            // After DelJump a click leaves the cell at colour 136 rather than 250.
            Host.Run("DelJump\n" + cell(2));
            Assert.Equal(136, t.Cells[2, 1].BackgroundColor.ColorIndex);
            // The empty PICK clears the previous selection before the cell is clicked again.
            Host.Run("AddJump\nPICK\n" + cell(2));
            Assert.Equal(250, t.Cells[2, 1].BackgroundColor.ColorIndex);
        }

        [Fact]
        public void CopyEntities_writes_the_selection_to_C_test_dwg()
        {
            // A folder named "C:" under the current one receives C:\test.dwg.
            Directory.CreateDirectory("C:");
            Cad.Run("CopyEntities\nW -1,-1 25,25\n", Src);
            // The saved drawing is in the same XML form as the inputs; its model space must hold
            // exactly one BlockReference, one DBText and one Polyline.
            var ms = XDocument.Load(@"C:\test.dwg").Root.Elements("Block").Single(b => (string)b.Attribute("Name") == "*Model_Space");
            Assert.Equal(new[] { "BlockReference", "DBText", "Polyline" }, ms.Elements().Select(e => e.Name.LocalName).OrderBy(n => n));
        }

        [Fact]
        public void CopyEntities_cancelled_or_with_nothing_selected_writes_nothing()
        {
            Directory.CreateDirectory("C:");
            // The first run is cancelled at the prompt, and the second gets an empty answer.
            string output = Cad.Run("CopyEntities\n*Cancel*\nCopyEntities\n", Src);
            Assert.DoesNotContain("出错", output);
            Assert.False(File.Exists(@"C:\test.dwg"));
        }

        [Fact]
        public void GetBlocksFromDwgs_makes_a_block_of_each_drawing_in_the_folder()
        {
            // The two data drawings are copied under new names, and the blocks are named after the
            // files.
            File.Copy(Cad.Data(Src), Path.Combine(dir, "甲.dwg"));
            File.Copy(Cad.Data(Dst), Path.Combine(dir, "乙.dwg"));
            Cad.Run("GetBlocksFromDwgs\n@file " + dir, "<Drawing/>");
            var bt = Cad.Open<BlockTable>(Cad.Db.BlockTableId);
            // Block contents match the drawings' model spaces: seven entities in the source and
            // three in the target.
            Assert.Equal(7, Cad.Open<BlockTableRecord>(bt["甲"]).Cast<ObjectId>().Count());
            Assert.Equal(3, Cad.Open<BlockTableRecord>(bt["乙"]).Cast<ObjectId>().Count());
            // Block definitions used inside a drawing, such as dh, come along too.
            Assert.True(bt.Has("dh"));
        }

        [Fact]
        public void ModelSpaceIterator_prints_the_handles_and_the_selection_commands_select_by_type()
        {
            string output = Cad.Run("ModelSpaceIterator\nAllGHCL\nSelectAllHasType\nSelectAll", Src);
            Assert.Contains("Handle: 1A3\nHandle: 1A4\nHandle: 2B4\nHandle: 2C0\nHandle: 2D0\nHandle: 2E0\nHandle: 2F0", output);
            Assert.Contains("命令: AllGHCL\n总共选中6个规划测量实体\n", output);
            Assert.Contains("总共选中6个规划测量实体(幢号、构面线、补充线、点号、标注等)", output);
            // SelectAll picks five, and as the last command its selection is the one left in the
            // pickfirst set.
            Assert.Contains("命令: SelectAll\n总共选中5个规划测量实体", output);
            Assert.Equal("1A3 1A4 2C0 2D0 2E0", Cad.PickedHandles());
        }

        [Fact]
        public void GHCLMenu_saves_macros_that_each_name_a_known_command()
        {
            string output = Cad.Run("GHCLMenu", "<Drawing/>");
            string path = Regex.Match(output, "已保存菜单文件： (.+)").Groups[1].Value.Trim();
            string[] lines = File.ReadAllLines(path);
            Assert.Contains(lines, l => l.StartsWith("菜单\tID_GHCL\t规划测量"));
            // The host's registered commands are read by reflection from the private static
            // commands field of its CommandLine type.
            var known = (IDictionary)typeof(Document).Assembly.GetType("Autodesk.AutoCAD.ApplicationServices.CommandLine").GetField("commands", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Menu lines are tab-separated, and the fifth field of a macro line is the macro text.
            var macros = lines.Where(l => l.StartsWith("宏\t")).Select(l => l.Split('\t')[4]).ToList();
            Assert.Equal(25, macros.Count);
            // Each macro starts with ^C^C and then names a registered command.
            Assert.All(macros, m => Assert.True(m.StartsWith("^C^C") && known.Contains(m.Substring(4).Trim()), m));
        }

        [Fact]
        public void BundleFolder_opens_the_folder_and_puts_its_path_on_the_clipboard()
        {
            // Windows 的资源管理器在这里由 PATH 上的一个小脚本代替，记下它收到的参数
            File.WriteAllText("Explorer.exe", "#!/bin/sh\nprintf '%s' \"$1\" > \"$(dirname \"$0\")/explorer.args\"\n");
            Process.Start("chmod", "+x Explorer.exe").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The test folder goes first on PATH, with ':' as the separator, so this Explorer.exe
            // is found.
            Environment.SetEnvironmentVariable("PATH", dir + ":" + path);
            try { Cad.Run("BundleFolder", "<Drawing/>"); }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
            const string folder = @"C:\ProgramData\Autodesk\ApplicationPlugins\ghcl.bundle\Contents";
            // The script runs asynchronously, so the test waits up to 50 × 100 ms = 5 s for its
            // output.
            for (int i = 0; i < 50 && !File.Exists("explorer.args"); i++) System.Threading.Thread.Sleep(100);
            Assert.Equal(folder.Replace("\\", ""), File.ReadAllText("explorer.args")); // Mono 按 shell 规则拆参数，吃掉反斜杠
            // The clipboard keeps the full path with its backslashes.
            Assert.Equal(folder, System.Windows.Forms.Clipboard.GetText());
        }

        [Fact]
        public void Hola_and_Mola_print_points()
        {
            string output = Cad.Run("Hola\nMola", "<Drawing/>");
            // Hola prints a 3D point with z = 0, and Mola prints a pair of integer X and Y.
            Assert.Matches(@"命令: Hola\n\(-?[\d.E-]+,-?[\d.E-]+,0\)\n命令: Mola\n\{X=-?\d+,Y=-?\d+\}", output);
        }
    }
}
