namespace garsarex
{
  partial class OutSelectForm
  {
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// 清理所有正在使用的资源。
    /// </summary>
    /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows 窗体设计器生成的代码

    /// <summary>
    /// 设计器支持所需的方法 - 不要
    /// 使用代码编辑器修改此方法的内容。
    /// </summary>
    private void InitializeComponent()
    {
      this.comboBoxDWG = new System.Windows.Forms.ComboBox();
      this.labelDWG = new System.Windows.Forms.Label();
      this.buttonOK = new System.Windows.Forms.Button();
      this.buttonCancel = new System.Windows.Forms.Button();
      this.labelZH = new System.Windows.Forms.Label();
      this.comboBoxZH = new System.Windows.Forms.ComboBox();
      this.checkBoxIsColorIndex200 = new System.Windows.Forms.CheckBox();
      this.SuspendLayout();
      // 
      // comboBoxDWG
      // 
      this.comboBoxDWG.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxDWG.DropDownWidth = 405;
      this.comboBoxDWG.FormattingEnabled = true;
      this.comboBoxDWG.Location = new System.Drawing.Point(132, 38);
      this.comboBoxDWG.Margin = new System.Windows.Forms.Padding(4);
      this.comboBoxDWG.Name = "comboBoxDWG";
      this.comboBoxDWG.Size = new System.Drawing.Size(405, 23);
      this.comboBoxDWG.TabIndex = 0;
      this.comboBoxDWG.SelectedIndexChanged += new System.EventHandler(this.comboBoxDWG_SelectedIndexChanged);
      // 
      // labelDWG
      // 
      this.labelDWG.AutoSize = true;
      this.labelDWG.Location = new System.Drawing.Point(24, 42);
      this.labelDWG.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.labelDWG.Name = "labelDWG";
      this.labelDWG.Size = new System.Drawing.Size(97, 15);
      this.labelDWG.TabIndex = 1;
      this.labelDWG.Text = "选择目标文件";
      // 
      // buttonOK
      // 
      this.buttonOK.Location = new System.Drawing.Point(132, 255);
      this.buttonOK.Margin = new System.Windows.Forms.Padding(4);
      this.buttonOK.Name = "buttonOK";
      this.buttonOK.Size = new System.Drawing.Size(100, 29);
      this.buttonOK.TabIndex = 2;
      this.buttonOK.Text = "确定";
      this.buttonOK.UseVisualStyleBackColor = true;
      this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
      // 
      // buttonCancel
      // 
      this.buttonCancel.Location = new System.Drawing.Point(323, 255);
      this.buttonCancel.Margin = new System.Windows.Forms.Padding(4);
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.Size = new System.Drawing.Size(100, 29);
      this.buttonCancel.TabIndex = 3;
      this.buttonCancel.Text = "取消";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
      // 
      // labelZH
      // 
      this.labelZH.AutoSize = true;
      this.labelZH.Location = new System.Drawing.Point(24, 82);
      this.labelZH.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.labelZH.Name = "labelZH";
      this.labelZH.Size = new System.Drawing.Size(97, 15);
      this.labelZH.TabIndex = 4;
      this.labelZH.Text = "选择轴线幢号";
      // 
      // comboBoxZH
      // 
      this.comboBoxZH.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.comboBoxZH.DropDownWidth = 405;
      this.comboBoxZH.FormattingEnabled = true;
      this.comboBoxZH.Location = new System.Drawing.Point(132, 79);
      this.comboBoxZH.Margin = new System.Windows.Forms.Padding(4);
      this.comboBoxZH.Name = "comboBoxZH";
      this.comboBoxZH.Size = new System.Drawing.Size(405, 23);
      this.comboBoxZH.TabIndex = 5;
      // 
      // checkBoxIsColorIndex200
      // 
      this.checkBoxIsColorIndex200.AutoSize = true;
      this.checkBoxIsColorIndex200.Location = new System.Drawing.Point(131, 134);
      this.checkBoxIsColorIndex200.Name = "checkBoxIsColorIndex200";
      this.checkBoxIsColorIndex200.Size = new System.Drawing.Size(203, 19);
      this.checkBoxIsColorIndex200.TabIndex = 6;
      this.checkBoxIsColorIndex200.Text = "出图时粗线（颜色200号）";
      this.checkBoxIsColorIndex200.UseVisualStyleBackColor = true;
      this.checkBoxIsColorIndex200.Visible = false;
      // 
      // OutSelectForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(581, 318);
      this.Controls.Add(this.checkBoxIsColorIndex200);
      this.Controls.Add(this.comboBoxZH);
      this.Controls.Add(this.labelZH);
      this.Controls.Add(this.buttonCancel);
      this.Controls.Add(this.buttonOK);
      this.Controls.Add(this.labelDWG);
      this.Controls.Add(this.comboBoxDWG);
      this.Margin = new System.Windows.Forms.Padding(4);
      this.Name = "OutSelectForm";
      this.Text = "选择目标文件";
      this.Activated += new System.EventHandler(this.OutSelectForm_Activated);
      this.Load += new System.EventHandler(this.OutSelectForm_Load);
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
    private System.Windows.Forms.ComboBox comboBoxDWG;
    private System.Windows.Forms.Label labelDWG;
    private System.Windows.Forms.Button buttonOK;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Label labelZH;
    public System.Windows.Forms.ComboBox comboBoxZH;
    public System.Windows.Forms.CheckBox checkBoxIsColorIndex200;
  }
}
