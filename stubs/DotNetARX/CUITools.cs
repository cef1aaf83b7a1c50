// Stands in for DotNetARX's CUITools (menus over Autodesk.AutoCAD.Customization): written from how src/ calls them.
using System.Collections.Specialized;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Customization;

namespace DotNetARX
{
    public static class CUITools
    {
        //opens the menu file; when it does not exist, a new menu with the menu group menuGroupName
        public static CustomizationSection AddCui(this Document doc, string cuiFile, string menuGroupName)
        {
            CustomizationSection cs = new CustomizationSection(cuiFile);
            if (!File.Exists(cuiFile)) cs.MenuGroupName = menuGroupName;
            return cs;
        }

        //null when the menu group already has a pull-down menu of that name
        public static PopMenu AddPopMenu(this MenuGroup menuGroup, string name, StringCollection tag, string id)
        {
            if (!menuGroup.PopMenus.IsNameFree(name)) return null;
            return new PopMenu(name, tag, id, menuGroup);
        }

        public static PopMenu AddSubMenu(this PopMenu parentMenu, int index, string name, string tag)
        {
            PopMenu subMenu = new PopMenu(name, new StringCollection(), tag, null);
            new PopMenuRef(subMenu, parentMenu, index);
            return subMenu;
        }

        public static void AddSeparator(this PopMenu parentMenu, int index)
        {
            new PopMenuItem(parentMenu, index);
        }
    }
}
