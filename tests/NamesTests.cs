/*
 * Runs the name, control-line and building commands and the side palette. Cad.Run starts a session
 * and Cad.More continues the same one. Results are checked through the xdata tags read by Cad.Tag,
 * the groups listed by Cad.Group, and the static lists ZHTreeView.zhs and KZXDataGridView.kzxs.
 * Palette actions are scripted with @tab, @grid, @click, @menu and name=value lines, and message
 * boxes are answered with @ok or @cancel.
 */
using System.Linq;
using Form = System.Windows.Forms.Form;
using Autodesk.AutoCAD.DatabaseServices;
using Xunit;

namespace garsarex.Tests
{
    /// <summary>幢名与侧栏、控制线与构面：CreateZH、ShowZH(All)、ZH、UZH、UGHCL、ShowAttr、右键菜单、侧栏 幢相关/控制线/属性、CreateKZX、ShowKZX、CreateBuilding、WriteZHtoaxis、DelPoxyEntity。</summary>
    public class NamesTests
    {
        /// <summary>
        /// Raw is the untagged sample; Tagged already carries the names 1#楼, 2#楼 and 门卫 (see
        /// ShowZHAll_lists_renumbered_names_and_control_lines_and_makes_the_styles).
        /// </summary>
        const string Raw = "names-a.dwg", Tagged = "names-b.dwg";

        /// <summary>
        /// Glues each name's order number to its text, so order 1 with 1#楼 gives "11#楼".
        /// </summary>
        static string Names() => string.Join(" ", ZHTreeView.zhs.Select(z => z.order + z.text));

        /// <summary>
        /// Searches every open form with Cad.Find and returns the first match; First throws when no
        /// form holds the grid.
        /// </summary>
        static System.Windows.Forms.DataGridView Grid(string name) => (System.Windows.Forms.DataGridView)System.Windows.Forms.Application.OpenForms.Cast<Form>().Select(f => Cad.Find(f, name)).First(c => c != null);

        [Fact]
        public void CreateZH_tags_the_names_in_order_and_groups_them()
        {
            Cad.Run("CreateZH", Raw);
            // A2 is numbered 1 and A1 is numbered 2, so CreateZH orders the names by its own rule
            // rather than by handle.
            Assert.StartsWith("666;13;zh;1#楼;", Cad.Tag("A2"));
            Assert.Contains(";order;1;", Cad.Tag("A2"));
            Assert.Contains(";order;2;", Cad.Tag("A1"));
            Assert.StartsWith("666;13;zh;门卫;", Cad.Tag("A3"));
            Assert.Equal("", Cad.Tag("A5") + Cad.Tag("A6") + Cad.Tag("A7"));
            // A1 to A4 join the shared name group.
            Assert.Equal("A1 A2 A3 A4", Cad.Group(ZHTreeView.groupNameZH));
            // Each name also gets a group of its own, named by its handle.
            Assert.Equal("A2", Cad.Group("A2"));
        }

        [Fact]
        public void CreateZH_on_a_named_drawing_asks_and_adds_only_new_names()
        {
            // Cancelling the question leaves A7 untagged; the same session then answers @ok.
            Cad.Run("CreateZH\n@cancel", Tagged);
            Assert.Equal("", Cad.Tag("A7"));
            Cad.More("CreateZH\n@ok");
            Assert.StartsWith("666;13;zh;3#楼;", Cad.Tag("A7"));
            // Only 3#楼 is new; A8 stays untagged.
            Assert.Equal("", Cad.Tag("A8"));
            Assert.Equal("1#楼 2#楼 3#楼 门卫", string.Join(" ", ZHTreeView.zhs.Select(z => z.text).OrderBy(t => t)));
        }

        [Fact]
        public void ShowZHAll_lists_renumbered_names_and_control_lines_and_makes_the_styles()
        {
            Cad.Run("ShowZHAll", Tagged);
            // Renumbering gives 1#楼 order 1, 2#楼 order 2 and 门卫 order 3.
            Assert.Equal("11#楼 22#楼 3门卫", Names());
            Assert.Contains(";order;3;", Cad.Tag("A3"));
            Assert.Equal("C1 C2", string.Join(" ", KZXDataGridView.kzxs.Select(k => k.handle)));
            Assert.True(Cad.Open<TextStyleTable>(Cad.Db.TextStyleTableId).Has("华文细黑"));
            var dims = Cad.Open<DimStyleTable>(Cad.Db.DimStyleTableId);
            Assert.All(new[] { "平行", "垂直", "边长", "无引线" }, n => Assert.True(dims.Has(n)));
        }

