// Stand-in for AutoCAD's Autodesk.AutoCAD.Colors: colours by index (ByLayer 256, ByBlock 0, ACI 1..255).
using System;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod : byte { ByLayer = 192, ByBlock = 193, ByColor = 194, ByAci = 195, ByPen = 196, Foreground = 197, LayerOff = 198, LayerFrozen = 199, None = 200 }

    public sealed class Color : Autodesk.AutoCAD.Runtime.RXObject
    {
        Color(ColorMethod m, short i) { ColorMethod = m; ColorIndex = i; }
        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public bool IsByLayer { get { return ColorIndex == 256; } }
        public bool IsByBlock { get { return ColorIndex == 0; } }
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorMethod == ColorMethod.ByLayer) colorIndex = 256;
            else if (colorMethod == ColorMethod.ByBlock) colorIndex = 0;
            else if (colorIndex == 256) colorMethod = ColorMethod.ByLayer;
            else if (colorIndex == 0) colorMethod = ColorMethod.ByBlock;
            else if (colorMethod == ColorMethod.ByColor) colorMethod = ColorMethod.ByAci;
            return new Color(colorMethod, colorIndex);
        }
        public override bool Equals(object obj) { var c = obj as Color; return c != null && c.ColorIndex == ColorIndex; }
        public override int GetHashCode() { return ColorIndex; }
        public override string ToString() { return IsByLayer ? "BYLAYER" : IsByBlock ? "BYBLOCK" : ColorIndex.ToString(); }
    }
}
