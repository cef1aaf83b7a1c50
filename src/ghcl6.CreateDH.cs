/*
 * Generates point-number blocks named dh from planning coordinate annotations in the active
 * drawing. createDH pairs X and Y coordinate texts and collects block references holding both
 * coordinates. It turns each into a point and assigns it to the first control line or building
 * outline that contains it. Block points on a control line are numbered K1, K2 and so on through
 * createKZXCHDH; building points are snapped by createNearestCHDH to a nearby axis intersection,
 * outline intersection or vertex and numbered 1, 2, 3. addDHBlock runs first, so the dh block with
 * its DH and ZH attribute definitions exists before any reference is inserted.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using DotNetARX;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// Places one dh block for building zh at the best snap point near ghPt and returns its
        /// tagged wrapper. It returns null when inputs are missing or another point number already
        /// sits within 0.001 of the chosen point; the caller writes the returned object's tag.
        /// </summary>
        public GHCLENT createNearestCHDH(Editor ed, Database db, List<GHCLENT> listBDs, List<GHCLENT> listAxis, string zh, string dhtext, int textHeight, Point3d ghPt, List<GHCLENT> listDHs)
        {
            if (Tools.IsNullOrWhiteSpace(zh) || listBDs == null || listBDs.Count == 0 || listAxis == null)
            {
                return null;
            }
            // Candidates must be strictly closer than 0.3, and each later search runs only if an
            // earlier one found nothing, so priority beats distance. With ghPt at (100,100), an
            // axis intersection 0.2 away wins over a vertex 0.05 away. The colour records the
            // source: 3 axis intersection, 4 outline intersection, 2 vertex, 1 unsnapped.
            double minDis = 0.3;
            Point3d pt3d = new Point3d();
            bool found = false;
            int colorindex = 3;
            List<GHCLENT> axes = listAxis.FindAll((GHCLENT x) =>
            {
                return x.zh == zh;
            });
            // At least two axes of this building are needed for an intersection. Line3d is
            // unbounded, so crossings beyond the drawn segment ends also count, and pairs that do
            // not give exactly one point, such as parallel lines, are skipped.
            if (axes.Count > 1)
            {
                List<Line3d> lines = new List<Line3d>();
                foreach (GHCLENT axis in axes)
                {
                    Line3d line = new Line3d(axis.pExLine.StartPoint, axis.pExLine.EndPoint);
                    lines.Add(line);
                }
                for (int i = 0; i < lines.Count - 1; i++)
                {
                    for (int j = i + 1; j < lines.Count; j++)
                    {
                        Line3d lln = lines[i];
                        Line3d llnj = lines[j];
                        Point3d[] ptintersection = lln.IntersectWith(llnj);
                        if (ptintersection != null && ptintersection.Length == 1)
                        {
                            Point3d pt = ptintersection[0];
                            double dis = pt.DistanceTo(ghPt);
                            if (dis < minDis)
                            {
                                minDis = dis;
                                pt3d = pt;
                                found = true;
                                colorindex = 3;
                            }
                        }
                    }
                }
            }
            List<GHCLENT> buildings = listBDs.FindAll((GHCLENT x) =>
            {
                return x.zh == zh;
            });
            // Vertices and intersection points of every outline with this building number are
            // pooled, so the nearest across all of them is taken.
            List<Point3d> listPtpl = new List<Point3d>();
            List<Point3d> listPtpls = new List<Point3d>();
            foreach (GHCLENT building in buildings)
            {
                listPtpl.AddRange(building.listVertex);
                listPtpls.AddRange(building.listIntersectionPts);
            }
            if (!found)
            {
                foreach (Point3d pt in listPtpls)
                {
                    double dis = pt.DistanceTo(ghPt);
                    if (dis < minDis)
                    {
                        minDis = dis;
                        pt3d = pt;
                        found = true;
                        colorindex = 4;
                    }
                }
            }
            if (!found)
            {
                foreach (Point3d pt in listPtpl)
                {
                    double dis = pt.DistanceTo(ghPt);
                    if (dis < minDis)
                    {
                        minDis = dis;
                        pt3d = pt;
                        found = true;
                        colorindex = 2;
                    }
                }
            }
            // With nothing within 0.3, the block goes at ghPt itself in colour 1 and the
            // coordinates are echoed so the point can be checked by hand.
            if (!found)
            {
                found = true;
                pt3d = ghPt;
                colorindex = 1;
                ed.WriteMessageWithReturn(zh + ": 该幢未找到交点和顶点，使用原始坐标：" + dhtext + " " + pt3d.ToString());
            }
            // Existing point numbers, including any kept when the user declined regeneration, are
            // checked here so a second block is not stacked on the same spot; in that case nothing
            // is inserted.
            if (found && listDHs != null)
            {
                foreach (GHCLENT dhItem in listDHs)
                {
                    Point3d dw = dhItem.position;
                    if (dw.DistanceTo(pt3d) < 0.001)
                    {
                        return null;
                    }
                }
            }
            Dictionary<string, string> atts = new Dictionary<string, string>
            {
                { "DH", dhtext },
                { "ZH", zh }
            };
            db.AddLayer(GHCLENT.layer_dw_dh);
            // The block goes into the current space on the point-number layer with DH and ZH
            // attribute values; the colour set next shows through because addDHBlock gives its
            // point and attributes colour 0 (ByBlock).
            ObjectId objectIds = db.CurrentSpaceId.InsertBlockReference(GHCLENT.layer_dw_dh, "dh", pt3d, new Autodesk.AutoCAD.Geometry.Scale3d(1.0), 0.0, atts);
            BlockReference bref = objectIds.GetObject(OpenMode.ForWrite) as BlockReference;
            if (!bref.IsWriteEnabled) bref.UpgradeOpen();
            bref.ColorIndex = colorindex;
            bref.DowngradeOpen();
            GHCLENT dhEnt = new GHCLENT(objectIds);
            dhEnt.setType(GHCLENT.type_dwdh);
            dhEnt.zh = zh;
            dhEnt.dh = dhtext;
            dhEnt.position = pt3d;
            // yy stores the X and xx the Y of ghPt to three decimals, matching createDH, which
            // builds points as (yy, xx); they record the input point, not the snapped one.
            dhEnt.yy = ghPt.X.ToString("f3");
            dhEnt.xx = ghPt.Y.ToString("f3");
            return dhEnt;
        }
        [CommandMethod("CreateDH", CommandFlags.UsePickSet)]
        public void createDH()
        {
            // Building numbers must exist and be unique by text, since points are assigned to
            // buildings through that text; a HashSet smaller than the list means two entries share
            // a name.
            ensureZHInited();
            if (ZHTreeView.zhs.Count == 0)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("请先提取幢号！");
                return;
            }
            HashSet<string> zhNames = new HashSet<string>();
            foreach (GHCLENT zhItem in ZHTreeView.zhs)
            {
                zhNames.Add(zhItem.text);
            }
            if (zhNames.Count < ZHTreeView.zhs.Count)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("幢名文字列表中存在重复的幢名，请先确保幢名无重复");
                return;
            }
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            // Building outlines are generated on demand when none have been loaded yet.
            if (ZHTreeView.bds.Count == 0)
            {
                createBuilding();
            }
            List<GHCLENT> existingDHs = GetDHs();
            List<GHCLENT> axisNoPrint = GetAxisNoPrint();
            // If point numbers exist the user may regenerate. On confirmation they are erased in
            // reverse order and removed from existingDHs, so they no longer block new placements.
            // Declining keeps them, and new blocks are then skipped wherever one already stands.
            if (existingDHs.Count > 0)
            {
                FormYesNo formYesNo = new FormYesNo();
                formYesNo.labelInfo.Text = "点号已存在，是否重新生成？";
                Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(formYesNo);
                if (formYesNo.ok)
                {
                    using (doc.LockDocument())
                    {
                        Database database = doc.Database;
                        Editor editor = doc.Editor;
                        Transaction transaction = database.TransactionManager.StartTransaction();
                        try
                        {
                            for (int i = existingDHs.Count - 1; i >= 0; i--)
                            {
                                BlockReference blockReference = existingDHs[i].objId.GetObject(OpenMode.ForWrite) as BlockReference;
                                if (blockReference != null)
                                {
                                    blockReference.Erase();
                                    existingDHs.RemoveAt(i);
                                }
                            }
                        }
                        catch (Autodesk.AutoCAD.Runtime.Exception ex)
                        {
                            editor.WriteMessageWithReturn(ex.ToString());
                        }
                        transaction.Commit();
                    }
                }
            }
            // The dh block definition takes its text height from the first building number in the
            // tree.
            addDHBlock(ZHTreeView.zhs[0].textHeight);
            // Single-building outlines are searched before axis outlines when finding a point's
            // owner; all outlines, sorted by area in ascending order, are passed to
            // createNearestCHDH for snapping.
            List<GHCLENT> listbs = ZHTreeView.bds.FindAll((GHCLENT bd) => bd.isBuildingSingle());
            List<GHCLENT> listbcs = ZHTreeView.bds.FindAll((GHCLENT bd) => bd.isBuildingAxis());
            List<GHCLENT> sortedBDs = ZHTreeView.bds;
            sortedBDs.Sort((GHCLENT x, GHCLENT y) => x.area.CompareTo(y.area));
            List<GHCLENT> kzxs = KZXDataGridView.kzxs;
            using (DocumentLock documentLock = doc.LockDocument())
            {
                Database database = doc.Database;
                Editor editor = doc.Editor;
                Transaction transaction = database.TransactionManager.StartTransaction();
                try
                {
                    // dhIndex numbers building points from 1 and kzxIndex numbers control-line
                    // points from 1; createdCount also starts at 1, which the final count
                    // compensates for.
                    int dhIndex = 1;
                    int createdCount = 1;
                    int kzxIndex = 1;
                    List<GHCLENT> xTexts = new List<GHCLENT>();
                    List<GHCLENT> yTexts = new List<GHCLENT>();
                    List<DBText> texts = database.GetEntsInModelSpace<DBText>();
                    if (texts != null)
                    {
                        // A text with an X value goes to xTexts even when it also holds Y; only
                        // texts with Y alone go to yTexts.
                        foreach (DBText text in texts)
                        {
                            GHCLENT textEnt = new GHCLENT(text.ObjectId);
                            textEnt.readXY(text);
                            if (textEnt.hasX)
                            {
                                textEnt.readEntity();
                                xTexts.Add(textEnt);
                            }
                            else if (textEnt.hasY)
                            {
                                textEnt.readEntity();
                                yTexts.Add(textEnt);
                            }
                        }
                    }
                    List<GHCLENT> blockPoints = new List<GHCLENT>();
                    // Every block reference in model space is examined, and only those from which
                    // readXY reads both X and Y become points.
                    IEnumerable<BlockReference> blockRefs = database.GetEntsInModelSpace<BlockReference>().Where((BlockReference b) => true);
                    if (blockPoints != null)
                    {
                        foreach (BlockReference blockRef in blockRefs)
                        {
                            GHCLENT blockEnt = new GHCLENT(blockRef.ObjectId);
                            blockEnt.readXY(blockRef);
                            if (blockEnt.hasX && blockEnt.hasY)
                            {
                                blockEnt.readEntity();
                                blockPoints.Add(blockEnt);
                            }
                        }
                    }
                    int progress = 0;
                    // The meter has one step per X text plus one per block point.
                    Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter("生成点号", 0, blockPoints.Count + xTexts.Count);
                    foreach (GHCLENT xText in xTexts)
                    {
                        Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(progress++);
                        GHCLENT yText = null;
                        // A text holding both values pairs with itself; otherwise the nearest Y
                        // text strictly within five text heights is used. With height 2 the radius
                        // is 10, so of candidates at 7 and 9 the one at 7 wins. An X text with
                        // none in range is skipped and not tagged.
                        if (xText.hasY)
                        {
                            yText = xText;
                        }
                        else
                        {
                            double minDistance = xText.textHeight * 5.0;
                            foreach (GHCLENT candidate in yTexts)
                            {
                                double distance = xText.position.DistanceTo(candidate.position);
                                if (minDistance > distance)
                                {
                                    minDistance = distance;
                                    yText = candidate;
                                }
                            }
                        }
                        if (yText == null)
                        {
                            continue;
                        }
                        // The point takes its X coordinate from yy and its Y from xx.
                        Point3d pt3d = new Point3d(Convert.ToDouble(yText.yy), Convert.ToDouble(xText.xx), 0.0);
                        GHCLENT owner = null;
                        // Ownership goes to the first control line by pointOnKZX, then
                        // single-building outlines, then axis outlines, each with tolerance 0.01
                        // for text points. A text point on a control line is only tagged; no dh
                        // block is created for it.
                        foreach (GHCLENT kzx in kzxs)
                        {
                            if (kzx.pointOnKZX(pt3d))
                            {
                                owner = kzx;
                                break;
                            }
                        }
                        if (owner == null)
                        {
                            foreach (GHCLENT building in listbs)
                            {
                                if (building.pointOnBuilding(pt3d, 0.01))
                                {
                                    owner = building;
                                    break;
                                }
                            }
                            if (owner == null)
                            {
                                foreach (GHCLENT building in listbcs)
                                {
                                    if (building.pointOnBuilding(pt3d, 0.01))
                                    {
                                        owner = building;
                                        break;
                                    }
                                }
                            }
                            if (owner != null)
                            {
                                // The label is the current dhIndex and the attribute height passed
                                // is 18.
                                GHCLENT dhEnt = createNearestCHDH(editor, database, sortedBDs, axisNoPrint, owner.zh, dhIndex.ToString(), 18, pt3d, existingDHs);
                                if (dhEnt != null)
                                {
                                    createdCount++;
                                    dhEnt.writeTag();
                                }
                            }
                        }
                        // dhIndex advances for every owned point, including text points on a
                        // control line and points where createNearestCHDH returned null, so labels
                        // are not always consecutive. The X text, and a separate Y text if one was
                        // used, are retagged as planning point numbers of the owner's building.
                        if (owner != null)
                        {
                            dhIndex++;
                            xText.zh = owner.zh;
                            xText.setType(GHCLENT.type_ghdh);
                            xText.writeTag();
                            if (!xText.hasY)
                            {
                                yText.zh = owner.zh;
                                yText.setType(GHCLENT.type_ghdh);
                                yText.writeTag();
                            }
                        }
                    }
                    foreach (GHCLENT blockPoint in blockPoints)
                    {
                        Autodesk.AutoCAD.Internal.Utils.SetApplicationStatusBarProgressMeter(progress++);
                        GHCLENT owner = null;
                        // Block points use the same (yy, xx) order. On a control line they get a K
                        // label through createKZXCHDH, and kzxIndex advances only when that
                        // returned a block.
                        Point3d blockPt = new Point3d(Convert.ToDouble(blockPoint.yy), Convert.ToDouble(blockPoint.xx), 0.0);
                        foreach (GHCLENT kzx in kzxs)
                        {
                            if (kzx.pointOnKZX(blockPt))
                            {
                                owner = kzx;
                                break;
                            }
                        }
                        if (owner != null)
                        {
                            GHCLENT kzxDH = owner.createKZXCHDH(database, "K" + kzxIndex, 18, blockPt, existingDHs);
                            if (kzxDH != null)
                            {
                                kzxIndex++;
                                kzxDH.writeTag();
                            }
                        }
                        else
                        {
                            // Building outlines are tested with tolerance 0.55 here, looser than
                            // the 0.01 used for text points.
                            foreach (GHCLENT building in listbs)
                            {
                                if (building.pointOnBuilding(blockPt, 0.55))
                                {
                                    owner = building;
                                    break;
                                }
                            }
                            if (owner == null)
                            {
                                foreach (GHCLENT building in listbcs)
                                {
                                    if (building.pointOnBuilding(blockPt, 0.55))
                                    {
                                        owner = building;
                                        break;
                                    }
                                }
                            }
                            if (owner != null)
                            {
                                GHCLENT dhEnt = createNearestCHDH(editor, database, sortedBDs, axisNoPrint, owner.zh, dhIndex.ToString(), 18, blockPt, existingDHs);
                                if (dhEnt != null)
                                {
                                    createdCount++;
                                    dhEnt.writeTag();
                                }
                            }
                        }
                        if (owner != null)
                        {
                            dhIndex++;
                            blockPoint.zh = owner.zh;
                            blockPoint.setType(GHCLENT.type_ghdh);
                            blockPoint.writeTag();
                        }
                    }
                    int pointCount = blockPoints.Count + xTexts.Count;
                    // Both counters start at 1, hence the minus 2: three building blocks leave
                    // createdCount at 4 and two K blocks leave kzxIndex at 3, giving 4 + 3 - 2 =
                    // 5.
                    int dhCount = createdCount + kzxIndex - 2;
                    editor.WriteMessageWithReturn("\n总图共找到" + pointCount + "个规划定位点，程序自动生成" + dhCount + "个点号。");
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex2)
                {
                    editor.WriteMessageWithReturn("\n" + ex2.ToString());
                }
                // The status bar is restored and the transaction committed even after a reported
                // AutoCAD error, keeping whatever was created before it; showZH then refreshes the
                // building view.
                Autodesk.AutoCAD.Internal.Utils.RestoreApplicationStatusBar();
                transaction.Commit();
                showZH();
            }
        }
        private static void addDHBlock(double textHeight = 18.0)
        {
            // Only negative heights fall back to 18; zero passes through unchanged.
            if (textHeight < 0.0)
            {
                textHeight = 18.0;
            }
            Document mdiActiveDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (mdiActiveDocument.LockDocument())
            {
                Database database = mdiActiveDocument.Database;
                Editor editor = mdiActiveDocument.Editor;
                Transaction transaction = database.TransactionManager.StartTransaction();
                try
                {
                    // Both attribute definitions below use this text style, which is built on the
                    // STXIHEI.TTF font file.
                    ObjectId styleid = TextStyleTools.AddTextStyle(database, "华文细黑", "STXIHEI.TTF");
                    database.BlockTableId.GetObject(OpenMode.ForRead);
                    // The block content is a single point at the origin on layer 0 with colour 0
                    // (ByBlock), so each reference shows the colour createNearestCHDH sets on it.
                    DBPoint dbPoint = new DBPoint();
                    dbPoint.Layer = "0";
                    dbPoint.ColorIndex = 0;
                    dbPoint.Position = new Point3d(0.0, 0.0, 0.0);
                    List<Entity> entities = new List<Entity>();
                    entities.Add(dbPoint);
                    ObjectId blockId = database.AddBlockTableRecord("dh", entities);
                    BlockTableRecord blockTableRecord = blockId.GetObject(OpenMode.ForWrite) as BlockTableRecord;
                    // Attribute tags already in the dh block are collected, and DH and ZH are
                    // appended only if missing, so running this again does not add a second copy
                    // of either.
                    List<string> tags = new List<string>();
                    foreach (ObjectId entId in blockTableRecord)
                    {
                        AttributeDefinition attDef = entId.GetObject(OpenMode.ForRead) as AttributeDefinition;
                        if (attDef != null)
                        {
                            tags.Add(attDef.Tag.ToString());
                        }
                    }
                    if (!tags.Exists((string b) => b == "DH"))
                    {
                        // DH is the visible label, placed just above and to the right of the
                        // point; ZH sits below it, is invisible and defaults to 无 until a
                        // reference supplies the building number.
                        AttributeDefinition dhAttDef = new AttributeDefinition(new Point3d(0.2, 0.2, 0.0), null, "DH", "输入点号", ObjectId.Null);
                        dhAttDef.Layer = "0";
                        dhAttDef.ColorIndex = 0;
                        dhAttDef.TextStyleId = styleid;
                        dhAttDef.Invisible = false;
                        dhAttDef.Height = textHeight;
                        blockTableRecord.AppendEntity(dhAttDef);
                        transaction.AddNewlyCreatedDBObject(dhAttDef, true);
                    }
                    if (!tags.Exists((string b) => b == "ZH"))
                    {
                        AttributeDefinition zhAttDef = new AttributeDefinition(new Point3d(0.0, -1.8, 0.0), null, "ZH", "幢号", ObjectId.Null);
                        zhAttDef.Layer = "0";
                        zhAttDef.ColorIndex = 0;
                        zhAttDef.TextStyleId = styleid;
                        zhAttDef.Invisible = true;
                        zhAttDef.Height = textHeight;
                        zhAttDef.TextString = "无";
                        blockTableRecord.AppendEntity(zhAttDef);
                        transaction.AddNewlyCreatedDBObject(zhAttDef, true);
                    }
                    // The point-number layer is also ensured here, so it exists before any
                    // reference is inserted on it.
                    database.AddLayer(GHCLENT.layer_dw_dh);
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    editor.WriteMessageWithReturn(ex.ToString());
                }
                transaction.Commit();
            }
        }
    }
}
