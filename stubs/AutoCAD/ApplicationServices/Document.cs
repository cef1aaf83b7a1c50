// Stand-in for AutoCAD's Document, DocumentCollection and DocumentLock: open drawings held in memory, the active one,
// document events, the pickfirst set (ImpliedSelectionChanged) and SendStringToExecute (run by the host after the current command).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public class DocumentCollectionEventArgs : EventArgs { }
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentDestroyedEventArgs : EventArgs { }
    public delegate void DocumentDestroyedEventHandler(object sender, DocumentDestroyedEventArgs e);

    public sealed class DocumentLock : IDisposable
    {
        internal DocumentLock() { }
        public void Dispose() { }
    }

    public sealed class Document
    {
        internal Document(Database db, string name) { Database = db; Name = name; Editor = new Editor(this); }
        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; internal set; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public event EventHandler ImpliedSelectionChanged;
        public DocumentLock LockDocument() => new DocumentLock();

        // the text is queued and runs after the current command; only a final space or line break submits it
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) =>
            CommandLine.Send(this, command, activate);

        internal ObjectId[] Pickfirst = new ObjectId[0];
        internal void SetPickfirst(ObjectId[] ids)
        {
            ids = (ids ?? new ObjectId[0]).Distinct().ToArray(); // each object once in the set
            if (ids.SequenceEqual(Pickfirst)) return;
            Pickfirst = ids;
            ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        // instance commands: one object per drawing
        internal readonly Dictionary<Type, object> CommandObjects = new Dictionary<Type, object>();
    }

    public sealed class DocumentCollection : IEnumerable
    {
        readonly List<Document> docs = new List<Document>();
        Document active;

        public event DocumentCollectionEventHandler DocumentCreated;
        public event DocumentCollectionEventHandler DocumentActivated;
        public event DocumentDestroyedEventHandler DocumentDestroyed;

        public int Count => docs.Count;
        public IEnumerator GetEnumerator() => docs.ToList().GetEnumerator();
        internal IList<Document> Items => docs;

        public Document MdiActiveDocument
        {
            get => active;
            set
            {
                if (value == active || (value != null && !docs.Contains(value))) return;
                active = value;
                HostApplicationServices.WorkingDatabase = value?.Database;
                if (value != null) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs());
            }
        }

        // opens a drawing file as a new, active document; a missing file gives a new empty drawing of that name
        internal Document Open(string path)
        {
            string full = Path.GetFullPath(path);
            Database db;
            if (File.Exists(full))
            {
                db = new Database(false, true);
                db.ReadDwgFile(full, FileShare.ReadWrite, true, "");
                db.CloseInput(true);
            }
            else db = new Database(true, true);
            var doc = new Document(db, full);
            docs.Add(doc);
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs());
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            docs.Remove(doc);
            if (active == doc) { active = null; MdiActiveDocument = docs.LastOrDefault(); }
            if (active == null) HostApplicationServices.WorkingDatabase = null;
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs());
        }
    }
}
