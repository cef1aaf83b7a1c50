/*
 * Moves a selected group of entities so that its tagged locate lines land on matching building
 * axis lines in model space. It also converts point tables to and from "dh" block references.
 * Locate rotates and shifts the selection once against the first matched axis, then slides it
 * along that axis for each further locate line. DrawPoint inserts one "dh" block per valid
 * DataTable row and fills its attributes and tag. Getdhcoord reads those blocks back into the same
 * four columns, with X and Y swapped back. The static fields hold palette and grid state shared
 * across the whole class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using DotNetARX;

namespace garsarex
{
    public partial class ghcl6
    {
        /// <summary>
        /// Static, so one palette set is shared by the whole class; it starts as null.
        /// </summary>
        internal static Autodesk.AutoCAD.Windows.PaletteSet ps = null;
        private static ZHTreeView gridZH = null;
        private static KZXDataGridView gridKZX = null;
        private static GHCLENTAttrPane paneAttr = null;
        /// <summary>
        /// Expression-bodied alias that reads gridZH on every access, so it returns whatever gridZH
        /// holds at that moment, including null.
        /// </summary>
        private static ZHTreeView gridDH => gridZH;
        private static List<GARSAREXAxis> listGARSAREXAxis = new List<GARSAREXAxis>();
        private static bool bZHInited = false;
        private static bool bDefMenuAdded = false;
        /// <summary>
        /// Name of the palette activated last; ps_activedpalettename writes it, and it stays empty
        /// until that handler first runs.
        /// </summary>
        private static string activedpalettename = "";

        /// <summary>
        /// UsePickSet lets a selection made before the command be used; Modal keeps the command
        /// from running transparently inside another one.
        /// </summary>
        [CommandMethod("Locate", CommandFlags.UsePickSet | CommandFlags.Redraw | CommandFlags.Modal)]
        public static void Locate()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // The document lock and one transaction wrap the whole command, and the closing Commit
            // keeps every transform made below, even after an error message.
            using (doc.LockDocument())
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // A pre-selected set is taken first; the user is prompted only when there is none.
                PromptSelectionResult prSelRes = ed.SelectImplied();
                if (prSelRes.Status != PromptStatus.OK)
                {
                    prSelRes = ed.GetSelection();
                }
                if (prSelRes.Status == PromptStatus.OK && prSelRes.Value.Count > 0)
                {
                    // Entities are opened for read in the command's transaction; each one is
                    // upgraded to write only for the moment of its transform.
                    var ents = (from b in prSelRes.Value.GetObjectIds()
                                let en = b.GetObject(OpenMode.ForRead) as Entity
                                select en).ToList();
                    // Exact type test, so classes derived from Line are not counted.
                    var lines = (from b in ents
                                 where b.GetType() == typeof(Line)
                                 select b as Line).ToList();
                    // Needs at least two entities with at least one Line among them; otherwise
                    // nothing moves and the transaction is just committed.
                    if (ents.Count > 1 && lines.Count > 0)
                    {
                        Line targetLine = null;
                        List<Line> linesAX = new List<Line>();
                        // Keeps only lines whose tag makes isOriginLocateLine true and whose axis
                        // value is non-blank; these are the lines to be aligned.
                        foreach (Line ln in lines)
                        {
                            GHCLENT ghclent = new GHCLENT(ln.ObjectId);
                            ghclent.readTag();
                            if (ghclent.isOriginLocateLine())
                            {
                                if (!Tools.IsNullOrWhiteSpace(ghclent.axis))
                                {
                                    linesAX.Add(ln);
                                }
                            }
                        }
                        int cnt = 0;  // 记录是第几根线。
                        if (linesAX.Count > 0)
                        {
                            // sourceLine is filled on the first pass and reused as the reference
                            // axis by every later pass.
                            Line sourceLine = new Line();
                            foreach (Line ln in linesAX)
                            {
                                cnt++;  // 第几根轴线
                                // targetLine is the same object held in ents, so from the second
                                // pass on its geometry already reflects the earlier transforms.
                                targetLine = ln;
                                if (targetLine != null)
                                {
                                    GHCLENT ghclent_target = new GHCLENT(targetLine.ObjectId);
                                    ghclent_target.readTag();
                                    // All model-space lines are scanned again for each locate
                                    // line.
                                    var lines_all = (from b in LinqToCAD.GetEntsInModelSpace<Line>(db)
                                                     select b).ToList();
                                    if (lines_all.Count > 0)
                                    {
                                        Line ln_source = null;
                                        // Keeps the last building-axis line with the same axis
                                        // value, unless one also shares zh, which ends the search
                                        // at once. Example: axis lines A with zh 1 and A with zh
                                        // 2, and a target tagged zh 2, choose the zh 2 line.
                                        foreach (Line l in lines_all)
                                        {
                                            GHCLENT gl = new GHCLENT(l.ObjectId);
                                            gl.readTag();
                                            if (gl.isBuildingAxis() && gl.axis == ghclent_target.axis)
                                            {
                                                ln_source = l;
                                                if (ghclent_target.zh == gl.zh)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        // The first locate line fixes both rotation and position;
                                        // later ones only translate.
                                        if (cnt == 1)
                                        {
                                            if (ln_source != null)
                                            {
                                                sourceLine = ln_source;
                                                // Midpoints are averaged per coordinate with Z
                                                // forced to 0, so the move stays in the plane.
                                                Point3d midpt_target = new Point3d((targetLine.StartPoint.X / 2 + targetLine.EndPoint.X / 2), (targetLine.StartPoint.Y / 2 + targetLine.EndPoint.Y / 2), 0);
                                                double Axis_target = targetLine.Angle;
                                                Point3d midpt_source = new Point3d((ln_source.StartPoint.X / 2 + ln_source.EndPoint.X / 2), (ln_source.StartPoint.Y / 2 + ln_source.EndPoint.Y / 2), 0);
                                                double Axis_source = ln_source.Angle;
                                                // Line angles lie in [0, 2π), so diff starts in
                                                // (-2π, 2π). The three steps fold it into (-π/2,
                                                // π/2], turning the selection by at most a quarter
                                                // turn whatever direction each line was drawn in.
                                                // Example: source 1.0 and target 2.0 give -1.0, then
                                                // 5.283, then 2.142, then -1.0.
                                                double diff = Axis_source - Axis_target;
                                                if (diff < 0)
                                                {
                                                    diff = diff + 2 * Math.PI;
                                                }
                                                if (diff > Math.PI)
                                                {
                                                    diff = diff - Math.PI;
                                                }
                                                if (diff > Math.PI / 2)
                                                {
                                                    diff = diff - Math.PI;
                                                }
                                                // Taken before any transform. Rotating about
                                                // midpt_target leaves that point fixed, so this
                                                // vector then carries it onto midpt_source, and the
                                                // target line ends up lying on the source line.
                                                Vector3d moveVec = midpt_target.GetVectorTo(midpt_source);
                                                Matrix3d ucsTop = ed.CurrentUserCoordinateSystem; //当前用户坐标系
                                                CoordinateSystem3d ucsTop_CS3d = ucsTop.CoordinateSystem3d;
                                                foreach (Entity ent in ents)
                                                {
                                                    ent.UpgradeOpen();
                                                    // Rotates about the current UCS Z axis through
                                                    // midpt_target.
                                                    ent.TransformBy(Autodesk.AutoCAD.Geometry.Matrix3d.Rotation(diff, ucsTop_CS3d.Zaxis, midpt_target));
                                                    ent.TransformBy(Autodesk.AutoCAD.Geometry.Matrix3d.Displacement(moveVec));
                                                    ent.DowngradeOpen();
                                                }
                                            }
                                            else
                                            {
                                                // With no matching axis for the first locate line,
                                                // nothing is moved and the loop stops.
                                                ed.WriteMessage("\n【错误】：请先准备好定位<目标> 参照线并赋轴线号属性。\n");
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (ln_source != null)
                                            {
                                                // Convert2d(new Plane()) projects onto the WCS XY
                                                // plane. Line2d is unbounded, so crossings are found
                                                // even beyond the drawn ends.
                                                Point2d startpt_source = ln_source.StartPoint.Convert2d(new Plane());
                                                Point2d endpt_source = ln_source.EndPoint.Convert2d(new Plane());
                                                Autodesk.AutoCAD.Geometry.Line2d line_sourece = new Autodesk.AutoCAD.Geometry.Line2d(startpt_source, endpt_source);
                                                Point2d startpt_target = targetLine.StartPoint.Convert2d(new Plane());
                                                Point2d endpt_target = targetLine.EndPoint.Convert2d(new Plane());
                                                Autodesk.AutoCAD.Geometry.Line2d line_target = new Autodesk.AutoCAD.Geometry.Line2d(startpt_target, endpt_target);
                                                Point2d startpt_sourceLine = sourceLine.StartPoint.Convert2d(new Plane());
                                                Point2d endpt_sourceLine = sourceLine.EndPoint.Convert2d(new Plane());
                                                Autodesk.AutoCAD.Geometry.Line2d sourecLine_line = new Autodesk.AutoCAD.Geometry.Line2d(startpt_sourceLine, endpt_sourceLine);
                                                // Both points lie on sourceLine, so the shift runs
                                                // along the first axis and keeps the first
                                                // alignment. Example: if sourceLine meets this axis
                                                // at (10,0) and the current locate line at (7,0),
                                                // the selection moves by (3,0).
                                                Point2d[] ptIntersec = sourecLine_line.IntersectWith(line_sourece);
                                                Point2d[] ptIntersec2 = sourecLine_line.IntersectWith(line_target);
                                                // IntersectWith gives null for parallel lines; that
                                                // locate line is then skipped and the next one is
                                                // tried.
                                                if (ptIntersec == null || ptIntersec2 == null) continue;
                                                Point3d pt1 = new Point3d(ptIntersec[0].X, ptIntersec[0].Y, 0);
                                                Point3d pt2 = new Point3d(ptIntersec2[0].X, ptIntersec2[0].Y, 0);
                                                Vector3d diff = pt2.GetVectorTo(pt1);
                                                // Shifts of 0.001 or less are ignored.
                                                if (diff.Length > 0.001)
                                                {
                                                    foreach (Entity ent in ents)
                                                    {
                                                        ent.UpgradeOpen();
                                                        ent.TransformBy(Matrix3d.Displacement(diff));
                                                        ent.DowngradeOpen();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when the selection holds no locate line with an axis value.
                            ed.WriteMessage("\n【错误】：请先准备好定位<源>参照线并赋轴线号属性。\n");
                        }
                    }
                }
                tr.Commit();
            }
        }
        #region 添加坐标点
        [CommandMethod("ttt", CommandFlags.Redraw)]
        public void ttt()
        {
            // Only runs findAxisBubbles, in the command's context.
            findAxisBubbles();
        }

        [CommandMethod("DrawPoint", CommandFlags.Redraw)]
        public void LoadDrawPoint()
        {
            // The form is shown modally, so the command waits until it closes.
            FormCoord fc = new FormCoord();
            Application.ShowModalDialog(fc);
        }

        /// <summary>
        /// Property holder that pairs a zh value, an insertion point and a rotation with a match
        /// count and two summed values.
        /// </summary>
        public class MatchResult
        {
            public int matchCnt { get; set; }
            public double sumEpsL { get; set; }
            public double sumEpsA { get; set; }
            public string zh { get; set; }
            public Point3d insertPt { get; set; }
            public double rotation { get; set; }
        }

        public static void DrawPoint(DataTable dt)
        {
            // A null or empty table does nothing, not even block or layer setup.
            if( dt == null || dt.Rows.Count == 0 )
            {
                return;
            }
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                // Get the database and start the transaction
                Database db = doc.Database;
                Editor ed = doc.Editor;
                // The transaction is committed after the try/catch, so blocks inserted before an
                // AutoCAD exception stay in the drawing.
                Transaction tr = db.TransactionManager.StartTransaction();
                try
                {
                    // Block text height comes from the first zhs entry when there is one, else 2;
                    // addDHBlock receives it before any insertion.
                    double th = 2;
                    if( ZHTreeView.zhs != null && ZHTreeView.zhs.Count > 0 )
                    {
                        th = ZHTreeView.zhs[0].textHeight;
                    }
                    addDHBlock(th);
                    // The layer gets color index 3 before any block is placed on it.
                    LayerTools.AddLayer(db, GHCLENT.layer_dw_dh);
                    LayerTools.SetLayerColor(db, GHCLENT.layer_dw_dh, 3);
                    int cnt = 0;
                    foreach ( DataRow dr in dt.Rows )
                    {
                        if( dr == null )
                        {
                            continue;
                        }
                        string dh = dr["点号"].ToString();
                        // A failed parse leaves 0, which the X/Y below 1 test then rejects.
                        double.TryParse(dr["X"].ToString(), out double xx);
                        double.TryParse(dr["Y"].ToString(), out double yy);
                        // The color index falls back to 62 when the 色号 cell is not an integer.
                        if( !int.TryParse(dr["色号"].ToString(), out int color) )
                        {
                            color = 62;
                        }
                        // Rows with a blank point name or with an X or Y below 1 are skipped and
                        // not counted.
                        if( Tools.IsNullOrWhiteSpace(dh) || xx < 1 || yy < 1 )
                        {
                            continue;
                        }
                        // Column X becomes the drawing Y, and column Y the drawing X. Example:
                        // X=3050123.4 and Y=500200.1 place the block at (500200.1, 3050123.4, 0).
                        Point3d pt = new Point3d(yy, xx, 0);
                        // zh comes from tagged entities within 0.1 of the point; it is empty when
                        // none carries one.
                        string zh = GetZHAtPoint(pt, 0.1);
                        Dictionary<String, String> attr = new Dictionary<string, string>();
                        attr.Add("DH", dh);
                        attr.Add("ZH", zh);
                        // Inserted into the current space, unscaled and unrotated, with DH and ZH
                        // attribute values.
                        ObjectId oid_dwdh = db.CurrentSpaceId.InsertBlockReference(GHCLENT.layer_dw_dh, "dh", pt, new Scale3d(1), 0, attr);
                        BlockReference br = (BlockReference)oid_dwdh.GetObject(OpenMode.ForWrite);
                        if (!br.IsWriteEnabled) br.UpgradeOpen();
                        // An explicit ColorIndex overrides the layer color for this one block.
                        br.ColorIndex = color;
                        br.DowngradeOpen();
                        GHCLENT ghcl_dwdh = new GHCLENT(oid_dwdh);
                        ghcl_dwdh.objId = oid_dwdh;
                        ghcl_dwdh.dh = dh;
                        ghcl_dwdh.zh = zh;
                        ghcl_dwdh.type = GHCLENT.type_dwdh;
                        // The tag keeps the raw X and Y text, not the parsed numbers.
                        ghcl_dwdh.xx = dr["X"].ToString();
                        ghcl_dwdh.yy = dr["Y"].ToString();
                        ghcl_dwdh.writeTag();
                        cnt++;
                    }
                    // Reports the total number of rows against the blocks actually inserted.
                    ed.WriteMessage("\n共" + dt.Rows.Count.ToString() + "条记录；成功展点" + cnt.ToString() + "个。");
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    // Only AutoCAD runtime exceptions are caught and printed here.
                    Tools.WriteMessageWithReturn(ed, "\n" + ex.ToString());
                }
                tr.Commit();
            }
        }
        /// <summary>
        /// 获取所有的展点
        /// </summary>
        public static void Getdhcoord(DataTable dt)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                // Get the database and start the transaction
                Database db = doc.Database;
                Editor ed = doc.Editor;
                Transaction tr = db.TransactionManager.StartTransaction();
                try
                {
                    // Only model-space references whose block name is "dh" are read.
                    List<BlockReference> blkrefs = (from b in LinqToCAD.GetEntsInModelSpace<BlockReference>(db) where b.Name == "dh" select b).ToList();
                    foreach (BlockReference blk in blkrefs)
                    {
                        string dh = "";
                        // The first attribute whose tag is DH in any letter case gives the point
                        // name; the name stays empty if none matches.
                        foreach (ObjectId id in blk.AttributeCollection)
                        {
                            AttributeReference attr = id.GetObject(OpenMode.ForRead) as AttributeReference;
                            if (attr.Tag.ToUpper() == "DH" )
                            {
                                dh = attr.TextString;
                                break;
                            }
                        }
                        Point3d pt = blk.Position;
                        DataRow dr = dt.NewRow();
                        dr["点号"] = dh;
                        // Reverses DrawPoint: drawing Y goes to column X and drawing X to column
                        // Y, each with three decimals, so a table round-trips.
                        dr["X"] = pt.Y.ToString("f3") ;
                        dr["Y"] = pt.X.ToString("f3");
                        dr["色号"] = blk.ColorIndex;
                        // dt must already have the 点号, X, Y and 色号 columns. A missing column makes
                        // the DataRow indexer throw an ArgumentException, which the catch below
                        // does not handle.
                        dt.Rows.Add(dr);
                    }
                    ed.WriteMessage("\n共取" + blkrefs.Count.ToString() + "个点坐标。");
                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    Tools.WriteMessageWithReturn(ed, "\n" + ex.ToString());
                }
                tr.Commit();
            }
        }
        #endregion

        public void ps_activedpalettename(object sender, Autodesk.AutoCAD.Windows.PaletteActivatedEventArgs e)
        {
            // Event handler that stores the name of the palette just activated in the shared
            // static field.
            activedpalettename = e.Activated.Name;
        }
    }
}
