// Stand-in for AutoCAD's Autodesk.AutoCAD.Customization (AcCui): a customization file with its macro groups, macros and pull-down menus.
// SaveAs writes (and the file-name constructor reads) a plain text file, one line an element, nesting by leading tabs.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.AutoCAD.Customization
{
    public class CustomizationSection
    {
        /// <summary>
        /// AutoCAD loads a CUIx package here. This stub instead reads the tab-nested text file that
        /// SaveAs writes, and a missing file leaves an empty, unnamed menu group.
        /// </summary>
        public CustomizationSection(string fileName)
        {
            MenuGroup = new MenuGroup();
            if (File.Exists(fileName)) Read(File.ReadAllLines(fileName));
        }
        public MenuGroup MenuGroup { get; }
        public string MenuGroupName { get => MenuGroup.Name; set => MenuGroup.Name = value; }

        MenuMacro FindMacro(string macroId) =>
            MenuGroup.MacroGroups.SelectMany(g => g.MenuMacros).FirstOrDefault(m => m.ElementID == macroId);

        /// <summary>
        /// Unlike AutoCAD, which writes a CUIx package, this writes UTF-8 text with no byte order
        /// mark. It writes a header line, one line per macro, then each pull-down menu with its
        /// items one tab deeper, and it returns true unless writing throws.
        /// </summary>
        public bool SaveAs(string fileName)
        {
            var sb = new StringBuilder();
            sb.Append("菜单组\t").Append(MenuGroup.Name).Append('\n');
            foreach (MacroGroup g in MenuGroup.MacroGroups)
                foreach (MenuMacro m in g.MenuMacros)
                    sb.Append(string.Join("\t", "宏", g.Name, m.ElementID, m.Macro.Name, m.Macro.Command, m.Macro.HelpString)).Append('\n');
            foreach (PopMenu p in MenuGroup.PopMenus) WriteMenu(sb, p, "");
            File.WriteAllText(fileName, sb.ToString(), new UTF8Encoding(false));
            return true;
        }

        void WriteMenu(StringBuilder sb, PopMenu p, string indent)
        {
            sb.Append(indent).Append(string.Join("\t", "菜单", p.ElementID, p.Name, string.Join(";", p.Aliases.Cast<string>()))).Append('\n');
            foreach (PopMenuItem it in p.PopMenuItems)
            {
                if (it is PopMenuRef r) WriteMenu(sb, r.PopMenu, indent + "\t");
                else if (it.SeparatorItem) sb.Append(indent).Append("\t分隔\n");
                else sb.Append(indent).Append("\t项\t").Append(it.Name).Append('\t').Append(it.MacroID).Append('\n');
            }
        }

        /// <summary>
        /// A menu at depth d becomes a submenu, through a PopMenuRef, of the last menu read one
        /// level up, or a top-level menu at depth 0.
        /// </summary>
        void Read(string[] lines)
        {
            var stack = new List<PopMenu>();
            foreach (string line in lines)
            {
                int depth = line.Length - line.TrimStart('\t').Length;
                string[] f = line.TrimStart('\t').Split('\t');
                if (stack.Count > depth) stack.RemoveRange(depth, stack.Count - depth);
                PopMenu parent = depth > 0 && stack.Count >= depth ? stack[depth - 1] : null;
                switch (f[0])
                {
                    case "菜单组": MenuGroup.Name = f[1]; break;
                    case "宏":
                        MacroGroup g = MenuGroup.MacroGroups.FirstOrDefault(x => x.Name == f[1]) ?? new MacroGroup(f[1], MenuGroup);
                        new MenuMacro(g, f[3], f[4], f[2]).Macro.HelpString = f.Length > 5 ? f[5] : "";
                        break;
                    case "菜单":
                        var aliases = new StringCollection();
                        aliases.AddRange(f[3].Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
                        var pm = new PopMenu(f[2], aliases, f[1], parent == null ? MenuGroup : null);
                        if (parent != null) new PopMenuRef(pm, parent, -1);
                        stack.Add(pm);
                        break;
                    case "分隔": new PopMenuItem(parent, -1); break;
                    case "项": new PopMenuItem(FindMacro(f[2]), f[1], parent, -1); break;
                }
            }
        }
    }

    public class MenuGroup
    {
        internal MenuGroup() { }
        public string Name { get; set; } = "";
        public MacroGroupCollection MacroGroups { get; } = new MacroGroupCollection();
        public PopMenuCollection PopMenus { get; } = new PopMenuCollection();
    }

    public class MacroGroupCollection : Collection<MacroGroup>
    {
        public MacroGroup FindMacroGroup(string name) => this.FirstOrDefault(g => g.Name == name);
    }

    public class MacroCollection : Collection<MenuMacro> { }

    public class MacroGroup
    {
        public MacroGroup(string name, MenuGroup parent) { Name = name; parent?.MacroGroups.Add(this); }
        public string Name { get; set; }
        public MacroCollection MenuMacros { get; } = new MacroCollection();
    }

    public class Macro
    {
        public string Name { get; set; }
        public string Command { get; set; }
        public string HelpString { get; set; } = "";
        public string SmallImage { get; set; }
        public string LargeImage { get; set; }
    }

    public class MenuMacro
    {
        public MenuMacro(MacroGroup parent, string name, string command, string tag)
        {
            Macro = new Macro { Name = name, Command = command };
            ElementID = tag;
            parent?.MenuMacros.Add(this);
        }
        public Macro Macro { get; }
        public string ElementID { get; set; }
    }

    public class PopMenuCollection : Collection<PopMenu>
    {
        public bool IsNameFree(string name) => !this.Any(p => p.Name == name);
    }

    public class PopMenuItemCollection : Collection<PopMenuItem> { }

    public class PopMenu
    {
        public PopMenu(string name, StringCollection aliases, string tag, MenuGroup parent)
        {
            Name = name; Aliases = aliases ?? new StringCollection(); ElementID = tag;
            parent?.PopMenus.Add(this);
        }
        public string Name { get; set; }
        public StringCollection Aliases { get; }
        public string ElementID { get; set; }
        public PopMenuItemCollection PopMenuItems { get; } = new PopMenuItemCollection();
    }

    public class PopMenuItem
    {
        // a separator
        public PopMenuItem(PopMenu parent, int index) { SeparatorItem = true; Insert(parent, index); }
        public PopMenuItem(MenuMacro macro, string nameRef, PopMenu parent, int index)
        {
            Name = nameRef ?? macro?.Macro.Name; MacroID = macro?.ElementID; Insert(parent, index);
        }
        internal PopMenuItem() { }
        internal void Insert(PopMenu parent, int index)
        {
            if (parent == null) return;
            if (index < 0 || index > parent.PopMenuItems.Count) parent.PopMenuItems.Add(this);
            else parent.PopMenuItems.Insert(index, this);
        }
        public string Name { get; set; }
        public string MacroID { get; set; }
        public bool SeparatorItem { get; set; }
    }

    public class PopMenuRef : PopMenuItem
    {
        public PopMenuRef(PopMenu menu, PopMenu parent, int index) { PopMenu = menu; Name = menu.Name; Insert(parent, index); }
        public PopMenu PopMenu { get; }
    }
}
