using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using Quasalia.Services.GsmModem;

namespace Quasalia.Services.GsmModem
{
    /// <summary>
    /// 短信猫管理器
    /// </summary>
    class GsmModem
    {
        /// <summary>
        /// ss_port is recreated by every ConnectModem and set to null by DisconnectModem, so it is
        /// only usable between those two calls.
        /// </summary>
        private CommPort ss_port;                     // serial port used by modem
        private PDUdecoding pdu = new PDUdecoding();  // instant of the pdu decoding class
        private bool mSetPDUMessageType = false;      // 是否设为PDU模式
        /// <summary>
        /// Callers outside this class take this with Monitor.TryEnter, so a second concurrent
        /// caller gets an exception at once instead of waiting.
        /// </summary>
        internal static readonly object mDeviceLocker = new object();
        /// <summary>
        /// One instance per process. PortNum, CenterNumber and the PDU-mode flag found by one
        /// operation are reused by every later one.
        /// </summary>
        private static GsmModem mCurrent = new GsmModem();
        /// <summary>
        /// Serialises the static entry points, so only one open-command-close cycle touches the
        /// port at a time.
        /// </summary>
        private static readonly object operationLock = new object();

        /// <summary>
        /// Private, so mCurrent is the only instance.
        /// </summary>
        private GsmModem() { }

        ~GsmModem()
        {
            DisconnectModem();
        }

        /// <summary>
        /// Only records the port; the next operation connects. A non-empty name turns
        /// auto-selection off for good, because AutoSelectModemPort returns early whenever PortNum
        /// is set.
        /// </summary>
        public static void Init(string portNum)
        {
            mCurrent.PortNum = portNum;
        }

        #region ConnectModem functions 连接猫部分的函数

        /// <summary>
        /// 如果就一个短信猫,使用本函数自动选择
        /// </summary>
        private void AutoSelectModemPort()
        {
            // Port already selected
            if (string.IsNullOrEmpty(PortNum) == false)
            {
                return;
            }

            // 尝试每一个串口选择可以联接上的设备
            string[] arrPortNames = SerialPort.GetPortNames();

            // Keeps the first port on which the full ConnectModem sequence succeeds.
            foreach (string pn in arrPortNames)
            {
                // 设置待尝试的串口信息
                this.PortNum = pn;
                try
                {
                    // 尝试连接
                    ConnectModem();
                    // 如果成功意味着成功选择可以联接的串口,退出
                    break;
                }
                catch
                {
                    // If every port fails, the loop ends with PortNum empty rather than set to the
                    // last port tried, and the caller's ConnectModem then throws.
                    this.PortNum = string.Empty;
                    // 联接不成功,试试下一个串口或放弃自动选择
                }
                finally
                {
                    // The probe connection is always closed, and callers open a fresh one right
                    // after. A successful probe has already cached CenterNumber and PDU mode.
                    DisconnectModem();
                }
            }
        }

        // Configure modem to store incomming sms in sim
        private void SetReceiveOptions()
        {
            // Runs on every connection, unlike the centre-number and PDU-mode steps, which are
            // cached.
            ss_port.Write(Encoding.ASCII.GetBytes("AT+CNMI=2,1\r"));
            if (!IsOKResponse(GetResponse()))
            {
                throw new Exception("设置短信接收方式失败");
            }
        }

        // Recieve all messages
        private void ReceiveMessages()
        {
            // Tells modem to send all messages to COM
            // 告诉猫从COM发送所有消息
            ss_port.Write(Encoding.ASCII.GetBytes("AT+CMGL=4"));
            string sResponse = GetResponse();
            if (!IsOKResponse(sResponse))
            {
                throw new Exception("接收消息失败");
            }

            // Split into messges
            string[] strMessages = sResponse.Split(new string[] { "\r\n" }, 
                StringSplitOptions.RemoveEmptyEntries);
        }

