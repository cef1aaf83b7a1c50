// Part of the AutoCAD stand-in's host: operates WinForms dialogs (ShowModalDialog, Form.ShowDialog, MessageBox, file and
// folder dialogs), the palettes and the context menus from the script's @ lines. Modal loops are driven from
// System.Windows.Forms.Application.Idle, which Mono raises inside ShowDialog's nested loop too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using WinApp = System.Windows.Forms.Application;

namespace Autodesk.AutoCAD.Windows
{
    internal static class ScriptForms
    {
        static bool installed;
        static readonly HashSet<Form> busy = new HashSet<Form>(), seen = new HashSet<Form>();
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        internal static void Install()
        {
            if (installed) return;
            installed = true;
            WinApp.Idle += OnIdle;
            WinApp.ThreadException += (s, e) => Print("未处理的异常: " + e.Exception);
        }

        static void Print(string s) { CommandLine.NewLine(); CommandLine.Write(s + "\n"); }

        static Form TopModal()
        {
            Form top = null;
            foreach (Form f in WinApp.OpenForms) if (f.Modal && f.Visible && !f.IsDisposed) top = f;
            return top;
        }

        static string MessageText(Form f) => f.GetType().GetField("msgbox_text", Any)?.GetValue(f) as string;

        // a modal dialog: each idle takes one @ line; with none, the dialog is cancelled
        static void OnIdle(object sender, EventArgs e)
        {
            Form f = TopModal();
            if (f == null || busy.Contains(f)) return;
            busy.Add(f);
            try
            {
                string msg = MessageText(f);
                if (seen.Add(f))
                {
                    f.FormClosed += (s, a) => seen.Remove(f);
                    if (msg != null) Print("[消息框] " + msg);
                }
                string line = CommandLine.PeekInput()?.Trim();
                if (line != null && line.StartsWith("@")) { CommandLine.NextInput(); Do(f, line); }
                else if (msg != null) Press(f, null);
                else { Print("[对话框] “" + f.Text + "”未操作，已取消"); f.DialogResult = DialogResult.Cancel; }
                if (!f.IsDisposed && f.IsHandleCreated) f.BeginInvoke((Action)(() => { }));
            }
            catch (System.Exception ex) { Print("[对话框] 出错: " + ex); }
            finally { busy.Remove(f); }
        }

        // target: the modal dialog; null for the palettes (PaletteSet) and context menus
        internal static void Do(Form target, string line)
        {
            Print(line);
            string body = line.Substring(1).Trim();
            int sp = body.IndexOf(' ');
            string verb = (sp < 0 ? body : body.Substring(0, sp)).ToLowerInvariant(), rest = sp < 0 ? "" : body.Substring(sp + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "ok": Press(target, DialogResult.OK); break;
                    case "cancel": Press(target, DialogResult.Cancel); break;
                    case "click": Click(Find(target, rest)); break;
                    case "file": File(target, rest); break;
                    case "grid": Grid(target, rest); break;
                    case "menu": Menu(rest); break;
                    case "tab": Tab(rest); break;
                    default:
                        int eq = body.IndexOf('=');
                        if (eq <= 0) throw new ArgumentException("无法识别的 @ 行");
                        Set(Find(target, body.Substring(0, eq).Trim()), body.Substring(eq + 1));
                        break;
                }
            }
            catch (ArgumentException ex) { Print("[对话框] " + ex.Message); }
            catch (System.Exception ex) { Print("[对话框] 出错: " + ((ex as TargetInvocationException)?.InnerException ?? ex)); }
            if (target == null) WinApp.DoEvents();
        }

        static IEnumerable<Control> Containers(Form target) =>
            target != null ? new Control[] { target } : PaletteSet.All.Where(p => p.Visible).Select(p => (Control)p.Form);

        static IEnumerable<Control> Walk(Control c) => new[] { c }.Concat(c.Controls.Cast<Control>().SelectMany(Walk));

