/*
 * Reads vital, height or weight data from a vital device held to an NFC card reader and passes the
 * chosen set on as JSON through a URL-scheme call. Start looks up the reader name, sets the shared
 * AppCommon busy flag and asks Cls_HRJointCnnt to detect the device. It then maps
 * pmReadingProcessStatus either to an error box or to the device selection panel. Get takes the
 * JSON for the type picked in cbo_SelectDeviceInfo, asks for confirmation, transfers it, starts
 * the launcher and closes the form. The busy flag stays set from a successful Start until data is
 * sent, the selection is cancelled or the form closes, and while it is set a second Start is
 * refused.
 */
using System;
using System.Windows.Forms;


namespace VellaLia {
    public partial class Frm_HrJointReader : Form {
        /// <summary>
        /// Compared as ints against clsHrJointCnnt.pmReadingProcessStatus, so these numbers must
        /// stay in step with the values that property reports.
        /// </summary>
        private enum enHRJOINT_DEVICE_READING_PROCESS_STATUS {
            drsSTART = 0,
            drsCOMPLETED = 1, 
            drsERROR = 2,
            drsNOT_DEVICE = 3,
            drsCNNT_ERROR = 4,  // "カードリーダー未接続のエラー発生"
            drsTARGET_PROFILE_ERROR = 5 // "ターゲットプロファイルの検出エラー"
        }

        /// <summary>
        /// Picks what GetHrJointData does after loading the JSON: rdmEXECUTE confirms and sends it,
        /// while rdmREADING_ONLY stops once clsHrJointCnnt.json is updated.
        /// </summary>
        private enum enVELLALIA_READING_DATTA_MODE {
            rdmCANCEL = 0,
            rdmEXECUTE = 1,
            rdmREADING_ONLY = 2,
        }

        // アプリケーション名、メインフォームのタイトルに使用
        private const string cnMYFM_TITLE_NAME = "[AHISテルモHRジョイント連携]（バイタルデータ取込）";

        /// <summary>
        /// Set from Check_NFC_Diveceinfo on each Start.
        /// </summary>
        private bool bolHrjrDeviceDetectedFlag;
        /// <summary>
        /// Stays empty until Start finds a reader, and FormClosing only touches the reader when it
        /// is non-empty.
        /// </summary>
        private string strHrjrCardReaderName = "";

        private SCard cSCard;

        /// <summary>
        /// Does the reader and device work and keeps the last status, error text and per-type
        /// readings, which this form reads after each call.
        /// </summary>
        private Cls_HRJointCnnt clsHrJointCnnt;
        /// <summary>
        /// Holds whichever per-type reading GetHrJointData last took from clsHrJointCnnt.
        /// </summary>
        private Cls_ReadingHrjVitalData clsReadingHrjVitalData;  

        private Cls_BellatraUrlSchema clsBellatraUrlScheme;

        public Frm_HrJointReader() {
            this.InitializeComponent();
            cSCard = new SCard();
            // The connection object is given this form's SCard instance, so FormClosing calls the
            // same SCard object that the connection object uses.
            clsHrJointCnnt = new Cls_HRJointCnnt(cSCard);
            clsBellatraUrlScheme = new Cls_BellatraUrlSchema();

            // Registers this form with the connection object.
            clsHrJointCnnt.Set_FmHrJointReader(this);
        }

        private void Frm_HrJointReader_Load(object sender, EventArgs e) {
            // Marks the reader screen as open in shared state; FormClosed clears the open status
            // again.
            AppCommon.vellaLiaReaderFmCloseFlag = false;
            AppCommon.vellaLiaReaderFmOpenStatus = true;

            this.Set_StartupFormPosition();

            Cmd_HrJointStart.Enabled = true;
            Cmd_HrJointStart.Visible = true;
            Cmd_Cancel.Enabled = true;
            Cmd_Cancel.Visible = true;

            // Starts with only Start and Cancel usable; the device panel appears only after a
            // successful Start.
            Grp_DevSelect.Visible = false;
            Grp_CommGetData.Visible = false;

            rdbTermoClntVital.Checked = false;
            rdbTermoClntHigh.Checked = false;
            rdbTermoClntWeight.Checked = false;

            Cmd_HrjGetExecute.Enabled = false;
            Cmd_HrjCancel.Enabled = false;
        }