        // Connect modem to application
        private void ConnectModem()
        {
            // An empty PortNum here means auto-selection found no working port.
            if (string.IsNullOrEmpty(PortNum))
            {
                throw new Exception("未能检测到短信猫");
            }

            // Open port
            ss_port = new CommPort();
            ss_port.PortNum = this.PortNum;		// Port to open 
            ss_port.BaudRate = this.BaudRate;	// Port BaudRate
            ss_port.ByteSize = 8;				// Port ByteSize 
            // 0 means no parity, so Open leaves the parity-check flag clear.
            ss_port.Parity = 0;                 // Port Parity 
            ss_port.StopBits = 0;               // Port StopBits (0 = 1 stop bit)
            // In milliseconds. This becomes the total read timeout, so every GetResponse can block
            // up to 5 s when the modem stays silent.
            ss_port.ReadTimeout = 5000;         // Read timeout 

            try
            {
                // Order matters. The AT check proves the modem answers. The centre number is
                // needed by every PDU built in SendPart. PDU mode must be set before AT+CMGS can
                // take a hex PDU.
                ss_port.Open();
                TestATCommand();            // Does the modem receive commands
                SetCenterNumber();          // Get center number
                SetPDUMessageType();        // Use PDU message format
                SetReceiveOptions();        // Read -> send to com port
            }
            catch (Exception ex)
            {
                throw new Exception(
                    string.Format("打开串口{0}波特率{1}失败,"+ex.Message,
                    this.PortNum, this.BaudRate),ex);
            }
        }

        // Disconnect modem from application
        private void DisconnectModem()
        {
            // Disconnect from COM port
            if (ss_port != null)
            {
                if (ss_port.Opened)
                {
                    ss_port.Close();
                }
                // Dropping the reference makes the next ConnectModem start with a new CommPort.
                ss_port = null;
            }
        }
        #endregion

        #region Properties 属性

        /// <summary>
        /// 短信中心号
        /// </summary>
        public string CenterNumber
        {
            get;
            set;
        }

        /// <summary>
        /// 短信猫的串口号,格式形式如COM40
        /// </summary>
        public string PortNum
        {
            get;
            set;
        }

        /// <summary>
        /// Default used unless BaudRate is set; nothing in this class changes it.
        /// </summary>
        private int mBaudRate = 9600;

        /// <summary>
        /// 获取或设置波特率属性
        /// </summary>
        public int BaudRate
        {
            get { return mBaudRate; }
            set { mBaudRate = value; }
        }
        #endregion

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="mobileNumber">接收手机号</param>
        /// <param name="content">短信内容</param>
        public static void Send(string mobileNumber,string content)
        {
            // The whole split-and-send runs under one lock, so parts of two messages never
            // interleave on the modem.
            lock (operationLock)
            {
                mCurrent.SendWhole(mobileNumber,content);
            }
        }

        /// <summary>
        /// 获取短信猫已经收到的短信
        /// </summary>
        /// <returns>短信猫已经收到的短信</returns>
        public static List<ReceivedSM> GetReceivedMessages()
        {
            lock (operationLock)
            {
                return mCurrent.GetSimMessages();
            }
        }

        /// <summary>
        /// 删除短信猫中指定位置的短信
        /// </summary>
        /// <param name="place">短信位置</param>
        public static void RemoveReceivedMessage(int place)
        {
            lock (operationLock)
            {
                mCurrent.RemoveSimMessage(place);
            }
        }

        /// <summary>
        /// place is the storage index of the message on the modem. The reply is read but its
        /// content does not affect the outcome.
        /// </summary>
        public void RemoveSimMessage(int place)
        {
            try
            {
                AutoSelectModemPort();
                ConnectModem();
                ss_port.Write(Encoding.ASCII.GetBytes("AT+CMGD=" + place.ToString() + "\r"));
                GetResponse();
            }
            finally
            {
                DisconnectModem();
            }
        }

        public List<ReceivedSM> GetSimMessages()
        {
            try
            {
                AutoSelectModemPort();
                // The listing is read with GetResponse(6000). Its argument is a byte count, not a
                // wait: one read returns up to 6000 bytes that arrive within ReadTimeout.
                ConnectModem();

                // 读取SIM卡中的全部消息
                ss_port.Write(Encoding.ASCII.GetBytes("AT+CMGL=4\r"));//AT+CMGL=ALL
                // 等待短信读取返回结果
                string response = GetResponse(6000);
                // 解析短信文本对象
                return ReceivedSM.ParseList(response);
            }
            finally
            {
                // Runs even when parsing throws, so the port is never left open.
                DisconnectModem();
            }
        }

