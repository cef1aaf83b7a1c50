/*
 * Lists the building labels held in shared static lists in an editable grid and, once a label is
 * picked, fills four detail grids with the outlines, points and distance dimensions that carry the
 * same zh value. Users can renumber, rename and remove labels and edit dimension flags, and the
 * changes are written back to the drawing. updateZHDataGridView must run first: it stores the
 * lists and the owning document's name, which the select and zoom helpers use to switch AutoCAD
 * back to that document. Every grid keeps a hidden ObjectID column, which the handlers read to map
 * a row back to its drawing entity. Drawing changes run under a document lock inside a
 * transaction.
 */
using System;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms.VisualStyles;
using DotNetARX;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices; // core应用程序对象服务
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices; // 数据库对象服务
using Autodesk.AutoCAD.Geometry; // 点对象
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace garsarex
{
    /// <summary>
    /// All entity data lives in static properties, so every instance and the static helpers
    /// SelectZHrelated and ZoomToZH share one set of lists; constructing another instance empties
    /// them for all.
    /// </summary>
    public class ZHTreeView : UserControl
    {
        #region controls

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Label grid, bound to a DataTable rebuilt on every update; the handlers treat row i as
        /// zhs[i], so the rows must stay in list order.
        /// </summary>
        internal DataGridView dataGridViewZH;
        private Button btnAddZH;
        private Button btnDelZH;
        /// <summary>
        /// Shows the entities of the picked label for which isBuildingSingle() holds, with their area;
        /// read-only because it is bound to anonymous objects.
        /// </summary>
        private DataGridView dataGridViewBuilding;
        /// <summary>
        /// Points of the picked label, sorted by dh.
        /// </summary>
        private DataGridView dataGridViewDH;
        /// <summary>
        /// Distance dimensions of the picked label, with editable 出表, 位置 and 比对距离 cells.
        /// </summary>
        private DataGridView dataGridViewDIM;
        private Label labelZH;
        private Label labelBD;
        private Label label1;
        private Label label2;
        private Button buttonRefresh;
        private Label label3;
        /// <summary>
        /// Entities of the picked label for which isBuildingAxis() holds.
        /// </summary>
        private DataGridView dataGridViewZTBD;
        private Button buttonDelAllZH;

        #endregion

        #region static variables

        /// <summary>
        /// Label entities in display order; after any reorder or removal, each label's order equals
        /// its index plus one.
        /// </summary>
        public static List<GHCLENT> zhs { get; set; }       //幢号文字
        public static List<GHCLENT> bds { get; set; }       //构面线
        public static List<GHCLENT> pobds { get; set; }     //多段线构面线
        public static List<GHCLENT> dhs { get; set; }       //定位点
        /// <summary>
        /// Dimension entries; one drawing dimension can appear more than once here, with a
        /// different zh in each entry.
        /// </summary>
        public static List<GHCLENT> splitedDims { get; set; }   //距离标注
        public static List<GHCLENT> singleaxiss { get; set; }   //轴线标注
        /// <summary>
        /// Name of the document the lists were loaded from; empty until updateZHDataGridView runs,
        /// and an empty value makes the select and zoom helpers return at once.
        /// </summary>
        public static string paneDocName { get; set; }

        /// <summary>
        /// Passed to ghcl6.removeFromGroup as a group name when a label is removed, alongside the
        /// label's own handle string.
        /// </summary>
        public static string groupNameZH = "幢名文字组";

        #endregion

        /// <summary>
        /// Resets every shared list to empty and clears the document name, so data loaded through
        /// another instance is dropped until the next update.
        /// </summary>
        public ZHTreeView()
        {
            InitializeComponent();

            zhs = new List<GHCLENT>();
            bds = new List<GHCLENT>();
            pobds = new List<GHCLENT>();
            dhs = new List<GHCLENT>();
            splitedDims = new List<GHCLENT>();
            singleaxiss = new List<GHCLENT>();
            paneDocName = "";
        }

        #region Update treeview

        /// <summary>
        /// Stores the given list objects themselves (not copies) as the shared lists, leaves pobds
        /// and singleaxiss untouched, and rebuilds the label grid from zhs. The detail grids are
        /// always unbound, so they stay empty until ZoomToZH refills them. With bRestoreSelection
        /// true, the row index selected before the rebuild is selected again if it still exists:
        /// row 3 stays selected after a rename, but is dropped when only 3 rows (indexes 0 to 2)
        /// remain.
        /// </summary>
        public void updateZHDataGridView(List<GHCLENT> listZH, List<GHCLENT> listBD,
                                        List<GHCLENT> listDH, List<GHCLENT> listSplitedDIM, 
                                        bool bRestoreSelection = true)
        {
            //更新列表
            zhs = listZH;
            bds = listBD;
            dhs = listDH;
            splitedDims = listSplitedDIM;

            // The name is read under a document lock and later matched against open documents, so
            // the pane keeps acting on this drawing even when another becomes active.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                using (doc.LockDocument())
                {
                    paneDocName = doc.Name;
                }
            }

            //记下当前选中行的序号
            int currentIdx = -1;
            // A full-row selection is used first; otherwise the row of the first selected cell is
            // taken, because F2 editing can leave a cell selection without a row selection.
            if (dataGridViewZH.SelectedRows.Count > 0)
            {
                currentIdx = dataGridViewZH.SelectedRows[0].Index;
            }
            else if (dataGridViewZH.SelectedCells.Count > 0)
            {
                currentIdx = dataGridViewZH.SelectedCells[0].RowIndex;
            }


            // A DataTable is bound rather than a list of anonymous objects, because anonymous-type
            // properties are read-only and would block the 序号 and 幢名文字 edits handled in
            // CellEndEdit.
            System.Data.DataTable dt = new System.Data.DataTable();

            //Create typed columns in the DataTable: 序号, 幢名文字
            dt.Columns.Add("序号", typeof(int));
            dt.Columns.Add("幢名文字", typeof(string));
            dt.Columns.Add("ObjectID", typeof(ObjectId));


            foreach (GHCLENT gh in zhs)
            {
                // Rows are added in zhs order, which makes grid row i correspond to zhs[i].
                dt.Rows.Add(new object[] { gh.order, gh.text, gh.objId });
            }

            dt.Columns[0].ReadOnly = false;
            dt.Columns[1].ReadOnly = false;



            var result = listZH.Select(
                zh => new { 序号 = zh.order, 幢名文字 = zh.text, ObjectID = zh.objId }
                ).ToList();

            dataGridViewZH.DataSource = dt;
            dataGridViewZH.ClearSelection();
            // ObjectID stays bound but hidden, so CellEndEdit can find the edited label by id
            // instead of by position.
            dataGridViewZH.Columns["ObjectID"].Visible = false;
            dataGridViewZH.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            dataGridViewZH.RowHeadersWidth = 30;
            dataGridViewZH.Columns["幢名文字"].MinimumWidth = 140;
            // Programmatic sort mode keeps a header click from re-sorting the order and name
            // columns and breaking the row-to-list match.
            dataGridViewZH.Columns[0].SortMode = DataGridViewColumnSortMode.Programmatic;
            dataGridViewZH.Columns[1].SortMode = DataGridViewColumnSortMode.Programmatic;

            // Clearing the detail grids here means they never show entities of a label that may
            // have been renamed or removed.
            dataGridViewZTBD.DataSource = null;
            dataGridViewBuilding.DataSource = null;
            dataGridViewDH.DataSource = null;
            dataGridViewDIM.DataSource = null;

            if (bRestoreSelection)
            {
                // Clearing the current cell and the selection first leaves only the restored row
                // selected after rebinding.
                dataGridViewZH.CurrentCell = null;
                dataGridViewZH.ClearSelection();

                //恢复选中的行
                if (currentIdx != -1 && currentIdx < dataGridViewZH.Rows.Count)
                {
                    dataGridViewZH.Rows[currentIdx].Selected = true;
                }
            }
            else
            {
                dataGridViewZTBD.DataSource = null;
                dataGridViewBuilding.DataSource = null;
                dataGridViewDH.DataSource = null;
                dataGridViewDIM.DataSource = null;
            }
        }

        /// <summary>
        /// Splits the given entities into two grids: those for which isBuildingAxis() holds go to
        /// dataGridViewZTBD, and those for which isBuildingSingle() holds go to dataGridViewBuilding. An
        /// entity passing both tests shows in both grids. Area is printed with three decimals, so
        /// 123.45678 becomes "123.457".
        /// </summary>
        void updateBuildingDataGridView(List<GHCLENT> listBuildings)
        {
            List<GHCLENT> listZTBD = listBuildings.FindAll(x => x.isBuildingAxis());
            var resultZTBD = listZTBD.Select(
                bd => new
                {
                    实体类型 = bd.getClassName(),
                    实体ID = bd.objId,
                    ObjectID = bd.objId
                }
                ).ToList();
            // Binding to anonymous objects makes every column read-only; the hidden ObjectID
            // column is what the selection handlers read back.
            dataGridViewZTBD.DataSource = resultZTBD;
            dataGridViewZTBD.Columns["实体类型"].MinimumWidth = 70;
            dataGridViewZTBD.Columns["实体ID"].MinimumWidth = 120;
            dataGridViewZTBD.ClearSelection();
            dataGridViewZTBD.Columns["ObjectID"].Visible = false;

            List<GHCLENT> listResult = listBuildings.FindAll(x => x.isBuildingSingle());
            var result = listResult.Select(
                bd => new
                {
                    构面类型 = bd.type,
                    实体类型 = bd.getClassName(),
                    面积 = bd.area.ToString("f3"),
                    ObjectID = bd.objId
                }
                ).ToList();
            dataGridViewBuilding.DataSource = result;
            dataGridViewBuilding.Columns["构面类型"].Width = 90;
            dataGridViewBuilding.Columns["实体类型"].Width = 90;
            dataGridViewBuilding.ClearSelection();
            dataGridViewBuilding.Columns["ObjectID"].Visible = false;
            dataGridViewBuilding.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
        }

        /// <summary>
        /// Sorts the passed list in place by dh before binding, so the caller's list order changes
        /// too. Coordinates are printed with three decimals, and xx and yy are shown as they stand.
        /// </summary>
        public void updateDHDataGridView(List<GHCLENT> listDHs)
        {
            //sorting
            listDHs.Sort((x, y) => x.dh.CompareTo(y.dh));

            var result = listDHs.Select(
                dh => new
                {
                    点号 = dh.dh,
                    定位X = dh.position.Y.ToString("f3"), 定位Y = dh.position.X.ToString("f3"),
                    dh.xx, dh.yy,
                    实体ID = dh.objId, ObjectID = dh.objId
                }
                ).ToList();
            dataGridViewDH.DataSource = result;
            dataGridViewDH.Columns["点号"].Width = 50;
            dataGridViewDH.Columns["定位X"].Width = 90;
            dataGridViewDH.Columns["定位Y"].Width = 96;
            dataGridViewDH.Columns["实体ID"].Width = 140;
            dataGridViewDH.ClearSelection();
            dataGridViewDH.Columns["ObjectID"].Visible = false;
            dataGridViewDH.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
        }

        void updateDIMDataGridView(List<GHCLENT> listDIMs)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            //Create typed columns in the DataTable.
            dt.Columns.Add("出表", typeof(bool));
            dt.Columns.Add("位置", typeof(string));
            dt.Columns.Add("本幢", typeof(string));
            dt.Columns.Add("另端", typeof(string));
            dt.Columns.Add("距离", typeof(string));
            dt.Columns.Add("比对距离", typeof(string));
            dt.Columns.Add("ObjectID", typeof(ObjectId));

            //sorting
            listDIMs.Sort((x, y) => x.direction.CompareTo(y.direction));


            foreach (GHCLENT dim in listDIMs)
            {
                dt.Rows.Add(new object[] { 
                    dim.dimToTable, dim.dimpos,
                    dim.zh, dim.zhAnother,
                    dim.distance.ToString("f3"), dim.dimRealDis.ToString("f3"),
                    dim.objId
                });
            }

            // Index 0 and 1 are 出表 and 位置; 比对距离 is unlocked next, leaving 本幢, 另端, 距离 and ObjectID
            // read-only.
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                dt.Columns[i].ReadOnly = i < 2 ? false : true;
            }
            dt.Columns["比对距离"].ReadOnly = false;

            dataGridViewDIM.DataSource = dt;
            dataGridViewDIM.ClearSelection();
            dataGridViewDIM.Columns["ObjectID"].Visible = false;

            //using CheckBoxColumn
            dataGridViewDIM.Columns.RemoveAt(0);
            DataGridViewCheckBoxColumn checkBoxColumn = new DataGridViewCheckBoxColumn();
            checkBoxColumn.DataPropertyName = "出表";
            checkBoxColumn.HeaderText = "出表";
            checkBoxColumn.Width = 50;
            checkBoxColumn.HeaderText = "出表";
            dataGridViewDIM.Columns.Insert(0, checkBoxColumn);

            //comboboxcolumn
            dataGridViewDIM.Columns.RemoveAt(1);
            DataGridViewComboBoxColumn combobox = new DataGridViewComboBoxColumn();
            combobox.DataPropertyName = "位置";
            combobox.HeaderText = "位置";
            combobox.DropDownWidth = 60;
            combobox.Width = 70;
            combobox.MaxDropDownItems = 4;
            combobox.FlatStyle = FlatStyle.Flat;
            // The empty entry lets rows with no position display; a stored value that is not in
            // this list makes the combo cell raise a DataError.
            combobox.Items.AddRange("", "外", "轴", "挂", "檐");
            combobox.HeaderText = "位置";
            dataGridViewDIM.Columns.Insert(1, combobox);

            dataGridViewDIM.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            dataGridViewDIM.Columns["距离"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
            dataGridViewDIM.Columns["比对距离"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;


            dataGridViewDIM.CellValueChanged += new DataGridViewCellEventHandler(dataGridViewDIM_CellValueChanged);
            dataGridViewDIM.CurrentCellDirtyStateChanged += new EventHandler(dataGridViewDIM_CurrentCellDirtyStateChanged);
        }

        /// <summary>
        /// Check box and combo box edits are otherwise committed only when the cell loses focus;
        /// committing as soon as the cell becomes dirty makes CellValueChanged run on the click
        /// itself.
        /// </summary>
        void dataGridViewDIM_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridViewDIM.IsCurrentCellDirty)
            {
                // This fires the cell value changed handler below  
                dataGridViewDIM.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Writes an edited 出表 or 位置 back. It finds the entry by ObjectID and 本幢 and sets dim1out
        /// or dim2out from the tick. It then copies the out flags and the position to every entry
        /// with that ObjectID, updates the dimension's Suffix in the drawing and selects that
        /// dimension alone.
        /// </summary>
        void dataGridViewDIM_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            DataGridViewCheckBoxCell checkCell = (DataGridViewCheckBoxCell)this.dataGridViewDIM.Rows[e.RowIndex].Cells[0];
            DataGridViewComboBoxCell comboboxCell = (DataGridViewComboBoxCell)this.dataGridViewDIM.Rows[e.RowIndex].Cells[1];

            // Nothing is written while either editable cell holds null or the shared list is
            // missing.
            if (checkCell.Value == null || ZHTreeView.splitedDims == null || comboboxCell.Value == null)
            {
                return;
            }

            ObjectId objId = (ObjectId)dataGridViewDIM.Rows[e.RowIndex].Cells["ObjectID"].Value;
            string strZH = dataGridViewDIM.Rows[e.RowIndex].Cells["本幢"].Value as string;


            // Entries that share one ObjectID differ by zh, so 本幢 picks the entry of the label
            // this row belongs to.
            GHCLENT dim = ZHTreeView.splitedDims.Find(x=>x.objId == objId && x.zh ==strZH);
            if (dim != null)
            {
                string pos = comboboxCell.Value as string;
                bool isTable = (bool)checkCell.Value;
                // When neither value differs from the stored entry, the drawing is left alone, so
                // a repeated event does no work.
                if (dim.dimpos != pos || dim.dimToTable != isTable)
                {
                    dim.dimpos = pos;
                    dim.dimToTable = isTable;
                    if (isTable)
                    {
                        // dim1 and dim2 name the labels at the two ends. Only the flag of the end
                        // equal to this row's 本幢 follows the tick: 本幢 equal to dim2 and ticked
                        // gives dim2out = 1 and leaves dim1out unchanged.
                        if (dim.zh == dim.dim1)
                        {
                            dim.dim1out = 1;
                        }
                        else
                        {
                            dim.dim2out = 1;
                        }
                    }
                    else
                    {
                        if (dim.zh == dim.dim1)
                        {
                            dim.dim1out = 0;
                        }
                        else
                        {
                            dim.dim2out = 0;
                        }
                    }

                    // Both out flags and the position are copied to every entry of the same
                    // dimension so all its rows agree; dimToTable is not copied, so each row keeps
                    // its own tick.
                    foreach (GHCLENT ghcl in ZHTreeView.splitedDims)
                    {
                        if (ghcl.objId == dim.objId)
                        {
                            ghcl.dim1out = dim.dim1out;
                            ghcl.dim2out = dim.dim2out;
                            ghcl.dimpos = dim.dimpos;
                        }
                    }

                    Document doc = Application.DocumentManager.MdiActiveDocument;
                    if (doc != null)
                    {
                        // Lock the document while we make changes
                        using (doc.LockDocument())
                        {
                            Database db = doc.Database;
                            Editor ed = doc.Editor;
                            // Start a transaction
                            Transaction acTrans = db.TransactionManager.StartTransaction();
                            // Only an AlignedDimension is changed, and it is upgraded to write
                            // only when the suffix differs. Choosing 轴 leaves the Suffix empty,
                            // the same as the blank entry, so 轴 is kept only in dimpos.
                            AlignedDimension lg = objId.GetObject(OpenMode.ForRead) as AlignedDimension;
                            if (lg != null && lg.Suffix != pos)
                            {
                                lg.UpgradeOpen();
                                lg.Suffix = pos;
                                if (lg.Suffix == "轴")
                                {
                                    lg.Suffix = "";
                                }
                                lg.DowngradeOpen();
                            }
                            dim.writeTag();
                            //提交事务
                            acTrans.Commit();
                            // The implied selection is emptied and then set to this dimension
                            // alone, replacing anything picked before.
                            ed.SetImpliedSelection(new ObjectId[0]);
                            ed.SetImpliedSelection(new ObjectId[] { dim.objId });
                        }
                    }
                    // Repainting makes CellPainting run again for the changed row.
                    dataGridViewDIM.Invalidate();
                }
            }
        }

        #endregion

        #region 同步选择

        /// <summary>
        /// Linear search by ObjectId; returns false for an empty list.
        /// </summary>
        public bool entInZHs(ObjectId id)
        {
            foreach (GHCLENT zh in zhs)
            {
                if (zh.objId == id)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Makes the document named paneDocName active; if several documents have that name, the
        /// last one enumerated wins. It then sets the implied selection to this one entity and
        /// applies the current view again. Only ent.objId is used, so callers can pass a GHCLENT
        /// built from an id alone. AutoCAD runtime errors are written to the command line instead
        /// of being thrown.
        /// </summary>
        void SelectGHCLENT(GHCLENT ent)
        {
            if (ent == null || DotNetARX.Tools.IsNullOrWhiteSpace(paneDocName))
            {
                return;
            }
            IEnumerator etor1 = Application.DocumentManager.GetEnumerator();
            while (etor1.MoveNext())
            {
                Autodesk.AutoCAD.ApplicationServices.Document docu = etor1.Current as Document;
                if (docu.Name == ZHTreeView.paneDocName)
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = docu;
                }
            }
            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
            {
                return;
            }

            // Lock the document while we make changes
            using (acDoc.LockDocument())
            {
                Database acCurDb = acDoc.Database;
                Editor acDocEd = acDoc.Editor;
                try
                {
                    acDocEd.SetImpliedSelection(new ObjectId[] { ent.objId });
                    using (ViewTableRecord view = acDocEd.GetCurrentView())
                    {
                        acDocEd.SetCurrentView(view);
                    }
                    return;
                }
                catch (Autodesk.AutoCAD.Runtime.Exception er)
                {
                    acDocEd.WriteMessage(er.ToString() + "\n");
                }
            }

        }


        /// <summary>
        /// Scans every model-space entity, wraps each in a GHCLENT and calls readTag. Among those
        /// with a non-blank type, it selects an entity when its zh equals the label's zh and
        /// isZH, isDH or isBuildingSingle holds, or when isDim holds and dim1 or dim2 equals the
        /// label's zh. With andbuilding_axis true, same-zh entities for which isZH or
        /// isBuildingAxis holds are added as well. Cost grows with the number of entities in model
        /// space.
        /// </summary>
        public static void SelectZHrelated(GHCLENT zh, bool andbuilding_axis = false)
        {
            if (zh == null || DotNetARX.Tools.IsNullOrWhiteSpace(ZHTreeView.paneDocName))
            {
                return;
            }

            IEnumerator etor1 = Application.DocumentManager.GetEnumerator();
            while (etor1.MoveNext())
            {
                Document docu = etor1.Current as Document;
                if (docu.Name == ZHTreeView.paneDocName)
                {
                    Application.DocumentManager.MdiActiveDocument = docu;
                }
            }

            //pickstyle=1以允许选择编组
            int orgPick = Convert.ToInt32(Application.GetSystemVariable("PICKSTYLE").ToString());
            Application.SetSystemVariable("PICKSTYLE", 1);

            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
            {
                return;
            }



            // Lock the document while we make changes
            List<ObjectId> objs = new List<ObjectId>();
            using (acDoc.LockDocument())
            {
                Database acCurDb = acDoc.Database;
                Editor acDocEd = acDoc.Editor;

                // Start a transaction
                Transaction acTrans = acCurDb.TransactionManager.StartTransaction();

                List<Entity> ents = LinqToCAD.GetEntsInModelSpace(acCurDb);
                if (ents != null)
                {
                    foreach (Entity ent in ents)
                    {
                        // readTag runs before type, zh, dim1 and dim2 are read, because all the
                        // tests below depend on those fields.
                        GHCLENT ghcl = new GHCLENT(ent.ObjectId);
                        ghcl.readTag();
                        if (!Tools.IsNullOrWhiteSpace(ghcl.type))
                        {
                            if (andbuilding_axis)
                            {
                                //构面和轴线
                                if (ghcl.zh == zh.zh)
                                {
                                    if (ghcl.isZH() || ghcl.isBuildingAxis())
                                    {
                                        objs.Add(ent.ObjectId);
                                    }
                                }
                            }
                            //如果与当前幢号相同，构面线，文字，点
                            if (ghcl.zh == zh.zh)
                            {
                                if (ghcl.isZH() || ghcl.isDH() || ghcl.isBuildingSingle())
                                {
                                    objs.Add(ent.ObjectId);
                                }
                            }
                            //含有当前幢号的距离标注
                            if (ghcl.isDim())
                            {
                                if (ghcl.dim1 == zh.zh || ghcl.dim2 == zh.zh)
                                {
                                    objs.Add(ent.ObjectId);
                                }
                            }
                        }
                    }
                }

                // Everything collected becomes one implied selection, replacing whatever was
                // selected before.
                ObjectId[] ids = objs.ToArray();
                acDocEd.SetImpliedSelection(ids);

                // Commit the changes
                acTrans.Commit();
            }

            Application.SetSystemVariable("PICKSTYLE", orgPick);
        }

        /// <summary>
        /// Activates the pane's document. For a label not inside a block, it zooms to a 200 by 200
        /// window centred on the label when the label lies outside the view shrunk by 10 on each
        /// side, or when the view is smaller than 200 in both directions. For a 100 by 100 view
        /// centred at (0,0), the inner box runs from -40 to 40: a point at (45,0) fails the first
        /// test, and a point at (10,0) passes it but the second test still widens the view. A pane,
        /// when given, gets its detail grids refilled.
        /// </summary>
        public static void ZoomToZH(GHCLENT zh, ZHTreeView pane = null)
        {
            if (zh == null)
            {
                return;
            }

            if (DotNetARX.Tools.IsNullOrWhiteSpace(paneDocName))
            {
                return;
            }

            IEnumerator etor1 = Application.DocumentManager.GetEnumerator();
            while (etor1.MoveNext())
            {
                Document docu = etor1.Current as Document;
                if (docu.Name == ZHTreeView.paneDocName)
                {
                    Application.DocumentManager.MdiActiveDocument = docu;
                }
            }
            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
            {
                return;
            }

            // Lock the document while we make changes
            using (acDoc.LockDocument())
            {
                Editor acDocEd = acDoc.Editor;

                Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction();

                if (!zh.inBlock && zh != null)
                {
                    Point3d zhPoint = zh.position;
                    using (ViewTableRecord view = acDocEd.GetCurrentView())
                    {
                        //先转的视图
                        zhPoint = zhPoint.TransformBy(MyTools.WorldToEye(view));
                        double x = zhPoint.X;
                        double y = zhPoint.Y;
                        // The 10-unit margin treats a label that sits right at the edge of the
                        // view as outside, so it gets recentred.
                        double minX = view.CenterPoint.X - view.Width / 2 + 10;
                        double minY = view.CenterPoint.Y - view.Height / 2 + 10;
                        double maxX = view.CenterPoint.X + view.Width / 2 - 10;
                        double maxY = view.CenterPoint.Y + view.Height / 2 - 10;
                        if (x > maxX || y > maxY || x < minX || y < minY)
                        {
                            view.CenterPoint = new Point2d(zhPoint.X, zhPoint.Y);
                            view.Width = 200;
                            view.Height = 200;
                        }

                        // A view already smaller than 200 in both directions is widened, so the
                        // label is shown with some surroundings.
                        if (view.Width < 200 && view.Height < 200)
                        {
                            view.CenterPoint = new Point2d(zhPoint.X, zhPoint.Y);
                            view.Width = 200;
                            view.Height = 200;
                        }
                        acDocEd.SetCurrentView(view);
                    }
                }
                // Commit the changes
                acTrans.Commit();
            }
            if (pane != null)
            {
                // The detail grids get only the entries of bds, dhs and splitedDims whose zh
                // equals the label's zh; FindAll returns new lists, so the sorting done by the
                // grid updates leaves the shared lists' order alone.
                List<GHCLENT> ghBDs = bds.FindAll(x => x.zh==zh.zh);
                List<GHCLENT> ghDHs = dhs.FindAll(x => x.zh == zh.zh);
                List<GHCLENT> ghDIMs = splitedDims.FindAll(x=>x.zh == zh.zh);

                pane.updateBuildingDataGridView(ghBDs);
                pane.updateDHDataGridView(ghDHs);
                pane.updateDIMDataGridView(ghDIMs);
            }
        }
        #endregion

        #region 事件
        void listViewZH_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (zhs == null)
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewZH.SelectedRows.Count; i++)
            {
                index = dataGridViewZH.SelectedRows[i].Index;
            }

            if (index < 0 || index >= zhs.Count)
            {
                return;
            }
        }

        /// <summary>
        /// Removes the selected labels. For each one it calls ghcl6.removeFromGroup with the shared
        /// group name and with the label's handle string, then drops the label from the implied
        /// selection. It calls ghcl6.untagZHEntities when no other label has the same text, then calls
        /// clearTag. Finally the remaining labels are renumbered and writeTag is called on each. The
        /// grid allows one selected row, so a single label is removed and the row now at its
        /// position is selected.
        /// </summary>
        void btnDelZH_Click(object sender, EventArgs e)
        {
            if (zhs == null)
            {
                return;
            }
            if (dataGridViewZH.SelectedRows.Count == 0)
            {
                return;
            }

            int index = -1;
            List<int> selIndexes = new List<int>();
            for (int i = 0; i < dataGridViewZH.SelectedRows.Count; i++)
            {
                index = dataGridViewZH.SelectedRows[i].Index;
                selIndexes.Add(index);
            }

            // Get the current document and database
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            // Lock the document while we make changes
            using (acDoc.LockDocument())
            {
                Database db = acDoc.Database;
                // Start a transaction
                Transaction trans = db.TransactionManager.StartTransaction();
                //倒序，防止一个节点以上被删除后对影响到其序号
                for (int i = selIndexes.Count - 1; i >= 0; i--)
                {
                    int idx = selIndexes[i];
                    // Indexes outside zhs are skipped, so a grid that is out of step with the list
                    // cannot remove the wrong end of it.
                    if (idx < 0 || idx >= zhs.Count)
                    {
                        continue;
                    }
                    GHCLENT gh = zhs[idx];
                    ghcl6.removeFromGroup(db, ZHTreeView.groupNameZH, gh.objId);
                    ghcl6.removeFromGroup(db, gh.objId.Handle.ToString(), gh.objId);
                    PromptSelectionResult pr = ed.SelectImplied();
                    if (pr.Status == PromptStatus.OK)
                    {
                        //从判断区中去掉幢号
                        ObjectId[] ids = pr.Value.GetObjectIds().Except(new ObjectId[] { gh.objId }).ToArray();
                        ed.SetImpliedSelection(ids);
                    }
                    // The count includes gh itself, so a value of 1 means no other label has this
                    // text; with texts A, B and A, removing one A gives 2 and skips untagZHEntities.
                    int cnts = zhs.Count(x =>
                    {
                        return x.text.Equals(gh.text);
                    });
                    if (cnts == 1)      //如果删除的是最后一个相同幢号
                    {
                        ghcl6.untagZHEntities(db, gh.text);
                    }
                    gh.clearTag();
                    zhs.RemoveAt(idx);
                }
                // Orders are reassigned from list position, so orders 1, 2 and 4 left after a
                // removal become 1, 2 and 3.
                for (int i = 0; i < zhs.Count; i++)
                {
                    zhs[i].order = i + 1;
                    zhs[i].writeTag();
                }
                trans.Commit();
            }
            if (index < 0 || index >= dataGridViewZH.Rows.Count)
            {
                return;
            }

            // With one selected row, topRowIndex equals index: removing row 1 of 4 selects the new
            // row 1, the former row 2. Removing the last row leaves topRowIndex past the end, so
            // no row is selected.
            int topRowIndex = index - selIndexes.Count + 1;
            updateZHDataGridView(zhs, bds, dhs, splitedDims);
            if (topRowIndex >= 0 && topRowIndex < dataGridViewZH.Rows.Count)
            {
                dataGridViewZH.Rows[topRowIndex].Selected = true;
                dataGridViewZH.CurrentCell = dataGridViewZH.Rows[topRowIndex].Cells[1];
                dataGridViewZH.Refresh();
            }
        }

        //add
        void btnAddZH_Click(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Returns the handle string of the first label whose text equals zh, the same string
        /// passed to ghcl6.removeFromGroup as a group name. It returns an empty string when nothing
        /// matches or zhs is null.
        /// </summary>
        public static string getGroupNameFromZHList(string zh)
        {
            string groupName = "";
            if (zhs != null)
            {
                foreach (GHCLENT gh in zhs)
                {
                    if (zh == gh.text)
                    {
                        groupName = gh.objId.Handle.ToString();
                        break;
                    }
                }
            }
            return groupName;
        }

        #endregion

        void dataGridViewBuilding_CellContentClick(object sender, DataGridViewCellEventArgs e)
        { 
        }

        /// <summary>
        /// Selects in the drawing the entity of the last selected row, using the row's hidden
        /// ObjectID.
        /// </summary>
        void dataGridViewBuilding_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (bds == null)
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewBuilding.SelectedRows.Count; i++)
            {
                index = dataGridViewBuilding.SelectedRows[i].Index;
            }
            if (index < 0 || index >= bds.Count )
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewBuilding.Rows[index].Cells["ObjectID"].Value;

            string select = dataGridViewBuilding.Rows[index].Cells["ObjectID"].Value.ToString();
            SelectGHCLENT(new GHCLENT(id));
        }

        /// <summary>
        /// Centres the view on every dhs entry whose id string equals sID. The view is shrunk to 50
        /// by 50 only when both sides exceed 50, so a closer zoom is kept. When several entries
        /// match, the last one sets the final view.
        /// </summary>
        void ZoomToDH(string sID)
        {
            if (DotNetARX.Tools.IsNullOrWhiteSpace(sID))
            {
                return;
            }

            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
            {
                return;
            }
            // Lock the document while we make changes
            using (acDoc.LockDocument())
            {
                Editor acDocEd = acDoc.Editor;
                Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction();
                foreach (GHCLENT ghcl in ZHTreeView.dhs)
                {
                    if (ghcl.objId.ToString() == sID)
                    {
                        Point3d zhPoint = ghcl.position;
                        using (ViewTableRecord view = acDocEd.GetCurrentView())
                        {
                            //先转的视图
                            zhPoint = zhPoint.TransformBy(MyTools.WorldToEye(view));
                            view.CenterPoint = new Point2d(zhPoint.X, zhPoint.Y);
                            if (view.Width > 50 && view.Height > 50)
                            {
                                view.Width = 50;
                                view.Height = 50;
                            }
                            acDocEd.SetCurrentView(view);
                        }
                    }
                }
                // Commit the changes
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Selects in the drawing the point of the last selected row; the row is read only when at
        /// least one point is loaded.
        /// </summary>
        void dataGridViewDH_SelectionChanged(object sender, EventArgs e)
        {
            if (dhs == null )
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewDH.SelectedRows.Count; i++)
            {
                index = dataGridViewDH.SelectedRows[i].Index;
            }
            if (index < 0 || dhs.Count < 1)
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewDH.Rows[index].Cells["ObjectID"].Value;

            string select = dataGridViewDH.Rows[index].Cells["ObjectID"].Value.ToString();
            SelectGHCLENT(new GHCLENT(id));
        }

        /// <summary>
        /// Works like ZoomToDH for dimension entries. It centres on point1, or on point2 when dim2
        /// equals the entry's zh, so the view lands on the end belonging to that label.
        /// </summary>
        void ZoomToDIM(string sID)
        {
            if (DotNetARX.Tools.IsNullOrWhiteSpace(sID))
            {
                return;
            }

            // Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (acDoc == null)
            {
                return;
            }
            // Lock the document while we make changes
            using (acDoc.LockDocument())
            {
                Editor acDocEd = acDoc.Editor;
                Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction();
                foreach (GHCLENT dim in ZHTreeView.splitedDims)
                {
                    if (dim.objId.ToString() == sID)
                    {
                        Point3d zhPoint = dim.point1;
                        if (dim.dim2 == dim.zh)
                        {
                            zhPoint = dim.point2;
                        }
                        using (ViewTableRecord view = acDocEd.GetCurrentView())
                        {
                            //先转的视图
                            zhPoint = zhPoint.TransformBy(MyTools.WorldToEye(view));
                            view.CenterPoint = new Point2d(zhPoint.X, zhPoint.Y);
                            if (view.Width > 50 && view.Height > 50)
                            {
                                view.Width = 50;
                                view.Height = 50;
                            }
                            acDocEd.SetCurrentView(view);
                        }
                    }
                }
                // Commit the changes
                acTrans.Commit();
            }
        }

        /// <summary>
        /// Selects in the drawing the dimension of the last selected row.
        /// </summary>
        void dataGridViewDIM_SelectionChanged(object sender, EventArgs e)
        {
            if (splitedDims == null)
            {
                return;
            }

            int index = -1;
            for (int i = 0; i < dataGridViewDIM.SelectedRows.Count; i++)
            {
                index = dataGridViewDIM.SelectedRows[i].Index;
            }

            if (index < 0 || index >= splitedDims.Count)
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewDIM.Rows[index].Cells["ObjectID"].Value;

            string select = dataGridViewDIM.Rows[index].Cells["ObjectID"].Value.ToString();
            SelectGHCLENT(new GHCLENT(id));
        }

        /// <summary>
        /// Uses the row of the last selected cell as an index into zhs. It zooms first, which
        /// refills the detail grids, then selects the label's related entities, including those for
        /// which isZH or isBuildingAxis holds.
        /// </summary>
        void dataGridViewZH_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        { 
            if (zhs == null )
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewZH.SelectedCells.Count; i++)
            {
                index = dataGridViewZH.SelectedCells[i].RowIndex;
            }
            if (index < 0 || index >= zhs.Count)
            {
                return;
            }

            GHCLENT zh = zhs[index];
            ZoomToZH(zh, this);  //选中
            SelectZHrelated(zh, true);  //加中
        }

        /// <summary>
        /// Double-click selects the row's entity in the drawing, like a selection change does.
        /// </summary>
        void dataGridViewBuilding_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (bds == null )
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewBuilding.SelectedCells.Count; i++)
            {
                index = dataGridViewBuilding.SelectedCells[i].RowIndex;
            }
            if (index < 0 || bds.Count < 1)
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewBuilding.Rows[index].Cells["ObjectID"].Value;

            string select = dataGridViewBuilding.Rows[index].Cells["ObjectID"].Value.ToString();
            SelectGHCLENT(new GHCLENT(id));
        }

        /// <summary>
        /// Selects the point of the double-clicked row in the drawing.
        /// </summary>
        void dataGridViewDH_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        { 
            if (dhs == null)
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewDH.SelectedCells.Count; i++)
            {
                index = dataGridViewDH.SelectedCells[i].RowIndex;
            }
            if (index < 0 || dhs.Count < 1)
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewDH.Rows[index].Cells["ObjectID"].Value;

            string select = dataGridViewDH.Rows[index].Cells["ObjectID"].Value.ToString();
            SelectGHCLENT(new GHCLENT(id));
        }

        /// <summary>
        /// Selects the dimension of the double-clicked row in the drawing.
        /// </summary>
        void dataGridViewDIM_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        { 
            if (splitedDims == null)
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewDIM.SelectedCells.Count; i++)
            {
                index = dataGridViewDIM.SelectedCells[i].RowIndex;
            }
            if (index < 0 || splitedDims.Count < 1)
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewDIM.Rows[index].Cells["ObjectID"].Value;

            string select = dataGridViewDIM.Rows[index].Cells["ObjectID"].Value.ToString();
            SelectGHCLENT(new GHCLENT(id));
        }
        #region 顺序

        /// <summary>
        /// Set in CellBeginEdit and read in CellEndEdit, so the handler knows the values from
        /// before the edit.
        /// </summary>
        int oldOrder = 999;
        string oldZH = "";

        void dataGridViewZH_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
        }

        /// <summary>
        /// Both values are captured whichever cell is edited; the cast relies on the 序号 column
        /// being typed int in the bound DataTable.
        /// </summary>
        void dataGridViewZH_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (dataGridViewZH == null)
            {
                return;
            }

            oldOrder = (int)dataGridViewZH[0, e.RowIndex].Value;
            oldZH = dataGridViewZH[1, e.RowIndex].Value.ToString();
        }

        /// <summary>
        /// Applies an edit to the label found by the row's hidden ObjectID. Column 0 moves the
        /// label to a new order and shifts the labels between the old and new positions. Column 1
        /// renames it, rejecting blank or duplicate names, and passes the old and new names to
        /// ghcl6.renameZH for each shared list.
        /// </summary>
        void dataGridViewZH_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridViewZH == null)
            {
                return;
            }

            ObjectId objId = (ObjectId)dataGridViewZH["ObjectID",e.RowIndex].Value;
            GHCLENT zh = zhs.Find(x => x.objId == objId);
            if (zh == null)
            {
                return;
            }

            if (e.ColumnIndex == 0)
            {
                int newOrder = (int)dataGridViewZH[e.ColumnIndex, e.RowIndex].Value;

                if (newOrder == oldOrder)
                {
                    return;
                }

                // Orders start at 1; a lower value is refused and the cell is reset to the
                // captured order.
                if (newOrder < 1)
                {
                    MessageBox.Show("无效的顺序号，需要大于0!");
                    dataGridViewZH[e.ColumnIndex, e.RowIndex].Value = oldOrder;
                    return;
                }

                // Get the current document and database
                Document doc = Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                {
                    return;
                }
                using (doc.LockDocument())
                {
                    Database db = doc.Database;
                    Editor ed = doc.Editor;
                    Transaction acTrans = db.TransactionManager.StartTransaction();

                    // Moving up shifts the labels in [new, old) down by one: with orders 1 to 5,
                    // moving order 4 to 2 turns 2 and 3 into 3 and 4, and the label takes 2.
                    if (newOrder < oldOrder)
                    {
                        List<GHCLENT> lstZHOldToNew = zhs.FindAll(x => x.order >= newOrder && x.order < oldOrder);

                        for (int i = 0; i < lstZHOldToNew.Count; i++)
                        {
                            lstZHOldToNew[i].order += 1;
                            lstZHOldToNew[i].writeTag();
                        }
                        zh.order = newOrder;
                        zh.writeTag();
                    }
                    else
                    {
                        // Moving down shifts the labels in (old, new] up by one: with five labels,
                        // entering 9 for order 2 turns 3, 4 and 5 into 2, 3 and 4, and the clamp
                        // below gives the label 5.
                        List<GHCLENT> lstZHOldToNew = zhs.FindAll(x => x.order > oldOrder && x.order <= newOrder);

                        for (int i = 0; i < lstZHOldToNew.Count; i++)
                        {
                            lstZHOldToNew[i].order -= 1;
                            lstZHOldToNew[i].writeTag();
                        }
                        if (newOrder > zhs.Count)
                        {
                            newOrder = zhs.Count;
                        }
                        zh.order = newOrder;
                        zh.writeTag();
                    }
                    // Sorting by order restores the match between zhs index and grid row before
                    // the grid is rebuilt.
                    zhs.Sort((x, y) => { return x.order.CompareTo(y.order); });

                    acTrans.Commit();
                }
                // The rebuild restores the selected row index; that index now holds whichever
                // label moved into that position. It runs once the edit has ended, because
                // rebinding inside CellEndEdit would change the current cell reentrantly.
                BeginInvoke(new Action(() => updateZHDataGridView(zhs, bds, dhs, splitedDims)));
            }
            else if (e.ColumnIndex == 1)
            {
                string newZH = dataGridViewZH[e.ColumnIndex, e.RowIndex].Value as string;

                if (Tools.IsNullOrWhiteSpace(newZH))
                {
                    MessageBox.Show("幢名不可以为空!");
                    dataGridViewZH[e.ColumnIndex, e.RowIndex].Value = oldZH;
                    return;
                }

                if (newZH == oldZH)
                {
                    return;
                }
                // The edited label still has its old text and newZH differs from it, so this test
                // only matches other labels.
                if (zhs.Count(x => x.text == newZH) > 0)
                {
                    MessageBox.Show("幢名存在重复!");
                    dataGridViewZH[e.ColumnIndex, e.RowIndex].Value = oldZH;
                    return;
                }

                Document acDoc = Application.DocumentManager.MdiActiveDocument;

                // Lock the document while we make changes
                using (acDoc.LockDocument())
                {
                    Database db = acDoc.Database;
                    Editor ed = acDoc.Editor;
                    Transaction acTrans = db.TransactionManager.StartTransaction();

                    zh.text = newZH;
                    zh.zh = newZH;

                    zh.writeTag();

                    try
                    {
                        if (zh.objId.IsValid)
                        {
                            DBText st = zh.objId.GetObject(OpenMode.ForWrite) as DBText;
                            if (st != null)
                            {
                                st.TextString = newZH;
                                ed.WriteMessage("\n幢号: " + oldZH + " 修改为: " + newZH + "\n");
                            }
                        }
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception er)
                    {
                        ed.WriteMessage(er.ToString() + "\n");
                    }

                    // Each shared list is passed to ghcl6.renameZH with the old and new names
                    // after the label itself has been renamed.
                    ghcl6.renameZH(bds, oldZH, newZH);
                    ghcl6.renameZH(dhs, oldZH, newZH);
                    ghcl6.renameZH(splitedDims, oldZH, newZH);

                    acTrans.Commit();

                    // SendStringToExecute queues the command, so the redraw runs after this
                    // handler returns.
                    acDoc.SendStringToExecute("redraw ", true, false, true);
                }
            }
        }

        #endregion

        void ZHTreeView_Resize(object sender, EventArgs e)
        {
        }

        void buttonRefresh_Click(object sender, EventArgs e)
        {
            ghcl6.refreshZHGrid(true);
        }

        /// <summary>
        /// Selects in the drawing the entity of the double-clicked row of dataGridViewZTBD.
        /// </summary>
        void dataGridViewZTBD_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (bds == null)
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewZTBD.SelectedCells.Count; i++)
            {
                index = dataGridViewZTBD.SelectedCells[i].RowIndex;
            }
            if (index < 0)
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewZTBD.Rows[index].Cells["ObjectID"].Value;
            string select = dataGridViewZTBD.Rows[index].Cells["ObjectID"].Value.ToString();
            SelectGHCLENT(new GHCLENT(id));
        }

        /// <summary>
        /// Selects in the drawing the entity of the last selected row of dataGridViewZTBD.
        /// </summary>
        void dataGridViewZTBD_SelectionChanged(object sender, EventArgs e)
        {
            if (bds == null )
            {
                return;
            }
            int index = -1;
            for (int i = 0; i < dataGridViewZTBD.SelectedRows.Count; i++)
            {
                index = dataGridViewZTBD.SelectedRows[i].Index;
            }
            if (index < 0 || index >= bds.Count)
            {
                return;
            }

            ObjectId id = (ObjectId)dataGridViewZTBD.Rows[index].Cells["ObjectID"].Value;

            string select = dataGridViewZTBD.Rows[index].Cells["ObjectID"].Value.ToString();

            SelectGHCLENT(new GHCLENT(id));
        }

        /// <summary>
        /// Runs the same per-label removal as btnDelZH_Click, but over every grid row, and still
        /// needs a selected row to start. Rows are walked from last to first, so zhs is emptied
        /// from its end. The rebuild passes false, so no earlier selection is restored.
        /// </summary>
        private void buttonDelAllZH_Click(object sender, EventArgs e)
        {

            if (zhs == null)
            {
                return;
            }
            if (dataGridViewZH.SelectedRows.Count == 0)
            {
                return;
            }

            int index = -1;
            List<int> selIndexes = new List<int>();
            for (int i = 0; i < dataGridViewZH.Rows.Count; i++)
            {
                index = dataGridViewZH.Rows[i].Index;
                selIndexes.Add(index);
            }

            // Get the current document and database
            Document acDoc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = acDoc.Editor;

            // Lock the document while we make changes
            using (acDoc.LockDocument())
            {
                Database db = acDoc.Database;
                // Start a transaction
                Transaction trans = db.TransactionManager.StartTransaction();
                //倒序，防止一个节点以上被删除后对影响到其序号
                for (int i = selIndexes.Count - 1; i >= 0; i--)
                {
                    int idx = selIndexes[i];
                    if (idx < 0 || idx >= zhs.Count)
                    {
                        continue;
                    }
                    GHCLENT gh = zhs[idx];
                    ghcl6.removeFromGroup(db, ZHTreeView.groupNameZH, gh.objId);
                    ghcl6.removeFromGroup(db, gh.objId.Handle.ToString(), gh.objId);
                    PromptSelectionResult pr = ed.SelectImplied();
                    if (pr.Status == PromptStatus.OK)
                    {
                        //从判断区中去掉幢号
                        ObjectId[] ids = pr.Value.GetObjectIds().Except(new ObjectId[] { gh.objId }).ToArray();
                        ed.SetImpliedSelection(ids);
                    }
                    int cnts = zhs.Count(x =>
                    {
                        return x.text.Equals(gh.text);
                    });
                    if (cnts == 1)      //如果删除的是最后一个相同幢号
                    {
                        ghcl6.untagZHEntities(db, gh.text);
                    }
                    gh.clearTag();
                    zhs.RemoveAt(idx);
                }
                for (int i = 0; i < zhs.Count; i++)
                {
                    zhs[i].order = i + 1;
                    zhs[i].writeTag();
                }
                trans.Commit();
            }
            if (index < 0 || index >= dataGridViewZH.Rows.Count)
            {
                return;
            }

            // index ends at the last row, so with 5 rows topRowIndex is 4 - 5 + 1 = 0. The rebuilt
            // grid has no rows, so nothing is selected.
            int topRowIndex = index - selIndexes.Count + 1;
            updateZHDataGridView(zhs, bds, dhs, splitedDims, false);
            if (topRowIndex >= 0 && topRowIndex < dataGridViewZH.Rows.Count)
            {
                dataGridViewZH.Rows[topRowIndex].Selected = true;
                dataGridViewZH.CurrentCell = dataGridViewZH.Rows[topRowIndex].Cells[1];
                dataGridViewZH.Refresh();
            }
        }

        /// <summary>
        /// Uses the clicked row index directly. It zooms and refills the detail grids, then selects
        /// related entities without the isBuildingAxis extras that a double-click adds.
        /// </summary>
        void dataGridViewZH_RowHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (zhs == null)
            {
                return;
            }

            int index = e.RowIndex;
            if (index < 0 || index >= zhs.Count)
            {
                return;
            }
            GHCLENT zh = zhs[index];
            ZoomToZH(zh, this);  //选中
            SelectZHrelated(zh);  //加中
        }

        /// <summary>
        /// Paints the 比对距离 cell red when it differs from 距离 by more than 0.001; 12.346 against
        /// 12.340 differs by 0.006 and turns red. Both cells hold three-decimal strings that are
        /// parsed back to numbers here.
        /// </summary>
        void dataGridViewDIM_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex > -1 
                && e.ColumnIndex == dataGridViewDIM.Rows[e.RowIndex].Cells["比对距离"].ColumnIndex)
            {
                double realD = Convert.ToDouble(dataGridViewDIM.Rows[e.RowIndex].Cells["距离"].Value);
                double currentD = Convert.ToDouble(dataGridViewDIM.Rows[e.RowIndex].Cells["比对距离"].Value);
                if (Math.Abs(realD - currentD) > 0.001)
                {
                    dataGridViewDIM.Rows[e.RowIndex].Cells["比对距离"].Style.BackColor = Color.Red;
                    dataGridViewDIM.Rows[e.RowIndex].Cells["比对距离"].ReadOnly = false;
                }
            }
        }

        /// <summary>
        /// For a 比对距离 edit, rounds the entered text to three decimals (12.34567 becomes 12.346). It
        /// builds a GHCLENT from the row's ObjectID and calls readTag on it, then stores the value
        /// in comparedis and calls writeTag, all inside a transaction. Text that is not a number
        /// puts the stored value back in the cell.
        /// </summary>
        void dataGridViewDIM_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == dataGridViewDIM.Rows[e.RowIndex].Cells["比对距离"].ColumnIndex)
            {
                double currentD;
                bool isNumber = double.TryParse(Convert.ToString(dataGridViewDIM.Rows[e.RowIndex].Cells["比对距离"].Value), out currentD);
                currentD = Math.Round(currentD, 3);
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                using (acDoc.LockDocument())
                {
                    Transaction acTrans = acDoc.Database.TransactionManager.StartTransaction();
                    GHCLENT dim = new GHCLENT((ObjectId)dataGridViewDIM.Rows[e.RowIndex].Cells["ObjectID"].Value);
                    if (dim == null)
                    {
                        return;
                    }
                    else
                    {
                        dim.readTag();
                        if (isNumber)
                        {
                            dim.comparedis = currentD;
                            dim.writeTag();
                        }
                        else
                        {
                            //不是数字时换回原值
                            dataGridViewDIM.Rows[e.RowIndex].Cells["比对距离"].Value = dim.comparedis.ToString("f3");
                        }
                    }
                    acTrans.Commit();
                }
            }
        }

        #region 组件

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates, lays out and wires the panel's grids, labels and buttons. The label grid edits
        /// only on F2 and allows one selected row, which is why a single label is removed at a
        /// time. The dimension grid's CellValueChanged and CurrentCellDirtyStateChanged handlers
        /// are attached in updateDIMDataGridView rather than here, and btnAddZH is created hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.dataGridViewZH = new DataGridView();
            this.btnAddZH = new Button();
            this.btnDelZH = new Button();
            this.dataGridViewBuilding = new DataGridView();
            this.dataGridViewDH = new DataGridView();
            this.dataGridViewDIM = new DataGridView();
            this.labelZH = new Label();
            this.labelBD = new Label();
            this.label1 = new Label();
            this.label2 = new Label();
            this.buttonRefresh = new Button();
            this.label3 = new Label();
            this.dataGridViewZTBD = new DataGridView();
            this.buttonDelAllZH = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewZH)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewBuilding)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDH)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDIM)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewZTBD)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewZH
            // 
            this.dataGridViewZH.AllowUserToAddRows = false;
            this.dataGridViewZH.AllowUserToDeleteRows = false;
            this.dataGridViewZH.AllowUserToResizeRows = false;
            this.dataGridViewZH.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.ColumnHeader;
            this.dataGridViewZH.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            this.dataGridViewZH.BackgroundColor = SystemColors.Window;
            this.dataGridViewZH.ColumnHeadersHeight = 29;
            this.dataGridViewZH.EditMode = DataGridViewEditMode.EditOnF2;
            this.dataGridViewZH.Location = new System.Drawing.Point(0, 24);
            this.dataGridViewZH.Margin = new Padding(4);
            this.dataGridViewZH.MultiSelect = false;
            this.dataGridViewZH.Name = "dataGridViewZH";
            this.dataGridViewZH.RowHeadersWidth = 42;
            this.dataGridViewZH.RowTemplate.Height = 23;
            this.dataGridViewZH.Size = new System.Drawing.Size(179, 374);
            this.dataGridViewZH.TabIndex = 0;
            this.dataGridViewZH.CellBeginEdit += new DataGridViewCellCancelEventHandler(this.dataGridViewZH_CellBeginEdit);
            this.dataGridViewZH.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridViewZH_CellDoubleClick);
            this.dataGridViewZH.CellEndEdit += new DataGridViewCellEventHandler(this.dataGridViewZH_CellEndEdit);
            this.dataGridViewZH.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridViewZH_ColumnHeaderMouseClick);
            this.dataGridViewZH.RowHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridViewZH_RowHeaderMouseClick);
            this.dataGridViewZH.SelectionChanged += new EventHandler(this.listViewZH_SelectedIndexChanged);
            // 
            // btnAddZH
            // 
            this.btnAddZH.Location = new System.Drawing.Point(96, 434);
            this.btnAddZH.Margin = new Padding(4);
            this.btnAddZH.Name = "btnAddZH";
            this.btnAddZH.Size = new System.Drawing.Size(81, 29);
            this.btnAddZH.TabIndex = 1;
            this.btnAddZH.Text = "添加";
            this.btnAddZH.UseVisualStyleBackColor = true;
            this.btnAddZH.Visible = false;
            this.btnAddZH.Click += new EventHandler(this.btnAddZH_Click);
            // 
            // btnDelZH
            // 
            this.btnDelZH.Location = new System.Drawing.Point(96, 403);
            this.btnDelZH.Margin = new Padding(4);
            this.btnDelZH.Name = "btnDelZH";
            this.btnDelZH.Size = new System.Drawing.Size(81, 29);
            this.btnDelZH.TabIndex = 2;
            this.btnDelZH.Text = "移除";
            this.btnDelZH.UseVisualStyleBackColor = true;
            this.btnDelZH.Click += new EventHandler(this.btnDelZH_Click);
            // 
            // dataGridViewBuilding
            // 
            this.dataGridViewBuilding.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridViewBuilding.BackgroundColor = SystemColors.Window;
            this.dataGridViewBuilding.ColumnHeadersHeight = 29;
            this.dataGridViewBuilding.Location = new System.Drawing.Point(187, 122);
            this.dataGridViewBuilding.Margin = new Padding(4);
            this.dataGridViewBuilding.Name = "dataGridViewBuilding";
            this.dataGridViewBuilding.RowHeadersWidth = 30;
            this.dataGridViewBuilding.RowTemplate.Height = 23;
            this.dataGridViewBuilding.Size = new System.Drawing.Size(249, 90);
            this.dataGridViewBuilding.TabIndex = 3;
            this.dataGridViewBuilding.CellContentClick += new DataGridViewCellEventHandler(this.dataGridViewBuilding_CellContentClick);
            this.dataGridViewBuilding.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridViewBuilding_CellDoubleClick);
            this.dataGridViewBuilding.SelectionChanged += new EventHandler(this.dataGridViewBuilding_SelectedIndexChanged);
            // 
            // dataGridViewDH
            // 
            this.dataGridViewDH.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridViewDH.BackgroundColor = SystemColors.Window;
            this.dataGridViewDH.ColumnHeadersHeight = 29;
            this.dataGridViewDH.Location = new System.Drawing.Point(187, 235);
            this.dataGridViewDH.Margin = new Padding(4);
            this.dataGridViewDH.Name = "dataGridViewDH";
            this.dataGridViewDH.RowHeadersWidth = 30;
            this.dataGridViewDH.RowTemplate.Height = 23;
            this.dataGridViewDH.Size = new System.Drawing.Size(249, 98);
            this.dataGridViewDH.TabIndex = 4;
            this.dataGridViewDH.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridViewDH_CellDoubleClick);
            this.dataGridViewDH.SelectionChanged += new EventHandler(this.dataGridViewDH_SelectionChanged);
            // 
            // dataGridViewDIM
            // 
            this.dataGridViewDIM.AllowUserToAddRows = false;
            this.dataGridViewDIM.AllowUserToDeleteRows = false;
            this.dataGridViewDIM.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridViewDIM.BackgroundColor = SystemColors.Window;
            this.dataGridViewDIM.ColumnHeadersHeight = 29;
            this.dataGridViewDIM.Location = new System.Drawing.Point(186, 353);
            this.dataGridViewDIM.Margin = new Padding(4);
            this.dataGridViewDIM.Name = "dataGridViewDIM";
            this.dataGridViewDIM.RowHeadersWidth = 30;
            this.dataGridViewDIM.RowTemplate.Height = 23;
            this.dataGridViewDIM.Size = new System.Drawing.Size(249, 110);
            this.dataGridViewDIM.TabIndex = 5;
            this.dataGridViewDIM.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridViewDIM_CellDoubleClick);
            this.dataGridViewDIM.CellEndEdit += new DataGridViewCellEventHandler(this.dataGridViewDIM_CellEndEdit);
            this.dataGridViewDIM.CellPainting += new DataGridViewCellPaintingEventHandler(this.dataGridViewDIM_CellPainting);
            this.dataGridViewDIM.SelectionChanged += new EventHandler(this.dataGridViewDIM_SelectionChanged);
            // 
            // labelZH
            // 
            this.labelZH.AutoSize = true;
            this.labelZH.Location = new System.Drawing.Point(5, 5);
            this.labelZH.Margin = new Padding(4, 0, 4, 0);
            this.labelZH.Name = "labelZH";
            this.labelZH.Size = new System.Drawing.Size(67, 15);
            this.labelZH.TabIndex = 6;
            this.labelZH.Text = "幢名列表";
            // 
            // labelBD
            // 
            this.labelBD.AutoSize = true;
            this.labelBD.Location = new System.Drawing.Point(185, 104);
            this.labelBD.Margin = new Padding(4, 0, 4, 0);
            this.labelBD.Name = "labelBD";
            this.labelBD.Size = new System.Drawing.Size(143, 15);
            this.labelBD.TabIndex = 7;
            this.labelBD.Text = "单体(构面线及补充)";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(187, 216);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(67, 15);
            this.label1.TabIndex = 8;
            this.label1.Text = "拟定位点";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(184, 335);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 15);
            this.label2.TabIndex = 9;
            this.label2.Text = "距离标注";
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(4, 434);
            this.buttonRefresh.Margin = new Padding(4);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(83, 29);
            this.buttonRefresh.TabIndex = 10;
            this.buttonRefresh.Text = "刷新";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new EventHandler(this.buttonRefresh_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(183, 4);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(127, 15);
            this.label3.TabIndex = 11;
            this.label3.Text = "总图幢号关联建筑";
            // 
            // dataGridViewZTBD
            // 
            this.dataGridViewZTBD.AllowUserToResizeRows = false;
            this.dataGridViewZTBD.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.dataGridViewZTBD.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewZTBD.BackgroundColor = SystemColors.Window;
            this.dataGridViewZTBD.ColumnHeadersHeight = 29;
            this.dataGridViewZTBD.Location = new System.Drawing.Point(187, 24);
            this.dataGridViewZTBD.Margin = new Padding(4);
            this.dataGridViewZTBD.MultiSelect = false;
            this.dataGridViewZTBD.Name = "dataGridViewZTBD";
            this.dataGridViewZTBD.RowHeadersWidth = 30;
            this.dataGridViewZTBD.RowTemplate.Height = 23;
            this.dataGridViewZTBD.Size = new System.Drawing.Size(249, 76);
            this.dataGridViewZTBD.TabIndex = 12;
            this.dataGridViewZTBD.CellDoubleClick += new DataGridViewCellEventHandler(this.dataGridViewZTBD_CellDoubleClick);
            this.dataGridViewZTBD.SelectionChanged += new EventHandler(this.dataGridViewZTBD_SelectionChanged);
            // 
            // buttonDelAllZH
            // 
            this.buttonDelAllZH.Location = new System.Drawing.Point(4, 403);
            this.buttonDelAllZH.Margin = new Padding(4);
            this.buttonDelAllZH.Name = "buttonDelAllZH";
            this.buttonDelAllZH.Size = new System.Drawing.Size(83, 29);
            this.buttonDelAllZH.TabIndex = 13;
            this.buttonDelAllZH.Text = "全移除";
            this.buttonDelAllZH.UseVisualStyleBackColor = true;
            this.buttonDelAllZH.Click += new EventHandler(this.buttonDelAllZH_Click);
            // 
            // ZHTreeView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.buttonDelAllZH);
            this.Controls.Add(this.dataGridViewZTBD);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelBD);
            this.Controls.Add(this.labelZH);
            this.Controls.Add(this.dataGridViewDIM);
            this.Controls.Add(this.dataGridViewDH);
            this.Controls.Add(this.dataGridViewBuilding);
            this.Controls.Add(this.btnDelZH);
            this.Controls.Add(this.btnAddZH);
            this.Controls.Add(this.dataGridViewZH);
            this.Margin = new Padding(4);
            this.Name = "ZHTreeView";
            this.Size = new System.Drawing.Size(440, 465);
            this.Resize += new EventHandler(this.ZHTreeView_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewZH)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewBuilding)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDH)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewDIM)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewZTBD)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