        [Fact]
        public void ZH_tags_the_picked_text_as_the_next_name()
        {
            // The text at 161,11 is A7, which becomes 3#楼 with order 4, after the three existing
            // names.
            string output = Cad.Run("ShowZH\nPICK 161,11\nZH", Tagged);
            Assert.Contains("添加选中的幢号:3#楼", output);
            Assert.StartsWith("666;13;zh;3#楼;", Cad.Tag("A7"));
            Assert.Contains(";order;4;", Cad.Tag("A7"));
            Assert.Equal("A1 A2 A3 A7", Cad.Group(ZHTreeView.groupNameZH));
            Assert.Equal("A7", Cad.Group("A7"));
        }

        [Fact]
        public void The_default_menu_tags_and_untags_the_name_under_the_cursor_and_leaves_empty_space()
        {
            // 新会话：插件在首次 ShowZH 时才跟踪当前图形的光标（PointMonitor）
            typeof(ghcl6).GetField("bDefMenuAdded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            // The menu items first run over empty space at 300,300, which must change nothing.
            // PICK 161,11 followed by a bare PICK then leaves the cursor over A7 with nothing
            // selected.
            string output = Cad.Run("ShowZH\nPICK 300,300\n@menu 鼠标处文字添加幢号属性\n@menu 取消鼠标处幢号属性\nPICK 161,11\nPICK\n@menu 鼠标处文字添加幢号属性", Tagged);
            Assert.Contains("添加鼠标处幢号：3#楼", output);
            Assert.StartsWith("666;13;zh;3#楼;", Cad.Tag("A7"));
            Assert.Contains(";order;4;", Cad.Tag("A7"));
            Assert.Equal("A1 A2 A3 A7", Cad.Group(ZHTreeView.groupNameZH));
            Assert.Equal("A7", Cad.Group("A7"));
            Cad.More("PICK 61,11\nPICK\n@menu 取消鼠标处幢号属性");
            // Untagging A2 removes it from the shared group and empties its own group.
            Assert.DoesNotContain(";13;", Cad.Tag("A2"));
            Assert.Equal("A1 A3 A7", Cad.Group(ZHTreeView.groupNameZH));
            Assert.Equal("", Cad.Group("A2"));
        }

        [Fact]
        public void UZH_from_the_text_menu_asks_before_untagging_several_names()
        {
            // The window selects the names A1 and A2; the first confirmation is cancelled.
            string output = Cad.Run("ShowZH\nPICK W 0,5 100,15\n@menu 取消幢号属性\n@cancel", Tagged);
            Assert.Contains("操作取消", output);
            Assert.StartsWith("666;13;", Cad.Tag("A1"));
            output = Cad.More("@menu 取消幢号属性\n@ok");
            Assert.Contains("取消2个幢号文字", output);
            // An untagged entity keeps the tag with its type and name fields emptied.
            Assert.Equal("666;;zh;;", Cad.Tag("A1"));
            Assert.Equal("666;;zh;;", Cad.Tag("A2"));
            Assert.Equal("A3", Cad.Group(ZHTreeView.groupNameZH));
            Assert.Equal("门卫", string.Join(" ", ZHTreeView.zhs.Select(z => z.text)));
        }

        [Fact]
        public void UGHCL_from_the_entity_menu_untags_outlines_and_points()
        {
            // The outline at 70,30 (B2) and the point at 50,-0.5 (D1) are untagged together, while
            // name A2 stays.
            string output = Cad.Run("AddContextMenuSetZH\nShowZH\nPICK 70,30\nPICK 50,-0.5\n@menu 取消规划测量属性", Tagged);
            Assert.Contains("取消2个规划测量属性", output);
            Assert.Equal("666;;zh;;", Cad.Tag("B2"));
            Assert.Equal("666;;zh;;", Cad.Tag("D1"));
            Assert.StartsWith("666;13;zh;1#楼;", Cad.Tag("A2"));
        }

        [Fact]
        public void ShowAttr_pane_edits_the_picked_entity_or_the_values_of_several()
        {
            Cad.Run("ShowAttr\n@tab 属性\nPICK 50,-0.5", Tagged);
            Form palette = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => Cad.Find(f, "comboBoxType") != null);
            // Picking the point at 50,-0.5 fills the pane with its type, building and point
            // number.
            Assert.Equal("定位点号 1#楼 J1", string.Join(" ", new[] { "comboBoxType", "comboBoxZH", "textBoxDH" }.Select(n => Cad.Find(palette, n).Text)));
            // A bare PICK clears the selection before the next pick, so the edit applies only to
            // B1.
            Cad.More("PICK\nPICK 0,15\n@textBoxExplain=北侧外墙\n@comboBoxZH=门卫\n@click buttonApply");
            Assert.StartsWith("666;1;zh;门卫;", Cad.Tag("B1"));
            Assert.Contains(";explain;北侧外墙;", Cad.Tag("B1"));
            // With two names selected, the pane writes the explanation to both but keeps each
            // building name.
            Cad.More("PICK\nPICK W 0,5 100,15\n@textBoxExplain=多选\n@comboBoxZH=门卫\n@click buttonApply");
            Assert.StartsWith("666;13;zh;2#楼;", Cad.Tag("A1"));
            Assert.Contains(";explain;多选;", Cad.Tag("A1"));
            Assert.Contains(";explain;多选;", Cad.Tag("A2"));
        }