        /// <summary>
        /// 拆分发送超长短信
        /// </summary>
        /// <param name="content">需要拆分的短信</param>
        /// <returns>拆分后的发送列表</returns>
        /// <remarks>GSM网络中文字长度按GSM编码格式调整为70汉字(PDU格式)/153汉字(Text格式)</remarks>
        public static IList<string> SplitMessageContent(string content)
        {
            // 按最大短信长度为70的倍数进行拆分
            if (content.Length <= 70)
            {
                // Up to 70 characters, including an empty string, go out as one part with no (i/n)
                // prefix.
                List<string> retval = new List<string>();
                retval.Add(content);
                return retval;
            }
            int textlen = content.Length;
            // 分10条时序号(n/10)占6到7个字符,每条只能放63个字符
            int max = textlen > 65 * 9 ? 63 : 65;
            // Ceiling division. Example: 150 characters gives 150/65 = 2, and 2*65 = 130 < 150, so
            // 3 parts of 65, 65 and 20.
            int partcount = textlen / max;
            if (partcount * max < textlen) partcount++;
            // The cap is 10 parts, so 630 characters at most.
            if (partcount > 10)
            {
                throw new Exception("不支持拆分短信为10条以上");
            }

            List<string> parts = new List<string>();
            for (int i = 0; i < partcount; i++)
            {
                int len = max;
                if (i.Equals(partcount - 1))
                {
                    // Only the last part can be shorter; it takes whatever remains.
                    len = textlen - max * i;
                }
                parts.Add(string.Format("({0}/{1}){2}",
                    i + 1, partcount, content.Substring(max * i, len)));
            }
            return parts;
        }

        /// <summary>
        /// 等待写入
        /// </summary>
        bool WaitSend(string response)
        {
            // Check for the > prompt
            if (response.Length > 0 && response.Trim().EndsWith(">"))
                return true;
            else 
                return false;
        }

        /// <summary>
        /// Connects once for all parts and closes afterwards, even if a part fails midway. Parts
        /// already sent stay sent.
        /// </summary>
        private void SendWhole(string mobileNumber, string content)
        {
            try
            {
                AutoSelectModemPort();
                ConnectModem();

                foreach (string c in SplitMessageContent(content))
                {
                    SendPart(mobileNumber, c);
                }
            }
            finally
            {
                DisconnectModem();
            }
        }

        /// <summary>
        /// 发送分段的短信
        /// </summary>
        private void SendPart(string mobileNumber, string content)
        {
            // 对于发送内容进行检查
            if (content.Length > 70)
            {
                // 70 UCS-2 characters fill the 140-octet user data of one SMS.
                throw new Exception("短信的内容大于70不能发送:" + content);
            }
            // send test command
            TestATCommand();

            // 对信息进行编码,获得PDU编码格式
            string message = pdu.smsDecodedsms(CenterNumber, mobileNumber, content);
            // AT+CMGS takes the TPDU length in octets, excluding the service-centre prefix.
            string command = string.Format("AT+CMGS={0}\r", pdu.nLength);

            // 发送命令
            // send send sms command
            ss_port.Write(Encoding.ASCII.GetBytes(command));
            // 等待写入标志(>)
            string response = GetResponse();
            // The modem answers AT+CMGS with a > prompt when it is ready for the PDU; the PDU is
            // written only after that.
            if (!WaitSend(response))
            {
                throw new Exception("未能得到允许发送消息标志");
            }
            // 发送消息体
            // send sms message
            ss_port.Write(Encoding.ASCII.GetBytes(string.Format("{0}\x01a", message)));

            // 等待发送成功标志
            Thread.Sleep(3000);
            // In the write above, \x01a is one character, 0x1A (Ctrl-Z), since a C# \x escape
            // takes up to four hex digits; it ends the PDU input. After a fixed 3 s pause, this
            // read and the loop below collect the send result.
            response = GetResponse();

            // 最多再等待发送60秒钟
            for (int i = 0; i < 60 && string.IsNullOrEmpty(response); i++)
            {
                // Worst case: 3 s plus 60 rounds of a 1 s sleep and a read of up to 5 s, about 363
                // s.
                Thread.Sleep(1000);
                response = GetResponse();
            }

            // 没有返回发送结果到串口报异常
            if (string.IsNullOrEmpty(response))
            {
                throw new Exception("未能得到短信发送返回结果");
            }
            
            // 发送不成功报异常
            if (IsErrorResponse(response))
            {
                // Success is judged only by the absence of ERROR; OK is not required.
                throw new Exception("短信发送失败");
            }
        }

