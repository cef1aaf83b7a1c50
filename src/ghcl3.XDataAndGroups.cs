/*
 * Tags entities with string items in xdata under the ghcl application and builds AutoCAD groups
 * from those tags, with helpers to read and write block attributes. Set5Xd and its S1 shortcut
 * store a 是 item naming a category such as 幢名文字. SetGroup stores a 编组 item holding a group name
 * and adds the selection to a group named after a single tagged text or a typed name. SameToGroup
 * rebuilds a group per tagged text from the 编组 items found in model space. ReadXdata and
 * WriteXdata are the shared accessors: each value is one ASCII string, key text followed by value,
 * inside the app's xdata group. WriteXdata expects the entity already open through a transaction,
 * and ReadWriteBlockAttribute uses the caller's transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using DotNetARX;

namespace garsarex
{
	public partial class ghcl3
	{
        /// <summary>
        /// 标记是幢名文字快捷命令
        /// </summary>
        [CommandMethod("S1", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void S1()
        {
            // Runs Set5Xd with option 1, so the pre-selected entities are tagged 幢名文字 without a
            // prompt.
            Set5Xd("1");
        }

        /// <summary>
        /// 设置实体的xdata , option: 1.幢名文字 2.四至间距 3.最近间距 4. 项目名称 5.±0高程
        /// </summary>
        [CommandMethod("Set5Xd", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void Set5Xd() { Set5Xd(""); }
        /// <summary>
        /// The parameterless overload above is the command entry and passes an empty option; C#
        /// overload resolution picks that overload for calls with no argument, so this default
        /// value only matters for callers naming this overload's parameter.
        /// </summary>
        public static void Set5Xd(string option = "")
		{
            Autodesk.AutoCAD.ApplicationServices.Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // SelectImplied reads the pick-first selection permitted by
                    // CommandFlags.UsePickSet. When nothing was selected beforehand its status is
                    // Error and the command stops, leaving the transaction disposed without a
                    // commit.
                    PromptSelectionResult selectSetResult = ed.SelectImplied();
                    // 没有预先选择对象时提示并退出
                    if (selectSetResult.Status == PromptStatus.Error)
                    {
                        ed.WriteMessage(string.Format("\n请先选择同一类型要标记的图形实体。"));
                        return;
                    }
                    if (selectSetResult.Status == PromptStatus.OK)
                    {
                        var entities = selectSetResult.Value.GetObjectIds().ToList();
                        if (entities.Count > 0)
                        {
                            // 设置标记类型
                            if (option == "") // 如果该参数为空则以键盘模式选择
                            {
                                PromptStringOptions pso = new PromptStringOptions("请选择：")
                                {
                                    AllowSpaces = false,
                                    Message = "1.幢号 2.四至间距 3.最近间距 4.项目名称 5.±0高程 ",
                                    DefaultValue = "1"
                                };
                                // With no option passed in, the user types a number, 1 by default.
                                // Any answer other than 1 to 5 reaches the default branch, which
                                // alerts and returns before anything is tagged.
                                option = ed.GetString(pso).StringResult;
                            }
                            string strOption = "";
                            // 根据选项确定标记字符
                            switch (option)
                            {
                                case "1":
                                    strOption = "幢名文字";
                                    break;
                                case "2":
                                    strOption = "四至间距";
                                    break;
                                case "3":
                                    strOption = "最近间距";
                                    break;
                                case "4":
                                    strOption = "项目名称";
                                    break;
                                case "5":
                                    strOption = "±0高程";
                                    break;
                                default:
                                    AcadApp.ShowAlertDialog("选项错误。");
                                    return;
                            }
                            // 开始标记
                            foreach (var enti in entities)
                            {
                                // Each entity receives the item 是 followed by the category, e.g.
                                // option 1 stores 是幢名文字, which ReadXdata(ent, "ghcl", "是") later
                                // returns as 幢名文字. The entity is opened ForRead through this
                                // transaction and WriteXdata upgrades it for writing.
                                WriteXdata(enti.GetObject(OpenMode.ForRead) as Entity, "ghcl", "是", strOption);
                            }
                            ed.WriteMessage($"\n共标记{entities.Count.ToString()}个【是{strOption}】对象。\n");
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    AcadApp.ShowAlertDialog("错误：" + ex.ToString());
                }
                // Commit sits after the catch, so tags written before a caught exception are kept.
                trans.Commit();
            }
        }

        // 读取XRecord中的XData特定数据
        public static string ReadXdata(Entity ent, string appname, string stratt)
        {
            Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            // Result rules: no_app when the entity has no xdata or no group for appname; no_att
            // when the group exists but no entry in it contains stratt; otherwise the text after
            // the first occurrence of stratt in the first entry that contains it.
            string outXdata = "no_app";
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                ResultBuffer entrbData = ent.XData;
                if (entrbData != null)
                {
                    System.Collections.IEnumerator n = entrbData.GetEnumerator();
                    int appNameTotal = 0;
                    int triggeringNM = 0;    // 当执行triggeringNM = appNameTotal时说明appname的数据属性已找到
                    while (n.MoveNext())
                    {
                        TypedValue tV = (TypedValue)n.Current;
                        if (tV.TypeCode == 1001)  // 识别xdata中appname的个数
                        {
                            appNameTotal = appNameTotal + 1;
                            if (tV.Value.ToString() == appname)
                            {
                                triggeringNM = appNameTotal;
                                outXdata = "no_att";
                            }
                        }
                        // Each 1001 entry starts a new application group and bumps appNameTotal,
                        // and triggeringNM records appname's group number. Equality therefore
                        // holds only while walking that group, its name entry included, and ends
                        // at the next 1001. Example: [1001 acad, 1000 x, 1001 ghcl, 1000 是幢名文字]
                        // with stratt 是 gives ghcl as group 2, skips x, and returns 幢名文字.
                        if (appNameTotal == triggeringNM)     // 从appname个数与xdata数据数组计数器相同开始查找相应属性值
                        {
                            string strV = tV.Value.ToString();
                            if (strV.Contains(stratt))
                            {
                                // stratt is placed into the regular expression unescaped; the
                                // lookbehind returns everything after its first occurrence to the
                                // end of the string. The callers shown pass plain characters.
                                outXdata = System.Text.RegularExpressions.Regex.Match(strV, "(?<=(" + stratt + ")).*").Value; // 获得属性数据
                                return outXdata;
                            }
                        }
                    }
                }
                trans.Commit();
            }
            return outXdata;
        }

        /// <summary>
        /// 写入选择集的XRecord中的XData特定数据
        /// </summary>
        public static void WriteXdata(Entity ent, string appname, string stratt, string attval)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            // outXdata works as a state flag. It holds no_ plus appname until appname's group is
            // met, then appname while inside that group with no replacement yet, and finally an
            // 添加, 替换 or 新增 text once the item is placed.
            string outXdata = "no_" + appname;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    ResultBuffer entrbData = ent.XData;
                    // The whole xdata is rebuilt into newrb, with every entry of every application
                    // copied unchanged except the one being written, because this buffer is
                    // assigned to ent.XData at the end.
                    ResultBuffer newrb = new ResultBuffer();
                    if (entrbData != null)
                    {
                        System.Collections.IEnumerator n = entrbData.GetEnumerator();
                        int appNameTotal = 0;
                        int triggeringNM = 0;    // 当执行triggeringNM = appNameTotal时说明appname的数据属性已找到
                        while (n.MoveNext())
                        {
                            TypedValue tV = (TypedValue)n.Current;
                            if (tV.TypeCode == 1001)  // 识别xdata中appname的个数
                            {
                                appNameTotal = appNameTotal + 1;
                                if (tV.Value.ToString() == appname)
                                {
                                    triggeringNM = appNameTotal;
                                    outXdata = appname;
                                }
                            }
                            // This case is reached when the next application's 1001 entry follows
                            // appname's group without a stratt item. The new item is added before
                            // that 1001 entry is copied, so it stays inside appname's group, and
                            // the flag change makes this happen only once.
                            if (appNameTotal > triggeringNM && outXdata == appname)  // 添加缺省的属性值
                            {
                                newrb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, (stratt + attval)));
                                outXdata = "添加" + attval;
                            }
                            // Inside appname's group, every entry containing stratt is replaced by
                            // stratt plus attval, and every other entry is copied as it is.
                            if (appNameTotal == triggeringNM)     // 从appname个数与xdata数据数组计数器相同开始查找相应属性值
                            {
                                string strV = tV.Value.ToString();
                                if (strV.Contains(stratt))
                                {
                                    // 替换原属性值
                                    outXdata = "替换" + System.Text.RegularExpressions.Regex.Match(strV, "(?<=(" + stratt + ")).*").Value; // 获得属性数据
                                    newrb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, (stratt + attval)));
                                }
                                else
                                {
                                    newrb.Add(tV);   // 复制到新的表
                                }
                            }
                            else
                            {
                                newrb.Add(tV);   // 复制到新的表
                            }
                        }
                        // appname's group was last in the buffer and had no stratt item, so the
                        // new item goes at the end. Example: [1001 ghcl, 1000 是幢名文字] written with
                        // 编组 and A1 becomes [1001 ghcl, 1000 是幢名文字, 1000 编组A1].
                        if (outXdata == appname)  // 添加缺省的属性值
                        {
                            newrb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, (stratt + attval)));
                            outXdata = "添加" + attval;
                        }
                    }
                    // Either there is no xdata or there is no group for appname. The application
                    // name is then registered in the RegApp table if missing, since xdata needs a
                    // registered name, and a new two-entry group is appended after the copied
                    // data.
                    if (outXdata == "no_" + appname)   // 没有找到相应数据，则创建新的XData属性
                    {
                        // 开启登记员
                        RegAppTable acRegAppTbl;
                        acRegAppTbl = trans.GetObject(db.RegAppTableId, OpenMode.ForWrite) as RegAppTable;

                        if (!acRegAppTbl.Has(appname))
                        {
                            RegAppTableRecord acRegAppTblRec;
                            acRegAppTblRec = new RegAppTableRecord();
                            acRegAppTblRec.Name = appname;
                            acRegAppTbl.Add(acRegAppTblRec);
                            trans.AddNewlyCreatedDBObject(acRegAppTblRec, true);
                        }
                        newrb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appname));
                        newrb.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, (stratt + attval)));
                        outXdata = "新增" + attval;
                    }
                    // The entity must already be open through a transaction, since callers open it
                    // ForRead; it is upgraded only for the assignment and then downgraded again.
                    ent.UpgradeOpen();
                    ent.XData = newrb;
                    ent.DowngradeOpen();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    AcadApp.ShowAlertDialog("错误：" + ex.ToString());
                }
                // The nested transaction is committed even after a caught exception.
                trans.Commit();
            }
        }

        /// <summary>
        /// 在块参照中读取或写入指定的属性
        /// </summary>
        public static string ReadWriteBlockAttribute(ObjectId blockRefId, string atttag, string attvalus = "_read_")
        {
            Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
            // This default is what comes back when read mode finds no attribute with the requested
            // tag.
            string outStr = "未知错误";

            try
            {
                // ObjectId.GetObject uses the top transaction, so a caller must have one open.
                // SetGetblkrefattvalue does, and changes made here become permanent only when that
                // caller commits.
                BlockReference blockRef = blockRefId.GetObject(OpenMode.ForRead) as BlockReference;
                List<string> strtagcollection = new List<string>();
                if (blockRef != null)
                {
                    AttributeReference attRef = new AttributeReference();
                    foreach (ObjectId objid in blockRef.AttributeCollection)
                    {
                        attRef = objid.GetObject(OpenMode.ForRead) as AttributeReference;
                        // The tag comparison ignores case. In read mode the text of the last
                        // matching attribute wins. In write mode every matching attribute is set,
                        // and the new value is returned.
                        if (attRef.Tag.ToUpper() == atttag.ToUpper())
                        {
                            if (attvalus == "_read_")
                            {
                                outStr = attRef.TextString;
                            }
                            else
                            {
                                outStr = attvalus;
                                if (!attRef.IsWriteEnabled) attRef.UpgradeOpen();
                                attRef.TextString = attvalus;
                                attRef.DowngradeOpen();
                            }
                        }
                        strtagcollection.Add(attRef.Tag.ToString());
                    }
                    // Writing a tag the block lacks appends a new invisible attribute at the
                    // insertion point holding the value, and registers it with the top
                    // transaction.
                    if (attvalus != "_read_" && !strtagcollection.Exists(t => t.ToUpper() == atttag.ToUpper()))
                    {
                        //添加新的属性
                        AttributeReference attNew = new AttributeReference();
                        attNew.Tag = atttag;
                        attNew.TextString = attvalus;
                        attNew.Position = blockRef.Position;
                        attNew.Invisible = true;  //隐藏属性
                        if (!blockRef.IsWriteEnabled) blockRef.UpgradeOpen();
                        blockRef.AttributeCollection.AppendAttribute(attNew);
                        db.TransactionManager.AddNewlyCreatedDBObject(attNew, true);
                        blockRef.DowngradeOpen();
                        outStr = attNew.TextString;
                    }
                }
                else
                {
                    // A picked entity that is not a block reference yields null from the as cast
                    // and gets this message.
                    outStr = "错误：非块参照类型。";
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AcadApp.ShowAlertDialog("错误：" + ex.ToString());
            }
            return outStr;
        }

        /// <summary>
        /// 在块参照中增加属型，非常简单
        /// </summary>
        [CommandMethod("addatt")]
        public void AddAtt()
        {
            //当前数据库中对象指定属性值
            Database db = HostApplicationServices.WorkingDatabase;
            Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
            PromptEntityOptions pEnttOpt = new PromptEntityOptions("请选择一个块参照");
            pEnttOpt.SetRejectMessage("你选择的不是块参照");
            // Passing true for exact match accepts only BlockReference itself, not classes derived
            // from it.
            pEnttOpt.AddAllowedClass(typeof(BlockReference), true);
            PromptEntityResult selres = ed.GetEntity(pEnttOpt);
            PromptStringOptions pstrOpt = new PromptStringOptions("请输入要增加的块参照属性名：");
            pstrOpt.AllowSpaces = false;
            string attTag = ed.GetString(pstrOpt).StringResult;
            pstrOpt.Message = "请输入属性值：";
            string attValues = ed.GetString(pstrOpt).StringResult;
            // The tag and value are asked for before the pick status is checked, so cancelling the
            // pick still shows both prompts and only then exits.
            if (selres.Status != PromptStatus.OK) return;
            // 开始修改
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockReference blockRef = (tr.GetObject(selres.ObjectId, OpenMode.ForWrite)) as BlockReference;
                // The attribute is built directly rather than from the block definition's
                // attribute definitions. It is placed 0.01 units off the insertion point in X and
                // Y, at Z 0.
                AttributeReference attRef = new AttributeReference(
                    new Point3d(blockRef.Position.X + 0.01, blockRef.Position.Y + 0.01, 0),
                    attValues,
                    attTag,
                    ObjectId.Null
                    );
                blockRef.AttributeCollection.AppendAttribute(attRef);
                tr.AddNewlyCreatedDBObject(attRef, true);
                blockRef.DowngradeOpen();
                tr.Commit();
            }
        }

        /// <summary>
        /// 在块参照中读取或写属性数据
        /// </summary>
        [CommandMethod("blkrefattvalue")]
        public void SetGetblkrefattvalue()
        {
            try
            {
                Database db = AcadApp.DocumentManager.MdiActiveDocument.Database;
                Editor ed = AcadApp.DocumentManager.MdiActiveDocument.Editor;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // 选择块参照要素
                    PromptEntityOptions pEnttOpt = new PromptEntityOptions("\n选择块参照对象");
                    // No class filter is set, so any entity can be picked; ReadWriteBlockAttribute
                    // reports a pick that is not a block reference.
                    PromptEntityResult selres = ed.GetEntity(pEnttOpt);
                    if (selres.Status != PromptStatus.OK)
                    {
                        ed.WriteMessage("选择对象失败，退出");
                        return;
                    }
                    // 输入属性名
                    PromptStringOptions pstrOpt = new PromptStringOptions("");
                    pstrOpt.Message = "\n输入块参照属性名";
                    PromptResult atttag = ed.GetString(pstrOpt);
                    if (atttag.Status != PromptStatus.OK)
                    {
                        ed.WriteMessage("输入错误，退出");
                        return;
                    }
                    pstrOpt.Message = "\n输入块参照属性值（空值=读模式）";
                    PromptResult attvalu = ed.GetString(pstrOpt);
                    if (attvalu.Status != PromptStatus.OK)
                    {
                        ed.WriteMessage("输入错误，退出");
                        return;
                    }
                    string attTag = atttag.StringResult;
                    string attValues = attvalu.StringResult;
                    // An empty value switches to read mode by passing the _read_ sentinel; typing
                    // _read_ itself also reads instead of writing.
                    attValues = attValues == "" ? "_read_" : attValues;
                    string outStr = ReadWriteBlockAttribute(selres.ObjectId, attTag, attValues);
                    ed.WriteMessage("\n属性：" + attTag + " 属性值：" + outStr);
                    // Committing here makes the attribute edits done through this top transaction
                    // permanent; the early returns leave the drawing unchanged.
                    tr.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                AcadApp.ShowAlertDialog("错误：" + ex.ToString());
            }
        }

        [CommandMethod("SetGroup", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void SetGroup()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // 选择拟编组的对象
                    PromptSelectionResult psr = ed.SelectImplied();
                    PromptSelectionOptions pso;

                    // When there is no pick-first set, the user is asked for a selection instead.
                    if (psr.Status == PromptStatus.Error)
                    {
                        pso = new PromptSelectionOptions();
                        pso.MessageForAdding = "\n选择拟编同组对象";
                        psr = ed.GetSelection(pso);
                    }
                    if (psr.Status != PromptStatus.OK)
                    {
                        ed.WriteMessage("\n选择对象失败，退出");
                        return;
                    }

                    // 获得组名
                    string groupName = "";
                    List<ObjectId> entiToGroup = psr.Value.GetObjectIds().ToList();
                    // 检查选择集中是否有幢名文字
                    List<ObjectId> txts = entiToGroup.Select(id => new { id, obj = id.GetObject(OpenMode.ForRead) })
                        .Where(a => ReadXdata(a.obj as Entity, "ghcl", "是") == "幢名文字").Select(a => a.id).ToList();
                    // Exactly one tagged text names the group from its TextString, and it must be
                    // a DBText, otherwise the command stops without committing. With no tagged
                    // text or several, the user types a name, and an empty answer ends the
                    // command.
                    if (txts.Count == 1)
                    {
                        // only one '幢名文字'
                        ObjectId id = txts.First();
                        DBText txt = id.GetObject(OpenMode.ForRead) as DBText;
                        if (txt != null)
                        {
                            groupName = txt.TextString;
                        }
                        else
                        {
                            ed.WriteMessage("\n幢名文字出错");
                            return;
                        }
                    }
                    else  // no '幢名文字' or multiple '幢名文字'!
                    {
                        PromptStringOptions pstrOpt = new PromptStringOptions("");
                        pstrOpt.Message = "\n输入拟编组组名（空值则放弃本次编组）";
                        pstrOpt.AllowSpaces = false;
                        PromptResult pr = ed.GetString(pstrOpt);
                        if (pr.StringResult == "")
                        {
                            return;
                        }
                        else
                        {
                            groupName = pr.StringResult;
                        }
                    }

                    // 设置组
                    if (groupName != "")
                    {
                        // set entities with a same groupId
                        ObjectIdList groupObjIdList = new ObjectIdList();
                        foreach (ObjectId id in entiToGroup)
                        {
                            // Every selected entity gets the item 编组 plus the group name,
                            // replacing any earlier 编组 value, so SameToGroup can later rebuild the
                            // group from these tags.
                            WriteXdata(id.GetObject(OpenMode.ForRead) as Entity, "ghcl", "编组", groupName);
                            groupObjIdList.Add(id);
                        }

                        // set new group
                        DBDictionary groupDict = (DBDictionary)db.GroupDictionaryId.GetObject(OpenMode.ForRead);
                        // A group that already has this name is extended with the selection
                        // through AppendEntityToGroup on its dictionary id; otherwise CreateGroup
                        // makes a new group.
                        if (groupDict.Contains(groupName))
                        {
                            groupDict.GetAt(groupName).AppendEntityToGroup(groupObjIdList);
                        }
                        else
                        {
                            db.CreateGroup(groupName, groupObjIdList);  // 新建组
                        }
                    }
                    ed.WriteMessage(entiToGroup.Count.ToString() + "个实体成功编组。");
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    AcadApp.ShowAlertDialog("错误：" + ex.ToString());
                }
                trans.Commit();
            }
        }

        [CommandMethod("SameToGroup")]
        public static void SameToGroup()
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    // 建控制组
                    List<Entity> textEnts = db.GetEntsInModelSpace()
                        .Where(txt => ReadXdata(txt, "ghcl", "是") == "幢名文字").ToList();
                    DBDictionary groupDict = (DBDictionary)db.GroupDictionaryId.GetObject(OpenMode.ForRead);
                    foreach (DBText txt in textEnts.OfType<DBText>())
                    {
                        string strZH = txt.TextString;
                        List<ObjectId> entiToGroup = db.GetEntsInModelSpace()
                            .Where(e => ReadXdata(e, "ghcl", "编组") == strZH).Select(e => e.ObjectId).ToList();
                        // A null id from CreateGroup is taken to mean the group already exists.
                        // Its membership is then cleared and refilled, so the group ends up
                        // holding exactly the entities currently tagged with that name, including
                        // the text itself if it carries the tag.
                        if (db.CreateGroup(strZH, (ObjectIdList)entiToGroup.ToArray()).IsNull)   // 新建组
                        {
                            // 组已存在
                            Group grp = (Group)groupDict.GetAt(strZH).GetObject(OpenMode.ForWrite);
                            grp.Clear();
                            grp.Append(new ObjectIdCollection(entiToGroup.ToArray()));
                            grp.DowngradeOpen();
                        }
                        ed.WriteMessage(entiToGroup.Count.ToString() + "个实体加入编组" + strZH + " 组中。");
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    AcadApp.ShowAlertDialog("错误：" + ex.ToString());
                }
                trans.Commit();
            }
        }

        /// <summary>
        /// 在模型空间中返回唯一含有特定字符串的幢名文字
        /// </summary>
        public static DBText searchZH(string strZH)
        {
            Autodesk.AutoCAD.ApplicationServices.Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            DBText txt = null;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // The match is an exact, case-sensitive TextString comparison across model space;
                // the result stays null when nothing matches.
                List<DBText> txts = db.GetEntsInModelSpace<DBText>().Where(b => b.TextString == strZH).ToList();
                if (txts.Count > 0)
                {
                    txt = txts.First();
                    // 若同名文字中仅有一个属于同名编组，则返回该文字，否则返回第一个。
                    List<DBText> txtRepeat = txts.Where(c => ReadXdata(c, "ghcl", "编组") == strZH).ToList();
                    if (txtRepeat.Count == 1)
                    {
                        txt = txtRepeat.First();
                    }
                }
            }
            return txt;
        }
    }
}
