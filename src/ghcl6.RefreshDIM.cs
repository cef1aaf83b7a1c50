/*
 * Reclassifies the aligned dimensions in model space by finding which tagged entities lie at each
 * dimension's two definition points. It then writes the derived position, comparison distance, end
 * labels and type back into the dimension's tag, and moves each finished dimension onto the
 * dimension layer with a suffix. Each dimension is wrapped in a GHCLENT whose readEntity and
 * readTag run before any field is consulted, and whose writeTag stores the changes. Several rule
 * blocks run in sequence, and each one reads what the earlier blocks set, so changing their order
 * changes the results. All edits share one transaction, which commits before the count is
 * reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;
using DotNetARX;

namespace garsarex
{
    public partial class ghcl6
    {

        /// <summary>
        /// Modal command that takes no input and works on the active document's model space.
        /// </summary>
        [CommandMethod("RefreshDIM", CommandFlags.Modal)]
        public void refreshDIM()
        {
            ensureZHInited();
            showZH();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // The lock and the transaction cover the tag writes and the layer and suffix edits, so
            // they commit together.
            using (doc.LockDocument())
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                // SendStringToExecute queues the zoom for the command line instead of running it
                // inline, so it takes effect after this command finishes.
                doc.SendStringToExecute("zoom e ", false, false, false);

                Database db = doc.Database;
                Editor ed = doc.Editor;

                ObjectId layerid = db.AddLayer(GHCLENT.layer_dw_dim);

                // The exact GetType comparison keeps only AlignedDimension objects; other
                // dimension kinds and any derived type are skipped.
                List<AlignedDimension> list = (
                            from b in LinqToCAD.GetEntsInModelSpace(db) where b.GetType() == typeof(AlignedDimension) select b as AlignedDimension
                                                           ).ToList();
                // num counts calls to writeTag, not dimensions, so one dimension can add up to
                // three: the general write, then one more each when dim1 or dim2 is filled from an
                // end type.
                int num = 0;
                int num1 = 0;
                Utils.SetApplicationStatusBarProgressMeter("刷新标注状态", 0, list.Count);
                foreach (AlignedDimension adim in list)
                {
                    Utils.SetApplicationStatusBarProgressMeter(num1++);
                    GHCLENT ghent = new GHCLENT(adim.ObjectId);
                    ghent.readEntity();
                    ghent.readTag();
                    string type1 = "";
                    string type2 = "";
                    string zh1 = "";
                    string zh2 = "";
                    // Looks up a tagged entity at each definition point with a tolerance of 0.003.
                    // A miss leaves that end's type and zh as empty strings, which disables every
                    // rule that tests that end.
                    GHCLENT ghent1 = GetEntityAtPoint(ghent.point1, 0.003);
                    GHCLENT ghent2 = GetEntityAtPoint(ghent.point2, 0.003);
                    if (ghent1 != null) { type1 = ghent1.type; zh1 = ghent1.zh; }
                    if (ghent2 != null) { type2 = ghent2.type; zh2 = ghent2.zh; }

                    if (type1 != "" && type2 != "")
                    {
                        // comparedis is filled only once and only when neither end is a building
                        // axis. For example, points 10.12345 apart format as "10.123" and give
                        // 10.123, while a stored nonzero value is kept.
                        if (type1 != GHCLENT.type_building_axis && type2 != GHCLENT.type_building_axis && ghent.comparedis == 0)
                        {
                            ghent.comparedis =  Convert.ToDouble(adim.XLine1Point.DistanceTo(adim.XLine2Point).ToString("f3"));
                        }

                        // Marks an axis-positioned dimension for the pairs kzx–kzx, kzx–wqx and
                        // wqx–ydhx in either order; wqx–wqx is not in the list. dim1 and dim2
                        // default to the end types.
                        if ((type1 == GHCLENT.type_kzx && type2 == GHCLENT.type_kzx) || (type1 == GHCLENT.type_kzx && type2 == GHCLENT.type_wqx) || (type1 == GHCLENT.type_wqx && type2 == GHCLENT.type_kzx) || (type1 == GHCLENT.type_wqx && type2 == GHCLENT.type_ydhx) || (type1 == GHCLENT.type_ydhx && type2 == GHCLENT.type_wqx))
                        {
                            ghent.type = GHCLENT.type_dim;
                            ghent.dimpos = "轴";
                            if (ghent.dim1.IsNullOrWhiteSpace()) { ghent.dim1 = type1; }
                            if (ghent.dim2.IsNullOrWhiteSpace()) { ghent.dim2 = type2; }
                        }
                        // For building-axis or single-out ends that belong to different zh values,
                        // the position becomes "外". For zh1 "1" and zh2 "2" with an empty tag, the
                        // result is zh "1", dim1 "1" and dim2 "2". Equal zh values skip this
                        // block.
                        if ((type1 == GHCLENT.type_building_axis && type2 == GHCLENT.type_building_axis) || (type1 == GHCLENT.type_building_axis && type2 == GHCLENT.type_building_single_out) || (type1 == GHCLENT.type_building_single_out && type2 == GHCLENT.type_building_axis) || (type1 == GHCLENT.type_building_single_out && type2 == GHCLENT.type_building_single_out))
                        {
                            if (ghent1 != null && ghent2 != null && zh1 != zh2)
                            {
                                ghent.type = GHCLENT.type_dim;
                                if (ghent.dimpos.IsNullOrWhiteSpace() || ghent.dimpos == "轴") { ghent.dimpos = "外"; }
                                if (ghent.zh.IsNullOrWhiteSpace()) {
                                    if (!(zh1.IsNullOrWhiteSpace()))
                                    {
                                        ghent.zh = zh1;
                                        if (ghent.dim1.IsNullOrWhiteSpace()) { ghent.dim1 = zh1; }
                                    }
                                }
                                if (ghent.dim2.IsNullOrWhiteSpace()) { ghent.dim2 = zh2; }
                            }
                        }
                    }

                    // Needs only one qualifying end. dimpos is set only when it is blank, so an
                    // earlier "外" survives. zh falls back from zh1 to zh2, and the type becomes
                    // the dimension type only once both labels are known.
                    if (type1 == GHCLENT.type_building_single_axis || type1 == GHCLENT.type_originlocateline || type2 == GHCLENT.type_building_single_axis || type2 == GHCLENT.type_originlocateline ||
                        (type1 == GHCLENT.type_building_axis && ghent1.classType == typeof(Line)) || (type2 == GHCLENT.type_building_axis && ghent2.classType == typeof(Line)))
                    {
                        if (ghent.dimpos.IsNullOrWhiteSpace())
                        {
                            ghent.dimpos = "轴";
                            if (ghent.dim1.IsNullOrWhiteSpace()) { ghent.dim1 = zh1; }
                            if (ghent.dim2.IsNullOrWhiteSpace()) { ghent.dim2 = zh2; }
                        }
                        if (ghent.zh.IsNullOrWhiteSpace()) { ghent.zh = zh1.IsNullOrWhiteSpace() ? zh2 : zh1; }
                        if (!(ghent.dim1.IsNullOrWhiteSpace()) && !(ghent.dim2.IsNullOrWhiteSpace()))
                        {
                            ghent.type = GHCLENT.type_dim;
                        }
                    }

                    // Unlike the block above, this block overrides an existing "轴" with "外"
                    // whenever either end is a single-building outline.
                    if (type1 == GHCLENT.type_building_single_out || type2 == GHCLENT.type_building_single_out)
                    {
                        if (ghent.dimpos.IsNullOrWhiteSpace() || ghent.dimpos == "轴")
                        {
                            ghent.dimpos = "外";
                            if (ghent.dim1.IsNullOrWhiteSpace()) { ghent.dim1 = zh1; }
                            if (ghent.dim2.IsNullOrWhiteSpace()) { ghent.dim2 = zh2; }
                        }
                        if (ghent.zh.IsNullOrWhiteSpace()) { ghent.zh = zh1.IsNullOrWhiteSpace() ? zh2 : zh1; }
                        if (!(ghent.dim1.IsNullOrWhiteSpace()) && !(ghent.dim2.IsNullOrWhiteSpace()))
                        {
                            ghent.type = GHCLENT.type_dim;
                        }
                    }


                    // Saves the tag when either a position or a nonzero comparison distance has
                    // been derived.
                    if (!ghent.dimpos.IsNullOrWhiteSpace() || ghent.comparedis!=0)
                    {
                        // If both end labels hold the same non-empty value, the type is cleared
                        // before saving. The layer move below then skips this dimension, because
                        // it requires a type.
                        if (!(ghent.dim1.IsNullOrWhiteSpace()) && ghent.dim1 == ghent.dim2) { ghent.type = ""; }
                        ghent.writeTag();
                        num++;
                    }
                    // Fallback for ends on kzx, wqx, ydhx or current-building entities. It
                    // replaces only an empty dim1 with the end type and saves the tag again, so it
                    // also takes effect when the write above was skipped.
                    if (type1 == GHCLENT.type_kzx || type1 == GHCLENT.type_wqx || type1 == GHCLENT.type_ydhx || type1 == GHCLENT.type_currentbuilding)
                    {
                        if (ghent.dim1.IsNullOrWhiteSpace())
                        {
                            ghent.dim1 = type1;
                            if (!(ghent.dim1.IsNullOrWhiteSpace()) && !(ghent.dim2.IsNullOrWhiteSpace()))
                            {
                                ghent.type = GHCLENT.type_dim;
                            }
                            if (!ghent.dim1.IsNullOrWhiteSpace())
                            {
                                ghent.writeTag();
                                num++;
                            }
                        }
                    }
                    if (type2 == GHCLENT.type_kzx || type2 == GHCLENT.type_wqx || type2 == GHCLENT.type_ydhx || type2 == GHCLENT.type_currentbuilding)
                    {
                        if (ghent.dim2.IsNullOrWhiteSpace())
                        {
                            ghent.dim2 = type2;
                            if (!(ghent.dim1.IsNullOrWhiteSpace()) && !(ghent.dim2.IsNullOrWhiteSpace()))
                            {
                                ghent.type = GHCLENT.type_dim;
                            }
                            if (!ghent.dim2.IsNullOrWhiteSpace())
                            {
                                ghent.writeTag();
                                num++;
                            }
                        }
                    }
                    //按标注定位符写入图层
                    if (!(ghent.dimpos.IsNullOrWhiteSpace()) && !(ghent.type.IsNullOrWhiteSpace()))
                    {
                        // Moves the dimension to the dimension layer and shows its position as the
                        // suffix. The "轴" position is shown as no suffix, so only "外" appears in
                        // the dimension text.
                        if (adim != null) { 
                            if (!adim.IsWriteEnabled) adim.UpgradeOpen();
                            adim.LayerId = layerid;
                            adim.Suffix = ghent.dimpos;
                            if (adim.Suffix == "轴") { adim.Suffix = ""; }
                            adim.DowngradeOpen();
                        }
                    }
                }
                // The progress meter was started with list.Count steps and advanced once per
                // dimension; it is cleared before the commit.
                Utils.RestoreApplicationStatusBar();

                trans.Commit();
                ed.WriteMessage("\n共更新(RefreshDIM：位置、比对)" + num + "个标注");

            }

        }

    }
}