        /// <summary>
        /// 得到串口响应
        /// </summary>
        /// <returns>串口响应</returns>
        private string GetResponse()
        {
            // Reads at most 128 bytes, and longer replies are left for the next read. An empty
            // string means nothing arrived within ReadTimeout.
            return ASCIIEncoding.ASCII.GetString(ss_port.Read(128));
        }

        private string GetResponse(int length)
        {
            // length is a byte count, not a timeout.
            return ASCIIEncoding.ASCII.GetString(ss_port.Read(length));
        }

        private bool IsErrorResponse(string response)
        {
            // Substring match anywhere in the reply.
            return response.IndexOf("ERROR") >= 0;
        }

        private bool IsOKResponse(string response)
        {
            // Substring match anywhere in the reply, so OK inside other text also counts.
            return response.IndexOf("OK") >= 0;
        }

        /// <summary>
        /// 设置短信猫使用PDU格式
        /// </summary>
        private void SetPDUMessageType()
        {
            // Set once per process. Later connections assume the modem has stayed in PDU mode
            // since the first one.
            if (mSetPDUMessageType)
            {
                return;
            }

            ss_port.Write(Encoding.ASCII.GetBytes("AT+CMGF=0\r"));
            if (!IsOKResponse(GetResponse()))
            {
                throw new Exception("设置为PDU消息失败");
            }
            mSetPDUMessageType = true;
        }

        /// <summary>
        /// 取短信猫中心号
        /// </summary>
        private void SetCenterNumber()
        {
            // 如果已经获取过一次不再取
            if (!string.IsNullOrEmpty(this.CenterNumber))
            {
                // Cached for the process lifetime after the first successful query.
                return;
            }

            // 要求返回短信中心
            ss_port.Write(Encoding.ASCII.GetBytes("AT+CSCA?\r"));
            // 返回格式如:+CSCA?0013802791500OK
            string response = GetResponse();
            if (response.IndexOf("\"+") >= 0)
            {
                // Takes exactly the 13 characters after the quote and plus sign, dropping the +.
                // Substring throws if fewer than 13 follow.
                CenterNumber = response.Substring(response.IndexOf("\"+") + 2, 13);
                return;
            }
            else
            {
                throw new Exception("不能获取手机短信中心号");
            }
        }

        /// <summary>
        /// 发出AT指令使短信猫准备发送
        /// </summary>
        private void TestATCommand()
        {
            // Up to 5 attempts. A > reply means the modem is still waiting for a PDU from an
            // unfinished AT+CMGS. Ctrl-Z (0x1A) ends that input so the next AT can get OK.
            int Tries = 5;
            for (int i = 0; i < Tries; i++)
            {
                ss_port.Write(Encoding.ASCII.GetBytes("AT\r"));
                String response = GetResponse();
                if (IsOKResponse(response))
                {
                    return;
                }
                if (WaitSend(response))
                {
                    ss_port.Write(Encoding.ASCII.GetBytes("\x01a"));
                }
            }
            throw new Exception("连接短信猫失败");
        }

        #region 辅助类定义部分

        /// <summary>
        /// 短信猫串口通讯类
        /// </summary>
        private class CommPort
        {
            // API functions:申明Windows API中的串口通讯所需的函数
            // See http://msdn.microsoft.com/en-us/library/dd303315.aspx
            private const uint GENERIC_READ = 0x80000000;
            private const uint GENERIC_WRITE = 0x40000000;
            private const int OPEN_EXISTING = 3;
            private const int INVALID_HANDLE_VALUE = -1;

            // comm port variables
            public string PortNum;		//portnum
            public int BaudRate;		//baudrate
            public byte ByteSize;		//bytesize
            public byte Parity;		    //parity
            public byte StopBits;		//stopbits
            public int ReadTimeout;		//readtimeout
            /// <summary>
            /// 表示串口是否打开的状态
            /// </summary>
            public bool Opened;

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern int CreateFile(
                string lpFileName,
                uint dwDesiredAccess,
                int dwShareMode,
                int lpSecurityAttributes,
                int dwCreationDisposition,
                int dwFlagsAndAttributes,
                int hTemplateFile);

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool GetCommState(
                int hFile,
                ref DCB lpDCB);

