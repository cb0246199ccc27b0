/*
 * Reads health-measurement devices held to a card reader, decodes their most recent stored
 * measurement and sends it to the host application as a URL command, and also reads or writes a
 * device's clock for the timer form. Every session method runs the same chain: SubConnect builds
 * fresh Felica and TransVi objects over the shared SCard, then polling, registration (SubRegist
 * resolves a profile type), one or more device commands through SubExtended, release and
 * disconnect. The history decoders write only the first decoded record into the strHrjoMsrs*
 * fields, and evtCompletedHRjoint_GetDataToBELLATRA reads those fields, so decoding must finish
 * before the send step runs. Progress and errors are published through intHrjoReadingProcStatus,
 * strHrjoErrMsgText and the AppCommon reading flags, which the forms read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Windows.Forms;
using System.IO;

/// @file Cls_HRJointCnnt.cs
/// 健康管理機器連携機能(HRジョイント)を処理のクラスファイル
/// title HRジョイント連携用のカードリーダと機器と通信、AHIS本体と通信する処理を行うクラスファイル
namespace VellaLia
{
    /// <summary>
    /// One instance holds one session at a time: the measurement fields, the status, cFelica and
    /// cTransvi are all overwritten by each ReadingHRjoint, GetTimerHRjoint or SetTimerHRjoint
    /// call, so two sessions on the same instance must not overlap.
    /// </summary>
    class Cls_HRJointCnnt
    {
        // Const ***************************************
        const int SCARD_TIMER_VALUE = 50;

        const int MONITOR_TIMER_VALUE = 100;

        const int KEEPCONNECT_TIMER_VALUE = 200;

        /// <summary>
        /// Passed as the retry count to polling, registration, release and as the first retry count
        /// of every extended command; FELICA_RETRY_INTERVAL is passed alongside it in each of those
        /// calls.
        /// </summary>
        const int FELICA_RETRY_COUNT = 10;
        const int FELICA_RETRY_INTERVAL = 100;

        /// <summary>
        /// Passed as the second retry count (itretry) of SubExtended; every device command in this
        /// class uses it.
        /// </summary>
        const int TRANSVI_RETRY_COUNT = 3;

        /* 体温計機器  */
        const string PROFILE_TYPE_C215S = "4332313553";  // C215S
        /// <summary>
        /// This value is never read directly from the profile field; SubRegist substitutes it for a
        /// C215S profile whose software version matches the value compared there.
        /// </summary>
        const string PROFILE_TYPE_C217S = "4332313753";  // C217S

        /* パルスオキシメーター機器  */
        const string PROFILE_TYPE_NS05 = "4E533035";  // NS05(47,46)
        /// <summary>
        /// NS06 is likewise assigned in SubRegist when an NS05 profile's device ID holds DEVID_NS06
        /// at byte DEVID_CHECKBYTE; the byte index is doubled there because the ID is a hex string
        /// with two characters per byte, so the check reads characters 4 and 5.
        /// </summary>
        const string PROFILE_TYPE_NS06 = "4E533036";  // NS06(48,47)
        const string DEVID_NS05 = "46";
        const string DEVID_NS06 = "47";
        const int DEVID_CHECKBYTE = 2;

        /* 血圧計機器 */
        const string PROFILE_TYPE_H55D = "48353544";  // H55D
        /// <summary>
        /// H56D and P2020DZ are matched against the model-number field in SubRegist, while H55D,
        /// H700D and W700DZ are matched against the profile-type field; all five map to the blood
        /// pressure device type.
        /// </summary>
        const string PROFILE_TYPE_H56D = "48353644";  // H56D
        const string PROFILE_TYPE_H700D = "4837303044";  // H700D
        const string PROFILE_TYPE_W700DZ = "57373030445A";  // W700DZ
        const string PROFILE_TYPE_P2020DZ = "5032303230445A";  // P2020DZ

        /* 血糖計機器  */
        const string PROFILE_TYPE_FITS = "4649542D53"; //ブレーンFITSシリーズ FIT-S_
        /// <summary>
        /// The language variants are produced in SubRegist by appending six hex characters of the
        /// software version to PROFILE_TYPE_FITS, so each of these constants must equal that prefix
        /// plus three bytes for the mapping to find it.
        /// </summary>
        const string PROFILE_TYPE_FITS_JA = "4649542D535F4A41"; //ブレーンFITSシリーズ FIT-S_JA
        const string PROFILE_TYPE_FITS_EN = "4649542D535F454E"; //ブレーンFITSシリーズ FIT-S_EN
        const string PROFILE_TYPE_FITS_CH = "4649542D535F4348"; //ブレーンFITSシリーズ FIT-S_CH
        const string PROFILE_TYPE_FITS_GE = "4649542D535F4745"; //ブレーンFITSシリーズ FIT-S_GE
        const string PROFILE_TYPE_FITS_IT = "4649542D535F4954"; //ブレーンFITSシリーズ FIT-S_IT
        const string PROFILE_TYPE_FITVOICE = "4649542D566F696365"; //ブレーンFITSシリーズ FIT-Voice
        const string PROFILE_TYPE_FITSMILE = "4649542D536D696C65"; //ブレーンFITSシリーズ FIT-Smile

        /* TransViの処理に関する共通処理 */
        const string TRANSVI_DN_MODELNUM = "02"; //型番
        /// <summary>
        /// These DN codes are passed to cTransvi.GetDVDataForDN together with the registration
        /// block data to pick out one field; SubRegist uses the profile type first, then the
        /// software version, device ID or model number as the case needs.
        /// </summary>
        const string TRANSVI_DN_PROFTYPE = "05"; //IFプロファイルタイプ
        const string TRANSVI_DN_SWVER = "08"; //ソフトウェアバージョン
        const string TRANSVI_DN_DEVID = "07"; //個体認証番号

        /* 読出し画面で選択する機器の種類 */
        public const string cnHRJOINT_DEVICE_NAME_VITAL = "バイタル";
        public const string cnHRJOINT_DEVICE_NAME_HIGHT = "身長";
        public const string cnHRJOINT_DEVICE_NAME_WEIGHT = "体重";

        // Enum ***************************************
        enum enHRJOINT_DEVICE_READING_PROCESS_STATUS
        {
            /// <summary>
            /// Values are stored as int in intHrjoReadingProcStatus; Check_NFC_Diveceinfo counts
            /// drsCNNT_ERROR and drsNOT_DEVICE as no response and every other value, including
            /// drsSTART, as a device that answered.
            /// </summary>
            drsSTART = 0,       // ステータス：機器から読取中
            drsCOMPLETED = 1,   // ステータス：機器から読取正常完了
            drsERROR = 2,       // ステータス：機器から読取異常完了
            drsNOT_DEVICE = 3,   // ステータス：機器が見つからない
            drsCNNT_ERROR = 4,     // ステータス：SCardの接続で失敗
            drsTARGET_PROFILE_ERROR = 5     // ステータス：読取り対象外のプロファイルタイプ
        }

        // v v v v ********** Variables and Properties ********** v v v v
        string strHrjoErrMsgText;       // 読取時のエラーメッセージ用

        /// <summary>
        /// Set to drsSTART when a session begins and to a final value on each return path of the
        /// session methods; exposed through pmReadingProcessStatus.
        /// </summary>
        int intHrjoReadingProcStatus;   // 読取り処理の途中結果
        /// <summary>
        /// Zero until registration maps the profile to a device type; ReadingHRjoint passes it to
        /// the send step, which selects the measurement fields by it.
        /// </summary>
        int intHrjoMsrsHrDeviceType;    // 計測した機器タイプ
        /// <summary>
        /// Filled by a history decoder from the first record only; an empty or unparsable value
        /// makes the send step return without sending or filling the JSON.
        /// </summary>
        string strHrjoMsrsDateTime;     // 計測した計測日時の文字列
        string strHrjoMsrsTempValue;    // 計測した体温値 [体温計]
        string strHrjoMsrsSpo2Value;    // 計測したSpO2値 [パルスオキシメーター]
        string strHrjoMsrsBeatValue;    // 計測した脈拍値 [パルスオキシメーター][血圧計]
        string strHrjoMsrsPIValue;      // 計測したPI値 [パルスオキシメーター]
        string strHrjoMsrsBpHighValue;  // 計測した血圧(高血圧)値 [血圧計]
        string strHrjoMsrsBpLowValue;   // 計測した血圧(低血圧)値 [血圧計]
        string strHrjoMsrsIbgValue;     // 計測した血糖値 [自己血糖計]
        /// <summary>
        /// Written by the getDataDateTime_* and setDataDateTime_* methods; the timer sessions copy
        /// it to the timer form only after a clean release and disconnect, and it is not reset at
        /// session start.
        /// </summary>
        DateTime datHrjoGetTimerDateTime;   // タイマー設定用の時刻処理用（読み取り機側の時刻の日付型）
        string strHrjoJson = "";        // 読出し画面で選択したデータのJSON
        /// <summary>
        /// Replaced by a new object at the start of each ReadingHRjoint, so anyone holding the old
        /// reference keeps the previous result; its JSON and existence flag are set only when the
        /// send step finds a parsable date.
        /// </summary>
        Cls_ReadingHrjVitalData clsHrjoReadingVitalData = new Cls_ReadingHrjVitalData(); // 最後に読み取った計測データ

        // v v v v ********** 外部参照用 ********** v v v v
        Frm_HrJointReader fmReaderForm; //カード読取デバイスからの制御中のフォームを参照用
        /// <summary>
        /// Both timer session methods write labels of this form after disconnecting, so
        /// Set_FmHrJointSetTimer must have been called before a timer session completes.
        /// </summary>
        Frm_HrJointSetTimer fmSetTimerForm; //タイマー設定中のフォームを参照用
        SoundPlayer player; //サウンド再生用オブジェクト

        /// <summary>
        /// Supplied by the constructor and shared by every session; SubConnect sets its reader name
        /// before each connect, and disconnect uses the same object.
        /// </summary>
        SCard cSCard; //カードリーダー接続
        /// <summary>
        /// Recreated together with cFelica on each SubConnect; the polling, registration, release
        /// and extended-command helpers use these objects and so require SubConnect to have run
        /// first.
        /// </summary>
        TransVi cTransvi; //Type-AアプリI/F機能サポートクラス
        Felica cFelica; //Felicaカード読取機能サポートクラス
        /// <summary>
        /// Used only by the send step to deliver the finished command string to the host URL.
        /// </summary>
        Cls_BellatraUrlSchema clsBellatraUrlScheme; //AHIS本体へ呼出し規約
        Cls_UdpRcvCmd clsUdpRcvCmd; //UDPコマンド判定用

        /// コンストラクタ
        /// <summary>
        /// カードリーダ接続クラスのインスタンスを生成し、変数などの初期化
        /// </summary>
        /// <param name="cscard">カードリーダ接続クラス</param>
        public Cls_HRJointCnnt(SCard cscard)
        {
            // Only the reader connection comes from the caller; the Felica and TransVi helpers are
            // not built here but per session in SubConnect, so they are null until the first
            // connect.
            cSCard = cscard;
            clsBellatraUrlScheme = new Cls_BellatraUrlSchema();
            clsUdpRcvCmd = new Cls_UdpRcvCmd();
        }

        /// カード読取デバイスから制御する呼出し元のフォーム情報を設定
        /// <summary>
        /// フォームに状態を表示するメソッド
        /// </summary>
        /// <param name="pmform">Frm_HrJointReader 健康管理ジョイント連携用リーダーフォーム</param>
        public void Set_FmHrJointReader(Frm_HrJointReader pmform)
        {
            try
            {
                // ReadingHRjoint writes Lbl_StatusMsg and calls Activate on this form, and the
                // thermometer reader clears the label too, so the form must be set before a read
                // starts.
                fmReaderForm = pmform;
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// フォーム：タイマー設定フォームを設定
        /// </summary>
        /// <param name="pmform">Frm_HrJointSetTimer 健康管理連携リーダー機器のタイマー設定フォーム</param>
        public void Set_FmHrJointSetTimer(Frm_HrJointSetTimer pmform)
        {
            try
            {
                fmSetTimerForm = pmform;
            }
            catch
            {
                ;
            }
        }

        // v v v v ********** 外部参照用 ********** v v v v
        public string pmErrMsgText
        {
            get { return strHrjoErrMsgText; }
            set { strHrjoErrMsgText = value; }
        }

        public int pmReadingProcessStatus
        {
            get { return intHrjoReadingProcStatus; }
            set { intHrjoReadingProcStatus = value; }
        }

        public string vsMsDateTime
        {
            get { return strHrjoMsrsDateTime; }
            set { strHrjoMsrsDateTime = value; }
        }

        public string vsMsTemperature
        {
            get { return strHrjoMsrsTempValue; }
            set { strHrjoMsrsTempValue = value; }
        }

        public string json
        {
            get { return strHrjoJson; }
            set { strHrjoJson = value; }
        }

        public Cls_ReadingHrjVitalData pmDevReadHrjVitalInfo
        {
            get { return clsHrjoReadingVitalData; }
        }

        public Cls_ReadingHrjVitalData pmDevReadHrjHightInfo
        {
            get { return clsHrjoReadingVitalData; }
        }

        public Cls_ReadingHrjVitalData pmDevReadHrjWeightInfo
        {
            get { return clsHrjoReadingVitalData; }
        }

        /// カードリーダーの検出
        /// <summary>
        /// R/Wデバイスが認識しているデバイス名の取得
        /// 複数のデバイスが認識していた場合の最初の取得したデバイス名を戻す
        /// 取得できなかった場合は""
        /// </summary>
        public string Check_CnntCardReaderName()
        {
            string strdevname = "";
            List<string> liststrreaderName      = new List<string>();

            // An empty result means no reader: either Initialize reports failure or it lists no
            // names. The list is filled by Initialize, and with several readers the first listed
            // is chosen.
            if (!cSCard.Initialize(liststrreaderName))
            {
                return strdevname;      //カードリーダー(デバイス)がない
            }
            if (liststrreaderName.Count() == 0)
            {
                return strdevname;      //カードリーダー(デバイス)がない
            }
            strdevname = liststrreaderName[0];

            return strdevname;
        }

        /// カードリーダーに読込あり
        /// <summary>
        /// カードリーダデバイス名を設定
        /// </summary>
        public void Set_CnntCardReaderName(string strreader)
        {
            try
            {
                // The name takes effect on the next connect; SubConnect also sets the name it is
                // given, so a session uses the name passed to the session method rather than this
                // stored one.
                cSCard.SetReaderName(strreader);
            }
            catch
            {
                ;
            }
        }

        /// <summary>
        /// 読出し画面からの読取開始。機器が応答しなかった場合は false
        /// </summary>
        public bool Check_NFC_Diveceinfo(string strPmReaderName)
        {
            // ReadingHRjoint is async void, so this call returns at its first await, when a device
            // command starts on the thread pool. Connect and polling failures happen before that
            // await, so the next line already sees drsCNNT_ERROR or drsNOT_DEVICE; later outcomes
            // arrive afterwards, and while the status is still drsSTART the method returns true.
            ReadingHRjoint(strPmReaderName);
            return intHrjoReadingProcStatus != (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCNNT_ERROR
                && intHrjoReadingProcStatus != (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsNOT_DEVICE;
        }

        // AHISからHRジョイントへの通信
        /// <summary>
        /// AHISから直接通信が必要なパターンのかざしカード読取処理開始
        /// </summary>
        public async void ReadingHRjoint(String strPmReaderName)
        {
            // Every measurement field is cleared first so that a failed or partial read never
            // leaves values from an earlier session for the send step or for properties such as
            // vsMsTemperature.
            strHrjoErrMsgText = "";
            intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsSTART;
            intHrjoMsrsHrDeviceType = 0;
            strHrjoMsrsDateTime = "";
            strHrjoMsrsTempValue = "";
            strHrjoMsrsSpo2Value = "";
            strHrjoMsrsBeatValue = "";
            strHrjoMsrsPIValue = "";
            strHrjoMsrsBpHighValue = "";
            strHrjoMsrsBpLowValue = "";
            strHrjoMsrsIbgValue = "";
            clsHrjoReadingVitalData = new Cls_ReadingHrjVitalData();

            // ジョイント側の読取処理中にフラグを付与
            AppCommon.vellaLiaReadingStatusFlag = true;
            // vellaLiaReadingStatusFlag is raised for the whole session and each return below
            // lowers it again; vellaLiaReadedHrDataFlag is cleared here and raised only at the
            // very end, after the send step.
            AppCommon.vellaLiaReadedHrDataFlag = false;

            // A failed connect returns without SubDisconnect because no connection was made; the
            // status drsCNNT_ERROR is what Check_NFC_Diveceinfo reports as no response.
            if (!SubConnect(strPmReaderName))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "接続処理中にエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCNNT_ERROR;
                return;
            }
            // Runs only after a successful connect, on the TransVi instance SubConnect just built.
            cTransvi.IncrementHandleNo();

            //IDm 取得
            string strpollrcv;
            // A polling failure is reported as drsNOT_DEVICE, which Check_NFC_Diveceinfo treats as
            // no device answering; the connection is closed before returning.
            if (!SubPolling(FELICA_RETRY_COUNT, out strpollrcv))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "ポーリング処理に失敗しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsNOT_DEVICE;
                SubDisconnect();
                return;
            }

            // 読み取り処理中にステータスの表示
            fmReaderForm.Lbl_StatusMsg.Text = "読み取り中です...";

            // The status label is written only after polling found a device. The polling response
            // becomes the IDm used by the later commands, and an empty one ends the session as an
            // error.
            cFelica.IDm = strpollrcv;
            if (cFelica.IDm.Length <= 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[IDmの設定]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            // SubRegist returns the resolved profile type as a hex string, or empty when the
            // registration command failed or no profile field was found; strpollrcv receives the
            // raw registration response.
            string strregistrcv = SubRegist(FELICA_RETRY_COUNT, out strpollrcv);
            if (strregistrcv.Length <= 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[機器登録]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            int intHrDevType;
            intHrDevType = getTargetProfileToHrJointDeviceType(strregistrcv);
            // Zero means the profile is not one of the listed devices; the registration is
            // released with fsuccess false before disconnecting, and the status
            // drsTARGET_PROFILE_ERROR distinguishes this from a communication error.
            if (intHrDevType == 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "対象外のプロファイル種別です";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsTARGET_PROFILE_ERROR;
                SubRelease(false, FELICA_RETRY_COUNT, out strpollrcv);
                SubDisconnect();
                return;
            }

            // 読み取った機器ごとの結果を代入
            intHrjoMsrsHrDeviceType = intHrDevType;

            // タイプAI/Fの4（情報要求）コマンド
            // 機器別の計測データのデータ部を取得
            bool rcvflag = false;
            // The device types come from getTargetProfileToHrJointDeviceType, as the values of
            // AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.
            switch (intHrDevType)
            {
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtTHERMOMETER:
                    // Each branch awaits one or more extended commands run on the thread pool and
                    // decodes the responses into the strHrjoMsrs* fields; only the blood pressure
                    // reader needs the profile string, for its pulse formatting.
                    rcvflag = await getDataMostRecentHistory_Themometer();
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtPULSE_OXIMETER:
                    rcvflag = await getDataMostRecentHistory_PulseOximeter();
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtBLOOD_PRESSURE_MONITOR:
                    rcvflag = await getDataMostRecentHistory_BloodPressureMonitor(strregistrcv);
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtSELF_BLOOD_GLUCOSE_METER:
                    rcvflag = await getDataMostRecentHistory_SelfGlucoseMeter();
                    break;
                default:
                    break;
            }

            // A false result keeps the error text set by the device method; the release is still
            // sent, with fsuccess false, before disconnecting.
            if (!rcvflag)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubRelease(false, FELICA_RETRY_COUNT, out strpollrcv);
                SubDisconnect();
                return;
            }

            // The release with fsuccess true is sent only after the data was decoded; if it fails,
            // the decoded values are not sent and the session ends as drsERROR.
            if (!SubRelease(true, FELICA_RETRY_COUNT, out strpollrcv))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[登録解放]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            // A disconnect failure here also discards the decoded data, even though the device
            // exchange itself succeeded.
            if (!SubDisconnect())
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "切断処理中にエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                return;
            }

            // 読み取り処理中にステータスの表示
            fmReaderForm.Lbl_StatusMsg.Text = "";

            // AHIS本体へコマンドを投げて本体に渡す
            intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCOMPLETED;
            // The measurement goes to BELLATRA only after the card has been released and disconnected,
            // so BELLATRA never receives data from a failed session.
            evtCompletedHRjoint_GetDataToBELLATRA(intHrjoMsrsHrDeviceType);

            // 読取が取得できあが読取中にステータスをクリアーして完了の合図
            PlaySound_CompletedBeep();
            // The success flag is raised after the send step even when that step returned early
            // because the date could not be parsed; the beep plays in that case too.
            AppCommon.vellaLiaReadingStatusFlag = false;
            AppCommon.vellaLiaReadedHrDataFlag = true;

        }

        //カードリーダ接続
        public bool SubConnect(string strPmReaderName)
        {
            // The reader name is set before Connect so the connection targets the reader passed
            // in. Felica and TransVi are rebuilt even when Connect fails, so cTransvi is not null
            // after this call, and the caller must still check the returned flag.
            cSCard.SetReaderName(strPmReaderName);
            bool flag = cSCard.Connect(SCARD_TIMER_VALUE);
            cFelica = new Felica(cSCard);
            cTransvi = new TransVi(cFelica);
            return flag;
        }

        //カードリーダ切断
        public bool SubDisconnect()
        {
            // Uses the same SCARD_TIMER_VALUE as connect; the failure paths of the session methods
            // call this without checking its result, and only the success path checks it.
            bool flag = cSCard.Disconnect(SCARD_TIMER_VALUE);
            return flag;
        }
        public void IncrementHandleNo()
        {
            // Requires a prior SubConnect, since cTransvi is created there; the session methods
            // call cTransvi directly instead of this wrapper.
            cTransvi.IncrementHandleNo();
        }

        //Felica 識別開始
        public bool SubPolling(int iretry, out string strrcv)
        {
            // The response returned in strrcv is what the session methods store in cFelica.IDm; an
            // empty response is treated as an IDm error by the caller.
            return cFelica.Polling(iretry, FELICA_RETRY_INTERVAL, SCARD_TIMER_VALUE, out strrcv);
        }

        //プロファイル取得
        public string SubRegist(int iretry, out string strrcv)
        {
            // When Regist reports failure, the empty string tells the caller that registration
            // failed; otherwise the block data of the registration response is searched for fields
            // by DN code.
            if (!cTransvi.Regist(iretry, FELICA_RETRY_INTERVAL, SCARD_TIMER_VALUE, out strrcv))
            {
                return "";
            }

            string strproftype = "";
            int iFlag = 0;
            string strblockdata = cFelica.GetBlockDataFromReadWOEncryptionResp(strrcv);
            // The profile-type field is read first. iFlag records which group it matched (1
            // thermometer, 2 pulse oximeter, 4 glucose meter, 3 blood pressure in the fallback),
            // and only a zero flag triggers the fallback lookup after this block.
            strproftype = cTransvi.GetDVDataForDN(strblockdata, TRANSVI_DN_PROFTYPE);
            if (strproftype.Length > 0)
            {
                if (strproftype == PROFILE_TYPE_C215S)
                {
                    // For a C215S profile the software version decides the model: an 8-character
                    // version equal to the compared value becomes C217S, and a version of any
                    // other length keeps C215S. An 8-character version with a different value
                    // leaves iFlag at 0, so the fallback below runs and its result replaces the
                    // profile type.
                    string strsw = cTransvi.GetDVDataForDN(strblockdata, TRANSVI_DN_SWVER);
                    if (strsw.Length == 8)
                    {
                        if (strsw == "37303031")
                        {
                            strproftype = PROFILE_TYPE_C217S;
                            iFlag = 1;
                        }
                    }
                    else
                    {
                        strproftype = PROFILE_TYPE_C215S;
                        iFlag = 1;
                    }
                }
                if (strproftype == PROFILE_TYPE_NS05)
                {
                    // The device ID byte at DEVID_CHECKBYTE separates NS05 from NS06; an empty ID
                    // or any other byte value keeps NS05. iFlag is set in every case here, so no
                    // fallback lookup runs for this group.
                    string strdevid = cTransvi.GetDVDataForDN(strblockdata, TRANSVI_DN_DEVID);
                    if (strdevid.Length > 0 && strdevid.Substring(DEVID_CHECKBYTE*2, 2) == DEVID_NS05)
                    {
                        ;
                    }
                    else if (strdevid.Length > 0 && strdevid.Substring(DEVID_CHECKBYTE*2, 2) == DEVID_NS06)
                    {
                        strproftype = PROFILE_TYPE_NS06;
                    }
                    iFlag = 2;
                }
                if (strproftype == PROFILE_TYPE_FITS)
                {
                    // The software version's length picks the model: 8 characters with the
                    // compared first byte gives PROFILE_TYPE_FITSMILE, 16 or 20 characters with a
                    // compared two-byte prefix give PROFILE_TYPE_FITS or PROFILE_TYPE_FITVOICE,
                    // and 22 characters with one of three prefixes give a language variant. Any
                    // other combination keeps the plain FITS profile, and iFlag is set either way.
                    string strsw = cTransvi.GetDVDataForDN(strblockdata, TRANSVI_DN_SWVER);
                    if (strsw.Length == 8)
                    {
                        if (strsw.Substring(0, 2) == "41")
                        {
                            strproftype = PROFILE_TYPE_FITSMILE;
                        }
                    }
                    else if (strsw.Length == 16)
                    {
                        if (strsw.Substring(0, 4) == "3031" || strsw.Substring(0, 4) == "3034")
                        {
                            strproftype = PROFILE_TYPE_FITS;
                        }
                    }
                    else if (strsw.Length == 20)
                    {
                        if (strsw.Substring(0, 4) == "3031" || strsw.Substring(0, 4) == "3034")
                        {
                            strproftype = PROFILE_TYPE_FITVOICE;
                        }
                    }
                    else if(strsw.Length == 22)
                    {
                        if (strsw.Substring(0, 4) == "3035" || strsw.Substring(0, 4) == "3036" || strsw.Substring(0, 4) == "3037")
                        {
                            byte[] bytedata = new byte[4];
                            //bytedata[0]←型番の1文字目（0x30） bytedata[1]←型番の2文字目（0x30）
                            //bytedata[2]←型番の3文字目（0x35）
                            //bytedata[3]←型番の4文字目（0x00）=1文字空白に
                            for (int i = 0; i < 3; i++)
                            {
                                bytedata[i] = (byte)int.Parse(strsw.Substring((8 + i) * 2, 2), System.Globalization.NumberStyles.HexNumber);
                            }
                            bytedata[3] = 0;

                            // The suffix is characters 16 to 21 of the version, its ninth to
                            // eleventh bytes, appended to PROFILE_TYPE_FITS; the result maps to
                            // the glucose type only if it equals one of the PROFILE_TYPE_FITS_*
                            // constants exactly.
                            strproftype = PROFILE_TYPE_FITS + strsw.Substring(16, 6);
                        }
                    }
                    iFlag = 4;
                }
            }
            // Fallback for profiles not matched above: the model-number field is tried first and,
            // when present, only H56D and P2020DZ set the flag; when it is absent the profile-type
            // field is read again and H55D, H700D and W700DZ set it. In each case the string found
            // is returned and getTargetProfileToHrJointDeviceType decides whether it is supported.
            if(iFlag == 0)
            {
                strproftype = cTransvi.GetDVDataForDN(strblockdata, TRANSVI_DN_MODELNUM);
                if (strproftype.Length <= 0)
                {
                    strproftype = cTransvi.GetDVDataForDN(strblockdata, TRANSVI_DN_PROFTYPE);
                    if (strproftype.Length > 0)
                    {
                        if (strproftype == PROFILE_TYPE_H55D || strproftype == PROFILE_TYPE_H700D || strproftype == PROFILE_TYPE_W700DZ)
                        {
                            iFlag = 3;
                        }
                    }
                }
                else
                {
                    if (strproftype == PROFILE_TYPE_H56D)
                    {
                        iFlag = 3;
                    }
                    else if (strproftype == PROFILE_TYPE_P2020DZ)
                    {
                        iFlag = 3;
                    }
                }
            }

            // The resolved string is returned even when no group matched; it is empty only when
            // the fallback found neither a model number nor a profile type.
            return strproftype;
        }
        public bool SubRelease(bool fsuccess, int iretry, out string strrcv)
        {
            // The session methods pass fsuccess false on their failure paths after registration
            // and true only once the device data or clock handling succeeded; the result is
            // checked only on the success path.
            return cTransvi.Release(fsuccess, iretry, FELICA_RETRY_INTERVAL, SCARD_TIMER_VALUE, out strrcv);
        }

        // 機器のデータを取得する前処理(1)
        /// <summary>対象プロファイル種別判定
        /// 対象プロファイルはC215S, C217Sのみ
        /// </summary>
        private bool IsTargetProfile(string strproftype)
        {
            if (strproftype.Length <= 0)
            {
                return false;
            }
            if (strproftype == PROFILE_TYPE_C215S || strproftype == PROFILE_TYPE_C217S)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 対象プロファイルから HRジョイント対象の機器番号に変換
        /// </summary>
        /// <param name="strPmProfType">機器のプロファイル</param>
        private int getTargetProfileToHrJointDeviceType(string strPmProfType)
        {
            int intPmDevType = 0;
            // Matching is by exact string, so a profile type with extra or missing characters,
            // such as a FITS suffix that matches no language constant, yields 0, which the session
            // methods report as drsTARGET_PROFILE_ERROR.
            if (strPmProfType.Length <= 0)
            {
                return 0;
            }
            switch (strPmProfType)
            {
                // 機器番号：1 体温計
                case PROFILE_TYPE_C215S:
                case PROFILE_TYPE_C217S:
                    intPmDevType = (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtTHERMOMETER;
                    break;

                // 機器番号：2 パルスオキシメーター
                case PROFILE_TYPE_NS05:
                case PROFILE_TYPE_NS06:
                    intPmDevType = (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtPULSE_OXIMETER;
                    break;

                // 機器番号：3 血圧計
                case PROFILE_TYPE_H55D:
                case PROFILE_TYPE_H56D:
                case PROFILE_TYPE_H700D:
                case PROFILE_TYPE_W700DZ:
                case PROFILE_TYPE_P2020DZ:
                    intPmDevType = (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtBLOOD_PRESSURE_MONITOR;
                    break;

                // 機器番号：4 血糖計
                case PROFILE_TYPE_FITS:
                case PROFILE_TYPE_FITS_JA:
                case PROFILE_TYPE_FITS_EN:
                case PROFILE_TYPE_FITS_CH:
                case PROFILE_TYPE_FITS_GE:
                case PROFILE_TYPE_FITS_IT:
                case PROFILE_TYPE_FITVOICE:
                case PROFILE_TYPE_FITSMILE:
                    intPmDevType = (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtSELF_BLOOD_GLUCOSE_METER;
                    break;

                // デフォルトは機器なし
                default:
                    ;
                    break;
            }

            return intPmDevType;

        }

        // 機器のデータを取得する前処理(2)
        public bool SubCheckPresent()
        {
            return cSCard.IsPresentCard();
        }

        /// <summary>
        /// cTransViの実行
        /// </summary>
        /// <param name="strorgcmd">コマンド</param>
        /// <param name="ifretry">リトライ回数</param>
        /// <param name="itretry">仕切直し回数</param>
        /// <param name="liststrrcv">受信データ</param>
        private async System.Threading.Tasks.Task<bool> SubExtended(string strorgcmd, int ifretry, int itretry, List<string> liststrrcv)
        {
            // Task.Run runs Extended on a thread-pool thread, so the session method yields at each
            // await instead of holding the calling thread for the whole exchange. After a true
            // result the callers read the responses from the list they passed in, either element 0
            // or all elements.
            return await System.Threading.Tasks.Task.Run(() =>
           {
               return cTransvi.Extended(strorgcmd, ifretry, itretry, FELICA_RETRY_INTERVAL, SCARD_TIMER_VALUE, liststrrcv);
           });
        }

        /// <summary>
        /// Holds the six two-character fields of a device clock value; the callers prefix the year
        /// with "20" and parse the assembled text with DateTime.Parse.
        /// </summary>
        struct DateTimeStruct
        {
            public bool success;                   // 取込結果
            public string year;         // 年
            public string month;        // 月
            public string day;          // 日
            public string hour;         // 時
            public string min;          // 分
            public string sec;          // 秒
        };

        private DateTimeStruct GetDateTime(string strsrc)
        {
            DateTimeStruct datetimestruct;
            datetimestruct.year = "";
            datetimestruct.month = "";
            datetimestruct.day = "";
            datetimestruct.hour = "";
            datetimestruct.min = "";
            datetimestruct.sec = "";

            // Needs at least 12 characters, read as year, month, day, hour, minute and second, two
            // characters each; extra characters are ignored, and shorter input returns success
            // false with all fields empty.
            int lendatetime = 12;
            if (strsrc.Length < lendatetime)
            {
                datetimestruct.success = false;
                return datetimestruct;
            }

            datetimestruct.success = true;
            datetimestruct.year = strsrc.Substring(0, 2);
            datetimestruct.month = strsrc.Substring(2, 2);
            datetimestruct.day = strsrc.Substring(4, 2);
            datetimestruct.hour = strsrc.Substring(6, 2);
            datetimestruct.min = strsrc.Substring(8, 2);
            datetimestruct.sec = strsrc.Substring(10, 2);
            return datetimestruct;
        }

        // C215S, C217S 体温計の計測結果をAHIS本体へ引き渡す処理

        /// <summary> 機器計測データ 体温計
        /// </summary>
        struct HistoryStruct_Thermometer
        {
            public bool success;                   // 取込結果
            /// <summary>
            /// src is filled only by the fnext call and then holds the buffer with its first record
            /// removed; the field calls leave it null.
            /// </summary>
            public string src;          // FeliCaのブロック = 1計測で13バイト
            public string dl;           // データ長
            public string dn;           // データID
            public string datano;       // データ識別番号
            public string th;           // 温度
            public string datetime;     //計測日時
            public string error;        //計測異常情報
            public string marking;      //有効性情報
        };

        private HistoryStruct_Thermometer GetHistory_Thermometer(string strsrc, bool fnext)
        {
            HistoryStruct_Thermometer historystruct = new HistoryStruct_Thermometer();
            historystruct.dl = "";
            historystruct.dn = "";
            historystruct.datano = "";
            historystruct.th = "";

            // A record is 26 hex characters (13 bytes). With fnext false the first record is split
            // into fields; with fnext true the first record is dropped and success requires at
            // least two whole records. For example, 60 characters yield two records and the last 8
            // characters are ignored.
            int lenhist = 26;
            if (strsrc.Length < lenhist)
            {
                historystruct.success = false;
                return historystruct;
            }

            if (fnext)
            {
                if (strsrc.Length < lenhist * 2)
                {
                    historystruct.success = false;
                    return historystruct;
                }
                historystruct.success = true;
                historystruct.src = strsrc.Substring(lenhist);
                return historystruct;
            }

            historystruct.success = true;
            // Offsets in hex characters: dl 0-3, dn 4-5, datano 6-9, th 10-13, datetime 14-21,
            // error 22-23, marking 24-25.
            historystruct.dl = strsrc.Substring(0, 4);
            historystruct.dn = strsrc.Substring(4, 2);
            historystruct.datano = strsrc.Substring(6, 4);
            historystruct.th = strsrc.Substring(10, 4);
            historystruct.datetime = strsrc.Substring(14, 8);
            historystruct.error = strsrc.Substring(22, 2);
            historystruct.marking = strsrc.Substring(24, 2);
            return historystruct;
        }

        /// <summary>
        /// Joins the history blocks and walks 13-byte thermometer records. It returns display lines
        /// and stores the first record's time and temperature for BELLATRA. It returns an empty list
        /// when either clock string is empty.
        /// </summary>
        private List<string> CalcHistory_Thermometer(List<string> liststrhist, string strdevdate, string strpcdate)
        {
            List<string> liststr = new List<string>();
            if (strdevdate.Length <= 0 || strpcdate.Length <= 0)
            {
                return liststr;
            }

            // The data field of each response block is concatenated before decoding, so a record
            // may span two responses; an empty history list leaves strsrc empty and the loop ends
            // at once.
            string strsrc = "";
            for (int i = 0; i < liststrhist.Count(); i++)
            {
                string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrhist[i]);
                string strtarnsvidata = cTransvi.GetDataField(strblockread);
                strsrc += strtarnsvidata;
            }

            bool fnextdate = false;
            bool fbefordate = false;
            int ihistcnt = 0;
            // fbefordate and fnextdate carry across records: once a record without bit 0x80, or an
            // earlier record with bit 0x40, has been seen, every later bit-0x80 record is shown as
            // 不正日時 and gets an empty date.
            while (true)
            {
                HistoryStruct_Thermometer historystruct = GetHistory_Thermometer(strsrc, false);
                if (!historystruct.success)
                {
                    break;
                }

                // th is in hundredths of a degree: 0x0E7A = 3706 splits into 37 and 06 and is
                // shown as 37.06; D2 keeps the leading zero of the fraction, so 3705 gives 37.05
                // and not 37.5.
                int iidot = int.Parse(historystruct.th, System.Globalization.NumberStyles.HexNumber);

                int idatatime = int.Parse(historystruct.datetime, System.Globalization.NumberStyles.HexNumber);
                int imarking = int.Parse(historystruct.marking, System.Globalization.NumberStyles.HexNumber);

                var strmdatetime = "";    // AHIS側へ渡す計測日時
                var strmtempvalue = "";   // AHIS側へ渡す体温値
                // With bit 0x80 set, the record time is moved onto the PC clock: pcdate - (devdate
                // - idatatime) keeps the record's distance from the device clock and applies it to
                // the PC clock. For example devdate 1000, idatatime 940 and pcdate 1500 give 1440,
                // in the units of EncodeTime's output read as hex.
                if ((imarking & 0x80) == 0x80)
                {
                    if (fbefordate || fnextdate)
                    {
                        // An empty strmdatetime here makes evtCompletedHRjoint_GetDataToBELLATRA fail
                        // to parse the date and send nothing, if this is the first record.
                        liststr.Add("不正日時 体温：" + (iidot / 100).ToString() + "." + (iidot % 100).ToString("D2"));
                        strmdatetime = "";
                    }
                    else
                    {
                        int devdate = int.Parse(strdevdate, System.Globalization.NumberStyles.HexNumber);
                        int pcdate = int.Parse(strpcdate, System.Globalization.NumberStyles.HexNumber);
                        liststr.Add(cTransvi.DecodeTime(pcdate - (devdate - idatatime)) + "(補正後) 体温：" + (iidot / 100).ToString() + "." + (iidot % 100).ToString("D2"));
                        strmdatetime = cTransvi.DecodeTime(pcdate - (devdate - idatatime));
                    }
                }
                else
                {
                    // Without bit 0x80 the stored time is used as it is, and fbefordate then marks
                    // every later bit-0x80 record as untrusted.
                    fbefordate = true;
                    liststr.Add(cTransvi.DecodeTime(idatatime) + " 体温：" + (iidot / 100).ToString() + "." + (iidot % 100).ToString("D2"));
                    strmdatetime = cTransvi.DecodeTime(idatatime);
                }
                strmtempvalue = (iidot / 100).ToString() + "." + (iidot % 100).ToString("D2");
                // fnextdate is set after this record's time was chosen, so the record carrying bit
                // 0x40 is still corrected and only the records after it are affected.
                if ((imarking & 0x40) == 0x40)
                {
                    fnextdate = true;
                }
                // Only the first record in the joined buffer is handed to BELLATRA; the rest go only
                // into the returned list.
                if (ihistcnt == 0)
                {
                    strHrjoMsrsDateTime = strmdatetime;
                    strHrjoMsrsTempValue = strmtempvalue;
                }

                // Advances by one record; the break ends the walk once no complete record follows
                // the current one.
                historystruct = GetHistory_Thermometer(strsrc, true);
                if (!historystruct.success)
                {
                    break;
                }
                strsrc = historystruct.src;
                ihistcnt++;
            }

            return liststr;
        }



        /// <summary>
        /// 操作結果をAHIS本体へ引き渡す関数(機器タイプにより引数渡しを分ける)
        /// </summary>
        /// <param name="intPmHRDevType">機器タイプ</param>
        private void evtCompletedHRjoint_GetDataToBELLATRA(int intPmHRDevType)
        {
            // All parameters start empty so the fields of other device types go out as empty
            // values; cancel is fixed to false for this command.
            string strmHrCmdAccHostUrl = "";
            string strmHrCmdCancel = "false";
            string strmHrPrmCallPage = "";
            string strmHrPrmLgCompId = "";
            string strmHrPrmLgUserId = "";
            string strmHrPrmHRDevType = "";
            string strmHrPrmDateTime = "";
            string strmHrPrmHRTemp = "";
            string strmHrPrmHRSpo2 = "";
            string strmHrPrmHRBeat = "";
            string strmHrPrmHRPI = "";
            string strmHrPrmHRBPHigh = "";
            string strmHrPrmHRBPLow = "";
            string strmHrPrmHRIBG = "";

            DateTime DTout;
            // Records whose date could not be trusted leave strHrjoMsrsDateTime empty. Parsing
            // then fails and nothing is sent to BELLATRA, although the read itself is reported as
            // completed.
            if (!DateTime.TryParse(strHrjoMsrsDateTime, out DTout))
            {
                // 日時の取得に失敗した場合は抜ける（起こりえないがエラー時の対処）
                return;
            }

            // 機器の種別判定
            strmHrPrmHRDevType = intPmHRDevType.ToString();
            // BELLATRA receives the time as 14 digits, yyyyMMddHHmmss, independent of how DecodeTime
            // formatted it.
            strmHrPrmDateTime = DateTime.Parse(strHrjoMsrsDateTime).ToString("yyyyMMddHHmmss");
            // Only the fields of the given device type are copied; the pulse oximeter and the
            // blood pressure monitor both fill hrbeat from the same strHrjoMsrsBeatValue field.
            switch (intPmHRDevType)
            {
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtTHERMOMETER: // 体温計
                    strmHrPrmHRTemp = strHrjoMsrsTempValue;
                    break;

                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtPULSE_OXIMETER: // パルスオキシメーター
                    strmHrPrmHRSpo2 = strHrjoMsrsSpo2Value;
                    strmHrPrmHRBeat = strHrjoMsrsBeatValue;
                    strmHrPrmHRPI = strHrjoMsrsPIValue;
                    break;

                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtBLOOD_PRESSURE_MONITOR: // 血圧計
                    strmHrPrmHRBPHigh = strHrjoMsrsBpHighValue;
                    strmHrPrmHRBPLow = strHrjoMsrsBpLowValue;
                    strmHrPrmHRBeat = strHrjoMsrsBeatValue;
                    break;

                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtSELF_BLOOD_GLUCOSE_METER: // 血糖計
                    strmHrPrmHRIBG = strHrjoMsrsIbgValue;
                    break;

                default:
                    break;
            }

            // 読出し画面用のJSON（URLパラメータと同じ名前と値）
            clsHrjoReadingVitalData.VitalDataJson = "{\"hrdevtype\":\"" + strmHrPrmHRDevType + "\",\"hrdatetime\":\"" + strmHrPrmDateTime
                + "\",\"hrtemp\":\"" + strmHrPrmHRTemp + "\",\"hrspo2\":\"" + strmHrPrmHRSpo2 + "\",\"hrbeat\":\"" + strmHrPrmHRBeat
                + "\",\"hrpi\":\"" + strmHrPrmHRPI + "\",\"hrbph\":\"" + strmHrPrmHRBPHigh + "\",\"hrbpl\":\"" + strmHrPrmHRBPLow
                + "\",\"hribg\":\"" + strmHrPrmHRIBG + "\"}";
            // bVitalDataExist is set only here, after the date check passed, so a reading screen
            // sees data only for a measurement that could also be sent.
            clsHrjoReadingVitalData.bVitalDataExist = true;

            // コマンドを生成するために必要な情報を取得
            strmHrCmdAccHostUrl = AppCommon.bellatraUdpCmdSvrHostUr;    // AHISから取得
            // The target URL, calling page and login ids are read from AppCommon at send time, so
            // changes there apply to the next measurement.
            strmHrPrmCallPage = AppCommon.bellatraUdpCmdCallPageName;   // AHISから取得
            strmHrPrmLgCompId = AppCommon.bellatraUdpCmdLgCompId;   // AHISから取得
            strmHrPrmLgUserId = AppCommon.bellatraUdpCmdLgUserId;  // AHISから取得

            // The send and the form activation share one try; a SystemException from either is
            // swallowed, and the status set to drsCOMPLETED before this call stays unchanged.
            try
            {
                // 呼出しコマンド生成
                string strcmdpram = "?cmd=gethrjoint"; // 固定：共通
                // For a thermometer the string reads
                // ?cmd=gethrjoint&cancel=false&callpage=…&hrdevtype=<type>&hrdatetime=<14
                // digits>&hrtemp=37.06&hrspo2=&… with every unused field empty; the names match
                // the JSON keys above.
                strcmdpram = strcmdpram
                                + "&cancel=" + strmHrCmdCancel
                                + "&callpage=" + strmHrPrmCallPage
                                + "&lgcompid=" + strmHrPrmLgCompId
                                + "&lguserid=" + strmHrPrmLgUserId
                                + "&hrdevtype=" + strmHrPrmHRDevType
                                + "&hrdatetime=" + strmHrPrmDateTime
                                + "&hrtemp=" + strmHrPrmHRTemp
                                + "&hrspo2=" + strmHrPrmHRSpo2
                                + "&hrbeat=" + strmHrPrmHRBeat
                                + "&hrpi=" + strmHrPrmHRPI
                                + "&hrbph=" + strmHrPrmHRBPHigh
                                + "&hrbpl=" + strmHrPrmHRBPLow
                                + "&hribg=" + strmHrPrmHRIBG
                             ;

                // ここで、AHIS本体へ呼出しコマンドを送信する
                clsBellatraUrlScheme.SendCmd_UrlPram(strmHrCmdAccHostUrl, strcmdpram);
                // 処理完了していたら本体へフォーカス戻す
                fmReaderForm.Activate();
            }
            catch (System.SystemException)
            {
                ;
            }
        }

        /// <summary>
        /// カードかざし完了音を鳴らす処理
        /// </summary>
        private void PlaySound_CompletedBeep()
        {
            // The file name is appended directly to bellatraAppPath, so that path has to end with
            // a directory separator for the file to be found; a missing file ends the method
            // silently.
            string strFilePath = AppCommon.bellatraAppPath + "soundbeep01.wav";

            try
            {
                // 音声ファイルが見つからない場合はそのまま抜ける
                if (!File.Exists(strFilePath))
                {
                    return;
                }

                //インスタンスを生成する  
                player = new System.Media.SoundPlayer(strFilePath);

                //波形データを非同期再生する 
                player.Play();

            }
            catch
            {
                ;
            }

        }

        // 機器タイプ毎の処理
        // 機器：体温計
        /// <summary>
        /// 体温計から体温のデータを取得
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getDataMostRecentHistory_Themometer()
        {
            List<string> liststrdate = new List<string>();
            // The clock and history reads are separate exchanges; a failure in either sets the
            // error text and returns false, which makes ReadingHRjoint release with failure and
            // disconnect.
            if (!await SubExtended("**E0*0058101000075", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrdate))
            {
                strHrjoErrMsgText = "(日時読込)コマンドの処理エラーが発生しました";
                return false;
            }
            // The PC time is taken right after the clock response, so both clocks are sampled at
            // nearly the same moment; taking it after the history read would add that command's
            // duration to every corrected time.
            DateTime dtpc = DateTime.Now;
            string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrdate[0]);
            string strtarnsvidata = cTransvi.GetDVData(strblockread);
            DateTimeStruct datetimestructdev = GetDateTime(strtarnsvidata);
            if (!datetimestructdev.success)
            {
                strHrjoErrMsgText = "(PC時刻の取得)コマンドの処理エラーが発生しました";
                return false;
            }
            // The device sends a two-digit year, so "20" is prefixed; DateTime.Parse reads the
            // assembled yyyy/MM/dd HH:mm:ss text with the current culture.
            DateTime dtdev = DateTime.Parse("20" + datetimestructdev.year + "/" + datetimestructdev.month + "/" + datetimestructdev.day + " " + datetimestructdev.hour + ":" + datetimestructdev.min + ":" + datetimestructdev.sec);

            List<string> liststrrcv = new List<string>();
            // History read; the response blocks are decoded by CalcHistory_Thermometer, which also
            // fills the date and temperature fields used by the send step.
            if (!await SubExtended("**E0*00D8101000870FFFFFFFFFFFFFFFF", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(履歴読込)コマンドの処理エラーが発生しました";
                return false;
            }

            // Both clocks are passed through EncodeTime so the decoder can subtract them as hex
            // integers in the same units as the record times.
            List<string> liststr = CalcHistory_Thermometer(liststrrcv, cTransvi.EncodeTime(dtdev), cTransvi.EncodeTime(dtpc));

            // 読取処理中にステータスを残している状態なのでクリアーする
            fmReaderForm.Lbl_StatusMsg.Text = "";
            return true;
        }

        // 機器：パルスオキシ
        /// <summary>
        /// パルスオキシメーターから計測データなどを取得する
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getDataMostRecentHistory_PulseOximeter()
        {
            List<string> liststrdate = new List<string>();
            // Same clock-then-history order and PC-time sampling as the thermometer, with a longer
            // history command and the 11-byte record decoder.
            if (!await SubExtended("**E0*0058101000075", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrdate))
            {
                strHrjoErrMsgText = "(日時読込)コマンドの処理エラーが発生しました";
                return false;
            }
            DateTime dtpc = DateTime.Now;
            string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrdate[0]);
            string strtarnsvidata = cTransvi.GetDVData(strblockread);
            DateTimeStruct datetimestructdev = GetDateTime(strtarnsvidata);
            if (!datetimestructdev.success)
            {
                strHrjoErrMsgText = "(PC時刻の取得)コマンドの処理エラーが発生しました";
                return false;
            }
            DateTime dtdev = DateTime.Parse("20" + datetimestructdev.year + "/" + datetimestructdev.month + "/" + datetimestructdev.day + " " + datetimestructdev.hour + ":" + datetimestructdev.min + ":" + datetimestructdev.sec);

            List<string> liststrrcv = new List<string>();
            if (!await SubExtended("**E0*00E8101000970FFFFFFFFFFFFFFFFFF", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(履歴読込)コマンドの処理エラーが発生しました";
                return false;
            }

            // The decoder writes the first record's date, SpO2, pulse and PI values into the
            // fields the send step reads.
            List<string> liststr = CalcHistory_PulseOximeter(liststrrcv, cTransvi.EncodeTime(dtdev), cTransvi.EncodeTime(dtpc));
            return true;
        }

        struct HistoryStruct_PulseOximeter
        {
            public bool success;                   // 取込結果
            public string src;          // FeliCaのブロック = 1計測で11バイト
            public string datano;       // データ識別番号
            public string spo2;         // スポットSpO2値
            public string beat;         // スポット脈拍値
            public string pi;           // スポットPI値
            public string datetime;     //計測日時
            public string marking;      //有効性情報
        };

        private HistoryStruct_PulseOximeter GetHistory_PulseOximeter(string strsrc, bool fnext)
        {
            HistoryStruct_PulseOximeter historystruct = new HistoryStruct_PulseOximeter();
            historystruct.datano = "";
            historystruct.spo2 = "";
            historystruct.beat = "";
            historystruct.pi = "";

            // Records are 22 hex characters (11 bytes): datano 0-3, spo2 4-7, beat 8-9, pi 10-11,
            // datetime 12-19, marking 20-21; fnext follows the same two-record rule as the
            // thermometer.
            int lenhist = 22;
            if (strsrc.Length < lenhist)
            {
                historystruct.success = false;
                return historystruct;
            }

            if (fnext)
            {
                if (strsrc.Length < lenhist * 2)
                {
                    historystruct.success = false;
                    return historystruct;
                }
                historystruct.success = true;
                historystruct.src = strsrc.Substring(lenhist);
                return historystruct;
            }

            historystruct.success = true;
            historystruct.datano = strsrc.Substring(0, 4);
            historystruct.spo2 = strsrc.Substring(4, 4);
            historystruct.beat = strsrc.Substring(8, 2);
            historystruct.pi = strsrc.Substring(10, 2);
            historystruct.datetime = strsrc.Substring(12, 8);
            historystruct.marking = strsrc.Substring(20, 2);
            return historystruct;
        }

        private List<string> CalcHistory_PulseOximeter(List<string> liststrhist, string strdevdate, string strpcdate)
        {
            List<string> liststr = new List<string>();
            if (strdevdate.Length <= 0 || strpcdate.Length <= 0)
            {
                return liststr;
            }

            string strsrc = "";
            for (int i = 0; i < liststrhist.Count(); i++)
            {
                string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrhist[i]);
                // Unlike the thermometer decoder, this one takes GetDVData from each block before
                // concatenating.
                string strtarnsvidata = cTransvi.GetDVData(strblockread);
                strsrc += strtarnsvidata;
            }

            bool fbefordate = false;
            int ihistcnt = 0;
            while (true)
            {
                HistoryStruct_PulseOximeter historystruct = GetHistory_PulseOximeter(strsrc, false);
                if (!historystruct.success)
                {
                    break;
                }

                // Worked values: spo2 0x0062 = 98, beat 0x48 = 72, and pi 0x1F = 31, shown as 3.1
                // because PI is kept in tenths.
                int iidotSpO2 = int.Parse(historystruct.spo2, System.Globalization.NumberStyles.HexNumber);
                int iidotBeat = int.Parse(historystruct.beat, System.Globalization.NumberStyles.HexNumber);
                int iidotPI = int.Parse(historystruct.pi, System.Globalization.NumberStyles.HexNumber);
                var strPIdot = (iidotPI / 10).ToString() + "." + (iidotPI % 10).ToString();
                int idatatime = int.Parse(historystruct.datetime, System.Globalization.NumberStyles.HexNumber);
                int imarking = int.Parse(historystruct.marking, System.Globalization.NumberStyles.HexNumber);

                var strmdatetime = "";    // AHIS側へ渡す計測日時
                var strmSpo2Value = "";    // AHIS側へ渡すSpO2値
                var strmBeatValue = "";    // AHIS側へ渡す脈拍値
                var strmPIValue = "";    // AHIS側へ渡すPI値
                // Here bit 0x10 of the marking byte selects the corrected PC-based time, and only
                // fbefordate (an earlier record without that bit) makes it untrusted; this device
                // has no next-date flag.
                if ((imarking & 0x10) == 0x10)
                {
                    if (fbefordate)
                    {
                        liststr.Add("不正日時 SpO2：" + this.SpO2ConvertToString(iidotSpO2) + "%/脈拍：" + this.BeatConvertToString(iidotBeat) + "/PI値：" + strPIdot);
                        strmdatetime = "";
                    }
                    else
                    {
                        int devdate = int.Parse(strdevdate, System.Globalization.NumberStyles.HexNumber);
                        int pcdate = int.Parse(strpcdate, System.Globalization.NumberStyles.HexNumber);
                        liststr.Add(cTransvi.DecodeTime(pcdate - (devdate - idatatime)) + "(補正後) SpO2：" + this.SpO2ConvertToString(iidotSpO2) + "%/脈拍：" + this.BeatConvertToString(iidotBeat) + "/PI値：" + strPIdot);
                        strmdatetime = cTransvi.DecodeTime(pcdate - (devdate - idatatime));
                    }
                }
                else
                {
                    fbefordate = true;
                    liststr.Add(cTransvi.DecodeTime(idatatime) + " SpO2：" + this.SpO2ConvertToString(iidotSpO2) + "%/脈拍：" + this.BeatConvertToString(iidotBeat) + "/PI値：" + strPIdot);
                    strmdatetime = cTransvi.DecodeTime(idatatime);
                }
                // BELLATRA gets the raw numbers. The range words from SpO2ConvertToString and
                // BeatConvertToString appear only in the display list.
                strmSpo2Value = iidotSpO2.ToString();
                strmBeatValue = iidotBeat.ToString();
                strmPIValue = strPIdot;
                if (ihistcnt == 0)
                {
                    strHrjoMsrsDateTime = strmdatetime;
                    strHrjoMsrsSpo2Value = strmSpo2Value;
                    strHrjoMsrsBeatValue = strmBeatValue;
                    strHrjoMsrsPIValue = strmPIValue;
                }

                historystruct = GetHistory_PulseOximeter(strsrc, true);
                if (!historystruct.success)
                {
                    break;
                }
                strsrc = historystruct.src;
                ihistcnt++;
            }

            return liststr;
        }

        /// <summary>
        /// Values 70 to 100 inclusive are printed as the number; 69 prints 70未満 and 101 prints
        /// 100超.
        /// </summary>
        private string SpO2ConvertToString(int ispo2)
        {
            if (ispo2 < 70)
            {
                return "70未満";
            }
            else if (100 < ispo2)
            {
                return "100超";
            }
            else
            {
                return ispo2.ToString();
            }
        }

        /// <summary>
        /// Values 30 to 240 inclusive are printed as the number; this one-argument overload serves
        /// the pulse oximeter, while the blood pressure decoder uses the profile-aware overload.
        /// </summary>
        private string BeatConvertToString(int ibeat)
        {
            if (ibeat < 30)
            {
                return "30未満";
            }
            else if (240 < ibeat)
            {
                return "240超";
            }
            else
            {
                return ibeat.ToString();
            }
        }

        // 機器：血圧
        /// <summary>
        /// 血圧計などから操作を行いAHIS本体へ値を引き渡す
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getDataMostRecentHistory_BloodPressureMonitor(string strproftype)
        {
            string strblockread = "";
            string strtarnsvidata = "";
            // Defaults to 1000000 so that, when the valid-count command fails or returns fewer
            // than 4 characters, the count effectively never limits the corrected records.
            int ivalidcnt = 1000000;

            List<string> liststrvalid = new List<string>();
            // This first command is optional: its failure does not stop the read, unlike the clock
            // and history commands below.
            if (await SubExtended("**E0*005810100006F", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrvalid))
            {
                strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrvalid[0]);
                strtarnsvidata = cTransvi.GetDVData(strblockread);
                ValidCountStruct validcountstruct = GetValidCount(strtarnsvidata);
                if (validcountstruct.success)
                {
                    // The count is the first two bytes of the response data read as hex, so 0005
                    // gives 5.
                    ivalidcnt = int.Parse(validcountstruct.valid, System.Globalization.NumberStyles.HexNumber);
                }
            }

            List<string> liststrdate = new List<string>();
            if (!await SubExtended("**E0*0058101000075", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrdate))
            {
                strHrjoErrMsgText = "(日時読込)コマンドの処理エラーが発生しました";
                return false;
            }
            DateTime dtpc = DateTime.Now;
            strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrdate[0]);
            strtarnsvidata = cTransvi.GetDVData(strblockread);
            DateTimeStruct datetimestructdev = GetDateTime(strtarnsvidata);
            if (!datetimestructdev.success)
            {
                strHrjoErrMsgText = "(PC時刻の取得)コマンドの処理エラーが発生しました";
                return false;
            }
            DateTime dtdev = DateTime.Parse("20" + datetimestructdev.year + "/" + datetimestructdev.month + "/" + datetimestructdev.day + " " + datetimestructdev.hour + ":" + datetimestructdev.min + ":" + datetimestructdev.sec);

            List<string> liststrrcv = new List<string>();
            if (!await SubExtended("**E0*00F8101000A70FFFFFFFFFFFFFFFFFFFF", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(履歴読込)コマンドの処理エラーが発生しました";
                return false;
            }

            // The profile type is passed on so the decoder can format pulse values per model; the
            // valid count limits how many records get corrected times.
            List<string> liststr = CalcHistory_BloodPressureMonitor(liststrrcv, cTransvi.EncodeTime(dtdev), cTransvi.EncodeTime(dtpc), ivalidcnt, strproftype);

            return true;
        }

        struct ValidCountStruct
        {
            public bool success;                   // 取込結果
            public string valid;           // 計測データ件数FULL
        };

        private ValidCountStruct GetValidCount(string strsrc)
        {
            ValidCountStruct validcountstruct;
            validcountstruct.valid = "";

            // Needs 4 hex characters; shorter data returns success false, which keeps the default
            // count in the caller.
            int lenhist = 4;
            if (strsrc.Length < lenhist)
            {
                validcountstruct.success = false;
                return validcountstruct;
            }

            validcountstruct.success = true;
            validcountstruct.valid = strsrc.Substring(0, 4);
            return validcountstruct;
        }

        private List<string> CalcHistory_BloodPressureMonitor(List<string> liststrhist, string strdevdate, string strpcdate, int ivalidcnt, string strproftype)
        {
            // A local copy is decremented, so the count passed in is consumed only within this
            // decode.
            int iValidCount = ivalidcnt;
            List<string> liststr = new List<string>();
            if (strdevdate.Length <= 0 || strpcdate.Length <= 0)
            {
                return liststr;
            }

            string strsrc = "";
            for (int i = 0; i < liststrhist.Count(); i++)
            {
                string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrhist[i]);
                string strtarnsvidata = cTransvi.GetDVData(strblockread);
                strsrc += strtarnsvidata;
            }

            bool fnextdate = false;
            bool fbefordate = false;
            int ihistcnt = 0;
            while (true)
            {
                HistoryStruct_BloodPressureMonitor historystruct = GetHistory_BloodPressureMonitor(strsrc, false);
                if (!historystruct.success)
                {
                    break;
                }

                int iidotHighbp = int.Parse(historystruct.highbp, System.Globalization.NumberStyles.HexNumber);
                int iidotLowbp = int.Parse(historystruct.lowbp, System.Globalization.NumberStyles.HexNumber);
                int iidotBeat = int.Parse(historystruct.beat, System.Globalization.NumberStyles.HexNumber);

                int idatatime = int.Parse(historystruct.datetime, System.Globalization.NumberStyles.HexNumber);
                int imarking = int.Parse(historystruct.status, System.Globalization.NumberStyles.HexNumber);

                var strmdatetime = "";    // AHIS側へ渡す計測日時
                var strmHighbpValue = "";   // AHIS側へ渡す最高血圧値
                var strmLowbpValue = "";   // AHIS側へ渡す最低血圧値
                var strmBeatValue = "";   // AHIS側へ渡す脈拍値
                // Bit 0x02 of the status byte selects the corrected time. It is trusted only while
                // no earlier record lacked the bit, no earlier record had bit 0x01, and
                // iValidCount has not run out; each corrected record uses one count. With a count
                // of 2, a third bit-0x02 record is shown as 不正日時 even with both flags clear.
                if ((imarking & 0x02) == 0x02)
                {
                    if (fbefordate || fnextdate)
                    {
                        liststr.Add("不正日時 最低血圧：" + iidotLowbp.ToString() + "mmHg/最高血圧：" + iidotHighbp.ToString() + "mmHg/脈拍：" + this.BeatConvertToString(iidotBeat, strproftype));
                        strmdatetime = "";
                    }
                    else if (iValidCount > 0)
                    {
                        iValidCount--;
                        int devdate = int.Parse(strdevdate, System.Globalization.NumberStyles.HexNumber);
                        int pcdate = int.Parse(strpcdate, System.Globalization.NumberStyles.HexNumber);
                        liststr.Add(cTransvi.DecodeTime(pcdate - (devdate - idatatime)) + "(補正後) 最低血圧：" + iidotLowbp.ToString() + "mmHg/最高血圧：" + iidotHighbp.ToString() + "mmHg/脈拍：" + this.BeatConvertToString(iidotBeat, strproftype));
                        strmdatetime = cTransvi.DecodeTime(pcdate - (devdate - idatatime));
                    }
                    else
                    {
                        liststr.Add("不正日時 最低血圧：" + iidotLowbp.ToString() + "mmHg/最高血圧：" + iidotHighbp.ToString() + "mmHg/脈拍：" + this.BeatConvertToString(iidotBeat, strproftype));
                        strmdatetime = "";
                    }
                }
                else
                {
                    fbefordate = true;
                    liststr.Add(cTransvi.DecodeTime(idatatime) + " 最低血圧：" + iidotLowbp.ToString() + "mmHg/最高血圧：" + iidotHighbp.ToString() + "mmHg/脈拍：" + this.BeatConvertToString(iidotBeat, strproftype));
                    strmdatetime = cTransvi.DecodeTime(idatatime);
                }
                // The measurement fields receive the raw numbers; the range words from
                // BeatConvertToString appear only in the display list. Example: highbp 0x0078 =
                // 120 and lowbp 0x50 = 80.
                strmHighbpValue = iidotHighbp.ToString();
                strmLowbpValue = iidotLowbp.ToString();
                strmBeatValue = iidotBeat.ToString();
                if (ihistcnt == 0)
                {
                    strHrjoMsrsDateTime = strmdatetime;
                    strHrjoMsrsBpHighValue = strmHighbpValue;
                    strHrjoMsrsBpLowValue = strmLowbpValue;
                    strHrjoMsrsBeatValue = strmBeatValue;
                }
                // Bit 0x01 affects only the following records, because it is checked after this
                // record's date was chosen.
                if ((imarking & 0x01) == 0x01)
                {
                    fnextdate = true;
                }

                historystruct = GetHistory_BloodPressureMonitor(strsrc, true);
                if (!historystruct.success)
                {
                    break;
                }
                strsrc = historystruct.src;
                ihistcnt++;
            }

            return liststr;
        }

        struct HistoryStruct_BloodPressureMonitor
        {
            public bool success;                   // 取込結果
            public string src;          // FeliCaのブロック = 1計測で11バイト
            public string datano;       // データ識別番号
            public string highbp;         // 最高血圧値
            public string lowbp;        // 最低血圧値
            public string beat;         // 脈拍数値
            public string datetime;     //計測日時
            public string status;      //ステータス
        };

        private HistoryStruct_BloodPressureMonitor GetHistory_BloodPressureMonitor(string strsrc, bool fnext)
        {
            HistoryStruct_BloodPressureMonitor historystruct = new HistoryStruct_BloodPressureMonitor();
            historystruct.datano = "";
            historystruct.highbp = "";
            historystruct.lowbp = "";
            historystruct.beat = "";

            // Same 11-byte record length as the pulse oximeter but a different layout: datano 0-3,
            // highbp 4-7, lowbp 8-9, beat 10-11, datetime 12-19, status 20-21.
            int lenhist = 22;
            if (strsrc.Length < lenhist)
            {
                historystruct.success = false;
                return historystruct;
            }

            if (fnext)
            {
                if (strsrc.Length < lenhist * 2)
                {
                    historystruct.success = false;
                    return historystruct;
                }
                historystruct.success = true;
                historystruct.src = strsrc.Substring(lenhist);
                return historystruct;
            }

            historystruct.success = true;
            historystruct.datano = strsrc.Substring(0, 4);
            historystruct.highbp = strsrc.Substring(4, 4);
            historystruct.lowbp = strsrc.Substring(8, 2);
            historystruct.beat = strsrc.Substring(10, 2);
            historystruct.datetime = strsrc.Substring(12, 8);
            historystruct.status = strsrc.Substring(20,2);
            return historystruct;
        }

        private string BeatConvertToString(int ibeat, string strproftype)
        {
            // Matching uses Contains, so any profile string containing the H55D or H56D constant
            // qualifies. For H55D, values below 30 and above 199 get range words (199 prints as
            // 199, 200 as 200以上); for H56D only 0 prints as 範囲外; other models print the number
            // unchanged.
            if (strproftype.Contains(PROFILE_TYPE_H55D)) //コンテナ型H55D
            {
                if (ibeat < 30) // 脈拍(30未満)
                {
                    return "30未満";
                }
                else if (ibeat > 199) // 脈拍(200以上)
                {
                    return "200以上";
                }
            }
            else if (strproftype.Contains(PROFILE_TYPE_H56D)) //コンテナ型H56D
            {
                if (ibeat == 0) // 脈拍(範囲外)
                {
                    return "範囲外";
                }
            }
            return ibeat.ToString();
        }


        // 機器：血糖値
        /// <summary>
        /// 自己血糖計から計測データを取得する
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getDataMostRecentHistory_SelfGlucoseMeter()
        {
            List<string> liststrrcv = new List<string>();
            // No clock read is needed: glucose records carry their own times, which the decoder
            // uses without correcting them against the PC clock.
            if (!await SubExtended("**E0*00D8101000870FFFFFFFFFFFFFFFF", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(履歴読込)コマンドの処理エラーが発生しました";
                return false;
            }
            List<string> liststr = CalcHistory_SelfGlucoseMeter(liststrrcv);
            return true;
        }

        /// <summary>
        /// Decodes the glucose meter's variable-length history stream into display lines. It stores
        /// the first measurement's time and value in the fields passed to BELLATRA.
        /// </summary>
        private List<string> CalcHistory_SelfGlucoseMeter(List<string> liststrhist)
        {
            // The first response's data starts with a 4-character header that is cut off; if that
            // first data is shorter than 14 characters the loop stops, so no later block is read
            // and nothing is decoded. Responses with empty data are skipped.
            string strsrc = "";
            for (int i = 0; i < liststrhist.Count(); i++)
            {
                string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrhist[i]);
                string strtarnsvidata = cTransvi.GetDVData(strblockread);
                if (strtarnsvidata.Length > 0)
                {
                    if (i == 0)
                    {
                        if (strtarnsvidata.Length < 14)
                        {
                            break;
                        }
                        strtarnsvidata = strtarnsvidata.Substring(4);
                    }
                    strsrc += strtarnsvidata;
                }
            }

            int ihistcnt = 0;
            List<string> liststr = new List<string>();
            int iDateTime = 0;
            while (strsrc.Length >= 2)
            {
                // The header byte's leading bits give the record size: ilen is the position of the
                // highest set bit, so 1xxxxxxx gives 1, 01xxxxxx gives 2, 001xxxxx gives 3 and
                // 0001xxxx gives 4.
                int inumbyte = int.Parse(strsrc.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                int ilen = 0;
                // A byte below 0x10 yields ilen 5 to 8 (0x00 runs all eight masks and ends at 8),
                // and those sizes fall to the default case.
                for (int iMask = 0x80; iMask != 0; )
                {
                    ilen++;//bit7から見ていき0が現れた時点の0の数が、バイト数+1になる
                    if ((inumbyte & iMask) != 0)//0が立ち始めた時点の判定をするのを防ぐ
                    {
                        break;
                    }
                    iMask >>= 1;
                }

                string strsrcd;
                long lngcddata;
                int idot;
                var strmdatetime = "";   // AHIS側へ渡す計測日時
                var strmValueBG = "";   // AHIS側へ渡すBG値
                switch (ilen)//バイト数で場合分け.起点はデータが入った時刻(今は戻した時間の起点を0にしている)
                {
                    // Absolute record, 10 hex characters (40 bits): the value is in bits 29-38 and
                    // the time in bits 3-28. It resets iDateTime, from which the relative records
                    // below count back.
                    case 1:
                        {
                            // A record cut short by the end of the data discards every line
                            // decoded so far, while measurement fields already written for the
                            // first record keep their values.
                            if (strsrc.Length < (8 + 2))
                            {
                                liststr.Clear();
                                return liststr;
                            }

                            strsrcd = strsrc.Substring(0, (8 + 2));
                            lngcddata = long.Parse(strsrcd, System.Globalization.NumberStyles.HexNumber);
                            idot = (int)((lngcddata >> 29) & 0x000003FF);
                            iDateTime = (int)((lngcddata >> 3) & 0x03FFFFFF);
                            liststr.Add(cTransvi.DecodeTimeWOSec(iDateTime) + " 血糖値：" + this.BGConvertToString(idot));
                            strsrc = strsrc.Substring(8 + 2);
                            strmdatetime = cTransvi.DecodeTimeWOSec(iDateTime);
                            strmValueBG = idot.ToString();
                        }
                        break;
                    // Relative record, 6 hex characters (24 bits): value in bits 12-21 and a 9-bit
                    // step in bits 3-11 subtracted from the previous time. Example 4A0C18: header
                    // 0x4A has its first set bit at 0x40, value (0x4A0C18 >> 12) & 0x3FF = 160,
                    // step (0x4A0C18 >> 3) & 0x1FF = 387.
                    case 2:
                        {
                            if (strsrc.Length < (4 + 2))
                            {
                                liststr.Clear();
                                return liststr;
                            }

                            strsrcd = strsrc.Substring(0, (4 + 2));
                            lngcddata = long.Parse(strsrcd, System.Globalization.NumberStyles.HexNumber);
                            idot = (int)((lngcddata >> 12) & 0x000003FF);
                            iDateTime -= (int)((lngcddata >> 3) & 0x000001FF);
                            liststr.Add(cTransvi.DecodeTimeWOSec(iDateTime) + " 血糖値：" + this.BGConvertToString(idot));
                            strsrc = strsrc.Substring(4 + 2);
                            strmdatetime = cTransvi.DecodeTimeWOSec(iDateTime);
                            strmValueBG = idot.ToString();
                        }
                        break;
                    // Relative record with a 16-bit step: 8 hex characters (32 bits), value in
                    // bits 19-28 and the step in bits 3-18, subtracted from the previous time as
                    // in the 3-byte case.
                    case 3:
                        {
                            if (strsrc.Length < (6 + 2))
                            {
                                liststr.Clear();
                                return liststr;
                            }

                            strsrcd = strsrc.Substring(0, (6 + 2));
                            lngcddata = long.Parse(strsrcd, System.Globalization.NumberStyles.HexNumber);
                            idot = (int)((lngcddata >> 19) & 0x000003FF);
                            iDateTime -= (int)((lngcddata >> 3) & 0x0000FFFF);
                            liststr.Add(cTransvi.DecodeTimeWOSec(iDateTime) + " 血糖値：" + this.BGConvertToString(idot));
                            strsrc = strsrc.Substring(6 + 2);
                            strmdatetime = cTransvi.DecodeTimeWOSec(iDateTime);
                            strmValueBG = idot.ToString();
                        }
                        break;
                    // One-byte record with no measurement: it is skipped, leaves strmdatetime
                    // empty and so does not advance ihistcnt.
                    case 4:
                        {
                            if (strsrc.Length < 2)
                            {
                                liststr.Clear();
                                return liststr;
                            }
                            strsrc = strsrc.Substring(2);
                        }
                        break;
                    // Any other header (first set bit below 0x10, or none) is treated as corrupt and
                    // the whole result is dropped.
                    default:
                        {
                            liststr.Clear();
                            return liststr;
                        }
                }
                // Only the record decoded while ihistcnt is still 0 is passed to BELLATRA. Marker
                // records leave ihistcnt at 0, so the first real measurement after them overwrites
                // the fields.
                if (ihistcnt == 0)
                {
                    strHrjoMsrsDateTime = strmdatetime;
                    strHrjoMsrsIbgValue = strmValueBG;
                }
                if (strmdatetime.Length > 0)
                {
                    ihistcnt++;
                }

            }

            return liststr;
        }

        /// <summary>
        /// Glucose outside 20 to 600 is shown as a range word in the display list; BELLATRA still
        /// receives the raw number.
        /// </summary>
        private string BGConvertToString(int ibg)
        {
            if (ibg < 20)
            {
                return "20未満";
            }
            else if (600 < ibg)
            {
                return "600超";
            }
            else
            {
                return ibg.ToString();
            }
        }

        /// <summary>
        /// Reads only the device's clock for the timer form. It runs the same connect, register and
        /// release sequence as ReadingHRjoint, but sends nothing to BELLATRA.
        /// </summary>
        public async void GetTimerHRjoint(String strPmReaderName)
        {
            strHrjoErrMsgText = "";
            // Unlike ReadingHRjoint, this method does not reset the measurement fields or
            // clsHrjoReadingVitalData, and it clears vellaLiaReadedHrDataFlag without setting it
            // again.
            intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsSTART;

            // ジョイント側の読取処理中にフラグを付与
            AppCommon.vellaLiaReadingStatusFlag = true;
            AppCommon.vellaLiaReadedHrDataFlag = false;

            if (!SubConnect(strPmReaderName))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "接続処理中にエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCNNT_ERROR;
                return;
            }
            cTransvi.IncrementHandleNo();

            //IDm 取得
            string strpollrcv;
            if (!SubPolling(FELICA_RETRY_COUNT, out strpollrcv))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "ポーリング処理に失敗しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsNOT_DEVICE;
                SubDisconnect();
                return;
            }

            cFelica.IDm = strpollrcv;
            if (cFelica.IDm.Length <= 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[IDmの設定]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            string strregistrcv = SubRegist(FELICA_RETRY_COUNT, out strpollrcv);
            if (strregistrcv.Length <= 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[機器登録]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            int intHrDevType;
            intHrDevType = getTargetProfileToHrJointDeviceType(strregistrcv);
            if (intHrDevType == 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "対象外のプロファイル種別です";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsTARGET_PROFILE_ERROR;
                SubRelease(false, FELICA_RETRY_COUNT, out strpollrcv);
                SubDisconnect();
                return;
            }

            // 読み取った機器ごとの結果を代入
            intHrjoMsrsHrDeviceType = intHrDevType;

            // タイプAI/Fの4（情報要求）コマンド
            // 機器別の計測データのデータ部を取得
            bool rcvflag = false;
            // The device name is looked up before the clock command so it can be shown together
            // with the clock once the reader is disconnected.
            var strGetDevTypeName = this.getHrJointDeviceTypeToName(intHrDevType);
            switch (intHrDevType)
            {
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtTHERMOMETER:
                    // Each getDataDateTime_* method stores the device clock in
                    // datHrjoGetTimerDateTime; a false result carries its own error text to the
                    // failure branch below.
                    rcvflag = await getDataDateTime_Themometer(strregistrcv);
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtPULSE_OXIMETER:
                    rcvflag = await getDataDateTime_PulseOximeter(strregistrcv);
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtBLOOD_PRESSURE_MONITOR:
                    rcvflag = await getDataDateTime_BloodPressureMonitor(strregistrcv);
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtSELF_BLOOD_GLUCOSE_METER:
                    rcvflag = await getDataDateTime_SelfGlucoseMeter(strregistrcv);
                    break;
                default:
                    break;
            }

            if (!rcvflag)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubRelease(false, FELICA_RETRY_COUNT, out strpollrcv);
                SubDisconnect();
                return;
            }

            if (!SubRelease(true, FELICA_RETRY_COUNT, out strpollrcv))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[登録解放]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            if (!SubDisconnect())
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "切断処理中にエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                return;
            }

            // The timer form labels are written only after a clean release and disconnect; on any
            // failure path they keep their previous text.
            fmSetTimerForm.Lbl_DevTypeName.Text = strGetDevTypeName;
            fmSetTimerForm.Lbl_DevDateTime.Text = datHrjoGetTimerDateTime.ToString();

            intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCOMPLETED;

            // 読取が取得できあが読取中にステータスをクリアーして完了の合図
            PlaySound_CompletedBeep();
            AppCommon.vellaLiaReadingStatusFlag = false;
        }

        /// <summary>
        /// 血圧計から日時を取得する
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getDataDateTime_BloodPressureMonitor(string strproftype)
        {
            List<string> liststrrcv = new List<string>();
            // Reads the clock with the same command as the history readers and stores the device's
            // own time, uncorrected; data shorter than 12 characters ends with the error text set
            // below.
            if (!await SubExtended("**E0*0058101000075", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時読込)コマンドの処理エラーが発生しました";
                return false;
            }
            string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrrcv[0]);
            string strtarnsvidata = cTransvi.GetDVData(strblockread);
            DateTimeStruct datetimestructdev = GetDateTime(strtarnsvidata);
            if (!datetimestructdev.success)
            {
                strHrjoErrMsgText = "***** 日時 : なし";
                return false;
            }
            DateTime dtdev = DateTime.Parse("20" + datetimestructdev.year + "/" + datetimestructdev.month + "/" + datetimestructdev.day + " " + datetimestructdev.hour + ":" + datetimestructdev.min + ":" + datetimestructdev.sec);
            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dtdev;

            return true;
        }

        private async System.Threading.Tasks.Task<bool> setDataDateTime_BloodPressureMonitor(string strproftype)
        {
            List<string> liststrrcv = new List<string>();
            DateTime dtnow = DateTime.Now;
            // The PC time is sent as 12 digits: the year minus 2000, then month, day, hour, minute
            // and second, each padded to two digits with D2.
            string strnow = (dtnow.Year - 2000).ToString("D2") + dtnow.Month.ToString("D2") + dtnow.Day.ToString("D2") + dtnow.Hour.ToString("D2") + dtnow.Minute.ToString("D2") + dtnow.Second.ToString("D2");
            // On success the form shows dtnow, the time that was written, not a value read back
            // from the device.
            if (!await SubExtended("**E0*00B8201000674" + strnow, FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時書込)コマンドの処理エラーが発生しました";
                return false;
            }
            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dtnow;
            return true;
        }

        /// <summary>
        /// Returns an empty name for any value other than the four device types, including 0.
        /// </summary>
        public string getHrJointDeviceTypeToName(int intPmDevType)
        {
            string stDevName = "";
            switch (intPmDevType)
            {
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtTHERMOMETER: // 体温計
                    stDevName = "体温計";
                    break;

                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtPULSE_OXIMETER: // パルスオキシメーター
                    stDevName = "パルスオキシメーター";
                    break;

                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtBLOOD_PRESSURE_MONITOR: // 血圧計
                    stDevName = "血圧計";
                    break;

                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtSELF_BLOOD_GLUCOSE_METER: // 血糖計
                    stDevName = "血糖計";
                    break;

                default:
                    break;
            }
            return stDevName;
        }

        // ===================================================================================
        public async void SetTimerHRjoint(String strPmReaderName)
        {
            // Same session chain as GetTimerHRjoint, but the device step writes the PC clock into
            // the device and the completion message is added to the timer form.
            strHrjoErrMsgText = "";
            intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsSTART;

            // ジョイント側の読取処理中にフラグを付与
            AppCommon.vellaLiaReadingStatusFlag = true;
            AppCommon.vellaLiaReadedHrDataFlag = false;

            if (!SubConnect(strPmReaderName))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "接続処理中にエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCNNT_ERROR;
                return;
            }
            cTransvi.IncrementHandleNo();

            //IDm 取得
            string strpollrcv;
            if (!SubPolling(FELICA_RETRY_COUNT, out strpollrcv))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "ポーリング処理に失敗しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsNOT_DEVICE;
                SubDisconnect();
                return;
            }

            cFelica.IDm = strpollrcv;
            if (cFelica.IDm.Length <= 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[IDmの設定]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            string strregistrcv = SubRegist(FELICA_RETRY_COUNT, out strpollrcv);
            if (strregistrcv.Length <= 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[機器登録]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            int intHrDevType;
            intHrDevType = getTargetProfileToHrJointDeviceType(strregistrcv);
            if (intHrDevType == 0)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "対象外のプロファイル種別です";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsTARGET_PROFILE_ERROR;
                SubRelease(false, FELICA_RETRY_COUNT, out strpollrcv);
                SubDisconnect();
                return;
            }

            // 読み取った機器ごとの結果を代入
            intHrjoMsrsHrDeviceType = intHrDevType;

            // タイプAI/Fの4（情報要求）コマンド
            // 機器別の計測データのデータ部を取得
            bool rcvflag = false;
            var strGetDevTypeName = this.getHrJointDeviceTypeToName(intHrDevType);
            switch (intHrDevType)
            {
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtTHERMOMETER:
                    rcvflag = await setDataDateTime_Themometer(strregistrcv);
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtPULSE_OXIMETER:
                    rcvflag = await setDataDateTime_PulseOximeter(strregistrcv);
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtBLOOD_PRESSURE_MONITOR:
                    rcvflag = await setDataDateTime_BloodPressureMonitor(strregistrcv);
                    break;
                case (int)AppCommon.enVITAL_SIGN_HRJOINT_DEVICE_TYPE.vhdtSELF_BLOOD_GLUCOSE_METER:
                    rcvflag = await setDataDateTime_SelfGlucoseMeter(strregistrcv);
                    break;
                default:
                    break;
            }

            if (!rcvflag)
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubRelease(false, FELICA_RETRY_COUNT, out strpollrcv);
                SubDisconnect();
                return;
            }

            if (!SubRelease(true, FELICA_RETRY_COUNT, out strpollrcv))
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "[登録解放]処理でエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                SubDisconnect();
                return;
            }

            if (!SubDisconnect())
            {
                AppCommon.vellaLiaReadingStatusFlag = false;
                strHrjoErrMsgText = "切断処理中にエラーが発生しました";
                intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsERROR;
                return;
            }

            // The displayed time is the PC time captured just before the write command, so it can
            // differ slightly from the device's clock once the write completes.
            fmSetTimerForm.Lbl_DevTypeName.Text = strGetDevTypeName;
            fmSetTimerForm.Lbl_DevDateTime.Text = datHrjoGetTimerDateTime.ToString();

            fmSetTimerForm.Lbl_ProcStatusMsg.Text = "時刻の設定が完了しました";
            intHrjoReadingProcStatus = (int)enHRJOINT_DEVICE_READING_PROCESS_STATUS.drsCOMPLETED;

            // 読取が取得できあが読取中にステータスをクリアーして完了の合図
            PlaySound_CompletedBeep();
            AppCommon.vellaLiaReadingStatusFlag = false;
        }

        /// <summary>
        /// パルスオキシメーターから日時を取得する
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getDataDateTime_PulseOximeter(string strproftype)
        {
            List<string> liststrrcv = new List<string>();
            // Same clock command, 12-character check and parse as the blood pressure variant; the
            // result is the device's uncorrected time.
            if (!await SubExtended("**E0*0058101000075", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時読込)コマンドの処理エラーが発生しました";
                return false;
            }
            string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrrcv[0]);
            string strtarnsvidata = cTransvi.GetDVData(strblockread);
            DateTimeStruct datetimestructdev = GetDateTime(strtarnsvidata);
            if (!datetimestructdev.success)
            {
                strHrjoErrMsgText = "***** 日時 : なし";
                return false;
            }
            DateTime dtdev = DateTime.Parse("20" + datetimestructdev.year + "/" + datetimestructdev.month + "/" + datetimestructdev.day + " " + datetimestructdev.hour + ":" + datetimestructdev.min + ":" + datetimestructdev.sec);
            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dtdev;

            return true;
        }

        private async System.Threading.Tasks.Task<bool> setDataDateTime_PulseOximeter(string strproftype)
        {
            List<string> liststrrcv = new List<string>();
            DateTime dtnow = DateTime.Now;
            // Same write command and 12-digit time format as the blood pressure variant.
            string strnow = (dtnow.Year - 2000).ToString("D2") + dtnow.Month.ToString("D2") + dtnow.Day.ToString("D2") + dtnow.Hour.ToString("D2") + dtnow.Minute.ToString("D2") + dtnow.Second.ToString("D2");
            if (!await SubExtended("**E0*00B8201000674" + strnow, FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時書込)コマンドの処理エラーが発生しました";
                return false;
            }

            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dtnow;

            return true;
        }

        /// <summary>
        /// 体温計から日時を取得する
        /// </summary>
        private async System.Threading.Tasks.Task<bool> getDataDateTime_Themometer(string strproftype)
        {
            List<string> liststrrcv = new List<string>();
            // Same clock read and parse as the other non-glucose devices, used by GetTimerHRjoint
            // for thermometers.
            if (!await SubExtended("**E0*0058101000075", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時読込)コマンドの処理エラーが発生しました";
                return false;
            }
            string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrrcv[0]);
            string strtarnsvidata = cTransvi.GetDVData(strblockread);
            DateTimeStruct datetimestructdev = GetDateTime(strtarnsvidata);
            if (!datetimestructdev.success)
            {
                strHrjoErrMsgText = "***** 日時 : なし";
                return false;
            }
            DateTime dtdev = DateTime.Parse("20" + datetimestructdev.year + "/" + datetimestructdev.month + "/" + datetimestructdev.day + " " + datetimestructdev.hour + ":" + datetimestructdev.min + ":" + datetimestructdev.sec);
            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dtdev;

            return true;
        }

        private async System.Threading.Tasks.Task<bool> setDataDateTime_Themometer(string strproftype)
        {
            List<string> liststrrcv = new List<string>();
            DateTime dtnow = DateTime.Now;
            // Same 12-digit write format as the blood pressure and pulse oximeter variants.
            string strnow = (dtnow.Year - 2000).ToString("D2") + dtnow.Month.ToString("D2") + dtnow.Day.ToString("D2") + dtnow.Hour.ToString("D2") + dtnow.Minute.ToString("D2") + dtnow.Second.ToString("D2");
            if (!await SubExtended("**E0*00B8201000674" + strnow, FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時書込)コマンドの処理エラーが発生しました";
                return false;
            }
            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dtnow;

            return true;
        }

        private async System.Threading.Tasks.Task<bool> getDataDateTime_SelfGlucoseMeter(string strproftype)
        {
            List<string> liststrrcv = new List<string>();
            // The glucose meter's clock comes from its own read command and is a single hex number
            // decoded by DecodeTime, not the six two-digit fields the other devices return; the
            // decoded text is then parsed with DateTime.Parse.
            if (!await SubExtended("**E0*005810100009D", FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時読込)コマンドの処理エラーが発生しました";
                return false;
            }

            string strblockread = cFelica.GetBlockDataFromReadWOEncryptionResp(liststrrcv[0]);
            string strtarnsvidata = cTransvi.GetDVData(strblockread);
            if (strtarnsvidata.Length <= 0)
            {
                strHrjoErrMsgText = "***** 日時 : なし";
                return false;
            }

            // The whole data field is read as one hex integer, the same time encoding the glucose
            // history records use.
            int datetime = int.Parse(strtarnsvidata, System.Globalization.NumberStyles.HexNumber);
            string strcd = cTransvi.DecodeTime(datetime);
            DateTime dt = DateTime.Parse(strcd);
            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dt;

            return true;
        }

        private async System.Threading.Tasks.Task<bool> setDataDateTime_SelfGlucoseMeter(string strproftype)
        {
            DateTime dtnow = DateTime.Now;
            List<string> liststrrcv = new List<string>();
            // The written value is EncodeTime output appended to the command prefix, unlike the
            // 12-digit text sent to the other device types.
            if (!await SubExtended("**E0*009820100048D" + cTransvi.EncodeTime(System.DateTime.Now), FELICA_RETRY_COUNT, TRANSVI_RETRY_COUNT, liststrrcv))
            {
                strHrjoErrMsgText = "(日時書込)コマンドの処理エラーが発生しました";
                return false;
            }
            // AHIS側へ渡す現在時刻
            datHrjoGetTimerDateTime = dtnow;

            return true;
        }

    }
}