        [Fact]
        public void Palette_row_header_and_detail_grids_select_the_entities_of_a_building()
        {
            // The row header of row 0 selects every entity tagged for that building and zooms the
            // view to them, replacing the earlier zoom window.
            Cad.Run("ShowZH\nZOOM\nW\n150,0\n170,20\n@grid dataGridViewZH rowheader 0", Tagged);
            Assert.Equal("A2 B4 D1 E1", Cad.PickedHandles());
            using (ViewTableRecord view = Cad.Doc.Editor.GetCurrentView())
                Assert.Equal("(60,10) 200", view.CenterPoint + " " + view.Width);
            // Double-clicking column 1 of row 0 adds the outline B2 to the selection.
            Cad.More("@grid dataGridViewZH dblclick 0 1");
            Assert.Equal("A2 B2 B4 D1 E1", Cad.PickedHandles());
            Cad.More("@grid dataGridViewZTBD select 0");
            Assert.Equal("B2", Cad.PickedHandles());
            Cad.More("@grid dataGridViewBuilding select 0");
            Assert.Equal("B4", Cad.PickedHandles());
            Cad.More("@grid dataGridViewDH select 0");
            Assert.Equal("D1", Cad.PickedHandles());
            Cad.More("@grid dataGridViewDIM select 0");
            Assert.Equal("E1", Cad.PickedHandles());
        }

        [Fact]
        public void Palette_order_header_click_keeps_the_rows_on_the_buildings_they_select()
        {
            // After two clicks on the 序号 header, row 0 shows 1#楼, and its row header still selects
            // that building's entities.
            Cad.Run("ShowZH\n@grid dataGridViewZH header 序号\n@grid dataGridViewZH header 序号\n@grid dataGridViewZH rowheader 0", Tagged);
            Assert.Equal("1#楼", Grid("dataGridViewZH")[1, 0].Value);
            Assert.Equal("A2 B4 D1 E1", Cad.PickedHandles());
        }

        [Fact]
        public void Palette_rename_and_reorder_write_the_drawing()
        {
            // Renames row 0 to 9#楼, then sets the order of row 2 to 1, which moves 门卫 to the
            // front.
            string output = Cad.Run("ShowZH\n@grid dataGridViewZH cell 0 1 9#楼\n@grid dataGridViewZH cell 2 0 1", Tagged);
            Assert.Contains("幢号: 1#楼 修改为: 9#楼", output);
            Assert.Contains("命令: REDRAW\n", output);
            Assert.Equal("9#楼", ((DBText)Cad.Ent("A2")).TextString);
            Assert.StartsWith("666;13;zh;9#楼;", Cad.Tag("A2"));
            // The rename reaches each entity tagged with the old name, including the dim2 field of
            // dimension E1.
            Assert.All(new[] { "B2", "B4", "D1" }, h => Assert.Contains(";zh;9#楼;", Cad.Tag(h)));
            Assert.Contains(";dim2;9#楼;", Cad.Tag("E1"));
            Assert.Equal("1门卫 29#楼 32#楼", Names());
            Assert.Contains(";order;1;", Cad.Tag("A3"));
            Assert.Contains(";order;3;", Cad.Tag("A1"));
        }

        [Fact]
        public void Palette_refuses_an_empty_or_taken_name_and_an_order_below_one()
        {
            // An empty name, a taken name and order 0 are each refused with a message box answered
            // @ok.
            string output = Cad.Run("ShowZH\n@grid dataGridViewZH cell 0 1\n@ok\n@grid dataGridViewZH cell 0 1 2#楼\n@ok\n@grid dataGridViewZH cell 0 0 0\n@ok", Tagged);
            Assert.Contains("[消息框] 幢名不可以为空!", output);
            Assert.Contains("[消息框] 幢名存在重复!", output);
            Assert.Contains("[消息框] 无效的顺序号，需要大于0!", output);
            Assert.Equal("1#楼", ((DBText)Cad.Ent("A2")).TextString);
            // After the refusals the drawing and the list are unchanged.
            Assert.Equal("11#楼 22#楼 3门卫", Names());
        }