            // Define missing DCB structure see
            // See: http://msdn.microsoft.com/en-us/library/aa363214.aspx
            public struct DCB
            {
                public int DCBlength;           /* sizeof(DCB)					*/
                public int BaudRate;            /* Baudrate at which running	*/
                public uint flags;              /* Bit fields: fBinary (bit 0), fParity (bit 1), ... */
                public ushort wReserved;        /* Not currently used			*/
                public ushort XonLim;           /* Transmit X-ON threshold		*/
                public ushort XoffLim;          /* Transmit X-OFF threshold		*/
                public byte ByteSize;           /* Number of bits/byte, 4-8		*/
                public byte Parity;             /* 0-4=None,Odd,Even,Mark,Space */
                public byte StopBits;           /* 0,1,2 = 1, 1.5, 2			*/
                public char XonChar;            /* Tx and Rx X-ON character		*/
                public char XoffChar;           /* Tx and Rx X-OFF character	*/
                public char ErrorChar;          /* Error replacement char		*/
                public char EofChar;            /* End of Input character		*/
                public char EvtChar;            /* Recieved Event character		*/
                public ushort wReserved1;       /* Fill for now.				*/
            };

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool BuildCommDCB(
                string lpDef,
                ref DCB lpDCB);

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool SetCommState(
                int hFile,
                ref DCB lpDCB);

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool GetCommTimeouts(
                int hFile,
                ref COMMTIMEOUTS lpCommTimeouts);

            // Define missing COMMTIMEOUTS structure
            // See http://msdn.microsoft.com/en-us/library/aa363190.aspx
            private struct COMMTIMEOUTS
            {
                public int ReadIntervalTimeout;
                public int ReadTotalTimeoutMultiplier;
                public int ReadTotalTimeoutConstant;
                public int WriteTotalTimeoutMultiplier;
                public int WriteTotalTimeoutConstant;
            };

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool SetCommTimeouts(
                int hFile,
                ref COMMTIMEOUTS lpCommTimeouts);

            // See http://msdn.microsoft.com/en-us/library/aa363268.aspx
            // Define missing OVERLAPPED structure
            private struct OVERLAPPED
            {
                public int Internal;		//NT Use internal
                public int InternalHigh;	//NT Use internal
                public int Offset;		    //If Read non zero if Write
                public int OffsetHigh;		//Can also be given as two Strings :Offset;OffsetHigh
                public int hEvent;          //event handle
            };

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool ReadFile(
                int hFile,					//Handle of file to read
                byte[] lpBuffer,			//Address of buffer that receives data
                int nNumberOfBytesToRead,	//Number of bytes to read
                ref int lpNumberOfBytesRead,//Address of number of bytes read
                ref OVERLAPPED lpOverlapped	//Address of structure for data 
                );

            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool WriteFile(
                int hFile,					//Handle to file to write to 
                byte[] lpBuffer,			//Address of buffer containing data write 
                int nNumberOfBytesToWrite,	//Number of bytes to write 
                ref int lpNumberOfBytesWritten,//Address of number of bytes written 
                ref OVERLAPPED lpOverlapped //Address of structure for data 
                );
            /// <summary>
            /// 关闭串口
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern bool CloseHandle(
                int hObject		//Handle of object to close
                );

            /// <summary>
            /// 用来获取串口调用状态
            /// </summary>
            [System.Runtime.InteropServices.DllImport("kernel32.dll")]
            private static extern UInt32 GetLastError();

            /// <summary>
            /// INVALID_HANDLE_VALUE marks the port as closed; Read and Write throw while it holds.
            /// </summary>
            private int hComm = INVALID_HANDLE_VALUE;

