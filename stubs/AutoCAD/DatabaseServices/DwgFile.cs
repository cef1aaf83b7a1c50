// Stand-in for the DWG file: reads and writes the stand-in's own XML drawing format (one element an object, attributes for its properties).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Writes a Database to an XML file and reads one back. For each object it stores only its
    /// PAttribute-tagged properties whose text differs from a freshly made instance, plus xdata,
    /// extension dictionaries and per-type lists such as polyline vertices or table cells. Reading
    /// fills a re-initialised database, defers block and group links until every handle exists, and
    /// then adds default records. AutoCAD's DWG save keeps every object and property, but here
    /// anything outside these paths is not stored.
    /// </summary>
    internal static class DwgFile
    {
        static readonly CultureInfo IC = CultureInfo.InvariantCulture;
        static readonly Dictionary<Type, PropertyInfo[]> props = new Dictionary<Type, PropertyInfo[]>();
        static readonly Dictionary<Type, object> defaults = new Dictionary<Type, object>();
        static readonly string[][] tables = { new[] { "Layer", "LayerTableRecord" }, new[] { "TextStyle", "TextStyleTableRecord" }, new[] { "DimStyle", "DimStyleTableRecord" }, new[] { "RegApp", "RegAppTableRecord" }, new[] { "View", "ViewTableRecord" } };
        // the symbol tables in the order of the names above
        static SymbolTable[] Tables(Database db) { return new SymbolTable[] { db.Layers, db.TextStyles, db.DimStyles, db.RegApps, (SymbolTable)db.ViewTableId.Obj }; }

        static PropertyInfo[] Props(Type t)
        {
            PropertyInfo[] r;
            if (!props.TryGetValue(t, out r))
                props[t] = r = t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(p => Attribute.IsDefined(p, typeof(PAttribute), true)).GroupBy(p => p.Name).Select(g => g.First()).ToArray();
            return r;
        }
        static object Default(Type t)
        {
            object o;
            if (!defaults.TryGetValue(t, out o)) defaults[t] = o = Activator.CreateInstance(t, true);
            return o;
        }
        static string Str(object v)
        {
            if (v is double) return ((double)v).ToString("R", IC);
            if (v is Point3d) { var p = (Point3d)v; return Str(p.X) + "," + Str(p.Y) + "," + Str(p.Z); }
            if (v is Point2d) { var p = (Point2d)v; return Str(p.X) + "," + Str(p.Y); }
            if (v is Vector3d) { var p = (Vector3d)v; return Str(p.X) + "," + Str(p.Y) + "," + Str(p.Z); }
            if (v is Scale3d) { var p = (Scale3d)v; return Str(p.X) + "," + Str(p.Y) + "," + Str(p.Z); }
            if (v is bool) return (bool)v ? "true" : "false";
            if (v is Handle) return v.ToString();
            return Convert.ToString(v, IC);
        }
        static double[] Nums(string s) { return s.Split(',').Select(x => double.Parse(x.Trim(), IC)).ToArray(); }
        static object Parse(Type t, string s)
        {
            if (t == typeof(string)) return s;
            if (Nullable.GetUnderlyingType(t) != null) t = Nullable.GetUnderlyingType(t);
            if (t == typeof(double)) return double.Parse(s, IC);
            if (t == typeof(Point3d)) return new Point3d(Nums(s));
            if (t == typeof(Point2d)) return new Point2d(Nums(s));
            if (t == typeof(Vector3d)) return new Vector3d(Nums(s));
            if (t == typeof(Scale3d)) { var n = Nums(s); return n.Length == 1 ? new Scale3d(n[0]) : new Scale3d(n[0], n[1], n[2]); }
            if (t == typeof(bool)) return s.Trim() == "1" || s.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            if (t.IsEnum) return Enum.Parse(t, s, true);
            return Convert.ChangeType(s, t, IC);
        }

        // ---------- writing ----------
        static XElement Obj(string name, DBObject o)
        {
            var e = new XElement(name, new XAttribute("Handle", o.Handle.ToString()));
            var def = Default(o.GetType());
            foreach (var p in Props(o.GetType()))
            {
                object v = p.GetValue(o, null), d = p.GetValue(def, null);
                if (v != null && !Equals(Str(v), d == null ? null : Str(d))) e.Add(new XAttribute(p.Name, Str(v)));
            }
            foreach (var g in DBObject.Split(o.xdata))
                e.Add(new XElement("XData", new XAttribute("App", g.Key), g.Value.Select(Val)));
            var xd = o.ExtensionDictionary.Obj as DBDictionary;
            if (xd != null && !xd.IsErased) e.Add(Dict("ExtensionDictionary", xd));
            return e;
        }
        static XElement Val(TypedValue v)
        {
            var x = new XElement("V", new XAttribute("Code", v.TypeCode), Str(v.Value));
            if (v.Value != null && v.Value.GetType() != Infer(v.TypeCode)) x.Add(new XAttribute("Type", v.Value.GetType().Name));
            return x;
        }
        static Type Infer(int c)
        {
            if (c >= 10 && c < 40 || c >= 110 && c < 113 || c >= 210 && c < 240 || c >= 1010 && c < 1040) return typeof(Point3d);
            if (c >= 40 && c < 60 || c >= 140 && c < 150 || c >= 460 && c < 470 || c >= 1040 && c < 1060) return typeof(double);
            if (c >= 60 && c < 80 || c >= 170 && c < 180 || c >= 270 && c < 290 || c >= 370 && c < 390 || c >= 400 && c < 410 || c >= 1060 && c <= 1070) return typeof(short);
            if (c >= 90 && c < 100 || c >= 420 && c < 430 || c >= 440 && c < 460 || c == 1071) return typeof(int);
            if (c >= 160 && c < 170) return typeof(long);
            if (c >= 290 && c < 300) return typeof(bool);
            return typeof(string);
        }
        static XElement Dict(string name, DBDictionary d)
        {
            var e = Obj(name, d);
            foreach (var kv in d)
            {
                // Entries that are not Xrecords, dictionaries or groups are skipped here and are
                // gone after reading, whereas AutoCAD keeps every dictionary entry in a DWG.
                var o = kv.Value.Obj; XElement x;
                if (o is Xrecord) { x = Obj("Xrecord", o); x.Add(((Xrecord)o).data.Select(Val)); }
                else if (o is DBDictionary) x = Dict("Dictionary", (DBDictionary)o);
                else if (o is Group) { var g = (Group)o; x = Obj("Group", g); x.Add(new XAttribute("Entities", string.Join(" ", g.GetAllEntityIds().Select(i => i.Handle.ToString())))); }
                else continue;
                x.ReplaceAttributes(new[] { new XAttribute("Key", kv.Key) }.Concat(x.Attributes().Select(a => new XAttribute(a)).ToList()).ToArray());
                e.Add(x);
            }
            return e;
        }
        static XElement Ent(Entity en)
        {
            var e = Obj(en.GetType().Name, en);
            var pl = en as Polyline; if (pl != null) e.Add(pl.v.Select(Vertex));
            var sp = en as Spline; if (sp != null) e.Add(sp.pts.Select(p => new XElement("Point", new XAttribute("P", Str(p)))));
            var h = en as Hatch; if (h != null) e.Add(h.loops.Select(l => new XElement("Loop", l.v.Select(Vertex))));
            var t = en as Table;
            if (t != null)
            {
                e.Add(t.rowH.Select(x => new XElement("Row", new XAttribute("Height", Str(x)))));
                e.Add(t.colW.Select(x => new XElement("Column", new XAttribute("Width", Str(x)))));
                for (int r = 0; r < t.cells.Count; r++)
                    for (int c = 0; c < t.cells[r].Count; c++)
                    {
                        var d = t.cells[r][c]; var x = new XElement("Cell", new XAttribute("Row", r), new XAttribute("Column", c), new XAttribute("Text", d.Text), new XAttribute("Alignment", d.Align));
                        if (d.Bg >= 0) x.Add(new XAttribute("Background", d.Bg));
                        if (d.Style != null) x.Add(new XAttribute("Style", d.Style));
                        e.Add(x);
                    }
            }
            else if (en is BlockReference) e.Add(((BlockReference)en).atts.Where(a => !a.IsErased).Select(a => Ent(a)));
            return e;
        }
        static XElement Vertex(Polyline.Vtx v)
        {
            var x = new XElement("Vertex", new XAttribute("P", Str(v.P)));
            if (v.B != 0) x.Add(new XAttribute("Bulge", Str(v.B)));
            if (v.SW != 0) x.Add(new XAttribute("StartWidth", Str(v.SW)));
            if (v.EW != 0) x.Add(new XAttribute("EndWidth", Str(v.EW)));
            return x;
        }

        internal static void Write(Database db, string fileName)
        {
            var root = new XElement("Drawing", new XAttribute("Clayer", db.clayer), new XAttribute("Dimstyle", db.dimstyle), new XAttribute("Insbase", Str(db.Insbase)));
            var tbls = Tables(db);
            for (int i = 0; i < tbls.Length; i++) foreach (var r in tbls[i].Records()) root.Add(Obj(tables[i][0], r));
            foreach (BlockTableRecord b in db.Blocks.Records())
            {
                var be = Obj("Block", b);
                foreach (var en in b.Entities()) be.Add(Ent(en));
                root.Add(be);
            }
            var nod = (DBDictionary)db.NamedObjectsDictionaryId.Obj;
            foreach (var x in Dict("Dictionary", nod).Elements())
            {
                if ((string)x.Attribute("Key") == "ACAD_GROUP") root.Add(x.Elements("Group"));
                else if (x.Name != "XData") root.Add(x);
            }
            new XDocument(root).Save(fileName);
        }

        // ---------- reading ----------
        sealed class Ctx { public Database db; public List<Action> later = new List<Action>(); }

        static long H(XElement x) { var a = x.Attribute("Handle"); return a == null ? 0 : Convert.ToInt64(a.Value, 16); }
        static void Fill(DBObject o, XElement x)
        {
            foreach (var p in Props(o.GetType()))
            {
                var a = x.Attribute(p.Name); var set = p.GetSetMethod(true);
                if (a != null && set != null) set.Invoke(o, new[] { Parse(p.PropertyType, a.Value) });
            }
        }
        static void Extras(Ctx c, DBObject o, XElement x)
        {
            foreach (var xd in x.Elements("XData"))
            {
                var l = o.xdata ?? (o.xdata = new List<TypedValue>());
                l.Add(new TypedValue(1001, (string)xd.Attribute("App"))); l.AddRange(xd.Elements("V").Select(ReadVal));
            }
            var ed = x.Element("ExtensionDictionary");
            if (ed != null) { var d = new DBDictionary(); c.db.Add(d, H(ed)); d.owner = o.handle; o.extDict = d.handle; ReadDict(c, d, ed); }
        }
        static TypedValue ReadVal(XElement v)
        {
            int code = (int)v.Attribute("Code"); var ta = v.Attribute("Type");
            Type t = ta == null ? Infer(code) : Type.GetType("System." + ta.Value) ?? (ta.Value == "Point3d" ? typeof(Point3d) : typeof(string));
            return new TypedValue(code, Parse(t, v.Value));
        }
        static void ReadDict(Ctx c, DBDictionary d, XElement x)
        {
            foreach (var e in x.Elements())
            {
                DBObject o;
                if (e.Name == "Xrecord") { var r = new Xrecord(); r.data.AddRange(e.Elements("V").Select(ReadVal)); o = r; }
                else if (e.Name == "Dictionary") o = new DBDictionary();
                else if (e.Name == "Group") o = new Group();
                else continue;
                Fill(o, e); c.db.Add(o, H(e)); o.owner = d.handle;
                d.items.Add(new KeyValuePair<string, ObjectId>((string)e.Attribute("Key") ?? (string)e.Attribute("Name"), o.ObjectId));
                Extras(c, o, e);
                if (o is DBDictionary) ReadDict(c, (DBDictionary)o, e);
                if (o is Group) GroupIds(c, (Group)o, e);
            }
        }
        static void GroupIds(Ctx c, Group g, XElement e)
        {
            var s = (string)e.Attribute("Entities") ?? "";
            c.later.Add(() => { foreach (var h in s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries)) { ObjectId id; if (c.db.TryGetObjectId(new Handle(Convert.ToInt64(h, 16)), out id)) g.ids.Add(id); } });
        }
        static Polyline.Vtx ReadVertex(XElement v)
        {
            Func<string, double> d = n => v.Attribute(n) == null ? 0 : double.Parse(v.Attribute(n).Value, IC);
            return new Polyline.Vtx { P = new Point2d(Nums((string)v.Attribute("P"))), B = d("Bulge"), SW = d("StartWidth"), EW = d("EndWidth") };
        }
        static Entity ReadEnt(Ctx c, XElement x, BlockTableRecord owner)
        {
            var t = typeof(Entity).Assembly.GetType("Autodesk.AutoCAD.DatabaseServices." + x.Name.LocalName);
            if (t == null || !typeof(Entity).IsAssignableFrom(t)) return null;
            var en = (Entity)Activator.CreateInstance(t, true);
            Fill(en, x);
            if (en.layer == null) en.layer = "0";
            var pl = en as Polyline; if (pl != null) pl.v.AddRange(x.Elements("Vertex").Select(ReadVertex));
            var sp = en as Spline; if (sp != null) sp.pts.AddRange(x.Elements("Point").Select(p => (Point3d)Parse(typeof(Point3d), (string)p.Attribute("P"))));
            var h = en as Hatch;
            if (h != null) foreach (var l in x.Elements("Loop")) { var p = new Polyline(); p.v.AddRange(l.Elements("Vertex").Select(ReadVertex)); p.Closed = true; h.loops.Add(p); }
            var tb = en as Table;
            if (tb != null)
            {
                var rows = x.Elements("Row").ToList(); var cols = x.Elements("Column").ToList();
                tb.SetSize(rows.Count, cols.Count);
                for (int i = 0; i < rows.Count; i++) tb.rowH[i] = (double)Parse(typeof(double), (string)rows[i].Attribute("Height") ?? "1");
                for (int i = 0; i < cols.Count; i++) tb.colW[i] = (double)Parse(typeof(double), (string)cols[i].Attribute("Width") ?? "2.5");
                foreach (var ce in x.Elements("Cell"))
                {
                    int r = (int)ce.Attribute("Row"), k = (int)ce.Attribute("Column"); if (r >= tb.cells.Count || k >= tb.colW.Count) continue;
                    var d = tb.cells[r][k]; d.Text = (string)ce.Attribute("Text") ?? "";
                    if (ce.Attribute("Alignment") != null) d.Align = (CellAlignment)Parse(typeof(CellAlignment), (string)ce.Attribute("Alignment"));
                    if (ce.Attribute("Background") != null) d.Bg = (short)(int)ce.Attribute("Background");
                    d.Style = (string)ce.Attribute("Style");
                }
            }
            else if (en is BlockReference)
            {
                var br = (BlockReference)en; var name = (string)x.Attribute("Name");
                c.later.Insert(0, () => { br.btr = c.db.Blocks.Get(name); });
            }
            if (owner != null) { c.db.Add(en, H(x)); en.owner = owner.handle; owner.ids.Add(en.ObjectId); }
            Extras(c, en, x);
            if (en is BlockReference && !(en is Table))
                foreach (var a in x.Elements("AttributeReference"))
                {
                    var ar = (AttributeReference)ReadEnt(c, a, null);
                    c.db.Add(ar, H(a)); ar.owner = en.handle; ((BlockReference)en).atts.Add(ar); Extras(c, ar, a);
                }
            return en;
        }

        internal static void Read(Database db, string fileName)
        {
            XElement root;
            try { root = XDocument.Load(fileName).Root; }
            catch (System.Xml.XmlException) { throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.eBadDwgFile); }
            var c = new Ctx { db = db };
            Database.loading = true;
            try
            {
                db.Init();
                long max = root.DescendantsAndSelf().Select(H).DefaultIfEmpty(0).Max();
                db.nextHandle = Math.Max(db.nextHandle, max + 1);
                var tbls = Tables(db);
                foreach (var x in root.Elements())
                {
                    string n = x.Name.LocalName; int ti = Array.FindIndex(tables, t => t[0] == n);
                    if (ti >= 0)
                    {
                        var r = (SymbolTableRecord)Activator.CreateInstance(typeof(Database).Assembly.GetType("Autodesk.AutoCAD.DatabaseServices." + tables[ti][1]));
                        Fill(r, x); db.Add(r, H(x)); r.owner = tbls[ti].handle; tbls[ti].ids.Add(r.ObjectId); Extras(c, r, x);
                    }
                    else if (n == "Block")
                    {
                        var b = new BlockTableRecord(); Fill(b, x); db.Add(b, H(x)); b.owner = db.Blocks.handle; db.Blocks.ids.Add(b.ObjectId); Extras(c, b, x);
                        foreach (var e in x.Elements()) ReadEnt(c, e, b);
                    }
                    else if (n == "Group" || n == "Dictionary" || n == "Xrecord")
                    {
                        var d = n == "Group" ? (DBDictionary)db.GroupDictionaryId.Obj : (DBDictionary)db.NamedObjectsDictionaryId.Obj;
                        ReadDict(c, d, new XElement("D", x));
                    }
                }
                db.AddDefaults();
                db.clayer = (string)root.Attribute("Clayer") ?? "0"; db.dimstyle = (string)root.Attribute("Dimstyle") ?? "Standard";
                if (root.Attribute("Insbase") != null) db.Insbase = (Point3d)Parse(typeof(Point3d), (string)root.Attribute("Insbase"));
                foreach (var a in c.later) a();
                foreach (var o in db.objects.Values.ToList()) if (o.db == db) o.OnAdded();
                foreach (var o in db.objects.Values) o.writable = false;
            }
            finally { Database.loading = false; }
        }
    }
}
