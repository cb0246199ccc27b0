/*
 * Checks the clock screen against two device files whose clocks lag the PC by known offsets. Get
 * shows the device type and the lagging time, Set writes the PC time, and a second Get confirms
 * it. The error rows expect the same messages as the reader tests, with the type label left empty.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace VellaLia.Tests {
    public class SetTimerTests {
        static void AssertNear(DateTime expected, string shown) {
            // The shown text is parsed and compared within ±5 seconds, because the device and the
            // test read their clocks at different moments. With an offset of -600, the shown time
            // must lie about ten minutes behind now.
            Assert.InRange((DateTime.Parse(shown) - expected).TotalSeconds, -5, 5);
        }

        [Theory]
        [InlineData("c215s.dev", "体温計", -600)]     // clock as DN 75 / DN 74
        [InlineData("fits.dev", "血糖計", -3600)]     // clock as DN 9D / DN 8D
        public void GetAndSet_ReadAndWriteTheDeviceClock(string device, string typeName, int deviceOffset) {
            Ui.Device(device);
            Ui.Run(async () => {
                var form = new Frm_HrJointSetTimer();
                form.Show();

                form.Cmd_GetDateTime.PerformClick();
                // Get finishes asynchronously, so the test waits for the time label to fill before
                // it asserts.
                await Ui.WaitUntil(() => form.Lbl_DevDateTime.Text != "");
                Assert.Equal(typeName, form.Lbl_DevTypeName.Text);
                AssertNear(DateTime.Now.AddSeconds(deviceOffset), form.Lbl_DevDateTime.Text);
                // The shared reading flag must be false again once Get has finished.
                Assert.False(AppCommon.vellaLiaReadingStatusFlag);

                // Set must report completion in the status label and show a time close to now.
                form.Cmd_SetDateTime.PerformClick();
                await Ui.WaitUntil(() => form.Lbl_ProcStatusMsg.Text != "");
                Assert.Equal("時刻の設定が完了しました", form.Lbl_ProcStatusMsg.Text);
                AssertNear(DateTime.Now, form.Lbl_DevDateTime.Text);
                // Set must also leave the reading flag false.
                Assert.False(AppCommon.vellaLiaReadingStatusFlag);

                // A fresh Get confirms that the device now keeps the PC time.
                form.Cmd_GetDateTime.PerformClick();
                await Ui.WaitUntil(() => form.Lbl_DevDateTime.Text != "");
                AssertNear(DateTime.Now, form.Lbl_DevDateTime.Text);
                form.Close();
            });
        }

        [Theory]
        [InlineData(null, "カードリーダーが接続されていません")]
        [InlineData("", "バイタル機器の検出に失敗しました")]
        [InlineData("unsupported.dev", "対象外のプロファイル種別です")]
        public void Get_WithoutReaderOrDevice_ShowsTheError(string device, string message) {
            // Each row stands for a different missing or unsupported device, and Get must show the
            // matching message.
            Ui.Holding(device);
            Ui.Run(async () => {
                var form = new Frm_HrJointSetTimer();
                form.Show();
                Task<string> shown = Ui.NextMessage();
                form.Cmd_GetDateTime.PerformClick();
                Assert.Equal(message, await shown);
                // After a failed Get, the type label stays empty.
                Assert.Equal("", form.Lbl_DevTypeName.Text);
                form.Close();
            });
        }
    }
}
