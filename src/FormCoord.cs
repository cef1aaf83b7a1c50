/*
 * A coordinate form whose grid holds point number, X, Y and colour code. The draw button hands the
 * grid rows to ghcl6.DrawPoint. The fetch button lets ghcl6.Getdhcoord fill an emptied copy of the
 * table and then replaces the grid rows with the result. Both buttons go through GetTable, which
 * copies the grid into a DataTable whose columns match the grid's columns.
 */
using System;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace garsarex
{
    /// <summary>
    /// 坐标展点：表格录入 点号/X/Y/色号，展点写入图中，取点读出图中所有点号块
    /// </summary>
    public class FormCoord : Form
    {
        public DataGridView dataGridViewCoord;
        private Button buttonDraw;
        private Button buttonGet;

        public FormCoord()
        {
            dataGridViewCoord = new DataGridView
            {
                Name = "dataGridViewCoord",
                Location = new Point(5, 5),
                Size = new Size(420, 340),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // Columns are named by their header texts; GetTable copies these names, so the
            // DataTable and the grid share column names and order.
            foreach (string col in new[] { "点号", "X", "Y", "色号" })
            {
                dataGridViewCoord.Columns.Add(col, col);
            }
            buttonDraw = new Button { Name = "buttonDraw", Text = "展点", Location = new Point(5, 352), Size = new Size(100, 29), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            buttonGet = new Button { Name = "buttonGet", Text = "取点", Location = new Point(325, 352), Size = new Size(100, 29), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            buttonDraw.Click += (s, e) => ghcl6.DrawPoint(GetTable());
            buttonGet.Click += buttonGet_Click;
            Controls.AddRange(new Control[] { dataGridViewCoord, buttonDraw, buttonGet });
            Name = "FormCoord";
            Text = "插、取坐标点";
            ClientSize = new Size(430, 386);
            StartPosition = FormStartPosition.CenterParent;
        }

        /// <summary>
        /// 表格中已录入的行
        /// </summary>
        private DataTable GetTable()
        {
            // EndEdit commits a cell that is still being edited, so its value is included.
            dataGridViewCoord.EndEdit();
            DataTable dt = new DataTable("坐标");
            foreach (DataGridViewColumn col in dataGridViewCoord.Columns)
            {
                dt.Columns.Add(col.Name);
            }
            foreach (DataGridViewRow row in dataGridViewCoord.Rows)
            {
                // The blank new-row placeholder at the bottom of the grid is skipped.
                if (!row.IsNewRow)
                {
                    // Every cell becomes a string and an empty cell becomes "", so each DataTable
                    // column holds only text.
                    dt.Rows.Add(row.Cells.Cast<DataGridViewCell>().Select(c => (object)(c.Value ?? "").ToString()).ToArray());
                }
            }
            return dt;
        }

        private void buttonGet_Click(object sender, EventArgs e)
        {
            DataTable dt = GetTable();
            // Only the column layout is kept; Getdhcoord fills the emptied table.
            dt.Rows.Clear();
            ghcl6.Getdhcoord(dt);
            dataGridViewCoord.Rows.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                // ItemArray follows the DataTable column order, which matches the grid's columns.
                dataGridViewCoord.Rows.Add(dr.ItemArray);
            }
        }
    }
}
