/*
 * Two generic data holders with settable properties: one groups a block name with a block
 * definition ID and a block reference ID, and the other is one row of the control-line table,
 * whose ObjectID backs a hidden column.
 */
namespace garsarex
{
    /// <summary>
    /// 块参照：块名、块定义ID、块参照ID
    /// </summary>
    public class BlockRefInfo<T1, T2, T3>
    {
        public BlockRefInfo(T1 name, T2 blockid, T3 blockR_Id)
        {
            Name = name;
            Blockid = blockid;
            BlockR_Id = blockR_Id;
        }
        public T1 Name { get; set; }
        public T2 Blockid { get; set; }
        public T3 BlockR_Id { get; set; }
    }

    /// <summary>
    /// 控制线表格的数据源：序号、图层、说明、ObjectID（隐藏列）
    /// </summary>
    public class KZXRow<T1, T2, T3, T4>
    {
        public KZXRow(T1 order, T2 layer, T3 explain, T4 id)
        {
            序号 = order;
            图层 = layer;
            说明 = explain;
            ObjectID = id;
        }
        public T1 序号 { get; set; }
        public T2 图层 { get; set; }
        public T3 说明 { get; set; }
        public T4 ObjectID { get; set; }
    }
}
