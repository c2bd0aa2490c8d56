/*
 * Sends one message through the shared modem, using the serial port from the PortNumber app
 * setting. When that setting is empty, Init is skipped, so GsmModem keeps its previous port or
 * auto-selects one.
 */
using System;
using System.Configuration;
using System.Threading;

namespace Quasalia.Services.GsmModem
{
    public class GsmModemSender
    {
        public GsmModemSender()
        {
            // 短信猫的串口取自配置PortNumber,为空时自动选择
            PortNumber = ConfigurationManager.AppSettings["PortNumber"];
        }

        private string PortNumber
        {
            get;
            set;
        }

        public void Send(string receiver, string content)
        {
            // TryEnter does not wait, so a second concurrent send fails here at once instead of
            // queuing.
            if (!Monitor.TryEnter(GsmModem.mDeviceLocker))
            {
                throw new Exception("发送短信时短信猫正在使用中");
            }

            try
            {
                if (!string.IsNullOrEmpty(PortNumber))
                {
                    GsmModem.Init(this.PortNumber);
                }

                GsmModem.Send(receiver, content);
            }
            finally
            {
                Monitor.Exit(GsmModem.mDeviceLocker);
            }
        }
    }
}
