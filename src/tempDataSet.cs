using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace garsarex
{
    //类型化数据集：数据存放在 StorePath 指向的 DataSet XML 文件（默认 garsarex.dll 旁的 tempDataSet.xml）
    public partial class tempDataSet : DataSet
    {
        public static string StorePath { get; set; } = Path.Combine(Path.GetDirectoryName(typeof(tempDataSet).Assembly.Location), "tempDataSet.xml");

        public tempDataSet()
        {
            DataSetName = "tempDataSet";
            Tables.Add(new jcJianCeDataTable());
            Tables.Add(new jcDinWeiDataTable());
            Tables.Add(new ZTDimensionsDataTable());
            Tables.Add(new CHDimDataTable());
            Tables.Add(new ZTCoordDataTable());
        }

        //读出整个数据文件，没有文件时各表为空
        internal static tempDataSet Load()
        {
            var ds = new tempDataSet();
            if (File.Exists(StorePath)) ds.ReadXml(StorePath, XmlReadMode.IgnoreSchema);
            ds.AcceptChanges();
            return ds;
        }

        //各类型化表的共同部分：自增主键 ID、按行类型枚举
        public abstract class TypedTable<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
        {
            readonly Func<DataRowBuilder, TRow> newRow;
            protected TypedTable(string name, string strs, string dbls, Func<DataRowBuilder, TRow> newRow, bool dt = true)
            {
                this.newRow = newRow;
                TableName = name;
                var id = Columns.Add("ID", typeof(int));
                id.AutoIncrement = true; id.AutoIncrementSeed = -1; id.AutoIncrementStep = -1;
                PrimaryKey = new[] { id };
                foreach (var c in strs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Columns.Add(c, typeof(string));
                foreach (var c in dbls.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) Columns.Add(c, typeof(double));
                if (dt) Columns.Add("datetime", typeof(DateTime));
            }
            public int Count => Rows.Count;
            public TRow this[int index] => (TRow)Rows[index];
            protected override Type GetRowType() => typeof(TRow);
            protected override DataRow NewRowFromBuilder(DataRowBuilder b) => newRow(b);
            public IEnumerator<TRow> GetEnumerator() => Rows.Cast<TRow>().GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }

        public class jcJianCeDataTable : TypedTable<jcJianCeRow>
        {
            public jcJianCeDataTable() : base("jcJianCe", "ZouDH DinWeiDH", "ZouX ZouY DinWeiX DinWeiY Xdw_z Ydw_z Ddw_z", b => new jcJianCeRow(b), false) { }
        }

        public class jcJianCeRow : DataRow
        {
            internal jcJianCeRow(DataRowBuilder b) : base(b) { }
            public double ZouX { get => (double)this["ZouX"]; set => this["ZouX"] = value; }
            public double ZouY { get => (double)this["ZouY"]; set => this["ZouY"] = value; }
            public string DinWeiDH { get => (string)this["DinWeiDH"]; set => this["DinWeiDH"] = value; }
            public double DinWeiX { get => (double)this["DinWeiX"]; set => this["DinWeiX"] = value; }
            public double DinWeiY { get => (double)this["DinWeiY"]; set => this["DinWeiY"] = value; }
            public double Xdw_z { get => (double)this["Xdw_z"]; set => this["Xdw_z"] = value; }
            public double Ydw_z { get => (double)this["Ydw_z"]; set => this["Ydw_z"] = value; }
            public double Ddw_z { get => (double)this["Ddw_z"]; set => this["Ddw_z"] = value; }
        }

        public class jcDinWeiDataTable : TypedTable<jcDinWeiRow>
        {
            public jcDinWeiDataTable() : base("jcDinWei", "DinWeiDH", "DWX DWY", b => new jcDinWeiRow(b), false) { }
        }

        public class jcDinWeiRow : DataRow
        {
            internal jcDinWeiRow(DataRowBuilder b) : base(b) { }
            public string DinWeiDH { get => (string)this["DinWeiDH"]; set => this["DinWeiDH"] = value; }
            public double DWX { get => (double)this["DWX"]; set => this["DWX"] = value; }
            public double DWY { get => (double)this["DWY"]; set => this["DWY"] = value; }
        }

        //总图尺寸与测绘尺寸共有的列
        public class DimRow : DataRow
        {
            internal DimRow(DataRowBuilder b) : base(b) { }
            public int ID => (int)this["ID"];
            public string 建筑名称 { get => (string)this["建筑名称"]; set => this["建筑名称"] = value; }
            public string 四至方向 { get => (string)this["四至方向"]; set => this["四至方向"] = value; }
            public string 句柄 { get => (string)this["句柄"]; set => this["句柄"] = value; }
            public double X1 { get => (double)this["X1"]; set => this["X1"] = value; }
            public double Y1 { get => (double)this["Y1"]; set => this["Y1"] = value; }
            public double X2 { get => (double)this["X2"]; set => this["X2"] = value; }
            public double Y2 { get => (double)this["Y2"]; set => this["Y2"] = value; }
            public DateTime datetime { get => (DateTime)this["datetime"]; set => this["datetime"] = value; }
        }

        public class ZTDimensionsDataTable : TypedTable<ZTDimensionsRow>
        {
            public ZTDimensionsDataTable() : base("ZTDimensions", "建筑名称 四至方向 句柄", "总图尺寸 X1 Y1 X2 Y2 复核尺寸 ds", b => new ZTDimensionsRow(b)) { }
            public void AddZTDimensionsRow(ZTDimensionsRow row) => Rows.Add(row);
        }

        public class ZTDimensionsRow : DimRow
        {
            internal ZTDimensionsRow(DataRowBuilder b) : base(b) { }
            public double 总图尺寸 { get => (double)this["总图尺寸"]; set => this["总图尺寸"] = value; }
            public double 复核尺寸 { get => (double)this["复核尺寸"]; set => this["复核尺寸"] = value; }
            public double ds { get => (double)this["ds"]; set => this["ds"] = value; }
        }

        public class CHDimDataTable : TypedTable<CHDimRow>
        {
            public CHDimDataTable() : base("CHDim", "建筑名称 四至方向 句柄", "测绘尺寸 X1 Y1 X2 Y2", b => new CHDimRow(b)) { }
            public void AddCHDimRow(CHDimRow row) => Rows.Add(row);
        }

        public class CHDimRow : DimRow
        {
            internal CHDimRow(DataRowBuilder b) : base(b) { }
            public double 测绘尺寸 { get => (double)this["测绘尺寸"]; set => this["测绘尺寸"] = value; }
        }

        //视图：总图尺寸（ID 为 ZTDimensions 的 ID）与两端相同的测绘尺寸
        public class 总图与测绘尺寸比较DataTable : TypedTable<总图与测绘尺寸比较Row>
        {
            public 总图与测绘尺寸比较DataTable() : base("总图与测绘尺寸比较", "建筑名称 四至方向 句柄 测绘句柄", "总图尺寸 测绘尺寸", b => new 总图与测绘尺寸比较Row(b)) { PrimaryKey = null; Columns["ID"].AutoIncrement = false; }
        }

        public class 总图与测绘尺寸比较Row : DataRow
        {
            internal 总图与测绘尺寸比较Row(DataRowBuilder b) : base(b) { }
            public double 测绘尺寸 => (double)this["测绘尺寸"];
        }

        public class ZTCoordDataTable : TypedTable<ZTCoordRow>
        {
            public ZTCoordDataTable() : base("ZTCoord", "幢号 点号", "总图X 总图Y", b => new ZTCoordRow(b)) { }
        }

        public class ZTCoordRow : DataRow
        {
            internal ZTCoordRow(DataRowBuilder b) : base(b) { }
        }
    }
}

namespace garsarex.tempDataSetTableAdapters
{
    //表适配器：Fill* 从数据文件读，Update 把新增、修改、删除的行写回数据文件
    public abstract class StoreTableAdapter<TTable> where TTable : DataTable, new()
    {
        protected static string Name => new TTable().TableName;

        protected static int FillWhere(TTable table, Func<DataRow, bool> where)
        {
            table.Clear();
            foreach (DataRow r in tempDataSet.Load().Tables[table.TableName].Rows)
                if (where(r)) table.ImportRow(r);
            return table.Rows.Count;
        }

        protected static int CountWhere(Func<DataRow, bool> where) => tempDataSet.Load().Tables[Name].Rows.Cast<DataRow>().Count(where);

        public int Fill(TTable table) => FillWhere(table, r => true);

        public int Update(TTable table)
        {
            var ds = tempDataSet.Load();
            var store = ds.Tables[table.TableName];
            int n = 0;
            foreach (DataRow r in table.Rows)
            {
                if (r.RowState == DataRowState.Added)
                {
                    r["ID"] = store.Rows.Cast<DataRow>().Select(s => (int)s["ID"]).DefaultIfEmpty(0).Max() + 1;
                    store.Rows.Add(r.ItemArray);
                }
                else if (r.RowState == DataRowState.Modified)
                    store.Rows.Find(r["ID"]).ItemArray = r.ItemArray;
                else if (r.RowState == DataRowState.Deleted)
                    store.Rows.Find(r["ID", DataRowVersion.Original])?.Delete();
                else continue;
                n++;
            }
            ds.WriteXml(tempDataSet.StorePath);
            table.AcceptChanges();
            return n;
        }
    }

    public class jcJianCeTableAdapter : StoreTableAdapter<tempDataSet.jcJianCeDataTable>
    {
        //有检测值（已算出定位坐标）的检测点
        public int FillByHasJC(tempDataSet.jcJianCeDataTable table) => FillWhere(table, r => !r.IsNull("DinWeiX"));
        //没有检测值的点
        public int FillByNoJC(tempDataSet.jcJianCeDataTable table) => FillWhere(table, r => r.IsNull("DinWeiX"));
        public int? CountDinWeiX() => CountWhere(r => !r.IsNull("DinWeiX"));
        public int? CountDinWeiXNull() => CountWhere(r => r.IsNull("DinWeiX"));
    }

    public class jcDinWeiTableAdapter : StoreTableAdapter<tempDataSet.jcDinWeiDataTable> { }

    public class ZTDimensionsTableAdapter : StoreTableAdapter<tempDataSet.ZTDimensionsDataTable> { }

    public class CHDimTableAdapter : StoreTableAdapter<tempDataSet.CHDimDataTable> { }

    public class ZTCoordTableAdapter : StoreTableAdapter<tempDataSet.ZTCoordDataTable>
    {
        //最近一次写入（datetime 最大）的坐标
        public int FillLastTime(tempDataSet.ZTCoordDataTable table)
        {
            var last = tempDataSet.Load().Tables[Name].Rows.Cast<DataRow>().Where(r => !r.IsNull("datetime")).Select(r => (DateTime)r["datetime"]).DefaultIfEmpty().Max();
            return FillWhere(table, r => r.IsNull("datetime") ? last == default(DateTime) : (DateTime)r["datetime"] == last);
        }
    }

    public class 总图与测绘尺寸比较TableAdapter
    {
        //两端点各在此距离内即为同一尺寸（米）
        public static double 同点限差 = 0.5;

        //ZTDimensions 与 CHDim 按两端点（可互换）连接，取该 ID 的总图尺寸，最近、最新的测绘尺寸在前
        public tempDataSet.总图与测绘尺寸比较DataTable GetDataByid(int id)
        {
            var ds = tempDataSet.Load();
            var table = new tempDataSet.总图与测绘尺寸比较DataTable();
            foreach (tempDataSet.ZTDimensionsRow z in (tempDataSet.ZTDimensionsDataTable)ds.Tables["ZTDimensions"])
            {
                if (z.ID != id) continue;
                var q = from c in (tempDataSet.CHDimDataTable)ds.Tables["CHDim"]
                        let d = Math.Min(Math.Max(Dist(z.X1, z.Y1, c.X1, c.Y1), Dist(z.X2, z.Y2, c.X2, c.Y2)),
                                         Math.Max(Dist(z.X1, z.Y1, c.X2, c.Y2), Dist(z.X2, z.Y2, c.X1, c.Y1)))
                        where d <= 同点限差
                        orderby d, c.datetime descending
                        select c;
                foreach (var c in q)
                    table.Rows.Add(z.ID, z["建筑名称"], z["四至方向"], z["句柄"], c["句柄"], z["总图尺寸"], c.测绘尺寸, c["datetime"]);
            }
            table.AcceptChanges();
            return table;
        }

        static double Dist(double x1, double y1, double x2, double y2) => Math.Sqrt((x1 - x2) * (x1 - x2) + (y1 - y2) * (y1 - y2));
    }
}
