/*
 * Lets the user read or set the clock of a vital device held to an NFC reader. Each button clears
 * the three result labels, looks up the reader name through Cls_HRJointCnnt, calls GetTimerHRjoint
 * or SetTimerHRjoint, and turns the resulting pmReadingProcessStatus into an error box. drsSTART
 * and drsCOMPLETED fall through with no message from this form. AppCommon tracks the open status
 * from Load until FormClosed, and no busy flag is used here.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


namespace VellaLia {

    public class Frm_HrJointSetTimer : Form {
        /// <summary>
        /// Same numbering as the reader screen's enum, compared as ints against
        /// pmReadingProcessStatus.
        /// </summary>
        private enum enHRJOINT_DEVICE_READING_PROCESS_STATUS {
            drsSTART = 0,
            drsCOMPLETED = 1,
            drsERROR = 2,
            drsNOT_DEVICE = 3,
            drsCNNT_ERROR = 4,
            drsTARGET_PROFILE_ERROR = 5
        }

        // アプリケーション名、メインフォームのタイトルに使用
        private const string cnMYFM_TITLE_NAME = "[AHISテルモHRジョイント連携]（機器時刻設定）";

        /// <summary>
        /// Looked up again on every button press.
        /// </summary>
        private string strHrjrCardReaderName = "";

        private SCard cSCard;

        private Cls_HRJointCnnt clsHrJointCnnt;
        private Cls_BellatraUrlSchema clsBellatraUrlScheme;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The labels are internal, so other code in this assembly can write results into them.
        /// </summary>
        internal Label Lbl_DlgMsg1;
        internal Label Lbl_DlgMsg2;
        internal Button Cmd_Cancel;
        internal Label LblName_DevType;
        internal Button Cmd_GetDateTime;
        internal Button Cmd_SetDateTime;
        internal Label LblName_DateName;
        internal Label Lbl_Dev;
        internal Label Lbl_DevTypeName;
        internal Label Lbl_DevDateTime;
        internal Label Lbl_ProcStatusMsg;

        public Frm_HrJointSetTimer() {
            this.InitializeComponent();
            cSCard = new SCard();
            clsHrJointCnnt = new Cls_HRJointCnnt(cSCard);
            clsBellatraUrlScheme = new Cls_BellatraUrlSchema();

            // Registers this form with the connection object.
            clsHrJointCnnt.Set_FmHrJointSetTimer(this);
        }

        private void Frm_HrJointSetTimer_Load(object sender, EventArgs e) {
            AppCommon.vellaLiaSetTimerFmCloseFlag = false;
            AppCommon.vellaLiaSetTimerFmOpenStatus = true;

            this.Set_StartupFormPosition();
            // Empties the result labels so the form opens with no values shown.
            this.Clear_SetTimer();
        }

        private void Set_StartupFormPosition() {
            // 画面右下に位置するように調整
            int desktopWidth = Screen.PrimaryScreen.Bounds.Width;
            int desktopHeight = Screen.PrimaryScreen.Bounds.Height;
            int formWidth = this.Width;
            int formHeight = this.Height;
            int setLocationX = desktopWidth - formWidth;
            // Same right-edge placement as the reader screen, 40 pixels above the bottom of the
            // primary screen.
            int setLocationY = desktopHeight - formHeight - 40;
            this.SetDesktopLocation(setLocationX, setLocationY);
            this.TopMost = true;
        }

        private void Cmd_Cancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Runs before each Get or Set, so labels from an earlier attempt are gone when a later one
        /// fails.
        /// </summary>
        private void Clear_SetTimer() {
            Lbl_DevTypeName.Text = "";
            Lbl_DevDateTime.Text = "";
            Lbl_ProcStatusMsg.Text = "";
        }

        private void Cmd_GetDateTime_Click(object sender, EventArgs e) {
            this.Clear_SetTimer();

            strHrjrCardReaderName = clsHrJointCnnt.Check_CnntCardReaderName();
            if (strHrjrCardReaderName == "") {
                MessageBox.Show("カードリーダーが接続されていません",
                                "リーダー接続エラー",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Status and error text are read after the call, because the call leaves them on
            // clsHrJointCnnt.
            clsHrJointCnnt.GetTimerHRjoint(strHrjrCardReaderName);
            int intStatus = clsHrJointCnnt.pmReadingProcessStatus;
            string strErrMsg = clsHrJointCnnt.pmErrMsgText;

            // Only error statuses show a box; any other value ends the method silently.
            switch (intStatus) {
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCNNT_ERROR:
                    MessageBox.Show("カードリーダーが接続されていません",
                        "機器接続エラー",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsNOT_DEVICE:
                    MessageBox.Show("バイタル機器の検出に失敗しました",
                        "機器接続エラー",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR:
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsTARGET_PROFILE_ERROR:
                    if (strErrMsg == "") {
                        strErrMsg = "予期しないエラーが発生しました";
                    }

                    MessageBox.Show(strErrMsg,
                        "エラーメッセージ",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
            }
        }

        private void Cmd_SetDateTime_Click(object sender, EventArgs e) {
            this.Clear_SetTimer();

            strHrjrCardReaderName = clsHrJointCnnt.Check_CnntCardReaderName();
            if (strHrjrCardReaderName == "") {
                MessageBox.Show("カードリーダーが接続されていません",
                                "リーダー接続エラー",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Writes the device clock; error handling is the same as in Cmd_GetDateTime_Click.
            clsHrJointCnnt.SetTimerHRjoint(strHrjrCardReaderName);
            int intStatus = clsHrJointCnnt.pmReadingProcessStatus;
            string strErrMsg = clsHrJointCnnt.pmErrMsgText;

            switch (intStatus) {
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCNNT_ERROR:
                    MessageBox.Show("カードリーダーが接続されていません",
                        "機器接続エラー",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsNOT_DEVICE:
                    MessageBox.Show("バイタル機器の検出に失敗しました",
                        "機器接続エラー",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR:
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsTARGET_PROFILE_ERROR:
                    if (strErrMsg == "") {
                        strErrMsg = "予期しないエラーが発生しました";
                    }

                    MessageBox.Show(strErrMsg,
                        "エラーメッセージ",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
            }
        }

        private void Frm_HrJointSetTimer_FormClosed(object sender, FormClosedEventArgs e) {
            // Only the open status is cleared; the close flag that Load set to false is left as it
            // is.
            AppCommon.vellaLiaSetTimerFmOpenStatus = false;
        }

        /// <summary>
        /// Disposes the designer components only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout built for a 590x226 client area; Load and FormClosed are wired here, so
        /// renaming those handlers requires changing this method too.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Frm_HrJointSetTimer));
            this.Lbl_DlgMsg1 = new Label();
            this.Lbl_DlgMsg2 = new Label();
            this.Cmd_Cancel = new Button();
            this.LblName_DevType = new Label();
            this.Cmd_GetDateTime = new Button();
            this.Cmd_SetDateTime = new Button();
            this.LblName_DateName = new Label();
            this.Lbl_Dev = new Label();
            this.Lbl_DevTypeName = new Label();
            this.Lbl_DevDateTime = new Label();
            this.Lbl_ProcStatusMsg = new Label();
            this.SuspendLayout();
            // 
            // Lbl_DlgMsg1
            // 
            this.Lbl_DlgMsg1.AutoSize = true;
            this.Lbl_DlgMsg1.Font = new Font("MS UI Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, (byte)128);
            this.Lbl_DlgMsg1.ForeColor = Color.Blue;
            this.Lbl_DlgMsg1.Location = new Point(12, 19);
            this.Lbl_DlgMsg1.Name = "Lbl_DlgMsg1";
            this.Lbl_DlgMsg1.Size = new Size(295, 16);
            this.Lbl_DlgMsg1.TabIndex = 8;
            this.Lbl_DlgMsg1.Text = "バイタル機器時刻の取得と設定を行います";
            // 
            // Lbl_DlgMsg2
            // 
            this.Lbl_DlgMsg2.AutoSize = true;
            this.Lbl_DlgMsg2.Font = new Font("MS UI Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, (byte)128);
            this.Lbl_DlgMsg2.ForeColor = Color.Blue;
            this.Lbl_DlgMsg2.Location = new Point(12, 46);
            this.Lbl_DlgMsg2.Name = "Lbl_DlgMsg2";
            this.Lbl_DlgMsg2.Size = new Size(544, 16);
            this.Lbl_DlgMsg2.TabIndex = 9;
            this.Lbl_DlgMsg2.Text = "NFCリーダーに機器をかざして［時刻取得］または［時刻設定］を実行してください";
            // 
            // Cmd_Cancel
            // 
            this.Cmd_Cancel.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_Cancel.Location = new Point(397, 184);
            this.Cmd_Cancel.Name = "Cmd_Cancel";
            this.Cmd_Cancel.Size = new Size(181, 30);
            this.Cmd_Cancel.TabIndex = 10;
            this.Cmd_Cancel.Text = "キャンセル";
            this.Cmd_Cancel.UseVisualStyleBackColor = true;
            this.Cmd_Cancel.Click += new EventHandler(this.Cmd_Cancel_Click);
            // 
            // LblName_DevType
            // 
            this.LblName_DevType.AutoSize = true;
            this.LblName_DevType.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.LblName_DevType.ForeColor = Color.Black;
            this.LblName_DevType.Location = new Point(44, 90);
            this.LblName_DevType.Name = "LblName_DevType";
            this.LblName_DevType.Size = new Size(72, 16);
            this.LblName_DevType.TabIndex = 11;
            this.LblName_DevType.Text = "機器種類";
            // 
            // Cmd_GetDateTime
            // 
            this.Cmd_GetDateTime.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_GetDateTime.Location = new Point(15, 184);
            this.Cmd_GetDateTime.Name = "Cmd_GetDateTime";
            this.Cmd_GetDateTime.Size = new Size(146, 30);
            this.Cmd_GetDateTime.TabIndex = 13;
            this.Cmd_GetDateTime.Text = "時刻取得";
            this.Cmd_GetDateTime.UseVisualStyleBackColor = true;
            this.Cmd_GetDateTime.Click += new EventHandler(this.Cmd_GetDateTime_Click);
            // 
            // Cmd_SetDateTime
            // 
            this.Cmd_SetDateTime.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Cmd_SetDateTime.ForeColor = Color.Red;
            this.Cmd_SetDateTime.Location = new Point(167, 184);
            this.Cmd_SetDateTime.Name = "Cmd_SetDateTime";
            this.Cmd_SetDateTime.Size = new Size(146, 30);
            this.Cmd_SetDateTime.TabIndex = 14;
            this.Cmd_SetDateTime.Text = "時刻設定";
            this.Cmd_SetDateTime.UseVisualStyleBackColor = true;
            this.Cmd_SetDateTime.Click += new EventHandler(this.Cmd_SetDateTime_Click);
            // 
            // LblName_DateName
            // 
            this.LblName_DateName.AutoSize = true;
            this.LblName_DateName.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.LblName_DateName.ForeColor = Color.Black;
            this.LblName_DateName.Location = new Point(44, 122);
            this.LblName_DateName.Name = "LblName_DateName";
            this.LblName_DateName.Size = new Size(117, 16);
            this.LblName_DateName.TabIndex = 15;
            this.LblName_DateName.Text = "現在の設定時刻";
            // 
            // Lbl_Dev
            // 
            this.Lbl_Dev.AutoSize = true;
            this.Lbl_Dev.Font = new Font("MS UI Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, (byte)128);
            this.Lbl_Dev.ForeColor = Color.Blue;
            this.Lbl_Dev.Location = new Point(188, 90);
            this.Lbl_Dev.Name = "Lbl_Dev";
            this.Lbl_Dev.Size = new Size(0, 16);
            this.Lbl_Dev.TabIndex = 16;
            // 
            // Lbl_DevTypeName
            // 
            this.Lbl_DevTypeName.BorderStyle = BorderStyle.FixedSingle;
            this.Lbl_DevTypeName.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Lbl_DevTypeName.ForeColor = Color.Blue;
            this.Lbl_DevTypeName.Location = new Point(191, 84);
            this.Lbl_DevTypeName.Name = "Lbl_DevTypeName";
            this.Lbl_DevTypeName.Size = new Size(200, 22);
            this.Lbl_DevTypeName.TabIndex = 17;
            // 
            // Lbl_DevDateTime
            // 
            this.Lbl_DevDateTime.BorderStyle = BorderStyle.FixedSingle;
            this.Lbl_DevDateTime.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Lbl_DevDateTime.ForeColor = Color.Blue;
            this.Lbl_DevDateTime.Location = new Point(191, 116);
            this.Lbl_DevDateTime.Name = "Lbl_DevDateTime";
            this.Lbl_DevDateTime.Size = new Size(200, 22);
            this.Lbl_DevDateTime.TabIndex = 18;
            // 
            // Lbl_ProcStatusMsg
            // 
            this.Lbl_ProcStatusMsg.AutoSize = true;
            this.Lbl_ProcStatusMsg.Font = new Font("MS UI Gothic", 12F, FontStyle.Bold, GraphicsUnit.Point, (byte)128);
            this.Lbl_ProcStatusMsg.ForeColor = Color.Blue;
            this.Lbl_ProcStatusMsg.Location = new Point(12, 153);
            this.Lbl_ProcStatusMsg.Name = "Lbl_ProcStatusMsg";
            this.Lbl_ProcStatusMsg.Size = new Size(0, 16);
            this.Lbl_ProcStatusMsg.TabIndex = 19;
            // 
            // Frm_HrJointSetTimer
            // 
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(590, 226);
            this.Controls.Add(this.Lbl_ProcStatusMsg);
            this.Controls.Add(this.Lbl_DevDateTime);
            this.Controls.Add(this.Lbl_DevTypeName);
            this.Controls.Add(this.Lbl_Dev);
            this.Controls.Add(this.LblName_DateName);
            this.Controls.Add(this.Cmd_SetDateTime);
            this.Controls.Add(this.Cmd_GetDateTime);
            this.Controls.Add(this.LblName_DevType);
            this.Controls.Add(this.Cmd_Cancel);
            this.Controls.Add(this.Lbl_DlgMsg2);
            this.Controls.Add(this.Lbl_DlgMsg1);
            this.Font = new Font("MS UI Gothic", 11.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)128);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Frm_HrJointSetTimer";
            this.Text = "[BELLATRA] テルモHRジョイント連携 （機器時刻設定）";
            this.FormClosed += new FormClosedEventHandler(this.Frm_HrJointSetTimer_FormClosed);
            this.Load += new EventHandler(this.Frm_HrJointSetTimer_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
