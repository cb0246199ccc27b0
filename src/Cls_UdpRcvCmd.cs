/*
 * Parses a received UDP text message, picks the first known command token it contains, strips that
 * token and hands the rest to a per-command handler. Handlers read [#name#]=value parameters from
 * the remaining text and copy them into shared AppCommon fields. They then open a modal reader or
 * timer form, or close the reader form. Because the forms are shown with ShowDialog,
 * cmdLinkUdpClient_Receive does not return until the opened form is closed, and
 * intUrcRunRcvCmdStatus holds the running command code for that whole time. The reader form
 * reference is kept in a field so a later close command can reach it.
 */
using Microsoft.VisualBasic;
using System;
using System.Text.RegularExpressions;

namespace VellaLia
{
    //**************************************************************************
    //
    // 機能説明：UDP受信コマンドのクラス
    //
    // 更 新 日：2019/11/07
    //
    //**************************************************************************

    internal class Cls_UdpRcvCmd
    {
        //==============================================
        //　★　enum enURCMD_RCV_CMD_TYPE
        //==============================================
        private enum enURCMD_RCV_CMD_TYPE
        {
            // 画面表示コマンド
            rcdREADING_HRJOINT = 1
            // 
            , rcdSET_TIMER
            // 受信コマンド数
            , rcdMAX_INDEX = 2
        }

        //==============================================
        //　★　リンクUDP受信群
        //==============================================

        //リンク動作中のフラグ **
        int intUrcRunRcvCmdStatus;
        // フォームオブジェクト
        Frm_HrJointReader fmReaderForm;

        // 戻り値保持用
        Cls_BellatraUrlSchema clsBellatraUrlScheme;

        // コンストラクタ
        public Cls_UdpRcvCmd()
        {
            clsBellatraUrlScheme = new Cls_BellatraUrlSchema();
        }

        //-----------------------------------------
        // リンクUDP受信コマンドメイン
        //-----------------------------------------
        public int cmdLinkUdpClient_Receive(string strRcvStr)
        {
            // Returns 0 when no command token is found; otherwise returns the code of the first
            // match (1 = reading, 2 = timer) once its handler has finished.
            int intRetRcvType = 0;
            string strFindCmd = "";

            // Receives the message with every case-insensitive occurrence of the command token
            // removed, leaving only the parameter text for the handler.
            string strCmdRcvStr = "";

            //コマンドコードチェック
            intRetRcvType = Check_LinkRcvCmdCode(strRcvStr);

            //コマンドコードが見つからない場合は何もせず処理を戻す
            if (intRetRcvType == 0)
            {
                return 0;

            }

            //コマンドコードがあった場合
            intUrcRunRcvCmdStatus = intRetRcvType;

            //コマンドのREGEX識別文字列取得
            strFindCmd = Get_RcvCmdTypeToCmdStr(intRetRcvType);

            //REGEXでコマンド文字列を削除して　その他の受信文字列を取得する
            strCmdRcvStr = Regex.Replace(strRcvStr, strFindCmd, "", RegexOptions.IgnoreCase);

            // Either handler may open a modal form, so this switch can block until that form
            // closes.
            switch (intRetRcvType)
            {

                //燈華リーディングコマンド
                case (int)enURCMD_RCV_CMD_TYPE.rcdREADING_HRJOINT:
                    cmdRcvCmd_ReadingHRjoint(strCmdRcvStr);

                    break;

                //燈華タイマー設定画面表示
                case (int)enURCMD_RCV_CMD_TYPE.rcdSET_TIMER:
                    cmdRcvCmd_SetTimer(strCmdRcvStr);
                    break;

                default:

                    break;

            }

            // Cleared only after the handler returns, so the field stays nonzero while a dialog
            // opened for this message is showing.
            intUrcRunRcvCmdStatus = 0;

            return intRetRcvType;

        }

