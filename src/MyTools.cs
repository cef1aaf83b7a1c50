/*
 * Helpers over the AutoCAD database and customization API. They write and read XData for one
 * registered application, build the world-to-view matrix that the screen-point conversion relies
 * on, drop a point to 2D, and create menu macros and pop-menu items. Each XData helper opens and
 * commits its own transaction on the object's database.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using DotNetARX;

namespace garsarex
{
    public static class MyTools
    {
        /// <summary>
        /// 写入实体指定应用程序的扩展数据（替换该应用程序原有的数据），应用程序未注册时先注册
        /// </summary>
        public static void AddXData(ObjectId id, string regAppName, TypedValueList values)
        {
            // A null id throws eNullObjectId before any transaction starts.
            if (id.IsNull)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.eNullObjectId);
            using (Transaction trans = id.Database.TransactionManager.StartTransaction())
            {
                RegAppTable rat = (RegAppTable)trans.GetObject(id.Database.RegAppTableId, OpenMode.ForRead);
                // XData may only name registered applications, so a missing name is added to the
                // RegAppTable first.
                if (!rat.Has(regAppName))
                {
                    // The table is opened for read and upgraded to write only when a record has to
                    // be added.
                    rat.UpgradeOpen();
                    RegAppTableRecord ratr = new RegAppTableRecord();
                    ratr.Name = regAppName;
                    rat.Add(ratr);
                    trans.AddNewlyCreatedDBObject(ratr, true);
                }
                DBObject obj = trans.GetObject(id, OpenMode.ForWrite);
                TypedValueList xdata = new TypedValueList();
                // The group starts with the application-name code (1001). Assigning it replaces
                // that application's existing XData, while data of other applications stays on the
                // object.
                xdata.Add(DxfCode.ExtendedDataRegAppName, regAppName);
                xdata.AddRange(values);
                obj.XData = xdata;
                trans.Commit();
            }
        }

        /// <summary>
        /// 读取实体指定应用程序的扩展数据，第一项为应用程序名；没有时返回null
        /// </summary>
        public static TypedValueList GetXData(ObjectId id, string regAppName)
        {
            if (id.IsNull)
                throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.eNullObjectId);
            using (Transaction trans = id.Database.TransactionManager.StartTransaction())
            {
                ResultBuffer rb = trans.GetObject(id, OpenMode.ForRead).GetXDataForApplication(regAppName);
                trans.Commit();
                // Returns null when the object has no XData for that name; otherwise the first
                // item is the application name, followed by the values as stored.
                return rb == null ? null : new TypedValueList(rb.AsArray());
            }
        }

        public static Point2d p2d(Point3d pt)
        {
            return new Point2d(pt.X, pt.Y);
        }

        /// <summary>
        /// 世界坐标到视图（DCS）坐标的变换矩阵
        /// </summary>
        public static Matrix3d WorldToEye(this AbstractViewTableRecord view)
        {
            // The product maps eye coordinates to world: it takes the plane of the view direction,
            // moves it to the target, then rotates it by the negative twist about the view
            // direction through the target. Inverting that product gives world to eye.
            return (Matrix3d.Rotation(-view.ViewTwist, view.ViewDirection, view.Target) *
                    Matrix3d.Displacement(view.Target - Point3d.Origin) *
                    Matrix3d.PlaneToWorld(view.ViewDirection)).Inverse();
        }

        /// <summary>
        /// 添加宏，菜单组中已有该标识的宏时不再添加
        /// </summary>
        public static MenuMacro AddMacro1(CustomizationSection source, string name, string command, string tag, string helpString, string imagePath)
        {
            MenuGroup menuGroup = source.MenuGroup;
            // Macros go into the macro group named after the menu group, which is created if it is
            // absent.
            MacroGroup mg = menuGroup.MacroGroups.FindMacroGroup(menuGroup.Name) ?? new MacroGroup(menuGroup.Name, menuGroup);
            // When a macro whose ElementID equals tag already exists, null is returned, so callers
            // must handle a null result.
            if (mg.MenuMacros.Any(m => m.ElementID == tag))
                return null;
            MenuMacro macro = new MenuMacro(mg, name, command, tag);
            macro.Macro.HelpString = helpString;
            macro.Macro.SmallImage = imagePath;
            macro.Macro.LargeImage = imagePath;
            return macro;
        }

        /// <summary>
        /// 在下拉菜单中添加调用宏macroId的菜单项
        /// </summary>
        public static PopMenuItem AddMenuItem1(PopMenu parentMenu, int index, string name, string macroId)
        {
            PopMenuItem item = new PopMenuItem(null, name, parentMenu, index);
            // The item runs whichever macro has this ID.
            item.MacroID = macroId;
            return item;
        }
    }
}
