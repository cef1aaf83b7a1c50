// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime: command attributes, exceptions with ErrorStatus, RX classes, progress meter.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags
    {
        Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 16, NoTileMode = 32,
        NoPaperSpace = 64, NoOem = 256, Undefined = 512, InProgress = 1024, Defun = 2048, NoNewStack = 65536,
        NoInternalLock = 131072, DocReadLock = 524288, DocExclusiveLock = 1048576, Session = 2097152, Interruptible = 4194304,
        NoHistory = 8388608, NoUndoMarker = 16777216, NoBlockEditor = 33554432
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(null, globalName, null, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(groupName, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName; GlobalName = globalName; LocalizedNameId = localizedNameId; Flags = flags;
        }
        public string GroupName { get; private set; }
        public string GlobalName { get; private set; }
        public string LocalizedNameId { get; private set; }
        public CommandFlags Flags { get; private set; }
    }

    public enum ErrorStatus
    {
        OK = 0, eNotImplementedYet = 1, eNotApplicable = 2, eInvalidInput = 3, eKeyNotFound = 17, eDuplicateKey = 18,
        eInvalidIndex = 19, eNullObjectId = 29, eWrongDatabase = 37, eUnknownHandle = 52, eNullHandle = 53,
        eWasErased = 84, eNotOpenForWrite = 81, eWasOpenForRead = 75, eDuplicateRecordName = 91, eRegappIdNotFound = 142,
        eInvalidKey = 39, eNotInDatabase = 59, eNoDatabase = 60, eFileNotFound = 108, eCannotBeErasedByCaller = 312,
        eCannotScaleNonUniformly = 335, eNonCoplanarGeometry = 178, eDegenerateGeometry = 179, eFilerError = 114,
        eInvalidOpenState = 134, eBadDwgFile = 106, eAlreadyInDb = 55, eNoActiveTransactions = 186, eInvalidExtents = 139
    }

    public class Exception : System.Exception
    {
        public Exception() : this(ErrorStatus.OK) { }
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
        public Exception(ErrorStatus errorStatus, string message) : base(message) { ErrorStatus = errorStatus; }
        public ErrorStatus ErrorStatus { get; private set; }
    }

    public abstract class DisposableWrapper : MarshalByRefObject, IDisposable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() { if (IsDisposed) return; IsDisposed = true; DeleteUnmanagedObject(); GC.SuppressFinalize(this); }
        protected virtual void DeleteUnmanagedObject() { }
    }

    public abstract class RXObject : DisposableWrapper, ICloneable
    {
        public virtual object Clone() { return MemberwiseClone(); }
        public static RXClass GetClass(Type type) { return RXClass.GetClass(type); }
    }

    public class RXClass : RXObject
    {
        static readonly System.Collections.Generic.Dictionary<Type, RXClass> all = new System.Collections.Generic.Dictionary<Type, RXClass>();
        RXClass(Type t) { Type = t; }
        internal Type Type { get; private set; }
        public string Name { get { return "AcDb" + Type.Name; } }
        public string DxfName { get { return Type.Name.ToUpperInvariant(); } }
        public RXClass MyParent { get { return Type.BaseType == null ? null : GetClass(Type.BaseType); } }
        public bool IsDerivedFrom(RXClass other) { return other != null && other.Type.IsAssignableFrom(Type); }
        public static new RXClass GetClass(Type type)
        {
            lock (all) { RXClass c; if (!all.TryGetValue(type, out c)) all[type] = c = new RXClass(type); return c; }
        }
        public override object Clone() { return this; }
    }

    public class ProgressMeter : DisposableWrapper
    {
        int limit, pos;
        public ProgressMeter() { }
        public void SetLimit(int max) { limit = max; }
        public void Start(string displayString) { pos = 0; }
        public void Start() { pos = 0; }
        public void MeterProgress() { pos++; }
        public void Stop() { }
    }
}
