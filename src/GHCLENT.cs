/*
 * Wraps one AutoCAD entity, identified by its ObjectId, together with the planning attributes
 * attached to it. readEntity, and readBlock for block references, fill the geometry fields
 * (position, vertex and corner-point lists, closed and open outline lists, dimension end points)
 * from the open database. readTag and writeTag move the attribute fields to and from a single
 * semicolon-joined string kept as extended data under ghcl_appname, with the type stored as a
 * numeric code through convertTypeCode. The type string drives the is-predicates, which gate the
 * point tests and the two point-number block creators. Every read goes through ObjectId.GetObject,
 * so callers must hold an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetARX;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;

namespace garsarex
{
    public class GHCLENT
    {
        /// <summary>
        /// Registered application name for every tag read or written here; readTagFields only finds
        /// tags stored under this exact name.
        /// </summary>
        private static string ghcl_appname = "ghcl6";

        #region 常量
        //类型为幢名
        public static string type_zh = "幢名";
        //类型为总图坐标
        public static string type_ghdh = "总图坐标";
        //类型为定位点号
        public static string type_dwdh = "定位点号";
        //类型为标注
        public static string type_dim = "距离标注";
        //类型为其他标注
        public static string type_dimother = "其他标注";
        //单体构面轴线
        public static string type_building_single_axis = "单体构面轴线";
        /// <summary>
        /// Type for supplementary outlines of a single-building drawing; isBuildingSingle accepts
        /// it together with type_building_single_axis.
        /// </summary>
        public static string type_building_single_out = "单体补充线";

        /// <summary>
        /// Type that setBuildingType assigns; getLayer maps it to layer_dw_axis, and
        /// pointInExtents, pointOnBuilding and createNearestCHDH all accept it.
        /// </summary>
        public static string type_building_axis = "幢位置相关（总图）";
        //单体图中的框
        public static string type_originlocateline = "轴线或幢位置参照线（单体）";

        //控制线
        public static string type_kzx = "控制线";
        //用地红线
        public static string type_ydhx = "用地红线";
        //围墙线
        public static string type_wqx = "围墙线";

        //现状建筑
        public static string type_currentbuilding = "现状建筑";

        /// <summary>
        /// Stored as code 14 by convertTypeCode; the next constant is code 15.
        /// </summary>
        public static string type_noprint = "纳入不打印层";
        public static string type_asistprint = "纳入仅打印层";

        /// <summary>
        /// Stored as code 0, the first entry in convertTypeCode's list.
        /// </summary>
        public static string type_axis_pos = "轴线标号";

        /// <summary>
        /// Codes 16 and 17 belong to this constant and the next one.
        /// </summary>
        public static string type_building_single_extent = "单体图单幢范围";
        public static string type_building_single_Level = "单体图单幢层次号";

        //幢名图层
        public static string layer_zh = "_幢名";
        //点号的图层
        public static string layer_dw_dh = "_定位_点号";
        //轴线集合图层
        public static string layer_dw_axis = "_定位_单体构面线";

        public static string layer_dw_out = "_定位_单体补充线";

        //围墙中心线图层
        public static string layer_dw_wqx = "_定位_围墙中心线";

        //规划控制线
        public static string layer_ghkzx = "_规划控制线";
        //红线图边界图层
        public static string layer_ydhx = "_用地红线";
        //现状建筑
        public static string layer_currentbuilding = "_原有建筑";
        //标注
        public static string layer_dw_dim = "_定位_标注";

        public static string layer_dw_noprint = "_定位_辅助-不打印";

        public static string layer_dw_asistprint = "_定位_辅助-打印";

        public static string name_kzx = "**控制线**";
        public static string name_wall = "**围墙**";
        public static string name_road = "**道路**";
        #endregion

        /// <summary>
        /// Sets every string attribute to empty text and every list to a new empty list, so the
        /// read, tag and compare methods can append and compare without null checks. Only handle
        /// and objId come from the argument. Members not set here, such as pExLine, classType,
        /// listAxisPos and alias, stay null until a read or a caller fills them.
        /// </summary>
        public GHCLENT(ObjectId objid)
        {
            type = "";
            text = "";
            zh = "";
            dh = "";
            dim1 = "";
            dim2 = "";
            dimout = 0;
            dim1out = 0;
            dim2out = 0;
            dimToTable = false;
            explain = "";
            axis = "";
            dimpos = "";
            xx = "";
            yy = "";
            layerName = "";
            direction = "";
            area = 0.0;
            rotation = 0.0;
            handle = objid.Handle.ToString();
            handleold = "";
            handlesrc = "";
            filepath = "";
            filename = "";
            // This second assignment wins, so a fresh object reports layer "0" until readEntity
            // copies the real layer.
            layerName = "0";
            btrName = "";
            pClosed = false;
            position = new Point3d();
            hasX = false;
            hasY = false;
            // The id every later read, tag write and point-number insertion refers to; the creator
            // methods replace it on the object they return.
            objId = objid;
            textInCircle = false;
            hasAttrInBR = false;
            listNoneClosedPlines = new List<Polyline>();
            listClosedPlines = new List<Polyline>();
            listArcs = new List<Arc>();
            listPoints = new List<Point3d>();
            listLocatePts = new List<Point3d>();
            listVertex = new List<Point3d>();
            listIntersectionPts = new List<Point3d>();
            comparedis = 0;
        }

        public bool inBlock { get; set; }
        public ObjectId objId { get; set; }
        public string handle { get; set; }

        public ObjectId brcdId { get; set; }

        public ObjectId brefId { get; set; }

        public ObjectId entId { get; set; }

        public string btrName { get; set; }
        
        public string text { get; set; }
        public double textHeight { get; set; }
        public double rotation { get; set; }
        public string layerName { get; set; }
        //"classType",偏重的是获取的原始图元，Text/BlockReference/Polyline
        public Type classType { get; set; }
        /// <summary>
        /// Set only for closed polylines in readEntity and for the rectangle around axis geometry
        /// in readBlock; it stays 0 otherwise.
        /// </summary>
        public double area { get; set; }
        /// <summary>
        /// Base point of the block definition, set by readBlock; transformBlockPolyline scales and
        /// rotates about it, so it must be set before that method runs.
        /// </summary>
        public Point3d origin { get; set; }

        /// <summary>
        /// First vertex for polylines, start point for lines, first extension point for dimensions,
        /// centre for circles and arcs, insertion point for texts and blocks.
        /// </summary>
        public Point3d position { get; set; }
        /// <summary>
        /// For a polyline, a clone of the entity; for a line, a new two-vertex polyline; for an
        /// axis block, the margin rectangle built in readBlock. None of these is added to the
        /// database here.
        /// </summary>
        public Polyline pExLine { get; set; }
        /// <summary>
        /// Copied from the polyline's own Closed flag in readEntity; isSame requires both objects
        /// to agree on it.
        /// </summary>
        public bool pClosed { get; set; }
        public List<Polyline> listNoneClosedPlines { get; set; }
        public List<Polyline> listClosedPlines { get; set; }
        public List<Arc> listArcs { get; set; }
        public List<Point3d> listPoints { get; set; }
        /// <summary>
        /// Corner points from getLocatePoints for polylines, or the deduplicated listPoints for
        /// blocks.
        /// </summary>
        public List<Point3d> listLocatePts { get; set; }
        public List<Point3d> listVertex { get; set; }
        /// <summary>
        /// Intersections of pairs of two-vertex axis lines, filled only by readBlock.
        /// </summary>
        public List<Point3d> listIntersectionPts { get; set; }

        //takes priority over existing extended area type (classtype)
        public bool textInCircle { get; set; }
        //takes priority over existing extended area type (classtype)
        public bool layerAxisInBR { get; set; }
        //XY三要素是否已经都有数据
        public bool hasAttrInBR { get; set; }

        //进一步辨识该Gh点在区域内
        //每个单体生成的坐标对象可能要经过该模型的二次辨识
        public List<GHCLENT> listAxisPos { get; set; }

        //for Dimension
        public Point3d point1 { get; set; }
        //for Dimension
        public Point3d point2 { get; set; }
        //for Dimension
        public string direction { get; set; }
        //for Dimension
        public double distance { get; set; }
        //order数据解释：针对于道路名称而言，1最近，2次近，以此类推
        //order数据解释：针对于单体轴网而言，0-55 X，56-127 Y
        public int order { get; set; }

        //桥身楼身单体命名，形如 桥身1，楼身1B，桥身2A
        public string alias { get; set; }

        #region 各个特征值

        //ZH字段
        public string zh { get; set; }

        //DH字段
        public string dh { get; set; }

        //TYPE字段
        public string type { get; set; }

        //DIM字段
        public string dim1 { get; set; }
        /// <summary>
        /// Second dimension text, written and read under the tag key "dim2".
        /// </summary>
        public string dim2 { get; set; }

        //EXPLAIN字段
        public string explain { get; set; }

        //axis 字段
        public string axis { get; set; }


        //兄弟幢Zh,暂时没有用处
        public string zhAnother { get; set; }

        //dimText是否需要导出到用地表格中
        public bool dimToTable { get; set; }

        //dimpos字段
        public string dimpos { get; set; }
        public double dimRealDis { get; set; }

        //缘起：将dwg直接转换为shapefile,读不到中文标注，只能转换为中文标注属性，所以写入属性文件
        public string filepath { get; set; }
        public string filename { get; set; }

        //相似度判断的因子，浮点型
        public double comparedis { get; set; }   


        /// <summary>
        /// Stored as integers in tags; readTag parses them with Convert.ToInt32, so non-numeric
        /// stored text throws there.
        /// </summary>
        public int dimout { get; set; }

        public int dim1out { get; set; }

        public int dim2out { get; set; }

        /// <summary>
        /// Set by readXY when an X part is found; the block overload resets it first, the text
        /// overload does not.
        /// </summary>
        public bool hasX { get; set; }

        /// <summary>
        /// Holds the drawing Y value: createNearestCHDH stores ghPt.Y here and ghPt.X in yy, and
        /// getDHPosition swaps them back.
        /// </summary>
        public string xx { get; set; }

        public bool hasY { get; set; }

        public string yy { get; set; }

        public string handlex { get; set; }

        public string handley { get; set; }

        public string handlexy { get; set; }


        //模型链接时对对象链接的描述
        public string handleold { get; set; }
        /// <summary>
        /// Handle of the linked source entity; setSelfHanleSrc keeps the previous value in
        /// handleold before replacing it.
        /// </summary>
        public string handlesrc { get; set; }
        

        #endregion

        /// <summary>
        /// Maps classType to a display label. Block references and polylines get fixed labels, with
        /// polylines split by pClosed; any other set type gives its CLR type name, and an unset
        /// classType gives the default label.
        /// </summary>
        public string getClassName()
        {
            string ret = "无";
            
            if (classType == typeof(BlockReference))
            {
                ret = "块参照";
            }
            else if (classType == typeof(Polyline))
            {
                if (pClosed)
                    ret = "闭合多段线";
                else
                    ret = "非闭合多段线";
            }
            else
            {
                if (classType != null)
                    ret = classType.Name;
            }

            return ret;
        }

        //取得DH坐标
        public Point3d getDHPosition()
        {
            return new Point3d(Convert.ToDouble(yy),Convert.ToDouble(xx),0);
        }

        //取得resultelement的属性值
        public void readXY(DBText t)
        {
            // Splits the upper-cased text on commas and reads any part that begins with X or Y.
            // TrimStart removes every leading letter and then every leading '='. Example:
            // "x=123.4,y=56.7" gives xx "123.4" and yy "56.7". A part with a leading space, such
            // as " Y=56.7", matches neither test. Later parts overwrite earlier ones.
            if (t == null)
                return;
           
            string[] strs = t.TextString.ToUpper().Split(",".ToCharArray());
            foreach (string str in strs)
            {
                if(str.StartsWith("X")|| str.StartsWith("X="))
                {
                    string newstr = str.TrimStart("X".ToCharArray());
                    newstr = newstr.TrimStart("=".ToCharArray());
                    hasX = true;
                    xx = newstr;
                }
                else if (str.StartsWith("Y")|| str.StartsWith("Y="))
                {
                    string newstr = str.TrimStart("Y".ToCharArray());
                    newstr = newstr.TrimStart("=".ToCharArray());
                    hasY = true;
                    yy = newstr;
                }
            }
        }


        //取得resultelement的属性值
        public void readXY(BlockReference br)
        {
            // Scans every attribute of the block reference. Unlike the text overload, a value
            // matches when it contains X or Y anywhere, and only leading letters and '=' are
            // trimmed. Example: an attribute "X=3.5" gives xx "3.5" and hasX true. A value
            // containing both letters sets both fields, and later attributes overwrite earlier
            // ones.
            hasX = false;
            hasY = false;
            string sx = "";
            string sy = "";

            AttributeReference attribute = new AttributeReference();

            foreach (ObjectId attributeid in br.AttributeCollection)
            {
                DBObject obj = attributeid.GetObject(OpenMode.ForRead);
                attribute = obj as AttributeReference;
                string strcontent = attribute.TextString.ToUpper();

                
                if (strcontent.Contains("X"))
                {
                    string newstr = strcontent.TrimStart("X".ToCharArray());
                    sx = newstr.TrimStart("=".ToCharArray());
                    hasX = true;
                    xx = sx;
                }

                if (strcontent.Contains("Y"))
                {
                    string newstr = strcontent.TrimStart("Y".ToCharArray());
                     sy = newstr.TrimStart("=".ToCharArray());
                     hasY = true;
                     yy = sy;
                }
                
            }
            
        }


        
        /// <summary>
        /// Returns the layer an object of this type belongs on: layer_dw_axis for building-axis
        /// objects, layer_dw_dh for point numbers, and the current layerName for every other type.
        /// </summary>
        public string getLayer()
        {
            string layer = layerName;
            if(type == type_building_axis)
            {
                layer = layer_dw_axis;
            }
            else if(type == type_dwdh)
            {
                 layer = layer_dw_dh;
            }
            return layer;
        }

        /// <summary>
        /// Reads the entity and fills fields according to its exact runtime type. GetType equality
        /// is used, so subclasses of the listed classes fall through and only get handle, layerName
        /// and classType. listPoints, listVertex and listArcs are not cleared at the top, so the
        /// Line and Arc branches add to whatever those lists already hold.
        /// </summary>
        public void readEntity()
        {
            // When the id is not an entity the method returns at once and every field keeps its
            // previous value.
            Entity ent = objId.GetObject(OpenMode.ForRead) as Entity;
            if (ent == null)
                return;
            handle = objId.Handle.ToString();
            
            layerName = ent.Layer;
            // Set to the exact runtime type before branching, so types not handled below still
            // report their own class name through getClassName.
            classType = ent.GetType();
            listClosedPlines.Clear();
            listNoneClosedPlines.Clear();

            //类型为文本的图元，得到基本信息：文本内容和位置
            if (typeof(DBText) == ent.GetType())
            {
                DBText text_ = ent as DBText;
                text = text_.TextString;
                textHeight = text_.Height;
                classType = typeof(DBText);
                position = text_.Position;
                rotation = text_.Rotation;
            }
            else if (typeof(BlockReference) == ent.GetType())
            {
                BlockReference br = ent as BlockReference;
                classType = typeof(BlockReference);
                position = br.Position; //start point
                btrName = br.BlockName;
                rotation = br.Rotation;
            }
            else if (typeof(Polyline) == ent.GetType())
            {
                classType = typeof(Polyline);
                // Working on a clone means forcing Closed and keeping the outline below never
                // touches the database object.
                pExLine = ent.Clone() as Polyline;// copy the extended boundry line
                this.pClosed = pExLine.Closed;

                this.listPoints.Clear();
                for (int i = 0; i < pExLine.NumberOfVertices; i++)
                {
                    listPoints.Add(pExLine.GetPoint3dAt(i));
                }


                this.listLocatePts.Clear();
                // Corner points come out only for closed polylines with at least three vertices;
                // open polylines add none.
                this.listLocatePts.AddRange(getLocatePoints(pExLine));

                if (listPoints.Count > 0)
                {
                    position = listPoints.First();
                }

                listVertex.Clear();
                listVertex.AddRange(listPoints);

                //对于闭合多段线，也需要将新的图元对象添加到listClosedPlines集合中
                if (pExLine.Closed)
                {
                    //重新将线段SetClose，防止在多段线的头尾没重复的情况下不能准确计算
                    //当原图元ClosedBulgeLine属性为默认的false, 判断出的Closed也是false
                    //与原图元具备一致性
                    pExLine.Closed = true;
                    // For an open polyline area is left unchanged, which is 0 on a fresh object.
                    area = pExLine.Area;
                    listClosedPlines.Add(pExLine);
                }
                else
                {
                    listNoneClosedPlines.Add(pExLine);
                }
            }
            else if (typeof(AlignedDimension) == ent.GetType())
            {
                AlignedDimension algndim = ent as AlignedDimension;
                classType = typeof(AlignedDimension);
                point1 = algndim.XLine1Point;
                point2 = algndim.XLine2Point;
                position = point1;
                double dx = point1.X - point2.X;
                double dy = point1.Y - point2.Y;
                // Straight distance between the extension-line points, used when the text read
                // below fails. Example: (0,0) and (3,4) give 5.
                distance = System.Math.Sqrt(dx * dx + dy * dy);

                //Dimension对象查询过程的优化,，读取写作dimtext,之前的dwgprojectmanager将文本都直接写在dimtext 当中
                //read the real measurement
                try
                {
                    // A blank DimensionText means the measured value is taken; any other text must
                    // parse as a number. Example: "12.50" gives 12.5, while "<>" throws. Every
                    // exception is swallowed, leaving the straight distance computed above.
                    bool wasWrite = algndim.IsWriteEnabled;
                    if (!wasWrite) algndim.UpgradeOpen();
                    distance = string.IsNullOrWhiteSpace(algndim.DimensionText) ? algndim.Measurement : Convert.ToDouble(algndim.DimensionText);
                    if (!wasWrite) algndim.DowngradeOpen();
                }
                catch (System.Exception e)
                {
                }
            }
            else if (typeof(Line) == ent.GetType())
            {
                // CreatePolyline is the DotNetARX extension, and it builds a two-vertex outline
                // used by the point tests. pClosed stays false and area is not set for lines.
                Line line = ent as Line;
                pExLine = new Polyline();
                Point3dCollection pts = new Point3dCollection(new [] { line.StartPoint, line.EndPoint });
                pExLine.CreatePolyline(pts);

                listPoints.Add(line.StartPoint);
                listPoints.Add(line.EndPoint);
                listVertex.Clear();
                listVertex.AddRange(listPoints);

                //对于非闭合的多段线，需将多段线添加到listNoneClosedPlines集合中   --- 只有第一个和最后一个的线段信息有用
                
                listNoneClosedPlines.Add(pExLine);

                position = line.StartPoint;
            }
            else if (typeof(Circle) == ent.GetType())
            {
                Circle circle = ent as Circle;
                position = circle.Center;
            }
            else if (typeof(Arc) == ent.GetType())
            {
                // The arc kept here is the object opened in this call, not a clone.
                Arc arc = ent as Arc;
                position = arc.Center;
                this.listArcs.Add(arc);
            }
        }


        /// <summary>
        /// Applies a block insertion to a polyline given in block coordinates. It scales about
        /// origin, rotates about origin around the current UCS Z axis, then translates by Vec3d.
        /// Pivoting before the move keeps the base point fixed; moving first would shift the pivot.
        /// Example: origin (0,0), scale 2, rotation 0, Vec3d (100,50): vertex (1,1) goes to (2,2)
        /// and then (102,52). The polyline is changed in place and the same instance is returned.
        /// </summary>
        public Polyline transformBlockPolyline(Editor ed, double scale, double rotation, Vector3d Vec3d, Polyline pl)
        {
            //图块参照：缩放变换，比例变换，位移变换
            pl.TransformBy(Matrix3d.Scaling(scale, origin));
            Matrix3d matrix = ed.CurrentUserCoordinateSystem;
            CoordinateSystem3d cs = matrix.CoordinateSystem3d; //前面已经基本转换为xy平行的情况，因此提取XY平面法向向量没有问题
            pl.TransformBy(Matrix3d.Rotation(rotation, cs.Zaxis, origin));
            pl.TransformBy(Matrix3d.Displacement(Vec3d));
            return pl;
        }

        /// <summary>
        /// 得到block的horigin insert位置
        /// 如果block scale了， insert。origin，matries
        /// 通过块中构件得到 总图 中的构件，图块插入比例的变换也影响真实坐标的变换
        /// </summary> 
        public void readBlock(Editor ed)
        {
            // readEntity runs first and supplies position, rotation and layer. It also clears both
            // outline lists, which this method then refills.
            readEntity();
            Entity ent = objId.GetObject(OpenMode.ForRead) as Entity;
            // A non-block entity returns here after readEntity has filled its fields; an id that
            // is not an entity makes ent null, and GetType then throws.
            if (typeof(BlockReference) != ent.GetType())
                    return;

            BlockReference br = ent as BlockReference;
            BlockTableRecord btr = br.BlockTableRecord.GetObject(OpenMode.ForRead) as BlockTableRecord;
            if (btr == null)
                return;
            // Replaces the name readEntity stored with the name of the block definition itself.
            btrName = btr.Name;
            origin = btr.Origin;//块参照基点，相对于块定义原点

            // Clears derived results so that repeated reads of the same object do not accumulate
            // points.
            area = 0.0;
            listPoints.Clear();
            listLocatePts.Clear();
            listVertex.Clear();
            listIntersectionPts.Clear();

            // Vector from the definition origin to the insertion point. Example: origin (0,0,0)
            // and insertion (100,50,0) give the translation (100,50,0).
            Vector3d vec3dBetweenBtrOriginAndPosition = origin.GetVectorTo(position);
            // Only the Z component of the insertion scale is read, and it is applied to every
            // axis.
            double scale = br.ScaleFactors[2];
            double rotation = br.Rotation;

            //分色
            var lplines = new List<Polyline>();//非闭合多段线
            var lplinesClosed = new List<Polyline>();//闭合多段线
            var larcs = new List<Arc>();//圆弧
            var lcircles = new List<Circle>();//构造圆
            var ldbTexts = new List<DBText>();//构造文本

            //产生标准的多段线，尽量不要类型的多样，
            foreach (ObjectId objid in btr) 
            {
               // Each member of the definition is sorted into local lists; proxies and
               // non-entities are skipped.
               Entity entsrc = objid.GetObject(OpenMode.ForRead) as Entity;
                if (entsrc == null )
                    continue;
                if(entsrc.GetType() == typeof(ProxyEntity))
                    continue;
                // A member on a layer whose name contains AXIS or DOTE, matched
                // case-insensitively, or the Chinese axis layer text, marks the block as an axis
                // block. The flag is only ever set to true here and never reset.
                if(entsrc.Layer.ToUpper().Contains("AXIS")|| entsrc.Layer.ToUpper().Contains("DOTE")|| entsrc.Layer.ToUpper().Contains("单体轴线"))
                {
                    layerAxisInBR = true;
                }

                

                // Members are cloned, so closing or transforming them never alters the block
                // definition.
                Entity entclone = entsrc.Clone() as Entity;
                if (entclone == null)
                    continue;
                if (entclone.GetType() == typeof(Polyline))
                {
                    Polyline pl = entclone.Clone() as Polyline;
                    
                    bool bclosepl = false;
                    // An open polyline whose first and last vertices lie within 0.001 of each
                    // other counts as closed. Example: ends (0,0) and (0,0.0005).
                    if (!pl.Closed)
                    {
                        int endVertexIndex = pl.NumberOfVertices;
                         Point3d ptStartVertex = pl.GetPoint3dAt(0);
                        Point3d ptEndVertex = pl.GetPoint3dAt(endVertexIndex - 1);

                        if (ptStartVertex.DistanceTo(ptEndVertex) < 0.001)
                        {
                            pl.Closed = true;
                        }
                    }
                    if (pl.Closed)
                        bclosepl = true;


                    pl.Layer = entclone.Layer;
                    if (bclosepl)
                    {
                        lplinesClosed.Add(pl);
                    }
                    else
                    {
                        lplines.Add(pl);
                    }
                }
                else if (entclone.GetType() == typeof(Hatch))
                {
                    Hatch hat = entclone as Hatch;
                    // The polyline produced for the hatch joins the closed list without a Closed
                    // check here, so the loop further down keeps it only if its flag is set.
                    Polyline hatPl = ghcl3.GetHatchPolyline(hat,3);
                    hatPl.Layer = hat.Layer;

                    //hatch也视为闭合多段线来进行计算
                    lplinesClosed.Add(hatPl);
                }
                else if (entclone.GetType() == typeof(Circle))
                {
                    lcircles.Add(entclone as Circle);
                }
                else if (entclone.GetType() == typeof(DBText))
                {
                    ldbTexts.Add(entclone as DBText);
                }
                else if (entclone.GetType() == typeof(Line))
                {
                    // Lines become open two-vertex polylines, which makes them candidate axis
                    // lines below.
                    Line line = entclone as Line;
                    Point3dCollection pts = new Point3dCollection();
                    pts.Add(line.StartPoint);
                    pts.Add(line.EndPoint);
                    Polyline pl = new Polyline();
                    pl.CreatePolyline(pts);
                    pl.Closed = false;
                    pl.Layer = line.Layer;
                    lplines.Add(pl);
                }
                else if (entclone.GetType() == typeof(Arc))
                {
                    Arc arc = entclone.Clone() as Arc;
                    arc.Layer = entclone.Layer;
                    larcs.Add(arc);
                }
            }

            //分析是否构造圆中有文字（通过构造圆判断的方法判定轴线从而判定该图块为单体图而非分色图）
            foreach(Circle circle in lcircles)
            {
                foreach(DBText dbtxt in ldbTexts)
                {
                    if(dbtxt.Position.DistanceTo(circle.Center) < circle.Radius)
                    {
                        textInCircle = true;
                        break;
                    }
                }
            }
            
            // Without axis layers or circled text nothing is transformed: listPoints stays empty,
            // no rectangle is built, and pExLine keeps whatever it held before.
            bool bsingle = false;

            ///轴线图层有东西或者构造圆中有文字则视为单体轴网图，直接导出相关构件
            ///分色的单体图仍然必须扩展轴线，否则不能拿到轴线位置信息
            if (textInCircle || layerAxisInBR)
                bsingle = true;
            var allXs = new List<double>();
            var allYs = new List<double>();
            if (bsingle)
            {
                //打散多段线，求轴线间交点
                List<Line3d> lineslist = new List<Line3d>();
                List<double> xlist = new List<double>();
                List<double> ylist = new List<double>();
                
                // Each open polyline is moved into drawing coordinates in place and kept. Only
                // two-vertex ones become axis lines, and their end points feed the range and
                // centre used below.
                foreach (var pl in lplines)
                {
                    if (pl.Closed == false)
                    {
                        Polyline ptmpNewPl = transformBlockPolyline(ed, scale, rotation, vec3dBetweenBtrOriginAndPosition, pl);
                        listNoneClosedPlines.Add(ptmpNewPl);
                        if(ptmpNewPl.NumberOfVertices == 2)
                        {
                            Line3d line3d = new Line3d(ptmpNewPl.StartPoint, ptmpNewPl.EndPoint);
                            lineslist.Add(line3d);
                            xlist.Add(ptmpNewPl.StartPoint.X);
                            ylist.Add(ptmpNewPl.StartPoint.Y);
                            xlist.Add(ptmpNewPl.EndPoint.X);
                            ylist.Add(ptmpNewPl.EndPoint.Y);
                            allXs.Add(ptmpNewPl.StartPoint.X);
                            allYs.Add(ptmpNewPl.StartPoint.Y);
                            allXs.Add(ptmpNewPl.EndPoint.X);
                            allYs.Add(ptmpNewPl.EndPoint.Y);
                        }
                        
                    }
                }
                if (lineslist.Count > 0)
                {
                    // The larger of the X and Y spans of the axis end points. Line3d is infinite,
                    // so nearly parallel axes meet far away; intersections farther than ten spans
                    // from the mean end point are dropped. Example: X 0..30000 and Y 0..20000 give
                    // 30000, so points beyond 300000 are ignored.
                    double maxValue = (Math.Max(xlist.Max() - xlist.Min(), ylist.Max() - ylist.Min())); //当前轴网中的扩展最大值，就可以认为两条线在足够远的地方相交了
                    Point3d currentMidPt = new Point3d((xlist.Average()), (ylist.Average()), 0); //图块中轴线的中点
                    // Every unordered pair is tested once; parallel pairs return no point and fail
                    // the check.
                    for (int i = 0; i < lineslist.Count - 1; i++)
                    {
                        for (int j = i + 1; j < lineslist.Count; j++)
                        {
                            //两条线的交点计算
                            Line3d line1 = lineslist[i];
                            Line3d line2 = lineslist[j];
                            var Pts = line1.IntersectWith(line2);
                            if (Pts != null && Pts.Length == 1)
                            {
                                Point3d ptSelfIntersection = Pts[0];
                                if (ptSelfIntersection.DistanceTo(currentMidPt) < maxValue * 10)
                                {
                                    //轴线交点的直接添加到交点列表中
                                    listPoints.Add(ptSelfIntersection);
                                    listIntersectionPts.Add(ptSelfIntersection);
                                }
                            }
                        }
                    }
                }

                //将闭合多段线添加到listClosedPlines集合中
                foreach (var pl in lplinesClosed)
                {
                    // Closed members are moved into drawing coordinates, and their vertices join
                    // listPoints, listVertex and the rectangle's range.
                    if (pl.Closed == true)
                    {
                        Polyline ptmpNewPl = transformBlockPolyline(ed, scale, rotation, vec3dBetweenBtrOriginAndPosition, pl);
                        ptmpNewPl.Closed = true; //转换为新的多段线，前面SetClose方法不一下子起作用，这里再重新判断一次
                        listClosedPlines.Add(ptmpNewPl);
                        for (int i = 0; i < ptmpNewPl.NumberOfVertices; i++)
                        {
                            Point3d curPt = ptmpNewPl.GetPoint3dAt(i);
                            listPoints.Add(curPt);
                            listVertex.Add(curPt);

                            xlist.Add(curPt.X); ylist.Add(curPt.Y);
                            allXs.Add(curPt.X); allYs.Add(curPt.Y);
                        }
                    }
                }
            }

            //对于listPoints 进行去除重复坐标值 （listPoints 是轴线及闭合多段线的顶点坐标集合）
            listPoints = listPoints.Distinct().ToList();
            //list 作为LocatePts 定位坐标点集合
            listLocatePts.AddRange(listPoints);

            //生成轴线包含的矩形范围
            if (allXs.Count > 0 && allYs.Count > 0)
            {
                // A 0.1 margin on every side. Example: X 0..30000 and Y 0..20000 give corners
                // (-0.1,-0.1) and (30000.1,20000.1) and an area of 600010000.04.
                var margin = 0.1;
                Point3d pt0 = new Point3d(allXs.Min() - margin, allYs.Min() - margin, 0);
                Point3d pt2 = new Point3d(allXs.Max() + margin, allYs.Max() + margin, 0);
                Point3d pt1 = new Point3d(pt0.X, pt2.Y, 0);
                Point3d pt3 = new Point3d(pt2.X, pt0.Y, 0);

                var pl = new Polyline();
                pl.AddVertexAt(0, new Point2d(pt0.X, pt0.Y), 0, 0, 0);
                pl.AddVertexAt(1, new Point2d(pt1.X, pt1.Y), 0, 0, 0);
                pl.AddVertexAt(2, new Point2d(pt2.X, pt2.Y), 0, 0, 0);
                pl.AddVertexAt(3, new Point2d(pt3.X, pt3.Y), 0, 0, 0);
                pl.Closed = true;
                pExLine = pl;
                area = pExLine.Area;
            }
        }


        //判断点是否在闭合多段线内部（暂时用于判断单体轴网是否在总图中）
        public bool pointInExtents(Point3d pt)
        {
            if (pExLine == null || (!isBuildingAxis() && !isBuildingSingle()))
                return false;
            //1 行过程中需要扩展所代理的闭合和非闭合多段线
            //2 扩展其自身的提取出来的结果作为判定依据
            foreach (var pl in listClosedPlines)
            {
                if (PointIsInPolyline.PtRelationToPoly(pl, pt, 0.01) != -1)
                    return true;
            }
            
            foreach (Polyline pl in listNoneClosedPlines)
            {
                if (PointIsInPolyline.PtRelationToPoly(pl, pt, 0.01) == 0)
                    return true;
            }

            if (PointIsInPolyline.PtRelationToPoly(pExLine, pt, 0.01) != -1)
                return true;
            return false;
        }


        /// <summary>
        /// Picks, among listPoints, the vertex nearest ghPt, which must be closer than 99999. A new
        /// dwdh-typed object is built each time a nearer vertex turns up, and the last one is kept.
        /// yy and xx get ghPt's own X and Y with three decimals, not the vertex's. Example: ghPt
        /// (1234.5,678.91) gives yy "1234.500" and xx "678.910".
        /// </summary>
        private GHCLENT createNearestCHDH(Database db, string dhtext, int textHeight, Point3d ghPt, List<GHCLENT> listDHs)
        {
             if(!isBuildingAxis()&&!isBuildingSingle())
                return null;

            //判断最邻近点
             GHCLENT retGH = null;
             double mindis = 99999;
             foreach (var pt in listPoints)
             {
                 if (pt.DistanceTo(ghPt) < mindis)
                 {
                     retGH = new GHCLENT(this.objId);
                     retGH.setType(type_dwdh);

                     retGH.zh = this.zh;
                     retGH.position = pt;

                     retGH.yy = ghPt.X.ToString("f3");
                     retGH.xx = ghPt.Y.ToString("f3");
                     mindis = pt.DistanceTo(ghPt);
                     
                 }
             }

             if (retGH == null)
                 return null;

            //剔除过多的点
             if (listDHs != null)
             {
                 // A vertex within 0.001 of an existing point number returns null before anything
                 // is inserted. The returned object is not added to listDHs, so the caller has to
                 // add it to keep this check working.
                 foreach (GHCLENT gh in listDHs)
                 {
                     if (gh.position.DistanceTo(retGH.position) < 0.001)//浮点数的精度
                     {
                         return null;
                     }
                 }
             }

             Dictionary<string, string> attributes = new Dictionary<string, string>();
             attributes.Add("DH", dhtext);
             attributes.Add("ZH", zh);

            DotNetARX.LayerTools.AddLayer(db,layer_dw_dh);
            // Inserts a "dh" block reference on layer_dw_dh at the chosen vertex, with DH and ZH
            // attributes. It is coloured 3 and becomes the returned object's objId. No tag is
            // written here.
            ObjectId idblock = DotNetARX.BlockTools.InsertBlockReference(db.CurrentSpaceId, layer_dw_dh, "dh", retGH.position, new Scale3d(1.0), 0.0, attributes);
            BlockReference ent = (BlockReference)idblock.GetObject(OpenMode.ForWrite);
            if (!ent.IsWriteEnabled) ent.UpgradeOpen();
            ent.ColorIndex = 3;
            ent.DowngradeOpen();

            retGH.objId = idblock;

            retGH.dh = dhtext;
             return retGH;
        }

        /// <summary>
        /// Control-line counterpart of createNearestCHDH. It places the point at ghPt itself with
        /// no search and colours it 62. It leaves xx, yy and the new object's zh empty, while the
        /// block's ZH attribute takes this object's zh. The same 0.001 duplicate check applies.
        /// </summary>
        public GHCLENT createKZXCHDH(Database db, string dhtext, int textHeight, Point3d ghPt, List<GHCLENT> listDHs)
        {
            if (!isKZX())
                return null;

            GHCLENT retGH = new GHCLENT(this.objId);
            retGH.setType(type_dwdh);

            retGH.position = ghPt;

            //剔除过多的点
            if (listDHs != null)
            {
                foreach (GHCLENT gh in listDHs)
                {
                    if (gh.position.DistanceTo(retGH.position) < 0.001)//浮点数的精度
                    {
                        return null;
                    }
                }
            }

            Dictionary<string, string> attributes = new Dictionary<string, string>();
            attributes.Add("DH", dhtext);
            attributes.Add("ZH", zh);

            
            DotNetARX.LayerTools.AddLayer(db,layer_dw_dh);
            ObjectId idblock = DotNetARX.BlockTools.InsertBlockReference(db.CurrentSpaceId, layer_dw_dh, "dh", retGH.position, new Scale3d(1.0), 0.0, attributes);
            BlockReference ent = (BlockReference)idblock.GetObject(OpenMode.ForWrite);
            if (!ent.IsWriteEnabled) ent.UpgradeOpen();
            ent.ColorIndex = 62;
            ent.DowngradeOpen();

            retGH.objId = idblock;

            retGH.dh = dhtext;

            return retGH;
        }


        //判断某点是否在多边形内
        public bool pointOnBuilding(Point3d pt, double tol = 0.01)
        {
            if(!isBuildingAxis()&&!isBuildingSingleAxis())
                return false;
            foreach (Polyline pl in listClosedPlines)
            {
                if (PointIsInPolyline.PtRelationToPoly(pl, pt, tol) == 0)
                    return true;
            }

            foreach (Polyline pl in listNoneClosedPlines)
            {
                if (PointIsInPolyline.PtRelationToPoly(pl, pt, 0.01) == 0)
                    return true;
            }
            return false;
        }

        //判断坐标点落于单体图中的某条控制线上
        public bool pointOnKZX(Point3d pt)
        {
            if(this.type != type_kzx)
                return false;
            if(classType != typeof(Line) && classType != typeof(Polyline))
                return false;
            if (pExLine == null)
                return false;
            if (PointIsInPolyline.PtRelationToPoly(pExLine, MyTools.p2d(pt), 0.01) == 0)
                return true;

            foreach (Polyline pl in listClosedPlines)
            {
                if (PointIsInPolyline.PtRelationToPoly(pl, pt, 0.01) == 0)
                    return true;
            }

            foreach (Polyline pl in listNoneClosedPlines)
            {
                if (PointIsInPolyline.PtRelationToPoly(pl, pt, 0.01) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the key/value map that writeTagFields stores. Key "666" holds the numeric type
        /// code, which is empty when the type is not in convertTypeCode's list. Blank strings are
        /// left out, while the three integers, order and comparedis are always written.
        /// </summary>
        public void writeTag()
        {
            try
            {
                Dictionary<string, string> value = new Dictionary<string, string>();

                string typetmp = type;
                string codetmp = "";
                convertTypeCode(ref typetmp, ref codetmp, true);
                value.Add("666", codetmp);
                if(!Tools.IsNullOrWhiteSpace(zh))
                    value.Add("zh", zh);
                if(!Tools.IsNullOrWhiteSpace(dh))
                    value.Add("dh", dh);

                if (!Tools.IsNullOrWhiteSpace(xx))
                    value.Add("xx", xx);
                if (!Tools.IsNullOrWhiteSpace(yy))
                    value.Add("yy", yy);
                if (!Tools.IsNullOrWhiteSpace(dim1))
                    value.Add("dim1", dim1);
                if (!Tools.IsNullOrWhiteSpace(dim2))
                    value.Add("dim2", dim2);
                value.Add("dimout", dimout.ToString());
                value.Add("dim1out", dim1out.ToString());
                value.Add("dim2out", dim2out.ToString());
                if (!Tools.IsNullOrWhiteSpace(dimpos))
                    value.Add("dimpos", dimpos);
                // The general format gives plain integer text, which readTag reads back with
                // int.Parse.
                value.Add("order", String.Format("{0:G}",order));
                if(!Tools.IsNullOrWhiteSpace(handlesrc))
                    value.Add("handlesrc", handlesrc);

                //将“;”替换为“,”，避免与分隔符冲突
                explain = explain.Replace(";", ",");
                if (!Tools.IsNullOrWhiteSpace(explain))
                    value.Add("explain", explain);
                if (!Tools.IsNullOrWhiteSpace(axis))
                    value.Add("axis", axis);
                value.Add("comparedis", comparedis.ToString());

                writeTagFields(objId, value);
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
            }
        }

        /// <summary>
        /// Saves the current source handle in handleold, points handlesrc at this object's own
        /// handle and rewrites the tag. handleold is not stored in the tag, and a second call
        /// overwrites it with the own handle, so recoverHanldeSrc can restore only the value from
        /// before the latest call.
        /// </summary>
        public void setSelfHanleSrc()
        {
            this.handleold = handlesrc;
            this.handlesrc = objId.Handle.ToString();
            writeTag();
        }

        public void recoverHanldeSrc()
        {
            this.handlesrc = handleold;
            writeTag();
        }

        /// <summary>
        /// Writes only "666" and "zh" as empty values. Read back, the empty code matches no entry
        /// and readTag sets type to empty text.
        /// </summary>
        public void clearTag()
        {
            Dictionary<string, string> fieldValues = new Dictionary<string, string>();
            fieldValues.Add("666", "");
            fieldValues.Add("zh", "");

            writeTagFields(objId, fieldValues);
        }

        //code 2 type ?  true or type 2 code ? false
        //type是否已经确定
        public static bool convertTypeCode(ref string type, ref string code, bool type2code = true)
        {
            if (type == null || code == null)
                return false;

            var listtypes = new List<string>();
            //坐标点
            listtypes.Add(type_axis_pos);
            listtypes.Add(type_building_axis);

            listtypes.Add(type_originlocateline);//单体轴线位置
            listtypes.Add(type_building_single_axis);
            listtypes.Add(type_building_single_out);

            listtypes.Add(type_currentbuilding);
            listtypes.Add(type_dim);
            listtypes.Add(type_dimother);
            listtypes.Add(type_dwdh);
            listtypes.Add(type_ghdh);//9
            listtypes.Add(type_kzx);
            listtypes.Add(type_wqx);
            listtypes.Add(type_ydhx);
            listtypes.Add(type_zh);
            listtypes.Add(type_noprint);//14
            listtypes.Add(type_asistprint);
            listtypes.Add(type_building_single_extent);
            listtypes.Add(type_building_single_Level);



            for (int i = 0; i < listtypes.Count; i++)
            {
                string _type = listtypes[i];
                if (type2code && _type == type)
                {
                    code = i.ToString();
                    return true;
                }
                else if (!type2code && code == i.ToString())
                {
                    type = _type;
                    return true;
                }
            }

            return false;
        }
        //在Xdata中是从code到type的转换
        //有时候输入和数据库中的背景不是一致的
        public void readTag()
        {
            
            
            // Fields missing from the tag keep their current values. Parse failures are not caught
            // here because Exception is aliased to the AutoCAD runtime exception at the top of the
            // file. A non-numeric order therefore throws FormatException to the caller, and the
            // fields after it are left unread.
            Dictionary<string, string> fieldValues = readTagFields(objId);
            try
            {


                if (fieldValues.ContainsKey("type"))
                {
                    type = fieldValues["type"];
                }
                // When present, the code overrides a plain "type" entry; an unknown code sets type
                // to empty text.
                if (fieldValues.ContainsKey("666"))
                {
                    string code = fieldValues["666"];
                    string type2 = "";
                    convertTypeCode(ref type2, ref code, false);
                    type = type2;
                }
                if(fieldValues.ContainsKey("order"))
                {
                    order = int.Parse(fieldValues["order"]);
                }
                if (fieldValues.ContainsKey("zh"))
                {
                    zh = fieldValues["zh"];
                }
                if (fieldValues.ContainsKey("dh"))
                {
                    dh = fieldValues["dh"];
                }
                if (fieldValues.ContainsKey("xx"))
                {
                    xx = fieldValues["xx"];
                }
                if (fieldValues.ContainsKey("yy"))
                {
                    yy = fieldValues["yy"];
                }
                if (fieldValues.ContainsKey("dim1"))
                {
                    dim1 = fieldValues["dim1"];
                }
                if (fieldValues.ContainsKey("dim2"))
                {
                    dim2 = fieldValues["dim2"];
                }
                if (fieldValues.ContainsKey("dimout"))
                {
                    dimout = Convert.ToInt32(fieldValues["dimout"]);
                }
                if (fieldValues.ContainsKey("dim1out"))
                {
                    dim1out = Convert.ToInt32(fieldValues["dim1out"]);
                }
                if (fieldValues.ContainsKey("dim2out"))
                {
                    dim2out = Convert.ToInt32(fieldValues["dim2out"]);
                }
                if (fieldValues.ContainsKey("dimpos"))
                {
                    dimpos = fieldValues["dimpos"];
                }
                if (fieldValues.ContainsKey("handlesrc"))
                {
                    handlesrc = fieldValues["handlesrc"];
                }

                if (fieldValues.ContainsKey("explain"))
                {
                    explain = fieldValues["explain"];

                }
                if (fieldValues.ContainsKey("axis"))
                {
                    axis = fieldValues["axis"];
                }

                if (fieldValues.ContainsKey("comparedis"))
                {
                    comparedis = Convert.ToDouble(fieldValues["comparedis"]);
                }
                
            }
            catch (Exception e)
            {
            }
        }


        //type = type_zh
        public bool isZH()
        {
            if (type == type_zh)
            {
                return true;
            }
            return false;
        }

        public bool isghdh()
        {
            if (type == type_ghdh)
            {
                return true;
            }
            return false;
        }
        public bool isDH()
        {
            if (type == type_dwdh )
            {
                return true;
            }
            return false;
        }


        //type = type_dim
        public bool isDim()
        {
            if (type == type_dim)
            {
                return true;
            }
            return false;
        }

        //type = type_dimother
        public bool isDimOther()
        {
            if (type == type_dimother)
            {
                return true;
            }
            return false;
        }

        //type = type_building_single_axis
        public bool isBuildingSingleAxis()
        {
            if (type == type_building_single_axis)
            {
                return true;
            }
            return false;
        }

        public bool isBuildingSingleOut()
        {
            if(type == type_building_single_out)
            {
                return type == type_building_single_out;
            }
            return false;
        }

        //type = type_building_single_axis || type = type_building_single_out
        public bool isBuildingSingle()
        {
            // The single-building types that pointInExtents and createNearestCHDH accept alongside
            // type_building_axis.
            if (type == type_building_single_axis || type == type_building_single_out)
            {
                return true;
            }
            return false;
        }



        //type = type_building_axis
        public bool isBuildingAxis()
        {
            if (type == type_building_axis)
            {
                return true;
            }
            return false;
        }
        
        //type = type_originlocateline
        public bool isOriginLocateLine()
        {
            if (type == type_originlocateline)
            {
                return true;
            }
            return false;
        }

        //type = type_kzx
        public bool isKZX()
        {
            if (type == type_kzx)
            {
                return true;
            }
            return false;
        }

        //type = type_ydhx
        public bool isYDHX()
        {
            if (type == type_ydhx)
            {
                return true;
            }
            return false;
        }


        //type = type_wqx
        public bool isWQX()
        {
            if (type == type_wqx)
            {
                return true;
            }
            return false;
        }
        //type = type_currentbuilding
        public bool isCurrentBuilding()
        {
            if (type == type_currentbuilding)
            {
                return true;
            }
            return false;
        }

        //type = type_noprint
        public bool isnoprint()
        {
            if (type == type_noprint)
            {
                return true;
            }
            return false;
        }

        //type = type_asistprint
        public bool isAsistPrint()
        {
            if (type == type_asistprint)
            {
                return true;
            }
            return false;
        }

        //type = type_axis_pos
        public bool isAxisPos()
        {
            return type == type_axis_pos;
        }
        //type不为空
        public bool istype()
        {
            return !Tools.IsNullOrWhiteSpace(type);
        }

        //type = type_building_single_extent
        public bool isbuilding_single_extent()
        {
            return type == type_building_single_extent;
        }


        //type = type_building_single_Level
        public bool isbuilding_single_Level()
        {
            return type == type_building_single_Level;
        }

        
        /// <summary>
        /// No check is made, so a string missing from convertTypeCode's list is written by writeTag
        /// with an empty code.
        /// </summary>
        public void setType(string t)
        {
            type = t;

        }

        //单体轴网和总图轴网，都是符合一个规范的:
        //1. 分色，图块中，扩展的线段的范围是可信的，使用闭合多段线确定楼的大致范围
        //2. 非分色图： 垂直相交的轴线确定楼的大致范围,不围绕圆心的
        //3. 非扩展轴线等非单体图块，目前为3+x（X为图块较多时，不方便扩展）
        public string setBuildingType()
        {
            if(textInCircle || layerAxisInBR)
            {
                type = type_building_axis;
            }
            else
            {
                type = type_building_axis;
            }
            return type;
        }

        //比较是否相同  

        public bool isSame(GHCLENT gh)
        {
            if (gh == null)
                return false;

            if (type != gh.type)
                return false;
            //类型不符合 
            if (classType != gh.classType)
                return false;

            if (gh.isZH())
            {
                if (text != gh.text)
                    return false;
                if (position.DistanceTo(gh.position) > 0.01)
                    return false;
            
                return true;
            }

            //楼属性不符合
            if (gh.zh != zh)
                return false;
            //Block类型
            if (classType == typeof(BlockReference))
            {
                if (position.DistanceTo(gh.position) > 0.01)
                    return false;
                if (btrName != gh.btrName)
                    return false;
                return true;
            }
            else if (classType == typeof(Line) || classType == typeof(Polyline))
            {
                if (listPoints.Count != gh.listPoints.Count)
                    return false;
                if (pClosed != gh.pClosed)
                    return false;
               
                for (int nCount = 0; nCount < listPoints.Count && nCount < gh.listPoints.Count; nCount++)
                {
                    if (listPoints[nCount].DistanceTo(gh.listPoints[nCount]) > 0.01)
                    {
                        return false;
                    }
                }
                return true;
            }
            else if (classType == typeof(AlignedDimension))
            {
                if (point1.DistanceTo(gh.point1) >= 0.01)
                    return false;
                if (point2.DistanceTo(gh.point2) >= 0.01)
                    return false;
                return true;
            }
            else
            {
                return false;
            }
        }

        //获取闭合多段线中前后均为直线段的顶点
        public static List<Point3d> getPolylineLineJD(Polyline pl)
        {
            var PointList = new List<Point3d>();
            if (pl == null || pl.NumberOfVertices < 3 || pl.Closed == false)
                return PointList;

            for (int nCount = 0; nCount < pl.NumberOfVertices; nCount++)
            {
                //当前线段为直线
                if (pl.GetSegmentType(nCount) == SegmentType.Line)
                {
                    int nSegment = nCount + 1;
                    if (nSegment == pl.NumberOfVertices)
                        nSegment = 0;
                    if (pl.GetSegmentType(nSegment) == SegmentType.Line)
                    {
                        PointList.Add(pl.GetPoint3dAt(nSegment));
                    }
                }
            }
            return PointList;
        }


        /// <summary>
        /// Arc corners come first, then line-line vertices. Example: a closed five-vertex outline
        /// whose segment 1 is an arc and whose other segments are lines gives the virtual corner
        /// from the arc step, then vertices 3, 4 and 0. The arc's end vertices are not included.
        /// </summary>
        public static List<Point3d> getLocatePoints(Polyline pl)
        {
            var plist = new List<Point3d>();
            plist.AddRange(getPolylineArcJD(pl));
            plist.AddRange(getPolylineLineJD(pl));

            return plist;
        }


        //获取多段线的拐角点
        public static List<Point3d> getPolylineArcJD(Polyline pl)
        {
            var PointList = new List<Point3d>();
            if (pl == null || pl.NumberOfVertices < 3 || pl.Closed == false)
                return PointList;

            var lines = new List<Line3d>();
            for (int nCount = 0; nCount < pl.NumberOfVertices; nCount++)
            {
                //当前线段为弧线
                if (pl.GetSegmentType(nCount) == SegmentType.Arc)
                {
                    int nSegment1 = nCount - 1;
                    if (nSegment1 < 0)
                        nSegment1 = pl.NumberOfVertices - 1;
                    int nSegment2 = nCount + 1;
                    if (nSegment2 == pl.NumberOfVertices)
                        nSegment2 = 0;

                    if (pl.GetSegmentType(nSegment1) == SegmentType.Line && pl.GetSegmentType(nSegment2) == SegmentType.Line)
                    {
                        //前后线段为直线
                        LineSegment3d line1 = pl.GetLineSegmentAt(nSegment1);
                        LineSegment3d line2 = pl.GetLineSegmentAt(nSegment2);
                        var line1Pflex = new Line3d(line1.EvaluatePoint(0), line1.EvaluatePoint(1));
                        var line2PtFlex = new Line3d(line2.EvaluatePoint(0), line2.EvaluatePoint(1));

                        Point3d[] point3DArray = line1Pflex.IntersectWith(line2PtFlex);
                        if (point3DArray != null && point3DArray.Length != 0)
                        {
                            PointList.Add(point3DArray[0]);
                        }
                    }
                }
            }
            return PointList;
        }

        /// <summary>
        /// 解析a$b$c为abc的数组
        /// </summary>
        public static List<String> parseMultiZH(string s)
        {
            var retList = new List<String>();
            if (Tools.IsNullOrWhiteSpace(s))
                return retList;

            String[] str2 = s.Split("$".ToCharArray());
            for (int i = 0; i < str2.Length; i++)
            {
                if(!Tools.IsNullOrWhiteSpace(str2[i]))
                    retList.Add(str2[i]);
            }
            return retList;
        }

        /// <summary>
        /// Vector2d.Angle runs counterclockwise from the X axis in [0, 2π). [π/4, 3π/4) gives "北"
        /// and [3π/4, 5π/4) gives "西". The third test overlaps the second, so in effect it covers
        /// [5π/4, 7π/4) and gives "南"; everything else gives "东". Example: (0,1) gives "北" and
        /// (1,0) gives "东".
        /// </summary>
        public static String getDirection(Point2d pt0, Point2d pt1)
        {
            string direction = "";
            Vector2d vd1 = pt1 - pt0;
            if (vd1.Angle >= Math.PI / 4 && vd1.Angle < 3 * Math.PI / 4)
            {
                direction = "北";
            }
            else if (vd1.Angle >= 3 * Math.PI / 4 && vd1.Angle < 5 * Math.PI / 4)
            {
                direction = "西";
            }
            else if (vd1.Angle >= 3 * Math.PI / 4 && vd1.Angle < 7 * Math.PI / 4)
            {
                direction = "南";
            }
            else
            {
                direction = "东";
            }
            return direction;
        }

        //判断多段线中是否有圆弧
        public static bool polyHasCurve(Polyline pl)
        {
            return false;
        }

        //新建Block的名称
        public static string newBlockName(String zh, bool bAxis = true)
        {
            string newName = zh;
            if (Tools.IsNullOrWhiteSpace(zh))
                newName = "轴线_zh_";
            else
                newName = "轴线_"+ zh + "_";
           
            DateTime dtmp = System.DateTime.Now;
            string stmp = dtmp.ToString();
            newName += stmp;
            newName = Autodesk.AutoCAD.DatabaseServices.SymbolUtilityServices.RepairSymbolName(newName, false);
            
            return newName; 
        }

        //新建Block的名称
        public static string newTickName(String s)
        {
            DateTime dtmp = System.DateTime.Now;
            s += "_" + dtmp.Ticks;

            return s;
        }

        //将多个字段写入图元的扩展数据
        private static void writeTagFields(ObjectId objId, Dictionary<string, string> fv)
        {
            string result = "";
            foreach (string key in fv.Keys)
            {
                result += key + ";";
                result += fv[key] + ";";
            }

            Console.WriteLine(result);
            try
            {
                TypedValueList buffer = new TypedValueList
                                           {
                                               {1000, result}
                                           };
                MyTools.AddXData(objId, ghcl_appname, buffer);
            }
            catch (Exception e)
            {
                e.ToString();
            }
        }

        /// <summary>
        /// Requires at least two entries and parses the second as the joined string. Example:
        /// "666;10;zh;A;" splits into five parts, and the loop bound drops the trailing empty part,
        /// giving the pairs 666→10 and zh→A. A repeated key makes Dictionary.Add throw
        /// ArgumentException, which the aliased catch does not stop. An entity without this tag
        /// yields an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> readTagFields(ObjectId objId)
        {
            Dictionary<string, string> retXdData = new Dictionary<string, string>();
            try
            {

                TypedValueList buffer = MyTools.GetXData(objId, ghcl_appname);
                if (buffer != null && buffer.Count > 1)
                {
                    string result = buffer[1].Value.ToString();
                    string[] results = result.Split(';');
                    for (int i = 0;  i+1 < results.Length; i+=2)
                    {
                        retXdData.Add(results[i],results[i+1]);
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return retXdData;
        }
    }
}
