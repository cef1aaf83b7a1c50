/*
 * Builds a new closed Polyline from one boundary loop of a hatch, copying every bulge vertex of
 * that loop in order; a hatch with no loops yields an empty polyline that is not closed.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace garsarex
{
    public partial class ghcl3
    {
        /// <summary>
        /// 填充边界转为闭合多段线：取第一个类型符合loopType（1外部 2多段线）的边界，没有则取第一个边界
        /// </summary>
        public static Polyline GetHatchPolyline(Hatch hatch, int loopType)
        {
            Polyline pl = new Polyline();
            if (hatch.NumberOfLoops == 0)
                return pl;
            HatchLoop loop = hatch.GetLoopAt(0);
            for (int i = 0; i < hatch.NumberOfLoops; i++)
            {
                HatchLoop hl = hatch.GetLoopAt(i);
                // The bitwise AND lets loopType combine flags, so 3 accepts a loop whose type has
                // bit 1 or bit 2 set; only loops held in polyline form can be picked here.
                if (hl.IsPolyline && ((int)hl.LoopType & loopType) != 0)
                {
                    loop = hl;
                    break;
                }
            }
            int n = 0;
            // Bulges are copied so arc segments stay arcs; start and end widths are set to 0.
            foreach (BulgeVertex v in loop.Polyline)
            {
                pl.AddVertexAt(n++, v.Vertex, v.Bulge, 0, 0);
            }
            pl.Closed = true;
            return pl;
        }
    }
}
