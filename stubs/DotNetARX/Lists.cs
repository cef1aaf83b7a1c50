// Stands in for DotNetARX's TypedValueList, Point3dList, ObjectIdList and MessageFilter: written from how src/ uses them.
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace DotNetARX
{
    public class TypedValueList : List<TypedValue>
    {
        public TypedValueList(params TypedValue[] args)
        {
            AddRange(args);
        }

        public void Add(int typeCode, object value)
        {
            Add(new TypedValue(typeCode, value));
        }

        public void Add(DxfCode typeCode, object value)
        {
            Add(new TypedValue((int)typeCode, value));
        }

        public static implicit operator TypedValue[](TypedValueList src)
        {
            return src?.ToArray();
        }

        public static implicit operator ResultBuffer(TypedValueList src)
        {
            return src == null ? null : new ResultBuffer(src.ToArray());
        }

        public static implicit operator TypedValueList(ResultBuffer src)
        {
            return src == null ? null : new TypedValueList(src.AsArray());
        }
    }

    public class Point3dList : List<Point3d>
    {
        public static implicit operator Point3dCollection(Point3dList src)
        {
            return new Point3dCollection(src.ToArray());
        }
    }

    public class ObjectIdList : List<ObjectId>
    {
        public static implicit operator ObjectIdCollection(ObjectIdList src)
        {
            return new ObjectIdCollection(src.ToArray());
        }

        public static implicit operator ObjectIdList(ObjectId[] src)
        {
            ObjectIdList list = new ObjectIdList();
            list.AddRange(src);
            return list;
        }
    }

    //remembers the last key pressed (e.g. Esc), so that long loops can stop
    public class MessageFilter : IMessageFilter
    {
        public Keys KeyName { get; set; }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == 0x0100) //WM_KEYDOWN
                KeyName = (Keys)(int)m.WParam & Keys.KeyCode;
            return false;
        }
    }
}
