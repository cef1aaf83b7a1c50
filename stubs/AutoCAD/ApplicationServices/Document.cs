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
    public class DocumentCollectionEventArgs : EventArgs
    {
        public DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public class DocumentDestroyedEventArgs : EventArgs
    {
        public DocumentDestroyedEventArgs(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }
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

        // 文字排队，当前命令结束后执行；末尾的空格或换行才提交
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) =>
            CommandLine.Send(this, command, activate);

        internal ObjectId[] Pickfirst = new ObjectId[0];
        internal void SetPickfirst(ObjectId[] ids)
        {
            ids = (ids ?? new ObjectId[0]).Distinct().ToArray(); // 选择集中每个对象只一次
            if (ids.SequenceEqual(Pickfirst)) return;
            Pickfirst = ids;
            ImpliedSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        // 实例命令：每个图形一个对象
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
                if (value != null) DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(value));
            }
        }

        // 打开图形文件为新文档并激活；文件不存在则新建同名空图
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
            DocumentCreated?.Invoke(this, new DocumentCollectionEventArgs(doc));
            MdiActiveDocument = doc;
            return doc;
        }

        internal void Close(Document doc)
        {
            docs.Remove(doc);
            if (active == doc) { active = null; MdiActiveDocument = docs.LastOrDefault(); }
            if (active == null) HostApplicationServices.WorkingDatabase = null;
            DocumentDestroyed?.Invoke(this, new DocumentDestroyedEventArgs(doc.Name));
        }
    }
}
