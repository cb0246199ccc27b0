using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace VellaLia.Tests {
    /// <summary>
    /// Sends text commands to the running main form and checks how they are parsed: a command name
    /// in braces, followed by [#key#]=value pairs that are stored in AppCommon fields. A repeated
    /// reading command updates the values but keeps a single reader screen, and modeflag=false
    /// closes that screen. hrjointsettimer replaces the reader screen with the clock screen, and an
    /// unknown command changes nothing.
    /// </summary>
    public class UdpCommandTests {
        /// <summary>
        /// The command ends at lguserid=, so each test appends the user id it needs. The page value
        /// page.aspx is stored as page.
        /// </summary>
        const string Reading = "{readinghrjoint}[#svrhosturl#]=http://localhost/ahis/[#callpagename#]=page.aspx[#lgcompid#]=C001[#lguserid#]=";

        /// <summary>
        /// Counts every open reader screen, so that a duplicate would show up.
        /// </summary>
        static int Readers() => Application.OpenForms.OfType<Frm_HrJointReader>().Count();

        [Fact]
        public void Reading_OpensOneReaderScreen_AndModeFlagFalseClosesIt() {
            Ui.RunMain(async main => {
                Ui.Send(Reading + "U001");
                await Ui.WaitFor(() => Ui.Open<Frm_HrJointReader>());
                Assert.Equal("http://localhost/ahis/", AppCommon.bellatraUdpCmdSvrHostUr);
                Assert.Equal("page", AppCommon.bellatraUdpCmdCallPageName);
                Assert.Equal("C001", AppCommon.bellatraUdpCmdLgCompId);
                Assert.Equal("U001", AppCommon.bellatraUdpCmdLgUserId);

                Ui.Send(Reading + "U002");
                await Ui.WaitUntil(() => AppCommon.bellatraUdpCmdLgUserId == "U002");
                // The extra 200 ms gives a second screen time to open before the count is checked.
                await Task.Delay(200);
                Assert.Equal(1, Readers());

                // modeflag=false must close the screen and clear the open-status flag.
                Ui.Send("{readinghrjoint}[#modeflag#]=false");
                await Ui.WaitUntil(() => Readers() == 0);
                Assert.False(AppCommon.vellaLiaReaderFmOpenStatus);
            });
        }

        [Fact]
        public void SetTimer_ClosesTheReaderScreen_AndOpensTheClockScreen() {
            Ui.RunMain(async main => {
                Ui.Send(Reading + "U001");
                await Ui.WaitFor(() => Ui.Open<Frm_HrJointReader>());
                // The clock command replaces every stored value. For example, clock.aspx becomes
                // clock, and the server URL keeps its trailing slash.
                Ui.Send("{hrjointsettimer}[#svrhosturl#]=http://localhost/web/[#callpagename#]=clock.aspx[#lgcompid#]=C002[#lguserid#]=U003");
                Frm_HrJointSetTimer timer = await Ui.WaitFor(() => Ui.Open<Frm_HrJointSetTimer>());
                Assert.Equal(0, Readers());
                Assert.Equal("http://localhost/web/", AppCommon.bellatraUdpCmdSvrHostUr);
                Assert.Equal("clock", AppCommon.bellatraUdpCmdCallPageName);
                Assert.Equal("C002", AppCommon.bellatraUdpCmdLgCompId);
                Assert.Equal("U003", AppCommon.bellatraUdpCmdLgUserId);
                timer.Close();
            });
        }

        [Fact]
        public void UnknownCommand_DoesNothing_AndAMissingParameterIsEmpty() {
            Ui.RunMain(async main => {
                // A preset company id shows whether the unknown command touched any stored value.
                AppCommon.bellatraUdpCmdLgCompId = "C009";
                Ui.Send("{readingsomething}[#lgcompid#]=C001");
                // There is no event to await for a command that does nothing, so the test waits a
                // fixed 1.5 s and then expects the main form alone.
                await Task.Delay(1500);
                Assert.Single(Application.OpenForms);
                Assert.Equal("C009", AppCommon.bellatraUdpCmdLgCompId);

                // Parameters left out of a command are stored as empty strings, which also clears
                // the preset C009.
                Ui.Send("{hrjointsettimer}[#svrhosturl#]=http://localhost/web/[#lguserid#]=U004");
                Frm_HrJointSetTimer timer = await Ui.WaitFor(() => Ui.Open<Frm_HrJointSetTimer>());
                Assert.Equal("http://localhost/web/", AppCommon.bellatraUdpCmdSvrHostUr);
                Assert.Equal("", AppCommon.bellatraUdpCmdCallPageName);
                Assert.Equal("", AppCommon.bellatraUdpCmdLgCompId);
                Assert.Equal("U004", AppCommon.bellatraUdpCmdLgUserId);
                timer.Close();
            });
        }
    }
}
