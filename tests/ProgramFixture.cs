/*
 * Starts a Python modem stub on the configured serial port and a MainForm on its own STA thread.
 * xUnit creates one instance for every test class in the "program" collection. The constructor
 * discards the stub's first stdout line. A background thread then strips the "PDU " prefix from
 * each later line and queues it in SentPdus for tests to take. The constructor then polls until
 * the tray reports the service started. Static helpers read private MainForm fields by reflection,
 * call the service through the client, and rewrite appSettings in the test config file. Dispose
 * closes the form and kills the stub.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Quasalia.Client;
using Xunit;

namespace Quasalia.Services.Tests
{
    /// <summary>
    /// 启动短信猫替身(stubs/modem.py,SIM卡中存有sim.txt的短信)和程序的MainForm,所有测试共用
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// BlockingCollection lets tests wait with a timeout in TryTake while the reader thread
        /// adds; a PDU no test takes stays queued for later tests.
        /// </summary>
        public readonly BlockingCollection<string> SentPdus = new BlockingCollection<string>();
        /// <summary>
        /// Read once when the fixture is built, so a later SetAppSetting on PortNumber does not
        /// change this field.
        /// </summary>
        public readonly string Port = ConfigurationManager.AppSettings["PortNumber"];
        public MainForm Form;
        private readonly Process modem;

        public ProgramFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one directory per pass from the test output folder until a folder
            // containing stubs/modem.py is found.
            while (!File.Exists(Path.Combine(dir, "stubs", "modem.py")))
            {
                // TrimEnd('/') makes GetDirectoryName drop a whole folder rather than just the
                // trailing slash, e.g. "/a/b/bin/" becomes "/a/b/bin" and then "/a/b".
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            modem = Process.Start(new ProcessStartInfo("python3",
                string.Format("{0} {1} {2}", Path.Combine(dir, "stubs", "modem.py"), Port,
                    Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sim.txt")))
            {
                // Shell execution must be off for standard output to be redirected.
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the stub writes its startup line, so the reader thread never treats it
            // as a PDU.
            modem.StandardOutput.ReadLine(); // "modem on ..."
            // Background thread, so it cannot keep the test process alive; it ends when ReadLine
            // returns null after the stub exits.
            new Thread(() =>
            {
                while (true)
                {
                    string line = modem.StandardOutput.ReadLine();
                    if (line == null) break;
                    SentPdus.Add(line.Substring("PDU ".Length));
                }
            }) { IsBackground = true }.Start();

            Thread ui;
            Form = RunMainForm(out ui);
            // At most 300 polls of 100 ms, about 30 seconds; if the text never appears the
            // constructor still returns and the tests' own asserts report it.
            for (int i = 0; i < 300 && TrayText(Form) != "短信猫服务已启动"; i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// 像Program.Main那样在自己的UI线程上运行MainForm,delay为创建窗体到运行它的毫秒数
        /// </summary>
        public static MainForm RunMainForm(out Thread ui, int delay = 0)
        {
            MainForm form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            ui = new Thread(() =>
            {
                form = new MainForm();
                // Sleeping after construction but before Application.Run postpones creation of the
                // window handle by delay milliseconds.
                Thread.Sleep(delay);
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            // WinForms needs a single-threaded apartment on the thread that runs the message loop.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // If this 30-second wait times out, the form is returned in whatever state the UI
            // thread has reached.
            shown.WaitOne(TimeSpan.FromSeconds(30));
            return form;
        }

        public static T Field<T>(MainForm form, string name)
        {
            // NonPublic and Instance flags reach private instance fields such as
            // designer-generated controls.
            return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static string TrayText(MainForm form)
        {
            // Invoke runs the read on the form's UI thread, which owns the NotifyIcon.
            return (string)form.Invoke(new Func<string>(() => Field<NotifyIcon>(form, "notifyIcon1").Text));
        }

        /// <summary>
        /// 像TestSendDialog那样通过Quasalia.Client发送短信
        /// </summary>
        public static void Send(string receiver, string content)
        {
            // Uses the same unsecured WSHttpBinding and MainForm.Url as the host; disposing closes
            // the channel after the call.
            using (GsmModemServiceClient c = new GsmModemServiceClient(
                new WSHttpBinding(SecurityMode.None), new EndpointAddress(MainForm.Url)))
            {
                c.Send(receiver, content);
            }
        }

        /// <summary>
        /// 修改(value为null时删除)配置文件中的appSettings,返回原来的值
        /// </summary>
        public static string SetAppSetting(string key, string value)
        {
            // Opens the config file this test process reads its appSettings from, so saved changes
            // reach the running program.
            Configuration config = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile },
                ConfigurationUserLevel.None);
            KeyValueConfigurationElement old = config.AppSettings.Settings[key];
            // Removing first and then adding replaces an existing value; a null value leaves the
            // key removed.
            config.AppSettings.Settings.Remove(key);
            if (value != null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");
            // Mono的RefreshSection不重新读取配置文件,换用一个新的配置系统
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            if (system != null)
            {
                // The true argument allows a non-public constructor; swapping in a fresh instance
                // makes the next appSettings read load the saved file.
                system.SetValue(null, Activator.CreateInstance(system.GetValue(null).GetType(), true));
            }
            // The old value, or null if the key was absent, lets callers restore it in a finally
            // block.
            return old == null ? null : old.Value;
        }

        public void Dispose()
        {
            // Closing on the UI thread ends Application.Run there.
            Form.Invoke(new Action(Form.Close));
            // Killing the stub ends its output stream, which stops the reader thread.
            modem.Kill();
        }
    }

    /// <summary>
    /// The name matches the [Collection("program")] attributes, so those test classes share one
    /// fixture and do not run in parallel with each other.
    /// </summary>
    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