        //-----------------------------------------
        // リンクUDP受信コマンドコードチェック
        //-----------------------------------------
        private int Check_LinkRcvCmdCode(string strRcvStr)
        {

            // Tries codes 1 and 2 in that order and returns the first whose braced token occurs
            // anywhere in the text, ignoring case. For example, "{HRJointSetTimer}[#lgcompid#]=A"
            // returns 2, and text with neither token returns 0.
            int intChkCmd = 0;
            string strChkCmd = "";
            int intRetRcvType = 0;

            for (intChkCmd = 1; intChkCmd <= (int)enURCMD_RCV_CMD_TYPE.rcdMAX_INDEX; intChkCmd++)
            {

                //該当のコマンドコードの文字列をパラメータ(strChkCmd)にセットする
                strChkCmd = Get_RcvCmdTypeToCmdStr(intChkCmd);
                if (strChkCmd != "")
                {
                    //該当のコマンドコードが受信文字列にあった場合は終了(大文字小文字は無関係)
                    if (strRcvStr.IndexOf(strChkCmd, System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        intRetRcvType = intChkCmd;
                        break;
                    }
                }
            }

            return intRetRcvType;

        }


        //-----------------------------------------
        // リンク手動操作機能のコードをコマンド文字列と変換する
        //-----------------------------------------
        private string Get_RcvCmdTypeToCmdStr(int intCmdType)
        {
            // Maps a code to its lower-case token and wraps it in braces, so code 1 gives
            // "{readinghrjoint}"; an unknown code still gets the braces and yields "{}".
            string strRetCmdString = "";

            switch (intCmdType)
            {
                case (int)enURCMD_RCV_CMD_TYPE.rcdREADING_HRJOINT:
                    strRetCmdString = "readinghrjoint";
                    break;

                case (int)enURCMD_RCV_CMD_TYPE.rcdSET_TIMER:
                    strRetCmdString = "hrjointsettimer";
                    break;

                default:

                    break;

            }

            strRetCmdString = "{" + strRetCmdString + "}";

            return strRetCmdString;

        }

        //-----------------------------------------
        // 
        // リンクUDP受信コマンド処理群
        //

        // 燈華リーディング開始コマンド(template)
        // 引数UDP受信文字列(string型)
        //-----------------------------------------
        private void cmdRcvCmd_ReadingHRjoint(string strRcvStr)
        {

            //送信元送信コマンドステータス
            string strSvrHostUrl = "";
            // Each value is looked up on its own, so parameter order in the message does not
            // matter and a missing parameter yields an empty string.
            string strCallPageName = "";
            string strLgCompId = "";
            string strLgUserId = "";


            //固有のパラメータを取得する(params取得)
            //クライアントからの送信元URL=サーバーURL
            strSvrHostUrl = Get_SetParamStr("svrhosturl", strRcvStr);
            //呼び出し元画面名
            strCallPageName = Get_SetParamStr("callpagename", strRcvStr);
            //詳細情報
            strLgCompId = Get_SetParamStr("lgcompid", strRcvStr);
            strLgUserId = Get_SetParamStr("lguserid", strRcvStr);

            //[#modeflag#]=falseの場合は画面を閉じる
            if (Get_SetParamStr("modeflag", strRcvStr) == "false")
            {
                // The comparison is exact and case-sensitive, so only "false" closes the reader.
                // In that case the AppCommon fields keep their previous values, because the method
                // returns before assigning them.
                CloseDialog_HRJointReader();
                return;
            }

            //PHPからの呼び出し時は .aspx 拡張子を除去
            if (strCallPageName.IndexOf(".aspx", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Removes every ".aspx" occurrence regardless of case, e.g. "Top.ASPX" becomes
                // "Top"; names without it pass unchanged.
                strCallPageName = Regex.Replace(strCallPageName, @"\.aspx", string.Empty, RegexOptions.IgnoreCase);
            }


            // Assigned before the dialog opens, so anything reading these AppCommon fields while
            // the dialog runs sees this message's values.
            AppCommon.bellatraUdpCmdSvrHostUr = strSvrHostUrl;
            AppCommon.bellatraUdpCmdCallPageName = strCallPageName;

            AppCommon.bellatraUdpCmdLgCompId = strLgCompId;
            AppCommon.bellatraUdpCmdLgUserId = strLgUserId;


            //【燈華リーダー表示（すでに開いていたら何もしない）】
            ShowDialog_HRJointReader();

        }

        //-----------------------------------------
        // 受信データからパラメータ文字列を取得する
        //-----------------------------------------
        private string Get_SetParamStr(string strPramName, string strRcvData)
        {
            // Finds the tag [#name#]= ignoring case and takes the text after its '=' up to the
            // next "[#" or the end of the string. In "[#lgcompid#]=A1[#lguserid#]=B2", name
            // "lgcompid" gives "A1" (from index 13, length 15-13=2) and "lguserid" gives "B2".
            string strRetRcvParam = "";

            int intStart = 0;
            int intEqual = 0;
            int intEnd = 0;
            int intParamLngth = 0;

            string strRegPramName = "";

            strRegPramName = "[#" + strPramName + "#]=";

            //指定パラメータ名=があるか調査
            intStart = strRcvData.IndexOf(strRegPramName, System.StringComparison.OrdinalIgnoreCase);
            // Only the first occurrence counts if a tag repeats; a missing tag returns an empty
            // string.
            if (intStart == -1)
            {
                return "";

            }

            //以下パラメータが見つかった場合の処理

            //パラメータ先頭の=から続く文字数を取得
            intEqual = strRcvData.IndexOf("=", intStart, System.StringComparison.OrdinalIgnoreCase);

            if (intEqual == -1)
            {
                return "";

            }

            //最初に見つかったパラメータより後で検索開始を開始して
            //さらに "[#"があるかを見てパラメータの終端とする
            intEnd = strRcvData.IndexOf("[#", intEqual, System.StringComparison.OrdinalIgnoreCase);

            // With no following tag the value runs to the end of the text, so the last parameter
            // needs no terminator; a value that itself contains "[#" is cut short there.
            if (intEnd == -1)
            {
                intEnd = strRcvData.Length;
            }

            if (intEnd == intEqual)
            {
                return "";

            }
            // The value starts one past '=' and stops before the next tag; "[#a#]=" at the very
            // end gives length 0 and an empty result.
            intParamLngth = intEnd - (intEqual + 1);

            try
            {
                strRetRcvParam = strRcvData.Substring(intEqual + 1, intParamLngth);
            }
            catch (System.IO.IOException)
            {
            }

            return strRetRcvParam;

        }


        //-----------------------------------------
        // 燈華リーダー
        //-----------------------------------------
        private void ShowDialog_HRJointReader()
        {

            // Returns without opening a second reader while AppCommon.vellaLiaReaderFmOpenStatus
            // is true. Otherwise a new form is shown modally, so this call blocks until it closes,
            // and the form is then disposed; fmReaderForm still refers to the disposed form
            // afterwards.
            try
            {

                // アプリフォーム起動中はリーダー捜査をしない
                if (AppCommon.vellaLiaReaderFmOpenStatus == true)
                {
                    return;
                }

                fmReaderForm = new Frm_HrJointReader();
                fmReaderForm.ShowDialog();
                fmReaderForm.Dispose();

            }
            catch (System.IO.IOException)
            {
            }
        }

        public void CloseDialog_HRJointReader()
        {
            try
            {
                // Clears the reading flag and raises the close flag whether or not a reader is
                // open.
                AppCommon.vellaLiaReadingStatusFlag = false;
                AppCommon.vellaLiaReaderFmCloseFlag = true;

                //燈華リーダーフォームを閉じる
                if (AppCommon.vellaLiaReaderFmOpenStatus == true)
                {
                    // Close is called only when the shared open flag is true, relying on
                    // fmReaderForm referring to the form opened by ShowDialog_HRJointReader.
                    fmReaderForm.Close();
                }
            }
            catch (System.IO.IOException)
            {
            }
        }

        //-----------------------------------------
        // 動作タイマー設定コマンド(template)
        //-----------------------------------------
        private void cmdRcvCmd_SetTimer(string strRcvStr)
        {

            //固有のパラメータを取得する(params取得)

            //送信元送信コマンドステータス
            string strSvrHostUrl = "";
            // Reads the same four parameters as the reading command but does not look at modeflag,
            // so it always goes on to the timer dialog.
            string strCallPageName = "";
            string strLgCompId = "";

            //クライアントからの送信元URL=サーバーURL
            strSvrHostUrl = Get_SetParamStr("svrhosturl", strRcvStr);
            //呼び出し元画面名
            strCallPageName = Get_SetParamStr("callpagename", strRcvStr);
            //詳細情報
            strLgCompId = Get_SetParamStr("lgcompid", strRcvStr);
            string strLgUserId = Get_SetParamStr("lguserid", strRcvStr);

            //燈華リーダーフォームを閉じる
            if (AppCommon.vellaLiaReaderFmOpenStatus == true)
            {
                // Closes an open reader form before the timer parameters are stored and the timer
                // dialog opens.
                fmReaderForm.Close();
            }

            //PHPからの呼び出し時は .aspx 拡張子を除去
            if (strCallPageName.IndexOf(".aspx", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                strCallPageName = Regex.Replace(strCallPageName, @"\.aspx", string.Empty, RegexOptions.IgnoreCase);
            }


            // These are the same shared fields the reading command writes, so a timer command
            // overwrites values stored by an earlier reading command.
            AppCommon.bellatraUdpCmdSvrHostUr = strSvrHostUrl;
            AppCommon.bellatraUdpCmdCallPageName = strCallPageName;

            AppCommon.bellatraUdpCmdLgCompId = strLgCompId;
            AppCommon.bellatraUdpCmdLgUserId = strLgUserId;


            //画面を表示する ******
            ShowDialog_SetTimer();

        }


        private void ShowDialog_SetTimer()
        {

            try
            {

                //タイマー設定画面
                //フォームオブジェクト
                Frm_HrJointSetTimer FmSetTimer;

                // A fresh form is created for each command, shown modally so the caller waits
                // until it closes, then disposed. Unlike the reader, there is no open-status check
                // here.
                FmSetTimer = new Frm_HrJointSetTimer();
                FmSetTimer.ShowDialog();
                FmSetTimer.Dispose();
            }
            catch (System.IO.IOException)
            {

            }

        }

    }
}
