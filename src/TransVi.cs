/*
 * Builds, sends and checks hex-string packets carried through the Felica object's unencrypted
 * block write and read commands. Each outgoing packet starts with a handle byte, a packet-header
 * byte and a 16-bit field holding a 3-bit sequence number above a 12-bit length, and ends with a
 * CRC16. Regist, Release and Extended each write one command and read back the reply, and Extended
 * keeps sending acknowledgements until a packet with the end flag arrives. IncrementHandleNo
 * should be called before a new exchange, because the handle starts at 0 and resetting it also
 * restarts the sequence. The remaining public helpers pull fields out of received packets and
 * convert timestamps to and from a packed count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VellaLia
{
    class TransVi
    {
        /// <summary>
        /// Bit flags in packet header 2, the second byte of every packet; a clear data bit marks a
        /// control packet carrying ACK or NAK.
        /// </summary>
        private const uint PACKET_HEAD2_TOP = 0x80;
        private const uint PACKET_HEAD2_END = 0x40;
        private const uint PACKET_HEAD2_DATA = 0x20;
        /// <summary>
        /// Message header 1 sits at byte 4 of a data packet and combines the request bit with an
        /// operation code.
        /// </summary>
        private const uint MSG_HEAD1_REQ = 0x80;
        private const uint MSG_HEAD1_READ = 0x01;
        private const uint MSG_HEAD1_REGIST = 0x04;
        private const uint MSG_HEAD1_RELEASE_OK = 0x05;
        private const uint MSG_HEAD1_RELEASE_NG = 0x06;
        private const uint RFIELD1_ACK = 0x00;
        private const uint RFIELD1_NAK = 0x01;
        private const uint POLYNOMIAL = 0x1021; // For CRCCCITT

        /// <summary>
        /// Starts at 0, so packets carry handle 00 until IncrementHandleNo is first called.
        /// </summary>
        private int iHandleNo;
        /// <summary>
        /// Starts at -1 so the first IncrementSeqNo yields 0.
        /// </summary>
        private int iSeqNo = -1;
        private Felica cFelica;

        public TransVi(Felica cfelica)
        {
            cFelica = cfelica;
        }
        /// <summary>
        /// Cycles the handle through 1 to 0x7f and restarts the sequence so the next built command
        /// uses sequence 0.
        /// </summary>
        public void IncrementHandleNo()
        {
            if (iHandleNo == 0x7f)
            {
                iHandleNo = 1;
            }
            else
            {
                iHandleNo++;
            }
            iSeqNo = -1;
        }
        /// <summary>
        /// Writes the registration packet, then reads back with a count of 12; strrcv ends up
        /// holding the raw read response, or the write response if the write failed.
        /// </summary>
        public bool Regist(int iretry, int itimer, int iinterval, out string strrcv)
        {
            if (!cFelica.WriteWithoutEncryptionCMD(GetRegistCMD(), iretry, itimer, iinterval, out strrcv))
            {
                return false;
            }
            if (!cFelica.ReadWithoutEncryptionCMD(12, iretry, itimer, iinterval, out strrcv))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same write-then-read exchange as Regist; fsuccess picks the release OK or release NG
        /// operation code.
        /// </summary>
        public bool Release(bool fsuccess, int iretry, int itimer, int iinterval, out string strrcv)
        {
            if (!cFelica.WriteWithoutEncryptionCMD(GetReleaseCMD(fsuccess), iretry, itimer, iinterval, out strrcv))
            {
                return false;
            }
            if (!cFelica.ReadWithoutEncryptionCMD(12, iretry, itimer, iinterval, out strrcv))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Rebuilds strorgcmd with the current handle, next sequence and a fresh CRC, then loops.
        /// ifretry goes to each Felica call, while itretry caps how many NAK replies are tolerated.
        /// Every accepted raw response is appended to liststrrcv, and true is returned once a
        /// packet with the end flag arrives.
        /// </summary>
        public bool Extended(string strorgcmd, int ifretry, int itretry, int itimer, int iinterval, List<string> liststrrcv)
        {
            string     strcmd = GetModifiedCMD(strorgcmd);
            string     strrcv = "";
            bool       fret;
            int        iseq = 0;
            int        itry = itretry;

            // A continue inside this do-while jumps to the while test, so setting fret before
            // continue is what makes the loop resend.
            do
            {
                if (!cFelica.WriteWithoutEncryptionCMD(strcmd, ifretry, itimer, iinterval, out strrcv))
                {
                    return false;
                }
                if (!cFelica.ReadWithoutEncryptionCMD(12, ifretry, itimer, iinterval, out strrcv))
                {
                    return false;
                }
                fret = false;
                string strtransvi = cFelica.GetBlockDataFromReadWOEncryptionResp(strrcv);
                // Twelve hex characters is six bytes, the smallest packet holding the header, one
                // 2-byte field and the CRC.
                if (strtransvi.Length < 12)
                {
                    return false;
                }
                if (!(IsCorrectCRC(strtransvi)))
                {
                    return false;
                }
                // Byte 1 of the reply is packet header 2, parsed from hex characters 2 and 3.
                byte bpkthead2 = (byte)int.Parse(strtransvi.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                if (IsControl(bpkthead2))
                {
                    byte brfield1 = (byte)int.Parse(strtransvi.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
                    if (!(IsAck(brfield1)))
                    {
                        // On NAK the same strcmd is resent unchanged, which is the original
                        // command or the last ACK.
                        itry--;
                        if (itry <= 0)
                        {
                            return false;
                        }
                        fret = true;
                        continue;
                    }
                }
                else
                {
                    byte bmsghead1 = (byte)int.Parse(strtransvi.Substring(8, 2), System.Globalization.NumberStyles.HexNumber);
                    // Only on the first exchange, while strcmd is not yet the ACK, does a
                    // read-request reply have to echo the original command's DN byte.
                    if (strcmd != GetACKCMD() && IsReadReq(bmsghead1) && GetDN(strtransvi) != GetDN(strorgcmd))
                    {
                        return false;
                    }
                }

                // The raw Felica response is stored, not the extracted block data, so callers must
                // extract it again.
                liststrrcv.Add(strrcv);
                if (!IsEndData(bpkthead2))
                {
                    // The low five bits of each non-final packet must count 0, 1, 2 and so on;
                    // after 0x1f the expected value wraps to 0.
                    if ((bpkthead2 & 0x1f) != iseq)
                    {
                        return false;
                    }
                    iseq += 1;
                    if (iseq == 0x20)
                    {
                        iseq = 0;
                    }
                    // Each later round sends an ACK built with the current sequence number, which
                    // is not incremented for ACKs.
                    strcmd = GetACKCMD();
                    fret = true;
                }
            } while (fret);
            return true;
        }
        /// <summary>
        /// Reverses EncodeTime by treating every month as 31 days and adding 2000 to the year. For
        /// example, 35006707 gives 35006706 after subtracting 1, which splits into 1 year, 1 month,
        /// 2 days, 4 hours, 5 minutes and 6 seconds, producing 2001/02/03 04:05:06.
        /// </summary>
        public string DecodeTime(int icomp)
        {
            int iremain = icomp;
            string strret = (((iremain - 1) / (31 * 12 * 24 * 60 * 60)) + 2000).ToString("D4") + "/";
            iremain = (iremain - 1) % (31 * 12 * 24 * 60 * 60);
            strret += ((iremain / (31 * 24 * 60 * 60)) + 1).ToString("D2") + "/";
            iremain %= (31 * 24 * 60 * 60);
            strret += ((iremain / (24 * 60 * 60)) + 1).ToString("D2") + " ";
            iremain %= (24 * 60 * 60);
            strret += (iremain / (60 * 60)).ToString("D2") + ":";
            iremain %= (60 * 60);
            strret += (iremain / (60)).ToString("D2") + ":";
            iremain %= (60);
            strret += iremain.ToString("D2");
            return strret;
        }
        /// <summary>
        /// Minute-resolution form of DecodeTime. For example, 583446 becomes 583445 after
        /// subtracting 1, which decodes to 2001/02/03 04:05.
        /// </summary>
        public string DecodeTimeWOSec(int icomp)
        {
            int iremain = icomp;
            string strret = (((iremain - 1) / (31 * 12 * 24 * 60)) + 2000).ToString("D4") + "/";
            iremain = (iremain - 1) % (31 * 12 * 24 * 60);
            strret += ((iremain / (31 * 24 * 60)) + 1).ToString("D2") + "/";
            iremain %= (31 * 24 * 60);
            strret += ((iremain / (24 * 60)) + 1).ToString("D2") + " ";
            iremain %= (24 * 60);
            strret += (iremain / (60)).ToString("D2") + ":";
            iremain %= (60);
            strret += iremain.ToString("D2");
            return strret;
        }
        /// <summary>
        /// Packs the time as seconds in a calendar of 31-day months counted from year%100, plus 1.
        /// For example, 2001/02/03 04:05:06 gives 32140800 + 2678400 + 172800 + 14400 + 300 + 6 + 1
        /// = 35006707, returned as eight hex digits.
        /// </summary>
        public string EncodeTime(DateTime dtsrc)
        {
            int iremain;
            iremain =  dtsrc.Year % 100 * 24 * 60 * 60 * 31 * 12;
            iremain += (dtsrc.Month - 1) * 24 * 60 * 60 * 31;
            iremain += (dtsrc.Day - 1) * 24 * 60 * 60;
            iremain += dtsrc.Hour * 60 * 60;
            iremain += dtsrc.Minute * 60;
            iremain += dtsrc.Second;
            iremain += 1;
            return iremain.ToString("X8");
        }
        /// <summary>
        /// Minute-resolution form of EncodeTime. For example, 2001/02/03 04:05 gives 535680 + 44640
        /// + 2880 + 240 + 5 + 1 = 583446.
        /// </summary>
        public string EncodeTimeWOSec(DateTime dtsrc)
        {
            int iremain;
            iremain = dtsrc.Year % 100 * 24 * 60 * 31 * 12;
            iremain += (dtsrc.Month - 1) * 24 * 60 * 31;
            iremain += (dtsrc.Day - 1) * 24 * 60;
            iremain += dtsrc.Hour *  60;
            iremain += dtsrc.Minute;
            iremain += 1;
            return iremain.ToString("X8");
        }
        /// <summary>
        /// Returns the payload as hex, or an empty string when the packet is too short for its
        /// length field.
        /// </summary>
        public string GetDVData(string strtransvi)
        {
            if(strtransvi.Length < 8)
            {
                return "";
            }
            // The low 12 bits of bytes 2 and 3 are the length; the top three bits are the sequence
            // number.
            int isize = int.Parse(strtransvi.Substring(4, 4), System.Globalization.NumberStyles.HexNumber) & 0xfff;
            // A packet with the top flag set has five extra header bytes before the payload, which
            // therefore starts at byte 9 and is size-5 bytes long; other packets carry size bytes
            // from byte 4.
            if ((int.Parse(strtransvi.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) & 0x80) != 0)
            {
                if(isize <= 5)
                {
                    return "";
                }
                if (strtransvi.Length < (9 + isize - 5) * 2)
                {
                    return "";
                }
                return strtransvi.Substring(9 * 2, (isize - 5) * 2);
            }
            else
            {
                if (strtransvi.Length < (4 + isize) * 2)
                {
                    return "";
                }
                return strtransvi.Substring(4 * 2, isize * 2);
            }
        }
        /// <summary>
        /// Like GetDVData, but a top packet skips only two extra bytes, so the field starts at byte
        /// 6 and is size-2 bytes long.
        /// </summary>
        public string GetDataField(string strtransvi)
        {
            if (strtransvi.Length < 8)
            {
                return "";
            }
            int isize = int.Parse(strtransvi.Substring(4, 4), System.Globalization.NumberStyles.HexNumber) & 0xfff;
            if ((int.Parse(strtransvi.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) & 0x80) != 0)
            {
                if (isize <= 2)
                {
                    return "";
                }
                if (strtransvi.Length < (6 + isize - 2) * 2)
                {
                    return "";
                }
                return strtransvi.Substring(6 * 2, (isize - 2) * 2);
            }
            else
            {
                if (strtransvi.Length < (4 + isize) * 2)
                {
                    return "";
                }
                return strtransvi.Substring(4 * 2, isize * 2);
            }
        }
        /// <summary>
        /// Only top packets are searched; byte 5 gives the entry count, and entries start at byte
        /// 6.
        /// </summary>
        public string GetDVDataForDN(string strtransvi, string strdn)
        {
            if (strtransvi.Length < 8)
            {
                return "";
            }
            int isize = int.Parse(strtransvi.Substring(4, 4), System.Globalization.NumberStyles.HexNumber) & 0xfff;
            if ((int.Parse(strtransvi.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) & 0x80) == 0)
            {
                return "";
            }
            if (isize <= 5)
            {
                return "";
            }
            if (strtransvi.Length < (6 * 2))
            {
                return "";
            }
            int inum = int.Parse(strtransvi.Substring(10, 2), System.Globalization.NumberStyles.HexNumber);
            if (strtransvi.Length < (10 * 2))
            {
                return "";
            }
            string strdv = strtransvi.Substring(6 * 2);
            for (int ii = 0; ii < inum && strdv.Length >= 4; ii ++)
            {
                // Each entry is a 2-byte size, a 1-byte DN and then size data bytes. For example,
                // "000203ABCD" has size 2, DN "03" and data "ABCD", and the next entry starts 10
                // characters later.
                int idvsize = int.Parse(strdv.Substring(0, 4), System.Globalization.NumberStyles.HexNumber);
                if (strdv.Length < (3 + idvsize) * 2)
                {
                    return "";
                }
                // The DN match is a plain string comparison, so strdn must use the same hex letter
                // case as the packet.
                if (strdv.Substring(2 * 2, 2) == strdn)
                {
                    return strdv.Substring(3 * 2, idvsize * 2);
                }
                strdv = strdv.Substring((3 + idvsize) * 2);
            }
            return "";
        }
        /// <summary>
        /// With handle 1 and sequence 0 this builds "01E00002" "8400" followed by the CRC of those
        /// six bytes.
        /// </summary>
        private string GetRegistCMD()
        {
            IncrementSeqNo();
            int idsizeheadlen = 2; // len from PacketHeader2 to DataField including CRC Field
            string strcmd;
            strcmd = iHandleNo.ToString("X2");
            strcmd += (PACKET_HEAD2_TOP | PACKET_HEAD2_END | PACKET_HEAD2_DATA).ToString("X2");
            // Multiplying by 0x2000 shifts the 0 to 7 sequence into the top three bits; for
            // example, sequence 3 with length 2 gives 0x6002.
            strcmd += (iSeqNo * 0x2000 + idsizeheadlen).ToString("X4");
            strcmd += (MSG_HEAD1_REQ | MSG_HEAD1_REGIST).ToString("X2");
            strcmd += "00";  // version
            strcmd += GetCrc16(strcmd);
            return strcmd;
        }
        private string GetReleaseCMD(bool fsuccess)
        {
            IncrementSeqNo();
            int idsizeheadlen = 2; // len from PacketHeader2 to DataField including CRC Field
            string strcmd;
            strcmd = iHandleNo.ToString("X2");
            strcmd += (PACKET_HEAD2_TOP | PACKET_HEAD2_END | PACKET_HEAD2_DATA).ToString("X2");
            strcmd += (iSeqNo * 0x2000 + idsizeheadlen).ToString("X4");
            if (fsuccess)
            {
                strcmd += (MSG_HEAD1_REQ | MSG_HEAD1_RELEASE_OK).ToString("X2");
                strcmd += "00"; // version
            }
            else
            {
                strcmd += (MSG_HEAD1_REQ | MSG_HEAD1_RELEASE_NG).ToString("X2");
                strcmd += "00"; // version
            }

            strcmd += GetCrc16(strcmd);
            return strcmd;
        }
        /// <summary>
        /// Keeps the caller's header-2 byte, 12-bit length and everything from byte 4 onward, but
        /// replaces the handle and sequence and appends a new CRC. Input shorter than 8 characters
        /// returns an empty string without advancing the sequence.
        /// </summary>
        private string GetModifiedCMD(string strorg)
        {
            if (strorg.Length < 8)
            {
                return "";
            }

            IncrementSeqNo();

            string strcmd = iHandleNo.ToString("X2");
            strcmd += strorg.Substring(2, 2);
            // Hex characters 5 to 7 are exactly the low 12 bits of the 16-bit field, which drops
            // the caller's sequence bits.
            long ilenhead = int.Parse(strorg.Substring(5, 3), System.Globalization.NumberStyles.HexNumber);
            strcmd += (iSeqNo * 0x2000 + (ilenhead & 0xfff)).ToString("X4");
            strcmd += strorg.Substring(8);
            strcmd += GetCrc16(strcmd);
            return strcmd;
        }
        /// <summary>
        /// The header is 0xC0, top and end with no data bit, so it is a control packet; it reuses
        /// the current sequence number instead of advancing it.
        /// </summary>
        private string GetACKCMD()
        {
            string strcmd = iHandleNo.ToString("X2");
            strcmd += (PACKET_HEAD2_TOP | PACKET_HEAD2_END).ToString("X2");
            strcmd += (iSeqNo * 0x2000 + 2).ToString("X4");
            strcmd += RFIELD1_ACK.ToString("X2");
            strcmd += "00"; // version
            strcmd += GetCrc16(strcmd);
            return strcmd;
        }
        /// <summary>
        /// Byte 8 is where GetDVDataForDN finds the first entry's DN, after the count byte and that
        /// entry's 2-byte size.
        /// </summary>
        private string GetDN(string strtransvi)
        {
            if (strtransvi.Length < 18)
            {
                return "";
            }
            return strtransvi.Substring(16, 2);
        }
        private bool IsControl(byte bpkthead2)
        {
            if ((bpkthead2 & PACKET_HEAD2_DATA) == 0)
            {
                return true;
            }
            return false;
        }
        private bool IsEndData(byte bpkthead2)
        {
            if ((bpkthead2 & PACKET_HEAD2_END) == 0)
            {
                return false;
            }
            return true;
        }
        private bool IsReadReq(byte bmsghead1)
        {
            if (((bmsghead1 & MSG_HEAD1_REQ) == 0) || ((bmsghead1 & MSG_HEAD1_READ) == 0))
            {
                return false;
            }
            return true;
        }
        private bool IsAck(byte brfield1)
        {
            if ((brfield1 & RFIELD1_NAK) == 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The CRC covers the four header bytes plus the length count and is read from the next two
        /// bytes; for example, length 2 checks bytes 0 to 5 against bytes 6 and 7.
        /// </summary>
        private bool IsCorrectCRC(string strtransvi)
        {
            if (strtransvi.Length < (4))
            {
                return false;
            }
            int ilenhead = int.Parse(strtransvi.Substring(4, 4), System.Globalization.NumberStyles.HexNumber) & (0xfff);
            if (strtransvi.Length < (4 + ilenhead + 2) * 2)
            {
                return false;
            }
            string strcaclcrc = GetCrc16(strtransvi.Substring(0, (4 + ilenhead) * 2));
            string strsrccrc = strtransvi.Substring((4 + ilenhead) * 2, 4);
            if (strcaclcrc != strsrccrc)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Computes an MSB-first CRC-CCITT over the hex string decoded to bytes; with an odd-length
        /// string the last character is ignored.
        /// </summary>
        public string GetCrc16(string strdata)
        {
            long ilen = strdata.Length / 2;
            byte[] abdata = new byte[ilen];
            for (int ii = 0; ii < ilen; ii++)
            {
                abdata[ii] = (byte)(int.Parse(strdata.Substring(ii * 2, 2), System.Globalization.NumberStyles.HexNumber));
            }
            int iCrc = 0x00;  /* initial value (usually 0xFFFF) */
            
            for (int j = 0; j < ilen; j++)
            {
                for (int i = 0; i < 8; i++)
                {
                    // Each data bit is XORed with the CRC's top bit; when they differ the
                    // polynomial is applied after the shift.
                    bool fbit = (((abdata[j] >> (7 - i)) & 1) == 1);
                    bool fc15 = (((iCrc >> 15) & 1) == 1);
                    iCrc <<= 1;
                    if (fc15 ^ fbit)
                    {
                        iCrc ^= (int)POLYNOMIAL;
                    }
                }
            }

            // The shifts let bits pile up above bit 15, so the result is masked to 16 bits before
            // being formatted as four hex digits.
            iCrc &= 0xffff;
            return iCrc.ToString("X4");

        }
        /// <summary>
        /// The sequence runs 0 to 7 and wraps, which matches the three bits it occupies in the
        /// length field.
        /// </summary>
        private void IncrementSeqNo()
        {
            if (iSeqNo == 7)
            {
                iSeqNo = 0;
            }
            else
            {
                iSeqNo += 1;
            }
        }
    }
}
