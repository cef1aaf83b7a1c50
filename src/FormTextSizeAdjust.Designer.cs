namespace garsarex
{
    partial class FormTextSizeAdjust
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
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
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxDimStyle = new System.Windows.Forms.ComboBox();
            this.textBoxDH = new System.Windows.Forms.TextBox();
            this.buttonconfirm = new System.Windows.Forms.Button();
            this.labelScale = new System.Windows.Forms.Label();
            this.labelClassify = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxDIM = new System.Windows.Forms.TextBox();
            this.textBoxother = new System.Windows.Forms.TextBox();
            this.labelother = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new System.Drawing.Point(33, 114);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "点号文字";
            // 
            // comboBoxDimStyle
            // 
            this.comboBoxDimStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDimStyle.Font = new System.Drawing.Font("楷体", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.comboBoxDimStyle.FormattingEnabled = true;
            this.comboBoxDimStyle.Items.AddRange(new object[] {
            "全部样式",
            "平行",
            "垂直",
            "边长"});
            this.comboBoxDimStyle.Location = new System.Drawing.Point(143, 66);
            this.comboBoxDimStyle.Name = "comboBoxDimStyle";
            this.comboBoxDimStyle.Size = new System.Drawing.Size(135, 26);
            this.comboBoxDimStyle.TabIndex = 1;
            // 
            // textBoxDH
            // 
            this.textBoxDH.Font = new System.Drawing.Font("宋体", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textBoxDH.Location = new System.Drawing.Point(305, 113);
            this.textBoxDH.Name = "textBoxDH";
            this.textBoxDH.Size = new System.Drawing.Size(67, 28);
            this.textBoxDH.TabIndex = 2;
            this.textBoxDH.Text = "1.0";
            this.textBoxDH.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxDH_KeyUp);
            // 
            // buttonconfirm
            // 
            this.buttonconfirm.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.buttonconfirm.Location = new System.Drawing.Point(37, 252);
            this.buttonconfirm.Name = "buttonconfirm";
            this.buttonconfirm.Size = new System.Drawing.Size(111, 46);
            this.buttonconfirm.TabIndex = 3;
            this.buttonconfirm.Text = "确 认";
            this.buttonconfirm.UseVisualStyleBackColor = true;
            this.buttonconfirm.Click += new System.EventHandler(this.buttonconfirm_Click);
            // 
            // labelScale
            // 
            this.labelScale.AutoSize = true;
            this.labelScale.Font = new System.Drawing.Font("微软雅黑", 12F, ((System.Drawing.FontStyle)(((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline)))), System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelScale.Location = new System.Drawing.Point(300, 9);
            this.labelScale.Name = "labelScale";
            this.labelScale.Size = new System.Drawing.Size(52, 27);
            this.labelScale.TabIndex = 5;
            this.labelScale.Text = "比例";
            // 
            // labelClassify
            // 
            this.labelClassify.AutoSize = true;
            this.labelClassify.Font = new System.Drawing.Font("微软雅黑", 12F, ((System.Drawing.FontStyle)(((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Underline)))), System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelClassify.Location = new System.Drawing.Point(32, 9);
            this.labelClassify.Name = "labelClassify";
            this.labelClassify.Size = new System.Drawing.Size(52, 27);
            this.labelClassify.TabIndex = 6;
            this.labelClassify.Text = "分类";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new System.Drawing.Point(33, 69);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(89, 20);
            this.label2.TabIndex = 7;
            this.label2.Text = "标注样式";
            // 
            // textBoxDIM
            // 
            this.textBoxDIM.Font = new System.Drawing.Font("宋体", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textBoxDIM.Location = new System.Drawing.Point(305, 66);
            this.textBoxDIM.Name = "textBoxDIM";
            this.textBoxDIM.Size = new System.Drawing.Size(67, 28);
            this.textBoxDIM.TabIndex = 8;
            this.textBoxDIM.Text = "1.0";
            this.textBoxDIM.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxDIM_KeyUp);
            // 
            // textBoxother
            // 
            this.textBoxother.Font = new System.Drawing.Font("宋体", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.textBoxother.Location = new System.Drawing.Point(305, 160);
            this.textBoxother.Name = "textBoxother";
            this.textBoxother.Size = new System.Drawing.Size(67, 28);
            this.textBoxother.TabIndex = 10;
            this.textBoxother.Text = "1.0";
            this.textBoxother.KeyUp += new System.Windows.Forms.KeyEventHandler(this.textBoxother_KeyUp);
            // 
            // labelother
            // 
            this.labelother.AutoSize = true;
            this.labelother.Font = new System.Drawing.Font("宋体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.labelother.Location = new System.Drawing.Point(33, 161);
            this.labelother.Name = "labelother";
            this.labelother.Size = new System.Drawing.Size(189, 20);
            this.labelother.TabIndex = 9;
            this.labelother.Text = "其他文字或选中文字";
            // 
            // buttonCancel
            // 
            this.buttonCancel.Font = new System.Drawing.Font("宋体", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.buttonCancel.Location = new System.Drawing.Point(261, 252);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(111, 46);
            this.buttonCancel.TabIndex = 11;
            this.buttonCancel.Text = "取 消";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // FormTextSizeAdjust
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(413, 325);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.textBoxother);
            this.Controls.Add(this.labelother);
            this.Controls.Add(this.textBoxDIM);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.labelClassify);
            this.Controls.Add(this.labelScale);
            this.Controls.Add(this.buttonconfirm);
            this.Controls.Add(this.textBoxDH);
            this.Controls.Add(this.comboBoxDimStyle);
            this.Controls.Add(this.label1);
            this.Name = "FormTextSizeAdjust";
            this.Text = "出图效果调整";
            this.Load += new System.EventHandler(this.FormTextSizeAdjust_Load);
            this.Shown += new System.EventHandler(this.FormTextSizeAdjust_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox comboBoxDimStyle;
        private System.Windows.Forms.TextBox textBoxDH;
        private System.Windows.Forms.Button buttonconfirm;
        private System.Windows.Forms.Label labelScale;
        private System.Windows.Forms.Label labelClassify;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBoxDIM;
        private System.Windows.Forms.TextBox textBoxother;
        private System.Windows.Forms.Label labelother;
        private System.Windows.Forms.Button buttonCancel;
    }
}
