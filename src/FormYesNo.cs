/*
 * A confirmation dialog: the caller sets the text of labelInfo, shows the form and reads ok after
 * it closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace garsarex
{
    /// <summary>
    /// 确认对话框：labelInfo显示提示，确定后ok为true
    /// </summary>
    public class FormYesNo : Form
    {
        public Label labelInfo;
        private Button buttonOK;
        private Button buttonCancel;

        public bool ok { get; set; }

        public FormYesNo()
        {
            // ok stays false unless the confirm button is clicked, so closing the window any other
            // way counts as a no.
            ok = false;
            labelInfo = new Label { Name = "labelInfo", Location = new Point(20, 20), Size = new Size(340, 50), Text = "请确认？" };
            buttonOK = new Button { Name = "buttonOK", Text = "确定", Location = new Point(60, 85), Size = new Size(100, 29) };
            buttonCancel = new Button { Name = "buttonCancel", Text = "取消", Location = new Point(220, 85), Size = new Size(100, 29) };
            buttonOK.Click += (s, e) => { ok = true; Close(); };
            buttonCancel.Click += (s, e) => { ok = false; Close(); };
            Controls.AddRange(new Control[] { labelInfo, buttonOK, buttonCancel });
            // Enter clicks the confirm button and Esc clicks the cancel button, so each key runs
            // that button's handler.
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Name = "FormYesNo";
            Text = "确认";
            ClientSize = new Size(380, 130);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
        }
    }
}
