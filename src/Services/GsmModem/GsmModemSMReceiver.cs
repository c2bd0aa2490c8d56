/*
 * Reads and deletes messages stored on the modem through the static GsmModem entry points. When
 * another caller holds the shared device lock, it throws at once instead of waiting. Clear finds
 * the modem position in the list kept by the last Receive.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Quasalia.Services.GsmModem
{
    public class GsmModemSMReceiver
    {
        private List<ReceivedSM> mReceivedMessage;

        public void Clear(int index)
        {
            if (!Monitor.TryEnter(GsmModem.mDeviceLocker))
            {
                throw new Exception("清除已接收短信时,短信猫正在使用中");
            }

            try
            {
                // index selects an entry in the list saved by the latest Receive, and the modem
                // deletes that entry's Place, not index; before any Receive the list is null and
                // this throws.
                ReceivedSM item = mReceivedMessage[index];
                GsmModem.RemoveReceivedMessage(item.Place);
            }
            finally
            {
                Monitor.Exit(GsmModem.mDeviceLocker);
            }
        }

        /// <summary>
        /// 接收短信
        /// </summary>
        /// <returns>接收到的短信列表</returns>
        public IList<ReceivedSM> Receive()
        {
            if (!Monitor.TryEnter(GsmModem.mDeviceLocker))
            {
                throw new Exception("接收短信时短信猫正在使用中");
            }

            try
            {
                mReceivedMessage = GsmModem.GetReceivedMessages();
                return mReceivedMessage;
            }
            finally
            {
                Monitor.Exit(GsmModem.mDeviceLocker);
            }
        }
    }
}
