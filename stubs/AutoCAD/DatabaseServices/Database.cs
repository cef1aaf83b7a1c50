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
        Invalid = -9999, XDictionary = -6, PReactors = -5, Operator = -4, XDataStart = -3, FirstEntityId = -2, HeaderId = -2, End = -1,
        Start = 0, Text = 1, XRefPath = 1, ShapeName = 2, BlockName = 2, AttributeTag = 2, SymbolTableName = 2, MlineStyleName = 2, SymbolTableRecordName = 2,
        AttributePrompt = 3, DimStyleName = 3, LinetypeProse = 3, TextFontFile = 3, Description = 3, DimPostString = 3, TextBigFontFile = 4,
        DimensionAlternativePrefixSuffix = 4, CLShapeName = 4, SymbolTableRecordComments = 4, Handle = 5, DimensionBlock = 5, LinetypeName = 6,
        DimBlk1 = 6, TextStyleName = 7, DimBlk2 = 7, LayerName = 8, CLShapeText = 9, XCoordinate = 10, YCoordinate = 20, ZCoordinate = 30,
        Elevation = 38, Thickness = 39, Real = 40, TxtSize = 40, ViewportHeight = 40, TxtStyleXScale = 41, ViewWidth = 41, ViewportAspect = 41,
        TxtStylePSize = 42, ViewLensLength = 42, ViewFrontClip = 43, ViewBackClip = 44, ShapeXOffset = 44, ShapeYOffset = 45, ViewHeight = 45,
        ShapeScale = 46, PixelScale = 47, LinetypeScale = 48, DashLength = 49, MlineOffset = 49, LinetypeElement = 49, Angle = 50, ViewportSnapAngle = 50,
        ViewportTwist = 51, Visibility = 60, LayerLinetype = 61, Color = 62, HasSubentities = 66, ViewportVisibility = 67, ViewportActive = 68,
        ViewportNumber = 69, Int16 = 70, ViewMode = 71, TxtStyleFlags = 71, RegAppFlags = 71, CircleSides = 72, LinetypeAlign = 72, LinetypePdc = 73,
        Int32 = 90, Subclass = 100, EmbeddedObjectStart = 101, ControlString = 102, DimVarHandle = 105, UcsOrg = 110, UcsOrientationX = 111,
        UcsOrientationY = 112, XReal = 140, ViewBrightness = 141, ViewContrast = 142, Int64 = 160, XInt16 = 170, NormalX = 210, NormalY = 220, NormalZ = 230,
        XXInt16 = 270, Int8 = 280, RenderMode = 281, Bool = 290, XTextString = 300, BinaryChunk = 310, ArbitraryHandle = 320, SoftPointerId = 330,
        HardPointerId = 340, SoftOwnershipId = 350, HardOwnershipId = 360, LineWeight = 370, PlotStyleNameType = 380, PlotStyleNameId = 390,
        ExtendedInt16 = 400, LayoutName = 410, ColorRgb = 420, ColorName = 430, Alpha = 440, GradientObjType = 450, GradientPatType = 451,
        GradientTintType = 452, GradientColCount = 453, GradientAngle = 460, GradientShift = 461, GradientTintVal = 462, GradientColVal = 463,
        GradientName = 470, Comment = 999, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001, ExtendedDataControlString = 1002,
        ExtendedDataLayerName = 1003, ExtendedDataBinaryChunk = 1004, ExtendedDataHandle = 1005, ExtendedDataXCoordinate = 1010,
        ExtendedDataWorldXCoordinate = 1011, ExtendedDataWorldXDisp = 1012, ExtendedDataWorldXDir = 1013, ExtendedDataYCoordinate = 1020,
        ExtendedDataWorldYCoordinate = 1021, ExtendedDataWorldYDisp = 1022, ExtendedDataWorldYDir = 1023, ExtendedDataZCoordinate = 1030,
        ExtendedDataWorldZCoordinate = 1031, ExtendedDataWorldZDisp = 1032, ExtendedDataWorldZDir = 1033, ExtendedDataReal = 1040,
        ExtendedDataDist = 1041, ExtendedDataScale = 1042, ExtendedDataInteger16 = 1070, ExtendedDataInteger32 = 1071
    }
    public enum Intersect { OnBothOperands = 0, ExtendThis = 1, ExtendArgument = 2, ExtendBoth = 3 }

    public struct Handle : IComparable<Handle>
    {
        readonly long v;
        public Handle(long value) { v = value; }
        public long Value { get { return v; } }
        public int CompareTo(Handle other) { return v.CompareTo(other.v); }
        public override string ToString() { return v.ToString("X"); }
        public override bool Equals(object obj) { return obj is Handle && ((Handle)obj).v == v; }
        public override int GetHashCode() { return v.GetHashCode(); }
        public static bool operator ==(Handle a, Handle b) { return a.v == b.v; }
        public static bool operator !=(Handle a, Handle b) { return a.v != b.v; }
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
        public bool IsEffectivelyErased { get { return IsErased; } }
        public Handle Handle { get { return new Handle(h); } }
        public Database Database { get { return db; } }
        public RXClass ObjectClass { get { var o = Obj; return o == null ? null : RXClass.GetClass(o.GetType()); } }
        public DBObject GetObject(OpenMode mode) { return GetObject(mode, false); }
        public DBObject GetObject(OpenMode mode, bool openErased) { return Database.Open(this, mode, openErased, null); }
        public DBObject GetObject(OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) { return GetObject(mode, openErased); }
        public DBObject Open(OpenMode mode) { return GetObject(mode); }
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
        public TypedValue(int typeCode) : this(typeCode, null) { }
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
        public void Add(object value) { list.Add((TypedValue)value); }
        public TypedValue[] AsArray() { return list.ToArray(); }
        public IEnumerator<TypedValue> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
        public override string ToString() { return "(" + string.Join(",", list) + ")"; }
    }

    public class ObjectIdCollection : IList<ObjectId>, IList
    {
        readonly List<ObjectId> list = new List<ObjectId>();
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] values) { list.AddRange(values); }
        public int Count { get { return list.Count; } }
        public ObjectId this[int index] { get { return list[index]; } set { list[index] = value; } }
        public int Add(ObjectId value) { list.Add(value); return list.Count - 1; }
        public void Clear() { list.Clear(); }
        public bool Contains(ObjectId value) { return list.Contains(value); }
        public int IndexOf(ObjectId value) { return list.IndexOf(value); }
        public void Insert(int index, ObjectId value) { list.Insert(index, value); }
        public void Remove(ObjectId value) { list.Remove(value); }
        public void RemoveAt(int index) { list.RemoveAt(index); }
        public void CopyTo(ObjectId[] array, int index) { list.CopyTo(array, index); }
        public IEnumerator<ObjectId> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
        void ICollection<ObjectId>.Add(ObjectId item) { list.Add(item); }
        bool ICollection<ObjectId>.Remove(ObjectId item) { return list.Remove(item); }
        bool ICollection<ObjectId>.IsReadOnly { get { return false; } }
        object IList.this[int index] { get { return list[index]; } set { list[index] = (ObjectId)value; } }
        int IList.Add(object value) { return Add((ObjectId)value); }
        bool IList.Contains(object value) { return value is ObjectId && list.Contains((ObjectId)value); }
        int IList.IndexOf(object value) { return value is ObjectId ? list.IndexOf((ObjectId)value) : -1; }
        void IList.Insert(int index, object value) { list.Insert(index, (ObjectId)value); }
        void IList.Remove(object value) { if (value is ObjectId) list.Remove((ObjectId)value); }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }

    public class DBObjectCollection : DisposableWrapper, IList<DBObject>, IList
    {
        readonly List<DBObject> list = new List<DBObject>();
        public DBObjectCollection() { }
        public int Count { get { return list.Count; } }
        public DBObject this[int index] { get { return list[index]; } set { list[index] = value; } }
        public int Add(DBObject value) { list.Add(value); return list.Count - 1; }
        public void Clear() { list.Clear(); }
        public bool Contains(DBObject value) { return list.Contains(value); }
        public int IndexOf(DBObject value) { return list.IndexOf(value); }
        public void Insert(int index, DBObject value) { list.Insert(index, value); }
        public void Remove(DBObject value) { list.Remove(value); }
        public void RemoveAt(int index) { list.RemoveAt(index); }
        public void CopyTo(DBObject[] array, int index) { list.CopyTo(array, index); }
        public IEnumerator<DBObject> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
        void ICollection<DBObject>.Add(DBObject item) { list.Add(item); }
        bool ICollection<DBObject>.Remove(DBObject item) { return list.Remove(item); }
        bool ICollection<DBObject>.IsReadOnly { get { return false; } }
        object IList.this[int index] { get { return list[index]; } set { list[index] = (DBObject)value; } }
        int IList.Add(object value) { return Add((DBObject)value); }
        bool IList.Contains(object value) { return list.Contains(value as DBObject); }
        int IList.IndexOf(object value) { return list.IndexOf(value as DBObject); }
        void IList.Insert(int index, object value) { list.Insert(index, (DBObject)value); }
        void IList.Remove(object value) { list.Remove(value as DBObject); }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)list).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }
    }

    public class HostApplicationServices
    {
        public static Database WorkingDatabase { get; set; }
    }

    public static class SymbolUtilityServices
    {
        public const string BlockModelSpaceName = "*Model_Space";
        public const string BlockPaperSpaceName = "*Paper_Space";
        public static ObjectId GetBlockModelSpaceId(Database db) { return db.ModelSpaceId; }
        public static bool IsBlockModelSpaceName(string name) { return string.Equals(name, BlockModelSpaceName, StringComparison.OrdinalIgnoreCase); }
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
        public static void ValidateSymbolName(string name, bool allowVerticalBar)
        {
            if (string.IsNullOrEmpty(name) || RepairSymbolName(name, allowVerticalBar) != name) throw new Exception(ErrorStatus.eInvalidInput);
        }
    }

    public class TransactionManager : RXObject
    {
        internal readonly Database db; internal readonly List<Transaction> stack = new List<Transaction>();
        internal TransactionManager(Database database) { db = database; }
        public virtual Transaction StartTransaction() { var t = new Transaction(this); stack.Add(t); return t; }
        public Transaction StartOpenCloseTransaction() { return StartTransaction(); }
        public Transaction TopTransaction { get { return stack.Count == 0 ? null : stack[stack.Count - 1]; } }
        public int NumberOfActiveTransactions { get { return stack.Count; } }
        public DBObject GetObject(ObjectId id, OpenMode mode) { return GetObject(id, mode, false); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return Database.Open(id, mode, openErased, TopTransaction); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) { return GetObject(id, mode, openErased); }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add) { if (TopTransaction != null) TopTransaction.AddNewlyCreatedDBObject(obj, add); }
    }

    public class Transaction : DisposableWrapper
    {
        readonly TransactionManager tm; bool done;
        internal readonly Dictionary<DBObject, DBObject> snaps = new Dictionary<DBObject, DBObject>();
        internal readonly HashSet<DBObject> created = new HashSet<DBObject>(), written = new HashSet<DBObject>();
        internal Transaction(TransactionManager manager) { tm = manager; }
        public TransactionManager TransactionManager { get { return tm; } }
        public DBObject GetObject(ObjectId id, OpenMode mode) { return Database.Open(id, mode, false, this); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return Database.Open(id, mode, openErased, this); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) { return GetObject(id, mode, openErased); }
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

        public Database(bool buildDefaultDrawing, bool noDocument) { tm = new TransactionManager(this); Init(true); }
        public Database() : this(true, true) { }

        internal void Init(bool defaults)
        {
            objects.Clear(); nextHandle = 1; Insbase = Point3d.Origin;
            blockTable = Add(new BlockTable()); layerTable = Add(new LayerTable()); textStyleTable = Add(new TextStyleTable());
            dimStyleTable = Add(new DimStyleTable()); regAppTable = Add(new RegAppTable()); viewTable = Add(new ViewTable());
            nod = Add(new DBDictionary()); groupDict = ((DBDictionary)nod.Obj).SetAt("ACAD_GROUP", new DBDictionary());
            nextHandle = 0x10;
            if (!defaults) return;
            Tbl(blockTable).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            Tbl(blockTable).Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            Tbl(layerTable).Add(new LayerTableRecord { Name = "0" });
            Tbl(textStyleTable).Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt" });
            Tbl(dimStyleTable).Add(new DimStyleTableRecord { Name = "Standard" });
            Tbl(regAppTable).Add(new RegAppTableRecord { Name = "ACAD" });
        }
        static SymbolTable Tbl(ObjectId id) { return (SymbolTable)id.Obj; }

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
        public ObjectId CurrentSpaceId { get { return ModelSpaceId; } }
        public ObjectId Clayer { get { var id = Layers.Get(clayer); return id.IsNull ? Layers.Get("0") : id; } set { clayer = ((SymbolTableRecord)value.Obj).Name; } }
        public ObjectId Textstyle { get { var id = TextStyles.Get(textstyle); return id.IsNull ? TextStyles.Get("Standard") : id; } set { textstyle = ((SymbolTableRecord)value.Obj).Name; } }
        public ObjectId Dimstyle { get { var id = DimStyles.Get(dimstyle); return id.IsNull ? DimStyles.Get("Standard") : id; } set { dimstyle = ((SymbolTableRecord)value.Obj).Name; } }
        internal string clayer = "0", textstyle = "Standard", dimstyle = "Standard";
        public Point3d Insbase { get; set; }
        public Point3d Ucsorg { get { return Point3d.Origin; } }
        public string Filename { get { return FileName; } }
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
        public Point3d Extmin { get { var e = Ext(); return e == null ? new Point3d(1e20, 1e20, 1e20) : e.Value.MinPoint; } }
        public Point3d Extmax { get { var e = Ext(); return e == null ? new Point3d(-1e20, -1e20, -1e20) : e.Value.MaxPoint; } }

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
        internal ObjectId Import(Entity src, BlockTableRecord owner, Matrix3d? xf)
        {
            var e = (Entity)src.Clone();
            if (xf != null) e.TransformCore(xf.Value);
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
                if (sb != null) CopyBlock(sb, br.Name);
            }
        }
        void CopyRecord(SymbolTable from, SymbolTable to, string name)
        {
            if (name == null || to.Has(name)) return;
            var id = from.Get(name); if (id.IsNull) return;
            var r = (SymbolTableRecord)id.Obj.Clone(); to.Add(r);
            if (r is DimStyleTableRecord) CopyRecord(from.db.TextStyles, TextStyles, ((DimStyleTableRecord)r).txsty);
        }
        internal ObjectId CopyBlock(BlockTableRecord sb, string name)
        {
            var nb = new BlockTableRecord { Name = name, Origin = sb.Origin };
            var id = Blocks.Add(nb);
            foreach (var e in sb.Entities()) Import(e, nb, null);
            return id;
        }

        public Database Wblock(ObjectIdCollection outObjIds, Point3d basePoint)
        {
            var ndb = new Database(true, true) { Insbase = basePoint };
            foreach (ObjectId id in outObjIds)
            {
                var e = id.Obj as Entity; if (e == null || e.IsErased) continue;
                ndb.Import(e, ndb.ModelSpace, null);
            }
            return ndb;
        }
        public Database Wblock()
        {
            var ndb = new Database(true, true) { Insbase = Insbase };
            foreach (var e in ModelSpaceEntities()) ndb.Import(e, ndb.ModelSpace, null);
            return ndb;
        }
        public ObjectId Insert(string blockName, Database dataBase, bool preserveSourceDatabase)
        {
            if (Blocks.Has(blockName))
            {
                var old = (BlockTableRecord)Blocks[blockName].Obj; Touch(old);
                foreach (var e in old.Entities()) e.Erase();
                old.ids.Clear(); old.Origin = dataBase.Insbase;
                foreach (var e in dataBase.ModelSpaceEntities()) Import(e, old, null);
                return old.ObjectId;
            }
            var nb = new BlockTableRecord { Name = blockName, Origin = dataBase.Insbase };
            var id = Blocks.Add(nb);
            foreach (var e in dataBase.ModelSpaceEntities()) Import(e, nb, null);
            return id;
        }
        public void Insert(Matrix3d transform, Database fromDatabase, bool preserveSourceDatabase)
        {
            foreach (var e in fromDatabase.ModelSpaceEntities()) Import(e, ModelSpace, transform);
        }

        public void ReadDwgFile(string fileName, FileShare fileSharing, bool allowCPConversion, string password)
        {
            if (!File.Exists(fileName)) throw new Exception(ErrorStatus.eFileNotFound);
            DwgFile.Read(this, fileName); FileName = fileName;
        }
        public void ReadDwgFile(string fileName, FileOpenMode mode, bool allowCPConversion, string password) { ReadDwgFile(fileName, FileShare.Read, allowCPConversion, password); }
        public void CloseInput(bool closeFile) { }
        public void SaveAs(string fileName, DwgVersion version) { DwgFile.Write(this, fileName); FileName = fileName; }
        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, object security) { SaveAs(fileName, version); }
    }

    public enum FileOpenMode { OpenForReadAndReadShare = 1, OpenForReadAndWriteNoShare = 2, OpenForReadAndAllShare = 3, OpenTryForReadShare = 4 }
}
