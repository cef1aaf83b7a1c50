// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices entities other than curves: texts, attributes, block references, tables, dimensions, hatches, points, proxies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum TextHorizontalMode { TextLeft = 0, TextCenter = 1, TextRight = 2, TextAlign = 3, TextMid = 4, TextFit = 5 }
    public enum TextVerticalMode { TextBase = 0, TextBottom = 1, TextVerticalMid = 2, TextTop = 3 }
    public enum AttachmentPoint
    {
        TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9,
        BaseLeft = 10, BaseCenter = 11, BaseRight = 12, BaseAlign = 13, BottomAlign = 14, MiddleAlign = 15, TopAlign = 16,
        BaseFit = 17, BottomFit = 18, MiddleFit = 19, TopFit = 20, BaseMid = 21, BottomMid = 22, MiddleMid = 23, TopMid = 24
    }
    public enum CellAlignment { TopLeft = 1, TopCenter = 2, TopRight = 3, MiddleLeft = 4, MiddleCenter = 5, MiddleRight = 6, BottomLeft = 7, BottomCenter = 8, BottomRight = 9 }
    [Flags] public enum HatchLoopTypes { Default = 0, External = 1, Polyline = 2 }

    internal static class TextBox
    {
        /// <summary>
        /// Text width is estimated from the character count alone: 0.7 of the height for each ASCII
        /// character and 1.0 for any other, times the width factor. AutoCAD measures the glyphs of
        /// the style's font, so extents built from this are only approximate.
        /// </summary>
        internal static double Width(string s, double h, double wf) { return (s ?? "").Sum(c => c < 128 ? 0.7 : 1.0) * h * wf; }
        // corners of a text box whose (dx,dy) corner sits at the anchor, rotated about it
        internal static List<Point3d> Box(Point3d anchor, double w, double h, double rot, double dx, double dy)
        {
            Vector3d u = new Vector3d(Math.Cos(rot), Math.Sin(rot), 0), v = new Vector3d(-Math.Sin(rot), Math.Cos(rot), 0);
            Point3d o = anchor + u * dx + v * dy;
            return new List<Point3d> { o, o + u * w, o + u * w + v * h, o + v * h };
        }
        internal static string Style(ObjectId id)
        {
            var r = id.Obj as TextStyleTableRecord; if (r == null) throw new Exception(id.IsNull ? ErrorStatus.eNullObjectId : ErrorStatus.eInvalidInput);
            return r.Name;
        }
        internal static ObjectId StyleId(Entity e, string name)
        {
            var d = e.db ?? HostApplicationServices.WorkingDatabase; return d == null ? ObjectId.Null : d.TextStyles.Get(name);
        }
    }

    public class DBText : Entity
    {
        internal Point3d pos, align; internal bool alignSet; internal double height = 2.5, rotation, wf = 1;
        internal string text = "", style; internal TextHorizontalMode hm; internal TextVerticalMode vm;
        public DBText() { }
        [P] public string TextString { get { return text; } set { W(); text = value ?? ""; } }
        [P] public double Height { get { return height; } set { W(); height = value; } }
        [P] public double Rotation { get { return rotation; } set { W(); rotation = value; } }
        [P] public double WidthFactor { get { return wf; } set { W(); wf = value; } }
        [P] public TextHorizontalMode HorizontalMode { get { return hm; } set { W(); hm = value; } }
        [P] public TextVerticalMode VerticalMode { get { return vm; } set { W(); vm = value; } }
        bool Justified { get { return hm != TextHorizontalMode.TextLeft || vm != TextVerticalMode.TextBase; } }
        [P] public Point3d Position { get { return Justified && alignSet ? Corners()[0] : pos; } set { W(); pos = value; } }
        [P] public Point3d AlignmentPoint { get { return align; } set { W(); align = value; alignSet = true; } }
        [P] internal string StyleName { get { return style ?? "Standard"; } set { W(); style = value; } }
        public string TextStyleName { get { return StyleName; } }
        public ObjectId TextStyleId { get { return TextBox.StyleId(this, StyleName); } set { var n = TextBox.Style(value); W(); style = n; if (db != null) db.ImportNeeds(this); } }
        public AttachmentPoint Justify
        {
            get
            {
                if (hm == TextHorizontalMode.TextAlign) return AttachmentPoint.BaseAlign;
                if (hm == TextHorizontalMode.TextFit) return AttachmentPoint.BaseFit;
                if (hm == TextHorizontalMode.TextMid) return AttachmentPoint.BaseMid;
                int row = vm == TextVerticalMode.TextTop ? 0 : vm == TextVerticalMode.TextVerticalMid ? 1 : vm == TextVerticalMode.TextBottom ? 2 : 3;
                return row == 3 ? AttachmentPoint.BaseLeft + (int)hm : (AttachmentPoint)(row * 3 + 1 + (int)hm);
            }
            set
            {
                W(); string n = value.ToString();
                vm = n.StartsWith("Top") ? TextVerticalMode.TextTop : n.StartsWith("Middle") ? TextVerticalMode.TextVerticalMid : n.StartsWith("Bottom") ? TextVerticalMode.TextBottom : TextVerticalMode.TextBase;
                hm = n.EndsWith("Left") ? TextHorizontalMode.TextLeft : n.EndsWith("Center") ? TextHorizontalMode.TextCenter : n.EndsWith("Right") ? TextHorizontalMode.TextRight
                    : n.EndsWith("Align") ? TextHorizontalMode.TextAlign : n.EndsWith("Fit") ? TextHorizontalMode.TextFit : TextHorizontalMode.TextMid;
                if (hm == TextHorizontalMode.TextMid) vm = TextVerticalMode.TextBase;
            }
        }
        internal List<Point3d> Corners()
        {
            double w = TextBox.Width(text, height, wf), h = height;
            if (!Justified) return TextBox.Box(pos, w, h, rotation, 0, 0);
            Point3d a = alignSet ? align : pos;
            double dx = hm == TextHorizontalMode.TextLeft ? 0 : hm == TextHorizontalMode.TextRight ? -w : -w / 2;
            double dy = vm == TextVerticalMode.TextTop ? -h : vm == TextVerticalMode.TextVerticalMid || hm == TextHorizontalMode.TextMid ? -h / 2 : 0;
            return TextBox.Box(a, w, h, rotation, dx, dy);
        }
        internal override bool TryExtents(out Extents3d ext) { ext = Extents3d.Of(Corners()); return true; }
        internal override void TransformCore(Matrix3d m)
        {
            pos = pos.TransformBy(m); align = align.TransformBy(m); double s; rotation = Geo.Rot(m, rotation, out s); height *= s;
        }
        internal override string DxfName { get { return "TEXT"; } }
    }

    public class AttributeDefinition : DBText
    {
        string tag = "", prompt = ""; bool invisible, constant;
        public AttributeDefinition() { }
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        {
            pos = position; this.text = text ?? ""; this.tag = tag ?? ""; this.prompt = prompt ?? ""; if (!style.IsNull) this.style = TextBox.Style(style);
        }
        [P] public string Tag { get { return tag; } set { W(); tag = value; } }
        [P] public string Prompt { get { return prompt; } set { W(); prompt = value; } }
        [P] public bool Invisible { get { return invisible; } set { W(); invisible = value; } }
        [P] public bool Constant { get { return constant; } set { W(); constant = value; } }
        internal override string DxfName { get { return "ATTDEF"; } }
    }

    public class AttributeReference : DBText
    {
        string tag = ""; bool invisible;
        public AttributeReference() { }
        public AttributeReference(Point3d position, string text, string tag, ObjectId style)
        {
            pos = position; this.text = text ?? ""; this.tag = tag ?? ""; if (!style.IsNull) this.style = TextBox.Style(style);
        }
        [P] public string Tag { get { return tag; } set { W(); tag = value; } }
        [P] public bool Invisible { get { return invisible; } set { W(); invisible = value; } }
        public void SetAttributeFromBlock(AttributeDefinition attDef, Matrix3d blkXform)
        {
            W(); pos = attDef.pos; align = attDef.align; alignSet = attDef.alignSet; height = attDef.height; rotation = attDef.rotation; wf = attDef.wf;
            style = attDef.style; hm = attDef.hm; vm = attDef.vm; tag = attDef.Tag; invisible = attDef.Invisible;
            if (string.IsNullOrEmpty(text)) text = attDef.text;
            if (attDef.layer != null) layer = attDef.layer;
            color = attDef.color;
            TransformCore(blkXform);
        }
        internal override string DxfName { get { return "ATTRIB"; } }
    }

    public class MText : Entity
    {
        Point3d location; string contents = "", style; double th = 2.5, width, rotation; AttachmentPoint attach = AttachmentPoint.TopLeft;
        public MText() { }
        [P] public Point3d Location { get { return location; } set { W(); location = value; } }
        [P] public string Contents { get { return contents; } set { W(); contents = value ?? ""; } }
        public string Text
        {
            get
            {
                // Only a few codes are removed here: paragraph breaks, codes ending in a
                // semicolon, the L, O and K toggles, and braces. Other codes and escapes remain;
                // for example, an escaped brace leaves its backslash behind. AutoCAD returns the
                // text with all formatting removed.
                string s = Regex.Replace(contents, @"\\[Pp]", "\n");
                s = Regex.Replace(s, @"\\[A-Za-z][^;\\{}]*;", ""); s = Regex.Replace(s, @"\\[LlOoKk]", "");
                return s.Replace("{", "").Replace("}", "");
            }
        }
        [P] public double TextHeight { get { return th; } set { W(); th = value; } }
        [P] public double Width { get { return width; } set { W(); width = value; } }
        [P] public double Rotation { get { return rotation; } set { W(); rotation = value; } }
        [P] public AttachmentPoint Attachment { get { return attach; } set { W(); attach = value; } }
        [P] internal string StyleName { get { return style ?? "Standard"; } set { W(); style = value; } }
        public string TextStyleName { get { return StyleName; } }
        public double ActualWidth { get { return Text.Split('\n').Max(l => TextBox.Width(l, th, 1)); } }
        /// <summary>
        /// Lines are always spaced at a fixed 5/3 of the text height. AutoCAD applies the MText
        /// line spacing factor instead.
        /// </summary>
        public double ActualHeight { get { int n = Text.Split('\n').Length; return th * (n * 5.0 / 3 - 2.0 / 3); } }
        internal override bool TryExtents(out Extents3d ext)
        {
            double w = ActualWidth, h = ActualHeight; string n = attach.ToString();
            double dx = n.EndsWith("Left") ? 0 : n.EndsWith("Right") ? -w : -w / 2, dy = n.StartsWith("Top") ? -h : n.StartsWith("Middle") ? -h / 2 : 0;
            ext = Extents3d.Of(TextBox.Box(location, w, h, rotation, dx, dy)); return true;
        }
        internal override void TransformCore(Matrix3d m) { location = location.TransformBy(m); double s; rotation = Geo.Rot(m, rotation, out s); th *= s; width *= s; }
        public override void Explode(DBObjectCollection entitySet)
        {
            var lines = Text.Split('\n'); var d = new Vector3d(Math.Sin(rotation), -Math.Cos(rotation), 0) * th * 5 / 3;
            Extents3d e; TryExtents(out e);
            for (int i = 0; i < lines.Length; i++)
            {
                var t = new DBText { text = lines[i], height = th, rotation = rotation, style = style, layer = layer, color = color };
                t.pos = location + d * (i + 0.6); entitySet.Add(t);
            }
        }
        internal override string DxfName { get { return "MTEXT"; } }
    }

    public class AttributeCollection : IEnumerable
    {
        readonly BlockReference br;
        internal AttributeCollection(BlockReference owner) { br = owner; }
        IEnumerable<ObjectId> Ids() { return br.atts.Where(a => a.db != null && !a.IsErased).Select(a => a.ObjectId).ToList(); }
        public int Count { get { return Ids().Count(); } }
        public ObjectId this[int index] { get { return Ids().ElementAt(index); } }
        public IEnumerator GetEnumerator() { return Ids().GetEnumerator(); }
        public ObjectId AppendAttribute(AttributeReference attToAdd)
        {
            br.T(); br.atts.Add(attToAdd);
            if (br.db != null && attToAdd.db == null) { br.db.Add(attToAdd); attToAdd.owner = br.handle; }
            return attToAdd.ObjectId;
        }
    }

    public class BlockReference : Entity
    {
        internal ObjectId btr; internal Point3d pos; internal double rot; internal Scale3d scale = new Scale3d(1);
        internal List<AttributeReference> atts = new List<AttributeReference>();
        public BlockReference() { }
        public BlockReference(Point3d position, ObjectId blockTableRecord) { pos = position; btr = blockTableRecord; }
        internal override void CopyLists() { base.CopyLists(); atts = new List<AttributeReference>(atts); }
        internal override void DeepClone() { atts = atts.Where(a => !a.IsErased).Select(a => (AttributeReference)a.Clone()).ToList(); }
        public ObjectId BlockTableRecord { get { return btr; } set { W(); btr = value; } }
        [P] public virtual string Name { get { var b = btr.Obj as BlockTableRecord; return b == null ? "" : b.Name; } }
        [P] public Point3d Position { get { return pos; } set { W(); pos = value; } }
        [P] public double Rotation { get { return rot; } set { W(); rot = value; } }
        [P] public Scale3d ScaleFactors { get { return scale; } set { W(); scale = value; } }
        public AttributeCollection AttributeCollection { get { return new AttributeCollection(this); } }
        internal BlockTableRecord Def { get { return btr.Obj as BlockTableRecord; } }
        public Matrix3d BlockTransform
        {
            get
            {
                var d = Def; Point3d o = d == null ? Point3d.Origin : d.Origin;
                var s = new Matrix3d(new double[] { scale.X, 0, 0, 0, 0, scale.Y, 0, 0, 0, 0, scale.Z, 0, 0, 0, 0, 1 });
                return Matrix3d.Displacement(pos.GetAsVector()) * Matrix3d.Rotation(rot, Vector3d.ZAxis, Point3d.Origin) * s * Matrix3d.Displacement(-o.GetAsVector());
            }
        }
        internal IEnumerable<Entity> Parts()
        {
            var d = Def; if (d == null) yield break; var m = BlockTransform;
            foreach (var e in d.Entities()) { var c = (Entity)e.Clone(); c.TransformCore(m); yield return c; }
        }
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var e in Parts())
            {
                if (e is AttributeDefinition && !((AttributeDefinition)e).Constant) continue;
                entitySet.Add(e);
            }
        }
        internal override bool TryExtents(out Extents3d ext)
        {
            var l = new List<Point3d>();
            foreach (var e in Parts().Where(p => !(p is AttributeDefinition)).Concat(atts.Where(a => !a.IsErased && !a.Invisible)))
            { Extents3d x; if (e.TryExtents(out x)) { l.Add(x.MinPoint); l.Add(x.MaxPoint); } }
            ext = l.Count == 0 ? new Extents3d(pos, pos) : Extents3d.Of(l); return true;
        }
        internal override List<Seg> Segs() { return Parts().Where(p => !(p is AttributeDefinition)).SelectMany(p => p.Segs()).ToList(); }
        internal override void TransformCore(Matrix3d m)
        {
            pos = pos.TransformBy(m); double s; rot = Geo.Rot(m, rot, out s);
            scale = new Scale3d(scale.X * s * (Geo.Mirrors(m) ? -1 : 1), scale.Y * s, scale.Z * s);
            foreach (var a in atts) { a.T(); a.TransformCore(m); }
        }
        public override void Erase(bool erasing) { base.Erase(erasing); foreach (var a in atts) if (a.db != null) { a.T(); a.erased = erasing; } }
        internal override void OnAdded()
        {
            base.OnAdded();
            foreach (var a in atts) if (a.db == null) { db.Add(a); a.owner = handle; }
        }
        internal override string DxfName { get { return "INSERT"; } }
    }

    // tables
    internal class CellData { public string Text = "", Style; public CellAlignment Align = CellAlignment.TopLeft; public short Bg = -1; }

    public class CellReference
    {
        internal CellReference(int row, int column) { Row = row; Column = column; }
        public int Row { get; private set; }
        public int Column { get; private set; }
    }

    public class CellRange : IEnumerable<CellReference>
    {
        internal readonly Table t; internal readonly int r0, c0, r1, c1;
        internal CellRange(Table table, int topRow, int leftColumn, int bottomRow, int rightColumn) { t = table; r0 = topRow; c0 = leftColumn; r1 = bottomRow; c1 = rightColumn; }
        public bool IsSingleCell { get { return r0 == r1 && c0 == c1; } }
        IEnumerable<CellData> All() { for (int r = r0; r <= r1; r++) for (int c = c0; c <= c1; c++) yield return t.cells[r][c]; }
        void Set(Action<CellData> a) { t.W(); foreach (var d in All()) a(d); }
        CellData First0 { get { return t.cells[r0][c0]; } }
        public Cell this[int row, int column] { get { return new Cell(t, row, column); } }
        public CellAlignment Alignment { get { return First0.Align; } set { Set(d => d.Align = value); } }
        public Color BackgroundColor { get { return First0.Bg < 0 ? null : Color.FromColorIndex(ColorMethod.ByAci, First0.Bg); } set { Set(d => d.Bg = value == null ? (short)-1 : value.ColorIndex); } }
        public ObjectId TextStyleId { get { return TextBox.StyleId(t, First0.Style ?? "Standard"); } set { var n = TextBox.Style(value); Set(d => d.Style = n); } }
        public IEnumerator<CellReference> GetEnumerator()
        {
            var l = new List<CellReference>(); for (int r = r0; r <= r1; r++) for (int c = c0; c <= c1; c++) l.Add(new CellReference(r, c));
            return l.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Cell : CellRange
    {
        internal Cell(Table table, int row, int column) : base(table, row, column, row, column) { }
        public string TextString { get { return t.cells[r0][c0].Text; } set { t.W(); t.cells[r0][c0].Text = value ?? ""; } }
    }
    public class Column : CellRange
    {
        internal Column(Table table, int c) : base(table, 0, c, table.cells.Count - 1, c) { }
        public double Width { get { return t.colW[c0]; } set { t.W(); t.colW[c0] = value; } }
    }
    public class Row : CellRange
    {
        internal Row(Table table, int r) : base(table, r, 0, r, table.colW.Count - 1) { }
        public double Height { get { return t.rowH[r0]; } }
    }
    public class ColumnsCollection
    {
        readonly Table t; internal ColumnsCollection(Table table) { t = table; }
        public Column this[int index] { get { if (index < 0 || index >= t.colW.Count) throw new Exception(ErrorStatus.eInvalidIndex); return new Column(t, index); } }
    }
    public class RowsCollection
    {
        readonly Table t; internal RowsCollection(Table table) { t = table; }
        public Row this[int index] { get { if (index < 0 || index >= t.rowH.Count) throw new Exception(ErrorStatus.eInvalidIndex); return new Row(t, index); } }
    }

    public class Table : BlockReference
    {
        internal List<List<CellData>> cells = new List<List<CellData>>(); internal List<double> rowH = new List<double>(), colW = new List<double>();
        internal int[] sub;
        public Table() { }
        internal override void CopyLists()
        {
            base.CopyLists(); rowH = new List<double>(rowH); colW = new List<double>(colW);
            cells = cells.Select(r => r.Select(c => new CellData { Text = c.Text, Style = c.Style, Align = c.Align, Bg = c.Bg }).ToList()).ToList();
        }
        /// <summary>
        /// Every table gets this fixed name. AutoCAD gives the name of the anonymous block that
        /// holds the table's graphics.
        /// </summary>
        public override string Name { get { return "*T"; } }
        public void SetSize(int rows, int columns)
        {
            W();
            while (rowH.Count < rows) { rowH.Add(rowH.Count > 0 ? rowH[rowH.Count - 1] : 1); cells.Add(new List<CellData>()); }
            while (rowH.Count > rows) { rowH.RemoveAt(rowH.Count - 1); cells.RemoveAt(cells.Count - 1); }
            while (colW.Count < columns) colW.Add(colW.Count > 0 ? colW[colW.Count - 1] : 2.5);
            while (colW.Count > columns) colW.RemoveAt(colW.Count - 1);
            foreach (var r in cells) { while (r.Count < columns) r.Add(new CellData()); while (r.Count > columns) r.RemoveAt(r.Count - 1); }
        }
        public void SetRowHeight(double height) { W(); for (int i = 0; i < rowH.Count; i++) rowH[i] = height; }
        public CellRange Cells { get { return new CellRange(this, 0, 0, rowH.Count - 1, colW.Count - 1); } }
        public ColumnsCollection Columns { get { return new ColumnsCollection(this); } }
        public RowsCollection Rows { get { return new RowsCollection(this); } }
        public bool HasSubSelection { get { return sub != null; } }
        public CellRange SubSelection { get { return sub == null ? null : new CellRange(this, sub[0], sub[1], sub[2], sub[3]); } }
        public double Width { get { return colW.Sum(); } }
        public double Height { get { return rowH.Sum(); } }
        internal override bool TryExtents(out Extents3d ext)
        {
            double s = scale.X == 0 ? 1 : scale.X;
            ext = Extents3d.Of(TextBox.Box(pos, Width * s, Height * s, rot, 0, -Height * s)); return true;
        }
        internal override List<Seg> Segs() { return Geo.Ring(ShapePoints()); }
        /// <summary>
        /// Exploding a table adds nothing in this stub. AutoCAD's explode of a table yields its
        /// lines, texts and other parts.
        /// </summary>
        public override void Explode(DBObjectCollection entitySet) { }
        internal override string DxfName { get { return "ACAD_TABLE"; } }
    }

    public abstract class Dimension : Entity
    {
        internal string dimStyle, text = "", suffix; internal Point3d textPos; internal bool textPosSet; internal double textRot;
        [P] public string DimensionStyleName { get { return dimStyle ?? "Standard"; } set { W(); dimStyle = value; } }
        public ObjectId DimensionStyle
        {
            get { var d = db ?? HostApplicationServices.WorkingDatabase; return d == null ? ObjectId.Null : d.DimStyles.Get(DimensionStyleName); }
            set { var r = value.Obj as DimStyleTableRecord; if (r == null) throw new Exception(ErrorStatus.eInvalidInput); W(); dimStyle = r.Name; if (db != null) db.ImportNeeds(this); }
        }
        [P] public string DimensionText { get { return text; } set { W(); text = value ?? ""; } }
        [P] internal string SuffixOverride { get { return suffix; } set { suffix = value; } }
        [P] internal Point3d? TextPos { get { return textPosSet ? textPos : (Point3d?)null; } set { textPosSet = value != null; if (value != null) textPos = value.Value; } }
        public string Suffix { get { return suffix ?? ""; } set { W(); suffix = value; } }
        [P] public double TextRotation { get { return textRot; } set { W(); textRot = value; } }
        public Point3d TextPosition { get { return textPosSet ? textPos : DefaultTextPosition; } set { W(); textPos = value; textPosSet = true; } }
        internal abstract Point3d DefaultTextPosition { get; }
        public abstract double Measurement { get; }
        internal DimStyleTableRecord Style { get { var id = DimensionStyle; return id.Obj as DimStyleTableRecord; } }
        internal string DisplayText
        {
            get
            {
                var st = Style; string m = Measurement.ToString("F" + (st == null ? 4 : st.Dimdec), CultureInfo.InvariantCulture) + Suffix;
                return string.IsNullOrEmpty(text) ? m : text.Replace("<>", m);
            }
        }
        internal double TextHeight { get { var st = Style; return st == null ? 2.5 : st.Dimtxt * (st.Dimscale == 0 ? 1 : st.Dimscale); } }
        internal abstract List<Point3d[]> Lines();
        internal DBText TextEntity()
        {
            var t = new DBText { text = DisplayText, height = TextHeight, rotation = textRot, hm = TextHorizontalMode.TextCenter, vm = TextVerticalMode.TextVerticalMid, layer = layer, color = color };
            t.align = t.pos = TextPosition; t.alignSet = true; return t;
        }
        internal override List<Seg> Segs() { return Lines().Select(l => Seg.L(l[0], l[1], 0, 1)).ToList(); }
        internal override bool TryExtents(out Extents3d ext)
        {
            var pts = Lines().SelectMany(l => l).ToList(); Extents3d t; TextEntity().TryExtents(out t); pts.Add(t.MinPoint); pts.Add(t.MaxPoint);
            ext = Extents3d.Of(pts); return true;
        }
        public override void Explode(DBObjectCollection entitySet)
        {
            foreach (var l in Lines()) entitySet.Add(new Line(l[0], l[1]) { layer = layer, color = color });
            entitySet.Add(TextEntity());
        }
        internal override void OnAdded() { base.OnAdded(); if (dimStyle == null) dimStyle = db.dimstyle; }
        internal override string DxfName { get { return "DIMENSION"; } }
    }

    public class AlignedDimension : Dimension
    {
        Point3d x1, x2, dl;
        public AlignedDimension() { }
        public AlignedDimension(Point3d xLine1Point, Point3d xLine2Point, Point3d dimLinePoint, string dimText, ObjectId dimensionStyle)
        {
            x1 = xLine1Point; x2 = xLine2Point; dl = dimLinePoint; text = dimText ?? "";
            var r = dimensionStyle.Obj as DimStyleTableRecord; if (r != null) dimStyle = r.Name;
        }
        [P] public Point3d XLine1Point { get { return x1; } set { W(); x1 = value; } }
        [P] public Point3d XLine2Point { get { return x2; } set { W(); x2 = value; } }
        [P] public Point3d DimLinePoint { get { return dl; } set { W(); dl = value; } }
        public override double Measurement { get { return x1.DistanceTo(x2); } }
        Vector3d Off()
        {
            Vector3d u = (x2 - x1).GetNormal(); Vector3d w = dl - x1; return w - u * w.DotProduct(u);
        }
        internal override Point3d DefaultTextPosition { get { var o = Off(); return x1 + (x2 - x1) * 0.5 + o + o.GetNormal() * TextHeight * 0.6; } }
        internal override List<Point3d[]> Lines()
        {
            var o = Off(); return new List<Point3d[]> { new[] { x1, x1 + o }, new[] { x2, x2 + o }, new[] { x1 + o, x2 + o } };
        }
        internal override void TransformCore(Matrix3d m)
        {
            x1 = x1.TransformBy(m); x2 = x2.TransformBy(m); dl = dl.TransformBy(m); textPos = textPos.TransformBy(m); double s; textRot = Geo.Rot(m, textRot, out s);
        }
    }

    public class Hatch : Entity
    {
        internal List<Polyline> loops = new List<Polyline>();
        public Hatch() { }
        internal override void CopyLists() { base.CopyLists(); loops = new List<Polyline>(loops); }
        internal override void DeepClone() { loops = loops.Select(l => (Polyline)l.Clone()).ToList(); }
        public int NumberOfLoops { get { return loops.Count; } }
        public HatchLoop GetLoopAt(int loopIndex) { return new HatchLoop(loops[loopIndex]); }
        internal override List<Seg> Segs() { return loops.SelectMany(l => l.Segs()).ToList(); }
        internal override void TransformCore(Matrix3d m) { foreach (var l in loops) l.TransformCore(m); }
        internal override string DxfName { get { return "HATCH"; } }
    }

    public class BulgeVertex
    {
        public BulgeVertex(Point2d vertex, double bulge) { Vertex = vertex; Bulge = bulge; }
        public Point2d Vertex { get; set; }
        public double Bulge { get; set; }
    }
    public class BulgeVertexCollection : List<BulgeVertex> { }
    public class HatchLoop
    {
        internal HatchLoop(Polyline p)
        {
            // Every loop is reported as an external polyline loop, and IsPolyline is fixed to
            // true. AutoCAD also has edge loops and inner loops, and sets these flags per loop.
            LoopType = HatchLoopTypes.Polyline | HatchLoopTypes.External; Polyline = new BulgeVertexCollection();
            for (int i = 0; i < p.NumberOfVertices; i++) Polyline.Add(new BulgeVertex(p.GetPoint2dAt(i), p.GetBulgeAt(i)));
        }
        public HatchLoopTypes LoopType { get; private set; }
        public bool IsPolyline { get { return true; } }
        public BulgeVertexCollection Polyline { get; private set; }
    }

    public class DBPoint : Entity
    {
        Point3d p;
        public DBPoint() { }
        public DBPoint(Point3d position) { p = position; }
        [P] public Point3d Position { get { return p; } set { W(); p = value; } }
        internal override List<Seg> Segs() { return new List<Seg> { Seg.L(p, p, 0, 0) }; }
        internal override void TransformCore(Matrix3d m) { p = p.TransformBy(m); }
        internal override string DxfName { get { return "POINT"; } }
    }

    public class ProxyEntity : Entity
    {
        Point3d min, max; string cls = "";
        internal ProxyEntity() { }
        [P] public string OriginalClassName { get { return cls; } internal set { cls = value; } }
        [P] internal Point3d MinPoint { get { return min; } set { min = value; } }
        [P] internal Point3d MaxPoint { get { return max; } set { max = value; } }
        internal override bool TryExtents(out Extents3d ext) { ext = new Extents3d(min, max); return true; }
        internal override void TransformCore(Matrix3d m) { var e = new Extents3d(min, max); e.TransformBy(m); min = e.MinPoint; max = e.MaxPoint; }
        internal override string DxfName { get { return "ACAD_PROXY_ENTITY"; } }
    }
}
