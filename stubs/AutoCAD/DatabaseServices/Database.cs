// Stand-in for AutoCAD's Autodesk.AutoCAD.DatabaseServices database core: Database, ObjectId, Handle, transactions, result buffers, collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }
    public enum DwgVersion { AC1009 = 16, AC1015 = 23, AC1800 = 25, AC1021 = 27, AC1024 = 29, AC1027 = 31, AC1032 = 33, Current = 33, Newest = 33 }
    public enum DxfCode
    {
        Operator = -4, Start = 0, Text = 1, TextStyleName = 7, LayerName = 8, Color = 62, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001
    }
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }

    public struct Handle
    {
        readonly long v;
        public Handle(long value) { v = value; }
        public long Value { get { return v; } }
        public override string ToString() { return v.ToString("X"); }
        public override bool Equals(object obj) { return obj is Handle && ((Handle)obj).v == v; }
        public override int GetHashCode() { return v.GetHashCode(); }
    }

    public struct ObjectId : IComparable<ObjectId>
    {
        internal readonly Database db; internal readonly long h;
        internal ObjectId(Database database, long handle) { db = database; h = handle; }
        public static ObjectId Null { get { return new ObjectId(); } }
        public bool IsNull { get { return db == null || h == 0; } }
        internal DBObject Obj { get { DBObject o = null; if (!IsNull) db.objects.TryGetValue(h, out o); return o; } }
        public bool IsValid { get { return Obj != null; } }
        public bool IsErased { get { var o = Obj; return o != null && o.IsErased; } }
        public Handle Handle { get { return new Handle(h); } }
        public Database Database { get { return db; } }
        public DBObject GetObject(OpenMode mode) { return Database.Open(this, mode, false, null); }
        public int CompareTo(ObjectId other) { return h.CompareTo(other.h); }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.IsNull ? b.IsNull : a.db == b.db && a.h == b.h; }
        public static bool operator !=(ObjectId a, ObjectId b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is ObjectId && this == (ObjectId)obj; }
        public override int GetHashCode() { return IsNull ? 0 : h.GetHashCode(); }
        public override string ToString() { return "(" + h + ")"; }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) : this() { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; private set; }
        public object Value { get; private set; }
        public override string ToString() { return "(" + TypeCode + "," + Value + ")"; }
    }

    public sealed class ResultBuffer : DisposableWrapper, IEnumerable<TypedValue>
    {
        internal readonly List<TypedValue> list = new List<TypedValue>();
        public ResultBuffer() { }
        public ResultBuffer(params TypedValue[] values) { list.AddRange(values); }
        public void Add(TypedValue value) { list.Add(value); }
        public TypedValue[] AsArray() { return list.ToArray(); }
        public IEnumerator<TypedValue> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
        public override string ToString() { return "(" + string.Join(",", list) + ")"; }
    }

    public class ObjectIdCollection : List<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] values) : base(values) { }
    }

    public class DBObjectCollection : List<DBObject> { }

    public class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) { return db.ModelSpaceId; }
        public static string GetSymbolNameFromPathName(string path, string extension)
        {
            string name = Path.GetFileName(path);
            if (!string.IsNullOrEmpty(extension) && name.EndsWith("." + extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase))
                name = name.Substring(0, name.Length - extension.TrimStart('.').Length - 1);
            return name;
        }
        const string bad = "<>/\\\":;?*,=`|";
        public static string RepairSymbolName(string symbol, bool allowVerticalBar)
        {
            return new string(symbol.Select(c => bad.IndexOf(c) >= 0 && !(allowVerticalBar && c == '|') || c < ' ' ? '_' : c).ToArray());
        }
    }

    public class TransactionManager : RXObject
    {
        internal readonly Database db; internal readonly List<Transaction> stack = new List<Transaction>();
        internal TransactionManager(Database database) { db = database; }
        public virtual Transaction StartTransaction() { var t = new Transaction(this); stack.Add(t); return t; }
        public Transaction TopTransaction { get { return stack.Count == 0 ? null : stack[stack.Count - 1]; } }
        public DBObject GetObject(ObjectId id, OpenMode mode) { return Database.Open(id, mode, false, TopTransaction); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { if (TopTransaction != null) TopTransaction.AddNewlyCreatedDBObject(obj, add); }
    }

    public class Transaction : DisposableWrapper
    {
        readonly TransactionManager tm; bool done;
        internal readonly Dictionary<DBObject, DBObject> snaps = new Dictionary<DBObject, DBObject>();
        internal readonly HashSet<DBObject> created = new HashSet<DBObject>(), written = new HashSet<DBObject>();
        internal Transaction(TransactionManager manager) { tm = manager; }
        public DBObject GetObject(ObjectId id, OpenMode mode) { return Database.Open(id, mode, false, this); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (obj == null) throw new Exception(ErrorStatus.eInvalidInput);
            if (add) { created.Add(obj); written.Add(obj); obj.writable = true; }
        }
        internal void Snap(DBObject o)
        {
            if (done || created.Contains(o) || snaps.ContainsKey(o)) return;
            snaps[o] = o.Snapshot();
        }
        void End()
        {
            done = true; tm.stack.Remove(this);
        }
        public void Commit()
        {
            if (done) return;
            var parent = tm.stack.Count > 1 && tm.stack[tm.stack.Count - 1] == this ? tm.stack[tm.stack.Count - 2] : null;
            End();
            if (parent == null) return;
            foreach (var kv in snaps) if (!parent.created.Contains(kv.Key) && !parent.snaps.ContainsKey(kv.Key)) parent.snaps[kv.Key] = kv.Value;
            parent.created.UnionWith(created); parent.written.UnionWith(written);
        }
        public void Abort()
        {
            if (done) return;
            End();
            foreach (var o in created) o.RemoveFromDatabase();
            foreach (var kv in snaps) kv.Key.RestoreFrom(kv.Value);
        }
        protected override void DeleteUnmanagedObject() { Abort(); }
    }

    public sealed partial class Database : DisposableWrapper
    {
        internal readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        internal long nextHandle = 1;
        internal static bool loading;
        ObjectId blockTable, layerTable, textStyleTable, dimStyleTable, regAppTable, viewTable, nod, groupDict;
        readonly TransactionManager tm;

        /// <summary>
        /// Both flags are ignored here: every database gets the default tables and records, unlike
        /// AutoCAD, where buildDefaultDrawing set to false gives an empty database meant to be
        /// filled by ReadDwgFile.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument) { tm = new TransactionManager(this); Init(); AddDefaults(); }

        internal void Init()
        {
            objects.Clear(); nextHandle = 1; Insbase = Point3d.Origin;
            blockTable = Add(new BlockTable()); layerTable = Add(new LayerTable()); textStyleTable = Add(new TextStyleTable());
            dimStyleTable = Add(new DimStyleTable()); regAppTable = Add(new RegAppTable()); viewTable = Add(new ViewTable());
            nod = Add(new DBDictionary()); groupDict = ((DBDictionary)nod.Obj).SetAt("ACAD_GROUP", new DBDictionary());
            nextHandle = 0x10;
        }
        // the records every drawing has (a drawing file may leave them out)
        internal void AddDefaults()
        {
            if (!Blocks.Has(BlockTableRecord.ModelSpace)) Blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            if (!Blocks.Has(BlockTableRecord.PaperSpace)) Blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            if (!Layers.Has("0")) Layers.Add(new LayerTableRecord { Name = "0" });
            if (!TextStyles.Has("Standard")) TextStyles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt" });
            if (!DimStyles.Has("Standard")) DimStyles.Add(new DimStyleTableRecord { Name = "Standard" });
            if (!RegApps.Has("ACAD")) RegApps.Add(new RegAppTableRecord { Name = "ACAD" });
        }

        // makes an object database-resident (keeps the given handle when it is free)
        internal ObjectId Add(DBObject o, long handle = 0)
        {
            if (o.db == this) return o.ObjectId;
            if (o.db != null) throw new Exception(ErrorStatus.eAlreadyInDb);
            if (handle <= 0 || objects.ContainsKey(handle)) handle = nextHandle;
            nextHandle = Math.Max(nextHandle, handle + 1);
            o.db = this; o.handle = handle; objects[handle] = o;
            o.writable = true; var t = tm.TopTransaction; if (t != null) { t.created.Add(o); t.written.Add(o); }
            if (!loading) o.OnAdded();
            return o.ObjectId;
        }

        internal static DBObject Open(ObjectId id, OpenMode mode, bool openErased, Transaction t)
        {
            if (id.IsNull) throw new Exception(ErrorStatus.eNullObjectId);
            var o = id.Obj;
            if (o == null) throw new Exception(ErrorStatus.eUnknownHandle);
            if (o.IsErased && !openErased) throw new Exception(ErrorStatus.eWasErased);
            var tmgr = id.db.tm;
            if (t == null) t = tmgr.TopTransaction;
            if (mode == OpenMode.ForWrite) { o.writable = true; if (t != null) { t.written.Add(o); t.Snap(o); } }
            else o.writable = tmgr.stack.Any(x => x.written.Contains(o)) || (t != null && t.written.Contains(o));
            return o;
        }

        internal void Touch(DBObject o)
        {
            var t = tm.TopTransaction; if (t != null) t.Snap(o);
        }

        public TransactionManager TransactionManager { get { return tm; } }
        public ObjectId BlockTableId { get { return blockTable; } }
        public ObjectId LayerTableId { get { return layerTable; } }
        public ObjectId TextStyleTableId { get { return textStyleTable; } }
        public ObjectId DimStyleTableId { get { return dimStyleTable; } }
        public ObjectId RegAppTableId { get { return regAppTable; } }
        public ObjectId ViewTableId { get { return viewTable; } }
        public ObjectId NamedObjectsDictionaryId { get { return nod; } }
        public ObjectId GroupDictionaryId { get { return groupDict; } }
        internal BlockTable Blocks { get { return (BlockTable)blockTable.Obj; } }
        internal LayerTable Layers { get { return (LayerTable)layerTable.Obj; } }
        internal TextStyleTable TextStyles { get { return (TextStyleTable)textStyleTable.Obj; } }
        internal DimStyleTable DimStyles { get { return (DimStyleTable)dimStyleTable.Obj; } }
        internal RegAppTable RegApps { get { return (RegAppTable)regAppTable.Obj; } }
        internal ObjectId ModelSpaceId { get { return Blocks.Get(BlockTableRecord.ModelSpace); } }
        internal BlockTableRecord ModelSpace { get { return (BlockTableRecord)ModelSpaceId.Obj; } }
        /// <summary>
        /// Always model space in this stub, unlike AutoCAD, where the current space can be a paper
        /// space layout.
        /// </summary>
        public ObjectId CurrentSpaceId { get { return ModelSpaceId; } }
        internal string clayer = "0", dimstyle = "Standard";
        public Point3d Insbase { get; set; }
        /// <summary>
        /// Fixed at the origin here, unlike AutoCAD, where it follows the drawing's UCSORG value.
        /// </summary>
        public Point3d Ucsorg { get { return Point3d.Origin; } }
        internal string FileName { get; set; }

        internal IEnumerable<Entity> ModelSpaceEntities()
        {
            return ModelSpace.ids.Select(i => i.Obj as Entity).Where(e => e != null && !e.IsErased).ToList();
        }
        Extents3d? Ext()
        {
            Extents3d? r = null;
            foreach (var e in ModelSpaceEntities())
            {
                Extents3d x; if (!e.TryExtents(out x)) continue;
                if (r == null) r = x; else { var y = r.Value; y.AddExtents(x); r = y; }
            }
            return r;
        }
        /// <summary>
        /// Worked out from the model-space entities on each read in this stub, unlike AutoCAD,
        /// which returns the stored header value that is only brought up to date on regeneration.
        /// </summary>
        public Point3d Extmin { get { var e = Ext(); return e == null ? new Point3d(1e20, 1e20, 1e20) : e.Value.MinPoint; } }
        public Point3d Extmax { get { var e = Ext(); return e == null ? new Point3d(-1e20, -1e20, -1e20) : e.Value.MaxPoint; } }

        /// <summary>
        /// createIfNotFound and identifier are ignored, so an unknown handle always throws here,
        /// unlike AutoCAD, which can create an id for it when asked.
        /// </summary>
        public ObjectId GetObjectId(bool createIfNotFound, Handle objHandle, int identifier)
        {
            if (objHandle.Value == 0) throw new Exception(ErrorStatus.eNullHandle);
            if (!objects.ContainsKey(objHandle.Value)) throw new Exception(ErrorStatus.eUnknownHandle);
            return new ObjectId(this, objHandle.Value);
        }
        public bool TryGetObjectId(Handle objHandle, out ObjectId id)
        {
            id = objects.ContainsKey(objHandle.Value) ? new ObjectId(this, objHandle.Value) : ObjectId.Null; return !id.IsNull;
        }

        // copies an entity of another database into a block of this one, with the layers, styles, blocks and apps it needs
        internal ObjectId Import(Entity src, BlockTableRecord owner)
        {
            var e = (Entity)src.Clone();
            ImportNeeds(src);
            var br = e as BlockReference;
            if (br != null) { foreach (var a in ((BlockReference)src).atts) ImportNeeds(a); if (!(br is Table)) br.btr = Blocks.Get(((BlockReference)src).Name); }
            return owner.AppendEntity(e);
        }
        internal void ImportNeeds(DBObject src)
        {
            var sdb = src.db; if (sdb == null || sdb == this) return;
            var ent = src as Entity;
            if (ent != null) CopyRecord(sdb.Layers, Layers, ent.Layer);
            var t = src as DBText; if (t != null) CopyRecord(sdb.TextStyles, TextStyles, t.TextStyleName);
            var mt = src as MText; if (mt != null) CopyRecord(sdb.TextStyles, TextStyles, mt.TextStyleName);
            var d = src as Dimension; if (d != null) CopyRecord(sdb.DimStyles, DimStyles, d.DimensionStyleName);
            foreach (var app in src.XDataApps()) CopyRecord(sdb.RegApps, RegApps, app);
            var br = src as BlockReference;
            if (br != null && !Blocks.Has(br.Name))
            {
                var sb = br.BlockTableRecord.Obj as BlockTableRecord;
                if (sb != null) CopyBlock(sb.Entities(), br.Name, sb.Origin);
            }
        }
        void CopyRecord(SymbolTable from, SymbolTable to, string name)
        {
            if (name == null || to.Has(name)) return;
            var id = from.Get(name); if (id.IsNull) return;
            var r = (SymbolTableRecord)id.Obj.Clone(); to.Add(r);
            if (r is DimStyleTableRecord) CopyRecord(from.db.TextStyles, TextStyles, ((DimStyleTableRecord)r).txsty);
        }
        ObjectId CopyBlock(IEnumerable<Entity> entities, string name, Point3d origin)
        {
            var nb = new BlockTableRecord { Name = name, Origin = origin };
            var id = Blocks.Add(nb);
            foreach (var e in entities) Import(e, nb);
            return id;
        }

        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            var ndb = new Database(true, true) { Insbase = basePoint };
            foreach (ObjectId id in outObjIds)
            {
                var e = id.Obj as Entity; if (e == null || e.IsErased) continue;
                ndb.Import(e, ndb.ModelSpace);
            }
            return ndb;
        }
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            if (!Blocks.Has(blockName)) return CopyBlock(dataBase.ModelSpaceEntities(), blockName, dataBase.Insbase);
            var old = (BlockTableRecord)Blocks[blockName].Obj; Touch(old);
            foreach (var e in old.Entities()) e.Erase();
            old.ids.Clear(); old.Origin = dataBase.Insbase;
            foreach (var e in dataBase.ModelSpaceEntities()) Import(e, old);
            return old.ObjectId;
        }

        /// <summary>
        /// The sharing mode, code-page conversion flag and password are ignored in this stub,
        /// unlike AutoCAD, which uses the password to open protected drawings.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName)) throw new Exception(ErrorStatus.eFileNotFound);
            DwgFile.Read(this, fileName); FileName = fileName;
        }
        /// <summary>
        /// Does nothing here, unlike AutoCAD, which reads in all remaining objects and, when
        /// closeFile is true, closes the drawing file.
        /// </summary>
        public void CloseInput(bool closeFile) { }
        /// <summary>
        /// The requested version is ignored in this stub, unlike AutoCAD, which writes the drawing
        /// in the given format.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version) { DwgFile.Write(this, fileName); FileName = fileName; }
    }
}
