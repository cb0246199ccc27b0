/*
 * Opens and drives a smart card reader through the Windows winscard API, sending commands as hex
 * text and parsing replies in BER-TLV form. Initialize creates a user-scope context and lists
 * reader names, SetReaderName picks one, and Connect opens it in direct mode and sets up a
 * transparent session. Every command passes through SubCmdResp, which builds SendData, sends it
 * with SCardControl and stores the reply in RecvData. GetDevRecvData then uses FindTagData to pull
 * the FELICA response and status out of that reply. The context, card handle, reader name and
 * fConnect flag are shared instance state, so Initialize must come before Connect, Connect before
 * CmdResp, and Disconnect before Finalize.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace VellaLia
{
    class SCard
    {
        const int GET_STATE_TIMEOUT = 500;              // カードリーダの情報を取得するのに待つ（MAX）時間(0.5秒)

        #region definitions
        /// <summary>
        /// Only SCOPE_USER is used, by SubEstablishContext.
        /// </summary>
        public const uint SCOPE_USER = 0;
        public const uint SCOPE_TERMINAL = 1;
        public const uint SCOPE_SYSTEM = 2;
        public const uint SCOPE_GLOBAL = 3;

        /// <summary>
        /// These are bit flags: PROTOCOL_ANY is 0x1 | 0x2 = 0x3. SubConnect passes PROTOCOL_UNSET,
        /// which equals PROTOCOL_UNDEFINED (0).
        /// </summary>
        public const uint PROTOCOL_UNDEFINED = 0x00000000;
        public const uint PROTOCOL_UNSET = PROTOCOL_UNDEFINED;
        public const uint PROTOCOL_T0 = 0x00000001;
        public const uint PROTOCOL_T1 = 0x00000002;
        public const uint PROTOCOL_RAW = 0x00000004;
        public const uint PROTOCOL_T15 = 0x00000008;
        public const uint PROTOCOL_ANY = (PROTOCOL_T0 | PROTOCOL_T1);

        /// <summary>
        /// SubConnect opens the reader with SHARE_DIRECT.
        /// </summary>
        public const uint SHARE_EXCLUSIVE = 1;
        public const uint SHARE_SHARED = 2;
        public const uint SHARE_DIRECT = 3;

        /// <summary>
        /// Disposition values for SCardDisconnect; SubDisconnect passes LEAVE_CARD.
        /// </summary>
        public const int LEAVE_CARD = 0;
        public const int RESET_CARD = 1;
        public const int UNPOWER_CARD = 2;
        public const int EJECT_CARD = 3;

        public const uint UNKNOWN = 0x0001;
        public const uint ABSENT = 0x0002;
        public const uint PRESENT = 0x0004;
        public const uint SWALLOWED = 0x0008;
        public const uint POWERED = 0x0010;
        public const uint NEGOTIABLE = 0x0020;
        public const uint SPECIFIC = 0x0040;

        /// <summary>
        /// Bit flags tested against SCARD_READERSTATE.dwEventState. STATE_UNKNOWN and
        /// STATE_UNAVAILABLE share the value 0x8, so a test for either name matches the same bit.
        /// </summary>
        public const uint STATE_UNAWARE = 0x00000000;
        public const uint STATE_IGNORE = 0x00000001;
        public const uint STATE_CHANGED = 0x00000002;
        public const uint STATE_UNKNOWN = 0x00000008;
        public const uint STATE_UNAVAILABLE = 0x00000008;
        public const uint STATE_EMPTY = 0x00000010;
        public const uint STATE_PRESENT = 0x00000020;
        public const uint STATE_ATRMATCH = 0x00000040;
        public const uint STATE_EXCLUSIVE = 0x00000080;
        public const uint STATE_INUSE = 0x00000100;
        public const uint STATE_MUTE = 0x00000200;
        public const uint STATE_UNPOWERED = 0x00000400;

        public const uint MAX_READERNAME = 128;
        public const uint ATR_LENGTH = 128;                 //MAXATRLEN

        /// <summary>
        /// MAX_BUFFER_SIZE sizes the receive buffer in SubCmdResp, so at most 264 reply bytes are
        /// read per command. MAX_BUFFER_SIZE_EXTENDED works out to 4 + 3 + 65536 + 3 + 2 = 65548.
        /// </summary>
        public const uint MAX_BUFFER_SIZE = 264;
        public const uint MAX_BUFFER_SIZE_EXTENDED = 4 + 3 + (1 << 16) + 3 + 2;

        /// <summary>
        /// Return codes of the winscard calls. The Sub* methods pass them through unchanged, and
        /// the public methods turn any non-zero code into false.
        /// </summary>
        public const uint S_SUCCESS = 0x00000000U;

        public const uint E_CANCELLED = 0x80100002U;
        public const uint E_INVALID_HANDLE = 0x80100003U;
        public const uint E_INVALID_PARAMETER = 0x80100004U;
        public const uint E_INVALID_TARGET = 0x80100005U;
        public const uint E_NO_MEMORY = 0x80100006U;
        public const uint F_WAITED_TOO_LONG = 0x80100007U;
        public const uint E_INSUFFICIENT_BUFFER = 0x80100008U;
        public const uint E_UNKNOWN_READER = 0x80100009U;
        public const uint E_TIMEOUT = 0x8010000AU;
        public const uint E_SHARING_VIOLATION = 0x8010000BU;
        public const uint E_NO_SMARTCARD = 0x8010000CU;
        public const uint E_UNKNOWN_CARD = 0x8010000DU;
        public const uint E_CANT_DISPOSE = 0x8010000EU;
        public const uint E_PROTO_MISMATCH = 0x8010000FU;
        public const uint E_NOT_READY = 0x80100010U;
        public const uint E_INVALID_VALUE = 0x80100011U;
        public const uint E_SYSTEM_CANCELLED = 0x80100012U;
        public const uint E_INVALID_ATR = 0x80100015U;
        public const uint E_NOT_TRANSACTED = 0x80100016U;
        public const uint E_READER_UNAVAILABLE = 0x80100017U;
        public const uint E_PCI_TOO_SMALL = 0x80100019U;
        public const uint E_READER_UNSUPPORTED = 0x8010001AU;
        public const uint E_DUPLICATE_READER = 0x8010001BU;
        public const uint E_CARD_UNSUPPORTED = 0x8010001CU;
        public const uint E_NO_SERVICE = 0x8010001DU;
        public const uint E_SERVICE_STOPPED = 0x8010001EU;
        public const uint E_UNEXPECTED = 0x8010001FU;
        public const uint E_ICC_INSTALLATION = 0x80100020U;
        public const uint E_ICC_CREATEORDER = 0x80100021U;
        public const uint E_DIR_NOT_FOUND = 0x80100023U;
        public const uint E_FILE_NOT_FOUND = 0x80100024U;
        public const uint E_NO_DIR = 0x80100025U;
        public const uint E_NO_FILE = 0x80100026U;
        public const uint E_NO_ACCESS = 0x80100027U;
        public const uint E_WRITE_TOO_MANY = 0x80100028U;
        public const uint E_BAD_SEEK = 0x80100029U;
        public const uint E_INVALID_CHV = 0x8010002AU;
        public const uint E_UNKNOWN_RES_MNG = 0x8010002BU;
        public const uint E_NO_SUCH_CERTIFICATE = 0x8010002CU;
        public const uint E_CERTIFICATE_UNAVAILABLE = 0x8010002DU;
        public const uint E_NO_READERS_AVAILABLE = 0x8010002EU;
        public const uint E_COMM_DATA_LOST = 0x8010002FU;
        public const uint E_NO_KEY_CONTAINER = 0x80100030U;
        public const uint E_SERVER_TOO_BUSY = 0x80100031U;
        public const uint E_UNSUPPORTED_FEATURE = 0x8010001FU;
        public const uint F_INTERNAL_ERROR = 0x80100001U;
        public const uint F_COMM_ERROR = 0x80100013U;
        public const uint F_UNKNOWN_ERROR = 0x80100014U;
        public const uint W_UNSUPPORTED_CARD = 0x80100065U;
        public const uint W_UNRESPONSIVE_CARD = 0x80100066U;
        public const uint W_UNPOWERED_CARD = 0x80100067U;
        public const uint W_RESET_CARD = 0x80100068U;
        public const uint W_REMOVED_CARD = 0x80100069U;
        public const uint W_SECURITY_VIOLATION = 0x8010006AU;
        public const uint W_WRONG_CHV = 0x8010006BU;
        public const uint W_CHV_BLOCKED = 0x8010006CU;
        public const uint W_EOF = 0x8010006DU;
        public const uint W_CANCELLED_BY_USER = 0x8010006EU;
        public const uint W_CARD_NOT_AUTHENTICATED = 0x8010006FU;
        public const uint W_INSERTED_CARD = 0x8010006AU;
        #endregion definitions

        /// <summary>
        /// Declared as a class with sequential layout, so the marshaller passes it to SCardTransmit
        /// by reference with its fields in declared order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SCARD_IO_REQUEST
        {
            internal uint dwProtocol;       // Protocol identifier
            internal int cbPciLength;     // Protocol Control Inf Length

            public SCARD_IO_REQUEST()
            {
                dwProtocol = 0;
                cbPciLength = 0xFF;
            }
        }

        /// <summary>
        /// Control code handed to SCardControl for every command that SubCmdResp sends.
        /// </summary>
        const int IOCTL_PCSC_CCID_ESCAPE = 3225264;     // PCSC-Liteを経由してCCIDにデータスループットを呼び出すモード

        /// <summary>
        /// GetDevRecvData reads GENERIC_ERROR_STATUS_TAG and FELICA_RESPONSE_TAG, and SubCmdResp
        /// writes FELICA_COMMAND_TAG and TIMER_TAG. SUCCESS_SW is the only status IsSuccess
        /// accepts.
        /// </summary>
        const string GENERIC_ERROR_STATUS_TAG = "C0";   // C0のエラーステータス返却タグ
        const string FELICA_COMMAND_TAG = "95";         // FELICAコマンドタグ
        const string FELICA_RESPONSE_TAG = "97";        // FELICAレスポンスタグ
        const string TIMER_TAG = "5F46";                // タイマーバリュー設定タグ
        const string SUCCESS_SW = "9000";               // リーダー実行成功ステータス

        /// <summary>
        /// In SubCmdResp, each of these four-byte headers is followed by a one-byte length and then
        /// the data, all as hex text.
        /// </summary>
        const string MANAGE_SESSION_CMD = "FFC20000";   // SessionCommand
        const string TRANSPARENT_EXCHANGE_CMD = "FFC20001"; // TransparentCommand
        const string SWITCH_PROTOCOL_CMD = "FFC20002";  // SwitchProtocolCommand 

        /// <summary>
        /// Timeout in milliseconds for SCardGetStatusChange, so IsPresentCard waits at most 30 ms.
        /// </summary>
        const int GETSTSCHANGE_TIMER_VALUE = 30;

        /// <summary>
        /// Session payloads passed to SubCmdResp with MANAGESESSION. Each is two bytes long, so the
        /// length byte written before it is 02.
        /// </summary>
        const string START_TRANSPARENT_SESSION = "8100";    // SessionCommandのSTARTコード
        const string END_TRANSPARENT_SESSION = "8200";      // SessionCommandのENDコード
        const string TURN_OFF_RF_FIELD = "8300";            // SessionCommandのTURNOFFコード
        const string TURN_ON_RF_FIELD = "8400";             // SessionCommandのTURNONコード

        /// <summary>
        /// Four bytes long, so SubCmdResp writes the length 04 before it.
        /// </summary>
        const string SWITCH_PROTOCOL = "8F020300";      // SwitchProtocolCommand の 106kbps FELICAコード

        const string CMD_CODE_WRITE_WITHOUT_ENCRYPTION = "08";  // 非暗号データ書込コマンドコード
        const string CMD_CODE_READ_WITHOUT_ENCRYPTION = "06";   // 非暗号データ読出コマンドコード

        /// <summary>
        /// Set only by a successful SubConnect and cleared only by a successful SubDisconnect.
        /// Disconnect returns early while it is false.
        /// </summary>
        bool fConnect;

        /// <summary>
        /// strReader names the reader for SubConnect and IsPresentCard. pContext comes from
        /// SubEstablishContext and pCard from SubConnect, and each winscard call below takes one of
        /// them.
        /// </summary>
        string strReader;
        IntPtr pContext;
        IntPtr pCard;
        uint uiActiveProtocol;
        /// <summary>
        /// SendData holds the last command built by SubCmdResp and RecvData holds its reply, both
        /// as hex text with two characters per byte. RecvData is uppercase because it is written
        /// with X2.
        /// </summary>
        string strSendData;
        string strRecvData;

        public string SendData
        {
            get { return strSendData; }
            set { strSendData = value; }
        }

        public string RecvData
        {
            get { return strRecvData; }
            set { strRecvData = value; }
        }

        /// <summary>
        /// Tags known to FindTagData. The walk tries them in this order against the start of the
        /// remaining text and gives up at any position that begins with none of them. They are
        /// uppercase to match the X2 text in RecvData.
        /// </summary>
        string[] strTag = {
            "80",
            "81",
            "82",
            "83",
            "84",
            "8F",
            "C0",
            "90",
            "91",
            "92",
            "93",
            "94",
            "95",
            "96",
            "97",
            "5F46",
            "FF6D",
            "FF6E"
        };

        /// <summary>
        /// The context is established first because SubListReaders needs pContext. Reader names are
        /// appended to strarray, which is not cleared first. If listing fails, false is returned
        /// but the context is not released, so Finalize is still needed.
        /// </summary>
        public bool Initialize(List<string> strarray)
        {
            if (this.SubEstablishContext() != 0)
            {
                return false;
            }

            if (this.SubListReaders(strarray) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only stores the name; it takes effect at the next SubConnect or IsPresentCard call.
        /// </summary>
        public void SetReaderName(string strreader, [System.Runtime.CompilerServices.CallerFilePath]string strfilepath = "")
        {
            this.strReader = strreader;
        }

        // リーダー名を設定して接続する
        public bool SCardCtrl_ReaderConnect(string strreader)
        {
            this.SetReaderName(strreader);
            return this.Connect(GET_STATE_TIMEOUT);
        }

        /// <summary>
        /// Releases only the context. The card handle from Connect is closed by Disconnect, not
        /// here.
        /// </summary>
        public bool Finalize()
        {
            if (this.SubReleaseContext() != 0)
            {
                return false;
            }

            return true;
        }


        public bool IsPresentCard()
        {
            // One entry with dwCurrentState 0 (STATE_UNAWARE), so SCardGetStatusChange reports the
            // reader's current state rather than waiting for a change from a known state.
            SCARD_READERSTATE[] state = new SCARD_READERSTATE[1];

            state[0].cbAtr = 0;
            state[0].dwEventState = 0;
            state[0].pvUserData = IntPtr.Zero;
            state[0].dwCurrentState = 0;
            state[0].szReader = strReader;

            // Any non-zero code counts as no card, including a timeout after 30 ms or an unknown
            // reader name.
            if (this.SubGetStatusChange(state) != 0)
            {
                return false;
            }

            // Either the PRESENT bit (0x20) or the 0x8 bit counts as a card. For example, an event
            // state of 0x22 (CHANGED | PRESENT) returns true and 0x12 (CHANGED | EMPTY) returns
            // false.
            if ((state[0].dwEventState & STATE_PRESENT) == STATE_PRESENT || (state[0].dwEventState & STATE_UNAVAILABLE) == STATE_UNAVAILABLE)
            {
                // カードあり
                return true;
            }
            else
            {
                // カードなし
                return false;
            }
        }

        public bool Connect(int itimer)
        {
            // Opens the reader and sets fConnect; pCard from this call is used by each later step.
            if (this.SubConnect() != 0)
            {
                return false;
            }

            // Ends any open session without checking the result, so a failure here does not stop
            // Connect. Only the steps after this one are checked.
            this.SubCmdResp(SCARD_APDU_TYPE.MANAGESESSION, END_TRANSPARENT_SESSION, itimer);

            if (this.SubCmdResp(SCARD_APDU_TYPE.MANAGESESSION, START_TRANSPARENT_SESSION, itimer) != 0)
            {
                return false;
            }

            // Each step checks both the winscard code and the last four hex characters of the
            // reply, which must be 9000; a reply shorter than four characters fails. itimer has no
            // effect on these MANAGESESSION and SWITCHPROTOCOL commands, because SubCmdResp uses
            // it only for DATAEXCHANGE.
            string strRecv = this.GetDevRecvData();
            if (strRecv.Length < 4)
            {
                return false;
            }
            if (this.IsSuccess(strRecv.Substring(strRecv.Length - 4, 4)) == false)
            {
                return false;
            }

            // A failure from here on returns false while fConnect stays true and pCard stays open,
            // so Disconnect still runs its teardown.
            if (this.SubCmdResp(SCARD_APDU_TYPE.MANAGESESSION, TURN_OFF_RF_FIELD, itimer) != 0)
            {
                return false;
            }
            strRecv = this.GetDevRecvData();
            if (strRecv.Length < 4)
            {
                return false;
            }
            if (this.IsSuccess(strRecv.Substring(strRecv.Length - 4, 4)) == false)
            {
                return false;
            }

            if (this.SubCmdResp(SCARD_APDU_TYPE.MANAGESESSION, TURN_ON_RF_FIELD, itimer) != 0)
            {
                return false;
            }
            strRecv = this.GetDevRecvData();
            if (strRecv.Length < 4)
            {
                return false;
            }
            if (this.IsSuccess(strRecv.Substring(strRecv.Length - 4, 4)) == false)
            {
                return false;
            }

            // Sent as FFC20002 04 8F020300. Connect returns true only once this reply also ends in
            // 9000.
            if (this.SubCmdResp(SCARD_APDU_TYPE.SWITCHPROTOCOL, SWITCH_PROTOCOL, itimer) != 0)
            {
                return false;
            }
            strRecv = this.GetDevRecvData();
            if (strRecv.Length < 4)
            {
                return false;
            }
            if (this.IsSuccess(strRecv.Substring(strRecv.Length - 4, 4)) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reverses Connect: RF field off, end the session, then release the handle with
        /// LEAVE_CARD. A failure at either command step returns false with the handle still open
        /// and fConnect still true.
        /// </summary>
        public bool Disconnect(int itimer)
        {
            // 未接続時はOK返却
            if (this.IsConnect() == false)
            {
                return true;
            }

            // RFオフ
            if (this.SubCmdResp(SCARD_APDU_TYPE.MANAGESESSION, TURN_OFF_RF_FIELD, itimer) != 0)
            {
                return false;
            }
            string strRecv = this.GetDevRecvData();
            if (strRecv.Length < 4)
            {
                return false;
            }
            if (this.IsSuccess(strRecv.Substring(strRecv.Length - 4, 4)) == false)
            {
                return false;
            }

            // トランスペアレント終了
            if (this.SubCmdResp(SCARD_APDU_TYPE.MANAGESESSION, END_TRANSPARENT_SESSION, itimer) != 0)
            {
                return false;
            }
            strRecv = this.GetDevRecvData();
            if (strRecv.Length < 4)
            {
                return false;
            }
            if (this.IsSuccess(strRecv.Substring(strRecv.Length - 4, 4)) == false)
            {
                return false;
            }

            // デバイス切断
            if (this.SubDisconnect() != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns only whether SCardControl succeeded. The reader's own status stays in RecvData
        /// and has to be read through GetDevRecvData, checking its last four characters as Connect
        /// does.
        /// </summary>
        public bool CmdResp(SCARD_APDU_TYPE type, string strdata, int itimer)
        {
            if (this.SubCmdResp(type, strdata, itimer) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replies shorter than ten hex characters (five bytes) are returned unchanged. A reply
        /// that starts with C0 is rebuilt as the 97 tag's value followed by characters 6 to 9,
        /// which are the second and third value bytes of a C0 element with a one-byte length. For
        /// example, C0030090009703AABBCC9000 gives AABBCC9000, so its last four characters read
        /// 9000. Without a 97 tag, only those four characters are returned.
        /// </summary>
        public string GetDevRecvData()
        {
            // 返却タグで判定
            if (RecvData.Length < 10)
            {
                return RecvData;
            }
            if (RecvData.Substring(0, 2) == GENERIC_ERROR_STATUS_TAG)
            {
                return this.FindTagData(RecvData, FELICA_RESPONSE_TAG) + RecvData.Substring(6, 4);
            }

            return RecvData;
        }
        
        #region "WindowsAPI定義"
        /// <summary>
        /// Selects the header SubCmdResp writes. DATAEXCHANGE wraps the data in timer and command
        /// tags; the other two send it after a plain length byte.
        /// </summary>
        public enum SCARD_APDU_TYPE
        {
            DATAEXCHANGE = 0,
            MANAGESESSION,
            SWITCHPROTOCOL,
        }

        /// <summary>
        /// The Unicode char set marshals szReader as UTF-16 to match the Unicode
        /// SCardGetStatusChange import. rgbAtr is a fixed inline 36-byte array, matching the native
        /// structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SCARD_READERSTATE
        {
            internal string szReader;
            internal IntPtr pvUserData;
            internal uint dwCurrentState;
            internal uint dwEventState;
            internal uint cbAtr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
            internal byte[] rgbAtr;
        }

        /// <summary>
        /// P/Invoke declarations for winscard.dll and kernel32.dll. The imports marked
        /// CharSet.Unicode pass reader names as UTF-16.
        /// </summary>
        private class SafeNativeMethods
        {
            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardEstablishContext(uint dwScope,
                IntPtr pvReserved1,
                IntPtr pvReserved2,
                out IntPtr phContext);

            [DllImport("WinScard.dll", SetLastError = true)]
            public static extern uint SCardReleaseContext(IntPtr hContext);

            [DllImport("WinScard.dll", SetLastError = true)]
            public static extern uint SCardIsValidContext(IntPtr hContext);

            [DllImport("winscard.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint SCardConnect(IntPtr hContext,
                string szReader,
                uint dwShareMode,
                uint dwPreferredProtocols,
                ref IntPtr phCard,
                out uint dwActiveProtocol);

            [DllImport("WinScard.dll", SetLastError = true)]
            public static extern uint SCardReconnect(IntPtr hCard,
                uint dwShareMode,
                uint dwPreferredProtocols,
                uint dwInitialization,
                out uint dwActiveProtocol);

            [DllImport("WinScard.dll", SetLastError = true)]
            public static extern uint SCardDisconnect(IntPtr hCard, int dwDisposition);

            [DllImport("WinScard.dll", SetLastError = true)]
            public static extern uint SCardBeginTransaction(IntPtr hCard);

            [DllImport("WinScard.dll", SetLastError = true)]
            public static extern uint SCardEndTransaction(IntPtr hCard, int dwDisposition);

            [DllImport("WinScard.dll", SetLastError = true)]
            public static extern uint SCardStatus(IntPtr hCard, ref string mszReaderName, ref IntPtr pcchReaderLen, ref IntPtr pdwState, ref IntPtr pdwProtocol, ref byte[] pbAtr, ref IntPtr pcbAtrLen);

            [DllImport("winscard.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint SCardGetStatusChange(IntPtr hContext,
                int dwTimeout,
                [In, Out] SCARD_READERSTATE[] rgReaderStates,
                int cReaders);

            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardControl(IntPtr hCard,
                int dwControlCode,
                byte[] pbSendBuffer,
                int cbSendLength,
                byte[] pbRecvBuffer,
                int cbRecvLength,
                ref int lpBytesReturned);


            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardTransmit(IntPtr hCard, IntPtr pioSendPci,
                byte[] pbSendBuffer, int cbSendLength, SCARD_IO_REQUEST pioRecvPci,
                byte[] pbRecvBuffer, ref int pcbRecvLength);

            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardListReaderGroups(IntPtr hContext,
                byte[] mszGroups,
                byte[] mszReaders,
                ref int pcchReaders);

            /// <summary>
            /// This Unicode import counts pcchReaders in UTF-16 characters, not bytes, which is why
            /// SubListReaders doubles it when sizing its byte buffer.
            /// </summary>
            [DllImport("winscard.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            public static extern uint SCardListReaders(IntPtr hContext,
                byte[] mszGroups,
                byte[] mszReaders,
                ref uint pcchReaders);

            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardFreeMemory(IntPtr hContext,
                IntPtr pvMem);

            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardCancel(IntPtr hContext);

            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardGetAttrib(IntPtr hCard, uint dwAttrId, byte[] pbAttr, ref uint pcbAttrLen);

            [DllImport("winscard.dll", SetLastError = true)]
            public static extern uint SCardSetAttrib(IntPtr hCard, uint dwAttrId, byte[] pbAttr, uint cbAttrLen);

            //ライブラリをハンドルに取り込む
            [DllImport("kernel32.dll", SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr LoadLibrary(string lpFileName);

            //ハンドルで指定したライブラリを解放する
            [DllImport("kernel32.dll", SetLastError = true)]
            public static extern bool FreeLibrary(IntPtr handle);

            // 指定されたライブラリに関数があるのかを確認する
            [DllImport("kernel32.dll", SetLastError = true, BestFitMapping = false, ThrowOnUnmappableChar = true)]
            public static extern IntPtr GetProcAddress(IntPtr handle, string procName);

            /// <summary>
            /// The private constructor keeps the class from being instantiated from outside; it
            /// only groups static externs.
            /// </summary>
            private SafeNativeMethods()
            {
            }
        }
        #endregion

        /// <summary>
        /// Reflects fConnect, which follows the result of the winscard handle calls rather than the
        /// session commands. It stays true after SubConnect even if later Connect steps fail.
        /// </summary>
        public bool IsConnect()
        {
            return this.fConnect;
        }

        /// <summary>
        /// Accepts exactly the four characters 9000 and is case-sensitive. For example, 9000
        /// passes, while 6A81, 900 and 90001 fail.
        /// </summary>
        public bool IsSuccess(string strstatus)
        {
            // 比較文字数の確認
            if (strstatus.Length != 4)
            {
                return false;
            }

            if (strstatus != SUCCESS_SW)
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// The array is passed for both input and output, so dwEventState is written back into the
        /// caller's array. cReaders is fixed at 1.
        /// </summary>
        uint SubGetStatusChange(SCARD_READERSTATE[] preaderstate)
        {
            uint uiRetValue;

            uiRetValue = SafeNativeMethods.SCardGetStatusChange(this.pContext, GETSTSCHANGE_TIMER_VALUE, preaderstate, 1);

            return uiRetValue;
        }

        /// <summary>
        /// The new context is written straight into pContext through the out parameter; the other
        /// Sub* calls use whatever value is there.
        /// </summary>
        uint SubEstablishContext()
        {
            uint uiScope;
            uint uiRetValue;

            uiScope = SCOPE_USER;

            uiRetValue = SafeNativeMethods.SCardEstablishContext(uiScope, IntPtr.Zero, IntPtr.Zero, out this.pContext);

            return uiRetValue;
        }

        uint SubReleaseContext()
        {
            uint uiRetValue;

            uiRetValue = SafeNativeMethods.SCardReleaseContext(this.pContext);

            return uiRetValue;
        }

        /// <summary>
        /// Two-call pattern: the first call, with a null buffer, reports the size; the second fills
        /// a buffer of that many characters times two bytes. The result is a multi-string: each
        /// name ends in a null character and the whole list ends in one more.
        /// </summary>
        uint SubListReaders(List<string> pstrarray)
        {
            uint uiRetValue;
            uint uiLpBytesReturned = 0;

            uiRetValue = SCard.SafeNativeMethods.SCardListReaders(this.pContext, null, null, ref uiLpBytesReturned);

            // Any failure is returned before a buffer is allocated, and the list is left
            // untouched.
            if (uiRetValue != S_SUCCESS)
            {
                return uiRetValue;
            }

            byte[] bOutBuffer = new byte[uiLpBytesReturned * 2];

            uiRetValue = SCard.SafeNativeMethods.SCardListReaders(this.pContext, null, bOutBuffer, ref uiLpBytesReturned);

            if (uiRetValue != S_SUCCESS)
            {
                return uiRetValue;
            }

            string strOutBuffer = System.Text.Encoding.Unicode.GetString(bOutBuffer);
            int iLength = strOutBuffer.Length;

            // Worked example for A\0B\0\0 (five characters): the first pass adds A and leaves
            // B\0\0 with iLength 3. The second pass adds B and leaves \0 with iLength 1. The third
            // pass sees the leading null and stops.
            while (iLength > 0)
            {
                if (strOutBuffer[0] == 0x00)
                {
                    // null文字（最後の2バイト）まで来たら終了
                    break;
                }

                int idx = strOutBuffer.IndexOf('\0');   // NULL文字（終端）位置までの文字数取得
                string strMember = strOutBuffer.Substring(0, idx);  // 0から（idx-1）文字数分のサブ文字列取得
                pstrarray.Add(strMember);   // 格納

                iLength = iLength - (strMember.Length + 1);     // 残り文字数 - (文字列長 + NULL文字)
                strOutBuffer = strOutBuffer.Substring(idx + 1, iLength);    // サブ文字列として取り出し
            }

            return uiRetValue;
        }

        uint SubConnect()
        {
            uint uiRetValue;

            this.uiActiveProtocol = PROTOCOL_UNDEFINED;

            // Direct share with no preferred protocol opens the reader for SCardControl commands;
            // pCard receives the handle.
            uiRetValue = SCard.SafeNativeMethods.SCardConnect(this.pContext,
                                                                strReader,
                                                                SHARE_DIRECT,
                                                                PROTOCOL_UNSET,
                                                                ref this.pCard,
                                                                out this.uiActiveProtocol);

            // fConnect changes only on success, so a failed connect leaves the previous value.
            if (uiRetValue == 0)
            {
                this.fConnect = true;
            }

            return uiRetValue;
        }

        uint SubDisconnect()
        {
            uint uiRetValue;

            // LEAVE_CARD leaves the card as it is. fConnect is cleared only if the call succeeds,
            // so a failed disconnect still reports connected.
            uiRetValue = SafeNativeMethods.SCardDisconnect(this.pCard, LEAVE_CARD);

            if (uiRetValue == 0)
            {
                this.fConnect = false;
            }

            return uiRetValue;
        }

        /// <summary>
        /// Builds the command as hex text in SendData, converts it to bytes, sends it through
        /// SCardControl with the escape code and stores the reply as hex in RecvData. strdata must
        /// be hex with an even length. Length bytes are written with X2, so they stay one byte only
        /// up to 255, which for DATAEXCHANGE means at most 246 data bytes.
        /// </summary>
        uint SubCmdResp(SCARD_APDU_TYPE type, string strdata, int itimer)
        {
            int iSendDataLength;
            uint uiRetValue = S_SUCCESS;

            int itimervalue = itimer * 1000;    // データ引数はmSec単位なので、それに合わせる

            // コマンドデータ作成部
            switch (type)
            {
                // セッションコマンドの場合
                case SCARD_APDU_TYPE.MANAGESESSION:

                    SendData = MANAGE_SESSION_CMD;

                    // Example: END_TRANSPARENT_SESSION (8200, two bytes) produces FFC20000 02
                    // 8200.
                    SendData += (strdata.Length / 2).ToString("X2");
                    SendData += strdata;

                    break;

                // プロトコル設定コマンドの場合
                case SCARD_APDU_TYPE.SWITCHPROTOCOL:

                    SendData = SWITCH_PROTOCOL_CMD;

                    SendData += (strdata.Length / 2).ToString("X2");
                    SendData += strdata;

                    break;

                // データ通信コマンドの場合
                case SCARD_APDU_TYPE.DATAEXCHANGE:

                    // The 9 extra bytes are the timer element (2 tag bytes, 1 length byte, 4 value
                    // bytes) plus the command tag and its length byte. For example, a 10-byte
                    // command gives a length of 19 = 0x13.
                    SendData = TRANSPARENT_EXCHANGE_CMD;

                    // タグ長さデータはタグの長さやタイマータグ含めた総バイト数
                    SendData += ((strdata.Length / 2) + 9).ToString("X2");

                    // タイムアウトタグ属性
                    SendData += TIMER_TAG;
                    // The four-byte value is written lowest byte first. For example, itimer 1
                    // gives 1000 = 0x000003E8, written as E8 03 00 00.
                    SendData += "04";
                    SendData += (itimervalue & 0x000000FF).ToString("X2");
                    SendData += ((itimervalue & 0x0000FF00) / 0x0100).ToString("X2");
                    SendData += ((itimervalue & 0x00FF0000) / 0x00010000).ToString("X2");
                    SendData += ((itimervalue & 0xFF000000) / 0x01000000).ToString("X2");

                    // FELICAコマンドタグ属性
                    SendData += FELICA_COMMAND_TAG;
                    SendData += (strdata.Length / 2).ToString("X2");
                    SendData += strdata;

                    break;

                // An unknown enum value returns before SendData or RecvData is changed, so both
                // keep the previous command's values.
                default:
                    return E_INVALID_PARAMETER;
            }

            // Each pair of hex characters becomes one byte. int.Parse throws on any non-hex
            // character, and an odd trailing character is dropped because Length / 2 rounds down.
            iSendDataLength = (SendData.Length / 2);
            byte[] bSendBuffer = new byte[iSendDataLength];
            for (int cnt = 0; cnt < iSendDataLength; cnt++)
            {
                bSendBuffer[cnt] = (byte)int.Parse(SendData.Substring((cnt * 2), 2), System.Globalization.NumberStyles.HexNumber);
            }

            uiRetValue = 0;

            // Room for up to MAX_BUFFER_SIZE (264) reply bytes. iRetVal starts at 0 and receives
            // the number of bytes written.
            byte[] bRecvBuffer = new byte[MAX_BUFFER_SIZE];
            int iRecvBufferSize = bRecvBuffer.Length;

            int iRetVal = 0;

            // 送受信
            uiRetValue = SCard.SafeNativeMethods.SCardControl(this.pCard,
                                                                IOCTL_PCSC_CCID_ESCAPE,
                                                                bSendBuffer,
                                                                iSendDataLength,
                                                                bRecvBuffer,
                                                                iRecvBufferSize,
                                                                ref iRetVal);

            // コマンド結果作成部

            RecvData = "";
            // RecvData is rebuilt for every command sent, even when SCardControl returns an error.
            // With iRetVal 0 it becomes empty, and GetDevRecvData then returns it as is.
            for (int cnt = 0; cnt < iRetVal; cnt++)
            {
                RecvData += bRecvBuffer[cnt].ToString("X2");
            }

            return uiRetValue;
        }

        // BERタグで指定したデータの抽出
        private string FindTagData(string strsrc, string strtag)
        {
            // Works on hex text with two characters per byte and returns the requested tag's value
            // as hex. It returns an empty string when the tag is not in strTag, when an unknown
            // tag or a short length is met, or when the text ends without the tag.
            bool fResult = false;

            // サポートしているBERタグか？
            for (int cnt = 0; cnt < this.strTag.Length; cnt++)
            {
                if (strtag == this.strTag[cnt])
                {
                    fResult = true;
                    break;
                }
            }

            if (!fResult)
            {
                return "";
            }

            string strWork1;
            strWork1 = strsrc;

            // Each pass looks for a known tag at the start of strWork1, then either returns its
            // value or cuts off the whole element and loops.
            do
            {
                fResult = false;
                for (int cnt = 0; cnt < this.strTag.Length; cnt++)
                {
                    int iLength = this.strTag[cnt].Length;

                    // タグ発見
                    if (strWork1.Length >= iLength && strWork1.Substring(0, iLength) == this.strTag[cnt])
                    {
                        // 長さが足りてるか？
                        if (strWork1.Length < iLength + 2)
                        {
                            return "";
                        }

                        // 長さ取り出し
                        int iDataLength = Int32.Parse(strWork1.Substring(iLength, 2), System.Globalization.NumberStyles.HexNumber);

                        // 拡張長さかどうか
                        int iExLength = 0;
                        // Long form: a length byte with the top bit set and low bits below 5 means
                        // that many following bytes hold the length; 0x85 and above count as plain
                        // lengths. For example, 95 81 C8 gives iExLength 1 and a length of 0xC8 =
                        // 200 bytes, with the value starting at character 2 + (1 + 1) * 2 = 6.
                        if (((iDataLength & 0x80) != 0) && ((iDataLength & 0x7F) < 5))
                        {
                            iExLength = iDataLength & 0x7F;

                            // 長さが足りてるか？
                            if (strWork1.Length < (iLength + 2 + (iExLength * 2)))
                            {
                                return "";
                            }
                            iDataLength = Int32.Parse(strWork1.Substring((iLength + 2), (iExLength * 2)), System.Globalization.NumberStyles.HexNumber);
                        }

                        // 指定タグのデータを返却までループ
                        if (strtag == this.strTag[cnt])
                        {
                            // The offset iLength + (iExLength + 1) * 2 skips the tag, the length
                            // byte and any extra length bytes.
                            if (strWork1.Length < (iLength + ((iExLength + 1) * 2) + (iDataLength * 2)))
                            {
                                return "";
                            }
                            return strWork1.Substring((iLength + ((iExLength + 1) * 2)), (iDataLength * 2));
                        }
                        else
                        {
                            if (strWork1.Length < (iLength + ((iExLength + 1) * 2) + (iDataLength * 2)))
                            {
                                return "";
                            }
                            // Cuts off the tag, length and value, so the next pass starts at the
                            // following element. For example, in C0030090009703AABBCC the first
                            // pass drops C003009000 and the second finds 97.
                            strWork1 = strWork1.Substring((iLength + ((iExLength + 1) * 2) + (iDataLength * 2)));
                            fResult = true;
                            break;
                        }
                    }
                }

                // No known tag at this position, so the search ends.
                if (!fResult)
                {
                    return "";
                }

            } while (strWork1.Length > 0);

            // Reached when the text is used up without meeting the requested tag.
            return "";
        }

    }
}
