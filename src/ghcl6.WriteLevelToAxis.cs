/*
 * Finds the text style used for level labels in model space and links each labelled level to its
 * axis lines, the drawing frame or outline around it, and the entities beside it. The style of the
 * most repeated non-empty DBText string is taken as the level-text style. Axis lines and polylines
 * tagged as origin-locate lines take the nearest such text above them as their level. Each level
 * text is then either matched to the narrowest enclosing block reference, which tags the block and
 * the axis lines inside it, or given rectangle outlines built from nearby geometry, which tags the
 * entities near the bottom of the outline. Everything runs in one transaction under a document
 * lock, and a message is printed when many level texts found no frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Serialization;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Colors;

using DotNetARX;
using CadApp = Autodesk.AutoCAD.ApplicationServices.Application;




namespace garsarex
{
    public partial class ghcl6
    {
        [CommandMethod ("writeleveltoaxis")]
        public static void WriteLeveltoaxis()
        {
            Document doc = CadApp.DocumentManager.MdiActiveDocument;
            Database db= doc.Database ;
            Editor ed = doc.Editor;
            // The lock covers every tag write and every added outline, since all of them change
            // the database.
            using (doc.LockDocument())
            {
                // ObjectId.GetObject calls further down open objects through this top transaction.
                Transaction trans = db.TransactionManager.StartTransaction();
                List<string> axisLayers = new List<string>();
                // Collects candidate geometry that the fallback branch below uses to widen a level
                // outline.
                var ents2 = db.GetEntsInModelSpace().Where(e =>e.Visible==true&& e is DBPoint || e is Line || e is Polyline || e is Ellipse || e is Spline).ToList();
                List<Entity> ents3 = new List<Entity>();
                // Keeps only entities whose GeometricExtents can be read without throwing; later
                // filters read those extents on ents3 directly, with no guard.
                foreach (Entity e in ents2)
                {
                    try
                    {
                        Extents3d r3d = e.GeometricExtents;
                        ents3.Add(e);
                    }
                    catch { }


                }
                try
                {
                    // Groups non-empty texts by string and records the style, layer, colour and
                    // height of the first text in each group, with the most repeated string first.
                    var styl = (from e in db.GetEntsInModelSpace<DBText>()
                                where e.TextString != ""
                                group e by e.TextString into g
                                let txtstyle = g.First().TextStyleName
                                let lay = g.First().Layer
                                let color = g.First().ColorIndex
                                let h = g.First().Height
                                let cnt = g.Count()
                                orderby cnt descending
                                select new { txtstyle, lay, color, h, cnt }).ToList();
                    if (styl.Count() > 0)
                    {
                        // The attributes of the most repeated string define the level-text style;
                        // the height match in the next filter is exact equality.
                        string txtstylename = styl.First().txtstyle;
                        string txtlayerename = styl.First().lay;
                        int txtcolor = styl.First().color;
                        double h = styl.First().h;
                        var texted = db.GetEntsInModelSpace<DBText>().Where(e => e.TextStyleName == txtstylename && e.Layer == txtlayerename && e.ColorIndex == txtcolor && e.Height == h).ToList();

                        var polyz = db.GetEntsInModelSpace<Line>().Where(e => e.Visible == true).ToList();
                        List<Entity> axisLines = new List<Entity>();
                        if (polyz.Count() > 0)
                        {
                            // A line counts as an axis only when its stored tag type is
                            // type_originlocateline.
                            foreach (Line e in polyz)
                            {
                                GHCLENT gh = new GHCLENT(e.ObjectId);
                                gh.readTag();
                                if (gh.type == GHCLENT.type_originlocateline)
                                {
                                    axisLines.Add(e);
                                    axisLayers.Add(e.Layer);
                                }
                            }
                            var axisLayerCounts = (from l in axisLayers
                                            group l by l into g
                                            let cnt = g.Count()
                                            orderby cnt descending
                                            select new { layname = g.Key, cnt = cnt }).ToList();
                            if (axisLayerCounts.Count() > 0) { string axisLayer = axisLayerCounts.First().layname; }
                        }
                        // Polylines are tested the same way, so axisLines mixes Line and Polyline
                        // entities.
                        var polyz2 = db.GetEntsInModelSpace<Polyline>().Where(e => e.Visible == true).ToList();
                        if (polyz2.Count() > 0)
                        {
                            
                            foreach (var e in polyz2)
                            {
                                GHCLENT gh = new GHCLENT(e.ObjectId);
                                gh.readTag();
                                if (gh.type == GHCLENT.type_originlocateline)
                                {
                                    axisLines.Add(e);
                                }
                            }
                        }
                        List<GHCLENT> axesWithLevel = new List <GHCLENT>();
                        if (axisLines.Count() > 0)
                        {
                            // maxyw is the tallest vertical extent among all axis lines and sets
                            // the distance limit for matching texts below.
                            double maxyw = axisLines.Max(e => e.GeometricExtents.MaxPoint.Y - e.GeometricExtents.MinPoint.Y);
                            foreach (Entity axisLine in axisLines)
                            {
                                // Centre of the axis bounding box, halving each coordinate before
                                // adding them.
                                Point3d pcenter = new Point3d(axisLine.GeometricExtents.MinPoint.X / 2 + axisLine.GeometricExtents.MaxPoint.X / 2, axisLine.GeometricExtents.MinPoint.Y / 2 + axisLine.GeometricExtents.MaxPoint.Y / 2, 0);
                                // Only texts whose insertion point lies strictly above the centre
                                // are considered, nearest first.
                                var texme = texted.Where(t => t.Position.Y > pcenter.Y).Select(t => new { a = t, d = t.Position.DistanceTo(pcenter) }).OrderBy(r => r.d).Select(e => new { txt = e.a, d = e.d }).ToList();
                                if (texme.Count() > 0)
                                {
                                    string levelname = texme.First().txt.TextString;
                                    // A text too far away gives a blank name: with maxyw 500, a
                                    // nearest text 1200 away exceeds 1000 and yields "".
                                    if (texme.First().d > maxyw * 2)
                                    { levelname = ""; }
                                    GHCLENT gh = new GHCLENT(axisLine.ObjectId);
                                    gh.readTag();
                                    // An existing dh tag wins; the nearest text only fills an
                                    // empty one.
                                    if (gh.dh == "")
                                    { gh.dh = levelname; }
                                    // Axes with a usable level are kept and point at the nearest
                                    // text through entId, even when dh came from an earlier tag.
                                    if (!gh.dh.IsNullOrWhiteSpace())
                                    {
                                        gh.entId = texme.First().txt.ObjectId;
                                        axesWithLevel.Add(gh);
                                    }
                                }

                            }
                        }
                        var blocks = (from e in db.GetEntsInModelSpace<BlockReference>()
                                 let ext = e.GeometricExtents
                                 let w = ext.MaxPoint.X - ext.MinPoint.X
                                 where e is BlockReference
                                 select new { bref = e, ext, w }).ToList();
                        // Each group is one level text together with every axis that chose it.
                        var axesByLevelText = axesWithLevel.GroupBy(s => s.entId).Select(s => new { g = s, txtid = s.Key })
                            .Select(s => new { g = s.g, txtid = s.txtid }).ToList();


                        // lecn counts level texts handled, through either a frame or an outline.
                        int lecn = 0;
                        foreach (var levelGroup in axesByLevelText)
                        {
                            ObjectId txtid = levelGroup.txtid;
                            DBText leveltext = txtid.GetObject(OpenMode.ForRead) as DBText;
                            Extents3d ext3d = leveltext.GeometricExtents;
                            // Reopens each grouped axis entity by its objId.
                            var entk0 = (from k in levelGroup.g
                                         let en = k.objId.GetObject(OpenMode.ForRead) as Entity
                                         select en).ToList();

                            // Distance is counted only for axes whose centre lies below the text
                            // bottom; others get 3000 and are dropped by the under-2000 filter.
                            // For a text bottom at Y 10000, a centre at 8500 gives 1500 and is
                            // kept, while a centre at 12000 is dropped.
                            var entk3ds = entk0.Select(e => new { a = e, d =(e.GetCenter().Y - ext3d.MinPoint.Y) < 0 ? Math.Abs (e.GetCenter().Y - ext3d.MinPoint.Y) : 3000d}).Where(rd=>rd.d<2000d).OrderBy(rd=>rd.d).Select(rd=> new {ent=rd.a,Ydis=rd.d}).ToList ();
                            if (entk3ds.Count() > 0)
                            {
                                // The text box grows to include the closest axis below it, and
                                // that box is then used to find a frame.
                                ext3d.AddExtents(entk3ds.First().ent.GeometricExtents);
                            }

                            // A frame is a block reference whose GetCenter Y lies within 3000 of
                            // the box bottom and whose extents fully contain the box; sorting by
                            // width puts the narrowest enclosing block first.
                            var entk3dz = blocks.Where(rd => Math.Abs(rd.bref.GetCenter().Y - ext3d.MinPoint.Y) < 3000d)
                                .Where(rd => rd.ext.MinPoint.X <= ext3d.MinPoint.X && rd.ext.MaxPoint.X >= ext3d.MaxPoint.X && rd.ext.MinPoint.Y <= ext3d.MinPoint.Y && rd.ext.MaxPoint.Y >= ext3d.MaxPoint.Y).OrderBy(rd => rd.w).ToList();

                            Extents3d tkext3d = new Extents3d();
                            if (entk3dz.Count() > 0)
                            {
                                // The frame block gets a prefixed level tag and the text gets the
                                // plain level string, both with the single-level type.
                                var blk = entk3dz.First().bref;
                                GHCLENT cndhi = new GHCLENT(blk.ObjectId);
                                cndhi.type = GHCLENT.type_building_single_Level;
                                cndhi.dh = "图框：" + leveltext.TextString;
                                cndhi.writeTag();
                                GHCLENT cnx = new GHCLENT(leveltext.ObjectId);
                                cnx.type = GHCLENT.type_building_single_Level;
                                cnx.dh = leveltext.TextString;
                                cnx.writeTag();
                    
                                addToGroup(db, "LevelTextGroup", leveltext.ObjectId);
                                tkext3d = blk.GeometricExtents;
                                // Every axis line lying fully inside the frame extents, not only
                                // those in this group, has its dh overwritten with this level
                                // text.
                                var axisLinesInFrame = axisLines.Where(e => e.GeometricExtents.MinPoint.X >= tkext3d.MinPoint.X && e.GeometricExtents.MaxPoint.X <= tkext3d.MaxPoint.X && e.GeometricExtents.MinPoint.Y >= tkext3d.MinPoint.Y && e.GeometricExtents.MaxPoint.Y <= tkext3d.MaxPoint.Y).ToList();
                                foreach (var axisLine in axisLinesInFrame)
                                {
                                    GHCLENT gh = new GHCLENT(axisLine.ObjectId);
                                    gh.readTag();
                                    gh.dh = leveltext.TextString;
                                    gh.writeTag();
                                }
                                lecn = lecn + 1;
                            }
                            else
                            {
                                // Without a frame, the distance is taken only for axes whose
                                // bottom is at or above the text bottom; lower ones get a huge
                                // value, and only those under 2000 remain, nearest first.
                                var ent4 = entk0.Select(e =>  new { a = e, d = e.GeometricExtents.MinPoint.Y < ext3d.MinPoint.Y ? 1000000000000.0 : Math.Abs(e.GeometricExtents.MinPoint.Y - ext3d.MinPoint.Y) })
                                    .Where(p => p.d < 3000 &&p.d <2000).OrderBy(p => p.d)
                                    .Select(t => new { ent = t.a, Ydis = t.d }).ToList();
                                // Only axes nearer than a third of the farthest kept distance
                                // widen the box: with distances 300, 900 and 1800, the cut is 600
                                // and only the 300 one is used.
                                double maxd31 = ent4.Count() > 0 ? ent4.Last().Ydis / 3 : 0;
                                var ent3 = ent4.Where(p => p.Ydis < maxd31).ToList();
                                if (ent4.Count() > 0)
                                {
                                    foreach (var f_ex in ent3)
                                    {
                                        ext3d.AddExtents(f_ex.ent.GeometricExtents);
                                    }
                                }
                                // A closed rectangle of the current box, in colour index 3, marks
                                // the level outline before it is extended downward.
                                Polyline polyred = new Polyline();
                                polyred.AddVertexAt(0, ext3d.MinPoint.Convert2d(new Plane()), 0, 0, 0);
                                polyred.AddVertexAt(1, new Point2d(ext3d.MinPoint.X, ext3d.MaxPoint.Y), 0, 0, 0);
                                polyred.AddVertexAt(2, ext3d.MaxPoint.Convert2d(new Plane()), 0, 0, 0);
                                polyred.AddVertexAt(3, new Point2d(ext3d.MaxPoint.X, ext3d.MinPoint.Y), 0, 0, 0);
                                polyred.Closed = true;
                                polyred.ColorIndex = 3;
                                db.AddToModelSpace(polyred);
                                // Entities whose bottom lies below the box bottom by less than
                                // 1500 stretch the box downward.
                                var ents3z = ents3.Where(e => e.GeometricExtents.MinPoint.Y < ext3d.MinPoint.Y && Math.Abs(e.GeometricExtents.MinPoint.Y - ext3d.MinPoint.Y) < 1500 && e.Visible ==true).ToList();
                                foreach (var e_2 in ents3z)
                                {
                                    ext3d.AddExtents(e_2.GeometricExtents);
                                }
                                // The reference bottom has just moved, so this selects entities
                                // within 1500 of the new bottom, on either side of it.
                                var ents5 = ents3.Where(e3 => Math.Abs(e3.GeometricExtents.MinPoint.Y - ext3d.MinPoint.Y) < 1500 && e3.Visible == true).ToList();
                                GHCLENT cnx = new GHCLENT(leveltext.ObjectId);
                                cnx.type = GHCLENT.type_building_single_Level;
                                cnx.dh = leveltext.TextString;
                                cnx.writeTag();
                                addToGroup(db, "LevelTextGroup", leveltext.ObjectId);

                                // These neighbours take the level text only when their dh is
                                // blank, but every one is written back.
                                foreach (var e3c in ents5)
                                {
                                    GHCLENT gh = new GHCLENT(e3c.ObjectId);
                                    gh.readTag();
                                    if (gh.dh.IsNullOrWhiteSpace())
                                    {
                                        gh.dh = leveltext.TextString;
                                    }
                                    gh.writeTag();
                                    
                                    tkext3d.AddExtents(e3c.GeometricExtents);
                                }
                                lecn = lecn + 1;
                                // A second rectangle, in colour index 1, shows the extended box.
                                Polyline polyred2 = new Polyline();
                                polyred2.AddVertexAt(0, ext3d.MinPoint.Convert2d(new Plane()), 0, 0, 0);
                                polyred2.AddVertexAt(1, new Point2d(ext3d.MinPoint.X, ext3d.MaxPoint.Y), 0, 0, 0);
                                polyred2.AddVertexAt(2, ext3d.MaxPoint.Convert2d(new Plane()), 0, 0, 0);
                                polyred2.AddVertexAt(3, new Point2d(ext3d.MaxPoint.X, ext3d.MinPoint.Y), 0, 0, 0);
                                polyred2.Closed = true;
                                polyred2.ColorIndex = 1;
                                db.AddToModelSpace(polyred2);
                                // The level tag goes on the first, colour-3 rectangle.
                                GHCLENT cndhik = new GHCLENT(polyred.ObjectId);
                                cndhik.type = GHCLENT.type_building_single_Level;
                                cndhik.dh = leveltext.TextString;
                                cndhik.writeTag();

                            }
                        }

                        // Warns when level-style texts outnumber twice the handled levels: 10
                        // texts with lecn 4 gives 10 > 8 and prints the counts.
                        if (texted.Count >lecn * 2)
                        {
                            ed.WriteMessage("\n不是每个楼层文字都取到图框：图框数= " + lecn.ToString() +"楼层层次文字数= "+ texted.Count.ToString());
                        }
                    }

                }
                catch (Autodesk.AutoCAD.Runtime.Exception ex)
                {
                    ed.WriteMessage(ex.ToString());
                }
                // Commit also runs after a caught AutoCAD exception, so changes made in this
                // transaction before the failure are kept.
                trans.Commit();
            }
        }
    }
}
