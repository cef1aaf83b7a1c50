// Stand-in for AutoCAD's Autodesk.AutoCAD.Runtime: command attributes, exceptions with ErrorStatus, RX classes, progress meter.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, UsePickSet = 2, Redraw = 4, Session = 2097152 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
        public string GlobalName { get; private set; }
        public CommandFlags Flags { get; private set; }
    }

    public enum ErrorStatus
    {
        eNotApplicable = 2, eInvalidInput = 3, eKeyNotFound = 17, eInvalidIndex = 19, eNullObjectId = 29, eUnknownHandle = 52, eNullHandle = 53,
        eAlreadyInDb = 55, eNotInDatabase = 59, eNotOpenForWrite = 81, eWasErased = 84, eDuplicateRecordName = 91, eBadDwgFile = 106,
        eFileNotFound = 108, eInvalidExtents = 139, eRegappIdNotFound = 142, eWasOpenForWrite
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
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
    }

    public class RXClass : RXObject
    {
        static readonly System.Collections.Generic.Dictionary<Type, RXClass> all = new System.Collections.Generic.Dictionary<Type, RXClass>();
        RXClass(Type t) { Type = t; }
        internal Type Type { get; private set; }
        public static RXClass GetClass(Type type)
        {
            lock (all) { RXClass c; if (!all.TryGetValue(type, out c)) all[type] = c = new RXClass(type); return c; }
        }
    }

    /// <summary>
    /// Every member is empty here, so nothing is drawn and no limit is kept, unlike AutoCAD, which
    /// shows the meter on its status bar.
    /// </summary>
    public class ProgressMeter : DisposableWrapper
    {
        public void SetLimit(int max) { }
        public void Start(string displayString) { }
        public void MeterProgress() { }
        public void Stop() { }
    }
}
