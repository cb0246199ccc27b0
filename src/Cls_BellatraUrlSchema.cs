/*
 * Sends data back to a server page by opening a URL in Google Chrome. execUrlScheme_vital builds a
 * query string from the caller context stored in AppCommon. SendCmd_UrlPram then locates
 * chrome.exe through Cls_GetAppInstPath, checks that the file exists, and starts it with the full
 * URL as its argument. Failures in finding Chrome are shown in message boxes, while failures in
 * starting the process are swallowed.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.IO.Ports;
using System.Security.Principal;
using System.Windows.Forms;
using static VellaLia.AppCommon;

namespace VellaLia
{
    class Cls_BellatraUrlSchema
    {
        private const string cnBELLATRA_URL_SCHEME_PAGE_NAME = "urlscheme.aspx";    // BellatraHubサーバ側のAction_URLScheme用のページ用の名称
        Cls_GetAppInstPath clsGetAppPath;

        public Cls_BellatraUrlSchema()
        {
            clsGetAppPath = new Cls_GetAppInstPath();
        }

        /// <summary>
        /// Returns false only when the Chrome path is empty or the file is missing; true means only
        /// that a launch was attempted, since RunShellCommand hides any start failure.
        /// </summary>
        public bool SendCmd_UrlPram(string strSvrHostUrl, string strUrlPram)
        {
            // Google Chromの起動パス取得
            string strChromeExePath = "";
            string strUrlSchemePath = "";

            strChromeExePath = clsGetAppPath.Get_GoogleChromeExeFilePath();
            if (strChromeExePath == "")
            {
                MessageBox.Show("GoogleChromeのインストールフォルダの取得に失敗しました。",
                    "エラーメッセージ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // chrome.exeの在席確認
            if (FileExists(strChromeExePath) == false)
            {
                MessageBox.Show("GoogleChromeのプログラムファイルが見つかりませんでした。",
                    "エラーメッセージ", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The parts are joined with no separator, so strSvrHostUrl must end with a slash and
            // strUrlPram must begin with "?".
            strUrlSchemePath = strSvrHostUrl + cnBELLATRA_URL_SCHEME_PAGE_NAME + strUrlPram;
            // Google Chromのexeを起動（URLを単一の引数として渡す）
            RunShellCommand(strChromeExePath, "\"" + strUrlSchemePath.Replace("\"", "%22") + "\"");
            return true;
        }

        // 読出し画面で確定したバイタルデータ（JSON）をAHIS本体へ送信する
        public bool execUrlScheme_vital(string strJson)
        {
            // strJson is appended as given, so it must already be escaped, e.g. with
            // AppCommon.ReplaceCommandLineJsonString.
            string strcmdpram = "?cmd=getvital"
                            + "&callpage=" + AppCommon.bellatraUdpCmdCallPageName
                            + "&lgcompid=" + AppCommon.bellatraUdpCmdLgCompId
                            + "&lguserid=" + AppCommon.bellatraUdpCmdLgUserId
                            + "&json=" + strJson;
            return SendCmd_UrlPram(AppCommon.bellatraUdpCmdSvrHostUr, strcmdpram);
        }

        // ファイルの存在確認
        public static bool FileExists(string filePath)
        {
            return System.IO.File.Exists(filePath);
        }

        // 外部プロセスを呼び出す
        public static void RunShellCommand(string exefilename, string command)
        {
            try
            {
                Process p = new Process();
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.FileName = exefilename;
                p.StartInfo.Arguments = command;
                p.Start();
            }
            // エラー時は黙って終了
            catch (System.Exception)
            {
            };
        }
    }
}
