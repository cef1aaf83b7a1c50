using System;
using System.IO;
using AcadHost;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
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
            var output = new StringWriter();
            TextWriter old = Console.Out;
            Console.SetOut(output);
            try { Host.Run("NETLOAD " + typeof(ghcl6).Assembly.Location + "\n" + script); }
            finally { Console.SetOut(old); }
            Console.WriteLine(output.ToString());
            return output.ToString();
        }

        public static string Data(string name) => Path.Combine(Path.GetDirectoryName(new Uri(typeof(Cad).Assembly.CodeBase).LocalPath), "data", name);

        public static Database Db => Application.DocumentManager.MdiActiveDocument.Database;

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
    }
}
