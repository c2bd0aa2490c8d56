/*
 * Test dialog that sends one message through the web service client to the typed address. It saves
 * that address in MainForm.Url so the next dialog starts with it, and it closes after showing the
 * outcome.
 */
using System;
using System.Windows.Forms;
using System.ServiceModel;
using Quasalia.Client;

namespace Quasalia.Services
{
    public partial class TestSendDialog : Form
    {
        public TestSendDialog()
        {
            InitializeComponent();
            this.textBoxAddress.Text = MainForm.Url;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Only the empty-address path re-enables the button, because every other path closes
            // the dialog.
            this.button1.Enabled = false;
            // 保存服务地址
            MainForm.Url = this.textBoxAddress.Text;
            if (string.IsNullOrEmpty(MainForm.Url))
            {
                MessageBox.Show("未能得到发送地址");
                this.button1.Enabled = true;
                return;
            }
            // 使用WSHttpBinding绑定
            WSHttpBinding b = new WSHttpBinding(SecurityMode.None);
            using (GsmModemServiceClient c = new GsmModemServiceClient(b, new EndpointAddress(MainForm.Url)))
            {
                try
                {
                    // The one-hour timeout covers the modem's slow sends: each part may wait over
                    // a minute, and long text splits into up to ten parts.
                    c.InnerChannel.OperationTimeout = new TimeSpan(1, 0, 0);
                    c.Send(textBoxReceiver.Text, textBoxContent.Text);
                    MessageBox.Show("短信发送成功");
                    this.Close();
                }
                catch (Exception ex)
                {
                    // 出错的通道在using结束关闭时会再抛出异常,先中止它
                    c.Abort();
                    MessageBox.Show("短信发送失败\r\n"+ex.Message);
                    this.Close();
                }
            }
        }
    }
}
