// Stand-in for AutoCAD's prompt options and results (Autodesk.AutoCAD.EditorInput), the selection set and filter, and the point monitor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { None = 5000, OK = 5100, Cancel = -5002, Error = -5001 }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        public string Message { get; set; }
    }
    public class PromptCornerOptions : PromptOptions
    {
        /// <summary>
        /// The base point is dropped in this stub, while AutoCAD's PromptCornerOptions keeps it as
        /// BasePoint.
        /// </summary>
        public PromptCornerOptions(string message, Point3d basePoint) : base(message) { }
        internal PromptCornerOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
    }
    public class PromptPointOptions : PromptCornerOptions
    {
        public PromptPointOptions(string message) : base(message) { }
    }
    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; } = ""; // as in AutoCAD: without UseDefaultValue, Enter does not take it
    }
    public class PromptIntegerOptions : PromptOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public int DefaultValue { get; set; }
    }
    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<Tuple<Type, bool>> Allowed = new List<Tuple<Type, bool>>();
        internal string RejectMessage = "对象类型不对。";
        public PromptEntityOptions(string message) : base(message) { }
        public bool AllowNone { get; set; }
        public bool AllowObjectOnLockedLayer { get; set; }
        public void SetRejectMessage(string message) { RejectMessage = message; }
        public void AddAllowedClass(Type type, bool exactMatch) { Allowed.Add(Tuple.Create(type, exactMatch)); }
    }
    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "选择对象:";
    }
    public class PromptOpenFileOptions : PromptOptions
    {
        public PromptOpenFileOptions(string message) : base(message) { }
        public string DialogCaption { get; set; }
        public string Filter { get; set; }
        public int FilterIndex { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string s) { Status = status; StringResult = s ?? ""; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }
    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status, null) { Value = value; }
        public Point3d Value { get; }
    }
    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, int value) : base(status, null) { Value = value; }
        public int Value { get; }
    }
    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id, Point3d picked) : base(status, null) { ObjectId = id; PickedPoint = picked; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }
    public class PromptFileNameResult : PromptResult
    {
        internal PromptFileNameResult(PromptStatus status, string s) : base(status, s) { }
    }
    public class PromptSelectionResult
    {
        internal PromptSelectionResult(IList<ObjectId> ids, PromptStatus cancelOrError = PromptStatus.Error)
        {
            if (ids != null && ids.Count > 0) { Status = PromptStatus.OK; Value = new SelectionSet(ids); }
            else Status = cancelOrError;
        }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectionSet
    {
        readonly ObjectId[] ids;
        internal SelectionSet(IEnumerable<ObjectId> ids) { this.ids = ids.ToArray(); }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    // filters on 0 type, 8 layer, 7 text style, 62 colour, all of them together (-4 "<and" .. "and>" groups add nothing to that)
    public class SelectionFilter
    {
        readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value ?? new TypedValue[0]; }

        internal bool Match(Entity e) => values.All(tv => Test(e, tv));

        static bool Test(Entity e, TypedValue tv)
        {
            string s = Convert.ToString(tv.Value);
            switch ((int)tv.TypeCode)
            {
                case 0: return WcMatch(e.DxfName, s);
                case 8: return WcMatch(e.Layer, s);
                case 7: return e is DBText t ? WcMatch(t.TextStyleName, s) : e is MText m && WcMatch(m.TextStyleName, s);
                case 62: return e.ColorIndex == Convert.ToInt32(tv.Value);
                default: return true;
            }
        }

        // AutoCAD wildcards: patterns separated by commas, * ? # @ . ~ [..]
        internal static bool WcMatch(string text, string pattern)
        {
            text = text ?? "";
            foreach (string p0 in pattern.Split(','))
            {
                string p = p0.Trim();
                bool neg = p.StartsWith("~");
                if (neg) p = p.Substring(1);
                var rx = new System.Text.StringBuilder("^");
                foreach (char c in p)
                    switch (c)
                    {
                        case '*': rx.Append(".*"); break;
                        case '?': rx.Append('.'); break;
                        case '#': rx.Append("[0-9]"); break;
                        case '@': rx.Append("[A-Za-z]"); break;
                        case '.': rx.Append("[^A-Za-z0-9]"); break;
                        // Brackets pass through as a regex class, so "[~ab]" here also matches "~"
                        // instead of excluding a and b as AutoCAD does, and a backquote is a
                        // literal character rather than AutoCAD's escape.
                        case '[': case ']': rx.Append(c); break;
                        default: rx.Append(Regex.Escape(c.ToString())); break;
                    }
                if (Regex.IsMatch(text, rx.Append('$').ToString(), RegexOptions.IgnoreCase) != neg) return true;
            }
            return false;
        }
    }

    public class InputPointContext
    {
        readonly FullSubentityPath[] picked;
        internal InputPointContext(Point3d p, FullSubentityPath[] picked) { ComputedPoint = p; this.picked = picked; }
        public Point3d ComputedPoint { get; }
        public FullSubentityPath[] GetPickedEntities() => picked;
    }
    public class PointMonitorEventArgs : EventArgs
    {
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
    }
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);
}