            /// <summary>
            /// 打开串口
            /// </summary>
            public void Open()
            {
                // Local Variables
                DCB dcbCommPort = new DCB();
                COMMTIMEOUTS ctoCommPort = new COMMTIMEOUTS();

                // Open COMM device
                hComm = CreateFile(PortNum,
                    GENERIC_READ | GENERIC_WRITE,
                    0,	// must be opened with exclusive-access
                    0,	// default security attributes
                    OPEN_EXISTING, // must use OPEN_EXISTING
                    0,	// not overlapped I/O
                    0);	// hTemplate must be NULL for comm devices

                // CreateFile returns -1 on failure, for example when another process holds the
                // port, since share mode 0 asks for exclusive access.
                if (hComm == INVALID_HANDLE_VALUE)
                {
                    // Port can't be opened
                    throw (new ApplicationException("非法操作，不能打开串口！"));
                }

                // Build on the current configuration, and skip setting the size
                // of the input and output buffers with SetupComm.

                // Get current configuration of serial communication port.
                GetCommTimeouts(hComm, ref ctoCommPort);

                // Change the COMMTIMEOUTS structure settings.
                ctoCommPort.ReadTotalTimeoutConstant = ReadTimeout;
                // With both multipliers at 0, the read limit is ReadTimeout ms regardless of byte
                // count, and writes have no total timeout.
                ctoCommPort.ReadTotalTimeoutMultiplier = 0;
                ctoCommPort.WriteTotalTimeoutMultiplier = 0;
                ctoCommPort.WriteTotalTimeoutConstant = 0;

                // Set the new configuration of serial communication port.
                SetCommTimeouts(hComm, ref ctoCommPort);

                // See http://msdn.microsoft.com/en-us/library/aa363188.aspx for
                // DCB structure.
                GetCommState(hComm, ref dcbCommPort);

                // Only the baud rate, framing and flags are changed; the other DCB fields keep
                // what GetCommState returned. Setting flags to 0 clears every flag bit, flow
                // control included, before bit 0 (fBinary) and bit 1 (fParity) are set.
                dcbCommPort.BaudRate = BaudRate;

                // Set Flags to all 0.
                dcbCommPort.flags = 0;
                // Binary Mode (skip EOF check)
                dcbCommPort.flags |= 1;

                // 0-4=None,Odd,Even,Mark,Space
                if (Parity > 0)
                {
                    // Enable Parity Checking
                    dcbCommPort.flags |= 2;
                }

                dcbCommPort.Parity = Parity;
                dcbCommPort.ByteSize = ByteSize;
                dcbCommPort.StopBits = StopBits;

                // Set new state.
                if (!SetCommState(hComm, ref dcbCommPort))
                {
                    // Port can't be opened
                    Close();
                    throw (new ApplicationException("非法操作，不能打开串口！"));
                }

                // Set only after SetCommState succeeds; DisconnectModem uses it to decide whether
                // to Close.
                Opened = true;
            }

            /// <summary>
            /// 释放串口
            /// </summary>
            public void Close()
            {
                if (hComm != INVALID_HANDLE_VALUE)
                {
                    CloseHandle(hComm);
                }
            }

            /// <summary>
            /// Blocks until NumBytes arrive or the read timeout passes. It returns only the bytes
            /// actually read, possibly none.
            /// </summary>
            public byte[] Read(int NumBytes)
            {
                // Local Variables
                OVERLAPPED overlappedCommPort = new OVERLAPPED();
                byte[] bBytes = new byte[NumBytes];
                int BytesRead = 0;

                if (hComm != INVALID_HANDLE_VALUE)
                {
                    // Read Data from the Comm Port
                    ReadFile(hComm, bBytes, NumBytes, ref BytesRead, ref overlappedCommPort);

                    // Only interested in data that was read...
                    byte[] bBytesRead = new byte[BytesRead];
                    Array.Copy(bBytes, bBytesRead, BytesRead);
                    return bBytesRead;
                }
                else
                {
                    throw (new ApplicationException("串口未打开！"));
                }
            }

            public void Write(byte[] WriteBytes)
            {
                // Local Variables
                OVERLAPPED overlappedCommPort = new OVERLAPPED();
                int BytesWritten = 0;

                if (hComm != INVALID_HANDLE_VALUE)
                {
                    // Write Data to the Serial Port
                    WriteFile(hComm, WriteBytes, WriteBytes.Length, ref BytesWritten, ref overlappedCommPort);
                }
                else
                {
                    throw (new ApplicationException("串口未打开！"));
                }
            }
        }

        private class HexCon
        {
            ///<summary>
            /// 转换字节到16进制文本
            ///</summary>
            ///<param name="InBytes">要转换的字节</param>
            ///<returns>转换结果</returns>
            public static string ByteToString(byte[] InBytes)
            {
                string StringOut = "";
                foreach (byte InByte in InBytes)
                {
                    // Each byte becomes two hex digits and a space, so the result always ends with
                    // a space, which StringToByte relies on.
                    StringOut = StringOut + String.Format("{0:X2} ", InByte);
                }
                return StringOut;
            }

