/*
 * Finds Google Chrome's executable by reading the default value of its App Paths key under
 * HKEY_LOCAL_MACHINE, and returns an empty string when that key or value is absent.
 */
using System.IO.Compression;
using System.IO.Ports;
using System.Security.Principal;
using System.Windows.Forms;
using static VellaLia.AppCommon;

namespace VellaLia
{
    class Cls_GetAppInstPath
    {
        // Google Chromeの実行ファイルパスをレジストリから取得する
        public string Get_GoogleChromeExeFilePath()
        {
            int intI = 0;
            string strKey = "";
            string strRetPath = "";
            object valueObj = null;

            // The loop runs once with a single candidate key; the switch maps each index to a key,
            // and the first non-null value ends the search.
            for (intI = 1; intI <= 1; intI++)
            {
                switch (intI)
                {
                    case 1: // アプリ実行パス用のレジストリキー
                        strKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\chrome.exe";
                        break;
                }
                // An empty value name reads the key's default value, which under App Paths holds
                // the full path of the executable.
                valueObj = GetRegistryLocalMachineValue(strKey, "");
                if (valueObj != null)
                {
                    // データ格納配列に検索結果を格納
                    strRetPath = valueObj.ToString();
                    break;
                }
            }
            return strRetPath;
        }

        // 指定レジストリキー配下の値を取得する
        public static object GetRegistryLocalMachineValue(string keyPath, string valueName)
        {
            // OpenSubKey opens the key read-only and returns null for a missing key, and GetValue
            // returns null for a missing value, so both cases yield null; the using block closes
            // the key.
            object returnValue = null;
            // Registry.LocalMachineにキーを開く
            using (Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath))
            {
                if (rKey != null)
                {
                    returnValue = rKey.GetValue(valueName);
                }
            }
            return returnValue;
        }

    }
}
