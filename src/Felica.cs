/*
 * Builds hex-string card commands and sends them through an SCard instance with retries. The IDm
 * setter extracts an 8-byte identifier from a polling response and keeps it only when it starts
 * with a fixed prefix. The read and write commands embed that stored IDm, so polling and IDm
 * assignment are expected before reading or writing. Each send method repeats CmdResp until the
 * last four hex characters of the response pass IsSuccess or the retries run out, and returns the
 * last response through its out parameter.
 */
namespace VellaLia
{
    internal class Felica
    {

        private SCard cSCard;

        public Felica(SCard cscard)
        {
            this.cSCard = cscard;
        }

        private const string POLLING_FELICA_CMD = "0600FEE10100";
        private const string IDM_FELICAPLUG_TERUMO = "03FE0011";

        private string strIDm;

        public string IDm
        {
            get
            {
                return strIDm;
            }
            set
            {
                // Input shorter than 20 hex characters clears the IDm. Otherwise characters 4 to
                // 19 are taken, and the value is kept only if its first 8 characters equal the
                // prefix constant; if not, it is cleared to empty.
                if (value.Length < 20)
                {
                    strIDm = "";
                    return;
                }

                strIDm = value.Substring(4, 16);

                if (strIDm.Substring(0, 8) != IDM_FELICAPLUG_TERUMO)
                {
                    strIDm = "";
                }
            }
        }

        public bool Polling(int iretry, int itimer, int iinterval, out string strrcv)
        {
            bool blnPolling = false;

            strrcv = "";
            // A failed send or a response under 4 characters counts as failure. Success returns at
            // once without waiting, while each failed attempt waits iinterval ms. With iretry 0
            // the loop never runs, and false is returned with an empty response.
            for (int i = 0; i < iretry; i++)
            {
                blnPolling = cSCard.CmdResp(SCard.SCARD_APDU_TYPE.DATAEXCHANGE, GetPollingCMD(), itimer);
                strrcv = cSCard.GetDevRecvData();
                if (blnPolling == false || strrcv.Length < 4)
                {
                    blnPolling = false;
                    System.Threading.Thread.Sleep(iinterval);
                }
                else
                {
                    //コマンド結果の確認
                    if (cSCard.IsSuccess(strrcv.Substring(strrcv.Length - 4, 4)) == false)
                    {
                        blnPolling = false;
                    }
                    else
                    {
                        blnPolling = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(iinterval);
                }
            }

            return blnPolling;

        }

        public bool WriteWithoutEncryptionCMD(string strdata, int iretry, int itimer, int iinterval, out string strrcv)
        {
            bool blnWrite = false;

            strrcv = "";
            // Same retry pattern as Polling, rebuilding the write command on each attempt from
            // strdata and the current IDm.
            for (int i = 0; i < iretry; i++)
            {
                blnWrite = cSCard.CmdResp(SCard.SCARD_APDU_TYPE.DATAEXCHANGE, GetWriteWithoutEncryptionCMD(strdata), itimer);
                strrcv = cSCard.GetDevRecvData();
                if (blnWrite == false || strrcv.Length < 4)
                {
                    blnWrite = false;
                    System.Threading.Thread.Sleep(iinterval);
                }
                else
                {
                    //コマンド結果の確認
                    if (cSCard.IsSuccess(strrcv.Substring(strrcv.Length - 4, 4)) == false)
                    {
                        blnWrite = false;
                    }
                    else
                    {
                        blnWrite = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(iinterval);
                }
            }

            return blnWrite;

        }

        public bool ReadWithoutEncryptionCMD(int iblockcnt, int iretry, int itimer, int iinterval, out string strrcv)
        {
            bool blnRead = false;

            strrcv = "";
            // Same retry pattern, requesting blocks 0 to iblockcnt-1.
            for (int i = 0; i < iretry; i++)
            {
                blnRead = cSCard.CmdResp(SCard.SCARD_APDU_TYPE.DATAEXCHANGE, GetReadWithoutEncryptionCMD(iblockcnt), itimer);
                strrcv = cSCard.GetDevRecvData();
                if (blnRead == false || strrcv.Length < 4)
                {
                    blnRead = false;
                    System.Threading.Thread.Sleep(iinterval);
                }
                else
                {
                    //コマンド結果の確認
                    if (cSCard.IsSuccess(strrcv.Substring(strrcv.Length - 4, 4)) == false)
                    {
                        blnRead = false;
                    }
                    else
                    {
                        blnRead = true;
                        break;
                    }
                    System.Threading.Thread.Sleep(iinterval);
                }
            }

            return blnRead;

        }

        public string GetBlockDataFromReadWOEncryptionResp(string strresp)
        {

            // Drops the first 26 hex characters (13 bytes) of the response and returns the rest; a
            // shorter response gives an empty string.
            if (strresp.Length < 26)
            {
                return "";
            }

            return strresp.Substring(26);

        }

        private string GetPollingCMD()
        {
            return POLLING_FELICA_CMD;
        }

        private string GetWriteWithoutEncryptionCMD(string strdata)
        {

            //16バイトブロックへの書込み
            int iCnt;
            // The block count is the data length in 32-hex-character (16-byte) units, rounded up,
            // so 40 hex characters give 2 blocks.
            if (strdata.Length % (16 * 2) != 0)
            {
                iCnt = strdata.Length / (16 * 2) + 1;
            }
            else
            {
                iCnt = strdata.Length / (16 * 2);
            }
            // The leading length byte counts the whole command including itself: 6 fixed bytes,
            // the IDm bytes, 2 per block-list entry and 16 per block. With an 8-byte IDm and 2
            // blocks that is 6+8+4+32 = 50, written "32". strIDm is null until IDm is assigned, so
            // its Length would throw before then.
            string strRet = (6 + strIDm.Length / 2 + iCnt * 2 + iCnt * 16).ToString("X2");
            strRet += "08";
            strRet += strIDm;
            strRet += "010900";
            strRet += iCnt.ToString("X2");
            // Each block-list entry is "80" followed by the block index, so blocks are numbered
            // from 0.
            for (int i = 0; i < iCnt; i++)
            {
                strRet += "80";
                strRet += i.ToString("X2");
            }
            string strTemp = strdata;
            // The data is right-padded with '0' characters to a whole number of blocks, so 40
            // characters become 64.
            while (strTemp.Length % (16 * 2) != 0)
            {
                strTemp += "0";
            }
            strRet += strTemp;


            return strRet;
        }

        private string GetReadWithoutEncryptionCMD(int iblockcnt)
        {

            //16バイトブロックからの読込み
            string strRet = (6 + strIDm.Length / 2 + iblockcnt * 2).ToString("X2");
            // The length byte above counts 6 fixed bytes, the IDm and 2 bytes per requested block;
            // with an 8-byte IDm and one block it is 16, written "10".
            strRet += "06";
            strRet += strIDm;
            strRet += "010B00";
            strRet += iblockcnt.ToString("X2");
            for (int i = 0; i < iblockcnt; i++)
            {
                strRet += "80";
                strRet += i.ToString("X2");
            }

            return strRet;
        }

    }
}
