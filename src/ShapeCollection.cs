/*
 * Describes a point set as offset vectors from one base point and compares such vector sets. The
 * constructor turns points into offsets from the first point, and createForEachPoint builds one
 * collection per point. bestMatchAngle estimates a rotation between two vector sets by voting on
 * angles between vectors of similar length. match counts how many vectors find a partner of close
 * length and direction.
 */
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace garsarex
{
    public class ShapeCollection
    {
        public Point3d basePt
        {
            get; set;
        }
        public List<Vector3d> listShapeVec
        {
            get; set;
        }
        public List<Point3d> listOtherPt
        {
            get; set;
        }
        public ShapeCollection(List<Point3d> pts)
        {
            basePt = new Point3d(0, 0, 0);
            listOtherPt = new List<Point3d>();
            listShapeVec = new List<Vector3d>();
            // With null or fewer than two points, basePt stays at the origin and both lists stay
            // empty. Otherwise the two lists grow in step, so index k in one matches index k in
            // the other.
            if(pts!=null && pts.Count>1)
            {
                basePt = pts[0];
                Vector3d baseVec = new Vector3d(basePt.ToArray());
                for(int i=1;i<pts.Count;i++)
                {
                    Vector3d vec1 = new Vector3d(pts[i].ToArray());
                    // Offsets shorter than 0.15 are dropped. For example, base (0,0,0) with
                    // (0.1,0,0) gives length 0.1 and is skipped, so duplicates of the base never
                    // yield near-zero vectors.
                    if(!((vec1-baseVec).Length<0.15))
                    {
                        listShapeVec.Add(vec1 - baseVec);
                        listOtherPt.Add(pts[i]);
                    }
                }
            }
        }
        /// <summary>
        /// 根据x轴将列表排序
        /// </summary>
        public void sort()
        {
            Vector3d vecX = new Vector3d(1, 0, 0);
            // The unsigned angle runs from 0 to π, so (0,1,0) and (0,-1,0) both sort as 90°. Only
            // listShapeVec is reordered; listOtherPt keeps its construction order.
            listShapeVec.Sort(delegate (Vector3d x, Vector3d y) { return x.GetAngleTo(vecX).CompareTo(y.GetAngleTo(vecX)); });
        }
        public List<Vector3d> transformVectors(double scale,double angle)
        {
            // Works on a copy, so listShapeVec itself is unchanged.
            List<Vector3d> listTemp = new List<Vector3d>(listShapeVec);
            Matrix3d matScale = Matrix3d.Scaling(scale, new Point3d(0, 0, 0));
            Matrix3d matRotate = Matrix3d.Rotation(angle, Vector3d.ZAxis, new Point3d(0, 0, 0));
            for(int i=0;i<listTemp.Count;i++)
            {
                listTemp[i] = listTemp[i].TransformBy(matScale);
                listTemp[i] = listTemp[i].TransformBy(matRotate);
            }
            return listTemp;
        }
        /// <summary>
        /// 以建筑点集中的每个点为基点分别生成形状集合
        /// </summary>
        public static List<ShapeCollection> createForEachPoint(List<Point3d> listPts)
        {
            List<ShapeCollection> listShapes = new List<ShapeCollection>();
            Point3d ptZero = new Point3d(0, 0, 0);
            // Sorts the caller's list in place by distance from the origin.
            listPts.Sort(delegate (Point3d x, Point3d y) { return x.DistanceTo(ptZero).CompareTo(y.DistanceTo(ptZero)); });
            for(int i=0;i<listPts.Count;i++)
            {
                List<Point3d> listTemp = new List<Point3d>();
                // Point i goes first so the constructor takes it as the base. n points give n
                // collections.
                listTemp.Add(listPts[i]);
                for(int j=0;j<listPts.Count;j++)
                {
                    if(i!=j)
                    {
                        listTemp.Add(listPts[j]);
                    }
                }
                ShapeCollection temp = new ShapeCollection(listTemp);
                listShapes.Add(temp);
            }
            return listShapes;
        }
        /// <summary>
        /// 计算匹配到数量最大的相对角度距离
        /// </summary>
        public static int bestMatchAngle(List<Vector3d> src,List<Vector3d>sel,ref double dRA,double eps_L=0.05,double eps_A=0.05)
        {
            if(src==null||sel==null)
            {
                return 0;
            }
            if(src.Count==0||sel.Count==0)
            {
                return 0;
            }
            // Sorts the caller's src in place, longest first.
            src.Sort(delegate (Vector3d x, Vector3d y) { return y.Length.CompareTo(x.Length); });

            //记录符合的线段
            List<List<Vector3d>> listIndex = new List<List<Vector3d>>();
            //记录符合的角度码值
            List<List<double>> listAngle = new List<List<double>>();
            //所有角度
            List<double> listAll = new List<double>();
            for (int i = 0; i < src.Count; i++)
            {
                listIndex.Add(new List<Vector3d>());
                listAngle.Add(new List<double>());
                foreach(Vector3d vec in sel)
                {
                    if(Math.Abs(src[i].Length-vec.Length)<eps_L)
                    {
                        listIndex[i].Add(vec);
                        // The signed angle about Z runs from 0 to 360 degrees, so opposite turns
                        // differ. Each length-matched pair adds one candidate angle.
                        double angle = src[i].GetAngleTo(vec, Vector3d.ZAxis) / Math.PI * 180;
                        listAngle[i].Add(angle);
                        listAll.Add(angle);
                    }
                }
            }
            //最大匹配分数
            int iScore = 0;
            dRA = 0;
            // Each candidate angle is a vote. A src vector counts once if any of its angles lies
            // within eps_A degrees, and the 360 test joins values near 0 and 360. Example: src
            // lengths 5 and 3, sel lengths 5.02 and 3.01, both turned 90°, give a score of 2 and
            // dRA of π/2.
            foreach(double d in listAll)
            {
                int iCountCurrent = 0;
                for(int i=0;i<listAngle.Count;i++)
                {
                    for(int j=0;j<listAngle[i].Count;j++)
                    {
                        if(Math.Abs(d-listAngle[i][j])<eps_A||360-Math.Abs(d-listAngle[i][j])<eps_A)
                        {
                            iCountCurrent++;
                            break;
                        }
                    }
                }
                // Strictly greater, so on ties the first candidate found is kept.
                if(iCountCurrent>iScore)
                {
                    dRA = d / 180 * Math.PI;
                    iScore = iCountCurrent;
                }
            }
            return iScore;
        }
        /// <summary>
        /// 判断两个向量集是否能匹配，匹配数量为用户选择数量，单个匹配项最小距离误差为0.1，角度误差为0.3度
        /// </summary>
        public static int match(List<Vector3d> src,List<Vector3d> sel,double eps_L=0.1,double eps_A=0.3)
        {
            if (src == null || sel == null)
            {
                return 0;
            }
            if (src.Count == 0 || sel.Count == 0)
            {
                return 0;
            }
            // Matched entries are removed from this copy, so each sel vector pairs with at most
            // one src vector.
            List<Vector3d> listTemp = new List<Vector3d>(sel);
            //记录符合的数量 index:-1 表示不符合
            List<int> index = new List<int>();
            for(int i=0;i<src.Count;i++)
            {
                Vector3d vecCurrent = src[i];
                double _A = -1;
                double _L = -1;
                int iIndex = -1;
                for(int j=0;j<listTemp.Count;j++)
                {
                    Vector3d vec = listTemp[j];
                    double _L1 = Math.Abs(vec.Length - vecCurrent.Length);
                    double _A1 = Math.Abs(vec.GetAngleTo(vecCurrent))*180/Math.PI;
                    if(_L1<eps_L && _A1 < eps_A)
                    {
                        //说明匹配
                        if(iIndex==-1)
                        {
                            _A = _A1;
                            _L = _L1;
                            iIndex = j;
                        }
                        else
                        {
                            // A later candidate replaces the current one only if it is no worse in
                            // both length and angle. Example: for src (10,0,0), (10.05,0,0) is off
                            // 0.05 in length and 0° in angle, and (10,0.01,0) is off about 0 and
                            // 0.057°. Neither wins both, so the first stays.
                            if(_L>=_L1 && _A>=_A1)
                            {
                                _L = _L1;
                                _A = _A1;
                                iIndex = j;
                            }
                        }
                    }
                }
                index.Add(iIndex)
                    ;
                if (iIndex != -1)
                {
                    listTemp.RemoveAt(iIndex);
                }
            }
            // Counts src vectors that found a partner; -1 marks the rest.
            return index.Count(x=>x!=-1);
        }
    }
}
