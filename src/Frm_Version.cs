/*
 * Shows a fixed-size dialog that, on Load, fills its two labels from the version number and
 * last-update values kept in AppCommon. The OK button closes it, and so does Enter, because the
 * form sets OK as its AcceptButton. The constructor calls InitializeComponent once, which builds
 * the layout and wires these handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace VellaLia {

    /// <summary>
    /// Version dialog opened from the tray menu. Its layout is built in code in InitializeComponent
    /// below.
    /// </summary>
    public class Frm_Version : Form {
        private System.ComponentModel.IContainer components;
        internal Label Lbl_VerNo;
        internal Label Lbl_VerUpdate;
        internal Button Cmd_OK;

        public Frm_Version() {
            this.InitializeComponent();
        }

        /// <summary>
        /// The labels start empty and size to their text, so the text given here sets their width.
        /// </summary>
        private void Frm_Version_Load(object sender, EventArgs e) {
            Lbl_VerNo.Text = "バージョン：" + AppCommon.bellatraSystemVerNo;
            Lbl_VerUpdate.Text = "最終更新日：" + AppCommon.bellatraSystemVerUpdate;
        }

        private void Cmd_OK_Click(object sender, EventArgs e) {
            this.Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.Lbl_VerNo = new Label();
            this.Lbl_VerUpdate = new Label();
            this.Cmd_OK = new Button();
            this.SuspendLayout();
            // 
            // Lbl_VerNo
            // 
            this.Lbl_VerNo.AutoSize = true;
            this.Lbl_VerNo.Font = new Font("MS UI Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, (byte)128);
            this.Lbl_VerNo.ForeColor = Color.Blue;
            this.Lbl_VerNo.Location = new Point(24, 24);
            this.Lbl_VerNo.Name = "Lbl_VerNo";
            this.Lbl_VerNo.Size = new Size(0, 16);
            this.Lbl_VerNo.TabIndex = 0;
            // 
            // Lbl_VerUpdate
            // 
            this.Lbl_VerUpdate.AutoSize = true;
            this.Lbl_VerUpdate.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Lbl_VerUpdate.ForeColor = Color.Black;
            this.Lbl_VerUpdate.Location = new Point(24, 56);
            this.Lbl_VerUpdate.Name = "Lbl_VerUpdate";
            this.Lbl_VerUpdate.Size = new Size(0, 16);
            this.Lbl_VerUpdate.TabIndex = 1;
            // 
            // Cmd_OK
            // 
            this.Cmd_OK.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_OK.Location = new Point(206, 96);
            this.Cmd_OK.Name = "Cmd_OK";
            this.Cmd_OK.Size = new Size(100, 30);
            this.Cmd_OK.TabIndex = 2;
            this.Cmd_OK.Text = "OK";
            this.Cmd_OK.UseVisualStyleBackColor = true;
            this.Cmd_OK.Click += new EventHandler(this.Cmd_OK_Click);
            // 
            // Frm_Version
            // 
            this.AcceptButton = this.Cmd_OK;
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(318, 138);
            this.Controls.Add(this.Cmd_OK);
            this.Controls.Add(this.Lbl_VerUpdate);
            this.Controls.Add(this.Lbl_VerNo);
            this.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_Version";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "バージョン情報";
            this.Load += new EventHandler(this.Frm_Version_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
