/*
 * A property panel for drawing entities. It shows type, building number, point number, note and
 * axis for one entity or for a selection, and writes edits back through GHCLENT tags. Each call to
 * show snapshots the displayed texts. Apply compares the fields against that snapshot, so only
 * edited fields overwrite the stored values on each target. After applying, the panel re-reads the
 * entities so it shows what was stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace garsarex
{
    /// <summary>
    /// 属性面板：显示选中实体的规划测量属性（类型、幢号、点号、说明、轴线），应用后写回扩展数据
    /// </summary>
    public class GHCLENTAttrPane : UserControl
    {
        public ComboBox comboBoxZH;
        public Label labelZH;
        private Label labelInfo;
        private ComboBox comboBoxType;
        private TextBox textBoxDH;
        private TextBox textBoxExplain;
        private TextBox textBoxAxis;
        private Button buttonApply;

        /// <summary>
        /// The entities the apply button writes to; an empty array disables the button.
        /// </summary>
        private ObjectId[] ids = new ObjectId[0];
        /// <summary>
        /// Set by the multi-entity view; apply then leaves the building number untouched.
        /// </summary>
        private bool multi = false;
        //显示时的值，应用时只写回改动过的字段
        private Dictionary<Control, string> shown = new Dictionary<Control, string>();

        public GHCLENTAttrPane()
        {
            labelInfo = new Label { Name = "labelInfo", Location = new Point(5, 8), Size = new Size(350, 40) };
            Controls.Add(labelInfo);
            comboBoxType = new ComboBox { Name = "comboBoxType", DropDownStyle = ComboBoxStyle.DropDownList };
            comboBoxType.Items.Add("");
            // Type names are collected by asking convertTypeCode for codes 0, 1, 2 and so on until
            // it returns false. Each name is appended after the leading blank item, so the item at
            // index k belongs to code k-1.
            for (int i = 0; ; i++)
            {
                string type = "", code = i.ToString();
                if (!GHCLENT.convertTypeCode(ref type, ref code, false))
                    break;
                comboBoxType.Items.Add(type);
            }
            comboBoxZH = new ComboBox { Name = "comboBoxZH" };
            textBoxDH = new TextBox { Name = "textBoxDH" };
            textBoxExplain = new TextBox { Name = "textBoxExplain" };
            textBoxAxis = new TextBox { Name = "textBoxAxis" };
            addRow("类型", comboBoxType, 0);
            // The building-number label is kept so that it can be hidden or shown together with
            // its combo box.
            labelZH = addRow("幢号", comboBoxZH, 1);
            addRow("点号", textBoxDH, 2);
            addRow("说明", textBoxExplain, 3);
            addRow("轴线", textBoxAxis, 4);
            buttonApply = new Button { Name = "buttonApply", Text = "应用", Location = new Point(80, 210), Size = new Size(100, 29) };
            buttonApply.Click += buttonApply_Click;
            Controls.Add(buttonApply);
            Name = "GHCLENTAttrPane";
            Size = new Size(360, 444);
            // The panel starts empty, with the apply button disabled.
            updateAttrPane(null, null);
        }

        private Label addRow(string text, Control c, int row)
        {
            // Label names come from the control name with its prefix removed, e.g. comboBoxZH
            // gives labelZH. Row r puts the control at y = 55 + 30r (row 2 at y = 115), with its
            // label 3 pixels lower.
            Label l = new Label { Name = "label" + c.Name.Replace("comboBox", "").Replace("textBox", ""), Text = text, Location = new Point(5, 58 + row * 30), Size = new Size(70, 23) };
            c.Location = new Point(80, 55 + row * 30);
            c.Size = new Size(270, 23);
            c.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(l);
            Controls.Add(c);
            return l;
        }

        private void show(string info, string type, string zh, string dh, string explain, string axis)
        {
            labelInfo.Text = info;
            comboBoxZH.Items.Clear();
            // The building numbers offered are the distinct values in ZHTreeView.zhs, refreshed on
            // every show. With no list the drop-down is empty, but its editable style still allows
            // typing.
            if (ZHTreeView.zhs != null)
            {
                comboBoxZH.Items.AddRange(ZHTreeView.zhs.Select(z => (object)z.zh).Distinct().ToArray());
            }
            // A type that is not in the list gives IndexOf -1, which Math.Max turns into the blank
            // item.
            comboBoxType.SelectedIndex = Math.Max(0, comboBoxType.Items.IndexOf(type ?? ""));
            comboBoxZH.Text = zh ?? "";
            textBoxDH.Text = dh ?? "";
            textBoxExplain.Text = explain ?? "";
            textBoxAxis.Text = axis ?? "";
            // The snapshot is taken after the texts are set, so it holds exactly what the user
            // sees, including a blank for mixed values.
            shown.Clear();
            foreach (Control c in new Control[] { comboBoxType, comboBoxZH, textBoxDH, textBoxExplain, textBoxAxis })
            {
                shown[c] = c.Text;
            }
            buttonApply.Enabled = ids.Length > 0;
        }

        /// <summary>
        /// 显示单个实体的属性，ent为null时清空
        /// </summary>
        public void updateAttrPane(GHCLENT ent, ghcl6 g)
        {
            multi = false;
            comboBoxZH.Visible = true;
            labelZH.Visible = true;
            // With no entity the panel is cleared and nothing can be applied.
            if (ent == null)
            {
                ids = new ObjectId[0];
                show("", "", "", "", "", "");
                return;
            }
            ids = new ObjectId[] { ent.objId };
            show(ent.getClassName() + "  图层：" + ent.layerName + "  句柄：" + ent.handle, ent.type, ent.zh, ent.dh, ent.explain, ent.axis);
        }

        /// <summary>
        /// 显示多个实体的属性，各实体相同的值才显示
        /// </summary>
        public void updateAttrPaneMulti(ObjectId[] objIds)
        {
            ids = objIds ?? new ObjectId[0];
            multi = true;
            // Each entity's tag is read fresh from the drawing.
            List<GHCLENT> ents = ids.Select(id => { GHCLENT gh = new GHCLENT(id); gh.readTag(); return gh; }).ToList();
            // same returns a field's value only when every entity agrees; e.g. types A, A, B show
            // a blank. With no ids the list is empty, the count is 0 and the result is a blank.
            Func<Func<GHCLENT, string>, string> same = f => ents.Select(f).Distinct().Count() == 1 ? f(ents[0]) : "";
            show("选中" + ids.Length + "个实体", same(x => x.type), same(x => x.zh), same(x => x.dh), same(x => x.explain), same(x => x.axis));
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            Document doc = AcadApp.DocumentManager.MdiActiveDocument;
            if (doc == null || ids.Length == 0)
                return;
            // A field counts as changed only when its text differs from the snapshot, so untouched
            // fields, including blanks shown for mixed values, leave each entity's stored value as
            // it was.
            Func<Control, bool> changed = c => shown.ContainsKey(c) && shown[c] != c.Text;
            // The document is locked because the click comes from the panel rather than from a
            // running command.
            using (DocumentLock docLock = doc.LockDocument())
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in ids)
                    {
                        GHCLENT gh = new GHCLENT(id);
                        gh.readTag();
                        if (changed(comboBoxType)) gh.type = comboBoxType.Text;
                        // In multi mode the building number is never written, even if it was
                        // edited.
                        if (!multi && changed(comboBoxZH)) gh.zh = comboBoxZH.Text;
                        if (changed(textBoxDH)) gh.dh = textBoxDH.Text;
                        if (changed(textBoxExplain)) gh.explain = textBoxExplain.Text;
                        if (changed(textBoxAxis)) gh.axis = textBoxAxis.Text;
                        // Every target is rewritten, whether or not any of its fields changed.
                        gh.writeTag();
                    }
                    tr.Commit();
                }
                doc.Editor.WriteMessage("\n已更新" + ids.Length + "个实体的属性。\n");
                // Re-reading the entities refreshes the snapshot, so a second apply without edits
                // changes no values.
                if (multi)
                {
                    updateAttrPaneMulti(ids);
                    return;
                }
                GHCLENT ent = new GHCLENT(ids[0]);
                ent.readEntity();
                ent.readTag();
                updateAttrPane(ent, null);
            }
        }
    }
}