            ///<summary>
            ///将16进制文本转换为字节
            ///<summary>
            ///<param name="InString">要转换的文本</param>
            ///<returns>转换结果</returns>
            public static byte[] StringToByte(string InString)
            {
                string[] ByteStrings;
                ByteStrings = InString.Split(" ".ToCharArray());
                byte[] ByteOut;
                // Length - 1 drops the empty token after the trailing space. Example: "0A FF "
                // splits into 0A, FF and an empty string, giving 2 bytes.
                ByteOut = new byte[ByteStrings.Length - 1];
                for (int i = 0; i < ByteStrings.Length - 1; i++)
                {
                    ByteOut[i] = Convert.ToByte(ByteStrings[i], 16);
                }
                return ByteOut;
            }
        }

        /// <summary>
        /// 用于对短信进行
        /// <see cref="!:http://baike.baidu.com/view/13526.htm"/>编码的类
        /// </summary>
        private class PDUdecoding
        {
            // TPDU length used by the AT+CMGS command
            public string nLength;

            /// <summary>
            /// UCS-2 user data: big-endian UTF-16 bytes as hex, prefixed by the octet count in two
            /// hex digits. Example: "Hi" is 00 48 00 69, giving "0400480069".
            /// </summary>
            public string smsPDUEncoded(string srvContent)
            {
                Encoding ucs2 = Encoding.BigEndianUnicode;

                string content = string.Empty;
                byte[] b = ucs2.GetBytes(srvContent);
                for (int i = 0; i < b.Length; i++)
                {
                    content += BitConverter.ToString(b, i, 1);
                }
                content = string.Format("{0:X2}{1}", (content.Length / 2), content);
                return content;
            }

            // Converts the SMSCenterNumber to PDU format
            public string smsDecodedCenterNumber(string srvCenterNumber)
            {
                // Swaps each digit pair and pads an odd last digit with F, then prefixes 91 and
                // the octet count. Example: "12345" becomes 2143F5, then 912143F5, then
                // 04912143F5.
                string CenterNumber = null;

                int index = srvCenterNumber.Length;
                for (int i = 1; i < index; i = i + 2)
                {
                    CenterNumber += srvCenterNumber[i];
                    CenterNumber += srvCenterNumber[i - 1];
                }
                if (index % 2 != 0)
                {
                    CenterNumber += 'F';
                    CenterNumber += srvCenterNumber[index - 1];
                }
                CenterNumber = string.Format("91{0}", CenterNumber);
                CenterNumber = string.Format("{0:X2}{1}", 
                    CenterNumber.Length / 2, CenterNumber);
                return CenterNumber;
            }

            // Converts the receipants mobile number to PDU format
            public string smsDecodedNumber(string srvNumber)
            {
                // Adds 86 unless already present, then swaps digit pairs as for the centre number,
                // with no type or length prefix. Example: "123" becomes 86123, then 6821F3. Input
                // shorter than two characters makes Substring throw.
                string mNumber = null;

                if (srvNumber.Substring(0, 2) != "86")
                {
                    srvNumber = string.Format("86{0}", srvNumber);
                }
                int index = srvNumber.Length;
                for (int i = 1; i < index; i = i + 2)
                {
                    mNumber += srvNumber[i];
                    mNumber += srvNumber[i - 1];
                }
                if (index % 2 != 0)
                {
                    mNumber += 'F';
                    mNumber += srvNumber[index - 1];
                }
                return mNumber;
            }

            // Builds the complete PDU message
            // index of the string in the following format 
            //               SC Addr -1 or more    
            //               len of PDU type - 1byte  - 2 char     
            //               Recipient number 1-12bytes  + 1 place for toad[1]
            //               TP-PID 1byte
            //               TP-DCS 1byte
            //               Message content              
            public string smsDecodedsms(string strCenterNumber, string strNumber, string strSMScontent)
            {
                // 0D91 declares a 13-digit international destination, so the number must be 13
                // digits once 86 is added. 08 selects UCS-2 coding for the content.
                string SMSMessage = string.Format("{0}11000D91{1}000800{2}",
                    smsDecodedCenterNumber(strCenterNumber),
                    smsDecodedNumber(strNumber),
                    smsPDUEncoded(strSMScontent));

                // 11 is length of PDU - SC INFO
                nLength = string.Format("{0:D2}", (SMSMessage.Length -
                                   smsDecodedCenterNumber(strCenterNumber).Length) / 2);

                // nLength counts TPDU octets: the hex length minus the centre-number part, halved
                // and written with at least two digits.
                return SMSMessage;
            }
        }
        #endregion
    }
}
