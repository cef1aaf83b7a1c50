// The host program acad.exe that plays AutoCAD's part: `mono acad.exe [drawing ...] /b script.scr` opens the drawings
// (the first is active) and runs the script; tests use the same Open/Run/Reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Windows;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadHost
{
    public static class Host
    {
        public static Document Open(string path) => CoreApp.DocumentManager.Open(path);

        public static void Run(string scriptText) => Run(scriptText.Replace("\r\n", "\n").Split('\n'));
        public static void Run(IEnumerable<string> lines) => CommandLine.Run(lines);
        public static void Reset() => CommandLine.Reset();

        [STAThread]
        public static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            int b = Array.FindIndex(args, a => a.Equals("/b", StringComparison.OrdinalIgnoreCase));
            if (b < 0 || b + 1 >= args.Length) { Console.Error.WriteLine("用法: mono acad.exe [图形 ...] /b 脚本.scr"); Environment.ExitCode = 2; return; }
            Document first = null;
            foreach (string dwg in args.Take(b)) { Document d = Open(dwg); first = first ?? d; }
            if (first == null) Open("Drawing1.dwg");
            else CoreApp.DocumentManager.MdiActiveDocument = first;
            // The script runs once and the process then ends, whereas AutoCAD started with /b
            // stays open after the script unless the script quits it.
            Run(File.ReadAllLines(args[b + 1]));
            CommandLine.NewLine();
            foreach (PaletteSet ps in PaletteSet.All) ps.RaiseSave();
        }
    }
}
