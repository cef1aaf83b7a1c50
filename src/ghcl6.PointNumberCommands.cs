 /*
  * Scans model space for entities carrying GHCLENT tags, places "dh" blocks with DH and ZH
  * attributes at points the user picks, renumbers them, and writes explain texts beside tagged
  * lines. GetDHs, GetZHs and GetBuildingLines each start their own document lock and transaction,
  * read tags, and return GHCLENT lists that the commands combine. DH and BDH pass each picked
  * point through FindZHAtPoint and then InsertDH, which writes a type_dwdh tag so later scans find
  * the new block. SortDH rewrites both the block attributes and the tags, so the two stay in step.
  * GetPaperSize is a standalone helper that maps drawing extents to a sheet size.
  */
 using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using DotNetARX;


namespace garsarex
{
    /// <summary>
    /// 地物点号-补号
    /// </summary>
    public partial class ghcl6
    {
        /// <summary>
        /// Refreshes the shared dh list: every model-space block reference whose tag type is
        /// type_dwdh is read and sorted by its dh string, then handed to ZHTreeView.dhs and, if it
        /// exists, to gridDH.
        /// </summary>
        [CommandMethod("ShowDH", CommandFlags.Modal)]
        public void ShowDH()
        {
            // The zh view is opened first when it is missing or hidden, so it is on screen before
            // the dh list is pushed out.
            if (gridZH == null || !gridZH.Visible)
            {
                showZH();
            }
            List<GHCLENT> dhs = new List<GHCLENT>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // Reads run inside this transaction, and it is committed after the scan; no entity
                // is changed here.
                Transaction tr = db.TransactionManager.StartTransaction();

                // readTag classifies each block, and readEntity is called only on those whose type
                // matches.
                List<BlockReference> allbks = db.GetEntsInModelSpace<BlockReference>();
                if (allbks != null)
                {
                    foreach (BlockReference ent in allbks)
                    {
                        GHCLENT cent = new GHCLENT(ent.ObjectId);
                        cent.readTag();
                        if (cent.type == GHCLENT.type_dwdh)
                        {
                            cent.readEntity();
                            dhs.Add(cent);
                        }
                    }
                }

                tr.Commit();
            }
            // dh is a string, so this is a culture text comparison, not a numeric one: "2", "9",
            // "10" sort as "10", "2", "9".
            dhs.Sort((x,y) => x.dh.CompareTo(y.dh));
            ZHTreeView.dhs = dhs;
            if (gridDH != null)
            {
                gridDH.updateDHDataGridView(dhs);
            }
        }
        /// <summary>
        /// Runs the same scan as ShowDH but leaves the list in model-space enumeration order and
        /// touches no UI. DH, BDH and SortDH call it.
        /// </summary>
        public List<GHCLENT> GetDHs()
        {
            List<GHCLENT> dhs = new List<GHCLENT>();
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();

                List<BlockReference> allbks = db.GetEntsInModelSpace<BlockReference>();
                if (allbks != null)
                {
                    foreach (BlockReference ent in allbks)
                    {
                        GHCLENT cent = new GHCLENT(ent.ObjectId);
                        cent.readTag();
                        if (cent.type == GHCLENT.type_dwdh)
                        {
                            cent.readEntity();
                            dhs.Add(cent);
                        }
                    }
                }

                tr.Commit();
            }
            return dhs;
        }
        /// <summary>
        /// Places dh blocks in sequence. It suggests the next number after the largest existing
        /// integer dh, accepts an optional text prefix, and inserts one block per picked point
        /// until the user stops picking.
        /// </summary>
        [CommandMethod("DH", CommandFlags.Modal)]
        public void DH()
        {
            List<GHCLENT> listBDs = this.GetDHs();
            List<GHCLENT> listZHs = this.GetZHs();
            List<GHCLENT> buildingLines = this.GetBuildingLines();
            // The default text height is 18 when the drawing has no zh texts. Otherwise it is the
            // height of the first zh text in model-space order.
            double dhHeight = 18;
            if(listZHs.Count > 0)
            {
                dhHeight = listZHs[0].textHeight;
            }

            // maxdh is the largest dh value that passes IsInt. Other values are ignored. With
            // values 3 and 7 the suggested start is 8; with none the start is 1.
            int maxdh = 0;
            foreach(GHCLENT adh in listBDs)
            {
                if (adh.dh.IsInt() && maxdh < Convert.ToInt32(adh.dh))
                {
                    maxdh = Convert.ToInt32(adh.dh);
                }
            }

            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

            PromptStringOptions stringOpts = new PromptStringOptions("\n请输入起始点号(可包含字符前缀如W" + Convert.ToString(maxdh + 1) + ")。当前起始：" + Convert.ToString(maxdh + 1));
                stringOpts.AllowSpaces = true;
                string stringResult = ed.GetString(stringOpts).StringResult;
                stringResult = stringResult.Trim();
                int dh = 0;
                string wdh = "";
                // isauto stays true only when the input is non-blank, is not an integer, and has
                // no integer tail. In that case each pick places the typed text verbatim instead
                // of counting.
                bool isauto = true;

                // Blank input continues from the suggested number maxdh + 1.
                if (string.IsNullOrWhiteSpace(stringResult))
                {
                    dh = maxdh + 1;
                    isauto = false;
                }
                else if (stringResult.IsInt())
                {
                    dh = Convert.ToInt32(stringResult);
                    isauto = false;
                }
                else if (stringResult.Length > 1)
                {
                    for (int i = 0; i < stringResult.Length; i++)
                    {
                        string xdh = stringResult.Substring(i);
                        if (xdh.IsInt())
                        {
                            wdh = stringResult.Substring(0, i);
                            dh = Convert.ToInt32(xdh);
                            isauto = false;
                            break;
                        }
                    }
                }


                // AllowNone lets Enter return a non-OK status, which ends the loop below.
                PromptPointOptions pntOpts = new PromptPointOptions("\n请点选插入点" + stringResult);
                pntOpts.AllowNone = true;
                PromptPointResult pntRes = ed.GetPoint(pntOpts);

                while (pntRes.Status == PromptStatus.OK)
                {
                    Point3d ptRotate = pntRes.Value;
                    // The zh is found fresh for each picked point and may be empty when no
                    // building outline matches.
                    string zh = FindZHAtPoint(buildingLines, ptRotate);
                    // After each insert in this mode the user is asked for the next text. A blank
                    // answer keeps the previous text, so the same label is placed again.
                    if (isauto)
                    {
                        this.InsertDH(ptRotate, stringResult, zh, dhHeight);
                        PromptStringOptions stringOpts1 = new PromptStringOptions("\n点位" + stringResult + "生成成功!" + "\n手工输入下一个点号");
                        stringOpts1.AllowSpaces = false;
                        string stringResult1 = ed.GetString(stringOpts1).StringResult;
                        stringResult1.Trim();
                        if (!string.IsNullOrWhiteSpace(stringResult1))
                        {
                            stringResult = stringResult1;
                        }

                    }
                    else
                    {
                        // A single-digit number gets one leading zero only when there is a prefix.
                        // W with 5 gives "W05", 5 with no prefix gives "5", and W with 12 gives
                        // "W12".
                        string a = (dh < 10 && wdh != "") ? "0" : "";
                        a = wdh + a + dh.ToString();
                        this.InsertDH(ptRotate, a, zh, dhHeight);
                        // The point prompt reports the label just placed and previews the next
                        // one, dh + 1, built with the same padding rule.
                        pntOpts.Message = "\n点位" + a + "生成成功!";
                        dh = dh + 1;
                        a = (dh < 10 && wdh != "") ? "0" : "";
                        a = wdh + a + dh.ToString();
                        pntOpts.Message = pntOpts.Message + "\n请点选插入点" + a;
                    }
                    pntRes = ed.GetPoint(pntOpts);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // Only AutoCAD runtime exceptions are caught and shown in an alert. Other
                // exception types propagate out of the command.
                Application.ShowAlertDialog("插入点号出错了"+ex.ToString());
            }
        }
        /// <summary>
        /// Places dh blocks with labels the user types. Each pick inserts the last text entered and
        /// then asks for the next one; a blank answer reuses the previous text.
        /// </summary>
        [CommandMethod("BDH", CommandFlags.Modal)]
        public void BDH()
        {
             List<GHCLENT> listBDs = this.GetDHs();
             List<GHCLENT> listZHs = this.GetZHs();
             List<GHCLENT> buildingLines = this.GetBuildingLines();
             double dhHeight = 18;
             if(listZHs.Count > 0)
             {
                 dhHeight = listZHs[0].textHeight;
             }

            try
            {
                Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;

                // With AllowSpaces false, a space ends the input just like Enter.
                PromptStringOptions stringOpts = new PromptStringOptions("\n请输入点号");
                stringOpts.AllowSpaces = false;
                string stringResult = ed.GetString(stringOpts).StringResult;

                stringResult = stringResult.Trim();
                PromptPointOptions pntOpts = new PromptPointOptions("\n请点选插入点" + stringResult);
                pntOpts.AllowNone = true;
                PromptPointResult pntRes = ed.GetPoint(pntOpts);

                while (pntRes.Status == PromptStatus.OK)
                {
                    Point3d ptRotate = pntRes.Value;
                    string zh = FindZHAtPoint(buildingLines, ptRotate);
                    this.InsertDH(ptRotate,stringResult,zh,dhHeight);
                    PromptStringOptions stringOpts1 = new PromptStringOptions("\n点位" + stringResult + "生成成功!" + "\n输入下一个点号");
                    stringOpts1.AllowSpaces = false;
                    string stringResult1 = ed.GetString(stringOpts1).StringResult;
                    stringResult1.Trim();
                    if (!string.IsNullOrWhiteSpace(stringResult1))
                    {
                        stringResult = stringResult1;
                    }
                    pntRes = ed.GetPoint(pntOpts);
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Application.ShowAlertDialog("补点号出错了"+ex.ToString());
            }

        }
        /// <summary>
        /// Creates one dh block in the current space on layer_dw_dh, at scale 1 and rotation 0,
        /// with the DH and ZH attributes and colour index 3. It then tags the block as type_dwdh so
        /// that GetDHs and ShowDH pick it up.
        /// </summary>
        private void InsertDH(Point3d pt, string dh, string zh, double textHeight = 18)
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();

                try
                {
                    // addDHBlock runs before the insert and is given the text height.
                    addDHBlock(textHeight);

                    Dictionary<string, string> attris = new Dictionary<string, string>();
                    attris.Add("DH", dh);
                    attris.Add("ZH", zh);

                    ObjectId id = BlockTools.InsertBlockReference(db.CurrentSpaceId, GHCLENT.layer_dw_dh, "dh", pt, new Scale3d(1.0, 1.0, 1.0), 0.0, attris);

                    BlockReference entdh = id.GetObject(OpenMode.ForWrite) as BlockReference;
                    // The block was already opened ForWrite, so UpgradeOpen runs only if it is
                    // somehow not write-enabled. DowngradeOpen then returns it to read access.
                    if (!entdh.IsWriteEnabled) entdh.UpgradeOpen();
                    entdh.ColorIndex = 3;
                    entdh.DowngradeOpen();

                    // The tag can only be written after the insert, because it is keyed on the new
                    // ObjectId.
                    GHCLENT cent = new GHCLENT(id);
                    cent.dh = dh;
                    cent.zh = zh;
                    cent.position = pt;
                    cent.setType(GHCLENT.type_dwdh);
                    cent.writeTag();
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // Runtime errors go to the command line, and the transaction below is
                    // committed whether or not the try body completed.
                    Tools.WriteMessageWithReturn(ed, ex.ToString() + "\n");

                }

                tr.Commit();
            }
        }
        /// <summary>
        /// Finds the zh for a point in two passes. The first returns the zh of the first building
        /// entity, in list order, that has a vertex closer than 0.5 units. The second returns the
        /// first outline, by ascending area, whose PtRelationToPoly result at tolerance 0.01 is not
        /// -1. Returns "" when neither pass matches.
        /// </summary>
        public string FindZHAtPoint(List<GHCLENT> buildingLines, Point3d pt)
        {
            string zh = "";
            Tolerance tol = new Tolerance(0.1, 0.1);

            foreach (GHCLENT adh in buildingLines)
            {
                foreach (Point3d aPt in adh.listPoints)
                {
                    if (aPt.DistanceTo(pt) < 0.5)
                    {
                        return adh.zh;
                    }
                }
            }
            // Sorts the caller's list in place, so among several matching outlines the one with
            // the smallest area wins. DH and BDH reuse the list, now reordered, on later picks.
            buildingLines.Sort((x, y) => x.area.CompareTo(y.area));
            foreach (GHCLENT aght in buildingLines)
            {
                int rt = PointIsInPolyline.PtRelationToPoly(aght.pExLine, pt, 0.01);
                if (rt != -1)
                {
                    return aght.zh;
                }
            }
            return zh;
        }

        /// <summary>
        /// Writes each text's distance to pt into its distance field, sorts the caller's list in
        /// place by that distance, and returns the nearest text. Returns "" for an empty list.
        /// </summary>
        public string NearestZH(List<GHCLENT> listZHs, Point3d pt)
        {
            string zxjzh = "";
            for (int i = 0; i < listZHs.Count; i++)
            {
                listZHs[i].distance = pt.DistanceTo(listZHs[i].position);
            }
            listZHs.Sort((x, y) => x.distance.CompareTo(y.distance));
            if (listZHs.Count > 0)
            {
                zxjzh = listZHs[0].text;
            }
            return zxjzh;
        }

        /// <summary>
        /// Collects the model-space DBText entities whose tag type is type_zh, read in full.
        /// </summary>
        public List<GHCLENT> GetZHs()
        {
            List<GHCLENT> listZHs = new List<GHCLENT>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();

                List<DBText> alltxts = db.GetEntsInModelSpace<DBText>();
                if (alltxts != null)
                {
                    foreach (DBText ent in alltxts)
                    {
                        GHCLENT cent = new GHCLENT(ent.ObjectId);
                        cent.readTag();
                        if (cent.type == GHCLENT.type_zh)
                        {
                            cent.readEntity();
                            listZHs.Add(cent);
                        }
                    }
                }

                tr.Commit();
            }
            return listZHs;
        }
        /// <summary>
        /// Collects the entities on layer_dw_noprint, compared without case, that are building axes
        /// with a non-blank axis value. Block references are also read with readBlock.
        /// </summary>
        public List<GHCLENT> GetAxisNoPrint()
        {
            List<GHCLENT> axiss = new List<GHCLENT>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {

                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();

                try
                {
                    List<Entity> allents = db.GetEntsInModelSpace();
                    if (allents != null)
                    {
                        foreach (Entity ent in allents)
                        {
                            // Only entities on the noprint layer have their tags read at all.
                            if (ent.Layer.ToUpper() == GHCLENT.layer_dw_noprint.ToUpper())
                            {
                                GHCLENT cent = new GHCLENT(ent.ObjectId);
                                cent.readTag();
                                if (cent.isBuildingAxis() && !cent.axis.IsNullOrWhiteSpace())
                                {

                                    cent.readEntity();
                                    if (ent.GetType() == typeof(BlockReference))
                                    {
                                        cent.readBlock(ed);
                                    }
                                    axiss.Add(cent);
                                }
                            }
                        }
                    }
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // A runtime error ends the scan early and is reported, but the entities
                    // gathered so far are still returned.
                    Tools.WriteMessageWithReturn(ed, ex);

                }
                tr.Commit();
            }
            return axiss;
        }
        /// <summary>
        /// Collects every model-space entity tagged as a building axis or a single building, with
        /// no layer filter. Block references are read with readBlock so that their outline data is
        /// filled.
        /// </summary>
        public List<GHCLENT> GetBuildingLines()
        {
            List<GHCLENT> axis = new List<GHCLENT>();

            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();

                List<Entity> allents = db.GetEntsInModelSpace();
                if (allents != null)
                {
                    foreach (Entity ent in allents)
                    {
                        GHCLENT cent = new GHCLENT(ent.ObjectId);
                        cent.readTag();
                        if (cent.isBuildingAxis() || cent.isBuildingSingle())
                        {
                            cent.readEntity();
                            if (ent.GetType() == typeof(BlockReference))
                            {
                                cent.readBlock(ed);
                            }
                            axis.Add(cent);
                        }
                    }
                }

                tr.Commit();
            }
            return axis;
        }
        /// <summary>
        /// Picks a sheet from extents dx by dy. The scale is max(dx/297, dy/420) × 1000, which is
        /// returned through dScale along with a text height. For example, dx=100 and dy=300 give
        /// max(336.7, 714.3) = 714.3, which is below 750, so the result is A3 with height 1.9.
        /// </summary>
        public static string GetPaperSize(double dx, double dy, ref double dScale, ref double dTxtHeight)
        {
            int wid = 297; int hei = 420; string size = "A0"; dTxtHeight = 2.1;
            double dLen = Math.Sqrt(dx * dx + dy * dy) * 1000.0;
            double d0 = Math.Sqrt(wid * wid + hei * hei);

            double scal = dLen / d0;

            //出图放大比例
            scal = (Math.Max(dx / wid, dy / hei)) * 1000.0;
            dScale = scal;
            // The thresholds are 750 for A3, 1500 for A2, 3000 for A1, and A0 above that. Zero
            // extents give a scale of 0 and therefore A3.
            if (scal < 750)
            { size = "A3"; dTxtHeight = 1.9; }
            else if (scal < 1500)
            { size = "A2"; dTxtHeight = 2.0; }
            else if (scal < 3000)
            { size = "A1"; dTxtHeight = 2.1; }
            else
            { size = "A0"; dTxtHeight = 2.2; }

            return size;
        }
        /// <summary>
        /// Renumbers every dh block with an integer dh, starting from 1. It goes through the zh
        /// texts by their order value, and within each zh follows the GetDHs scan order. Blocks
        /// with a blank zh are numbered last. Example: texts A (order 1) and B (order 2) with
        /// blocks B:5, A:9, A:2 and blank:4 become A:1, A:2, B:3 and blank:4.
        /// </summary>
        [CommandMethod("SortDH", CommandFlags.Modal)]
        public void SortDH()
        {
             List<GHCLENT> listZHs = this.GetZHs();
             listZHs.Sort((x, y) => x.order.CompareTo(y.order));
             // Blocks whose dh fails IsInt are left out and keep their values.
             List<GHCLENT> listBDs = this.GetDHs().FindAll(x => x.dh.IsInt());

             Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
             using (DocumentLock docLock = doc.LockDocument())
             {
                Editor ed = doc.Editor;
                Database db = doc.Database;
                Transaction tr = db.TransactionManager.StartTransaction();

                int dh = 1;
                foreach (GHCLENT alayer in listZHs)
                {
                    foreach (GHCLENT adh in listBDs)
                    {
                        // zh texts with blank text are skipped, so blocks with a blank zh are kept
                        // for the second loop.
                        if (adh.zh == alayer.text && !string.IsNullOrWhiteSpace(alayer.text))
                        {

                            Dictionary<string, string> attris = new Dictionary<string, string>();
                            attris.Add("DH", dh.ToString());
                            attris.Add("ZH", alayer.text);
                            // The attributes and the tag are both updated so that the drawing and
                            // later tag reads agree.
                            BlockTools.UpdateAttributesInBlock(adh.objId, attris);
                            adh.dh = dh.ToString();
                            adh.writeTag();
                            dh++;

                        }
                    }
                }

                // Blocks whose zh matches no zh text and is not blank are not renumbered by either
                // loop.
                foreach (GHCLENT adh in listBDs)
                {
                    if (string.IsNullOrWhiteSpace(adh.zh))
                    {
                        Dictionary<string, string> attris = new Dictionary<string, string>();
                        attris.Add("DH", dh.ToString());
                        attris.Add("ZH", adh.zh);
                        BlockTools.UpdateAttributesInBlock(adh.objId, attris);
                        adh.dh = dh.ToString();
                        adh.writeTag();
                        dh++;
                    }
                }

                tr.Commit();
                // The reported count is listBDs.Count, which includes any integer block that
                // neither loop changed.
                Tools.WriteMessageWithReturn(ed, "按幢号重新编排" + listBDs.Count.ToString() + "个点号。");

             }
        }
        /// <summary>
        /// Writes each tagged entity's explain text beside its longest straight segment. The DBText
        /// is placed at the segment midpoint, moved one unit perpendicular to the segment, rotated
        /// along it, put on layer_dw_asistprint, and tagged as type_asistprint.
        /// </summary>
        [CommandMethod("WriteBZ", CommandFlags.Modal)]
        public void WriteBZ()
        {
             List<GHCLENT> lis = new List<GHCLENT>();

             Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
             if (doc == null)
             { return; }
             using (DocumentLock docLock = doc.LockDocument())
             {
                Database db = doc.Database;
                Transaction tr = db.TransactionManager.StartTransaction();
                // AddLayer is called before any text is assigned to layer_dw_asistprint.
                ObjectId layid = db.AddLayer(GHCLENT.layer_dw_asistprint);
                List<Entity> allents = db.GetEntsInModelSpace();
                if (allents != null)
                {
                    foreach (Entity ent in allents)
                    {
                        GHCLENT cent = new GHCLENT(ent.ObjectId);
                        cent.readTag();
                        // Only entities with both a type and a non-blank explain receive a text.
                        if (!cent.type.IsNullOrWhiteSpace() && !cent.explain.IsNullOrWhiteSpace())
                        {
                            cent.readEntity();
                            lis.Add(cent);
                        }
                    }
                }


                foreach (GHCLENT item in lis)
                {
                    // The zero-length line holds the longest segment found so far. A later segment
                    // replaces it only if strictly longer, so on a tie the first one is kept.
                    Line line = new Line(Point3d.Origin, Point3d.Origin);
                    if (item.classType == typeof(Polyline))
                    {
                        // Only segments i to i+1 over the listed vertices are tested, and segments
                        // that are not straight are skipped.
                        for (int i = 0; i < item.pExLine.NumberOfVertices - 1; i++)
                        {
                            if (item.pExLine.GetSegmentType(i) == SegmentType.Line && item.pExLine.GetLineSegmentAt(i).Length > line.Length)
                            {
                                line.StartPoint = item.pExLine.GetPoint3dAt(i);
                                line.EndPoint = item.pExLine.GetPoint3dAt(i + 1);
                            }
                        }
                    }
                    else if (item.classType == typeof(Line) && item.pExLine.NumberOfVertices > 1)
                    {
                        line.StartPoint = item.pExLine.GetPoint3dAt(0);
                        line.EndPoint = item.pExLine.GetPoint3dAt(1);
                    }

                    // A length of zero means no straight segment was found, for example when every
                    // segment is an arc, so no text is written.
                    if (line.Length != 0)//只改最长那条边
                    {

                        Vector3d stvec = new Vector3d(line.StartPoint.ToArray());
                        Vector3d evec = new Vector3d(line.EndPoint.ToArray());
                        Vector3d qvec = (evec - stvec);
                        // Flipping the direction so that X is not negative keeps the rotation
                        // within about ±90°, so the text does not come out upside down.
                        if (qvec.X < 0) { qvec = -qvec; }
                        // The negated angle from the segment to the X axis equals the segment
                        // direction. For (0,0)→(10,10), dang is −7π/4, which is the same as 45°.
                        double dang = -(qvec).GetAngleTo(new Vector3d(1, 0, 0), Vector3d.ZAxis);
                        // avec is a unit vector rotated 90° further than the segment direction.
                        // For the 45° example it is about (−0.707, 0.707), so a midpoint of (5,5)
                        // moves to about (4.29, 5.71).
                        Vector3d avec = (new Vector3d(1, 0, 0)).RotateBy(dang + 1.5707963, Vector3d.ZAxis);
                        double dx = (line.StartPoint.X + line.EndPoint.X) / 2;
                        double dy = (line.StartPoint.Y + line.EndPoint.Y) / 2;
                        Point3d locpt = new Point3d(dx, dy, 0);

                        ObjectId textid = TextStyleTools.AddTextStyle(db, "宋体", "宋体");

                        DBText text = new DBText();
                        text.TextStyleId = textid;
                        text.TextString = item.explain;
                        text.Layer = GHCLENT.layer_dw_asistprint;
                        text.Height = 2.4;
                        text.Justify = AttachmentPoint.BaseCenter;
                        text.Position = locpt + avec;
                        text.Rotation = dang;
                        // With BaseCenter justification the alignment point sets the placement, so
                        // it is given the same point as Position.
                        text.AlignmentPoint = text.Position;

                        // The text is added before tagging, because the tag needs the ObjectId
                        // assigned when it is stored.
                        Tools.AddToModelSpace(db, text);

                        GHCLENT ahz = new GHCLENT(text.ObjectId);
                        ahz.readTag();
                        // The type is set after readTag so that the text is marked type_asistprint
                        // when the tag is written back.
                        ahz.type = GHCLENT.type_asistprint;
                        ahz.writeTag();
                    }
                }

                tr.Commit();
             }
        }
    }
}
