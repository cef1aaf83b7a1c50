/*
 * Models one axis label in an AutoCAD drawing: a circle bubble, its label text, and the axis line
 * it belongs to. The bubble and text come either from a loose circle and text (fillCircleText) or
 * from a block reference (fillBR). fitAxis must run after one of those fills, because it returns
 * early while the text is blank or the circle radius is below 0.001. It then picks a nearby line
 * on layer DOTE as the axis. Equals compares the text and the chosen axis's object id.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using DotNetARX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace garsarex
{
    public class GARSAREXAxis
    {
        /// <summary>
        /// 轴网文件的名称
        /// </summary>
        public string docName { get; set; }
        /// <summary>
        /// Id handed to the constructor; it is stored and nothing else here reads it.
        /// </summary>
        public ObjectId objId { get; set; }
        /// <summary>
        /// 是否在块中
        /// </summary>
        public bool inBR { get; set; }
        /// <summary>
        /// 轴号内容
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 轴号
        /// </summary>
        public Circle circle { get; set; }
        /// <summary>
        /// 轴线
        /// </summary>
        public Line axis { get; set; }
        /// <summary>
        /// Id of the drawing entity behind the chosen axis, which is the polyline's id when the
        /// axis was built from a two-vertex polyline.
        /// </summary>
        public ObjectId axisObjId { get; set; }
        /// <summary>
        /// Chord where the chosen axis crosses the circle, or null when none of the lines tested
        /// touches it.
        /// </summary>
        public Line interLine { get; set; }


        /// <summary>
        /// The text starts empty, so fitAxis does nothing until a fill method has run.
        /// </summary>
        public GARSAREXAxis(ObjectId id)
        {
            objId = id;
            inBR = true;
            text = "";
            circle = new Circle();
            axis = null;
            interLine = null;
            docName = "";
        }

        public void fillCircleText(Circle c, DBText t)
        {
            circle = c.Clone() as Circle;
            text = t.TextString;
            inBR = false;
        }

        /// <summary>
        /// Opens objects with GetObject, so it needs an active transaction.
        /// </summary>
        public void fillBR(BlockReference br, Editor ed)
        {
            BlockTableRecord blkRecord = br.BlockTableRecord.GetObject(OpenMode.ForRead) as BlockTableRecord;
            if (blkRecord==null)
            {
                return;
            }
            inBR = false;
            Vector3d BRPtVtr;
            double circleScale, brRotation;
            // Offset from the block definition origin to the insertion point, applied last to move
            // the circle into place.
            BRPtVtr = blkRecord.Origin.GetVectorTo(br.Position);
            // Only the Z scale factor is used, as a uniform scale.
            circleScale = br.ScaleFactors[2];
            brRotation = br.Rotation;
            // Each circle in the definition overwrites the previous one, so the last circle found
            // wins.
            foreach (ObjectId id in blkRecord)
            {
                Entity ent = id.GetObject(OpenMode.ForRead) as Entity;
                if (ent == null)
                {
                    continue;
                }
                if (ent.GetType() != typeof(Circle))
                {
                    continue;
                }
                circle = ent.Clone() as Circle;
                // Scale and rotate about the definition origin before the displacement, so both
                // act on definition coordinates; the rotation axis is the current UCS Z axis.
                circle.TransformBy(Matrix3d.Scaling(circleScale, blkRecord.Origin));
                Matrix3d matrix = ed.CurrentUserCoordinateSystem;
                CoordinateSystem3d coordinateSystem = matrix.CoordinateSystem3d;
                circle.TransformBy(Matrix3d.Rotation(brRotation, coordinateSystem.Zaxis, blkRecord.Origin));
                circle.TransformBy(Matrix3d.Displacement(BRPtVtr));
            }
            // inBR ends true only if an attribute tagged A (case-insensitive) is found.
            foreach (ObjectId attId in br.AttributeCollection)
            {
                AttributeReference att = attId.GetObject(OpenMode.ForRead) as AttributeReference;
                if (att.Tag.ToUpper()!="A")
                {
                    continue;
                }
                text = att.TextString;
                inBR = true;
                break;
            }
        }
        public void fitAxis(List<Line> listpls, List<Polyline> listPoly)
        {
            if (text.IsNullOrWhiteSpace() || circle.Radius < 0.001 || listpls == null || listPoly == null)
            {
                return;
            }
            List<Line> listAxis = listpls.FindAll(x => x.Layer.ToUpper() == "DOTE");
            Dictionary<Line, ObjectId> lineIds = new Dictionary<Line, ObjectId>();
            foreach (Line pl in listAxis)
            {
                lineIds.Add(pl, pl.ObjectId);
            }
            // Open two-vertex polylines on DOTE become new Line objects, and lineIds records the
            // polyline id that such a Line lacks.
            foreach (Polyline pd in listPoly)
            {
                if (pd.NumberOfVertices!=2||pd.Closed||pd.Layer.ToUpper()!="DOTE")
                {
                    continue;
                }
                Line line = new Line(pd.GetPoint3dAt(0), pd.GetPoint3dAt(1));
                listAxis.Add(line);
                lineIds.Add(line, pd.ObjectId);
            }
            // Orders candidates by whichever endpoint lies closer to the circle center.
            listAxis.Sort((x, y) =>
                Math.Min(x.StartPoint.DistanceTo(circle.Center), x.EndPoint.DistanceTo(circle.Center)).
            CompareTo(Math.Min(y.StartPoint.DistanceTo(circle.Center), y.EndPoint.DistanceTo(circle.Center))));
            if (listAxis.Count == 0)
            {
                return;
            }
            Line aLine = listAxis.First();
            Tolerance TOL = new Tolerance(0.1, 0.1);
            interLine = null;
            int index = -1;
            for (int i = 0; i < listAxis.Count; i++)
            {
                // Only the five nearest candidates are tested against the circle.
                if (i >= 5)
                {
                    break;
                }
                Line loopA = listAxis[i];
                Line2d pln = new Line2d();
                Point3dCollection interPts = new Point3dCollection();
                loopA.IntersectWith(circle, Intersect.OnBothOperands, interPts, IntPtr.Zero, IntPtr.Zero);
                // Keeps the longest chord: if the first line cuts a 2-unit chord and the third a
                // 3-unit chord, index becomes 2.
                if (interPts.Count > 1)
                {
                    if (index == -1 || interLine == null)
                    {
                        index = i;
                        interLine = new Line(interPts[0], interPts[1]);
                    }
                    if (interLine.Length < interPts[0].DistanceTo(interPts[1]))
                    {
                        index = i;
                        interLine = new Line(interPts[0], interPts[1]);
                    }
                }
                else  if (interPts.Count==1)
                {
                    // A single touching point gives a zero-length chord.
                    if (index == -1 || interLine == null)
                    {
                        index = i;
                        interLine = new Line(interPts[0], interPts[0]);
                    }
                    if (interLine.Length < interPts[0].DistanceTo(interPts[0]))
                    {
                        index = i;
                        interLine = new Line(interPts[0], interPts[0]);
                    }
                }
            }
            // With no intersection, the nearest line is used and interLine stays null.
            if (index!=-1)
            {
                axis = listAxis[index].Clone() as Line;
            }
            else
            {
                axis = listAxis[0].Clone() as Line;
                interLine = null;
            }
            Line found = listAxis[index != -1 ? index : 0];
            axisObjId = found.ObjectId;
            // Lines taken from listpls map to their own ids; converted polylines map to the
            // polyline id.
            if (lineIds.ContainsKey(found))
            {
                axisObjId = lineIds[found];
            }
        }
        public override bool Equals(object obj)
        {
            GARSAREXAxis _obj=obj as GARSAREXAxis;
            // An object whose text is blank or whose axis was never set is never equal to
            // anything.
            if (_obj==null||_obj.text.IsNullOrWhiteSpace()||_obj.axis==null)
            {
                return false;
            }
            return text==_obj.text&&axisObjId==_obj.axisObjId;
        }
    }
}
