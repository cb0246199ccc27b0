/*
 * Tests the tray-resident main form. While it runs, UDP port 12031 on loopback is taken; the
 * version item opens a dialog showing AppCommon's values; and once the run ends, the port is free
 * and the tray icon has been disposed.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace VellaLia.Tests {
    public class TrayTests {
        // Mono's UdpClient reuses addresses, so only an exclusive bind tells whether the port is taken.
        static void BindCommandPort() {
            // The socket is disposed straight after binding. A bind that succeeds therefore frees
            // the port again, and a bind that fails throws SocketException.
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
                socket.ExclusiveAddressUse = true;
                socket.Bind(new IPEndPoint(IPAddress.Loopback, 12031));
            }
        }

        [Fact]
        public void Load_ListensOnTheCommandPort() {
            Ui.RunMain(main => {
                // While the main form runs, an exclusive bind must fail, because the form holds
                // the port.
                Assert.Throws<SocketException>(() => BindCommandPort());
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void VersionItem_OpensTheVersionDialog() {
            Ui.RunMain(async main => {
                // The waiting task starts before the click, so it is already polling when the
                // dialog opens.
                async Task<string> ReadAndClose() {
                    Frm_Version version = await Ui.WaitFor(() => Ui.Open<Frm_Version>());
                    string shownText = version.Lbl_VerNo.Text + " " + version.Lbl_VerUpdate.Text;
                    version.Cmd_OK.PerformClick();
                    return shownText;
                }
                Task<string> shown = ReadAndClose();
                main.MnuTool_Version.PerformClick();
                string text = await shown;
                // The values are checked as substrings, since each label carries a Japanese
                // prefix.
                Assert.Contains("1.01.02", text);
                Assert.Contains("2023/08/03", text);
                // After OK, no version dialog may remain open.
                Assert.Null(Ui.Open<Frm_Version>());
            });
        }

        [Fact]
        public void ExitItem_ClosesTheSocketAndEndsTheLoop() {
            bool trayIconDisposed = false;
            Ui.RunMain(main => {
                // The handler is attached while the form runs and is checked only after RunMain
                // returns.
                main.NotifyIcon1.Disposed += (s, e) => trayIconDisposed = true;
                return Task.CompletedTask;
            });
            // Binding succeeds here only if the form released the port when its run ended.
            BindCommandPort();
            Assert.True(trayIconDisposed, "the tray icon was left to its finalizer");
        }
    }
}
