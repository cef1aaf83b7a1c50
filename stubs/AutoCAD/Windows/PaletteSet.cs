// Stand-in for AutoCAD's Autodesk.AutoCAD.Windows: PaletteSet as a WinForms window with a tab strip (one tab a palette; the palettes
// stacked beneath it, the active one in front, so each keeps its own Visible as in AutoCAD),
// and the object context-menu extension with its menu items (clicked from the host's script with @menu).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        public virtual bool Visible { get; set; }
    }

    public class Palette
    {
        internal Palette(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class PalettePersistEventArgs : EventArgs { }
    public delegate void PalettePersistEventHandler(object sender, PalettePersistEventArgs e);

    public class PaletteActivatedEventArgs : EventArgs
    {
        public PaletteActivatedEventArgs(Palette activated) { Activated = activated; }
        public Palette Activated { get; }
    }
    public delegate void PaletteActivatedEventHandler(object sender, PaletteActivatedEventArgs e);

    public class PaletteSet : Window
    {
        internal static readonly List<PaletteSet> All = new List<PaletteSet>();
        internal readonly Form Form;
        internal readonly TabControl Tabs = new TabControl { Dock = DockStyle.Top, Height = 24 };
        readonly Panel Body = new Panel { Dock = DockStyle.Fill };
        readonly List<Control> controls = new List<Control>();
        readonly List<Palette> palettes = new List<Palette>();
        bool loaded;

        /// <summary>
        /// toolId is ignored here, while AutoCAD keys the set's saved size, position and docking to
        /// it.
        /// </summary>
        public PaletteSet(string name, Guid toolId)
        {
            Form = new Form { Text = name, Name = name, ShowInTaskbar = false, Size = new Size(420, 700) };
            Body.Tag = this;
            Form.Controls.Add(Body);
            Form.Controls.Add(Tabs);
            Form.FormClosing += (s, e) => { e.Cancel = true; Visible = false; };
            Tabs.SelectedIndexChanged += (s, e) => Activate(Tabs.SelectedIndex);
            All.Add(this);
        }

        public event PalettePersistEventHandler Load;
        public event PalettePersistEventHandler Save;
        public event PaletteActivatedEventHandler PaletteActivated;

        public Palette Add(string name, Control control)
        {
            var page = new TabPage(name) { Name = name };
            control.Dock = DockStyle.Fill;
            Body.Controls.Add(control);
            controls.Add(control);
            Tabs.TabPages.Add(page);
            var p = new Palette(name);
            palettes.Add(p);
            return p;
        }

        public override bool Visible
        {
            get => Form.Visible;
            set
            {
                if (value && !loaded) { loaded = true; Load?.Invoke(this, new PalettePersistEventArgs()); }
                if (value) { Form.Show(); System.Windows.Forms.Application.DoEvents(); } else Form.Hide();
            }
        }

        internal void Activate(int index)
        {
            if (index < 0 || index >= palettes.Count) return;
            if (Tabs.SelectedIndex != index) { Tabs.SelectedIndex = index; return; }
            controls[index].BringToFront();
            PaletteActivated?.Invoke(this, new PaletteActivatedEventArgs(palettes[index]));
        }

        // the control is on an inactive palette (behind the one in front)
        internal static bool Behind(Control c) => c != null && (c.Parent is Panel p && p.Tag is PaletteSet && p.Controls.GetChildIndex(c) > 0 || Behind(c.Parent));

        /// <summary>
        /// Save is raised only when the host calls this after its script, and only for a set that
        /// was shown at least once.
        /// </summary>
        internal void RaiseSave() { if (loaded) Save?.Invoke(this, new PalettePersistEventArgs()); }
    }

    public class MenuItemCollection : List<MenuItem> { }

    public class MenuItem
    {
        public MenuItem(string value) { Text = value; }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void PerformClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ContextMenuExtension
    {
        public string Title { get; set; }
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
    }
}
