using System;
using System.Threading;

namespace Quasalia.Services.GsmModem
{
    public class GsmModemSender
    {
        private string PortNumber
        {
            get;
            set;
        }

        public void Send(string receiver, string content)
        {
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
