/*
 * Tray-only form that, unless the OnlyClient setting is "true", hosts GsmModemService over WCF on
 * a background thread. That thread starts on Load, opens the host, and reports the result in the
 * tray tooltip through Invoke. The menu opens a test send dialog or closes the form.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Windows.Forms;
using System.ServiceModel;
using System.Threading;

namespace Quasalia.Services
{
    public partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
            //在第一次打开主窗口的时候要先把自己藏起来
            this.Shown += (sender, e) =>
                {
                    this.Hide();
                };
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // Any value other than exactly "true", including a missing key, starts the host.
            if (settings["OnlyClient"] != "true")
            {
                // The host opens on its own thread rather than the UI thread, once the form is
                // loaded and has the window handle that Invoke needs.
                hostThread = new Thread(new ThreadStart(StartHostThread));
                this.Load += (sender, e) => hostThread.Start();
            }
        }

        private void StartHostThread()
        {
            host = new ServiceHost(typeof(GsmModemService));
            try
            {
                // Taken from the first configured base address.
                Url = host.BaseAddresses[0].ToString();
                host.Open();
            }
            catch (Exception)
            {
                // 没有配置基地址或端口已被占用时服务启动失败
            }
            // The message depends on the host's state, not on the catch, so a missing base address
            // or a failed Open both show the failure text.
            if (host.State == CommunicationState.Opened)
                this.Invoke(new SetStrHandler((str) =>
                    notifyIcon1.Text = str), "短信猫服务已启动");
            else
                this.Invoke(new SetStrHandler((str) =>
                    notifyIcon1.Text = str), "短信猫服务启动失败");
        }

        /// <summary>
        /// Stays empty when hosting is skipped or reading the first base address throws.
        /// </summary>
        public static string Url = string.Empty;

        private ServiceHost host;
        private Thread hostThread;
        
        private delegate  void SetStrHandler(string str);

        private void ExitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void TestToolStripMenuItem_Click(object sender, EventArgs e)
        {
            TestSendDialog dlg = new TestSendDialog();
            dlg.Show();
        }
    }
}
