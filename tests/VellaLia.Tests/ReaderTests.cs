/*
 * Drives the reader screen through the Ui helper. A command sent by Ui.Send opens the screen,
 * Start reads the device, and the result leaves as a URL handed to the browser. The tests check
 * the URL built from the newest record, the preview, resend and 取込実行 paths, and the message or
 * status code given for a missing reader, a missing device, an unsupported device or a faulty
 * device answer.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace VellaLia.Tests {
    public class ReaderTests {
        /// <summary>
        /// A reading command whose parameters come back in Url. For example, vital.aspx becomes
        /// callpage=vital, without its suffix.
        /// </summary>
        const string Open = "{readinghrjoint}[#svrhosturl#]=http://localhost/ahis/[#callpagename#]=vital.aspx[#lgcompid#]=C001[#lguserid#]=U001";
        /// <summary>
        /// The expected URL up to hrdevtype. Each test appends the device type and the value
        /// fields, and hrdatetime is cut out before the comparison.
        /// </summary>
        const string Url = "http://localhost/ahis/urlscheme.aspx?cmd=gethrjoint&cancel=false&callpage=vital&lgcompid=C001&lguserid=U001&hrdevtype=";

        /// <summary>
        /// Reads the private clsHrJointCnnt field by reflection, so that a test can compare the
        /// JSON the connection holds.
        /// </summary>
        static Cls_HRJointCnnt Connection(Frm_HrJointReader reader) =>
            (Cls_HRJointCnnt)typeof(Frm_HrJointReader).GetField("clsHrJointCnnt", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(reader);

        /// <summary>Opens the reader screen by command, presses Start and returns the URL sent.</summary>
        static async Task<(Frm_HrJointReader, string)> Read() {
            // The URL count from before the command is what NextUrl is given, so the URL it
            // returns comes from this read.
            int before = Ui.BrowserUrls().Length;
            Ui.Send(Open);
            Frm_HrJointReader reader = await Ui.WaitFor(() => Ui.Open<Frm_HrJointReader>());
            reader.Cmd_HrJointStart.PerformClick();
            return (reader, await Ui.NextUrl(before));
        }

        static void AssertUrl(string devType, string measuredAt, string values, string url) {
            // The timestamp depends on the clock, so it is removed from the URL and checked within
            // ±3 seconds. For example, 20231130081002 against 20231130081000 is 2 s and passes.
            Match at = Regex.Match(url, "&hrdatetime=([0-9]{14})");
            Assert.Equal(Url + devType + values, url.Remove(at.Index, at.Length));
            DateTime parsed = DateTime.ParseExact(at.Groups[1].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            DateTime expected = DateTime.ParseExact(measuredAt, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            Assert.InRange((parsed - expected).TotalSeconds, -3, 3);
        }

        /// <summary>
        /// Each row pairs a device file with the hrdevtype it must report and the fields it fills.
        /// Fields the device does not measure are still sent, but empty: the thermometer row sends
        /// only hrtemp=36.50.
        /// </summary>
        [Theory]
        // marking 0x80: the device clock runs 600 s behind the PC, so the time moves on by 600 s
        [InlineData("c215s.dev", "", "1", "20231130081000", "&hrtemp=36.50&hrspo2=&hrbeat=&hrpi=&hrbph=&hrbpl=&hribg=")]
        [InlineData("c215s.dev", "unmarked", "1", "20231130080000", "&hrtemp=36.50&hrspo2=&hrbeat=&hrpi=&hrbph=&hrbpl=&hribg=")]
        [InlineData("ns05.dev", "", "2", "20231129101500", "&hrtemp=&hrspo2=98&hrbeat=72&hrpi=1.5&hrbph=&hrbpl=&hribg=")]
        [InlineData("h55d.dev", "", "3", "20231128074500", "&hrtemp=&hrspo2=&hrbeat=68&hrpi=&hrbph=128&hrbpl=82&hribg=")]
        [InlineData("fits.dev", "", "4", "20231127123000", "&hrtemp=&hrspo2=&hrbeat=&hrpi=&hrbph=&hrbpl=&hribg=112")]
        // a zero byte after the glucose records: the history ends there
        [InlineData("fits.dev", "padded", "4", "20231127123000", "&hrtemp=&hrspo2=&hrbeat=&hrpi=&hrbph=&hrbpl=&hribg=112")]
        public void Start_SendsTheNewestMeasurementThroughTheBrowser(string device, string variant, string devType, string measuredAt, string values) {
            // Each variant edits the device text before use. The unmarked row expects the time 600
            // s earlier than the marked row, and the padded row expects exactly the values of the
            // plain glucose row.
            Ui.Device(device, "", text => variant == "unmarked" ? text.Replace(" 00 80", " 00 00")
                : variant == "padded" ? text.Replace("01 000F 70", "01 0010 70").Replace("2D00 10", "2D00 10 00") : text);
            // RunMain is needed because Read opens the reader screen by command, not by
            // constructing it.
            Ui.RunMain(async main => {
                var (reader, url) = await Read();
                AssertUrl(devType, measuredAt, values, url);
                reader.Close();
            });
        }

        [Fact]
        public void Preview_ReadAgain_AndGetSendsTheChosenData() {
            // With the marking removed, the vital record keeps its stored time 20231130080000,
            // which the exact JSON comparison below depends on.
            Ui.Device("c215s.dev", "", text => text.Replace(" 00 80", " 00 00"));
            Ui.RunMain(async main => {
                var (reader, url) = await Read();

                reader.cbo_SelectDeviceInfo.SelectedItem = Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_HIGHT;
                // The message task is taken before the click, because the click itself raises the
                // message.
                Task<string> shown = Ui.NextMessage();
                reader.rdbTermoClntHigh.PerformClick();
                // This device file has no height record, so previewing height must report that
                // there is nothing to show.
                Assert.Equal("表示できる情報がありませんでした", await shown);

                reader.cbo_SelectDeviceInfo.SelectedItem = Cls_HRJointCnnt.cnHRJOINT_DEVICE_NAME_VITAL;
                // Choosing vital again rebuilds the JSON in the connection: hrdevtype 1, only
                // hrtemp filled, and the stored time.
                reader.rdbTermoClntVital.PerformClick();
                string json = "{\"hrdevtype\":\"1\",\"hrdatetime\":\"20231130080000\",\"hrtemp\":\"36.50\",\"hrspo2\":\"\",\"hrbeat\":\"\","
                    + "\"hrpi\":\"\",\"hrbph\":\"\",\"hrbpl\":\"\",\"hribg\":\"\"}";
                Assert.Equal(json, Connection(reader).json);

                int before = Ui.BrowserUrls().Length;
                // 取消 then 読取開始 reads again. The URL must match exactly, timestamp included, which
                // works because the unmarked time does not follow the clock.
                reader.Cmd_HrjCancel.PerformClick();
                reader.Cmd_HrJointStart.PerformClick();
                Assert.Equal(url, await Ui.NextUrl(before));

                reader.Cmd_HrjCancel.PerformClick();
                // Closing with キャンセル and reopening by command gives a new screen whose first read
                // sends the same URL.
                reader.Cmd_Cancel.PerformClick();
                await Ui.WaitUntil(() => Ui.Open<Frm_HrJointReader>() == null);
                var (second, again) = await Read();
                Assert.Equal(url, again);

                // 取込実行, answered Yes, sends the chosen data and closes the screen
                before = Ui.BrowserUrls().Length;
                // The Yes answer is queued before the click, so the confirmation is already
                // handled when it appears.
                Task yes = Ui.Answer("Yes");
                second.Cmd_HrjGetExecute.PerformClick();
                await yes;
                // 取込実行 sends cmd=getvital with the previewed JSON escaped by EscapeDataString, and
                // afterwards no reader screen stays open.
                Assert.Equal("http://localhost/ahis/urlscheme.aspx?cmd=getvital&callpage=vital&lgcompid=C001&lguserid=U001&json="
                    + Uri.EscapeDataString(json), await Ui.NextUrl(before));
                Assert.Null(Ui.Open<Frm_HrJointReader>());
            });
        }

        /// <summary>
        /// The rows go from no card reader, to a reader with nothing on it, to an unsupported
        /// device, each with its expected message.
        /// </summary>
        [Theory]
        [InlineData(null, "カードリーダーが接続されていません")]
        [InlineData("", "バイタル機器の検出に失敗しました")]
        [InlineData("unsupported.dev", "対象外のプロファイル種別です")]
        public void Start_WithoutReaderOrDevice_ShowsTheError(string device, string message) {
            Ui.Holding(device);
            Ui.Run(async () => {
                // The screen is built directly here, so no main form or command is involved.
                var reader = new Frm_HrJointReader();
                reader.Show();
                Task<string> shown = Ui.NextMessage();
                reader.Cmd_HrJointStart.PerformClick();
                Assert.Equal(message, await shown);
                // After a failed start, the device-selection group must stay hidden.
                Assert.False(reader.Grp_DevSelect.Visible);
                reader.Close();
            });
        }

        /// <summary>
        /// The three fault rows differ only in the fault text. All of them must end in status 2
        /// with the history-read error, while an unsupported device ends in status 5.
        /// </summary>
        [Theory]
        [InlineData("unsupported.dev", "", 5, "対象外のプロファイル種別です")]
        [InlineData("c215s.dev", "fault 70 crc\n", 2, "(履歴読込)コマンドの処理エラーが発生しました")]
        [InlineData("c215s.dev", "fault 70 nak\n", 2, "(履歴読込)コマンドの処理エラーが発生しました")]
        [InlineData("c215s.dev", "fault 70 seq\n", 2, "(履歴読込)コマンドの処理エラーが発生しました")]
        public void Reading_ABadDeviceAnswer_EndsInAnError(string device, string fault, int status, string message) {
            Ui.Device(device, fault);
            int urls = Ui.BrowserUrls().Length;
            Ui.Run(async () => {
                var reader = new Frm_HrJointReader();
                // The connection is driven directly. Set_FmHrJointReader binds it to a screen
                // before the check.
                var cnnt = new Cls_HRJointCnnt(new SCard());
                cnnt.Set_FmHrJointReader(reader);
                // The check returns true even though the read fails later, so the outcome is read
                // from pmReadingProcessStatus once it leaves 0.
                Assert.True(cnnt.Check_NFC_Diveceinfo(cnnt.Check_CnntCardReaderName()));
                await Ui.WaitUntil(() => cnnt.pmReadingProcessStatus != 0);
                Assert.Equal(status, cnnt.pmReadingProcessStatus);
                Assert.Equal(message, cnnt.pmErrMsgText);
                // A failed read must leave the vital-data flag false.
                Assert.False(cnnt.pmDevReadHrjVitalInfo.bVitalDataExist);
                reader.Dispose();
            });
            // The URL count is checked after Run returns, to prove that a failed read sends
            // nothing to the browser.
            Assert.Equal(urls, Ui.BrowserUrls().Length);
        }

        [Fact]
        public void CheckNfcDeviceInfo_WithoutReader_ReturnsFalse() {
            // With no reader present, a named reader is still passed. The check must return false
            // and set status 4.
            Ui.NoReader();
            Ui.Run(() => {
                var cnnt = new Cls_HRJointCnnt(new SCard());
                cnnt.Set_FmHrJointReader(new Frm_HrJointReader());
                Assert.False(cnnt.Check_NFC_Diveceinfo("HRJ Stand-in Reader 0"));
                Assert.Equal(4, cnnt.pmReadingProcessStatus);
                return Task.CompletedTask;
            });
        }
    }
}
