/*
 * Runs the ghcl3 commands end to end. Each test feeds a scripted command line to Cad.Run against a
 * sample drawing, given either by file name or as inline XML. It then checks the echoed output and
 * the entities left behind, including their xdata (read through X), groups, attributes and the
 * rows saved in the tempDataSet XML file. Tests that use tempDataSet first point StorePath at a
 * fresh temp file through Store. xUnit builds a new instance for every test and disposes it
 * afterwards, so Dispose puts the previous path back each time. A few tests reset static fields of
 * ghcl3 first, so that state left by earlier commands does not leak in.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace garsarex.Tests
{
    /// <summary>ghcl3 工具：getsty、GetSinglebuilding、DelLayerEntitys、SelLayerEntitys、GetGHKZX、getwall、getspl、getpol、ZBBZ、SetXR…WriteCoord。</summary>
    public class Ghcl3Tests : IDisposable
    {
        /// <summary>
        /// Read when the instance is built, which is before any Store call in the test moves the
        /// static path.
        /// </summary>
        readonly string oldStore = tempDataSet.StorePath;
        /// <summary>
        /// Restores the static path so that a later test neither reads nor overwrites this test's
        /// temp file.
        /// </summary>
        public void Dispose() => tempDataSet.StorePath = oldStore;

        /// <summary>
        /// Sample drawings handed to Cad.Run; WriteCoord_sizes_the_title_block_to_the_drawing
        /// resolves Tk through Cad.Data so it can edit the drawing's text.
        /// </summary>
        const string Names = "ghcl3-names.dwg", Block = "ghcl3-block.dwg", Kzx = "ghcl3-kzx.dwg", Wall = "ghcl3-wall.dwg", Tk = "ghcl3-tk.dwg";

        // 检测点 J1 靠近定位点 D1，J2 无定位点
        const string JcRows = "<tempDataSet><jcJianCe><ID>1</ID><ZouDH>J1</ZouDH><ZouX>100.05</ZouX><ZouY>200.02</ZouY></jcJianCe>"
            + "<jcJianCe><ID>2</ID><ZouDH>J2</ZouDH><ZouX>150</ZouX><ZouY>250</ZouY></jcJianCe>"
            + "<jcDinWei><ID>1</ID><DinWeiDH>D1</DinWeiDH><DWX>100</DWX><DWY>200</DWY></jcDinWei>"
            + "<jcDinWei><ID>2</ID><DinWeiDH>D2</DinWeiDH><DWX>120</DWX><DWY>200</DWY></jcDinWei></tempDataSet>";

        /// <summary>
        /// Points tempDataSet at a new XML file of its own; with null only the folder is created,
        /// so the command under test starts without a stored file (GetSZ relies on this).
        /// </summary>
        static void Store(string xml)
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call gets a distinct
            // file name and no two tests share rows.
            tempDataSet.StorePath = Path.Combine(Path.GetTempPath(), "garsarex-tests", Guid.NewGuid().ToString("N") + ".xml");
            // The directory part is the garsarex-tests folder under the temp path; CreateDirectory
            // does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(tempDataSet.StorePath));
            if (xml != null) File.WriteAllText(tempDataSet.StorePath, xml);
        }

        /// <summary>
        /// Joins the xdata strings of application app with "|". For example, the copied outline
        /// reads "原层：0|原色：256|幢号 1#楼", and an entity with no such xdata gives "" (see
        /// Set5Xd_refuses_a_wrong_option).
        /// </summary>
        static string X(Entity e, string app = "ghcl") => Cad.Tag(e, app, "|");

        /// <summary>
        /// Sorts the type names of everything on the layer, so assertions compare the mix of entity
        /// types regardless of creation order; for example, DBText sorts before Line.
        /// </summary>
        static string[] OnLayer(string layer) => Cad.Ents<Entity>().Where(e => e.Layer == layer).Select(e => e.GetType().Name).OrderBy(n => n).ToArray();

        [Fact]
        public void getsty_refuses_a_pick_that_is_no_text()
        {
            string output = Cad.Run("getsty\n300,300", Names);
            Assert.Contains("[提示] 选中的不是文字。", output);
        }

        [Fact]
        public void GetSinglebuilding_copies_outline_axes_and_the_name_in_the_getsty_style()
        {
            // getsty and GetSinglebuilding run in one session, so the sample text picked at
            // 50.5,50.3 sets the name style that GetSinglebuilding then uses for the copied name.
            string output = Cad.Run("getsty\n50.5,50.3\nGetSinglebuilding", Block);
            // The summary counts one block reference searched, one with a closed polyline, no
            // hatches turned into polylines, and one name found.
            Assert.Contains("搜索了1个块参照, 其中1个有闭合的多段线；另外0个图案填充转多段线。 1个取到幢号。", output);
            Polyline pl = Cad.Ents<Polyline>().Single(p => p.Layer == "_设计_外轮廓闭线");
            Assert.Equal(new Point3d(120, 110, 0), pl.GetPoint3dAt(2));
            Assert.Equal("原层：0|原色：256|幢号 1#楼", X(pl));
            Assert.Equal("1#楼", Cad.Ents<DBText>().Single(t => t.Layer == "_设计_外轮廓闭线").TextString);
            Line axis = Cad.Ents<Line>().First(l => l.Layer == "_设计_DOTE层轴线");
            Assert.Equal(new Point3d(98, 105, 0), axis.StartPoint);
            Assert.Equal("原层：DOTE|原色：256|幢号 1#楼", X(axis));
            // The large copy on _设计_外轮廓线1000 holds the name text, two axis lines and the outline,
            // listed in sorted type order.
            Assert.Equal(new[] { "DBText", "Line", "Line", "Polyline" }, OnLayer("_设计_外轮廓线1000"));
            DBText big = Cad.Ents<DBText>().Single(t => t.Layer == "_设计_外轮廓线1000");
            Assert.Equal(new Point3d(3, 28003, 0), big.Position);
            Assert.Equal(1000, big.Height);
        }

        [Fact]
        public void GetSinglebuilding_names_a_building_with_no_name_inside_by_its_number_even_under_a_hidden_name_marker()
        {
            // 新会话，未取样本文字（getsty）；第三栋压在第二栋的幢号大字（关闭的图层 _设计_外轮廓线1000）上
            ghcl3.zh = default(ghcl3.zhuanghaostyle);
            // B1 is a 20 by 10 rectangle. At 100,100 it covers x 100..120 and y 100..110, so the
            // text at 103,103 lies inside it; the copy at 100,130 holds the text at 103,133. The
            // copy at 0,56000 holds no text.
            string output = Cad.Run("GetSinglebuilding", @"<Drawing><Layer Name=""AXIS"" />
  <Block Name=""B1""><Polyline Closed=""true""><Vertex P=""0,0"" /><Vertex P=""20,0"" /><Vertex P=""20,10"" /><Vertex P=""0,10"" /></Polyline></Block>
  <Block Name=""*Model_Space"">
    <BlockReference Name=""B1"" Layer=""AXIS"" Position=""100,100,0"" /><BlockReference Name=""B1"" Layer=""AXIS"" Position=""100,130,0"" /><BlockReference Name=""B1"" Layer=""AXIS"" Position=""0,56000,0"" />
    <DBText Position=""103,103,0"" Height=""1"" TextString=""1#楼"" /><DBText Position=""103,133,0"" Height=""1"" TextString=""2#楼"" />
  </Block></Drawing>");
            // Only the first two outlines find a name inside them.
            Assert.Contains(" 2个取到幢号。", output);
            // The third outline is found by its first vertex at Y 56000, and its name falls back
            // to 空 followed by its number 3.
            Assert.Equal("原层：0|原色：256|幢号 空3", X(Cad.Ents<Polyline>().Single(p => p.Layer == "_设计_外轮廓闭线" && p.GetPoint3dAt(0).Y == 56000)));
        }

        [Fact]
        public void DelLayerEntitys_erases_what_GetSinglebuilding_made()
        {
            // Enter ends the run, and DelLayerEntitys then erases what GetSinglebuilding created.
            string output = Cad.Run("getsty\n50.5,50.3\nGetSinglebuilding\nDelLayerEntitys", Block);
            Assert.Contains("[提示] 共删除实体8个。", output);
            // Checks every layer starting with _设计_, so the erase has to cover each layer
            // GetSinglebuilding wrote to.
            Assert.DoesNotContain(Cad.Ents<Entity>(), e => e.Layer.StartsWith("_设计_"));
            Assert.Equal(4, Cad.Ents<Entity>().Count);
        }

        [Fact]
        public void SelLayerEntitys_selects_what_GetGHKZX_made()
        {
            Cad.Run("GetGHKZX\nSelLayerEntitys", Kzx);
            // Cad.Picked returns the ObjectIds of the pick set; their layers are sorted so the
            // order of selection does not matter.
            var picked = Cad.Picked().Select(id => ((Entity)id.GetObject(OpenMode.ForRead)).Layer).OrderBy(l => l).ToArray();
            Assert.Equal(new[] { "_总图_四线", "_总图_四线", "_设计_尺寸标注" }, picked);
        }

        [Fact]
        public void GetGHKZX_copies_control_lines_and_their_dimensions()
        {
            string output = Cad.Run("GetGHKZX", Kzx);
            Assert.Contains("[提示] 共转移实体2个。", output);
            Assert.Equal(new[] { "Polyline", "Polyline" }, OnLayer("_总图_四线"));
            // The copied dimension is found on the dimension layer by its first extension-line
            // point at X 50.
            Assert.Equal(50, Cad.Ents<AlignedDimension>().Single(d => d.Layer == "_设计_尺寸标注").XLine1Point.X);
        }

        [Fact]
        public void GetGHKZX_copies_a_line_once_when_its_layer_matches_two_names()
        {
            // The single polyline sits on 规划控制红线, a layer that matches two of the layer names
            // GetGHKZX searches; the count of 1 shows it is copied only once.
            string output = Cad.Run("GetGHKZX", "<Drawing><Layer Name=\"规划控制红线\" /><Block Name=\"*Model_Space\">"
                + "<Polyline Layer=\"规划控制红线\"><Vertex P=\"0,0\" /><Vertex P=\"100,0\" /></Polyline></Block></Drawing>");
            Assert.Contains("[提示] 共转移实体1个。", output);
            Assert.Equal(new[] { "Polyline" }, OnLayer("_总图_四线"));
        }

        [Fact]
        public void getwall_copies_wall_lines_and_level_texts()
        {
            // The point 4100,2600 answers the prompt for the sample level text, and the prompt
            // echoes it.
            string output = Cad.Run("getwall\n4100,2600", Wall);
            Assert.Contains("请选择【层次】样本文字： 4100,2600", output);
            Assert.Contains("转换了0个大块。", output);
            // One text and nine lines; DBText comes first because OnLayer sorts the names.
            Assert.Equal(new[] { "DBText" }.Concat(Enumerable.Repeat("Line", 9)), OnLayer("墙外轮廓线_设计（单体）"));
            Assert.Equal("一层", Cad.Ents<DBText>().Single(t => t.Layer == "墙外轮廓线_设计（单体）").TextString);
        }

        [Fact]
        public void getspl_joins_the_selected_lines_into_an_outline()
        {
            // After getwall, getspl takes a window selection from 900,900 to 7100,4100, and the
            // trailing newline ends the selection.
            Cad.Run("getwall\n4100,2600\ngetspl\nW 900,900 7100,4100\n", Wall);
            Polyline pl = Cad.Ents<Polyline>().Single();
            Assert.True(pl.Closed);
            // The joined outline is the rectangle x 1000..7000, y 1000..4000, with its vertices
            // checked in this order.
            Assert.Equal(new[] { "1000,1000", "1000,4000", "7000,4000", "7000,1000" }, Enumerable.Range(0, pl.NumberOfVertices).Select(i => pl.GetPoint2dAt(i).X + "," + pl.GetPoint2dAt(i).Y));
        }

        [Fact]
        public void getpol_traces_the_outline_above_the_level_text_past_a_steep_line_and_the_unit_beside_it()
        {
            Cad.Run("getwall\n4100,2600\ngetpol", Wall);
            var pls = Cad.Ents<Polyline>();
            // Every traced outline is closed, sits on the wall layer and carries the level text 一层
            // under the garsarex application.
            Assert.All(pls, pl => { Assert.True(pl.Closed); Assert.Equal("墙外轮廓线_设计（单体）", pl.Layer); Assert.Equal("一层", X(pl, "garsarex")); });
            // The first outline is the unit above the level text; the second, x 7200..13000, is
            // the unit beside it.
            Assert.Equal(new[] { "7000,4000 1000,4000 1000,1000 7000,1000", "7200,1000 7200,4000 13000,4000 13000,1000" },
                pls.Select(pl => string.Join(" ", Enumerable.Range(0, pl.NumberOfVertices).Select(i => pl.GetPoint2dAt(i).X + "," + pl.GetPoint2dAt(i).Y))));
        }

        [Fact]
        public void ZBBZ_writes_a_leader_and_the_coordinates_until_Enter()
        {
            // Sets the private static default height to 0; the input below answers the height
            // prompt with 2.5.
            typeof(ghcl3).GetField("defaulttexthight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0.0);
            // Height 2.5, the point 10,30, leader points 20,40 and 20,60, then two empty answers;
            // the empty answer at the next prompt stops the command.
            string output = Cad.Run("ZBBZ\n2.5\n10,30\n20,40\n20,60\n\n", "<Drawing/>");
            Assert.Contains("未点中，已退出坐标标注。", output);
            // The leader runs from the picked point through the two leader points, which makes
            // three vertices.
            Assert.Equal(3, Cad.Ents<Polyline>().Single().NumberOfVertices);
            var texts = Cad.Ents<DBText>();
            // For the point 10,30 the Y value 30 is written first and the X value 10 second, each
            // with three decimals.
            Assert.Equal(new[] { "30.000", "10.000" }, texts.Select(t => t.TextString));
            Assert.All(texts, t => { Assert.Equal("坐标标注", t.Layer); Assert.Equal(2.5, t.Height); });
        }

        [Fact]
        public void ZBBZ_stops_on_a_text_height_that_is_no_number_or_a_cancelled_leader_point()
        {
            var field = typeof(ghcl3).GetField("defaulttexthight", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            field.SetValue(null, 0.0);
            // The answer "abc" to the height prompt must end the command with the input-error
            // message and no general error text.
            string output = Cad.Run("ZBBZ\nabc", "<Drawing/>");
            Assert.Contains("请输缺省文字高: abc\n输入错误，退出", output);
            Assert.DoesNotContain("出错", output);
            // Cancelling at the leader point must leave the empty drawing without any entity.
            Cad.Run("ZBBZ\n2.5\n10,30\n*Cancel*", "<Drawing/>");
            Assert.Empty(Cad.Ents<Entity>());
        }

        [Fact]
        public void SetXR_writes_an_xrecord_to_the_picked_entities()
        {
            string output = Cad.Run("PICK 250,0\nSetXR\nk2\nhello", Names);
            Assert.Contains("字典条目：k2 值：hello   1个写入完毕。", output);
            var d = Cad.Open<DBDictionary>(Cad.Ent("105").ExtensionDictionary);
            Assert.Equal("hello", Cad.Open<Xrecord>(d.GetAt("k2")).Data.AsArray().Single().Value);
            // The info entry already in the extension dictionary is kept beside the new k2.
            Assert.True(d.Contains("info"));
        }

        [Fact]
        public void GetXR_passes_over_a_nested_dictionary()
        {
            string output = Cad.Run("GetXR\nC 190,-5 310,5\n", "<Drawing><Block Name=\"*Model_Space\"><Line Handle=\"105\" StartPoint=\"200,0,0\" EndPoint=\"300,0,0\">"
                + "<ExtensionDictionary><Dictionary Key=\"sub\" /><Xrecord Key=\"info\"><V Code=\"1\">说明</V></Xrecord></ExtensionDictionary></Line></Block></Drawing>");
            Assert.Contains("字典条目：sub\n字典条目：info\ntypecode：1 valuse: 说明", output);
            Assert.Contains("共1个实体有扩展字典。", output);
        }

        [Fact]
        public void GetXR_prints_the_xrecords_of_the_selection()
        {
            string output = Cad.Run("GetXR\nC 190,-5 310,5\n", Names);
            Assert.Contains("实体类型：Line 句柄：105\n字典条目：info\ntypecode：1 valuse: 说明", output);
            Assert.Contains("共1个实体有扩展字典。", output);
        }

        [Fact]
        public void GetXRcount_counts_entities_with_extension_dictionaries()
        {
            string output = Cad.Run("GetXRcount", Names);
            Assert.Contains("共1个实体有扩展字典。", output);
            Assert.Contains("类型:Line 句柄：105", output);
        }

        [Fact]
        public void SetXD_writes_the_attribute_under_app_garsarex()
        {
            // SetXD stores 面积 with 12.5 under garsarex as the single string 面积12.5.
            string output = Cad.Run("PICK 250,0\nSetXD\n面积\n12.5", Names);
            Assert.Contains("属性：面积 属性值：12.5   1个写入完毕。", output);
            Assert.Equal("面积12.5", X(Cad.Ent("105"), "garsarex"));
            Assert.Equal("编组2#楼", X(Cad.Ent("105")));
        }

        [Fact]
        public void GetXD_prints_the_xdata_of_the_picked_entities()
        {
            // Lists each application's xdata of text 103: a 1001 code with the application name,
            // followed by its 1000 strings.
            string output = Cad.Run("PICK 110.5,10.5\nGetXD", Names);
            Assert.Contains("实体类型：DBText 句柄：103\n1001:ghcl\n1000:是幢名文字\n1001:ghcl6\n1000:666;13;zh;2#楼;", output);
        }

        [Fact]
        public void HandleZoom_zooms_to_the_entity_and_selects_it()
        {
            string output = Cad.Run("HandleZoom 105", Names);
            Assert.Contains("ok！", output);
            Assert.Equal("105", Cad.Picked().Single().Handle.ToString());
            var view = Cad.Doc.Editor.GetCurrentView();
            // The view centre X is compared to 6 decimal places.
            Assert.Equal(250, view.CenterPoint.X, 6);
        }

        [Fact]
        public void HandleZoom_refuses_a_handle_of_no_entity()
        {
            // "zz" is not a hex handle, and "1" names no entity.
            string output = Cad.Run("HandleZoom zz\nHandleZoom 1", Names);
            // Splitting on the message gives one more part than it has occurrences, so 3 parts
            // mean two refusals.
            Assert.Equal(2, output.Split(new[] { "输入错误，退出" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("出错", output);
        }

        [Fact]
        public void SetZH_marks_names_that_SetGroup_then_groups_with_their_dimensions_keeping_the_other_applications_tags()
        {
            // The text at 10.5,10.5 is marked by SetZH. A bare PICK clears the selection, and a
            // crossing window then feeds SetGroup, which groups under that name. The same steps
            // repeat for the second building.
            string output = Cad.Run("PICK 10.5,10.5\nSetZH\nPICK\nPICK C -20,0 40,45\nSetGroup\nPICK\nPICK C 100,-25 130,15\nSetGroup", Names);
            Assert.Contains("3个实体成功编组。", output);
            Assert.Equal("是幢名文字|编组1#楼", X(Cad.Ent("100")));
            Assert.Equal("编组1#楼", X(Cad.Ent("101")));
            Assert.Equal("100 101 102", Cad.Group("1#楼"));
            Assert.Equal("是幢名文字|编组2#楼", X(Cad.Ent("103")));
            // The ghcl6 tag on text 103 is kept while ghcl tags are added.
            Assert.Equal("666;13;zh;2#楼;", X(Cad.Ent("103"), "ghcl6"));
            Assert.Equal("103 104", Cad.Group("2#楼"));
        }

        [Fact]
        public void SetGroup_without_a_name_gives_up_on_an_empty_answer()
        {
            string output = Cad.Run("PICK 250,0\nSetGroup\n", Names);
            Assert.Contains("输入拟编组组名（空值则放弃本次编组）", output);
            Assert.Equal("编组2#楼", X(Cad.Ent("105")));
            // No group is created at all.
            Assert.Equal(0, Cad.Open<DBDictionary>(Cad.Db.GroupDictionaryId).Count);
        }

        [Fact]
        public void SameToGroup_groups_the_entities_marked_with_a_names_group()
        {
            // Collects the entities whose ghcl xdata reads 编组2#楼 into the group 2#楼.
            string output = Cad.Run("SameToGroup", Names);
            Assert.Contains("2个实体加入编组2#楼 组中。", output);
            Assert.Equal("104 105", Cad.Group("2#楼"));
        }

        [Fact]
        public void SameToGroup_passes_over_a_multiline_text_marked_as_a_name()
        {
            // S1 marks both the DBText and the MText as names, while dimension 102 carries 编组1#楼.
            // SameToGroup has to get past the MText without an error and group only 102.
            string output = Cad.Run("PICK W 0,0 100,20\nS1\nPICK\nSameToGroup", @"<Drawing><Block Name=""*Model_Space"">
  <DBText Handle=""100"" Position=""10,10,0"" Height=""2"" TextString=""1#楼"" /><MText Handle=""101"" Location=""50,12,0"" TextHeight=""2"" Width=""10"" Contents=""2#楼"" />
  <AlignedDimension Handle=""102"" XLine1Point=""10,20,0"" XLine2Point=""10,40,0"" DimLinePoint=""5,30,0""><XData App=""ghcl""><V Code=""1000"">编组1#楼</V></XData></AlignedDimension>
</Block></Drawing>");
            Assert.Contains("共标记2个【是幢名文字】对象。", output);
            Assert.DoesNotContain("出错", output);
            Assert.Equal("102", Cad.Group("1#楼"));
        }

        [Fact]
        public void S1_marks_the_picked_texts_as_names()
        {
            string output = Cad.Run("PICK 10.5,10.5\nS1", Names);
            Assert.Contains("共标记1个【是幢名文字】对象。", output);
            Assert.Equal("是幢名文字", X(Cad.Ent("100")));
        }

        [Fact]
        public void Set5Xd_marks_the_option_chosen()
        {
            // Option 2 writes the 是四至间距 marker.
            string output = Cad.Run("PICK 10.5,10.5\nSet5Xd\n2", Names);
            Assert.Contains("共标记1个【是四至间距】对象。", output);
            Assert.Equal("是四至间距", X(Cad.Ent("100")));
        }

        [Fact]
        public void Set5Xd_refuses_a_wrong_option()
        {
            // Option 9 is refused and leaves text 100 without ghcl xdata.
            string output = Cad.Run("PICK 10.5,10.5\nSet5Xd\n9", Names);
            Assert.Contains("[提示] 选项错误。", output);
            Assert.Equal("", X(Cad.Ent("100")));
        }

        [Fact]
        public void addatt_adds_an_attribute_to_the_block_reference()
        {
            // The block reference at 300,300 gets a new ZH attribute with value A, and its DH
            // attribute keeps J1.
            Cad.Run("addatt\n300,300\nZH\nA", Names);
            Assert.Equal("A", Cad.Att(Cad.Ent("106"), "ZH"));
            Assert.Equal("J1", Cad.Att(Cad.Ent("106"), "DH"));
        }

        [Fact]
        public void blkrefattvalue_reads_on_an_empty_value_and_writes_otherwise()
        {
            // The first call answers the value prompt with an empty line and only prints DH; the
            // second call writes J9.
            string output = Cad.Run("blkrefattvalue\n300,300\nDH\n\nblkrefattvalue\n300,300\nDH\nJ9", Names);
            Assert.Contains("属性：DH 属性值：J1", output);
            Assert.Equal("J9", Cad.Att(Cad.Ent("106"), "DH"));
        }

        [Fact]
        public void blkrefattvalue_reading_a_tag_the_block_lacks_adds_nothing()
        {
            // Reading ZH, which the block lacks, must leave DH as its only attribute.
            string output = Cad.Run("blkrefattvalue\n300,300\nZH\n", Names);
            Assert.DoesNotContain("_read_", output);
            Assert.Equal(new[] { "DH" }, ((BlockReference)Cad.Ent("106")).AttributeCollection.Cast<ObjectId>().Select(id => Cad.Open<AttributeReference>(id).Tag));
        }

        [Fact]
        public void GetSZ_stores_the_grouped_dimensions_of_each_name()
        {
            // No stored file exists beforehand, so the row read back below can only have been
            // written by GetSZ.
            Store(null);
            Cad.Run("GetSZ", Names);
            var rows = new tempDataSet.ZTDimensionsDataTable();
            new tempDataSetTableAdapters.ZTDimensionsTableAdapter().Fill(rows);
            var r = rows.Single();
            // Exactly one dimension row, for 2#楼 in the 南 direction, with handle 104, length 20
            // and point -20,110.
            Assert.Equal(new object[] { "2#楼", "南", "104", 20.0, -20.0, 110.0 }, new object[] { r.建筑名称, r.四至方向, r.句柄, r.总图尺寸, r.X1, r.Y1 });
        }

        [Fact]
        public void JS_writes_the_nearest_setting_out_point_back()
        {
            // Point J1 at 100.05,200.02 lies 0.05 and 0.02 from D1 and about 19.95 from D2, so D1
            // is expected to be its nearest point.
            Store(JcRows);
            string output = Cad.Run("JS", "<Drawing/>");
            Assert.Contains("[提示] 共计算检测点 1 个。", output);
            var rows = new tempDataSet.jcJianCeDataTable();
            new tempDataSetTableAdapters.jcJianCeTableAdapter().Fill(rows);
            Assert.Equal("D1", rows[0].DinWeiDH);
            // The distance from J1 to D1 is sqrt(0.05² + 0.02²) ≈ 0.0539, compared to 9 decimals.
            Assert.Equal(Math.Sqrt(0.05 * 0.05 + 0.02 * 0.02), rows[0].Ddw_z, 9);
            // J2 gets no setting-out point, which matches the count of 1 in the output.
            Assert.True(rows[1].IsNull("DinWeiX"));
        }

        [Fact]
        public void WriteCoord_writes_the_coordinate_tables_and_the_title_block()
        {
            // Gives J1 its setting-out columns in advance, so WriteCoord has check values to
            // print; 0.054 is the rounded distance from the JS test.
            Store(JcRows.Replace("<ZouY>200.02</ZouY>", "<ZouY>200.02</ZouY><DinWeiDH>D1</DinWeiDH><DinWeiX>100</DinWeiX><DinWeiY>200</DinWeiY><Xdw_z>-0.05</Xdw_z><Ydw_z>-0.02</Ydw_z><Ddw_z>0.054</Ddw_z>"));
            Cad.Run("WriteCoord", Tk);
            var texts = Cad.Ents<DBText>().Where(t => t.Layer == "tk").Select(t => t.TextString).ToList();
            // Five header cells and the eight values of J1, then a second two-column header and
            // the three cells of J2, make 18 texts; numbers carry three decimals.
            Assert.Equal(new[] { "点号", "X / Y", "定位X/Y", "dX/dY", "dS", "J1", "100.050", "200.020", "100.000", "200.000", "-0.050", "-0.020", "0.054", "点号", "X / Y", "J2", "150.000", "250.000" }, texts.Take(18));
            Assert.Equal("tk", Cad.Ents<BlockReference>().Single(b => b.Name == "gctk").Layer);
        }

        [Fact]
        public void WriteCoord_fills_the_attributes_of_a_gctkhasatt_title_block()
        {
            Store(JcRows);
            // Answer 1, in a drawing whose gctkhasatt block defines the attribute 工程编号.
            Cad.Run("WriteCoord\n1", "<Drawing><Block Name=\"gctkhasatt\"><AttributeDefinition Tag=\"工程编号\" Height=\"3\" /></Block>"
                + "<Block Name=\"*Model_Space\"><Line StartPoint=\"0,0,0\" EndPoint=\"100,100,0\" /></Block></Drawing>");
            Assert.Equal("工程编号：", Cad.Att(Cad.Ents<BlockReference>().Single(b => b.Name == "gctkhasatt"), "工程编号"));
        }

        [Fact]
        public void WriteCoord_sizes_the_title_block_to_the_drawing()
        {
            Store(JcRows);
            // The first drawing's line extends to 100,100; the second run replaces it with a line
            // to 1000,1000.
            Cad.Run("WriteCoord\n1", Tk);
            double small = Cad.Ents<BlockReference>().Single().ScaleFactors.X;
            Cad.Run("WriteCoord\n1", File.ReadAllText(Cad.Data(Tk)).Replace("EndPoint=\"100,100,0\"", "EndPoint=\"1000,1000,0\""));
            // A drawing ten times larger must give a title block ten times larger, for example a
            // scale of s for 100 units becomes 10s for 1000.
            Assert.Equal(10, Cad.Ents<BlockReference>().Single().ScaleFactors.X / small, 9);
        }

        [Fact]
        public void WriteCoord_without_check_values_asks_and_runs_JS_on_2()
        {
            Store(JcRows);
            // JcRows holds no check values, so WriteCoord asks; answer 2 runs JS instead of
            // inserting a title block.
            string output = Cad.Run("WriteCoord\n2", Tk);
            Assert.Contains("没有检测点，是定位项目？", output);
            Assert.Contains("[提示] 共计算检测点 1 个。", output);
            Assert.Empty(Cad.Ents<BlockReference>());
        }
    }
}
