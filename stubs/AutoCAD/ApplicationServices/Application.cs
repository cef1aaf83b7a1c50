// Stand-in for AutoCAD's Autodesk.AutoCAD.ApplicationServices(.Core).Application: documents, system variables,
// alert and modal dialogs (operated from the host's script), object and default context menus.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace Autodesk.AutoCAD.ApplicationServices
{
    public struct MSG { public int message; }

    public class PreTranslateMessageEventArgs : EventArgs
    {
        public MSG Message { get; }
    }
    public delegate void PreTranslateMessageEventHandler(object sender, PreTranslateMessageEventArgs e);

    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static object GetSystemVariable(string name) => Core.Application.GetSystemVariable(name);
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
        public static DialogResult ShowModalDialog(Form formToShow) => formToShow.ShowDialog();
        public static void AddObjectContextMenuExtension(RXClass runtimeClass, ContextMenuExtension e) =>
            Core.Application.ObjectMenus.Add(new KeyValuePair<RXClass, ContextMenuExtension>(runtimeClass, e));
        public static void AddDefaultContextMenuExtension(ContextMenuExtension e) => Core.Application.DefaultMenus.Add(e);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        // no Windows messages here: never raised
        public static event PreTranslateMessageEventHandler PreTranslateMessage { add { } remove { } }

        internal static readonly List<KeyValuePair<RXClass, ContextMenuExtension>> ObjectMenus = new List<KeyValuePair<RXClass, ContextMenuExtension>>();
        internal static readonly List<ContextMenuExtension> DefaultMenus = new List<ContextMenuExtension>(); // shown with nothing selected

        static readonly Dictionary<string, object> sysvars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "CVPORT", (short)2 }, { "PICKSTYLE", (short)1 }, { "PICKBOX", (short)3 },
        };

        public static object GetSystemVariable(string name)
        {
            if (!sysvars.TryGetValue(name, out object v)) throw new Runtime.Exception(ErrorStatus.eInvalidInput);
            return v;
        }

        public static void SetSystemVariable(string name, object value)
        {
            if (!sysvars.TryGetValue(name, out object old)) throw new Runtime.Exception(ErrorStatus.eInvalidInput);
            sysvars[name] = Convert.ChangeType(value, old.GetType());
        }

        public static void ShowAlertDialog(string message) { CommandLine.NewLine(); CommandLine.Write("[提示] " + message + "\n"); }
    }
}
