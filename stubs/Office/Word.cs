// Stand-in for Word's Office PIA (Microsoft.Office.Interop.Word) on a real .docx (XML in a zip): open, find and replace, table rows, cells and merges,
// pictures, save as. Formats without a simple place in the .docx (font, alignment, borders, sizes) stay in memory only.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    public enum WdBorderType { wdBorderTop = -1, wdBorderLeft = -2, wdBorderBottom = -3, wdBorderRight = -4, wdBorderHorizontal = -5, wdBorderVertical = -6, wdBorderDiagonalDown = -7 }
    public enum WdCellVerticalAlignment { wdCellAlignVerticalBottom = 3 }
    public enum WdColor { wdColorGray60 = 6710886, wdColorGray50 = 8421504, wdColorGray20 = 13421772 }
    public enum WdLineStyle { wdLineStyleSingle = 1, wdLineStyleDouble = 7 }
    public enum WdLineWidth { wdLineWidth025pt = 2, wdLineWidth050pt = 4 }
    public enum WdParagraphAlignment { wdAlignParagraphLeft = 0, wdAlignParagraphCenter = 1, wdAlignParagraphRight = 2 }
    public enum WdReplace { wdReplaceAll = 2 }
    public enum WdRowHeightRule { wdRowHeightAtLeast = 1 }
    public enum WdSaveFormat { wdFormatDocument = 0 }
    public enum WdWrapType { wdWrapSquare = 0 }

    static class Docx
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main", WP = "http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing";
        //Windows paths (\) in the code become / here
        internal static string FilePath(object f) => Path.DirectorySeparatorChar == '/' ? Regex.Replace(f.ToString(), @"\\+", "/") : f.ToString();
        //one wrapper per XML element, so formats set on it are kept
        internal static T Of<T>(XElement e, Func<XElement, T> make) where T : class
        {
            var o = e.Annotation<T>();
            if (o == null) e.AddAnnotation(o = make(e));
            return o;
        }
        internal static string Text(XElement p) => string.Concat(p.Descendants(W + "t").Select(t => t.Value));
        internal static XElement T(string s) => new XElement(W + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), s);
        static readonly string[] tcPrOrder = { "cnfStyle", "tcW", "gridSpan", "hMerge", "vMerge" };
        internal static void SetTcPr(XElement tc, string name, string val)
        {
            var pr = tc.Element(W + "tcPr");
            if (pr == null) tc.AddFirst(pr = new XElement(W + "tcPr"));
            pr.Elements(W + name).Remove();
            pr.Add(new XElement(W + name, val == null ? null : new XAttribute(W + "val", val)));
            pr.ReplaceNodes(pr.Elements().OrderBy(x => { int i = Array.IndexOf(tcPrOrder, x.Name.LocalName); return i < 0 ? 99 : i; }).ToList());
        }
        internal static int Span(XElement tc) => (int?)tc.Element(W + "tcPr")?.Element(W + "gridSpan")?.Attribute(W + "val") ?? 1;
        internal static byte[] Bytes(XDocument x)
        {
            var m = new MemoryStream();
            using (var w = XmlWriter.Create(m, new XmlWriterSettings { Encoding = new UTF8Encoding(false) })) x.Save(w);
            return m.ToArray();
        }
    }

    public class Application
    {
        internal List<Document> Docs = new List<Document>();
        public Application() { Selection = new Selection(this); }
        public Documents Documents => new Documents(this);
        /// <summary>
        /// The last document opened and not yet closed serves as the active one here, while in Word
        /// the active document follows window focus, not the order of opening.
        /// </summary>
        public Document ActiveDocument => Docs.Count > 0 ? Docs[Docs.Count - 1] : throw new InvalidOperationException("没有打开的文档");
        public Selection Selection { get; }
        public float CentimetersToPoints(float Centimeters) => Centimeters * 72f / 2.54f;
        /// <summary>
        /// Here Quit only forgets the open documents and ignores SaveChanges, so nothing is written
        /// to disk; Word's Quit also ends the Word process and first saves changed documents when
        /// SaveChanges asks it to.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => Docs.Clear();
    }

    public class ApplicationClass : Application { }

    public class Documents
    {
        readonly Application app;
        internal Documents(Application a) { app = a; }
        /// <summary>
        /// Only a zip package holding word/document.xml can be opened here, whereas Word's Open
        /// also reads other formats such as binary .doc; every change stays in memory until SaveAs.
        /// </summary>
        public Document Open(ref object FileName)
        {
            var d = new Document(app, Docx.FilePath(FileName));
            app.Docs.Add(d);
            return d;
        }
    }

    public class Document
    {
        internal readonly Dictionary<string, byte[]> Parts = new Dictionary<string, byte[]>();
        internal readonly XDocument Xml;
        internal XElement Body => Xml.Root.Element(Docx.W + "body");
        internal Document(Application app, string path)
        {
            Application = app;
            using (var zip = new ZipArchive(File.OpenRead(path)))
                foreach (var e in zip.Entries)
                    using (var s = e.Open()) { var m = new MemoryStream(); s.CopyTo(m); Parts[e.FullName] = m.ToArray(); }
            Xml = XDocument.Load(new MemoryStream(Parts["word/document.xml"]), LoadOptions.PreserveWhitespace);
        }
        internal void Edit(string part, XElement empty, Action<XElement> f)
        {
            var x = Parts.TryGetValue(part, out var b) ? XDocument.Load(new MemoryStream(b)) : new XDocument(empty);
            f(x.Root);
            Parts[part] = Docx.Bytes(x);
        }
        public Application Application { get; }
        public Tables Tables => new Tables(this);
        public InlineShapes InlineShapes => new InlineShapes(this);
        /// <summary>
        /// FileFormat and every other option are ignored here, and the output is always a .docx
        /// zip; in Word, wdFormatDocument (0) asks for the older binary .doc format, so a file
        /// saved here under that format still holds .docx content whatever its name.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password, ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            Parts["word/document.xml"] = Docx.Bytes(Xml);
            using (var zip = new ZipArchive(File.Create(Docx.FilePath(FileName)), ZipArchiveMode.Create))
                foreach (var p in Parts)
                    using (var s = zip.CreateEntry(p.Key).Open()) s.Write(p.Value, 0, p.Value.Length);
        }
        /// <summary>
        /// SaveChanges is ignored here and nothing is written, whereas Word saves the document
        /// before closing when SaveChanges asks for it.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => Application.Docs.Remove(this);
    }

    public class Tables
    {
        readonly Document doc;
        internal Tables(Document d) { doc = d; }
        public Table this[int Index] => Docx.Of(doc.Body.Elements(Docx.W + "tbl").ElementAt(Index - 1), e => new Table(e));
    }

    public class Table
    {
        internal readonly XElement E;
        internal Table(XElement e) { E = e; Rows = new Rows(this); Range = new Range(e); }
        public Rows Rows { get; }
        public Range Range { get; }
        public Borders Borders { get; } = new Borders();
        public Columns Columns { get; } = new Columns();
        public Cell Cell(int Row, int Column) => Docx.Of(Rows[Row].E.Elements(Docx.W + "tc").ElementAt(Column - 1), e => new Cell(e));
    }

    public class Rows
    {
        readonly Table t;
        internal Rows(Table t) { this.t = t; }
        IEnumerable<XElement> List => t.E.Elements(Docx.W + "tr");
        public int Count => List.Count();
        public Row this[int Index] => Docx.Of(List.ElementAt(Index - 1), e => new Row(e));
        public WdRowHeightRule HeightRule { get; set; }
        public float Height { get; set; }
        //a new row copies the cells of the last row (or of BeforeRow), without their content and vertical merges
        public Row Add(ref object BeforeRow)
        {
            var before = (BeforeRow as Row)?.E;
            var tr = new XElement(before ?? List.Last());
            tr.Descendants(Docx.W + "vMerge").Remove();
            foreach (var tc in tr.Elements(Docx.W + "tc"))
            {
                tc.Elements(Docx.W + "p").Skip(1).Remove();
                tc.Element(Docx.W + "p").Elements().Where(x => x.Name != Docx.W + "pPr").Remove();
            }
            if (before != null) before.AddBeforeSelf(tr); else List.Last().AddAfterSelf(tr);
            return Docx.Of(tr, e => new Row(e));
        }
    }

    public class Row
    {
        internal readonly XElement E;
        internal Row(XElement e) { E = e; Range = new Range(e); }
        public Range Range { get; }
        public float Height { get; set; }
    }

    public class Cell
    {
        internal readonly XElement E;
        internal Cell(XElement e) { E = e; Range = new Range(e); }
        public Range Range { get; }
        public Borders Borders { get; } = new Borders();
        //across a row the merge writes gridSpan, down a column vMerge; the cells' paragraphs with text go into the first cell
        public void Merge(Cell MergeTo)
        {
            List<XElement> cells;
            bool across = MergeTo.E.Parent == E.Parent;
            if (across)
            {
                var row = E.Parent.Elements(Docx.W + "tc").ToList();
                cells = row.GetRange(row.IndexOf(E), row.IndexOf(MergeTo.E) - row.IndexOf(E) + 1);
            }
            else
            {
                int c = E.ElementsBeforeSelf(Docx.W + "tc").Count();
                var below = E.Parent.ElementsAfterSelf(Docx.W + "tr").ToList();
                cells = new[] { E }.Concat(below.Take(below.IndexOf(MergeTo.E.Parent) + 1).Select(tr => tr.Elements(Docx.W + "tc").ElementAt(c))).ToList();
            }
            var ps = cells.SelectMany(x => x.Elements(Docx.W + "p")).Where(p => Docx.Text(p) != "").Select(p => new XElement(p)).ToList();
            if (ps.Count > 0) { E.Elements(Docx.W + "p").Remove(); E.Add(ps); }
            if (across) Docx.SetTcPr(E, "gridSpan", cells.Sum(Docx.Span).ToString());
            else Docx.SetTcPr(E, "vMerge", "restart");
            foreach (var x in cells.Skip(1))
                if (across) x.Remove();
                else { x.Elements(Docx.W + "p").Remove(); x.Add(new XElement(Docx.W + "p")); Docx.SetTcPr(x, "vMerge", null); }
        }
    }

    public class Range
    {
        internal readonly XElement E;
        internal Range(XElement e) { E = e; }
        public Font Font { get; } = new Font();
        public ParagraphFormat ParagraphFormat { get; } = new ParagraphFormat();
        public Cells Cells { get; } = new Cells();
        public Paragraphs Paragraphs => new Paragraphs(E);
        //a cell's text: its paragraphs are replaced by the text (\r between paragraphs), keeping the first paragraph's paragraph and font format
        public string Text
        {
            get => string.Join("\r", E.Descendants(Docx.W + "p").Select(Docx.Text)) + (E.Name == Docx.W + "tc" ? "\r\a" : "\r");
            set
            {
                var p0 = E.Element(Docx.W + "p");
                var pPr = p0?.Element(Docx.W + "pPr");
                var rPr = p0?.Elements(Docx.W + "r").Select(r => r.Element(Docx.W + "rPr")).FirstOrDefault(x => x != null);
                E.Elements(Docx.W + "p").Remove();
                E.Add((value ?? "").TrimEnd('\r', '\a').Split('\r').Select(s => new XElement(Docx.W + "p", pPr, new XElement(Docx.W + "r", rPr, Docx.T(s)))));
            }
        }
    }

    public class Paragraphs
    {
        readonly XElement e;
        internal Paragraphs(XElement e) { this.e = e; }
        public Paragraph this[int Index] => Docx.Of(e.Descendants(Docx.W + "p").ElementAt(Index - 1), x => new Paragraph());
    }

    public class Paragraph { public ParagraphFormat Format { get; set; } = new ParagraphFormat(); }
    public class ParagraphFormat { public WdParagraphAlignment Alignment { get; set; } }
    public class Font { public float Size { get; set; } public int Bold { get; set; } }
    public class Cells { public WdCellVerticalAlignment VerticalAlignment { get; set; } public float Height { get; set; } }
    public class Column { public float Width { get; set; } }
    public class Border { public bool Visible { get; set; } public WdColor Color { get; set; } public WdLineWidth LineWidth { get; set; } }

    public class Columns
    {
        readonly Dictionary<int, Column> d = new Dictionary<int, Column>();
        public Column this[int Index] => d.TryGetValue(Index, out var c) ? c : d[Index] = new Column();
    }

    public class Borders
    {
        readonly Dictionary<WdBorderType, Border> d = new Dictionary<WdBorderType, Border>();
        public Border this[WdBorderType Index] => d.TryGetValue(Index, out var b) ? b : d[Index] = new Border();
        public WdLineStyle InsideLineStyle { get; set; }
        public WdLineStyle OutsideLineStyle { get; set; }
    }

    public class Selection
    {
        internal Selection(Application a) { Find = new Find(a); }
        public Find Find { get; }
        public Cells Cells { get; } = new Cells();
    }

    public class Replacement
    {
        public string Text { get; set; }
        public void ClearFormatting() { }
    }

    public class Find
    {
        readonly Application app;
        internal Find(Application a) { app = a; }
        public string Text { get; set; }
        public Replacement Replacement { get; } = new Replacement();
        public void ClearFormatting() { }
        //searches each paragraph of the active document; with Replace = wdReplaceAll replaces all (the paragraph's new text goes into its first w:t)
        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards, ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format, ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics, ref object MatchAlefHamza, ref object MatchControl)
        {
            string f = FindText as string ?? Text, r = ReplaceWith as string ?? Replacement.Text;
            bool found = false;
            foreach (var p in app.ActiveDocument.Body.Descendants(Docx.W + "p"))
            {
                var ts = p.Descendants(Docx.W + "t").ToList();
                var s = string.Concat(ts.Select(t => t.Value));
                if (ts.Count == 0 || !s.Contains(f)) continue;
                found = true;
                if (!(Replace is WdReplace)) break;
                ts.ForEach(t => t.Value = "");
                ts[0].Value = s.Replace(f, r);
                ts[0].SetAttributeValue(XNamespace.Xml + "space", "preserve");
            }
            return found;
        }
    }

    public class InlineShapes
    {
        readonly Document doc;
        internal InlineShapes(Document d) { doc = d; }
        public InlineShape this[int Index] => Docx.Of(doc.Body.Descendants(Docx.WP + "inline").ElementAt(Index - 1), e => new InlineShape(e));
        //the picture goes into word/media with a relationship and content type, and inline into the first paragraph of Range
        public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            var bytes = File.ReadAllBytes(Docx.FilePath(FileName));
            string ext = Path.GetExtension(FileName).TrimStart('.').ToLower();
            int n = 1;
            while (doc.Parts.ContainsKey("word/media/image" + n + "." + ext)) n++;
            string name = "image" + n + "." + ext, rid = "rIdImage" + n;
            doc.Parts["word/media/" + name] = bytes;
            XNamespace R = "http://schemas.openxmlformats.org/package/2006/relationships", CT = "http://schemas.openxmlformats.org/package/2006/content-types";
            doc.Edit("word/_rels/document.xml.rels", new XElement(R + "Relationships"), x => x.Add(new XElement(R + "Relationship", new XAttribute("Id", rid),
                new XAttribute("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image"), new XAttribute("Target", "media/" + name))));
            doc.Edit("[Content_Types].xml", null, x =>
            {
                if (!x.Elements(CT + "Default").Any(d => (string)d.Attribute("Extension") == ext))
                    x.AddFirst(new XElement(CT + "Default", new XAttribute("Extension", ext), new XAttribute("ContentType", "image/" + (ext == "jpg" ? "jpeg" : ext))));
            });
            int id = (doc.Body.Descendants(Docx.WP + "docPr").Max(d => (int?)d.Attribute("id")) ?? 0) + 1;
            var inline = XElement.Parse(string.Format(PicXml, id, name, rid));
            ((Range as Range)?.E ?? doc.Body).Descendants(Docx.W + "p").First().Add(new XElement(Docx.W + "r", new XElement(Docx.W + "drawing", inline)));
            return Docx.Of(inline, e => new InlineShape(e));
        }
        const string PicXml = "<wp:inline xmlns:wp='http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing' xmlns:a='http://schemas.openxmlformats.org/drawingml/2006/main' xmlns:pic='http://schemas.openxmlformats.org/drawingml/2006/picture' xmlns:r='http://schemas.openxmlformats.org/officeDocument/2006/relationships'>"
            + "<wp:extent cx='914400' cy='914400'/><wp:docPr id='{0}' name='图片 {0}'/><a:graphic><a:graphicData uri='http://schemas.openxmlformats.org/drawingml/2006/picture'><pic:pic>"
            + "<pic:nvPicPr><pic:cNvPr id='{0}' name='{1}'/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed='{2}'/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>"
            + "<pic:spPr><a:xfrm><a:off x='0' y='0'/><a:ext cx='914400' cy='914400'/></a:xfrm><a:prstGeom prst='rect'><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:inline>";
    }

    public class InlineShape
    {
        readonly XElement E;
        Shape shape;
        internal InlineShape(XElement e) { E = e; }
        //width and height in points, written to the picture's extent (1 pt = 12700 EMU)
        public float Width { get => (long)E.Element(Docx.WP + "extent").Attribute("cx") / 12700f; set => Set("cx", value); }
        public float Height { get => (long)E.Element(Docx.WP + "extent").Attribute("cy") / 12700f; set => Set("cy", value); }
        void Set(string a, float pt)
        {
            foreach (var x in E.Descendants().Where(d => d.Attribute(a) != null)) x.SetAttributeValue(a, (long)(pt * 12700));
        }
        /// <summary>
        /// This returns only an in-memory Shape, and the XML stays an inline picture, so WrapFormat
        /// settings never reach the file; in Word the inline shape becomes a floating shape.
        /// </summary>
        public Shape ConvertToShape() => shape ?? (shape = new Shape());
    }

    public class Shape { public WrapFormat WrapFormat { get; } = new WrapFormat(); }
    public class WrapFormat { public WdWrapType Type { get; set; } }
}
