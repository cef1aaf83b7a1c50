/*
 * Lets the user pick an open drawing and a building number from it, then leaves the choice in
 * public properties for the caller to read after the dialog closes. Load fills the drawing list
 * and preselects the remembered drawing, which raises the selection handler; that handler scans
 * the drawing's polylines, splits them into building-number entries and outline entries, and fills
 * the second list. OK copies the selections out, takes the rotation of the smallest outline for
 * the building, and sets ok; Cancel closes with ok still false. Two static fields carry the last
 * drawing and building across dialog instances.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace garsarex
{
  public partial class OutSelectForm : Form
  {
    //静态字段用于保存上一次选择的目标图纸名称和幢号
    private static string lastname = "";
    private static string lastzh = "";
    
    public OutSelectForm()
    {
      this.docnames = new List<string>();
      this.listzhs = new List<GHCLENT>();
      this.listbds = new List<GHCLENT>();
      this.selectIndex = 0;
      this.preSelectIndex = 0;
      this.selectName = "";
      this.ok = false;
      this.selectZH = null;
      this.hasBD = false;
      this.dRotate = 0.0;
      // TransferAxis is the default; the caller must set t before showing the form, because Load
      // and the selection handler read it.
      this.t = OutSelectForm.Outtype.TransferAxis;
      InitializeComponent();
    }
    public enum Outtype { TransferAxis, TransferOut, TransferGHCL}
    public List<string> docnames { get; set; }
    public List<GHCLENT> listzhs { get; set; }
    public List<GHCLENT> listbds { get; set; }
    public int selectIndex { get; set; }
    public int preSelectIndex { get; set; }
    public string selectName { get; set; }
    public GHCLENT selectZH { get; set; }
    public bool hasBD { get; set; }
    public Double dRotate { get; set; }
    public bool ok { get; set; }
    public OutSelectForm.Outtype t { get; set; }

    private void OutSelectForm_Load(Object sender, EventArgs e)
    {
      // In TransferGHCL mode only a drawing is chosen; the selection handler also returns early,
      // so listzhs stays empty and OK leaves selectZH null.
      if (this.t == OutSelectForm.Outtype.TransferGHCL)
      {
        this.labelZH.Visible = false;
        this.comboBoxZH.Visible = false;
      }
      int pindex = -1;
      foreach (String name in docnames)
      {
        this.comboBoxDWG.Items.Add(name);
        if (name == lastname)
        {
          pindex = this.comboBoxDWG.Items.Count - 1;
        }
      }
      if (pindex >= 0)
      {
        // Setting SelectedIndex raises comboBoxDWG_SelectedIndexChanged, which loads the building
        // list for that drawing.
        this.comboBoxDWG.SelectedIndex = pindex;
      }
      else
      {
        if (docnames.Count > 0)
        {
          this.comboBoxDWG.SelectedIndex = 0;
        }
      }
      this.cmbDropDownWidth(this.comboBoxDWG);
    }
    private void buttonOK_Click(object sender, EventArgs e)
    {
      if (this.comboBoxDWG.SelectedItem == null)
      { return; }
      this.selectIndex = this.comboBoxDWG.SelectedIndex;
      this.selectName = this.comboBoxDWG.SelectedItem.ToString();
      int zhindex = this.comboBoxZH.SelectedIndex;
      // A negative index means no building is selected; selectZH, hasBD and dRotate then keep
      // their defaults and lastzh is unchanged.
      if (zhindex >= 0 && zhindex < this.listzhs.Count)
      {
        this.selectZH = this.listzhs[zhindex];
        lastzh = selectZH.text;
        List<GHCLENT> les = this.listbds.FindAll(x => x.zh == this.selectZH.text);
        // Ascending area order makes First the smallest outline: outlines of area 50 and 20 give
        // the rotation of the 20 one.
        les.Sort((GHCLENT x, GHCLENT y) => { return x.area.CompareTo(y.area); });
        if (les.Count > 0)
        {
          this.hasBD = true;
          this.dRotate = les.First().rotation;
        }
      }
      lastname = this.selectName;
      this.ok = true;
      this.Close();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    private void comboBoxDWG_SelectedIndexChanged(Object sender, EventArgs e)
    {
      if (this.t == OutSelectForm.Outtype.TransferGHCL)
      { return; }
      this.comboBoxZH.Items.Clear();
      this.listzhs = new List<GHCLENT>();
      string selectName = this.comboBoxDWG.SelectedItem.ToString();
      Autodesk.AutoCAD.ApplicationServices.DocumentCollection docs =
      Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
      Autodesk.AutoCAD.ApplicationServices.Document doc = null;
      bool hasFound = false;
      foreach (Autodesk.AutoCAD.ApplicationServices.Document d in docs)
      {
        doc = d;
        // If no name matches, doc still holds the last document visited, so hasFound, not doc,
        // decides whether to go on.
        if (doc.Name == selectName) { hasFound = true; break; }
      }
      if (!hasFound || doc == null)
      { return; }
      List<GHCLENT> les = ghcl6.GetTaggedEntities(doc.Database);
      this.listzhs = les.FindAll(x => x.isZH());
      this.listbds = les.FindAll(x => x.isBuildingAxis());
      int zhpindex = -1;
      foreach (GHCLENT en in listzhs)
      {
        this.comboBoxZH.Items.Add(en.text);
        if (lastzh == en.text)
        {
          zhpindex = this.comboBoxZH.Items.Count - 1;
        }
      }
      if (zhpindex >= 0)
      {
        this.comboBoxZH.SelectedIndex = zhpindex;
        this.buttonOK.Focus();
        return;
      }
      if (listzhs.Count > 0)
      {
        string str = ghcl6.GetMostFrequentZH();
        // FindString matches a prefix and returns -1 when nothing matches, which leaves no
        // building selected.
        this.comboBoxZH.SelectedIndex = this.comboBoxZH.FindString(str);
      }
    }

    private void OutSelectForm_Activated(Object sender, EventArgs e)
    {
      this.buttonOK.Focus();
    }
    public void cmbDropDownWidth(ComboBox cmb)
    {
      int maxWidth = 0;
      int oldIndex = cmb.SelectedIndex;
      //DropDownWidth 的初始宽度，是 ComboBox 的宽度
      Graphics g = this.CreateGraphics();
      //add String length value to the item collection begin index 0
      for (int i = 0; i < cmb.Items.Count; i++)
      {   //set ComboBox SelectedIndex form 0 to count
        // For comboBoxDWG each assignment raises the selection handler, so every listed drawing is
        // scanned; restoring oldIndex at the end reloads the buildings of the original choice.
        cmb.SelectedIndex = i;
        //get currently text display length         
        SizeF temp = g.MeasureString(cmb.Text, cmb.Font);
        if (maxWidth < (int)temp.Width)
        {   //set maxlength
          maxWidth = (int)temp.Width;
        }
      }
      g.Dispose();
      //set DropDownWidth
      cmb.DropDownWidth = cmb.Width;
      if (cmb.DropDownWidth < maxWidth)
      {
        // The drop-down is never narrower than the box: a 405-wide box whose longest item measures
        // 520 gets 520.
        cmb.DropDownWidth = maxWidth;
      }
      if (cmb.Items.Count > 0)
      {
        cmb.SelectedIndex = oldIndex >= 0 ? oldIndex : 0;
      }
    }
  }
}
