using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VellaLia.Tests {
    /// <summary>
    /// Runs a test's script on its own UI thread, as the program runs its forms, and waits on what
    /// the program shows: forms, message boxes and the URLs that reach the browser stand-in.
    /// </summary>
    static class Ui {
        static readonly string devices = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "devices"));
        static readonly string browserLog = Path.Combine(Path.GetTempPath(), "hrj-test-browser-" + Guid.NewGuid() + ".log");

        // Mono's WinForms marshals to the first UI thread only, so every script runs on this one.
        static readonly BlockingCollection<Action> scripts = new BlockingCollection<Action>();

        static Ui() {
            Environment.SetEnvironmentVariable("HRJ_BROWSER_LOG", browserLog);
            var thread = new Thread(() => {
                foreach (Action script in scripts.GetConsumingEnumerable()) {
                    script();
                }
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Func<Task> script) {
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            scripts.Add(() => {
                try {
                    SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                    Task task = script();
                    while (!task.IsCompleted) {
                        Application.DoEvents();
                        Thread.Sleep(10);
                    }
                    task.GetAwaiter().GetResult();
                } catch (Exception e) {
                    error = ExceptionDispatchInfo.Capture(e);
                } finally {
                    done.Set();
                }
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(90)), "the UI script did not finish");
            error?.Throw();
        }

        /// <summary>
        /// Runs the tray program's main form in its message loop; the script runs once it has
        /// loaded, and the tray's Exit item ends it.
        /// </summary>
        public static void RunMain(Func<Frm_Main, Task> script) {
            Run(async () => {
                var main = new Frm_Main();
                Task work = null;
                main.Load += (s, e) => work = Script();
                async Task Script() {
                    await Task.Yield();
                    try {
                        await script(main);
                    } finally {
                        // Exit from inside a dialog's loop would end only that loop.
                        foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f != main).ToList()) {
                            form.Close();
                        }
                        while (Application.OpenForms.Count > 1) {
                            await Task.Delay(20);
                        }
                        await Task.Delay(50);
                        main.MnuTool_Exit.PerformClick();
                    }
                }
                Application.Run(main);
                await work;
            });
        }

        public static async Task<T> WaitFor<T>(Func<T> get) where T : class {
            var end = DateTime.Now.AddSeconds(20);
            T value;
            while ((value = get()) == null) {
                Assert.True(DateTime.Now < end, "timed out waiting for " + typeof(T).Name);
                await Task.Delay(20);
            }
            return value;
        }

        public static Task WaitUntil(Func<bool> condition) => WaitFor(() => condition() ? "" : null);

        public static T Open<T>() where T : Form => Application.OpenForms.OfType<T>().FirstOrDefault();

        /// <summary>The text of the next message box, which is then closed.</summary>
        public static async Task<string> NextMessage() {
            Form box = await NextBox();
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Close();
            return text;
        }

        /// <summary>Presses the button of that text on the next message box.</summary>
        public static async Task Answer(string button) {
            Form box = await NextBox();
            box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        static Task<Form> NextBox() =>
            WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm"));

        /// <summary>Points the card reader stand-in at a copy of a device file, with extra lines.</summary>
        public static void Device(string name, string extra = "", Func<string, string> edit = null) {
            string path = Path.Combine(Path.GetTempPath(), "hrj-test-" + Guid.NewGuid() + ".dev");
            string text = File.ReadAllText(Path.Combine(devices, name));
            File.WriteAllText(path, (edit == null ? text : edit(text)) + extra);
            Environment.SetEnvironmentVariable("HRJ_STANDIN_DEVICE", path);
        }

        public static void NoReader() => Environment.SetEnvironmentVariable("HRJ_STANDIN_DEVICE", null);

        public static void NoDevice() => Environment.SetEnvironmentVariable("HRJ_STANDIN_DEVICE", Path.Combine(Path.GetTempPath(), "hrj-test-none.dev"));

        /// <summary>null: no reader; "": a reader that no device answers; else that device file.</summary>
        public static void Holding(string device) {
            if (device == null) NoReader(); else if (device == "") NoDevice(); else Device(device);
        }

        public static string[] BrowserUrls() => File.Exists(browserLog) ? File.ReadAllLines(browserLog) : new string[0];

        /// <summary>The next URL that the browser stand-in is started with.</summary>
        public static async Task<string> NextUrl(int before) {
            await WaitUntil(() => BrowserUrls().Length > before);
            return BrowserUrls()[before];
        }

        public static void Send(string command) {
            using (var udp = new UdpClient()) {
                byte[] data = Encoding.UTF8.GetBytes(command);
                udp.Send(data, data.Length, "127.0.0.1", 12031);
            }
        }
    }
}
