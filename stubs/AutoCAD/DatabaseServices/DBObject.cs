// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices objects: DBObject, Entity, extents, symbol tables and records, dictionaries, Xrecords, groups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    // marks a property kept in the drawing file
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class PAttribute : Attribute { }

    public abstract class DBObject : RXObject
    {
        internal Database db; internal long handle, owner; internal bool erased, writable;
        internal List<TypedValue> xdata; internal long extDict;

        public ObjectId ObjectId { get { return db == null ? ObjectId.Null : new ObjectId(db, handle); } }
        public Handle Handle { get { return new Handle(handle); } }
        public ObjectId OwnerId { get { return db == null || owner == 0 ? ObjectId.Null : new ObjectId(db, owner); } }
        public bool IsErased { get { return erased; } }

        // setters call W(): objects in a database must be open for write
        internal void W()
        {
            if (db == null || Database.loading) return;
            if (!writable) throw new Exception(ErrorStatus.eNotOpenForWrite);
            db.Touch(this);
        }
        internal void T() { if (db != null) db.Touch(this); }

        // as in AutoCAD, an object already open for write (opened or created so in a transaction) cannot be upgraded: eWasOpenForWrite
        public bool IsWriteEnabled { get { return db == null ? writable : db.TransactionManager.stack.Any(t => t.written.Contains(this)); } }
        public void UpgradeOpen()
        {
            if (db != null && IsWriteEnabled) throw new Exception(ErrorStatus.eWasOpenForWrite);
            writable = true;
            if (db == null) return;
            var t = db.TransactionManager.TopTransaction; if (t != null) { t.written.Add(this); t.Snap(this); }
        }
        public void DowngradeOpen()
        {
            writable = false;
            if (db != null) foreach (var t in db.TransactionManager.stack) t.written.Remove(this);
        }
        public void Erase() { Erase(true); }
        public virtual void Erase(bool erasing)
        {
            if (db == null) throw new Exception(ErrorStatus.eNotInDatabase);
            W(); erased = erasing;
        }

        internal static List<KeyValuePair<string, List<TypedValue>>> Split(IEnumerable<TypedValue> vals)
        {
            var r = new List<KeyValuePair<string, List<TypedValue>>>();
            if (vals == null) return r;
            foreach (var v in vals)
            {
                if (v.TypeCode == 1001) r.Add(new KeyValuePair<string, List<TypedValue>>(Convert.ToString(v.Value), new List<TypedValue>()));
                else if (r.Count > 0) r[r.Count - 1].Value.Add(v);
            }
            return r;
        }
        internal IEnumerable<string> XDataApps() { return Split(xdata).Select(g => g.Key); }
        public ResultBuffer XData
        {
            get { return xdata == null || xdata.Count == 0 ? null : new ResultBuffer(xdata.ToArray()); }
            set
            {
                W();
                var cur = Split(xdata);
                foreach (var g in Split(value))
                {
                    if (db != null && !Database.loading && !db.RegApps.Has(g.Key)) throw new Exception(ErrorStatus.eRegappIdNotFound);
                    int i = cur.FindIndex(c => string.Equals(c.Key, g.Key, StringComparison.OrdinalIgnoreCase));
                    if (g.Value.Count == 0) { if (i >= 0) cur.RemoveAt(i); }
                    else if (i >= 0) cur[i] = g; else cur.Add(g);
                }
                xdata = cur.SelectMany(g => new[] { new TypedValue(1001, g.Key) }.Concat(g.Value)).ToList();
            }
        }
        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            var g = Split(xdata).FirstOrDefault(c => string.Equals(c.Key, applicationName, StringComparison.OrdinalIgnoreCase));
            return g.Key == null ? null : new ResultBuffer(new[] { new TypedValue(1001, g.Key) }.Concat(g.Value).ToArray());
        }

        public ObjectId ExtensionDictionary { get { return db == null || extDict == 0 ? ObjectId.Null : new ObjectId(db, extDict); } }
        public void CreateExtensionDictionary()
        {
            if (db == null) throw new Exception(ErrorStatus.eNotInDatabase);
            if (extDict != 0 && db.objects.ContainsKey(extDict)) return;
            T(); var d = new DBDictionary(); db.Add(d); d.owner = handle; extDict = d.handle;
        }

        internal virtual void CopyLists() { if (xdata != null) xdata = new List<TypedValue>(xdata); }
        internal virtual void DeepClone() { }
        internal virtual void OnAdded()
        {
            foreach (var app in XDataApps()) if (!db.RegApps.Has(app)) db.RegApps.Add(new RegAppTableRecord { Name = app });
        }
        internal DBObject Snapshot() { var s = (DBObject)MemberwiseClone(); s.CopyLists(); return s; }
        internal void RestoreFrom(DBObject s)
        {
            for (var t = GetType(); t != typeof(RXObject); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(this, f.GetValue(s));
        }
        internal void RemoveFromDatabase() { if (db != null) { db.objects.Remove(handle); db = null; handle = 0; } }
        public override object Clone()
        {
            var c = (DBObject)MemberwiseClone(); c.CopyLists();
            c.db = null; c.handle = 0; c.owner = 0; c.erased = false; c.writable = true; c.extDict = 0;
            c.DeepClone(); return c;
        }
    }

    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) : this() { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        public void AddPoint(Point3d pt)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, pt.X), Math.Min(MinPoint.Y, pt.Y), Math.Min(MinPoint.Z, pt.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, pt.X), Math.Max(MaxPoint.Y, pt.Y), Math.Max(MaxPoint.Z, pt.Z));
        }
        public void AddExtents(Extents3d src) { AddPoint(src.MinPoint); AddPoint(src.MaxPoint); }
        public void TransformBy(Matrix3d mat)
        {
            var pts = Corners().Select(p => p.TransformBy(mat)).ToList();
            this = Of(pts);
        }
        internal IEnumerable<Point3d> Corners()
        {
            Point3d a = MinPoint, b = MaxPoint;
            for (int i = 0; i < 8; i++) yield return new Point3d((i & 1) == 0 ? a.X : b.X, (i & 2) == 0 ? a.Y : b.Y, (i & 4) == 0 ? a.Z : b.Z);
        }
        internal static Extents3d Of(IEnumerable<Point3d> pts)
        {
            var l = pts.ToList(); var e = new Extents3d(l[0], l[0]);
            foreach (var p in l) e.AddPoint(p);
            return e;
        }
        public override string ToString() { return "(" + MinPoint + "," + MaxPoint + ")"; }
    }

    public abstract partial class Entity : DBObject
    {
        internal string layer; internal short color = 256; internal bool visible = true;

        [P] public string Layer
        {
            get { return layer ?? "0"; }
            set
            {
                W();
                var d = db ?? HostApplicationServices.WorkingDatabase;
                if (d == null || Database.loading) { layer = value; return; }
                var id = d.Layers.Get(value);
                if (id.IsNull) throw new Exception(ErrorStatus.eKeyNotFound);
                layer = ((SymbolTableRecord)id.Obj).Name;
            }
        }
        public ObjectId LayerId
        {
            get { var d = db ?? HostApplicationServices.WorkingDatabase; return d == null ? ObjectId.Null : d.Layers.Get(Layer); }
            set
            {
                var r = value.Obj as LayerTableRecord;
                if (r == null) throw new Exception(value.IsNull ? ErrorStatus.eNullObjectId : ErrorStatus.eInvalidInput);
                W(); layer = r.Name;
                if (db != null && !db.Layers.Has(r.Name)) db.ImportNeeds(this);
            }
        }
        [P] public int ColorIndex { get { return color; } set { W(); color = (short)value; } }
        /// <summary>
        /// This stub keeps only the colour index and always reports the ByAci method, so a true
        /// colour set here is not kept, unlike AutoCAD, where an entity holds the full Color.
        /// </summary>
        public Color Color { get { return Color.FromColorIndex(ColorMethod.ByAci, color); } set { W(); color = value.ColorIndex; } }
        [P] public bool Visible { get { return visible; } set { W(); visible = value; } }
        public string BlockName { get { var b = OwnerId.Obj as BlockTableRecord; return b == null ? "" : b.Name; } }
        /// <summary>
        /// Does nothing in this stub, unlike AutoCAD, where Highlight and Unhighlight change how
        /// the entity is drawn on screen.
        /// </summary>
        public void Highlight() { }
        public void Unhighlight() { }

        internal abstract void TransformCore(Matrix3d m);
        public void TransformBy(Matrix3d transform) { W(); TransformCore(transform); }
        public virtual void Explode(DBObjectCollection entitySet) { throw new Exception(ErrorStatus.eNotApplicable); }

        internal virtual bool TryExtents(out Extents3d ext)
        {
            var pts = Segs().SelectMany(s => s.Sample()).ToList();
            ext = pts.Count == 0 ? new Extents3d() : Extents3d.Of(pts);
            return pts.Count > 0;
        }
        public Extents3d GeometricExtents
        {
            get { Extents3d e; if (!TryExtents(out e)) throw new Exception(ErrorStatus.eInvalidExtents); return e; }
        }

        internal virtual string DxfName { get { return GetType().Name.ToUpperInvariant(); } }
        // the outline as segments; non-curves give their extents rectangle
        internal virtual List<Seg> Segs() { return Geo.Ring(ShapePoints()); }
        internal virtual List<Point3d> ShapePoints()
        {
            Extents3d e; if (!TryExtents(out e)) return new List<Point3d>();
            Point3d a = e.MinPoint, b = e.MaxPoint;
            return new List<Point3d> { a, new Point3d(b.X, a.Y, a.Z), new Point3d(b.X, b.Y, a.Z), new Point3d(a.X, b.Y, a.Z), a };
        }
        internal double DistanceToPoint(Point3d p)
        {
            if (this is Curve) return Geo.Dist2d(Segs(), p);
            Extents3d e; if (!TryExtents(out e)) return double.MaxValue;
            double dx = Math.Max(0, Math.Max(e.MinPoint.X - p.X, p.X - e.MaxPoint.X)), dy = Math.Max(0, Math.Max(e.MinPoint.Y - p.Y, p.Y - e.MaxPoint.Y));
            return Math.Sqrt(dx * dx + dy * dy);
        }
        internal virtual List<Seg> ExtSegs(bool extend) { var l = Segs(); if (extend && l.Count > 0 && (this is Line || this is Arc)) for (int i = 0; i < l.Count; i++) { var s = l[i]; s.Ext = true; l[i] = s; } return l; }

        public void IntersectWith(Entity entityPointer, Intersect intersectType, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            var a = ExtSegs(intersectType == Intersect.ExtendThis || intersectType == Intersect.ExtendBoth);
            var b = entityPointer.ExtSegs(intersectType == Intersect.ExtendArgument || intersectType == Intersect.ExtendBoth);
            foreach (var p in Geo.Intersect(a, b)) points.Add(p);
        }
        public void IntersectWith(Entity entityPointer, Intersect intersectType, Plane projectionPlane, Point3dCollection points, IntPtr thisGraphicSystemMarker, IntPtr otherGraphicSystemMarker)
        {
            // The projection plane is ignored here and the plain intersection is returned, unlike
            // AutoCAD, which projects both entities onto the plane first.
            IntersectWith(entityPointer, intersectType, points, thisGraphicSystemMarker, otherGraphicSystemMarker);
        }

        internal override void OnAdded()
        {
            base.OnAdded();
            if (layer == null) layer = db.clayer;
            if (!db.Layers.Has(layer)) db.Layers.Add(new LayerTableRecord { Name = layer });
        }
    }

    public class FullSubentityPath
    {
        /// <summary>
        /// Both arguments are dropped in this stub, unlike AutoCAD, whose path keeps the object ids
        /// and the subentity id it was built from.
        /// </summary>
        public FullSubentityPath(ObjectId[] objectIds, SubentityId subentId) { }
    }
    public struct SubentityId { }

    // symbol tables
    public abstract class SymbolTable : DBObject, IEnumerable
    {
        internal List<ObjectId> ids = new List<ObjectId>();
        internal override void CopyLists() { base.CopyLists(); ids = new List<ObjectId>(ids); }
        internal IEnumerable<SymbolTableRecord> Records() { return ids.Select(i => i.Obj as SymbolTableRecord).Where(r => r != null && !r.IsErased); }
        internal ObjectId Get(string name)
        {
            var r = name == null ? null : Records().FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            return r == null ? ObjectId.Null : r.ObjectId;
        }
        public bool Has(string key) { return !Get(key).IsNull; }
        public ObjectId this[string key] { get { var id = Get(key); if (id.IsNull) throw new Exception(ErrorStatus.eKeyNotFound); return id; } }
        public ObjectId Add(SymbolTableRecord value)
        {
            if (string.IsNullOrEmpty(value.Name)) throw new Exception(ErrorStatus.eInvalidInput);
            if (Has(value.Name)) throw new Exception(ErrorStatus.eDuplicateRecordName);
            if (db == null) throw new Exception(ErrorStatus.eNotInDatabase);
            T(); var id = db.Add(value); value.owner = handle; ids.Add(id); return id;
        }
        public SymbolTableEnumerator GetEnumerator() { return new SymbolTableEnumerator(Records().Select(r => r.ObjectId).ToList()); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
    public sealed class SymbolTableEnumerator : IEnumerator<ObjectId>
    {
        readonly List<ObjectId> l; int i = -1;
        internal SymbolTableEnumerator(List<ObjectId> list) { l = list; }
        public ObjectId Current { get { return l[i]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++i < l.Count; }
        public void Reset() { i = -1; }
        public void Dispose() { }
    }
    public abstract class SymbolTableRecord : DBObject
    {
        internal string name;
        [P] public string Name
        {
            get { return name; }
            set
            {
                W();
                var t = OwnerId.Obj as SymbolTable;
                if (t != null && !string.Equals(name, value, StringComparison.OrdinalIgnoreCase) && t.Has(value)) throw new Exception(ErrorStatus.eDuplicateRecordName);
                if (db != null && name != null) Renamed(name, value);
                name = value;
            }
        }
        // entities name their layer and styles: follow a rename
        void Renamed(string o, string n)
        {
            Func<string, bool> eq = x => string.Equals(x, o, StringComparison.OrdinalIgnoreCase);
            foreach (var x in db.objects.Values)
            {
                if (this is LayerTableRecord && x is Entity && eq(((Entity)x).layer)) ((Entity)x).layer = n;
                if (this is TextStyleTableRecord && x is DBText && eq(((DBText)x).style)) ((DBText)x).style = n;
                if (this is TextStyleTableRecord && x is DimStyleTableRecord && eq(((DimStyleTableRecord)x).txsty)) ((DimStyleTableRecord)x).txsty = n;
                if (this is DimStyleTableRecord && x is Dimension && eq(((Dimension)x).dimStyle)) ((Dimension)x).dimStyle = n;
            }
            if (this is LayerTableRecord && eq(db.clayer)) db.clayer = n;
        }
    }

    public sealed class BlockTable : SymbolTable { }
    public sealed class LayerTable : SymbolTable { }
    public sealed class TextStyleTable : SymbolTable { }
    public sealed class DimStyleTable : SymbolTable { }
    public sealed class RegAppTable : SymbolTable { }
    public sealed class ViewTable : SymbolTable { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        internal List<ObjectId> ids = new List<ObjectId>();
        Point3d origin;
        internal override void CopyLists() { base.CopyLists(); ids = new List<ObjectId>(ids); }
        [P] public Point3d Origin { get { return origin; } set { W(); origin = value; } }
        internal IEnumerable<Entity> Entities() { return ids.Select(i => i.Obj as Entity).Where(e => e != null && !e.IsErased).ToList(); }
        public ObjectId AppendEntity(Entity entity)
        {
            if (db == null) throw new Exception(ErrorStatus.eNotInDatabase);
            if (entity.db != null) throw new Exception(ErrorStatus.eAlreadyInDb);
            T(); db.ImportNeeds(entity);
            var id = db.Add(entity); entity.owner = handle; ids.Add(id); return id;
        }
        public IEnumerator<ObjectId> GetEnumerator() { return Entities().Select(e => e.ObjectId).GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public ObjectIdCollection GetBlockReferenceIds(bool directOnly, bool forceValidity)
        {
            var r = new ObjectIdCollection();
            if (db != null)
                foreach (var o in db.objects.Values.ToList())
                {
                    var br = o as BlockReference;
                    if (br != null && !br.IsErased && !(br is Table) && br.btr == ObjectId) r.Add(br.ObjectId);
                }
            return r;
        }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        short color = 7; bool off, plot = true;
        /// <summary>
        /// As with Entity.Color, only the colour index is stored here, so a true colour given to a
        /// layer is not kept, unlike AutoCAD.
        /// </summary>
        public Color Color { get { return Color.FromColorIndex(ColorMethod.ByAci, color); } set { W(); color = value.ColorIndex; } }
        [P] internal short ColorIndex { get { return color; } set { W(); color = value; } }
        [P] public bool IsOff { get { return off; } set { W(); off = value; } }
        [P] public bool IsPlottable { get { return plot; } set { W(); plot = value; } }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        string file = "";
        [P] public string FileName { get { return file; } set { W(); file = value; } }
    }

    public class DimStyleTableRecord : SymbolTableRecord
    {
        internal string txsty = "Standard";
        bool sd1, sd2, se1, se2, tih = true, toh = true; double scale = 1, txt = 2.5; int dec = 4, tmove;
        public ObjectId Dimtxsty
        {
            get { return db == null ? ObjectId.Null : db.TextStyles.Get(txsty); }
            set { var r = value.Obj as TextStyleTableRecord; if (r == null) throw new Exception(ErrorStatus.eInvalidInput); W(); txsty = r.Name; }
        }
        [P] internal string DimtxstyName { get { return txsty; } set { W(); txsty = value; } }
        [P] public bool Dimsd1 { get { return sd1; } set { W(); sd1 = value; } }
        [P] public bool Dimsd2 { get { return sd2; } set { W(); sd2 = value; } }
        [P] public bool Dimse1 { get { return se1; } set { W(); se1 = value; } }
        [P] public bool Dimse2 { get { return se2; } set { W(); se2 = value; } }
        [P] public bool Dimtih { get { return tih; } set { W(); tih = value; } }
        [P] public bool Dimtoh { get { return toh; } set { W(); toh = value; } }
        [P] public double Dimscale { get { return scale; } set { W(); scale = value; } }
        [P] public double Dimtxt { get { return txt; } set { W(); txt = value; } }
        [P] public int Dimdec { get { return dec; } set { W(); dec = value; } }
        [P] public int Dimtmove { get { return tmove; } set { W(); tmove = value; } }
    }

    public class RegAppTableRecord : SymbolTableRecord { }

    public abstract class AbstractViewTableRecord : SymbolTableRecord
    {
        Point2d center; double height = 1, width = 1, twist; Point3d target; Vector3d dir = Vector3d.ZAxis;
        [P] public Point2d CenterPoint { get { return center; } set { W(); center = value; } }
        [P] public double Height { get { return height; } set { W(); height = value; } }
        [P] public double Width { get { return width; } set { W(); width = value; } }
        [P] public Point3d Target { get { return target; } set { W(); target = value; } }
        [P] public Vector3d ViewDirection { get { return dir; } set { W(); dir = value; } }
        [P] public double ViewTwist { get { return twist; } set { W(); twist = value; } }
    }
    public class ViewTableRecord : AbstractViewTableRecord { }

    // dictionaries, xrecords, groups
    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) : this() { Key = key; Value = value; }
        public string Key { get; private set; }
        public ObjectId Value { get; private set; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        internal List<KeyValuePair<string, ObjectId>> items = new List<KeyValuePair<string, ObjectId>>();
        internal override void CopyLists() { base.CopyLists(); items = new List<KeyValuePair<string, ObjectId>>(items); }
        IEnumerable<KeyValuePair<string, ObjectId>> Live() { return items.Where(kv => kv.Value.IsValid && !kv.Value.IsErased); }
        int Find(string key) { return items.FindIndex(kv => string.Equals(kv.Key, key, StringComparison.OrdinalIgnoreCase) && kv.Value.IsValid && !kv.Value.IsErased); }
        public int Count { get { return Live().Count(); } }
        public bool Contains(string entryName) { return Find(entryName) >= 0; }
        public ObjectId GetAt(string entryName) { int i = Find(entryName); if (i < 0) throw new Exception(ErrorStatus.eKeyNotFound); return items[i].Value; }
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            if (db == null) throw new Exception(ErrorStatus.eNotInDatabase);
            T(); int i = Find(searchKey);
            var id = newValue.db == null ? db.Add(newValue) : newValue.ObjectId; newValue.owner = handle;
            if (i >= 0) { items[i].Value.Obj.erased = true; items[i] = new KeyValuePair<string, ObjectId>(searchKey, id); }
            else items.Add(new KeyValuePair<string, ObjectId>(searchKey, id));
            return id;
        }
        public IEnumerator<DBDictionaryEntry> GetEnumerator() { return Live().Select(kv => new DBDictionaryEntry(kv.Key, kv.Value)).ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Xrecord : DBObject
    {
        internal List<TypedValue> data = new List<TypedValue>();
        internal override void CopyLists() { base.CopyLists(); data = new List<TypedValue>(data); }
        public ResultBuffer Data { get { return new ResultBuffer(data.ToArray()); } set { W(); data = value == null ? new List<TypedValue>() : value.ToList(); } }
    }

    public class Group : DBObject
    {
        internal List<ObjectId> ids = new List<ObjectId>(); string desc = ""; bool sel = true;
        public Group() { }
        public Group(string grpDesc, bool selectable) { desc = grpDesc ?? ""; sel = selectable; }
        internal override void CopyLists() { base.CopyLists(); ids = new List<ObjectId>(ids); }
        [P] public string Description { get { return desc; } set { W(); desc = value; } }
        [P] public bool Selectable { get { return sel; } set { W(); sel = value; } }
        public ObjectId[] GetAllEntityIds() { return ids.Where(i => i.IsValid && !i.IsErased).ToArray(); }
        public void Append(ObjectId id) { W(); if (!ids.Contains(id)) ids.Add(id); }
        public void Append(ObjectIdCollection ids) { foreach (ObjectId id in ids) Append(id); }
        public void Remove(ObjectId id) { W(); ids.Remove(id); }
        public void Remove(ObjectIdCollection ids) { foreach (ObjectId id in ids) Remove(id); }
        public void Clear() { W(); ids.Clear(); }
    }
}
