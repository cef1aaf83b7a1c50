// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices(.Core).Application: documents, system variables,
// alert and modal dialogs (operated from the host's script), object context menus.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public struct MSG { public IntPtr hwnd; public int message; public IntPtr wParam, lParam; }

    public class PreTranslateMessageEventArgs : EventArgs
    {
        public PreTranslateMessageEventArgs(MSG message) { Message = message; }
        public MSG Message { get; }
    }
    public delegate void PreTranslateMessageEventHandler(object sender, PreTranslateMessageEventArgs e);

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static event PreTranslateMessageEventHandler PreTranslateMessage { add => Core.Application.PreTranslateMessage += value; remove => Core.Application.PreTranslateMessage -= value; }
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void SetSystemVariable(string name, object value) => Core.Application.SetSystemVariable(name, value);
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static DialogResult ShowModalDialog(Form formToShow) => Core.Application.ShowModalDialog(formToShow);
        public static void AddObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension e) => Core.Application.AddObjectContextMenuExtension(runtimeClass, e);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        // 没有 Windows 消息，从不触发
        public static event PreTranslateMessageEventHandler PreTranslateMessage;

        internal static readonly List<KeyValuePair<RXClass, ContextMenuExtension>> ObjectMenus = new List<KeyValuePair<RXClass, ContextMenuExtension>>();

        static readonly Dictionary<string, object> sysvars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "CVPORT", (short)2 }, { "PICKSTYLE", (short)1 }, { "PICKFIRST", (short)1 }, { "PICKADD", (short)2 },
            { "PICKBOX", (short)3 }, { "FILEDIA", (short)1 }, { "CMDECHO", (short)1 },
        };

        public static object GetSystemVariable(string name)
        {
            Document doc = DocumentManager.MdiActiveDocument;
            switch (name.ToUpperInvariant())
            {
                case "DWGNAME": return doc == null ? "" : System.IO.Path.GetFileName(doc.Name);
                case "DWGPREFIX": return doc == null ? "" : System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(doc.Name)) + System.IO.Path.DirectorySeparatorChar;
            }
            if (!sysvars.TryGetValue(name, out object v)) throw new Runtime.Exception(ErrorStatus.eInvalidInput);
            return v;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!sysvars.TryGetValue(name, out object old)) throw new Runtime.Exception(ErrorStatus.eInvalidInput);
            sysvars[name] = Convert.ChangeType(value, old.GetType());
        }

        public static void ShowAlertDialog(string message) { CommandLine.NewLine(); CommandLine.Write("[提示] " + message + "\n"); }

        public static DialogResult ShowModalDialog(Form formToShow)
        {
            ScriptForms.Install();
            return formToShow.ShowDialog();
        }

        public static void AddObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension e) =>
            ObjectMenus.Add(new KeyValuePair<RXClass, ContextMenuExtension>(runtimeClass, e));
    }
}
