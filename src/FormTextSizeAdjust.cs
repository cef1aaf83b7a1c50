/*
 * Scales plotted-output sizes in the active drawing from a Windows Forms dialog. On confirm, three
 * factors read from text boxes multiply three things: the dimension scale of the styles chosen in
 * the combo box, the attribute heights of DH block references, and the heights of single-line
 * texts. A factor equal to 1 leaves its group untouched. When the dialog is shown, it checks the
 * pickfirst selection and relabels the third field. On confirm, that same selection decides
 * whether only the selected texts are scaled, or every model-space text off the
 * GHCLENT.layer_dw_dh layer. All edits happen inside one transaction, opened under a document
 * lock.
 */
#region using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Linq;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using DotNetARX;
#endregion

namespace garsarex
{
    public partial class FormTextSizeAdjust : Form
    {
        public FormTextSizeAdjust()
        {
            InitializeComponent();
        }

        private void FormTextSizeAdjust_Load(object sender, EventArgs e)
        {
            // Index 0 is "全部样式", so by default all three dimension styles are scaled; the
            // drop-down-list style also keeps SelectedItem non-null from here on.
            comboBoxDimStyle.SelectedIndex = 0;
        }


        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void buttonconfirm_Click(object sender, EventArgs e)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // ObjectId.GetObject and the DotNetARX helpers below open objects through the top
            // transaction, so it must be started first and committed at the end for the edits
            // to persist; a factor that is no number leaves it uncommitted and disposing it undoes them.
            using (acDoc.LockDocument())
            using (Transaction trans = acDoc.Database.TransactionManager.StartTransaction())
            {
                Database db = acDoc.Database;

                Editor ed = acDoc.Editor;

                //标注样式处理
                double scale = Convert.ToDouble(textBoxDIM.Text);
                if (scale != 1d)
                {
                    string classify = comboBoxDimStyle.SelectedItem.ToString();

                    // All three style ids are fetched whatever the choice; the checks below decide
                    // which records are opened for write.
                    ObjectId dimStyle平行 = db.AddDimStyle("平行");
                    ObjectId dimStyle垂直 = db.AddDimStyle("垂直");
                    ObjectId dimStyle边长 = db.AddDimStyle("边长");

                    if (classify == "全部样式" || classify == "平行")
                    {
                        DimStyleTableRecord dim = dimStyle平行.GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                        dim.Dimscale = scale * dim.Dimscale;
                    }
                    if (classify == "全部样式" || classify == "垂直")
                    {
                        DimStyleTableRecord dim = dimStyle垂直.GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                        dim.Dimscale = scale * dim.Dimscale;
                    }
                    if (classify == "全部样式" || classify == "边长")
                    {
                        DimStyleTableRecord dim = dimStyle边长.GetObject(OpenMode.ForWrite) as DimStyleTableRecord;
                        dim.Dimscale = scale * dim.Dimscale;
                    }
                }

                //点号文字处理
                double dhsize = Convert.ToDouble(textBoxDH.Text);
                if (dhsize != 1d)
                {
                    // ToUpper makes the block-name match case-insensitive, so "dh" blocks count
                    // too; only model space is searched.
                    List<BlockReference> brList = db.GetEntsInModelSpace<BlockReference>().Where(b => b.Name.ToUpper() == "DH").ToList();
                    foreach (BlockReference br in brList)
                    {
                        foreach (ObjectId id in br.AttributeCollection)
                        {
                            AttributeReference attr = trans.GetObject(id, OpenMode.ForWrite) as AttributeReference;
                            // Every attribute of the block is scaled from its own height, e.g.
                            // factor 0.5 on height 3 gives 1.5.
                            attr.Height = dhsize * attr.Height;
                            attr.DowngradeOpen();
                        }
                    }

                    // The reported count is of blocks, not of attributes.
                    ed.WriteMessage("\n共调整点号"+brList.Count .ToString()+"个");
                }


                double othersize = Convert.ToDouble(textBoxother.Text);
                if (othersize != 1d)
                {
                    // SelectImplied returns the pickfirst set made before the dialog opened; its
                    // status chooses between the two branches below.
                    PromptSelectionResult aa = ed.SelectImplied();
                    if (aa.Status == PromptStatus.OK)
                    {

                        // The exact type match excludes classes derived from DBText such as
                        // AttributeReference, so only plain single-line text qualifies.
                        var txts = from b in  aa.Value.GetObjectIds()
                                    let o = b.GetObject(OpenMode.ForRead) as Entity
                                    where o.GetType() == typeof(DBText)
                                    select o;

                        List<Entity> objs = txts .ToList ();

                        // When the selection holds no text, nothing is scaled and the fall-back to
                        // all texts is not taken.
                        if (objs != null && objs.Count > 0)
                        {
                            foreach (Entity en in objs)
                            {
                                // The query opened each entity for read, so it is upgraded before
                                // its height is written.
                                en.UpgradeOpen();
                                DBText a = en as DBText;
                                a.Height = othersize * a.Height;
                                a.DowngradeOpen();
                            }

                            ed.WriteMessage("\n共调整选中文字" + objs.Count.ToString() + "个");
                        }
                    }
                    else
                    {
                        // AddLayer supplies the point-label layer's id so that its texts can be
                        // excluded by comparing LayerId.
                        ObjectId layerdh = db.AddLayer(GHCLENT.layer_dw_dh);
                        List<DBText> others = db.GetEntsInModelSpace<DBText>().Where(b => b.LayerId != layerdh).ToList ();
                        foreach (DBText txt in others)
                        {
                            txt.UpgradeOpen();
                            txt.Height = othersize * txt.Height;
                            txt.DowngradeOpen();
                        }

                        ed.WriteMessage("\n共调整其他文字" + others.Count.ToString() + "个");
                    }
                }
                trans.Commit();
            }

            // The dialog closes after every confirm, whether or not anything changed.
            Close();
        }

        private void textBoxDIM_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter moves focus down the fields in order: DIM, DH, other, then the confirm button.
            if (e.KeyCode == Keys.Enter)
            {
                textBoxDH.Focus();
            }
        }

        private void textBoxDH_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                textBoxother.Focus();
            }
        }

        private void textBoxother_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                buttonconfirm.Focus();
            }
        }

        private void FormTextSizeAdjust_Shown(object sender, EventArgs e)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            using (acDoc.LockDocument())
            {
                Database db = acDoc.Database;

                Editor ed = acDoc.Editor;

                Transaction trans = db.TransactionManager.StartTransaction();

                // Mirrors the selection test in the confirm handler, so the label shows which
                // texts the third factor will affect: the selected texts with their count, a note
                // that the selection has no text, or all other texts.
                PromptSelectionResult aa = ed.SelectImplied();

                if (aa.Status == PromptStatus.OK)
                {

                    var txts = from b in aa.Value.GetObjectIds()
                               let o = b.GetObject(OpenMode.ForRead) as Entity
                               where o.GetType() == typeof(DBText)
                               select o;

                    List<Entity> objs = txts.ToList();

                    if (objs != null && objs.Count > 0)
                    {
                        labelother.Text = "选中的文字,数量: " + objs.Count.ToString();
                    }
                    else
                    {
                        labelother.Text = "选择集没有文字";
                    }
                }
                else
                {
                    labelother.Text = "其他文字";
                }
                // Nothing was modified here; committing just ends the read-only transaction.
                trans.Commit();

            }
        }

       
    }
}
