/*
 * Drives the plug-in's axis and building-outline commands through Cad.Run, then reads the results
 * back from the active drawing's model space. Cad.Run opens each drawing as d1.dwg, d2.dwg and so
 * on, loads the plug-in and plays a script. Results are judged mostly by the ghcl6 XData tag, a
 * semicolon-separated string. The asserts expect its second field to be 0 on bubbles, 2 on
 * single-drawing axes, 1 on copied site axes, 3 on placed outlines, 4 on appended lines and 17 on
 * level titles and frames. Scripts that place outlines chain the shared constants: prepare the
 * site drawing, window-pick the outline, then answer the dialog.
 */
using System.IO;
using System.Linq;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace garsarex.Tests
{
    /// <summary>轴线与单体图：WriteAxisNumber、ttt、RefreshAxis、ZTWriteAxisNumber、LocateAxis、AppendAxis、AddSingle、Locate、writeleveltoaxis 与 OutSelectForm。</summary>
    public class AxesTests
    {
        // 单体图（mm）：DOTE 轴线，轴号 1-3 为 _AXISO 块，A、B 为圆加文字；WALL 上闭合外框与一根补充线。
        // 总图（m）：1#楼 与转 30° 的 2#楼，文字在闭合线内，脚本先 CreateZH、CreateBuilding。
        const string Single = "axes-single.dwg", Site = "axes-site.dwg";
        /// <summary>
        /// Prepare switches to the second drawing, runs CreateZH and CreateBuilding there, and
        /// returns to the first so the next PICK and command act on the single drawing; Outline
        /// window-picks from (-100,-100) to (12100,8100) in the single drawing's units.
        /// </summary>
        const string Prepare = "DOC 2\nCreateZH\nCreateBuilding\nDOC 1\n", Outline = "PICK W -100,-100 12100,8100\n";
        /// <summary>
        /// The drawing combo gets d2.dwg, the name Cad.Run gives the second opened drawing, then
        /// the building combo gets 2#楼 and OK is clicked.
        /// </summary>
        const string Choose2 = "@comboBoxDWG=d2.dwg\n@comboBoxZH=2#楼\n@click buttonOK\n";

        /// <summary>
        /// Returns the field after the literal "axis" field, or null when the tag has none;
        /// "666;2;zh;1#楼;axis;A;" splits into ..., "axis", "A", "" and gives "A".
        /// </summary>
        static string Axis(Entity e) => Cad.Tag(e).Split(';').SkipWhile(s => s != "axis").Skip(1).FirstOrDefault();

        /// <summary>
        /// An untagged entity yields "" from Cad.Tag and never matches a non-empty prefix; results
        /// keep model-space order, which the sequence asserts rely on.
        /// </summary>
        static T[] Tagged<T>(string start) where T : Entity => Cad.Ents<T>().Where(e => Cad.Tag(e).StartsWith(start)).ToArray();

        /// <summary>
        /// The point's text is the failure message, so a mismatch shows where it actually landed.
        /// </summary>
        static void Near(double x, double y, Point3d p) => Assert.True(p.DistanceTo(new Point3d(x, y, 0)) < 0.001, p.ToString());

        [Fact]
        public void WriteAxisNumber_tags_the_axis_lines_2_and_the_bubbles_0()
        {
            Cad.Run("WriteAxisNumber", Single);
            Line[] axes = Cad.Ents<Line>().Where(l => l.Layer == "DOTE").ToArray();
            // Axis names come out in model-space order of the DOTE lines.
            Assert.Equal(new[] { "1", "2", "3", "A", "B" }, axes.Select(Axis));
            Assert.All(axes, l => Assert.StartsWith("666;2;", Cad.Tag(l)));
            // The WALL line has no XData, which Cad.Tag reports as an empty string.
            Assert.Equal("", Cad.Tag(Cad.Ents<Line>().Single(l => l.Layer == "WALL")));
            Assert.Equal(new[] { "1", "2", "3" }, Tagged<BlockReference>("666;0;").Select(Axis));
            // Each of the four circle bubbles is tagged on its own, so A and B each appear twice.
            Assert.Equal(new[] { "A", "B", "A", "B" }, Tagged<Circle>("666;0;").Select(Axis));
        }

        [Fact]
        public void ttt_finds_and_tags_only_the_bubbles()
        {
            Cad.Run("ttt", Single);
            Assert.Equal(3, Tagged<BlockReference>("666;0;").Length);
            Assert.Equal(4, Tagged<Circle>("666;0;").Length);
            // ttt tags bubbles only: no line, axes included, may carry any tag.
            Assert.DoesNotContain(Cad.Ents<Line>(), l => Cad.Tag(l) != "");
        }

        [Fact]
        public void RefreshAxis_counts_the_bubbles_with_their_axis_lines()
        {
            // Seven is the three block bubbles plus the four circle bubbles that ttt tags on the
            // same drawing.
            Assert.Contains("获得7条轴线数据。", Cad.Run("RefreshAxis", Single));
        }

        [Fact]
        public void RefreshAxis_without_axis_lines_counts_none()
        {
            // A circle and a text on AXIS form a bubble, but with no line beside them nothing is
            // counted.
            Assert.Contains("获得0条轴线数据。", Cad.Run("RefreshAxis", "<Drawing><Layer Name=\"AXIS\" /><Block Name=\"*Model_Space\">"
                + "<Circle Layer=\"AXIS\" Center=\"0,0,0\" Radius=\"400\" /><DBText Layer=\"AXIS\" Position=\"-100,-100,0\" Height=\"300\" TextString=\"1\" /></Block></Drawing>"));
        }

        [Fact]
        public void ZTWriteAxisNumber_copies_the_axes_of_model_space_and_building_blocks_onto_the_noprint_layer()
        {
            Cad.Run("ZTWriteAxisNumber", "axes-zt.dwg");
            Entity[] copies = Cad.Ents<Entity>().Where(e => e.Layer == GHCLENT.layer_dw_noprint).ToArray();
            // A copied line without the 666;1; prefix shows as "?", so an untagged copy breaks the
            // sequence.
            Assert.Equal(new[] { "6", "5", "1", "2", "A", "B" }, copies.OfType<Line>().Select(l => Cad.Tag(l).StartsWith("666;1;") ? Axis(l) : "?"));
            // As in the next test's inline drawing, a block-local start of (0,-1) plus the
            // insertion (200,100) gives (200,99).
            Near(200, 99, copies.OfType<Line>().ElementAt(2).StartPoint);
            Assert.Equal(new[] { "6", "1", "2", "A", "B" }, copies.OfType<BlockReference>().Select(b => Cad.Tag(b).StartsWith("666;0;") ? Axis(b) : "?"));
            // Axis 5 has a circle bubble rather than a block, so its copy is the lone Circle, and
            // its number text is the single copied DBText.
            Assert.Equal("5", Axis(copies.OfType<Circle>().Single()));
            Assert.StartsWith("666;0;", Cad.Tag(copies.OfType<DBText>().Single()));
            // The building reference itself is marked, with "has" in the field after "axis".
            Assert.Equal("has", Axis(Cad.Ents<BlockReference>().Single(b => b.Name == "BLD1")));
        }

        [Fact]
        public void ZTWriteAxisNumber_joins_an_axis_drawn_in_two_pieces_into_one_copy()
        {
            // 楼块内 1 轴分两段画
            Cad.Run("ZTWriteAxisNumber", @"<Drawing>
  <Block Name=""AXNO""><Circle Radius=""0.4"" /><AttributeDefinition Tag=""A"" Prompt=""轴号"" TextString=""1"" Height=""0.3"" /></Block>
  <Block Name=""BLD1"">
    <Line Layer=""DOTE"" StartPoint=""0,-1,0"" EndPoint=""0,4,0"" />
    <Line Layer=""DOTE"" StartPoint=""0,4,0"" EndPoint=""0,9,0"" />
    <Line Layer=""DOTE"" StartPoint=""12,-1,0"" EndPoint=""12,9,0"" />
    <BlockReference Name=""AXNO"" Position=""0,9.4,0""><AttributeReference Tag=""A"" TextString=""1"" /></BlockReference>
    <BlockReference Name=""AXNO"" Position=""12,9.4,0""><AttributeReference Tag=""A"" TextString=""2"" /></BlockReference>
    <Polyline Closed=""true""><Vertex P=""0,0"" /><Vertex P=""12,0"" /><Vertex P=""12,8"" /><Vertex P=""0,8"" /></Polyline>
  </Block>
  <Block Name=""*Model_Space""><BlockReference Name=""BLD1"" Position=""200,100,0"" /></Block>
</Drawing>");
            Line[] copies = Cad.Ents<Line>().Where(l => l.Layer == GHCLENT.layer_dw_noprint).ToArray();
            // The two pieces of axis 1 give one copy, so only two lines appear, axis 2 first.
            Assert.Equal(new[] { "2", "1" }, copies.Select(Axis));
            // The outer ends of the pieces, block-local (0,-1) and (0,9), move by the insertion
            // (200,100) to (200,99) and (200,109).
            Near(200, 99, copies[1].StartPoint);
            Near(200, 109, copies[1].EndPoint);
        }

        [Fact]
        public void LocateAxis_inserts_the_outline_at_the_building_chosen_in_the_dialog()
        {
            string output = Cad.Run(Prepare + Outline + "LocateAxis\n" + Choose2, Single, Site);
            Assert.Contains("闭合线有4个关键点，程序匹配成功4个关键点", output);
            Polyline[] placed = Cad.Ents<Polyline>().Where(p => p.Layer == GHCLENT.layer_dw_axis).ToArray();
            Assert.Single(placed);
            Assert.StartsWith("666;3;zh;2#楼;", Cad.Tag(placed[0]));
            // The 12 by 8 outline lands turned 30°: from corner (150,100), vertex 1 is
            // (150+12·cos30°, 100+12·sin30°) = (160.3923,106) and vertex 3 is (150−8·sin30°,
            // 100+8·cos30°) = (146,106.9282).
            Near(150, 100, placed[0].GetPoint3dAt(0));
            Near(160.3923, 106, placed[0].GetPoint3dAt(1));
            Near(146, 106.9282, placed[0].GetPoint3dAt(3));
            // The outline goes in as a polyline, not as a block reference.
            Assert.Empty(Cad.Ents<BlockReference>());
            // In the single drawing the source outline is tagged with the same building name.
            Host.Run("DOC 1");
            Assert.StartsWith("666;3;zh;2#楼;", Cad.Tag(Cad.Ents<Polyline>().Single()));
        }

        [Fact]
        public void LocateAxis_matches_every_key_point_of_an_outline_drawn_a_little_off_zero_degrees()
        {
            // The bottom edge rises and the top edge falls by 0.003 over 12, so the outline sits a
            // little off 0°; all four corners must still match.
            const string site = "<Drawing><Block Name=\"*Model_Space\"><Polyline Closed=\"true\"><Vertex P=\"100,100\" /><Vertex P=\"112,100.003\" />"
                + "<Vertex P=\"112,107.997\" /><Vertex P=\"100,108\" /></Polyline><DBText Position=\"104,103,0\" Height=\"2\" TextString=\"1#楼\" /></Block></Drawing>";
            string output = Cad.Run(Prepare + Outline + "LocateAxis\n@comboBoxDWG=d2.dwg\n@comboBoxZH=1#楼\n@click buttonOK\n", Single, site);
            Assert.Contains("闭合线有4个关键点，程序匹配成功4个关键点", output);
        }

        [Fact]
        public void LocateAxis_cancelled_in_the_dialog_changes_no_drawing()
        {
            string output = Cad.Run(Prepare + Outline + "LocateAxis\n@click buttonCancel", Single, Site);
            // Cancelling must leave the single outline untagged and the site drawing with only its
            // two outlines.
            Assert.Contains("操作取消。", output);
            Assert.Equal("", Cad.Tag(Cad.Ents<Polyline>().Single()));
            Host.Run("DOC 2");
            Assert.Equal(2, Cad.Ents<Polyline>().Count);
        }

        [Fact]
        public void LocateAxis_needs_another_drawing_a_selection_and_a_closed_outline()
        {
            // The three guards in order: only one drawing open, nothing selected, and a selection
            // that holds no closed polyline.
            Assert.Contains("[提示] 当前没有额外打开的相关文档，操作中止。", Cad.Run("LocateAxis", Single));
            Assert.Contains("如需定位构面线，请先选择单体构面线。", Cad.Run("LocateAxis", Single, Site));
            Assert.Contains("[提示] 当前选中集中无闭合多段线", Cad.Run("PICK W 1900,7900 2100,9100\nLocateAxis", Single, Site));
        }

        [Fact]
        public void LocateAxis_with_a_picked_axis_line_in_a_drawing_without_blocks_inserts_the_outline()
        {
            // 单体图中无块参照、无轴号块定义，选中集中的轴线也照常处理
            Cad.Run(Prepare + "PICK ALL\nLocateAxis\n" + Choose2, @"<Drawing><Layer Name=""DOTE"" /><Block Name=""*Model_Space"">
    <Line Layer=""DOTE"" StartPoint=""-1000,0,0"" EndPoint=""13000,0,0"" />
    <Polyline Closed=""true""><Vertex P=""0,0"" /><Vertex P=""12000,0"" /><Vertex P=""12000,8000"" /><Vertex P=""0,8000"" /></Polyline>
  </Block></Drawing>", Site);
            // The picked set holds a DOTE line and the outline, with no block anywhere in the
            // drawing; one outline must still be placed.
            Assert.Single(Cad.Ents<Polyline>(), p => p.Layer == GHCLENT.layer_dw_axis);
        }

        [Fact]
        public void AppendAxis_adds_the_picked_lines_beside_the_located_outline()
        {
            // 第二次打开对话框时沿用上次的图纸和幢号，直接确定
            string output = Cad.Run(Prepare + Outline + "LocateAxis\n" + Choose2 + "DOC 1\nPICK\nPICK W 1900,7900 2100,9100\nAppendAxis\n@checkBoxIsColorIndex200=1\n@click buttonOK", Single, Site);
            Assert.Contains("精确匹配成功。", output);
            Line added = Tagged<Line>("666;4;zh;2#楼;").Single();
            Assert.Equal(GHCLENT.layer_dw_noprint, added.Layer);
            Assert.Equal(200, added.ColorIndex);
            // Both ends map through the same 30° placement as the outline: local points 2,8 and
            // 2,9 give (150+2·cos30°−8·sin30°, 100+2·sin30°+8·cos30°) = (147.7321,107.9282) and
            // likewise (147.2321,108.7942).
            Near(147.7321, 107.9282, added.StartPoint);
            Near(147.2321, 108.7942, added.EndPoint);
        }

        [Fact]
        public void AppendAxis_before_LocateAxis_asks_for_the_outline_first()
        {
            string output = Cad.Run(Prepare + "PICK W 1900,7900 2100,9100\nAppendAxis\n" + Choose2, Single, Site);
            // Without an earlier LocateAxis for 2#楼 the command stops with this prompt and tags
            // nothing.
            Assert.Contains("[提示] 2#楼未提取过闭合单体构面线，请先使用[插入单体构面线]功能。", output);
            Assert.Equal("", Cad.Tag(Cad.Ents<Line>().Single(l => l.Layer == "WALL")));
        }

        [Fact]
        public void AddSingle_inserts_the_outline_once_at_the_name()
        {
            Cad.Run(Prepare + Outline + "AddSingle\n@comboBoxDWG=d2.dwg\n@comboBoxZH=1#楼\n@click buttonOK", Single, Site);
            Polyline added = Tagged<Polyline>("666;3;zh;1#楼;").Single();
            // Corners (98,99) and (110,107) span 12 by 8 with no rotation.
            Near(98, 99, added.GetPoint3dAt(0));
            Near(110, 107, added.GetPoint3dAt(2));
            Assert.Empty(Cad.Ents<BlockReference>());
        }

        [Fact]
        public void Locate_moves_the_selection_onto_the_site_axes()
        {
            Cad.Run("PICK W 98,98 114,110\nLocate", "axes-locate.dwg");
            Polyline moved = Cad.Ents<Polyline>().Single();
            Near(200, 102, moved.GetPoint3dAt(0));
            Near(212, 110, moved.GetPoint3dAt(2));
            Near(199, 102, Cad.Ents<Line>()[3].StartPoint);
        }

        [Fact]
        public void Locate_passes_over_an_axis_parallel_to_the_first()
        {
            // 1、2 轴平行，A 轴与之相交
            Cad.Run("PICK W 98,98 114,110\nLocate", @"<Drawing>
  <RegApp Name=""ghcl6"" />
  <Block Name=""*Model_Space"">
    <Line StartPoint=""200,100,0"" EndPoint=""200,110,0""><XData App=""ghcl6""><V Code=""1000"">666;1;zh;1#楼;axis;1;</V></XData></Line>
    <Line StartPoint=""212,100,0"" EndPoint=""212,110,0""><XData App=""ghcl6""><V Code=""1000"">666;1;zh;1#楼;axis;2;</V></XData></Line>
    <Line StartPoint=""198,102,0"" EndPoint=""214,102,0""><XData App=""ghcl6""><V Code=""1000"">666;1;zh;1#楼;axis;A;</V></XData></Line>
    <Line StartPoint=""100,99,0"" EndPoint=""100,109,0""><XData App=""ghcl6""><V Code=""1000"">666;2;zh;1#楼;axis;1;</V></XData></Line>
    <Line StartPoint=""112,99,0"" EndPoint=""112,109,0""><XData App=""ghcl6""><V Code=""1000"">666;2;zh;1#楼;axis;2;</V></XData></Line>
    <Line StartPoint=""99,100,0"" EndPoint=""113,100,0""><XData App=""ghcl6""><V Code=""1000"">666;2;zh;1#楼;axis;A;</V></XData></Line>
    <Polyline Closed=""true""><Vertex P=""100,100"" /><Vertex P=""112,100"" /><Vertex P=""112,108"" /><Vertex P=""100,108"" /></Polyline>
  </Block>
</Drawing>");
            Polyline moved = Cad.Ents<Polyline>().Single();
            // (100,100)+(100,2) = (200,102) and (112,108)+(100,2) = (212,110).
            Near(200, 102, moved.GetPoint3dAt(0));
            Near(212, 110, moved.GetPoint3dAt(2));
        }

        [Fact]
        public void writeleveltoaxis_tags_the_level_texts_and_their_frames_17()
        {
            Cad.Run("writeleveltoaxis", "axes-levels.dwg");
            Assert.Equal(new[] { "一层平面图", "二层平面图" }, Tagged<DBText>("666;17;").Select(t => t.TextString));
            // The first vertices' Y values tell the two tagged frame polylines apart.
            Assert.Equal(new[] { 8000.0, 28000.0 }, Tagged<Polyline>("666;17;dh;").Select(p => p.GetPoint3dAt(0).Y));
            Line[] lines = Cad.Ents<Line>().ToArray();
            // Lines inside each frame carry that level's name in the field after "dh".
            Assert.StartsWith("666;2;dh;一层平面图;", Cad.Tag(lines[1]));
            Assert.StartsWith("666;2;dh;二层平面图;", Cad.Tag(lines[3]));
        }

        [Fact]
        public void writeleveltoaxis_tags_the_frame_block_around_a_level_and_its_lines()
        {
            // Adds a TK block whose 13000 by 11500 frame, inserted at (-500,-500), spans
            // -500..12500 by -500..11000 around the first plan, and puts the reference first in
            // model space.
            string levels = File.ReadAllText(Cad.Data("axes-levels.dwg"))
                .Replace("<Block Name=\"*Model_Space\">", "<Block Name=\"TK\"><Polyline Closed=\"true\"><Vertex P=\"0,0\" /><Vertex P=\"13000,0\" /><Vertex P=\"13000,11500\" /><Vertex P=\"0,11500\" /></Polyline></Block>\n  <Block Name=\"*Model_Space\">\n    <BlockReference Name=\"TK\" Position=\"-500,-500,0\" />");
            Cad.Run("writeleveltoaxis", levels);
            Assert.StartsWith("666;17;dh;图框：一层平面图;", Cad.Tag(Cad.Ents<BlockReference>().Single()));
            // With the block as its frame, the first level no longer has a tagged polyline frame.
            Assert.Equal(new[] { 28000.0 }, Tagged<Polyline>("666;17;dh;").Select(p => p.GetPoint3dAt(0).Y));
            Assert.StartsWith("666;2;dh;一层平面图;", Cad.Tag(Cad.Ents<Line>()[1]));
        }

        // 两张平面图并排：各有 AXNO 轴号块、TK 图框块与标题；轴号块不是楼层的图框，另一张图的块也不是。
        [Fact]
        public void writeleveltoaxis_takes_no_axis_bubble_as_a_frame()
        {
            // WriteAxisNumber runs first, so the bubbles already carry 666;0; tags when
            // writeleveltoaxis looks for frames.
            Cad.Run("WriteAxisNumber\nwriteleveltoaxis", "axes-plans.dwg");
            Assert.Equal(new[] { "一层平面图", "二层平面图" }, Tagged<DBText>("666;17;").Select(t => t.TextString));
            // Field 3 of a frame tag (666, 17, dh, name) is the level name.
            Assert.Equal(new[] { "一层平面图", "二层平面图" }, Tagged<Polyline>("666;17;dh;").Select(p => Cad.Tag(p).Split(';')[3]));
            BlockReference[] bubbles = Cad.Ents<BlockReference>().Where(b => b.Name == "AXNO").ToArray();
            // All eight AXNO bubbles, two per axis name across the two plans, keep their bubble
            // tags.
            Assert.Equal(new[] { "1", "2", "A", "B", "1", "2", "A", "B" }, bubbles.Select(Axis));
            Assert.All(bubbles, b => Assert.StartsWith("666;0;", Cad.Tag(b)));
        }
    }
}