        static Control Find(Form target, string name)
        {
            var all = Containers(target).SelectMany(Walk).OrderBy(c => c.Visible ? 0 : 1).ToList();
            return all.FirstOrDefault(c => c.Name == name) ?? all.FirstOrDefault(c => c.Text == name) ?? throw new ArgumentException("找不到控件 " + name);
        }

        static void Set(Control c, string value)
        {
            switch (c)
            {
                case ComboBox cb:
                    var texts = cb.Items.Cast<object>().Select(cb.GetItemText).ToList();
                    int i = texts.IndexOf(value);
                    if (i < 0 && texts.Count(x => x.EndsWith(value)) == 1) i = texts.FindIndex(x => x.EndsWith(value)); // e.g. a drawing's full path given by its file name
                    if (i >= 0) cb.SelectedIndex = i;
                    else if (cb.DropDownStyle != ComboBoxStyle.DropDownList) cb.Text = value;
                    else throw new ArgumentException(c.Name + " 没有选项 " + value);
                    break;
                case CheckBox k: k.Checked = Bool(value); break;
                default: c.Text = value; break;
            }
        }

        static bool Bool(string v) => new[] { "1", "true", "yes", "on", "是", "" }.Contains(v.Trim().ToLowerInvariant());

        static void Raise(Control c, string method, EventArgs e) =>
            c.GetType().GetMethod(method, Any, null, new[] { e.GetType() }, null).Invoke(c, new object[] { e });

        static void Click(Control c)
        {
            if (!c.Visible || !c.Enabled || PaletteSet.Behind(c)) throw new ArgumentException("控件 " + c.Name + " 当前不可见或不可用");
            // A control that is not a button gets only OnClick, without the MouseDown, MouseUp and
            // MouseClick events that a real mouse click brings.
            if (c is IButtonControl b) b.PerformClick();
            else Raise(c, "OnClick", EventArgs.Empty);
        }

        static void Press(Form f, DialogResult? r)
        {
            if (f == null) throw new ArgumentException("没有打开的对话框");
            var buttons = (f.GetType().GetField("buttons", Any)?.GetValue(f) as Button[])
                ?? Walk(f).OfType<Button>().Where(x => x.DialogResult != DialogResult.None).ToArray();
            Button btn = r == DialogResult.OK && f.AcceptButton is Button a ? a
                : r == DialogResult.Cancel && f.CancelButton is Button c ? c
                : buttons.FirstOrDefault(x => x != null && (r == null || x.DialogResult == r));
            if (btn != null) btn.PerformClick();
            else f.DialogResult = r ?? DialogResult.Cancel;
        }

