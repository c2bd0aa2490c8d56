/*
 * Checks the receive path directly against the modem stub and the PDU list parser, bypassing the
 * service. The first test opens the port itself and depends on the messages the stub loads from
 * sim.txt. The second feeds a fixed listing text to ReceivedSM.ParseList.
 */
using System;
using Quasalia.Services.GsmModem;
using Xunit;

namespace Quasalia.Services.Tests
{
    [Collection("program")]
    public class ReceiveTests
    {
        private readonly ProgramFixture program;

        public ReceiveTests(ProgramFixture program)
        {
            this.program = program;
        }

        [Fact]
        public void ReceiveThenClearRemovesTheMessage()
        {
            // 与GsmModemSender一样设置串口
            GsmModem.GsmModem.Init(program.Port);
            GsmModemSMReceiver receiver = new GsmModemSMReceiver();

            // Expects sim.txt's two messages in this order; after Clear(0) the shared stub keeps
            // only one message, so later Receive calls in the same run see the reduced SIM.
            var messages = receiver.Receive();
            Assert.Equal(2, messages.Count);
            Assert.Equal(new[] { "你好", "hello" }, new[] { messages[0].Content, messages[1].Content });

            receiver.Clear(0);
            messages = receiver.Receive();
            Assert.Equal(2, Assert.Single(messages).Place);
        }

        [Fact]
        public void ParseListDecodesEachListedPdu()
        {
            // The header line carries the place number; the final +CMGL: 9 entry's PDU ends the
            // string without a trailing CRLF.
            string listing = "AT+CMGL=4\r\n"
                + "+CMGL: 3,1,,24\r\n"
                + "0891683108200705F0040D91683119325476F8000821203141251023044F60597D\r\n"
                + "0891683108200705F00405A10180F600002120314125102305E8329BFD06\r\n"
                + "+CMGL: 7,0,,19\r\n"
                + "0891683108200705F00405A10180F600002120314125102308E8329BFD4697D9\r\n"
                + "+CMGL: 8,0,,19\r\n"
                + "0891683108200705F00405A10180F600002120314125102307E8329BFD469701\r\n"
                + "\r\n+CMGL: 9,0,,19\r\n"
                + "0891683108200705F00405A10180F600002120314125102307E8329BFD4697D9";

            var list = ReceivedSM.ParseList(listing);

            // 不跟在+CMGL之后的行和最后一行不解析
            Assert.Equal(3, list.Count);
            // The entries come back in listing order, starting with place 3.
            ReceivedSM ucs2 = list[0];
            Assert.Equal(3, ucs2.Place);
            Assert.Equal("13800270500", ucs2.CenterNumber);
            Assert.Equal("13912345678", ucs2.SenderNumber);
            Assert.Equal(new DateTime(2012, 2, 13, 14, 52, 1), ucs2.Time);
            Assert.True(ucs2.ChineseEncoding);
            Assert.Equal("你好", ucs2.Content);

            ReceivedSM bit7 = list[1];
            Assert.Equal(7, bit7.Place);
            Assert.Equal("10086", bit7.SenderNumber);
            Assert.False(bit7.ChineseEncoding);
            // 7个字节中带出第8个字符
            Assert.Equal("hellohel", bit7.Content);
            // 7个字符时最后一个字节只剩填充位,按用户数据长度不多出字符
            Assert.Equal("hellohe", list[2].Content);
        }
    }
}
