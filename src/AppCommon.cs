/*
 * Holds process-wide static state for the app: the fixed install path and version strings, the
 * caller context (page id, server URL, company and user ids) used when building the vital-data
 * URL, and boolean flags for the reading and timer-setting screens. Small helpers read launcher
 * settings from App.config, escape JSON for use as a URL parameter, and report the reading
 * screen's close flag. Every member is static, so all callers share one copy of each value for the
 * life of the process.
 */
using System;
using System.Configuration;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.IO.Ports;
using System.Security.Cryptography;

namespace VellaLia
{
    public class AppCommon
    {
        /// <summary>
        /// The trailing backslash lets a file name be appended directly to form a full path.
        /// </summary>
        public static string bellatraAppPath = "c:\\appvendor\\vellalia\\";                 // 当アプリインスト先パス
        public static string bellatraSystemVerNo = "1.01.02";                                // 当アプリのバージョン
        public static string bellatraSystemVerUpdate = "2023/08/03";                         // 当アプリの最終更新日

        /// <summary>
        /// These four values start empty and are read by Cls_BellatraUrlSchema.execUrlScheme_vital;
        /// if they are still empty when it runs, the URL gets empty parameters and no host prefix.
        /// </summary>
        public static string bellatraUdpCmdCallPageName = "";                                // 当アプリに連携する指令元Web画面を識別するID
                                                                                         // （指令コマンド：1010 送信要求の場合）
        public static string bellatraUdpCmdSvrHostUr = "";                                   // 指令元AhisHubサーバのへのアクセスベースURL
                                                                                         // （指令コマンド：1010 送信要求の場合）
        public static string bellatraUdpCmdLgCompId = "";                                    // 指令元ログインユーザの医療機関コード
                                                                                         // （指令コマンド：1010 送信要求の場合）
        public static string bellatraUdpCmdLgUserId = "";                                    // 指令元ログインユーザのユーザID
                                                                                         // （指令コマンド：1010 送信要求の場合）

        public static bool vellaLiaReadingStatusFlag = false;                         // 当アプリの健康Mark値読出し処理ステータスを示すフラグ
        public static bool vellaLiaReadedHrDataFlag = false;                          // 当アプリの健康Mark値読出し完了状態を示すフラグ（状態終了）
        /// <summary>
        /// True once the reading screen has been told to close; its Load clears it, and its Shown
        /// closes it when still set.
        /// </summary>
        public static bool vellaLiaReaderFmCloseFlag = false;                         // 当アプリの健康Mark値読出し画面の複数起動防止のための
                                                                                         // 二重表示防止用のフラグ (false:画面非表示中,true:画面表示中)
        public static bool vellaLiaReaderFmOpenStatus = false;                        // 当アプリの健康Mark値読出し画面が閉じようとしているのか
                                                                                         // クローズ中でないのかを確認するためのステータスフラグ
        public static bool vellaLiaSetTimerFmCloseFlag = false;                       // 当アプリの健康Mark値読出し設定画面の複数起動防止のための
                                                                                         // 二重表示防止用のフラグ (false:画面非表示中,true:画面表示中)
        public static bool vellaLiaSetTimerFmOpenStatus = false;                      // 当アプリの健康Mark値読出し設定画面が閉じようとしているのか
                                                                                         // クローズ中でないのかを確認するためのステータスフラグ
        public static bool hrjrExeBackGroungRuningFlag = false;                       // 健康Mark値読出し画面の読取処理実行中フラグ

        // 健康Mark値読出し画面を閉じるよう指示されているか
        public static bool CheckFinishAppProccess(string strReaderName)
        {
            // The reader name argument is not used; the result depends only on
            // vellaLiaReaderFmCloseFlag, so every caller gets the same answer.
            return vellaLiaReaderFmCloseFlag;
        }

        // JSON文字列をURLのパラメータ値1つとして渡せる形に変換する
        public static string ReplaceCommandLineJsonString(string strJson)
        {
            // Percent-encodes every character outside the unreserved set, e.g. {"t":1} becomes
            // %7B%22t%22%3A1%7D, so the JSON cannot add an & or = that would split the query
            // string built in execUrlScheme_vital.
            return Uri.EscapeDataString(strJson);
        }

        // App.config：ランチャーのフォルダ名（空の場合はランチャーを起動しない）
        public static string GetHRJointConfigAdrsCopyFolderName()
        {
            // AppSettings returns null for a missing key; ?? turns that into "", so callers only
            // need to test for an empty string.
            return ConfigurationManager.AppSettings["HRJointConfigAdrsCopyFolderName"] ?? "";
        }

        // App.config：ランチャーの実行ファイル名（空の場合はランチャーを起動しない）
        public static string GetBellatraLauncherExeFileName()
        {
            // Same null-to-empty rule as the folder setting above.
            return ConfigurationManager.AppSettings["BellatraLauncherExeFileName"] ?? "";
        }

        /// <summary>
        /// Members start at 1 and none is defined for 0, so a default-initialised value of this
        /// type matches no named member.
        /// </summary>
        public enum enVITAL_SIGN_HRJOINT_DEVICE_TYPE
        {
            vhdtTHERMOMETER = 1,                            // 体温計
            /// <summary>
            /// Cls_HRJointCnnt reads all four types and sends the number as hrdevtype.
            /// </summary>
            vhdtPULSE_OXIMETER = 2,                         // パルスオキシメータ(Not Support)
            vhdtBLOOD_PRESSURE_MONITOR = 3,                 // 血圧計(Not Support)
            vhdtSELF_BLOOD_GLUCOSE_METER = 4,               // 血糖値測定器(Not Support)
        }
    }
}