        private void Set_StartupFormPosition() {
            // 画面右下に位置するように調整
            int desktopWidth = Screen.PrimaryScreen.Bounds.Width;
            int desktopHeight = Screen.PrimaryScreen.Bounds.Height;
            int formWidth = this.Width;
            int formHeight = this.Height;
            int setLocationX = desktopWidth - formWidth;
            // Places the form flush with the right edge of the primary screen and 40 pixels above
            // its bottom; a 1920x1080 screen and a 600x300 form give X = 1320 and Y = 1080 - 300 -
            // 40 = 740.
            int setLocationY = desktopHeight - formHeight - 40;
            this.SetDesktopLocation(setLocationX, setLocationY);
            // Keeps the window above other windows.
            this.TopMost = true;
        }

        private void Cmd_Cancel_Click(object sender, EventArgs e) {
            this.Close();
        } 

        private void Cmd_HrJointStart_Click(object sender, EventArgs e) {
            // An empty name means no reader was found; this check runs before the busy flag is
            // tested, so a missing reader never sets the flag.
            strHrjrCardReaderName = clsHrJointCnnt.Check_CnntCardReaderName();
            if (strHrjrCardReaderName == "") {
                MessageBox.Show("カードリーダーが接続されていません", 
                                "リーダー接続エラー",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // If the flag is already set, this Start is refused and the flag is left as it was.
            if (AppCommon.hrjrExeBackGroungRuningFlag) {
                MessageBox.Show("新しい処理が実行されました。\r\nこの画面は使用できません。",
                "[AHISテルモHRジョイント連携]（バイタルデータ取込）",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
                return;
            } else {
                // 次項プログラムに2.0秒ごとに処理を続けていいか確認するようにするフラグ
                AppCommon.hrjrExeBackGroungRuningFlag = true;
            }

            // Detection must run before the status and error text are read, because this call
            // leaves them on clsHrJointCnnt.
            bolHrjrDeviceDetectedFlag = clsHrJointCnnt.Check_NFC_Diveceinfo(strHrjrCardReaderName);
            int intStatus = clsHrJointCnnt.pmReadingProcessStatus;
            string strErrMsg = clsHrJointCnnt.pmErrMsgText;

            switch (intStatus) {
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCNNT_ERROR:
                    MessageBox.Show("カードリーダーが接続されていません",
                        "デバイス接続エラー",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // Each error path clears the busy flag before returning, so a later Start can
                    // run.
                    AppCommon.hrjrExeBackGroungRuningFlag = false;
                    return;
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsNOT_DEVICE:
                    MessageBox.Show("バイタル機器の検出に失敗しました",
                        "デバイス接続エラー",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);

                    AppCommon.hrjrExeBackGroungRuningFlag = false;
                    return;
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR:
                case (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsTARGET_PROFILE_ERROR:
                    // Falls back to a generic message when the connection object supplied no text.
                    if (strErrMsg == "") {
                        strErrMsg = "予期しないエラーが発生しました";
                    }

                    MessageBox.Show(strErrMsg,
                        "エラーメッセージ",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);

                    AppCommon.hrjrExeBackGroungRuningFlag = false;
                    return;
                // Covers drsSTART and drsCOMPLETED, and leaves the busy flag set until the data is
                // sent, the selection is cancelled or the screen closes. The two calls leave the data
                // cleared and Grp_DevSelect shown, with Start/Cancel hidden and Get/Cancel enabled.
                default:
                    Patern_StopReadMode();
                    Patern_DevReadMode();
                    break;
            }
        }

        /// <summary>
        /// At Shown the reader name still holds its initial empty value, since only Start sets it;
        /// if AppCommon reports that the app is finishing, the form closes at once.
        /// </summary>
        private void Frm_HrJointReader_Shown(object sender, EventArgs e) {
            bool bolAppFinishFlag = AppCommon.CheckFinishAppProccess(strHrjrCardReaderName);

            if (bolAppFinishFlag) {
                this.Close();
            }
        }

        /// <summary>
        /// ListView.Clear removes columns as well as items, so the three columns are added again
        /// here; without the Clear they would pile up on every call.
        /// </summary>
        private void Clear_Patern_Data() {
            txtDev_Name.Clear();
            txtDev_Type.Clear();
            txtDev_Serial.Clear();
            txtDev_MACAdrs.Clear();
            txtDev_BatteryLvl.Clear();

            lst_CommDate.Clear();
            txtDevComm_Msg.Clear();

            lst_CommDate.Columns.Add("", 250, HorizontalAlignment.Left);
            lst_CommDate.Columns.Add("測定値", 85, HorizontalAlignment.Center);
            lst_CommDate.Columns.Add("測定時刻", 300, HorizontalAlignment.Center);
        }

        /// <summary>
        /// Shows the selection panel with cleared data and swaps the Start/Cancel pair for the
        /// Get/Cancel pair.
        /// </summary>
        private void Patern_DevReadMode() {
            Clear_Patern_Data();

            Grp_DevSelect.Visible = true;

            Cmd_HrJointStart.Enabled = false;
            Cmd_HrJointStart.Visible = false;
            Cmd_Cancel.Enabled = false;
            Cmd_Cancel.Visible = false;

            Cmd_HrjGetExecute.Enabled = true;
            Cmd_HrjCancel.Enabled = true;
        }

        /// <summary>
        /// Hides only the data panel, not Grp_DevSelect, restores Start/Cancel and disables
        /// Get/Cancel.
        /// </summary>
        private void Patern_StopReadMode() {
            Grp_CommGetData.Visible = false;

            Cmd_HrJointStart.Enabled = true;
            Cmd_HrJointStart.Visible = true;
            Cmd_Cancel.Enabled = true;
            Cmd_Cancel.Visible = true;

            Cmd_HrjGetExecute.Enabled = false;
            Cmd_HrjCancel.Enabled = false;
        }

        private void Frm_HrJointReader_FormClosing(object sender, FormClosingEventArgs e) {
            // Passes the reader name back to SCard only when Start found a reader.
            if (strHrjrCardReaderName != "") {
                cSCard.SCardCtrl_ReaderConnect(strHrjrCardReaderName);
            }
        }

        /// <summary>
        /// In this order the data ends up cleared and Grp_DevSelect stays shown, with Start/Cancel
        /// restored and Get/Cancel disabled; clearing the flag lets Start run again.
        /// </summary>
        private void Cmd_HrjCancel_Click(object sender, EventArgs e) {
            Patern_DevReadMode();
            Patern_StopReadMode();
            AppCommon.hrjrExeBackGroungRuningFlag = false;
        }

        private void Cmd_HrjGetExecute_Click(object sender, EventArgs e) {
            // The combo box text must equal one of the Cls_HRJointCnnt device name constants, or
            // GetHrJointData does nothing.
            string strGetExecuteHrDevType = cbo_SelectDeviceInfo.Text;
            int intReadingDataMode = (int)enVELLALIA_READING_DATTA_MODE.rdmEXECUTE;

            GetHrJointData(strGetExecuteHrDevType, intReadingDataMode);
        }

        /// <summary>
        /// A type that matches none of the three cases leaves the JSON empty and returns silently;
        /// a type whose exist flag is false shows an info box and returns before json is changed.
        /// </summary>
        private void GetHrJointData(string strGetExecuteHrDevType, int intReadingDataMode) {
            DialogResult result = DialogResult.None;
            string jsonReadingResult = "";

            switch (strGetExecuteHrDevType) {
                case Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_VITAL:
                    // Each case takes that type's reading, checks its exist flag and copies its
                    // JSON into clsHrJointCnnt.json, so that property holds the last shown type
                    // even in read-only mode.
                    clsReadingHrjVitalData = clsHrJointCnnt.pmDevReadHrjVitalInfo;
                    if (clsReadingHrjVitalData.bVitalDataExist == false) {
                        MessageBox.Show("表示できる情報がありませんでした",
                            cnMYFM_TITLE_NAME,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        return;
                    }

                    // json プロパティを更新
                    clsHrJointCnnt.json = clsReadingHrjVitalData.VitalDataJson;
                    jsonReadingResult = clsHrJointCnnt.json;
                    break;
                case Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_HIGHT:
                    clsReadingHrjVitalData = clsHrJointCnnt.pmDevReadHrjHightInfo;
                    if (clsReadingHrjVitalData.bHightDataExist == false) {
                        MessageBox.Show("表示できる情報がありませんでした",
                            cnMYFM_TITLE_NAME,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        return;
                    }
                    // json プロパティを更新
                    clsHrJointCnnt.json = clsReadingHrjVitalData.HightDataJson;
                    jsonReadingResult = clsHrJointCnnt.json;
                    break;
                case Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_WEIGHT:
                    clsReadingHrjVitalData = clsHrJointCnnt.pmDevReadHrjWeightInfo;
                    if (clsReadingHrjVitalData.bWeightDataExist == false) {
                        MessageBox.Show("表示できる情報がありませんでした",
                            cnMYFM_TITLE_NAME,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                        return;
                    }
                    // json プロパティを更新
                    clsHrJointCnnt.json = clsReadingHrjVitalData.WeightDataJson;
                    jsonReadingResult = clsHrJointCnnt.json;
                    break;
            }

            // BELLATRA プロトコルでバイタルデータを転送
            if (jsonReadingResult != "") {
                // Only execute mode continues past this point; read-only mode ends with just the
                // json property updated.
                if (intReadingDataMode == (int)enVELLALIA_READING_DATTA_MODE.rdmEXECUTE) {
                    result = MessageBox.Show("確定しますか？",
                        "バイタルデータ取込",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

                    // Answering No returns with the form still open and the busy flag still set,
                    // so Get can be pressed again.
                    if (result == DialogResult.No) {
                        return;
                    }

                    // The JSON goes through AppCommon's command-line replacement before it is
                    // passed to the URL scheme.
                    jsonReadingResult = AppCommon.ReplaceCommandLineJsonString(jsonReadingResult);
                    Cls_BellatraUrlSchema clsUrlScheme = new Cls_BellatraUrlSchema();

                    clsUrlScheme.execUrlScheme_vital(jsonReadingResult);

                    // The launcher is started only after the transfer call has been made.
                    this.Check_AndCopyBellatraStartPath();

                    // Cleared before Close; FormClosed clears the flag again.
                    AppCommon.hrjrExeBackGroungRuningFlag = false;

                    this.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Starts the launcher only when both the folder and the exe name are set. Example:
        /// "C:\Bellatra" and "Launcher.exe" give "C:\Bellatra\Launcher.exe".
        /// </summary>
        private void Check_AndCopyBellatraStartPath() {
            // If either value is empty, the launch is skipped without any message.
            string bellatraAdrsCopyFolder = AppCommon.GetHRJointConfigAdrsCopyFolderName();
            string bellatraLauncherName = AppCommon.GetBellatraLauncherExeFileName();

            if (bellatraLauncherName != "") {
                if (bellatraAdrsCopyFolder != "") {
                    string execFileName = bellatraAdrsCopyFolder + "\\" + bellatraLauncherName;
                    System.Diagnostics.Process.Start(execFileName);
                }
            }
        }

        /// <summary>
        /// Clears both shared flags however the form closes, including after a send.
        /// </summary>
        private void Frm_HrJointReader_FormClosed(object sender, FormClosedEventArgs e) {
            AppCommon.vellaLiaReaderFmOpenStatus = false;
            AppCommon.hrjrExeBackGroungRuningFlag = false;
        }

        /// <summary>
        /// Radio clicks use read-only mode, and the combo box text, not the button that was
        /// clicked, picks the data set.
        /// </summary>
        private void rdbTermoClntVital_Click(object sender, EventArgs e) {
            string strGetExecuteHrDevType = cbo_SelectDeviceInfo.Text;
            int intReadingDataMode = (int)enVELLALIA_READING_DATTA_MODE.rdmREADING_ONLY;
            GetHrJointData(strGetExecuteHrDevType, intReadingDataMode);
        }

        private void rdbTermoClntHigh_Click(object sender, EventArgs e) {
            string strGetExecuteHrDevType = cbo_SelectDeviceInfo.Text;
            int intReadingDataMode = (int)enVELLALIA_READING_DATTA_MODE.rdmREADING_ONLY;
            GetHrJointData(strGetExecuteHrDevType, intReadingDataMode);
        }

        private void rdbTermoClntWeight_Click(object sender, EventArgs e) {
            string strGetExecuteHrDevType = cbo_SelectDeviceInfo.Text;
            int intReadingDataMode = (int)enVELLALIA_READING_DATTA_MODE.rdmREADING_ONLY;
            GetHrJointData(strGetExecuteHrDevType, intReadingDataMode);
        }
    }
}
