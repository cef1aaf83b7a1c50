/*
 * Shows a list of GHCLENT items in a read-only grid and keeps the grid, the shared list and the
 * active drawing in step. updateDataGridView stores the list in the static kzxs and binds a
 * projection of it, so grid row i always stands for kzxs[i], and the selection and removal
 * handlers rely on that match. Selecting rows sends their ObjectIds to the editor as the implied
 * selection. Removal calls clearTag on each chosen item, drops it from the list and rebinds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.ApplicationServices;

namespace garsarex
{
    public partial class KZXDataGridView : UserControl
    {
        /// <summary>
        /// Static, so every instance of the panel shares one list; the first instance gives it an
        /// empty list in its constructor.
        /// </summary>
        public static List<GHCLENT> kzxs
        {
            get;
            set;
        }

        public KZXDataGridView()
        {
            InitializeComponent();
            if (kzxs == null)
                kzxs = new List<GHCLENT>();

        }

        /// <summary>
        /// 更新表格数据
        /// </summary>
        /// <param name="listKZX"></param>
        public void updateDataGridView(List<GHCLENT> listKZX)
        {
            // The caller's list itself is kept, not a copy, so removals made here also change the
            // caller's list.
            kzxs = listKZX;
            // Rows are built from order, layerName, explain and objId in list order, which keeps
            // row index equal to list index.
            List<KZXRow<int, string, string, ObjectId>> rows = listKZX.Select(kzx => new KZXRow<int, string, string, ObjectId>(kzx.order, kzx.layerName, kzx.explain, kzx.objId)).ToList();
            dataGridViewKZXSummary.DataSource = rows;
            //隐藏objectid列
            dataGridViewKZXSummary.Columns["ObjectID"].Visible = false;
            // After clearing, SelectionChanged sees no selected rows, index stays -1, and nothing
            // is highlighted in the drawing.
            dataGridViewKZXSummary.ClearSelection();

        }

        /// <summary>
        /// 选中后也选中图形
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewKZXSummary_SelectionChanged(object sender, EventArgs e)
        {
            if (kzxs == null)
                return;
            List<Autodesk.AutoCAD.DatabaseServices.ObjectId> selectedObjecIds = new List<ObjectId>();
            // Ends holding the index of the last row visited in SelectedRows; -1 when no row is
            // selected.
            int index = -1;
            for (int i = 0; i < dataGridViewKZXSummary.SelectedRows.Count; i++)
            {
                index = dataGridViewKZXSummary.SelectedRows[i].Index;
                if (index >= kzxs.Count)
                    return;
                selectedObjecIds.Add(kzxs[index].objId);
            }

            // 检查索引是否有效
            if (index < 0 || index >= kzxs.Count)
                return;


            // The handler runs from the panel rather than from a command, so the document is
            // locked before the editor's selection is changed.
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            using (DocumentLock docLock = doc.LockDocument())
            {
                Editor ed = doc.Editor;
                using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
                {
                    // Replaces the editor's pickfirst selection with every id gathered above, so
                    // the shapes of all selected rows are highlighted together.
                    ed.SetImpliedSelection(selectedObjecIds.ToArray());
                    tran.Commit();
                }
            }
        }

        /// <summary>
        /// 刷新，采用文本框的值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Same call as the hover and double-click handlers; the grid is not rebound here.
            ghcl6.refreshKZXGrid();
        }

        /// <summary>
        /// 移除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelZH_Click(object sender, EventArgs e)
        {
            if (kzxs == null)
                return;
            if (dataGridViewKZXSummary.SelectedRows.Count == 0)
                return;

            // 获取所有选中行的索引
            int index = -1;
            List<int> selectedIndices = new List<int>();
            for (int i = 0; i < dataGridViewKZXSummary.SelectedRows.Count; i++)
            {
                index = dataGridViewKZXSummary.SelectedRows[i].Index;
                selectedIndices.Add(index);
            }

            // 从小到大排序（再从后往前删除，避免索引错位）
            selectedIndices.Sort();


            // 删除CAD中的图形
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            using (DocumentLock docLock = doc.LockDocument())
            {
                using (Transaction tran = doc.Database.TransactionManager.StartTransaction())
                {
                    // 先从后往前删除图形
                    for (int i = selectedIndices.Count - 1; i >= 0; i--)
                    {
                        int removeIndex = selectedIndices[i];
                        // Indices outside the list are skipped; each remaining item calls clearTag
                        // before it leaves the list.
                        if (removeIndex >= 0 && removeIndex < kzxs.Count)
                        {
                            kzxs[removeIndex].clearTag();
                            
                            kzxs.RemoveAt(removeIndex);
                        }
                    }
                    tran.Commit();
                }
            }

            // 重新绑定数据源
            updateDataGridView(kzxs);

            // 智能定位逻辑
            if (index < 0 || selectedIndices[0] >= dataGridViewKZXSummary.Rows.Count)
                return;
            // Example: rows 2 and 4 removed gives 2, the row that moved up into the first removed
            // slot.
            int targetIndex = selectedIndices[0];

            // 确保索引有效
            if (targetIndex >= 0 && targetIndex < dataGridViewKZXSummary.Rows.Count)
            {
                // 先选中再设置当前单元格
                dataGridViewKZXSummary.Rows[targetIndex].Selected = true;
                dataGridViewKZXSummary.CurrentCell = dataGridViewKZXSummary.Rows[targetIndex].Cells[1];
                dataGridViewKZXSummary.Refresh(); // 强制界面刷新
            }
        }

        /// <summary>
        /// 点击一下也选中行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewKZXSummary_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            int index = e.RowIndex;
            // e.RowIndex is -1 for a click on a column header, so header clicks are ignored.
            if (index == -1 || index >= dataGridViewKZXSummary.Rows.Count)
                return;
            // Selecting the row raises SelectionChanged, which then highlights its shape in the
            // drawing.
            dataGridViewKZXSummary.Rows[index].Selected = true;
        }

        /// <summary>
        /// 鼠标悬停时换回值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KZXDataGridView_MouseHover(object sender, EventArgs e)
        {
            ghcl6.refreshKZXGrid();
        }

        /// <summary>
        /// 双击单元格时换回值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dataGridViewKZXSummary_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            ghcl6.refreshKZXGrid();
        }


    }
}