        static void File(Form f, string path)
        {
            object owner = f?.GetType().GetField("owner", Any)?.GetValue(f);
            if (owner is FileDialog fd)
            {
                // as if typed into the file name box, then Open/Save pressed
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Any).GetValue(fd)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", Any).GetValue(fd)).PerformClick();
            }
            else if (owner is FolderBrowserDialog fb) { fb.SelectedPath = path; f.DialogResult = DialogResult.OK; }
            else throw new ArgumentException("当前不是文件对话框");
        }

        // @grid name cell R C value | click R C | dblclick R C | header C | rowheader R | select R[,R..]
        static void Grid(Form target, string args)
        {
            string[] a = args.Split(new[] { ' ' }, 5, StringSplitOptions.RemoveEmptyEntries);
            var g = Find(target, a[0]) as DataGridView ?? throw new ArgumentException(a[0] + " 不是表格");
            int row = a.Length > 2 && a[1] != "select" && a[1] != "header" ? int.Parse(a[2]) : -1;
            int col = a.Length > 3 ? Column(g, a[3]) : -1;
            switch (a[1])
            {
                case "cell":
                    g.CurrentCell = g[col, row];
                    if (!g.BeginEdit(true)) throw new ArgumentException("单元格不能编辑");
                    string v = a.Length > 4 ? a[4] : "";
                    if (g.EditingControl is ComboBox cb) Set(cb, v);
                    else if (g.EditingControl != null) g.EditingControl.Text = v;
                    else if (g.CurrentCell is DataGridViewCheckBoxCell ck)
                    {
                        ((IDataGridViewEditingCell)ck).EditingCellFormattedValue = Bool(v);
                        g.NotifyCurrentCellDirty(true);
                    }
                    try { g.EndEdit(); }
                    catch (NullReferenceException) { } // Mono: the grid was rebuilt in CellEndEdit
                    break;
                case "click":
                    g.CurrentCell = g[col, row];
                    // Both events are raised for any cell, while a real mouse click raises
                    // CellContentClick only when it lands on the cell's content, such as a link's
                    // text or a button.
                    Raise(g, "OnCellClick", new DataGridViewCellEventArgs(col, row));
                    Raise(g, "OnCellContentClick", new DataGridViewCellEventArgs(col, row));
                    break;
                case "dblclick":
                    g.CurrentCell = g[col, row];
                    Raise(g, "OnCellClick", new DataGridViewCellEventArgs(col, row));
                    Raise(g, "OnCellDoubleClick", new DataGridViewCellEventArgs(col, row));
                    break;
                case "header":
                    Raise(g, "OnColumnHeaderMouseClick", new DataGridViewCellMouseEventArgs(Column(g, a[2]), -1, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
                    break;
                case "rowheader":
                    g.ClearSelection();
                    g.CurrentCell = g[g.Columns.Cast<DataGridViewColumn>().First(c => c.Visible).Index, row];
                    g.Rows[row].Selected = true;
                    Raise(g, "OnRowHeaderMouseClick", new DataGridViewCellMouseEventArgs(-1, row, 0, 0, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0)));
                    break;
                case "select":
                    int[] rows = a[2].Split(',').Select(int.Parse).ToArray();
                    g.CurrentCell = g[g.Columns.Cast<DataGridViewColumn>().First(c => c.Visible).Index, rows[0]];
                    g.ClearSelection();
                    foreach (int r in rows) g.Rows[r].Selected = true;
                    break;
                default: throw new ArgumentException("无法识别的 @grid " + a[1]);
            }
        }

        static int Column(DataGridView g, string spec) =>
            int.TryParse(spec, out int i) ? i
            : (g.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Name == spec || c.HeaderText == spec)
               ?? throw new ArgumentException("没有列 " + spec)).Index;

        // context menu: acts on the pickfirst set, every object of which must be of the registered class;
        // with nothing selected, the default menu (its items read the cursor that PointMonitor last gave)
        static void Menu(string text)
        {
            Document doc = CoreApp.DocumentManager.MdiActiveDocument;
            var ents = doc == null ? new List<DBObject>() : doc.Pickfirst.Select(id => id.GetObject(OpenMode.ForRead)).ToList();
            if (ents.Count == 0)
            {
                (CoreApp.DefaultMenus.SelectMany(m => m.MenuItems).FirstOrDefault(x => x.Text == text) ?? throw new ArgumentException("默认右键菜单中没有 " + text)).PerformClick();
                return;
            }
            foreach (var m in CoreApp.ObjectMenus)
            {
                if (!ents.All(o => m.Key.Type.IsInstanceOfType(o))) continue;
                MenuItem it = m.Value.MenuItems.FirstOrDefault(x => x.Text == text);
                if (it != null) { it.PerformClick(); return; }
            }
            throw new ArgumentException("右键菜单中没有 " + text);
        }

        static void Tab(string name)
        {
            foreach (PaletteSet ps in PaletteSet.All)
                for (int i = 0; i < ps.Tabs.TabPages.Count; i++)
                    if (ps.Tabs.TabPages[i].Text == name) { ps.Activate(i); return; }
            throw new ArgumentException("侧栏中没有 " + name);
        }
    }
}
