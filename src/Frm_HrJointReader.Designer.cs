using System;
using System.Drawing;
using System.Windows.Forms;


namespace VellaLia {
    partial class Frm_HrJointReader {
        private System.ComponentModel.IContainer components;
        internal Label Lbl_StatusMsg;
        internal Button Cmd_HrJointStart;
        internal Button Cmd_Cancel;
        internal GroupBox Grp_DevSelect;
        internal ComboBox cbo_SelectDeviceInfo;
        internal RadioButton rdbTermoClntVital;
        internal RadioButton rdbTermoClntHigh;
        internal RadioButton rdbTermoClntWeight;
        internal TextBox txtDev_Name;
        internal TextBox txtDev_Type;
        internal TextBox txtDev_Serial;
        internal TextBox txtDev_MACAdrs;
        internal TextBox txtDev_BatteryLvl;
        internal Button Cmd_HrjGetExecute;
        internal Button Cmd_HrjCancel;
        internal GroupBox Grp_CommGetData;
        internal ListView lst_CommDate;
        internal TextBox txtDevComm_Msg;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.Lbl_StatusMsg = new Label();
            this.Cmd_HrJointStart = new Button();
            this.Cmd_Cancel = new Button();
            this.Grp_DevSelect = new GroupBox();
            this.cbo_SelectDeviceInfo = new ComboBox();
            this.rdbTermoClntVital = new RadioButton();
            this.rdbTermoClntHigh = new RadioButton();
            this.rdbTermoClntWeight = new RadioButton();
            this.txtDev_Name = new TextBox();
            this.txtDev_Type = new TextBox();
            this.txtDev_Serial = new TextBox();
            this.txtDev_MACAdrs = new TextBox();
            this.txtDev_BatteryLvl = new TextBox();
            this.Cmd_HrjGetExecute = new Button();
            this.Cmd_HrjCancel = new Button();
            this.Grp_CommGetData = new GroupBox();
            this.lst_CommDate = new ListView();
            this.txtDevComm_Msg = new TextBox();
            this.Grp_DevSelect.SuspendLayout();
            this.Grp_CommGetData.SuspendLayout();
            this.SuspendLayout();
            // 
            // Lbl_StatusMsg
            // 
            this.Lbl_StatusMsg.AutoSize = true;
            this.Lbl_StatusMsg.Font = new Font("MS UI Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, (byte)128);
            this.Lbl_StatusMsg.ForeColor = Color.Blue;
            this.Lbl_StatusMsg.Location = new Point(12, 15);
            this.Lbl_StatusMsg.Name = "Lbl_StatusMsg";
            this.Lbl_StatusMsg.Size = new Size(0, 16);
            this.Lbl_StatusMsg.TabIndex = 0;
            // 
            // Cmd_HrJointStart
            // 
            this.Cmd_HrJointStart.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_HrJointStart.Location = new Point(15, 374);
            this.Cmd_HrJointStart.Name = "Cmd_HrJointStart";
            this.Cmd_HrJointStart.Size = new Size(146, 30);
            this.Cmd_HrJointStart.TabIndex = 1;
            this.Cmd_HrJointStart.Text = "読取開始";
            this.Cmd_HrJointStart.UseVisualStyleBackColor = true;
            this.Cmd_HrJointStart.Click += new EventHandler(this.Cmd_HrJointStart_Click);
            // 
            // Cmd_Cancel
            // 
            this.Cmd_Cancel.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_Cancel.Location = new Point(397, 374);
            this.Cmd_Cancel.Name = "Cmd_Cancel";
            this.Cmd_Cancel.Size = new Size(181, 30);
            this.Cmd_Cancel.TabIndex = 2;
            this.Cmd_Cancel.Text = "キャンセル";
            this.Cmd_Cancel.UseVisualStyleBackColor = true;
            this.Cmd_Cancel.Click += new EventHandler(this.Cmd_Cancel_Click);
            // 
            // Grp_DevSelect
            // 
            this.Grp_DevSelect.Controls.Add(this.cbo_SelectDeviceInfo);
            this.Grp_DevSelect.Controls.Add(this.rdbTermoClntVital);
            this.Grp_DevSelect.Controls.Add(this.rdbTermoClntHigh);
            this.Grp_DevSelect.Controls.Add(this.rdbTermoClntWeight);
            this.Grp_DevSelect.Controls.Add(this.txtDev_Name);
            this.Grp_DevSelect.Controls.Add(this.txtDev_Type);
            this.Grp_DevSelect.Controls.Add(this.txtDev_Serial);
            this.Grp_DevSelect.Controls.Add(this.txtDev_MACAdrs);
            this.Grp_DevSelect.Controls.Add(this.txtDev_BatteryLvl);
            this.Grp_DevSelect.Controls.Add(this.Cmd_HrjGetExecute);
            this.Grp_DevSelect.Controls.Add(this.Cmd_HrjCancel);
            this.Grp_DevSelect.Location = new Point(12, 40);
            this.Grp_DevSelect.Name = "Grp_DevSelect";
            this.Grp_DevSelect.Size = new Size(566, 150);
            this.Grp_DevSelect.TabIndex = 3;
            this.Grp_DevSelect.TabStop = false;
            this.Grp_DevSelect.Text = "機器の選択";
            // 
            // cbo_SelectDeviceInfo
            // 
            this.cbo_SelectDeviceInfo.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbo_SelectDeviceInfo.Items.AddRange(new object[] {
                Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_VITAL,
                Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_HIGHT,
                Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_WEIGHT});
            this.cbo_SelectDeviceInfo.Location = new Point(15, 25);
            this.cbo_SelectDeviceInfo.Name = "cbo_SelectDeviceInfo";
            this.cbo_SelectDeviceInfo.Size = new Size(150, 23);
            this.cbo_SelectDeviceInfo.TabIndex = 0;
            this.cbo_SelectDeviceInfo.SelectedIndex = 0;
            // 
            // rdbTermoClntVital
            // 
            this.rdbTermoClntVital.Location = new Point(190, 25);
            this.rdbTermoClntVital.Size = new Size(95, 24);
            this.rdbTermoClntVital.Name = "rdbTermoClntVital";
            this.rdbTermoClntVital.TabIndex = 1;
            this.rdbTermoClntVital.Text = "バイタル";
            this.rdbTermoClntVital.Click += new EventHandler(this.rdbTermoClntVital_Click);
            // 
            // rdbTermoClntHigh
            // 
            this.rdbTermoClntHigh.Location = new Point(295, 25);
            this.rdbTermoClntHigh.Size = new Size(75, 24);
            this.rdbTermoClntHigh.Name = "rdbTermoClntHigh";
            this.rdbTermoClntHigh.TabIndex = 2;
            this.rdbTermoClntHigh.Text = "身長";
            this.rdbTermoClntHigh.Click += new EventHandler(this.rdbTermoClntHigh_Click);
            // 
            // rdbTermoClntWeight
            // 
            this.rdbTermoClntWeight.Location = new Point(380, 25);
            this.rdbTermoClntWeight.Size = new Size(75, 24);
            this.rdbTermoClntWeight.Name = "rdbTermoClntWeight";
            this.rdbTermoClntWeight.TabIndex = 3;
            this.rdbTermoClntWeight.Text = "体重";
            this.rdbTermoClntWeight.Click += new EventHandler(this.rdbTermoClntWeight_Click);
            // 
            // txtDev_Name
            // 
            this.txtDev_Name.Location = new Point(15, 60);
            this.txtDev_Name.Name = "txtDev_Name";
            this.txtDev_Name.ReadOnly = true;
            this.txtDev_Name.Size = new Size(170, 23);
            this.txtDev_Name.TabIndex = 4;
            // 
            // txtDev_Type
            // 
            this.txtDev_Type.Location = new Point(195, 60);
            this.txtDev_Type.Name = "txtDev_Type";
            this.txtDev_Type.ReadOnly = true;
            this.txtDev_Type.Size = new Size(170, 23);
            this.txtDev_Type.TabIndex = 5;
            // 
            // txtDev_Serial
            // 
            this.txtDev_Serial.Location = new Point(375, 60);
            this.txtDev_Serial.Name = "txtDev_Serial";
            this.txtDev_Serial.ReadOnly = true;
            this.txtDev_Serial.Size = new Size(170, 23);
            this.txtDev_Serial.TabIndex = 6;
            // 
            // txtDev_MACAdrs
            // 
            this.txtDev_MACAdrs.Location = new Point(15, 90);
            this.txtDev_MACAdrs.Name = "txtDev_MACAdrs";
            this.txtDev_MACAdrs.ReadOnly = true;
            this.txtDev_MACAdrs.Size = new Size(170, 23);
            this.txtDev_MACAdrs.TabIndex = 7;
            // 
            // txtDev_BatteryLvl
            // 
            this.txtDev_BatteryLvl.Location = new Point(195, 90);
            this.txtDev_BatteryLvl.Name = "txtDev_BatteryLvl";
            this.txtDev_BatteryLvl.ReadOnly = true;
            this.txtDev_BatteryLvl.Size = new Size(170, 23);
            this.txtDev_BatteryLvl.TabIndex = 8;
            // 
            // Cmd_HrjGetExecute
            // 
            this.Cmd_HrjGetExecute.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_HrjGetExecute.ForeColor = Color.Red;
            this.Cmd_HrjGetExecute.Location = new Point(15, 117);
            this.Cmd_HrjGetExecute.Name = "Cmd_HrjGetExecute";
            this.Cmd_HrjGetExecute.Size = new Size(146, 28);
            this.Cmd_HrjGetExecute.TabIndex = 9;
            this.Cmd_HrjGetExecute.Text = "取込実行";
            this.Cmd_HrjGetExecute.UseVisualStyleBackColor = true;
            this.Cmd_HrjGetExecute.Click += new EventHandler(this.Cmd_HrjGetExecute_Click);
            // 
            // Cmd_HrjCancel
            // 
            this.Cmd_HrjCancel.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_HrjCancel.Location = new Point(167, 117);
            this.Cmd_HrjCancel.Name = "Cmd_HrjCancel";
            this.Cmd_HrjCancel.Size = new Size(146, 28);
            this.Cmd_HrjCancel.TabIndex = 10;
            this.Cmd_HrjCancel.Text = "取消";
            this.Cmd_HrjCancel.UseVisualStyleBackColor = true;
            this.Cmd_HrjCancel.Click += new EventHandler(this.Cmd_HrjCancel_Click);
            // 
            // Grp_CommGetData
            // 
            this.Grp_CommGetData.Controls.Add(this.lst_CommDate);
            this.Grp_CommGetData.Controls.Add(this.txtDevComm_Msg);
            this.Grp_CommGetData.Location = new Point(12, 196);
            this.Grp_CommGetData.Name = "Grp_CommGetData";
            this.Grp_CommGetData.Size = new Size(566, 170);
            this.Grp_CommGetData.TabIndex = 4;
            this.Grp_CommGetData.TabStop = false;
            this.Grp_CommGetData.Text = "取得データ";
            // 
            // lst_CommDate
            // 
            this.lst_CommDate.Location = new Point(15, 22);
            this.lst_CommDate.Name = "lst_CommDate";
            this.lst_CommDate.Size = new Size(536, 110);
            this.lst_CommDate.TabIndex = 0;
            this.lst_CommDate.View = View.Details;
            // 
            // txtDevComm_Msg
            // 
            this.txtDevComm_Msg.Location = new Point(15, 138);
            this.txtDevComm_Msg.Name = "txtDevComm_Msg";
            this.txtDevComm_Msg.ReadOnly = true;
            this.txtDevComm_Msg.Size = new Size(536, 23);
            this.txtDevComm_Msg.TabIndex = 1;
            // 
            // Frm_HrJointReader
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(590, 416);
            this.Controls.Add(this.Grp_CommGetData);
            this.Controls.Add(this.Grp_DevSelect);
            this.Controls.Add(this.Cmd_Cancel);
            this.Controls.Add(this.Cmd_HrJointStart);
            this.Controls.Add(this.Lbl_StatusMsg);
            this.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_HrJointReader";
            this.Text = cnMYFM_TITLE_NAME;
            this.FormClosing += new FormClosingEventHandler(this.Frm_HrJointReader_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.Frm_HrJointReader_FormClosed);
            this.Load += new EventHandler(this.Frm_HrJointReader_Load);
            this.Shown += new EventHandler(this.Frm_HrJointReader_Shown);
            this.Grp_DevSelect.ResumeLayout(false);
            this.Grp_DevSelect.PerformLayout();
            this.Grp_CommGetData.ResumeLayout(false);
            this.Grp_CommGetData.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
