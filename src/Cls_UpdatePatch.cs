/*
 * Checks a support download folder for a newer patch and, when asked, downloads and applies it.
 * Check_NewUpdatePatch downloads a small text file and reads it into a line buffer. It splits the
 * lines after the first on commas to fill the patch version and date fields, then compares the
 * dot-less version with AppCommon.bellatraSystemVerNo. UpdateStart_NewPatch downloads the zip,
 * extracts it into a PatchArchives folder under AppCommon.bellatraAppPath, starts the updater
 * executable and exits the application. Failures are reported with message boxes and a false
 * return; exceptions from the download, delete and extraction calls are not caught here.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace VellaLia
{
    internal class Cls_UpdatePatch
    {

        //--------------【 定 　数 】----------------------------

        //サポートサイトURL
        private const string cnBELLATRA_HRJOINT_SUPPORT_DOWNLOADS_FOLDER_URL = "https://updates.example/download/hrjoint/";

        //パッチ定義ファイル名
        private const string cnBELLATRA_HRJOINT_UPDATE_PATCH_INF_TXT_FILE_NAME = "ahhrjointuppatch.txt";

        //更新用zipファイル名
        private const string cnBELLATRA_HRJOINT_UPDATE_PATCH_ZIP_FILE_NAME = "ahhrjointuppatch.zip";

        //更新用exeファイル名
        private const string cnBELLATRA_HRJOINT_PATCH_UPDATE_EXE = "VellaLiaPatchUpdate.exe";

        //--------------【パッチ定義ファイルの変数】------------
        private string strOnErrMsgText = "";
        /// <summary>
        /// Column 1 of the last usable patch-file row.
        /// </summary>
        private string updpPatchUpDateTime = "";
        /// <summary>
        /// Column 0 of the last usable patch-file row; Check_NewUpdatePatch treats an empty value
        /// as a failed read.
        /// </summary>
        private string updpPatchVerNo = "";
        /// <summary>
        /// Raw lines of the patch file, at most 99, filled by OpenFile_TextFile.
        /// </summary>
        private string[] rstrImpFileRowData;
        /// <summary>
        /// Columns of the row most recently split by Get_FileRowData, with quotes removed.
        /// </summary>
        private string[] rstrFileColValue;

        public string pmPatchVerNo
        {
            get
            {
                return updpPatchVerNo;
            }
            set
            {
                updpPatchVerNo = value;
            }
        }
        public string pmPatchUpDateTime
        {
            get
            {
                return updpPatchUpDateTime;
            }
            set
            {
                updpPatchUpDateTime = value;
            }
        }

        public bool Check_NewUpdatePatch()
        {
            bool blnRet = false;

            string strPacthTxtFilePath = "";
            string strErrMsg = "";
            string strSystemVerNo = "";

            // The patch file is saved beside the application under a fixed name, replacing any
            // older copy.
            strPacthTxtFilePath = AppCommon.bellatraAppPath + cnBELLATRA_HRJOINT_UPDATE_PATCH_INF_TXT_FILE_NAME;

            //サポートサイトの指定フォルダからテキストファイルをダウンロードする
            if (Download_PacthTxtFile(strPacthTxtFilePath) == false)
            {
                return false;
            }

            //ダウンロードしたテキストファイルを開く
            if (ReadFile_PatchTxt(strPacthTxtFilePath) == false)
            {
                // Uses the exception text saved by OpenFile_TextFile when there is one, otherwise
                // a generic message; an empty file sets no text.
                strErrMsg = strOnErrMsgText;
                if (strOnErrMsgText == "")
                {
                    strErrMsg = "パッチ定義ファイルの読み込みに失敗しました";
                }
                MessageBox.Show(strErrMsg, "エラーメッセージ", MessageBoxButtons.OK, MessageBoxIcon.Error);                      //2019/11/06 rev.130

                return false;
            }

            //■取り出したバージョン情報を比較する
            //updpPatchVerNo(サポートサイトのパッチバージョン)
            //AppCommon.bellatraSystemVerNo (アプリケーション固有のバージョンNo)

            if (updpPatchVerNo == "")
            {
                MessageBox.Show("バージョン番号の取得に失敗しました", "エラーメッセージ", MessageBoxButtons.OK, MessageBoxIcon.Error);                      //2019/11/06 rev.130

                return false;

            }

            // Dots are removed and the digit strings compared as integers: patch "1.2.5" gives 125
            // and app "1.2.3" gives 123, so true is returned, while equal versions give false. The
            // path variable is reused to hold the patch digits. int.Parse throws if either result
            // is not a plain integer.
            strPacthTxtFilePath = updpPatchVerNo.Replace(".", "");
            strSystemVerNo = AppCommon.bellatraSystemVerNo.Replace(".", "");

            //サポートサイトのバージョン番号 > アプリバージョン番号 の場合 TRUE を返す
            if (int.Parse(strPacthTxtFilePath) > int.Parse(strSystemVerNo))
            {
                blnRet = true;
            }

            return blnRet;

        }

        private bool Download_PacthTxtFile(string strDownloadFile)
        {

            string strFileURI = "";

            strFileURI = cnBELLATRA_HRJOINT_SUPPORT_DOWNLOADS_FOLDER_URL + cnBELLATRA_HRJOINT_UPDATE_PATCH_INF_TXT_FILE_NAME;

            //すでに同名のファイルがある場合は削除する
            if (System.IO.File.Exists(strDownloadFile))
            {
                // Deleting first makes the existence check after the download meaningful, so a
                // stale file from an earlier run cannot pass as a fresh download.
                System.IO.File.Delete(strDownloadFile);
            }

            //ダウンロード
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // The TLS 1.2 setting above is process-wide through ServicePointManager. The download
            // arguments are: no user name or password, a progress UI, a 10,000 ms connection
            // timeout and overwrite allowed. UICancelOption.DoNothing makes a user cancel return
            // without an exception, so the check below decides the result.
            Microsoft.VisualBasic.Devices.Network clsMyNetwork = new Microsoft.VisualBasic.Devices.Network();
            clsMyNetwork.DownloadFile(strFileURI, strDownloadFile, "", "", true, 10000, true, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);

            //ダウンロードが実行されているかを確認
            if (System.IO.File.Exists(strDownloadFile) == false)
            {
                MessageBox.Show("更新パッチ定義ファイルのダウンロードに失敗しました", "エラーメッセージ", MessageBoxButtons.OK, MessageBoxIcon.Error);                      //2019/11/06 rev.130
                return false;
            }

            return true;

        }

        private bool ReadFile_PatchTxt(string strTxtFileName)
        {

            int intRetRowCount = 0;
            string strFileRow = "";

            intRetRowCount = OpenFile_TextFile(strTxtFileName);

            // -1 means the file could not be read and 0 means it had no lines; both count as
            // failure.
            if (intRetRowCount == -1)
            {
                return false;
            }

            if (intRetRowCount == 0)
            {
                return false;
            }

            // Index 0, the first line, is skipped, and reading stops at the first null or empty
            // entry, which index intRetRowCount is when fewer than 99 lines were read.
            // Get_FileRowData returns at least 1, so each remaining non-empty line overwrites the
            // version and date, and the last one before a blank entry wins.
            for (int i = 0; i <= intRetRowCount; i++)
            {

                if (i != 0)
                {

                    strFileRow = rstrImpFileRowData[i];
                    if (string.IsNullOrEmpty(strFileRow))
                    {
                        break;
                    }

                    if (Get_FileRowData(strFileRow) != 0)
                    {
                        updpPatchVerNo = rstrFileColValue[0];           //バージョン番号
                        updpPatchUpDateTime = rstrFileColValue[1];      //最終更新日時
                    }

                }
            }

            return true;

        }

        /// <summary>
        /// テキストファイル読込み処理
        /// </summary>
        /// <param name="strTxtFileName">
        /// 1)テキストファイル名
        /// </param>
        /// <returns></returns>
        /// <remarks>
        /// 1)返却値は読込み行数(エラー時は-1)
        /// 2)rstrImpFileRowDataは１行ごとの文字列配列
        /// </remarks>
        private int OpenFile_TextFile(string strTxtFileName)
        {

            int intRtn = 0;
            string strReadLine = "";
            System.Text.Encoding encodUtf8 = System.Text.Encoding.UTF8;  //UTF-8NにBOMは無し。

            //入力ファイルバッファ領域の初期化（最大99行）
            rstrImpFileRowData = new string[99];

            //入力ファイルを開きます
            try
            {
                // The buffer was just replaced with a fresh 99-slot array, so a 100th line makes
                // the indexed store throw. The catch then returns -1 with that exception's
                // message, as it does for a missing file or other read error.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(strTxtFileName, encodUtf8))
                {

                    //ファイルを 1 行ずつ読み込む
                    strReadLine = sr.ReadLine();

                    while (strReadLine != null)
                    {
                        rstrImpFileRowData[intRtn] = strReadLine;
                        intRtn = intRtn + 1;

                        strReadLine = sr.ReadLine();
                    }
                }

            }
            catch (System.Exception e)
            {
                strOnErrMsgText = e.Message;
                intRtn = -1;
            }

            return intRtn;

        }

        /// <summary>
        /// テキストファイル読込み１行のカンマ区切り解析処理
        /// </summary>
        /// <param name="strRow">
        /// 1)１行のテキストデータ
        /// </param>
        /// <returns></returns>
        /// <remarks>
        /// ・Fileのcolam_valueに値をセットして返す。
        /// ・カンマ単位に分離してカンマ区切り名称データに、２重引用符を除去して返す
        /// ・戻り値は取得要素数(要素数１以下なら空行)
        /// </remarks>
        private int Get_FileRowData(string strRow)
        {

            int intRtn = 0;
            int intChar = 0;
            int intStart = 0;
            int intEnd = 0;
            int intLenTemp = 0;

            //カンマ区切りファイルからｺｰﾄﾞを取り出し配列に格納(戻り値は区切り文字数=要素数)
            //*** 注意 ***
            //区切り文字を""でくくらなかった場合は引用符を取り除く文字を変更しておくこと

            Clear_FileColValue();

            // Comma searches are 0-based from index 1 while Mid counts from 1. For the row
            // "1.2","X" the comma is at index 5, and Mid(row, 1, 4) gives the opening quote plus
            // 1.2, so column 0 becomes 1.2 after quote removal. The tail from index 6 then gives
            // column 1 as X, and 3 is returned.
            intStart = 1;
            for (int i = 0; i <= 200; i++)
            {
                intChar = strRow.IndexOf(",", intStart);

                if (intChar > 0)
                {
                    rstrFileColValue[i] = Mid(strRow, intStart, intChar - intStart);
                    rstrFileColValue[i] = rstrFileColValue[i].Replace("\"", string.Empty);    //"取除き
                    intStart = intChar + 1;
                    intRtn = intRtn + 1;
                }
                else
                {
                    intEnd = strRow.Length;
                    intLenTemp = intEnd - intStart;
                    // A row ending in a comma leaves intLenTemp at 0 and stores an empty final
                    // column.
                    if (intLenTemp < 1)
                    {
                        //最終データなし
                        rstrFileColValue[i] = "";
                        break;
                    }
                    else
                    {
                        //最終列データ取得
                        rstrFileColValue[i] = Mid(strRow, intStart + 1, intLenTemp);
                        rstrFileColValue[i] = rstrFileColValue[i].Replace("\"", string.Empty);    //"取除き
                        intRtn = intRtn + 1;
                        break;
                    }
                }
            }

            // The returned count is one more than the columns stored, so two columns return 3 and
            // a row with nothing stored returns 1.
            return intRtn + 1;
        }

        /// <summary>
        /// フィールド値のクリヤ処理
        /// </summary>
        /// <remarks>
        /// 最大数=1000の空白文字をセットする
        /// </remarks>
        private void Clear_FileColValue()
        {
            // A new 1000-slot array is made for every row, so nothing from an earlier row
            // survives, and unused slots read as empty strings rather than null.
            rstrFileColValue = new string[1000];

            for (int i = 0; i <= 999; i++)
            {
                rstrFileColValue[i] = "";
            }

        }

        private static string Mid(string str, int start, int len)
        {

            // Start is 1-based: Mid("abcdef", 2, 3) is "bcd". A length past the end is cut short,
            // so Mid("abc", 2, 5) is "bc", and a start beyond the string gives an empty string.
            if (start <= 0) throw new ArgumentException("引数'start'は1以上でなければなりません。");
            if (len < 0) throw new ArgumentException("引数'len'は0以上でなければなりません。");
            if (str == null || str.Length < start) return "";
            if (str.Length < start + len) return str.Substring(start - 1);
            return str.Substring(start - 1, len);

        }

        public bool UpdateStart_NewPatch()
        {

            string strUpdatePatchExe_Path = "";
            string strUpdatePatchZip_Path = "";

            // 更新用exeのフルパス
            strUpdatePatchExe_Path = AppCommon.bellatraAppPath + cnBELLATRA_HRJOINT_PATCH_UPDATE_EXE;


            //①更新zipを本体のパスにダウンロード
            strUpdatePatchZip_Path = AppCommon.bellatraAppPath + cnBELLATRA_HRJOINT_UPDATE_PATCH_ZIP_FILE_NAME;

            // Download_PacthZipFile shows its own message before returning false, so this method
            // just stops.
            if (Download_PacthZipFile(strUpdatePatchZip_Path) == false)
            {
                return false;
            }


            //②DLしてきた更新Zipファイルの解凍処理
            if (UnZip_PatchFiles(strUpdatePatchZip_Path) == false)
            {
                return false;
            }

            //更新exeがあるか？ をチェックする
            if (System.IO.File.Exists(strUpdatePatchExe_Path) == false)
            {
                // The updater is looked for directly in AppCommon.bellatraAppPath, not inside the
                // PatchArchives folder the zip was extracted to.
                MessageBox.Show("パッチ適用の実行ファイルが見つかりませんでした", "エラーメッセージ", MessageBoxButtons.OK, MessageBoxIcon.Error);                      //2019/11/06 rev.130
                return false;
            }

            //アップデートプログラムを起動する
            Process.Start(strUpdatePatchExe_Path);                                          //アップデートツールを起動
            // Application.Exit asks the running forms and message loops to close after the updater
            // has started; this method still returns true to its caller.
            Application.Exit();                                                              //アプリケーション終了

            return true;

        }

        public bool Download_PacthZipFile(string strDownloadFile)
        {

            string strFileURI = "";

            strFileURI = cnBELLATRA_HRJOINT_SUPPORT_DOWNLOADS_FOLDER_URL + cnBELLATRA_HRJOINT_UPDATE_PATCH_ZIP_FILE_NAME;

            //すでに同名のファイルがある場合は削除する
            if (System.IO.File.Exists(strDownloadFile))
            {
                System.IO.File.Delete(strDownloadFile);
            }

            //ダウンロード

            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            Microsoft.VisualBasic.Devices.Network clsMyNetwork = new Microsoft.VisualBasic.Devices.Network();
            // Same delete-then-check pattern as the text download, but with a 20,000 ms connection
            // timeout.
            clsMyNetwork.DownloadFile(strFileURI, strDownloadFile, "", "", true, 20000, true, Microsoft.VisualBasic.FileIO.UICancelOption.DoNothing);

            //ダウンロードが実行されているかを確認
            if (System.IO.File.Exists(strDownloadFile) == false)
            {
                MessageBox.Show("更新パッチ圧縮ファイルのダウンロードに失敗しました", "エラーメッセージ", MessageBoxButtons.OK, MessageBoxIcon.Error);                      //2019/11/06 rev.130
                return false;
            }

            return true;

        }

        private bool UnZip_PatchFiles(string strZipFilePath)
        {

            string strExtractPathDire = "";

            //①ダウンロードしたパスに更新用Zipを解凍するディレクトリを作成する
            //②更新用Zipを上で作成したディレクトリに解凍する

            //解凍先ディレクトリを作成
            strExtractPathDire = AppCommon.bellatraAppPath + "PatchArchives";

            if (System.IO.Directory.Exists(strExtractPathDire))
            {
                // Any earlier extraction folder is removed with its contents first, because
                // ExtractToDirectory throws when a file it would write already exists.
                System.IO.Directory.Delete(strExtractPathDire, true);
            }

            //フォルダ作成
            System.IO.Directory.CreateDirectory(strExtractPathDire);

            //解凍
            System.IO.Compression.ZipFile.ExtractToDirectory(strZipFilePath, strExtractPathDire);

            // Returns true unconditionally; failures surface only as exceptions from the directory
            // or zip calls.
            return true;

        }

    }
}
