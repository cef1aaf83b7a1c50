/*
 * Holds the shared static state for the ghcl3 tools and copies aligned dimensions between the
 * drawing and database tables. GetZTDimensions reads building-name text and the dimensions tagged
 * with that name, gives each dimension a compass side relative to the text, and inserts rows into
 * ZTDimensions. GetCHDim saves every aligned dimension on the "尺寸标注" layer into CHDim. CompareDim
 * then matches each ZTDimensions row with a comparison query and writes the survey size and the
 * difference back.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;

using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;

using DotNetARX;

namespace garsarex
{
    public partial class ghcl3
    {
        /// <summary>
        /// Groups the layer, color and text style that getZH filters building-number text by, plus
        /// a text height.
        /// </summary>
        public struct zhuanghaostyle
        {
            public string layername;
            public int color;
            public string textstylename;
            public double hight;
        }

        public static zhuanghaostyle zh = new zhuanghaostyle();

        public static List<ObjectId> OPENLAYERS = new List<ObjectId>();
        public static List<ObjectId> OFFLAYERS = new List<ObjectId>();

        /// <summary>
        /// Cache of wall block names for IsWall; it is static, so it lasts for the session and is
        /// filled only while empty.
        /// </summary>
        private static List<String> wallbtrnames = new List<string>();

        /// <summary>
        /// The constructor sets only the three read-only properties; the fields dh, x and Y keep
        /// their default values.
        /// </summary>
        private struct dhxy
        {
            public string dh;
            public double x;
            public double Y;

            public string DinWeiDH { get; }
            public double DWX { get; }
            public double DWY { get; }

            public dhxy(string dinWeiDH, double dWX, double dWY)
            {
                // Resetting the whole struct first assigns every field, which lets the constructor
                // set auto-properties without a definite-assignment error.
                this = default(dhxy);
                DinWeiDH = dinWeiDH;
                DWX = dWX;
                DWY = dWY;
            }
        }

        private static double defaulttexthight = 0;



        //将用于获取总图尺寸的相关标注保存到ZTDimensions表里面
        [CommandMethod("GetSZ")]
        public static void GetZTDimensions()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            tempDataSetTableAdapters.ZTDimensionsTableAdapter adapter = new tempDataSetTableAdapters.ZTDimensionsTableAdapter();
            tempDataSet.ZTDimensionsDataTable ztdimall = new tempDataSet.ZTDimensionsDataTable();
            // Fill loads the existing rows as unchanged, so the later Update inserts only the rows
            // added in this run; earlier rows are not checked, so rerunning adds the same
            // dimensions again.
            adapter.Fill(ztdimall);


            // One timestamp is taken for the whole run, so every row inserted together shares it.
            DateTime dateTime = DateTime.Now;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Building names are model-space texts whose "ghcl" data, read by ReadXdata,
                // equals "幢名文字".
                List<DBText> lstzh = db.GetEntsInModelSpace<DBText>()
                    .Where((DBText b) => ReadXdata(b, "ghcl", "是") == "幢名文字").ToList();

                foreach (DBText item in lstzh)
                {
                    var strzh = item.TextString;
                    List<Entity> lstdim = db.GetEntsInModelSpace()

                    .Where((Entity c) =>
                    {
                        // A dimension belongs to a building when its "ghcl" group value equals
                        // that building text exactly.
                        return c.GetType() == typeof(AlignedDimension) && ReadXdata(c, "ghcl", "编组") == strzh;

                    }).ToList();

                    foreach (AlignedDimension dim in lstdim)
                    {
                        // The angle of the vector from the first to the second extension point
                        // sets the measuring direction; e.g. points (150,120) and (150,140) give
                        // 90°, a vertical measurement.
                        var v = dim.XLine2Point.Convert2d(new Plane()) - dim.XLine1Point.Convert2d(new Plane());
                        var angle = v.Angle;

                        var ztnew = ztdimall.NewRow() as tempDataSet.ZTDimensionsRow;
                        //判断测量方向
                        if ((angle > 45 * 3.14159265 / 180 && angle < 135 * 3.14159265 / 180) ||
                    (angle > 225 * 3.14159265 / 180 && angle < 315 * 3.14159265 / 180))
                        {
                            //竖直测量
                            var ty1 = item.Position.Y;
                            var y1 = dim.XLine1Point.Y;
                            var y2 = dim.XLine2Point.Y;
                            // Comparing the sum of the two Y values with twice the text Y tests
                            // the midpoint against the label: for the example, 260 > 200 gives 北;
                            // equal counts as 南.
                            if (y1 + y2 > ty1 * 2)
                            {
                                //在图纸上方
                                ztnew.四至方向 = "北";
                            }
                            else
                            {
                                //在图纸下方
                                ztnew.四至方向 = "南";
                            }
                        }
                        else
                        {
                            var tx1 = item.Position.X;
                            var x1 = dim.XLine1Point.X;
                            var x2 = dim.XLine2Point.X;
                            // Horizontal measurements compare the midpoint X the same way, e.g.
                            // (120,150) and (140,150) against text X 100 give 260 > 200, so 东;
                            // angles of exactly 45°, 135°, 225° or 315° also fall in this branch.
                            if (x1 + x2 > tx1 * 2)
                            {
                                ztnew.四至方向 = "东";
                            }
                            else
                            {
                                ztnew.四至方向 = "西";
                            }
                        }
                        ztnew.建筑名称 = strzh;
                        // Formatting with "F3" and parsing back rounds to three decimals, e.g.
                        // 12.34567 becomes 12.346.
                        ztnew.总图尺寸 = Convert.ToDouble(dim.Measurement.ToString("F3"));
                        ztnew.句柄 = dim.Handle.ToString();
                        // The X columns get the drawing Y coordinate and the Y columns get the
                        // drawing X coordinate.
                        ztnew.X1 = Convert.ToDouble(dim.XLine1Point.Y.ToString("F3"));
                        ztnew.Y1 = Convert.ToDouble(dim.XLine1Point.X.ToString("F3"));
                        ztnew.X2 = Convert.ToDouble(dim.XLine2Point.Y.ToString("F3"));
                        ztnew.Y2 = Convert.ToDouble(dim.XLine2Point.X.ToString("F3"));
                        ztnew.datetime = dateTime;
                        ztdimall.AddZTDimensionsRow(ztnew);
                    }
                }
                tr.Commit();
            }
            // Rows are written only after the transaction closes, so a failure in the drawing loop
            // saves nothing.
            adapter.Update(ztdimall);
        }

        /// <summary>
        /// Stores every aligned dimension on the "尺寸标注" layer, where BBC places its dimensions, in
        /// the CHDim table.
        /// </summary>
        public static void GetCHDim()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            tempDataSetTableAdapters.CHDimTableAdapter adapter = new tempDataSetTableAdapters.CHDimTableAdapter();
            tempDataSet.CHDimDataTable chdball = new tempDataSet.CHDimDataTable();
            adapter.Fill(chdball);
            DateTime dateTime = DateTime.Now;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // Exact type and exact layer name are both required; dimensions on any other layer
                // are ignored.
                IEnumerable<AlignedDimension> lstdim = db.GetEntsInModelSpace().Where((Entity c) =>
                    {
                        return
                        (c.GetType() == typeof(AlignedDimension))
                        &&
                        c.Layer == "尺寸标注";
                    }).Cast<AlignedDimension>().ToList();

                foreach (AlignedDimension dim in lstdim)
                {
                    var chd = chdball.NewRow() as tempDataSet.CHDimRow;

                    var v = dim.XLine2Point.Convert2d(new Plane()) - dim.XLine1Point.Convert2d(new Plane());
                    var angle = v.Angle;

                    // Building name and side are left empty here because these dimensions carry no
                    // building link.
                    chd.建筑名称 = "";
                    chd.测绘尺寸 = Convert.ToDouble(dim.Measurement.ToString("F3"));
                    chd.四至方向 = "";
                    chd.句柄 = dim.Handle.ToString();
                    // The same swap as in ZTDimensions is used: drawing Y goes to X1 and X2,
                    // drawing X goes to Y1 and Y2.
                    chd.X1 = Convert.ToDouble(dim.XLine1Point.Y.ToString("F3"));
                    chd.Y1 = Convert.ToDouble(dim.XLine1Point.X.ToString("F3"));
                    chd.X2 = Convert.ToDouble(dim.XLine2Point.Y.ToString("F3"));
                    chd.Y2 = Convert.ToDouble(dim.XLine2Point.X.ToString("F3"));
                    chd.datetime = dateTime;
                    chdball.AddCHDimRow(chd);
                }
                tr.Commit();
            }
            adapter.Update(chdball);
        }

        /// <summary>
        /// Fills the review size and difference of each site-plan row from the comparison query,
        /// leaving rows without a match unchanged.
        /// </summary>
        public static void CompareDim()
        {
            Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            tempDataSetTableAdapters.总图与测绘尺寸比较TableAdapter adapter = new tempDataSetTableAdapters.总图与测绘尺寸比较TableAdapter();
            tempDataSet.总图与测绘尺寸比较DataTable table = new tempDataSet.总图与测绘尺寸比较DataTable();

            tempDataSetTableAdapters.ZTDimensionsTableAdapter adapterzt = new tempDataSetTableAdapters.ZTDimensionsTableAdapter();
            tempDataSet.ZTDimensionsDataTable ztdimall = new tempDataSet.ZTDimensionsDataTable();

            adapterzt.Fill(ztdimall);

            foreach (tempDataSet.ZTDimensionsRow ztrow in ztdimall)
            {
                // Each ZTDimensions row triggers its own query by ID, so the number of queries
                // grows with the table.
                table = adapter.GetDataByid(ztrow.ID);
                if (table.Count > 0)
                {
                    // Only the first returned row is used when the query gives several.
                    var cd = table.First().测绘尺寸;
                    ztrow.复核尺寸 = cd;
                    // ds is site-plan size minus surveyed size, e.g. 12.500 and 12.480 give about
                    // 0.020; positive means the site plan is larger.
                    ztrow.ds = ztrow.总图尺寸 - cd;
                }
            }
            // Update saves only the modified rows, so unmatched rows keep their previous review
            // values.
            adapterzt.Update(ztdimall);
        }
    }
}
