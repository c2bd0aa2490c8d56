/*
 * Runs end-to-end tests of the service hosted by MainForm, using the shared fixture's form and
 * modem stub. Some tests start extra MainForm instances through RunMainForm and join their UI
 * threads before finishing. Others change appSettings with SetAppSetting and reset them in
 * finally, so later tests see the usual configuration. Sent messages are checked by taking PDUs
 * the stub reported from the fixture's queue.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using Quasalia.Client;
using Xunit;

namespace Quasalia.Services.Tests
{
    [Collection("program")]
    public class ServiceTests
    {
        private readonly ProgramFixture program;

        public ServiceTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void StartOpensTheConfiguredHost()
        {
            Assert.Equal("短信猫服务已启动", ProgramFixture.TrayText(program.Form));
            Assert.Equal("http://localhost:8731/GsmModemService/", MainForm.Url);
            // 服务在基地址上应答
            WebRequest request = WebRequest.Create(MainForm.Url);
            try
            {
                request.GetResponse().Close();
            }
            catch (WebException ex)
            {
                Assert.NotNull(ex.Response);
            }
        }

        [Fact]
        public void ClientOnlyStartOpensNoHostAndExitEndsIt()
        {
            // Set before the new form is created so its startup reads it; the finally block resets
            // it to "false" rather than removing it.
            ProgramFixture.SetAppSetting("OnlyClient", "true");
            try
            {
                Thread ui;
                MainForm form = ProgramFixture.RunMainForm(out ui);
                Assert.Null(ProgramFixture.Field<Thread>(form, "hostThread"));
                Assert.Equal("短信猫服务", ProgramFixture.TrayText(form));

                // PerformClick runs on the form's UI thread, and the 10-second Join shows the exit
                // item ends that thread's message loop.
                form.Invoke(new Action(ProgramFixture.Field<ToolStripMenuItem>(form, "退出ToolStripMenuItem").PerformClick));
                Assert.True(ui.Join(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                ProgramFixture.SetAppSetting("OnlyClient", "false");
            }
        }

        [Fact]
        public void HostThatCannotOpenShowsFailureInTheTray()
        {
            // 端口已被占用,窗口句柄在2秒后才创建
            Thread ui;
            MainForm form = ProgramFixture.RunMainForm(out ui, 2000);
            // The fixture's form already holds the service address, so this form's host cannot
            // open; polls up to 100 times at 100 ms while the tray still shows the plain text.
            for (int i = 0; i < 100 && ProgramFixture.TrayText(form) == "短信猫服务"; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("短信猫服务启动失败", ProgramFixture.TrayText(form));

            form.Invoke(new Action(form.Close));
            // Closing and joining keeps the extra UI thread from outliving the test.
            Assert.True(ui.Join(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void SendReachesTheModemAsPdu()
        {
            // 串口被别的程序设成了4800波特,2位停止位
            Process.Start("stty", "-F " + program.Port + " 4800 cstopb").WaitForExit();
            ProgramFixture.Send("13800138000", "你好");

            string pdu;
            // Waits up to 5000 ms for the fixture's reader thread to queue the PDU the stub
            // printed.
            Assert.True(program.SentPdus.TryTake(out pdu, 5000));
            // 接收人8613800138000,UCS2编码的"你好"
            Assert.Contains("0D91683108108300F0", pdu);
            Assert.EndsWith("00080004" + "4F60597D", pdu);
        }

        [Fact]
        public void LongContentIsSplitIntoNumberedParts()
        {
            // 70 characters fit one part with no prefix; 71 characters give two parts, the first
            // being "(1/2)" plus 65 characters, exactly 70.
            Assert.Equal(new[] { new string('a', 70) }, GsmModem.GsmModem.SplitMessageContent(new string('a', 70)));

            var parts = GsmModem.GsmModem.SplitMessageContent(new string('a', 65) + "bcdefg");
            Assert.Equal(new[] { "(1/2)" + new string('a', 65), "(2/2)bcdefg" }, parts);

            // 10条时加上序号(n/10)每条也不超过70个字符
            parts = GsmModem.GsmModem.SplitMessageContent(new string('a', 630));
            Assert.Equal(10, parts.Count);
            Assert.All(parts, p => Assert.True(p.Length <= 70));

            Exception ex = Assert.Throws<Exception>(() => GsmModem.GsmModem.SplitMessageContent(new string('a', 651)));
            Assert.Equal("不支持拆分短信为10条以上", ex.Message);
        }

        [Fact]
        public void PortThatCannotOpenComesBackAsFault()
        {
            // The old port is kept so finally can restore it; the open failure on the next Send is
            // expected back as a FaultException carrying the error text.
            string port = ProgramFixture.SetAppSetting("PortNumber", "/nonexistent/modem");
            try
            {
                var ex = Assert.ThrowsAny<FaultException>(() => ProgramFixture.Send("13800138000", "你好"));
                Assert.Equal("打开串口/nonexistent/modem波特率9600失败,非法操作，不能打开串口！", ex.Message);
            }
            finally
            {
                ProgramFixture.SetAppSetting("PortNumber", port);
            }
        }

        [Fact]
        public void ClientIPRefusesOtherAddresses()
        {
            // A regular expression, so only client addresses beginning with "10." match.
            ProgramFixture.SetAppSetting("ClientIP", @"^10\.");
            try
            {
                // 本机127.0.0.1的调用不验证
                ProgramFixture.Send("13800138000", "本机");
                string pdu;
                Assert.True(program.SentPdus.TryTake(out pdu, 5000));

                // 从127.0.0.2调用
                Uri url = new Uri(MainForm.Url.Replace("localhost", "127.0.0.1"));
                ServicePointManager.FindServicePoint(url).BindIPEndPointDelegate =
                    (sp, remote, retry) => new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0);
                using (GsmModemServiceClient c = new GsmModemServiceClient(
                    new WSHttpBinding(SecurityMode.None), new EndpointAddress(url)))
                {
                    var ex = Assert.ThrowsAny<FaultException>(() => c.Send("13800138000", "外部"));
                    Assert.Equal(@"客户端的IP地址:127.0.0.2不和服务允许的IP地址:^10\.相匹配", ex.Message);
                }
            }
            finally
            {
                // The key is removed rather than given back an earlier value.
                ProgramFixture.SetAppSetting("ClientIP", null);
            }
        }
    }
}