        [Fact]
        public void Palette_remove_untags_a_building_and_remove_all_the_rest()
        {
            // Removes row 1, 2#楼, which untags its text A1 and outline B1 and moves 门卫 up to order
            // 2.
            Cad.Run("ShowZH\n@tab 幢相关\n@grid dataGridViewZH rowheader 1\n@click btnDelZH", Tagged);
            Assert.Equal("666;;zh;;", Cad.Tag("A1"));
            Assert.Equal("666;;zh;;", Cad.Tag("B1"));
            Assert.Equal("11#楼 2门卫", Names());
            Assert.Contains(";order;2;", Cad.Tag("A3"));
            Assert.Equal("A2 A3", Cad.Group(ZHTreeView.groupNameZH));
            Cad.More("@click buttonDelAllZH");
            Assert.Empty(ZHTreeView.zhs);
            Assert.Equal("666;;zh;;", Cad.Tag("A2"));
            Assert.Equal("666;;zh;;", Cad.Tag("B4"));
            Assert.Equal("", Cad.Group(ZHTreeView.groupNameZH));
        }

        [Fact]
        public void Palette_dimension_grid_writes_tick_position_and_compared_distance()
        {
            // Sets the two tick cells and the position of dimension row 0, then a distance that is
            // stored rounded to three decimals, 12.346.
            Cad.Run("ShowZH\n@grid dataGridViewZH rowheader 0\n@grid dataGridViewDIM cell 0 0 1\n@grid dataGridViewDIM cell 0 1 外\n@grid dataGridViewDIM cell 0 比对距离 12.3456", Tagged);
            Assert.Contains(";dim1out;0;dim2out;1;dimpos;外;", Cad.Tag("E1"));
            Assert.Contains(";comparedis;12.346;", Cad.Tag("E1"));
            Assert.Equal("外", ((AlignedDimension)Cad.Ent("E1")).Suffix);
        }

        [Fact]
        public void Palette_dimension_grid_puts_back_a_compared_distance_that_is_no_number()
        {
            // "abc" and then an empty value each put back the last good value without an
            // exception.
            string output = Cad.Run("ShowZH\n@grid dataGridViewZH rowheader 0\n@grid dataGridViewDIM cell 0 比对距离 12.3456\n@grid dataGridViewDIM cell 0 比对距离 abc\n@grid dataGridViewDIM cell 0 比对距离", Tagged);
            Assert.DoesNotContain("Exception", output);
            Assert.Equal("12.346", Grid("dataGridViewDIM")["比对距离", 0].Value);
            Assert.Contains(";comparedis;12.346;", Cad.Tag("E1"));
        }

        [Fact]
        public void Palette_refresh_buttons_rescan_names_and_control_lines()
        {
            // Tags A7 as a name and the line at -40,-40 as a control line through the pane; the
            // lists stay as they were until refreshed.
            Cad.Run("ShowZHAll\n@tab 属性\nPICK 161,11\n@comboBoxType=幢名\n@click buttonApply\nPICK\nPICK -40,-40\n@comboBoxType=控制线\n@click buttonApply", Tagged);
            Assert.Equal(3, ZHTreeView.zhs.Count);
            Assert.Equal(2, KZXDataGridView.kzxs.Count);
            Cad.More("@tab 幢相关\n@click buttonRefresh\n@tab 控制线\n@click buttonRefresh");
            Assert.Contains(ZHTreeView.zhs, z => z.text == "3#楼");
            Assert.Equal(3, KZXDataGridView.kzxs.Count);
        }

        [Fact]
        public void CreateKZX_tags_the_lines_of_the_control_layer_and_lists_them()
        {
            // Only C1 lies on the control layer of Raw.
            string output = Cad.Run("CreateKZX", Raw);
            Assert.Contains("共找到1条控制线", output);
            Assert.StartsWith("666;10;", Cad.Tag("C1"));
            Assert.Equal("C1", KZXDataGridView.kzxs.Single().handle);
        }

