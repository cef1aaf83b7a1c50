namespace garsarex
{
    partial class KZXDataGridView
    {
        private System.ComponentModel.IContainer components = null;

        internal System.Windows.Forms.DataGridView dataGridViewKZXSummary;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Button btnDelZH;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dataGridViewKZXSummary = new System.Windows.Forms.DataGridView();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.btnDelZH = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewKZXSummary)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridViewKZXSummary
            // 
            this.dataGridViewKZXSummary.AllowUserToAddRows = false;
            this.dataGridViewKZXSummary.AllowUserToDeleteRows = false;
            this.dataGridViewKZXSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewKZXSummary.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridViewKZXSummary.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridViewKZXSummary.ColumnHeadersHeight = 29;
            this.dataGridViewKZXSummary.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridViewKZXSummary.Location = new System.Drawing.Point(5, 5);
            this.dataGridViewKZXSummary.Margin = new System.Windows.Forms.Padding(4);
            this.dataGridViewKZXSummary.Name = "dataGridViewKZXSummary";
            this.dataGridViewKZXSummary.ReadOnly = true;
            this.dataGridViewKZXSummary.RowHeadersWidth = 51;
            this.dataGridViewKZXSummary.RowTemplate.Height = 23;
            this.dataGridViewKZXSummary.Size = new System.Drawing.Size(351, 394);
            this.dataGridViewKZXSummary.TabIndex = 0;
            this.dataGridViewKZXSummary.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewKZXSummary_CellClick);
            this.dataGridViewKZXSummary.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridViewKZXSummary_CellMouseDoubleClick);
            this.dataGridViewKZXSummary.SelectionChanged += new System.EventHandler(this.dataGridViewKZXSummary_SelectionChanged);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRefresh.Location = new System.Drawing.Point(5, 406);
            this.buttonRefresh.Margin = new System.Windows.Forms.Padding(4);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(100, 29);
            this.buttonRefresh.TabIndex = 12;
            this.buttonRefresh.Text = "刷新";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // btnDelZH
            // 
            this.btnDelZH.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelZH.Location = new System.Drawing.Point(256, 406);
            this.btnDelZH.Margin = new System.Windows.Forms.Padding(4);
            this.btnDelZH.Name = "btnDelZH";
            this.btnDelZH.Size = new System.Drawing.Size(100, 29);
            this.btnDelZH.TabIndex = 11;
            this.btnDelZH.Text = "移除";
            this.btnDelZH.UseVisualStyleBackColor = true;
            this.btnDelZH.Click += new System.EventHandler(this.btnDelZH_Click);
            // 
            // KZXDataGridView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.btnDelZH);
            this.Controls.Add(this.dataGridViewKZXSummary);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "KZXDataGridView";
            this.Size = new System.Drawing.Size(360, 444);
            this.MouseHover += new System.EventHandler(this.KZXDataGridView_MouseHover);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewKZXSummary)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
