using System;
using System.IO;
using System.Linq;
using Control = System.Windows.Forms.Control;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace garsarex.Tests
{
    /// <summary>Runs the plug-in as its users do: drawings opened in the host, NETLOAD, then a script.</summary>
    static class Cad
    {
        public static string Dir;

        /// <summary>Opens the drawings (XML text, or a file name under tests/data), NETLOADs garsarex.dll, runs the script; returns what was printed.</summary>
        public static string Run(string script, params string[] drawings)
        {
            Host.Reset();
            Dir = Path.Combine(Path.GetTempPath(), "garsarex-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            for (int i = 0; i < drawings.Length; i++)
            {
                string text = drawings[i].TrimStart().StartsWith("<") ? drawings[i] : File.ReadAllText(Data(drawings[i]));
                string path = Path.Combine(Dir, "d" + (i + 1) + ".dwg");
                File.WriteAllText(path, text);
                Host.Open(path);
            }
            if (drawings.Length > 0) Host.Run("DOC 1");
            string output = More("NETLOAD " + typeof(ghcl6).Assembly.Location + "\n" + script);
            Console.WriteLine(output);
            return output;
        }

        /// <summary>Runs the script on in the same session (drawings stay open); returns what was printed.</summary>
        public static string More(string script)
        {
            var output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try { Host.Run(script); }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        public static string Data(string name) => Path.Combine(Path.GetDirectoryName(new Uri(typeof(Cad).Assembly.CodeBase).LocalPath), "data", name);

        public static Document Doc => Application.DocumentManager.MdiActiveDocument;

        public static Database Db => Doc.Database;

        /// <summary>The object opened for read (in a transaction of its own).</summary>
        public static T Open<T>(ObjectId id) where T : DBObject
        {
            using (Transaction tr = Db.TransactionManager.StartTransaction())
                return (T)tr.GetObject(id, OpenMode.ForRead);
        }

        /// <summary>The live, non-erased entities of the active drawing's model space of type T.</summary>
        public static System.Collections.Generic.List<T> Ents<T>() where T : Entity
        {
            var list = new System.Collections.Generic.List<T>();
            using (Transaction tr = Db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForRead);
                foreach (ObjectId id in ms) if (tr.GetObject(id, OpenMode.ForRead) is T t) list.Add(t);
                tr.Commit();
            }
            return list;
        }

        /// <summary>The entity of the active drawing's model space with this handle.</summary>
        public static Entity Ent(string handle) => Ents<Entity>().Single(e => e.Handle.ToString() == handle);

        /// <summary>The values of the entity's XData for the application, after the name, joined by sep (a ghcl6 tag is one string).</summary>
        public static string Tag(Entity e, string app = "ghcl6", string sep = "") => string.Join(sep, e.GetXDataForApplication(app)?.AsArray().Skip(1).Select(v => v.Value) ?? new object[0]);

        public static string Tag(string handle) => Tag(Ent(handle));

        /// <summary>The text of the block reference's attribute with this tag.</summary>
        public static string Att(Entity block, string tag) => ((BlockReference)block).AttributeCollection.Cast<ObjectId>().Select(Open<AttributeReference>).Single(a => a.Tag == tag).TextString;

        /// <summary>The pickfirst set of the active drawing, empty when nothing is picked.</summary>
        public static ObjectId[] Picked() => Doc.Editor.SelectImplied().Value?.GetObjectIds() ?? new ObjectId[0];

        /// <summary>The handles of the pickfirst set, sorted, joined by spaces.</summary>
        public static string PickedHandles() => Handles(Picked());

        /// <summary>The handles of the entities in the group, sorted, joined by spaces; "" when there is no such group.</summary>
        public static string Group(string name)
        {
            var groups = Open<DBDictionary>(Db.GroupDictionaryId);
            return groups.Contains(name) ? Handles(Open<Autodesk.AutoCAD.DatabaseServices.Group>(groups.GetAt(name)).GetAllEntityIds()) : "";
        }

        static string Handles(ObjectId[] ids) => string.Join(" ", ids.Select(id => id.Handle.ToString()).OrderBy(h => h));

        /// <summary>The control named name: c or one inside it, or null.</summary>
        public static Control Find(Control c, string name) => c.Name == name ? c : c.Controls.Cast<Control>().Select(k => Find(k, name)).FirstOrDefault(k => k != null);
    }
}
