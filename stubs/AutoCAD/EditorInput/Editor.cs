// Stand-in for AutoCAD's Editor: prompts answered by the host's script lines, selections computed over model space
// (pick, window, crossing, fence, polygons, ALL, filters), the pickfirst set, the current view and screen/world conversion.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using CoreApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        const int ScreenWidth = 1000, ScreenHeight = 750;
        internal Editor(Document doc) { Document = doc; }
        public Document Document { get; }
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;
        public event PointMonitorEventHandler PointMonitor;

        // the current view (plan view: centre, width, height)
        double CenterX, CenterY, Width, Height;
        bool viewSet;

        public void WriteMessage(string message) => CommandLine.Write(message);
        public void WriteMessage(string message, params object[] parameter) => CommandLine.Write(string.Format(message, parameter));

        // takes the next line as the answer and echoes it; null is Esc (or the end of the script)
        static string Answer(string message, bool allowSpaces)
        {
            string s = CommandLine.NextInput(allowSpaces);
            CommandLine.Echo(message, s ?? "*取消*");
            return s == null || s.Trim().Equals("*Cancel*", StringComparison.OrdinalIgnoreCase) ? null : s;
        }

        static bool TryPoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            string[] f = (s ?? "").Trim().Split(',');
            var v = new double[3];
            if (f.Length < 2 || f.Length > 3) return false;
            for (int i = 0; i < f.Length; i++)
                if (!double.TryParse(f[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        PromptPointResult GetPointCore(string message)
        {
            while (true)
            {
                string s = Answer(message, false);
                if (s == null) return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);
                // An empty line gives None whatever the options' AllowNone says. AutoCAD prompts
                // again when AllowNone is false.
                if (s == "") return new PromptPointResult(PromptStatus.None, Point3d.Origin);
                if (TryPoint(s, out Point3d p)) { Monitor(p); return new PromptPointResult(PromptStatus.OK, p); }
                CommandLine.Write("需要点或选项关键字。\n");
            }
        }
        public PromptPointResult GetPoint(PromptPointOptions options) => GetPointCore(options.Message);
        public PromptPointResult GetCorner(PromptCornerOptions options) => GetPointCore(options.Message);

        public PromptResult GetString(PromptStringOptions options)
        {
            string s = Answer(options.Message, options.AllowSpaces);
            if (s == null) return new PromptResult(PromptStatus.Cancel, "");
            return new PromptResult(PromptStatus.OK, s);
        }

        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                string s = Answer(options.Message, false);
                if (s == null) return new PromptIntegerResult(PromptStatus.Cancel, 0);
                // Empty input always gives None here, and no zero, negative or range check is
                // made. AutoCAD applies the options' AllowNone, AllowZero, AllowNegative and
                // limits, and prompts again when a check fails.
                if (s == "") return new PromptIntegerResult(PromptStatus.None, 0);
                if (int.TryParse(s, out int v)) return new PromptIntegerResult(PromptStatus.OK, v);
                CommandLine.Write("需要整数值。\n");
            }
        }

        public PromptFileNameResult GetFileNameForOpen(PromptOpenFileOptions options)
        {
            string s = Answer(options.Message, true);
            if (s == null) return new PromptFileNameResult(PromptStatus.Cancel, "");
            return s.Trim() == "" ? new PromptFileNameResult(PromptStatus.None, "") : new PromptFileNameResult(PromptStatus.OK, s.Trim());
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string s = Answer(options.Message, false);
                if (s == null) return new PromptEntityResult(PromptStatus.Cancel, ObjectId.Null, Point3d.Origin);
                if (s == "") return new PromptEntityResult(PromptStatus.None, ObjectId.Null, Point3d.Origin);
                if (!TryPoint(s, out Point3d p)) { CommandLine.Write("需要点或选项关键字。\n"); continue; }
                Monitor(p);
                Entity e = PickAt(p);
                if (e == null) { CommandLine.Write("未选择对象。\n"); continue; }
                if (options.Allowed.Count > 0 && !options.Allowed.Any(a => a.Item2 ? e.GetType() == a.Item1 : a.Item1.IsInstanceOfType(e)))
                { CommandLine.Write(options.RejectMessage + "\n"); continue; }
                return new PromptEntityResult(PromptStatus.OK, e.ObjectId, p);
            }
        }

        public PromptSelectionResult GetSelection() => GetSelection(new PromptSelectionOptions());
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            if (CommandLine.CurrentFlags is CommandFlags f && (f & CommandFlags.UsePickSet) != 0 && Document.Pickfirst.Length > 0)
                return new PromptSelectionResult(Document.Pickfirst);
            var ids = new List<ObjectId>();
            while (true)
            {
                string s = Answer(options.MessageForAdding, true);
                if (s == null) return new PromptSelectionResult(null, PromptStatus.Cancel);
                if (s.Trim() == "") return new PromptSelectionResult(ids);
                List<ObjectId> found = SelectBy(s, false);
                if (found == null) { CommandLine.Write("*无效选择*\n"); continue; }
                CommandLine.Write("找到 " + found.Count + " 个\n");
                ids.AddRange(found.Except(ids));
            }
        }

        // a selection line: ALL | W p1 p2 | C p1 p2 | WP p.. | CP p.. | F p.. | point
        // click: a click outside a prompt (PICK): moves the cursor (PointMonitor) and, on a table, selects the cell
        internal List<ObjectId> SelectBy(string s, bool click)
        {
            string[] f = s.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string op = f[0].ToUpperInvariant();
            if (op == "ALL") return Select(e => true, null, true);
            var pts = new List<Point3d>();
            foreach (string x in f.Skip(TryPoint(f[0], out _) ? 0 : 1))
            {
                if (!TryPoint(x, out Point3d p)) return null;
                pts.Add(p);
            }
            if (pts.Count == 1 && f.Length == 1)
            {
                if (click) Monitor(pts[0]);
                Entity e = PickAt(pts[0]);
                if (click && e is Table t) ClickCell(t, pts[0]);
                return e == null ? new List<ObjectId>() : new List<ObjectId> { e.ObjectId };
            }
            if ((op == "W" || op == "C") && pts.Count == 2)
                pts = new List<Point3d> { pts[0], new Point3d(pts[1].X, pts[0].Y, 0), pts[1], new Point3d(pts[0].X, pts[1].Y, 0) };
            switch (op)
            {
                case "W": case "WP": return pts.Count < 3 ? null : Select(e => Inside(e, pts), null);
                case "C": case "CP": return pts.Count < 3 ? null : Select(e => Crossing(e, pts), null);
                case "F": return pts.Count < 2 ? null : Select(e => Fence(e, pts), null);
            }
            return null;
        }

        // graphical selections (all but ALL) skip entities on layers that are off
        List<ObjectId> Select(Func<Entity, bool> test, SelectionFilter filter, bool all = false) =>
            Document.Database.ModelSpaceEntities().Where(e => (all || IsOn(e)) && (filter == null || filter.Match(e)) && test(e)).Select(e => e.ObjectId).ToList();
        bool IsOn(Entity e) => !((Document.Database.Layers.Get(e.Layer).Obj as LayerTableRecord)?.IsOff ?? false);

        public PromptSelectionResult SelectFence(Point3dCollection fence) => SelectFence(fence, null);
        public PromptSelectionResult SelectFence(Point3dCollection fence, SelectionFilter filter) =>
            new PromptSelectionResult(Select(e => Fence(e, fence.ToList()), filter));
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            new PromptSelectionResult(Select(e => Crossing(e, polygon.ToList()), filter));
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter) =>
            new PromptSelectionResult(Select(e => Inside(e, polygon.ToList()), filter));

        public PromptSelectionResult SelectImplied() => new PromptSelectionResult(Document.Pickfirst);
        public void SetImpliedSelection(ObjectId[] selectedObjects) => Document.SetPickfirst(selectedObjects);

        // --- geometry tests (in XY)
        static bool InPolygon(Point3d p, List<Point3d> poly)
        {
            bool c = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
                if ((poly[i].Y > p.Y) != (poly[j].Y > p.Y) &&
                    p.X < (poly[j].X - poly[i].X) * (p.Y - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X) c = !c;
            return c;
        }
        static double Cross(Point3d o, Point3d a, Point3d b) => (a.X - o.X) * (b.Y - o.Y) - (a.Y - o.Y) * (b.X - o.X);
        static bool OnSeg(Point3d a, Point3d b, Point3d p) =>
            Math.Abs(Cross(a, b, p)) < 1e-9 && Math.Min(a.X, b.X) - 1e-9 <= p.X && p.X <= Math.Max(a.X, b.X) + 1e-9 && Math.Min(a.Y, b.Y) - 1e-9 <= p.Y && p.Y <= Math.Max(a.Y, b.Y) + 1e-9;
        static bool SegsCross(Point3d a, Point3d b, Point3d c, Point3d d)
        {
            double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0))) return true;
            return OnSeg(c, d, a) || OnSeg(c, d, b) || OnSeg(a, b, c) || OnSeg(a, b, d);
        }
        static bool PathsCross(List<Point3d> a, List<Point3d> b, bool closeB)
        {
            int nb = closeB ? b.Count : b.Count - 1;
            if (a.Count == 1) { for (int j = 0; j < nb; j++) if (OnSeg(b[j], b[(j + 1) % b.Count], a[0])) return true; return false; }
            for (int i = 0; i + 1 < a.Count; i++)
                for (int j = 0; j < nb; j++)
                    if (SegsCross(a[i], a[i + 1], b[j], b[(j + 1) % b.Count])) return true;
            return false;
        }
        static bool Inside(Entity e, List<Point3d> poly)
        {
            var s = e.ShapePoints();
            return s.Count > 0 && s.All(p => InPolygon(p, poly)) && !PathsCross(s, poly, true);
        }
        static bool Crossing(Entity e, List<Point3d> poly)
        {
            var s = e.ShapePoints();
            return s.Any(p => InPolygon(p, poly)) || PathsCross(s, poly, true);
        }
        // a dimension is crossed by its lines or its text, not its extents box
        static bool Fence(Entity e, List<Point3d> fence) => e is Dimension d
            ? d.Lines().Any(l => PathsCross(l.ToList(), fence, false)) || Fence(d.TextEntity(), fence) : PathsCross(e.ShapePoints(), fence, false);

        // a pick: the nearest entity within the pickbox
        internal Entity PickAt(Point3d p)
        {
            double tol = Convert.ToDouble(CoreApp.GetSystemVariable("PICKBOX")) * PixelSize();
            Entity best = null;
            double bd = double.MaxValue;
            foreach (Entity e in Document.Database.ModelSpaceEntities().Where(IsOn))
            {
                double d = e.DistanceToPoint(p);
                if (d <= tol && (d < bd || d == bd && (e is Curve || !(best is Curve)))) { bd = d; best = e; }
            }
            return best;
        }

        static void ClickCell(Table t, Point3d p)
        {
            double s = t.ScaleFactors.X == 0 ? 1 : t.ScaleFactors.X;
            Vector3d v = t.Position.GetVectorTo(p).RotateBy(-t.Rotation, Vector3d.ZAxis);
            int c = Index(t.colW, v.X / s), r = Index(t.rowH, -v.Y / s);
            t.sub = r < 0 || c < 0 ? null : new[] { r, c, r, c };
        }
        static int Index(List<double> sizes, double d)
        {
            for (int i = 0; i < sizes.Count; d -= sizes[i++]) if (d >= 0 && d < sizes[i]) return i;
            return -1;
        }

        void Monitor(Point3d p)
        {
            if (PointMonitor == null) return;
            Entity e = PickAt(p);
            var picked = e == null ? new FullSubentityPath[0] : new[] { new FullSubentityPath(new[] { e.ObjectId }, new SubentityId()) };
            PointMonitor(this, new PointMonitorEventArgs(new InputPointContext(p, picked)));
        }

        // --- the view
        void EnsureView() { if (!viewSet) ZoomExtents(); }
        double PixelSize() { EnsureView(); return Math.Max(Width / ScreenWidth, Height / ScreenHeight); }

        internal void ZoomExtents()
        {
            Point3d a = Document.Database.Extmin, b = Document.Database.Extmax;
            if (a.X > b.X) { SetView(0, 0, ScreenWidth, ScreenHeight); return; }
            SetView((a.X + b.X) / 2, (a.Y + b.Y) / 2, Math.Max(b.X - a.X, 1e-6) * 1.05, Math.Max(b.Y - a.Y, 1e-6) * 1.05);
        }
        internal void Zoom(Point3d a, Point3d b) => SetView((a.X + b.X) / 2, (a.Y + b.Y) / 2, Math.Abs(a.X - b.X), Math.Abs(a.Y - b.Y));
        void SetView(double cx, double cy, double w, double h) { CenterX = cx; CenterY = cy; Width = w; Height = h; viewSet = true; }

        public ViewTableRecord GetCurrentView()
        {
            EnsureView();
            return new ViewTableRecord { CenterPoint = new Point2d(CenterX, CenterY), Width = Width, Height = Height };
        }
        public void SetCurrentView(ViewTableRecord value) => SetView(value.CenterPoint.X, value.CenterPoint.Y, value.Width, value.Height);

        /// <summary>
        /// The viewport number is ignored, and the screen is taken as a fixed 1000 by 750 pixels.
        /// AutoCAD maps into the given viewport of the real drawing window.
        /// </summary>
        public System.Drawing.Point PointToScreen(Point3d pt, int viewportNumber)
        {
            double s = PixelSize();
            return new System.Drawing.Point((int)Math.Round(ScreenWidth / 2.0 + (pt.X - CenterX) / s), (int)Math.Round(ScreenHeight / 2.0 - (pt.Y - CenterY) / s));
        }
    }
}
