/*
 * Tests for the point-number (dh block) and dimension-tagging commands, each driven through
 * Cad.Run with a script of commands and prompt answers, one per line, against either a named
 * drawing file or an inline XML drawing. Results are checked through the entities left in the
 * database, their attributes, the string read back by Cad.Tag, the command output and the
 * selection set. Commands that depend on building names run CreateZH and CreateBuilding first, so
 * that CreateDH and CreateDIM see named outlines.
 */
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace garsarex.Tests
{
    /// <summary>点号与标注：CreateDH、DH、BDH、SortDH、ShowDH、SelectDH、DrawPoint、dh1、SelectTextInCircle、CreateDIM…setdim。</summary>
    public class PointsTests
    {
        /// <summary>
        /// Site holds the plain outlines, names and dimensions that the Create commands work on.
        /// Tagged already holds tagged points and dimensions for the commands that renumber, list
        /// or rescale them.
        /// </summary>
        const string Site = "points-site.dwg", Tagged = "points-tagged.dwg";

        /// <summary>
        /// Matches a dh block by its exact insertion point. Single throws when there is no such
        /// block or more than one, so each lookup also asserts that exactly one point sits there.
        /// </summary>
        static BlockReference Dh(double x, double y) => Cad.Ents<BlockReference>().Single(b => b.Name == "dh" && b.Position.IsEqualTo(new Point3d(x, y, 0)));

        /// <summary>
        /// Matches by exact equality of the two extension-point X values and takes the first hit.
        /// Tests pass the X values in the same order the dimension was drawn.
        /// </summary>
        static AlignedDimension Dim(double x1, double x2) => Cad.Ents<AlignedDimension>().First(d => d.XLine1Point.X == x1 && d.XLine2Point.X == x2);

        [Fact]
        public void CreateDH_puts_points_on_the_outline_corners_of_the_coordinate_texts()
        {
            // The tag stores the drawing coordinates swapped: the point at x=30, y=20 is written
            // as xx 20.000 and yy 30.000.
            string output = Cad.Run("CreateZH\nCreateBuilding\nCreateDH", Site);
            Assert.Contains("总图共找到2个规划定位点，程序自动生成2个点号。", output);
            BlockReference p = Dh(30, 20);
            Assert.Equal(GHCLENT.layer_dw_dh, p.Layer);
            Assert.Equal("1#楼", Cad.Att(p, "ZH"));
            Assert.StartsWith("666;8;zh;1#楼;dh;1;xx;20.000;yy;30.000;", Cad.Tag(p));
            Assert.StartsWith("666;8;zh;2#楼;dh;2;", Cad.Tag(Dh(50, 20)));
            Assert.Contains(Cad.Ents<DBText>(), t => Cad.Tag(t).StartsWith("666;9;zh;1#楼;xx;20.000;"));
        }

        [Fact]
        public void CreateDH_with_points_there_asks_and_makes_them_anew()
        {
            // The second CreateDH finds existing points and shows a confirmation. Clicking OK
            // rebuilds them, so the count stays at 2 rather than growing to 4.
            string output = Cad.Run("CreateZH\nCreateBuilding\nCreateDH\nCreateDH\n@click buttonOK", Site);
            Assert.Contains("@click buttonOK", output);
            Assert.EndsWith("程序自动生成2个点号。", output.Trim());
            Assert.Equal(2, Cad.Ents<BlockReference>().Count(b => b.Name == "dh"));
        }

        [Fact]
        public void CreateDH_takes_coordinate_blocks_and_numbers_control_line_points_K()
        {
            // The zb block at (33,3) reads X=0, Y=30, which fits the swapped convention for the
            // outline corner (30,0). The one at (60,43) labels the control-line point (60,40),
            // which gets a K number.
            string output = Cad.Run("CreateZH\nCreateKZX\nCreateBuilding\nCreateDH", @"<Drawing><Layer Name=""规划控制线"" />
  <Block Name=""zb""><Circle Radius=""0.5"" /><AttributeDefinition Tag=""X"" Height=""1"" /><AttributeDefinition Tag=""Y"" Height=""1"" /></Block>
  <Block Name=""*Model_Space"">
    <Polyline Closed=""true""><Vertex P=""0,0"" /><Vertex P=""30,0"" /><Vertex P=""30,20"" /><Vertex P=""0,20"" /></Polyline>
    <DBText Position=""10,10,0"" Height=""2"" TextString=""1#楼"" />
    <BlockReference Name=""zb"" Position=""33,3,0""><AttributeReference Tag=""X"" TextString=""X=0.000"" /><AttributeReference Tag=""Y"" TextString=""Y=30.000"" /></BlockReference>
    <Polyline Layer=""规划控制线""><Vertex P=""-10,40"" /><Vertex P=""100,40"" /></Polyline>
    <BlockReference Name=""zb"" Position=""60,43,0""><AttributeReference Tag=""X"" TextString=""X=40.000"" /><AttributeReference Tag=""Y"" TextString=""Y=60.000"" /></BlockReference>
  </Block></Drawing>");
            Assert.Contains("总图共找到2个规划定位点，程序自动生成2个点号。", output);
            Assert.StartsWith("666;8;zh;1#楼;dh;1;", Cad.Tag(Dh(30, 0)));
            Assert.Equal("K1", Cad.Att(Dh(60, 40), "DH"));
            Assert.Equal(62, Dh(60, 40).ColorIndex);
        }

        [Fact]
        public void CreateDH_and_CreateDIM_without_names_ask_for_them_first()
        {
            // On an empty drawing both commands stop early. The two prompts differ only in their
            // final mark, which tells apart which command printed which, and no block is inserted.
            string output = Cad.Run("ShowZH\nCreateDH\nCreateDIM", "<Drawing/>");
            Assert.Contains("[提示] 请先提取幢号！", output);
            Assert.Contains("[提示] 请先提取幢号。", output);
            Assert.Empty(Cad.Ents<BlockReference>());
        }

        [Fact]
        public void DH_numbers_the_points_clicked_with_the_name_of_their_outline()
        {
            // The number 5 is typed first, then one point is clicked on each outline and the list
            // ends with a blank line. Numbering goes up by one per click, and each point takes the
            // name of the outline it lies on.
            Cad.Run("DH\n5\n29,19\n51,19\n", Tagged);
            Assert.Equal("5", Cad.Att(Dh(29, 19), "DH"));
            Assert.StartsWith("666;8;zh;1#楼;dh;5;", Cad.Tag(Dh(29, 19)));
            Assert.Equal("2#楼", Cad.Att(Dh(51, 19), "ZH"));
            Assert.Equal("6", Cad.Att(Dh(51, 19), "DH"));
        }

        [Fact]
        public void DH_with_a_prefix_pads_the_numbers_below_ten()
        {
            // With a letter prefix, numbers under ten are padded to two digits: W9 becomes W09,
            // and the next number is W10 with no padding needed.
            Cad.Run("DH\nW9\n29,19\n51,19\n", Tagged);
            Assert.Equal("W09", Cad.Att(Dh(29, 19), "DH"));
            Assert.Equal("W10", Cad.Att(Dh(51, 19), "DH"));
        }

        [Fact]
        public void DH_Enter_at_the_first_number_goes_on_after_the_highest()
        {
            // An empty answer starts from one past the highest existing number. Tagged holds
            // points 1 and 2, so this one gets 3.
            string output = Cad.Run("DH\n\n29,19\n", Tagged);
            Assert.Contains("当前起始：3", output);
            Assert.Equal("3", Cad.Att(Dh(29, 19), "DH"));
        }

        [Fact]
        public void BDH_inserts_the_typed_numbers()
        {
            // Number and point prompts alternate, and two empty answers end the command. A point
            // placed away from any outline gets a tag with no zh part.
            Cad.Run("BDH\nK7\n140,10\nK8\n141,10\n\n\n", Tagged);
            Assert.Equal("K7", Cad.Att(Dh(140, 10), "DH"));
            Assert.StartsWith("666;8;dh;K8;", Cad.Tag(Dh(141, 10)));
        }

        [Fact]
        public void SortDH_renumbers_the_points_by_building_order()
        {
            // Renumbering follows building order, so the 1#楼 point becomes 1 and the 2#楼 point
            // becomes 2.
            string output = Cad.Run("SortDH", Tagged);
            Assert.Contains("按幢号重新编排2个点号。", output);
            Assert.Equal("1", Cad.Att(Dh(30, 20), "DH"));
            Assert.StartsWith("666;8;zh;2#楼;dh;2;", Cad.Tag(Dh(50, 20)));
        }

        [Fact]
        public void ShowDH_lists_all_points_in_the_palette_sorted()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => Cad.Find(f, "dataGridViewDH") != null).ToList()) f.Close();   // 侧栏已关闭：ShowDH 应打开它
            // The points are inserted as 2 at (140,10) and 1 at (150,10). The second ShowDH lists
            // them sorted by number, so grid row 1 is point 2, and GetXD prints its xdata string
            // under group code 1000.
            string output = Cad.Run("ShowDH\nBDH\n2\n140,10\n1\n150,10\n\n\nShowDH\n@grid dataGridViewDH select 1\nGetXD", Site);
            var grid = (DataGridView)Application.OpenForms.Cast<Control>().Select(f => Cad.Find(f, "dataGridViewDH")).First(c => c != null);
            Assert.True(grid.Visible);
            // Each grid row shows the swapped coordinates: the point at (150,10) appears as X
            // 10.000 and Y 150.000.
            Assert.Equal(new[] { "1 10.000 150.000", "2 10.000 140.000" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["点号"].Value + " " + r.Cells["定位X"].Value + " " + r.Cells["定位Y"].Value));
            Assert.Contains("1000:666;8;dh;2;", output);
        }

        [Fact]
        public void SelectDH_selects_all_points()
        {
            Assert.Contains("总共选中2个点号", Cad.Run("SelectDH", Tagged));
            // Compares against every block reference in Tagged, so the dh points must be the only
            // block references in that drawing.
            Assert.Equal(Cad.Ents<BlockReference>().Select(b => b.ObjectId), Cad.Picked());
        }

        [Fact]
        public void DrawPoint_draws_the_grid_rows_and_reads_all_points_back()
        {
            // Row 0 is P1 at X 300, Y 400 with colour 5, and row 1 is P2 at X 20, Y 80. Draw
            // places 2 points. Get reloads the grid with every point in the drawing, which is 4.
            // Drawing again places all 4, so P1 now appears twice at (400,300).
            string output = Cad.Run("DrawPoint\n@grid dataGridViewCoord cell 0 点号 P1\n@grid dataGridViewCoord cell 0 X 300\n@grid dataGridViewCoord cell 0 Y 400\n"
                + "@grid dataGridViewCoord cell 0 色号 5\n@grid dataGridViewCoord cell 1 点号 P2\n@grid dataGridViewCoord cell 1 X 20\n@grid dataGridViewCoord cell 1 Y 80\n"
                + "@click buttonDraw\n@click buttonGet\n@click buttonDraw", Tagged);
            Assert.Contains("共2条记录；成功展点2个。", output);
            Assert.Contains("共取4个点坐标。", output);
            Assert.Contains("共4条记录；成功展点4个。", output);
            BlockReference p = Cad.Ents<BlockReference>().First(b => b.Position.IsEqualTo(new Point3d(400, 300, 0)));
            Assert.Equal(5, p.ColorIndex);
            Assert.StartsWith("666;8;dh;P1;xx;300;yy;400;", Cad.Tag(p));
            // Two blocks at (400,300) carry P1 and colour 5: the first Draw made one and the
            // second Draw made the other.
            Assert.Equal(2, Cad.Ents<BlockReference>().Count(b => b.Position.IsEqualTo(new Point3d(400, 300, 0)) && Cad.Att(b, "DH") == "P1" && b.ColorIndex == 5));
            // P2 maps to drawing point (80,20), which lies within the 2#楼 outline, so it takes
            // that name.
            Assert.Equal("2#楼", Cad.Att(Cad.Ents<BlockReference>().First(b => b.Position.IsEqualTo(new Point3d(80, 20, 0))), "ZH"));
        }

        [Fact]
        public void dh1_inserts_the_number_and_a_text_and_stops_at_a_cancelled_point()
        {
            // The first dh1 inserts P9 at (120,120) together with a text on layer dh. The second
            // dh1 is cancelled at its point prompt, so only one dh block exists afterwards.
            Cad.Run("dh1\n120,120\nP9\ndh1\n*Cancel*", Site);
            Assert.Equal("P9", Cad.Att(Dh(120, 120), "DH"));
            Assert.Contains(Cad.Ents<DBText>(), t => t.TextString == "P9" && t.Layer == "dh");
            Assert.Single(Cad.Ents<BlockReference>(), b => b.Name == "dh");
        }

        [Fact]
        public void SelectTextInCircle_selects_the_texts_in_small_circles()
        {
            // Only the text J1 in Site lies inside a small circle, so the selection holds that
            // single text.
            Assert.Contains("共选择1个圆内文字。", Cad.Run("SelectTextInCircle", Site));
            Assert.Equal(new[] { Cad.Ents<DBText>().Single(t => t.TextString == "J1").ObjectId }, Cad.Picked());
        }

        [Fact]
        public void CreateDIM_tags_the_dimensions_between_buildings()
        {
            Cad.Run("CreateZH\nCreateBuilding\nCreateDIM", Site);
            AlignedDimension d = Dim(30, 50);
            // Both ends of the Site dimension touch named outlines, so the tag carries dim1, dim2
            // and dimout 3, and the suffix is written as 外.
            Assert.StartsWith("666;6;zh;1#楼;dim1;1#楼;dim2;2#楼;dimout;3;", Cad.Tag(d));
            Assert.Equal("外", d.Suffix);
            Assert.Equal(GHCLENT.layer_dw_dim, d.Layer);
        }

        [Fact]
        public void CreateDIM_takes_a_dimension_from_the_middle_of_an_arc_of_an_outline()
        {
            // 1#楼 东边为半圆弧（凸度 1），弧中点 (40,10) 到空地 (60,10) 的标注
            string output = Cad.Run("CreateZH\nCreateBuilding\nCreateDIM", @"<Drawing><DimStyle Name=""平行"" Dimscale=""1"" Dimtxt=""3"" /><Block Name=""*Model_Space"">
    <Polyline Closed=""true""><Vertex P=""0,0"" /><Vertex P=""30,0"" Bulge=""1"" /><Vertex P=""30,20"" /><Vertex P=""0,20"" /></Polyline>
    <DBText Position=""10,10,0"" Height=""2"" TextString=""1#楼"" />
    <AlignedDimension XLine1Point=""40,10,0"" XLine2Point=""60,10,0"" DimLinePoint=""50,12,0"" />
  </Block></Drawing>");
            Assert.Contains("共选出1个幢相关间距标注。", output);
            // The end at (60,10) lies on open ground, so the tag has dim1 but no dim2, and dimout
            // is 1 because the first extension point is the one on the arc.
            Assert.StartsWith("666;6;dim1;1#楼;dimout;1;", Cad.Tag(Dim(40, 60)));
        }

        [Fact]
        public void CreateDIMbak_types_a_dimension_with_one_end_on_an_outline_by_that_end()
        {
            Cad.Run("CreateZH\nCreateBuilding\nCreateDIMbak", @"<Drawing><DimStyle Name=""平行"" Dimscale=""1"" Dimtxt=""3"" /><Block Name=""*Model_Space"">
    <Polyline Closed=""true""><Vertex P=""0,0"" /><Vertex P=""30,0"" /><Vertex P=""30,20"" /><Vertex P=""0,20"" /></Polyline>
    <DBText Position=""10,10,0"" Height=""2"" TextString=""1#楼"" />
    <AlignedDimension XLine1Point=""30,10,0"" XLine2Point=""60,10,0"" DimLinePoint=""45,12,0"" />
    <AlignedDimension XLine1Point=""60,5,0"" XLine2Point=""30,5,0"" DimLinePoint=""45,3,0"" />
  </Block></Drawing>");
            // dimout follows which end lies on the outline. The first dimension starts at x=30 on
            // the east side and gets 1. The second ends there and gets 2.
            Assert.Contains(";dimout;1;", Cad.Tag(Dim(30, 60)));
            Assert.Contains(";dimout;2;", Cad.Tag(Dim(60, 30)));
        }

        [Fact]
        public void CreateDIM_leaves_a_dimension_that_passes_clear_of_the_outlines()
        {
            // The diagonal dimension lies on x+y=80 and passes clear of the corner (30,30), where
            // x+y is 60, so it is left with an empty tag.
            string output = Cad.Run("CreateZH\nCreateBuilding\nCreateDIM", @"<Drawing><DimStyle Name=""平行"" Dimscale=""1"" Dimtxt=""3"" /><Block Name=""*Model_Space"">
    <Polyline Closed=""true""><Vertex P=""0,0"" /><Vertex P=""30,0"" /><Vertex P=""30,30"" /><Vertex P=""0,30"" /></Polyline>
    <Polyline Closed=""true""><Vertex P=""100,0"" /><Vertex P=""130,0"" /><Vertex P=""130,30"" /><Vertex P=""100,30"" /></Polyline>
    <DBText Position=""10,10,0"" Height=""2"" TextString=""1#楼"" /><DBText Position=""110,10,0"" Height=""2"" TextString=""2#楼"" />
    <AlignedDimension XLine1Point=""30,10,0"" XLine2Point=""100,10,0"" DimLinePoint=""60,12,0"" />
    <AlignedDimension XLine1Point=""25,55,0"" XLine2Point=""55,25,0"" DimLinePoint=""41,56,0"" />
  </Block></Drawing>");
            Assert.Contains("共选出2个幢相关间距标注。", output);
            Assert.StartsWith("666;6;zh;1#楼;dim1;1#楼;dim2;2#楼;dimout;3;", Cad.Tag(Dim(30, 100)));
            Assert.Equal("", Cad.Tag(Dim(25, 55)));
        }

        [Fact]
        public void CreateDIMbak_tags_the_dimensions_between_buildings()
        {
            string output = Cad.Run("CreateZH\nCreateBuilding\nCreateDIMbak", Site);
            Assert.Contains("共取1个四至间距", output);
            Assert.StartsWith("666;6;zh;1#楼;dim1;1#楼;dim2;2#楼;dimout;3;", Cad.Tag(Dim(30, 50)));
            Assert.Equal("外", Dim(30, 50).Suffix);
        }

        [Fact]
        public void RefreshDIM_tags_a_dimension_from_a_building_line_as_axis()
        {
            // The dimension from x=100 to 120 in Tagged is read as running from 1#楼 to a control
            // line. Its position is recorded as 轴 and its suffix stays empty.
            Cad.Run("RefreshDIM", Tagged);
            AlignedDimension d = Dim(100, 120);
            Assert.StartsWith("666;6;zh;1#楼;dim1;1#楼;dim2;控制线;", Cad.Tag(d));
            Assert.Contains("dimpos;轴;", Cad.Tag(d));
            Assert.Equal(GHCLENT.layer_dw_dim, d.Layer);
            Assert.Equal("", d.Suffix);
        }

        [Fact]
        public void SetSuffix_writes_the_position_of_tagged_dimensions()
        {
            string output = Cad.Run("SetSuffix", Tagged);
            // Tagged holds one dimension with a position and one without, and the output reports
            // both counts.
            Assert.Contains("共有1 个对齐标注已设定（轴外挂檐）； 还有 1 个未设定。", output);
            Assert.Equal("外", Dim(30, 50).Suffix);
        }

        [Fact]
        public void SelectNoAtt_normalises_the_drawing_and_selects_untagged_entities()
        {
            // Besides selecting, the command moves building-name texts to layer_zh and restyles
            // the loose text 杂项. The two untagged entities are compared in handle order.
            string output = Cad.Run("SelectNoAtt", Tagged);
            Assert.Contains("共有2个实体未赋属性。", output);
            Assert.All(Cad.Ents<DBText>().Where(t => t.TextString.EndsWith("#楼")), t => Assert.Equal(GHCLENT.layer_zh, t.Layer));
            Assert.Equal("华文细黑", Cad.Ents<DBText>().Single(t => t.TextString == "杂项").TextStyleName);
            Assert.Equal(new[] { Dim(100, 120).ObjectId, Cad.Ents<DBText>().Single(t => t.TextString == "杂项").ObjectId }, Cad.Picked().OrderBy(id => id.Handle.Value));
        }

        [Fact]
        public void SetPrintScale_multiplies_dim_scale_point_and_text_heights()
        {
            // The factors are 2 for dimensions, 2 for points and 3 for other text. The 1#楼 text
            // goes from height 2 to 6, and the first point attribute ends at height 4.
            string output = Cad.Run("SetPrintScale\n@textBoxDIM=2\n@textBoxDH=2\n@textBoxother=3\n@click buttonconfirm", Tagged);
            Assert.Contains("共调整点号2个", output);
            Assert.Equal(2, Cad.Open<DimStyleTableRecord>(Cad.Open<DimStyleTable>(Cad.Db.DimStyleTableId)["平行"]).Dimscale);
            Assert.Equal(6, Cad.Ents<DBText>().Single(t => t.TextString == "1#楼").Height);
            Assert.Equal(4, Cad.Open<AttributeReference>(Dh(30, 20).AttributeCollection[0]).Height);
        }

        [Fact]
        public void SetPrintScale_with_texts_picked_scales_only_those()
        {
            // PICK preselects the 1#楼 text at (11,11), so only it is scaled from 2 to 4 while 2#楼
            // stays at 2.
            string output = Cad.Run("PICK 11,11\nSetPrintScale\n@textBoxother=2\n@click buttonconfirm", Tagged);
            Assert.Contains("共调整选中文字1个", output);
            Assert.Equal(4, Cad.Ents<DBText>().Single(t => t.TextString == "1#楼").Height);
            Assert.Equal(2, Cad.Ents<DBText>().Single(t => t.TextString == "2#楼").Height);
        }

        [Fact]
        public void SetPrintScale_with_an_empty_factor_changes_nothing_until_confirmed_again()
        {
            // The empty point factor raises a FormatException and leaves no transaction open. The
            // second confirm with factor 1 then applies the dimension scale of 2.
            string output = Cad.Run("SetPrintScale\n@textBoxDIM=2\n@textBoxDH=\n@click buttonconfirm\n@textBoxDH=1\n@click buttonconfirm", Tagged);
            Assert.Contains("FormatException", output);
            Assert.Null(Cad.Db.TransactionManager.TopTransaction);
            Assert.Equal(2, Cad.Open<DimStyleTableRecord>(Cad.Open<DimStyleTable>(Cad.Db.DimStyleTableId)["平行"]).Dimscale);
        }

        [Fact]
        public void WriteBZ_writes_the_explanation_beside_the_longest_side()
        {
            // The explanation text goes to the assist-print layer, and its alignment point must
            // lie within 1e-6 of (15,1).
            Cad.Run("WriteBZ", Tagged);
            DBText t = Cad.Ents<DBText>().Single(x => x.TextString == "西侧说明");
            Assert.Equal(GHCLENT.layer_dw_asistprint, t.Layer);
            Assert.True(t.AlignmentPoint.DistanceTo(new Point3d(15, 1, 0)) < 1e-6);
            Assert.StartsWith("666;15;", Cad.Tag(t));
        }

        [Fact]
        public void BBC_dimensions_the_picked_polyline_side()
        {
            // Picking at (30,5) selects the outline side from (30,0) to (30,20), and the point
            // (35,-3) places the dimension, which uses the biancang style.
            Cad.Run("BBC\n30,5\n35,-3\n", Site);
            AlignedDimension d = Cad.Ents<AlignedDimension>().Single(x => x.Layer == "尺寸标注");
            Assert.Equal("biancang", d.DimensionStyleName);
            Assert.Equal(new Point3d(30, 0, 0), d.XLine1Point);
            Assert.Equal(new Point3d(30, 20, 0), d.XLine2Point);
        }

        [Fact]
        public void GetDim_copies_dimensions_on_the_four_lines()
        {
            // Exactly one dimension lands on the _设计_尺寸标注 layer, starting at (140,0).
            Cad.Run("GetDim", Site);
            Assert.Equal(new Point3d(140, 0, 0), Cad.Ents<AlignedDimension>().Single(d => d.Layer == "_设计_尺寸标注").XLine1Point);
        }

        [Fact]
        public void setdim_sets_the_dim_scale_from_the_title_block_width()
        {
            // The loop checks every dimension style in the table, not only the 平行 style.
            Cad.Run("setdim", Site);
            foreach (ObjectId id in Cad.Open<DimStyleTable>(Cad.Db.DimStyleTableId))
                Assert.Equal(2, Cad.Open<DimStyleTableRecord>(id).Dimscale);
        }
    }
}
