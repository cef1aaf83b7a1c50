/*
 * Provides AutoCAD commands and helpers for marking survey points and for reading and writing
 * per-entity data. insertdh builds or reuses a block named "dh" that carries DH and ZH attributes,
 * inserts a reference to it, and adds a separate text label. ZBBZ draws coordinate leaders
 * labelled with the Y and X values. SetXR, GetXR and GetXRcount work on Xrecords in entity
 * extension dictionaries, while SetXD, GetXD and SetZH work on extended data through WriteXdata.
 * HandleZoom turns a typed hexadecimal handle into an ObjectId through HandleToObjectId and zooms
 * to that entity; early returns inside a using block dispose the open transaction without a
 * commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;


using garsarex;
using DotNetARX;
using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
namespace garsarex
{
  

    public partial class ghcl3
    {
        /// <summary>
        /// Inserts a "dh" block reference at insertp with DH set to dh and ZH set to zh, then adds
        /// a height-1 DBText holding dh at the same point. The point, the attribute definitions and
        /// the text all use ColorIndex 256 (ByLayer). Only AutoCAD runtime exceptions are caught
        /// and shown in an alert; any other exception leaves the method, and the transaction is
        /// then disposed without commit.
        /// </summary>
        public static void insertdh(Point3d insertp, string dh,string zh)//插入点号函数接口
        {
            try
            {
                Document curdoc = Application.DocumentManager.MdiActiveDocument;
                Database currentdb = curdoc.Database;

                using (Transaction transaction = currentdb.TransactionManager.StartTransaction())
                {
                    BlockTable blockTable = (BlockTable)currentdb.BlockTableId.GetObject(OpenMode.ForRead);
                    // The entity list passed for the "dh" definition holds a single point at the
                    // block origin, so the insertion point of each reference marks the surveyed
                    // position.
                    DBPoint dbPoint = new DBPoint();
                    dbPoint.Layer = "0";
                    dbPoint.ColorIndex = 256;
                    dbPoint.Position = new Point3d(0, 0, 0);
                    List<Entity> ents = new List<Entity>();
                    ents.Add(dbPoint);
                    // AddBlockTableRecord returns the id of the "dh" definition, which is opened
                    // ForWrite so that attribute definitions can be appended to it.
                    ObjectId btrid = currentdb.AddBlockTableRecord("dh", ents);
                    BlockTableRecord btr = btrid.GetObject(OpenMode.ForWrite) as BlockTableRecord;
                    // Collects the tags already defined in the block, so that repeated calls do
                    // not append a second DH or ZH definition.
                    List<string> hastag = new List<string>();
                    foreach (ObjectId objId in btr)
                    {
                        AttributeDefinition acAttDef = objId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                        if (acAttDef != null)
                        {
                            hastag.Add(acAttDef.Tag.ToString());
                        }


                    }
                    if (!hastag.Exists(b => b == "DH"))
                    {
                        // DH sits at the block origin with height 18 and no default text.
                        AttributeDefinition acAttDef = new AttributeDefinition(new Point3d(0, 0, 0), null, "DH", "输入点号", ObjectId.Null);
                        acAttDef.Layer = "0";
                        acAttDef.ColorIndex = 256;
                        acAttDef.Height = 18;
                        btr.AppendEntity(acAttDef);
                        // AddNewlyCreatedDBObject registers the appended definition with the
                        // transaction so that it is kept on commit.
                        transaction.AddNewlyCreatedDBObject(acAttDef, true);
                    }
                    if (!hastag.Exists(b => b == "ZH"))
                    {
                        // ZH is placed 1.8 units below DH, is invisible, and has "无" as its
                        // default text.
                        AttributeDefinition acAttDef = new AttributeDefinition(new Point3d(0, -1.8, 0), null, "ZH", "幢号", ObjectId.Null);
                        acAttDef.Layer = "0";
                        acAttDef.ColorIndex = 256;
                        acAttDef.Invisible = true;
                        acAttDef.Height = 15;
                        acAttDef.TextString = "无";
                        btr.AppendEntity(acAttDef);
                        transaction.AddNewlyCreatedDBObject(acAttDef, true);
                    }
                    // The keys must match the tags defined above; this dictionary is passed to
                    // InsertBlockReference to fill in the attribute values of the new reference.
                    Dictionary<string, string> atts = new Dictionary<string, string>();
                    atts.Add("DH", dh);
                    atts.Add("ZH", zh);
                    ObjectId blockRefId = BlockTools.InsertBlockReference(currentdb.CurrentSpaceId, "dh", "dh", insertp, new Scale3d(1), 0, atts);
                    ReadWriteBlockAttribute(blockRefId, "DH", dh);
                    // A plain text copy of dh is added on layer "dh", independent of the block,
                    // with height 1 and anchored at insertp.
                    DBText dbT = new DBText();
                    dbT.TextString = dh;
                    dbT.Position = insertp;
                    dbT.Height = 1;
                    dbT.Layer = "dh";
                    dbT.ColorIndex = 256;

                    DotNetARX.Tools.AddToModelSpace(currentdb, dbT);
                    transaction.Commit();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Application.ShowAlertDialog("插入点号出错了" + ex.ToString());
            }
        }//插入点号函数接口
#region 坐标标注
        /// <summary>
        /// Repeatedly draws coordinate annotations. Each is a three-vertex polyline from the picked
        /// point through the first leader point to a horizontal end, with the Y value above the
        /// horizontal part and the X value below it, both to three decimals. Each annotation is
        /// committed in its own transaction, so earlier ones remain in the drawing when a later
        /// prompt ends the command.
        /// </summary>
        [CommandMethod("ZBBZ")]
        public void ZBBZ()
        {
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // defaulttexthight is asked for only while it is 0; once it is set, later runs
                // reuse it. Input that does not parse as a number ends the command.
                if (defaulttexthight == 0)
                {
                    PromptStringOptions pStr = new PromptStringOptions("\n请输缺省文字高");
                    pStr.AllowSpaces = false;
                    if (!double.TryParse(ed.GetString(pStr).StringResult, out defaulttexthight))
                    {
                        ed.WriteMessage("\n输入错误，退出");
                        return;
                    }
                }
                // The loop has no exit condition of its own. It ends only when one of the three
                // point prompts returns a status other than OK, for example on Enter (AllowNone)
                // or Esc.
                while (true)
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        // The layer is requested on every pass, and only the two texts are
                        // assigned to it.
                        ObjectId layerId = LayerTools.AddLayer(db, "坐标标注");
                        PromptPointOptions ppo = new PromptPointOptions("\n请点选标注点（采用当前捕捉模式）");
                        ppo.AllowNone = true;
                        PromptPointResult ppr;
                        ppr = ed.GetPoint(ppo);
                        // Leaving here, or at either of the two returns below, disposes this
                        // pass's transaction without a commit; passes already committed stay in
                        // the drawing.
                        if (ppr.Status != PromptStatus.OK)
                        {
                            ed.WriteMessage("\n未点中，已退出坐标标注。");
                            return;
                        }
                            //退出函数
                        Point3d result1 = ppr.Value;
                        ppo.Message = "\n引线点1";
                        ppr = ed.GetPoint(ppo);
                        if (ppr.Status != PromptStatus.OK) return;
                        Point3d result2 = ppr.Value;
                        ppo.Message = "\n引线点2";
                        ppr = ed.GetPoint(ppo);
                        if (ppr.Status != PromptStatus.OK) return;
                        Point3d result3 = ppr.Value;
                        // Corner point level with result2. Only its Y and the side on which
                        // result3 lies relative to result2 are used below, because its X is
                        // recomputed.
                        Point3d qiediandian = new Point3d(result3.X, result2.Y, 0);
                        double textheight;
                        // When the second leg is more vertical than horizontal, the default height
                        // is used; otherwise the height is the horizontal spread divided by 6,
                        // since the horizontal segment is drawn 6 heights long. Example: result2
                        // (100,50) and result3 (130,52) give dx 30 and dy 2, so the height is 5.
                        if (Math.Abs(result2.X - result3.X) < Math.Abs(result2.Y - result3.Y))
                        {
                            textheight = defaulttexthight;
                        }
                        else
                        {
                            textheight = Math.Abs(result2.X - result3.X) / 6;
                        }
                        DBText dbText1, dbText2;
                        dbText1 = new DBText();
                        dbText1.TextString = result1.Y.ToString("F3");
                        dbText1.Height = textheight;
                        dbText1.LayerId = layerId;
                        dbText2 = new DBText();
                        dbText2.TextString = result1.X.ToString("F3");
                        dbText2.Height = textheight;
                        dbText2.LayerId = layerId;

                        // If result2 lies right of result3, the line runs left: its end moves 6
                        // heights left of result2 and the texts start at that end. Otherwise the
                        // line runs right and the texts start at result2. In the example the end
                        // is (130,50), the Y text sits at (100,50.5) and the X text at (100,44.5).
                        // Equal X values take the rightward branch.
                        if (result2.X > qiediandian.X)
                        {
                            qiediandian = new Point3d(result2.X - (textheight * 6), qiediandian.Y, 0);
                            dbText1.Position = new Point3d(qiediandian.X, qiediandian.Y + textheight / 10, 0);
                            dbText2.Position = new Point3d(qiediandian.X, qiediandian.Y - textheight * 1.1, 0);
                        }
                        else
                        {
                            qiediandian = new Point3d(result2.X + (textheight * 6), qiediandian.Y, 0);
                            dbText1.Position = new Point3d(result2.X, result2.Y + textheight / 10, 0);
                            dbText2.Position = new Point3d(result2.X, result2.Y - textheight * 1.1, 0);
                        }
                        //画折线
                        Polyline pl = new Polyline();
                        // The vertices are 2D, so the polyline lies at elevation 0 whatever the Z
                        // of the picked points; zero bulge and widths give straight, thin
                        // segments.
                        pl.AddVertexAt(0, new Point2d(result1.X, result1.Y), 0, 0, 0);
                        pl.AddVertexAt(1, new Point2d(result2.X, result2.Y), 0, 0, 0);
                        pl.AddVertexAt(2, new Point2d(qiediandian.X, qiediandian.Y), 0, 0, 0);
                        DotNetARX.Tools.AddToModelSpace(db, pl);
                        DotNetARX.Tools.AddToModelSpace(db, dbText1);
                        DotNetARX.Tools.AddToModelSpace(db, dbText2);
                        trans.Commit();
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Application.ShowAlertDialog("坐标标注出错了：" + ex.ToString());
            }
        }
#endregion
#region 图元数据
        /// <summary>
        /// Writes one string value under a user-named key into the extension dictionary of every
        /// selected entity, through DictTools.AddXrecord.
        /// </summary>
        [CommandMethod("SetXR", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void SetEntXR()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                // SelectImplied returns Error when nothing is preselected, and only then is the
                // user asked to select. Any other non-OK status ends the command.
                PromptSelectionResult psr = ed.SelectImplied();
                if (psr.Status == PromptStatus.Error)
                {
                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    pso.MessageForAdding = "\n选择拟编同组对象";
                    psr = ed.GetSelection(pso);
                }

                if (psr.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\n选择对象失败，退出");
                    return;
                }
                List<ObjectId> entidslist = new List<ObjectId>();
                entidslist = psr.Value.GetObjectIds().ToList();
                PromptStringOptions pStr = new PromptStringOptions("");
                pStr.Message = "\n输入字典条目名称";
                PromptResult prerslt = ed.GetString(pStr);
                if (prerslt.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\n输入错误，退出");
                    return;
                }
                pStr.Message = "\n输入值（仅限字符串）";
                PromptResult prerslt2 = ed.GetString(pStr);
                if (prerslt2.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\n输入错误，退出");
                    return;
                }
                string name = prerslt.StringResult;
                string value = prerslt2.StringResult;
                // The Xrecord data is a single group-code 1 (DxfCode.Text) value, and the same
                // list is passed for every entity.
                TypedValueList xrecdataAscii = new TypedValueList(new TypedValue[] { });
                xrecdataAscii.Add(DxfCode.Text, value);
                foreach (ObjectId id in entidslist)
                {
                    DictTools.AddXrecord(id, name, xrecdataAscii);
                }
                trans.Commit();
                // The count is the number of selected ids, not a count of writes confirmed as
                // successful.
                ed.WriteMessage("\n字典条目：" + name + " 值：" + value + "   " + entidslist.Count + "个写入完毕。\n");
            }
        }

        /// <summary>
        /// Counts model-space objects whose ExtensionDictionary is not null. Type names and handles
        /// are printed only when fewer than 10 are found; with 10 or more, only the count appears.
        /// </summary>
        [CommandMethod("GetXRcount")]
        public void GetEntXRcount()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                List<ObjectId> entlists = db.GetEntsInModelSpace().Where(d => d.ExtensionDictionary.IsNull == false).Select(d => d.ObjectId).ToList();
                ed.WriteMessage("\n共" + entlists.Count + "个实体有扩展字典。\n");
                if (entlists.Count < 10)
                {
                    foreach (ObjectId objid in entlists)
                    {
                        Entity ent = objid.GetObject(OpenMode.ForRead) as Entity;
                        ed.WriteMessage("\n类型:" + ent.GetType().Name.ToString() + " 句柄：" + ent.Handle.ToString());
                    }
                }
   

                trans.Commit();
            }

        }
#region 句柄索引和插入点缩放 
        /// <summary>
        /// Looks up an entity by a typed hexadecimal handle, zooms to its geometric extents padded
        /// by 3 drawing units on each side in X and Y, and leaves the entity as the pickfirst
        /// selection.
        /// </summary>
        [CommandMethod("HandleZoom", CommandFlags.Redraw)]
        public void HandleZoom()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                PromptStringOptions pStr = new PromptStringOptions("\n输入句柄");

                ObjectId id = HandleToObjectId(ed.GetString(pStr).StringResult);
                // A null id from HandleToObjectId, or an object that is not an Entity, ends the
                // command.
                Entity entp = id.IsNull ? null : id.GetObject(OpenMode.ForRead) as Entity;
                if (entp == null) { ed.WriteMessage("\n输入错误，退出"); return; }
                Point3d minpoint, maxpoint;
                minpoint = entp.GeometricExtents.MinPoint;
                maxpoint = entp.GeometricExtents.MaxPoint;
                // Z is dropped to 0 for both corners. Example: extents (10,20)-(15,22) give the
                // zoom window (7,17)-(18,25).
                minpoint = new Point3d(minpoint.X - 3, minpoint.Y - 3, 0);
                maxpoint = new Point3d(maxpoint.X + 3, maxpoint.Y + 3, 0);
                DotNetARX.ViewTableTools.ZoomWindow(ed, minpoint, maxpoint);
                ObjectId[] objids = { id };
                // Setting the implied selection keeps the entity selected after the command, so a
                // following UsePickSet command such as GetXR acts on it directly.
                ed.SetImpliedSelection(objids);
                ed.WriteMessage("\nok！");
                trans.Commit();
            }   
        }
        /// <summary>
        /// Accepts a Handle, a hexadecimal string, or an int or Int64, and resolves it in the
        /// active document's database. It returns ObjectId.Null for null, empty or zero input, for
        /// unsupported types and for any exception. Example: the string "2A" is read as base 16 and
        /// gives handle 42, while the int 42 is used as the number itself.
        /// </summary>
        public static ObjectId HandleToObjectId(object handle)
        {
            try
            {
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                if (handle == null)
                {
                    return ObjectId.Null;
                }
                if (handle is Handle)
                {
                    return db.GetObjectId(false, (Handle)handle, 0);
                }
                else if (handle is string)
                {
                    // Whitespace is trimmed before the checks; "", "0" and any string that parses
                    // to 0, such as "00", give Null. A string that is not valid hex makes
                    // Convert.ToInt64 throw, and the catch turns that into Null.
                    string s = handle.ToString().Trim();

                    if (s == "")
                    {
                        return ObjectId.Null;
                    }

                    if (s == "0")
                    {
                        return ObjectId.Null;
                    }

                    Int64 n = Convert.ToInt64(s, 16);
                    if (n == 0)
                    {
                        return ObjectId.Null;
                    }
                    // createIfMissing is false, so no new id is made for an unknown handle; if the
                    // lookup throws, the catch below returns Null.
                    return db.GetObjectId(false, new Handle(n), 0);
                }
                else if (handle is int || handle is Int64)
                {
                    Int64 n = Convert.ToInt64(handle);
                    if (n == 0)
                    {
                        return ObjectId.Null;
                    }


                    return db.GetObjectId(false, new Handle(n), 0);
                }


                return ObjectId.Null;
            }
            catch
            {

                return ObjectId.Null;
            }
        }

#endregion

        /// <summary>
        /// For each selected entity that has an extension dictionary, prints its type and handle,
        /// then each dictionary key and the type codes and values of the Xrecord stored under it.
        /// entityCount counts only entities whose dictionary was opened, so the total can be lower
        /// than the selection size.
        /// </summary>
        [CommandMethod("GetXR", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void GetEntXR()
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult psr = ed.SelectImplied();
                if (psr.Status == PromptStatus.Error)
                {
                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    pso.MessageForAdding = "\n选择实体对象(可多选)";
                    psr = ed.GetSelection(pso);
                }

                if (psr.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("选择对象失败，退出");
                    return;//退出函数
                }
                ed.WriteMessage("\n----------------\n");
                int entityCount = 0;
                foreach (ObjectId oid in psr.Value.GetObjectIds())
                {

                    // The try is per entity: an AutoCAD exception on one entity shows an alert and
                    // the loop moves on to the next.
                    try
                    {
                        Entity ent = trans.GetObject(oid, OpenMode.ForRead) as Entity;
                        if (ent.ExtensionDictionary.IsNull) { continue; }
                        
                        DBDictionary extdict = trans.GetObject(ent.ExtensionDictionary, OpenMode.ForRead) as DBDictionary;
                        if(extdict==null){ continue; }
                        entityCount=entityCount+1;
                        ed.WriteMessage("\n实体类型：" + ent.GetType().Name.ToString() + " 句柄：" + ent.Handle.ToString());
                        foreach (DBDictionaryEntry x in extdict)
                        {
                            ed.WriteMessage("\n字典条目：{0}", x.Key);
                            // Entries that are not Xrecords, such as nested dictionaries, have
                            // their key printed and are then skipped.
                            ObjectId xRecObjId = extdict.GetAt(x.Key);
                            Xrecord xRec = xRecObjId.GetObject(OpenMode.ForRead) as Xrecord;
                            if (xRec == null) { continue; }
                            TypedValueList tvl = (TypedValueList)xRec.Data;
                            if (tvl != null)
                            {
                                foreach (TypedValue t in tvl)
                                {
                                    ed.WriteMessage("\ntypecode：" + t.TypeCode.ToString() + " valuse: " + t.Value.ToString());
                                }
                            }
                        }

                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("出错了：" + ex.ToString());
                    }

                }
                trans.Commit();
                ed.WriteMessage("\n共" + entityCount + "个实体有扩展字典。\n");
            }
        }

        #region 扩展数据
        /// <summary>
        /// Dumps the XData of each selected entity as type code and value pairs, one per line.
        /// XData is grouped by registered application, with each group starting with a 1001
        /// application-name code, so the printout shows which application owns the values that
        /// follow.
        /// </summary>
        [CommandMethod("GetXD", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public void GetEntXD()
        {

            Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult psr = ed.SelectImplied();
                if (psr.Status == PromptStatus.Error)
                {
                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    pso.MessageForAdding = "\n选择实体对象(可多选)";
                    psr = ed.GetSelection(pso);
                }
                if (psr.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("选择对象失败，退出");
                    return;//退出函数
                }

                foreach (ObjectId oid in psr.Value.GetObjectIds())
                {
                    ed.WriteMessage("\n----------------\n");
                    Entity ent = (Entity)trans.GetObject(oid, OpenMode.ForRead);
                    ed.WriteMessage("\n实体类型："+ent.GetType().Name.ToString()+" 句柄："+ent.Handle.ToString()+"\n");
                    // XData is null rather than empty when the entity has none, so such an entity
                    // prints only its type and handle.
                    ResultBuffer rb = ent.XData;
                    if (rb != null)
                    {

                        System.Collections.IEnumerator ie = rb.GetEnumerator();
                        while (ie.MoveNext())
                        {
                            TypedValue tv = (TypedValue)ie.Current;
                            ed.WriteMessage(tv.TypeCode.ToString()+":");

                            ed.WriteMessage(tv.Value.ToString() + "\n");
                        }
                    }
                    

                }
                trans.Commit();
            }

        }
        /// <summary>
        /// Asks for an attribute name and value and writes them with WriteXdata to every selected
        /// entity under the fixed application name "garsarex". The constructor text of the first
        /// prompt is replaced by the attribute-name message before it is shown, so the application
        /// name is never asked for.
        /// </summary>
        [CommandMethod("SetXD", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void SetEntXD()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                PromptSelectionResult psr = ed.SelectImplied();
                if (psr.Status == PromptStatus.Error)
                {
                    PromptSelectionOptions pso = new PromptSelectionOptions();
                    pso.MessageForAdding = "\n选择拟编同组对象";
                    psr = ed.GetSelection(pso);
                }

                if (psr.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\n选择对象失败，退出");
                    return;
                }
                List<ObjectId> entidslist = new List<ObjectId>();
                entidslist = psr.Value.GetObjectIds().ToList();
                PromptStringOptions pStr = new PromptStringOptions("\n输入应用名");
                pStr.Message = "\n输入属性名";
                PromptResult prerslt = ed.GetString(pStr);
                if (prerslt.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\n输入错误，退出");
                    return;
                }
                pStr.Message = "\n输入属性值";
                PromptResult prerslt2 = ed.GetString(pStr);
                if (prerslt2.Status != PromptStatus.OK)
                {
                    ed.WriteMessage("\n输入错误，退出");
                    return;
                }
                string name ="garsarex";
                string name2 = prerslt.StringResult;
                string value = prerslt2.StringResult;
                

                foreach (ObjectId id in entidslist)
                {
                    WriteXdata(id.GetObject(OpenMode.ForRead)as Entity, name, name2, value);
                }
                trans.Commit();
                ed.WriteMessage("\n属性："+name2+" 属性值：" + value + "   " + entidslist.Count + "个写入完毕。\n");
            }
        }


        //追加幢号
        [CommandMethod("SetZH", CommandFlags.UsePickSet | CommandFlags.Redraw)]
        public static void TextAppendZHxdata()
        {
            // Tags each selected DBText with XData under application "ghcl", passing "是" and
            // "幢名文字" to WriteXdata.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (Transaction trans = db.TransactionManager.StartTransaction())
            {
                try
                {
                    PromptSelectionResult psr = ed.SelectImplied();
                    if (psr.Status == PromptStatus.Error)
                    {
                        PromptSelectionOptions pso = new PromptSelectionOptions();
                        pso.MessageForAdding = "\n请选择幢号文字: ";
                        psr = ed.GetSelection(pso);
                    }
                    if (psr.Status == PromptStatus.OK)
                    {
                         List<ObjectId> entidslist = new List<ObjectId>();
                         entidslist = psr.Value.GetObjectIds().ToList();
                        if (entidslist.Count>0)
                        {
                            
                            foreach (ObjectId id in entidslist)
                            { 
                                Entity ent = id.GetObject(OpenMode.ForRead) as Entity;
                                // The exact type test also skips classes derived from DBText, such
                                // as attribute definitions and attribute references, as well as
                                // MText.
                                if (ent.GetType() == typeof(DBText))
                                {
                                    WriteXdata(ent, "ghcl", "是","幢名文字");
                                }        
                            }
                            // The message counts every selected object, including those skipped
                            // because they are not DBText.
                            ed.WriteMessage("确认" + entidslist.Count.ToString() + "个幢号文字");
                        }
                        
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("错误：" + ex.ToString());
                }

                // Commit runs even after an exception has been caught and shown, so changes made
                // in this transaction before the failure are kept.
                trans.Commit();
            }
        }

        #endregion


#endregion
    }

}