        [Fact]
        public void ShowKZX_grid_selects_and_removes_control_lines()
        {
            // Selecting grid rows 0 and 1 selects C1 and C2 in the drawing; row 1 is then removed
            // alone.
            Cad.Run("ShowKZX\n@tab 控制线\n@grid dataGridViewKZXSummary select 0,1", Tagged);
            Assert.Equal("C1 C2", Cad.PickedHandles());
            Cad.More("@grid dataGridViewKZXSummary select 1\n@click btnDelZH");
            Assert.Equal("666;;zh;;", Cad.Tag("C2"));
            Assert.Equal("C1", KZXDataGridView.kzxs.Single().handle);
        }

        [Fact]
        public void ShowKZX_grid_removes_all_selected_control_lines()
        {
            // Removing two selected rows at once asks no question and empties the list.
            string output = Cad.Run("ShowKZX\n@tab 控制线\n@grid dataGridViewKZXSummary select 0,1\n@click btnDelZH", Tagged);
            Assert.DoesNotContain("[对话框]", output);
            Assert.Equal("666;;zh;;", Cad.Tag("C1"));
            Assert.Equal("666;;zh;;", Cad.Tag("C2"));
            Assert.Empty(KZXDataGridView.kzxs);
        }

        [Fact]
        public void CreateBuilding_tags_the_outlines_and_blocks_around_the_names()
        {
            // CreateBuilding needs the names that CreateZH makes first.
            string output = Cad.Run("CreateZH\nCreateBuilding", Raw);
            Assert.Contains("共取4个建筑关联块", output);
            Assert.StartsWith("666;1;zh;2#楼;", Cad.Tag("B1"));
            Assert.StartsWith("666;1;zh;1#楼;", Cad.Tag("B2"));
            Assert.StartsWith("666;1;zh;门卫;", Cad.Tag("B3"));
            Assert.StartsWith("666;1;zh;3#楼;", Cad.Tag("B5"));
        }

        [Fact]
        public void CreateBuilding_needs_names_and_refuses_duplicates()
        {
            // Without CreateZH the command refuses. In Tagged, naming the text at 161,61 gives a
            // duplicate name, so B1 keeps its tag.
            string output = Cad.Run("ShowZH\nCreateBuilding", Raw);
            Assert.Contains("[提示] 请先生成幢号：CreateZH", output);
            output = Cad.Run("ShowZH\nPICK 161,61\nZH\nPICK\nCreateBuilding", Tagged);
            Assert.Contains("[提示] 幢名文字列表中存在重复的幢名，请先确保幢名无重复", output);
            Assert.Equal("666;1;zh;2#楼;", Cad.Tag("B1"));
        }

        [Fact]
        public void WriteZHtoaxis_gives_the_lines_inside_a_building_extent_its_name()
        {
            // The tagged outline spans x 0..100 and y 0..50, so F1 and F2 lie inside it and F3, at
            // x 200..300, lies outside.
            string output = Cad.Run("WriteZHtoaxis", @"<Drawing><Block Name=""*Model_Space"">
  <Polyline Closed=""true""><XData App=""ghcl6""><V Code=""1000"">666;16;zh;1#楼;</V></XData><Vertex P=""0,0"" /><Vertex P=""100,0"" /><Vertex P=""100,50"" /><Vertex P=""0,50"" /></Polyline>
  <Line Handle=""F1"" StartPoint=""10,5,0"" EndPoint=""10,45,0"" /><Line Handle=""F2"" StartPoint=""5,20,0"" EndPoint=""95,20,0"" /><Line Handle=""F3"" StartPoint=""200,20,0"" EndPoint=""300,20,0"" />
</Block></Drawing>");
            Assert.Contains("有幢范围 1个；赋幢号实体2个。", output);
            Assert.Contains(";zh;1#楼;", Cad.Tag("F1"));
            Assert.Contains(";zh;1#楼;", Cad.Tag("F2"));
            Assert.Equal("", Cad.Tag("F3"));
        }

        [Fact]
        public void DelPoxyEntity_erases_the_proxy_entities()
        {
            // Two proxy entities and a line; only the proxies are erased.
            string output = Cad.Run("DelPoxyEntity", @"<Drawing><Block Name=""*Model_Space"">
  <ProxyEntity OriginalClassName=""AcDbZombie"" MinPoint=""0,0,0"" MaxPoint=""1,1,0"" /><ProxyEntity OriginalClassName=""AcDbZombie"" MinPoint=""5,5,0"" MaxPoint=""6,6,0"" /><Line StartPoint=""0,0,0"" EndPoint=""9,9,0"" />
</Block></Drawing>");
            Assert.Contains("共有代理实体2个。", output);
            Assert.Empty(Cad.Ents<ProxyEntity>());
            Assert.Single(Cad.Ents<Line>());
        }
    }
}
