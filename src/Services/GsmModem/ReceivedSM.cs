/*
 * Turns a modem's +CMGL listing reply into ReceivedSM records. ParseList pairs each +CMGL header
 * line with the PDU line after it, then calls ParsePlace for the storage index and ParseContent
 * for the hexadecimal PDU. ParseContent walks the PDU with a running offset and fills the centre
 * number, sender, encoding flag, time and text, using private helpers for swapped-digit numbers,
 * UCS-2 text and packed 7-bit text. Bad input surfaces as exceptions from Substring, Convert or
 * DateTime, and none are caught here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Quasalia.Services.GsmModem
{
    public class ReceivedSM
    {
        public int Place { get; set; }
        public string Content { get; set; }
        public string SenderNumber { get; set; }

        /// <summary>
        /// 将一次读出的短信转换成List
        /// </summary>
        public static List<ReceivedSM> ParseList(string results)
        {
            List<ReceivedSM> ret = new List<ReceivedSM>();

            var lines = results.Split(new string[] {"\r\n"}, StringSplitOptions.RemoveEmptyEntries);

            string lastLine = string.Empty;
            int len = lines.Length;
            for (int i = 0; i < len; i++)
            {
                string line = lines[i];
                // A line is parsed as a PDU only when the line before it starts with +CMGL, so
                // status lines are skipped; because of the i < len - 1 test, the final line is
                // never parsed.
                if (i < len - 1 && lastLine.StartsWith("+CMGL"))
                {
                    ReceivedSM sm = new ReceivedSM();
                    sm.ParsePlace(lastLine);
                    sm.ParseContent(line);
                    ret.Add(sm);
                }
                lastLine = line;
            }
            return ret;
        }

        /// <summary>
        /// Splitting on commas and colons turns "+CMGL: 3,0,,24" into "+CMGL", " 3", "0", "24", so
        /// Place is 3; Convert accepts the leading space.
        /// </summary>
        public void ParsePlace(string firstLine)
        {
            var strs = firstLine.Split(new char[] { ',', ':' }, StringSplitOptions.RemoveEmptyEntries);
            Place = Convert.ToInt32(strs[1]);
        }

        #region Content解析
        public string CenterNumber { get; set; }
        public bool ChineseEncoding { get; set; }

        /// <summary>
        /// Swaps each pair of characters, so "683158" becomes "861385", then drops a leading 86 and
        /// a trailing F pad, giving "1385"; an odd final character is ignored.
        /// </summary>
        private string GetMobileNumber(string encoded)
        {
            StringBuilder decodedMobileNo = new StringBuilder();
            for (int i = 0; i < encoded.Length / 2; ++i)
            {
                // reverse mobile no. 
                decodedMobileNo.Append(encoded[i * 2 + 1]);
                decodedMobileNo.Append(encoded[i * 2]);
            }

            string mobileNo = decodedMobileNo.ToString();
            if (mobileNo.StartsWith("86"))
                mobileNo = mobileNo.Substring(2);
            if (mobileNo.EndsWith("F"))
                mobileNo = mobileNo.Substring(0, mobileNo.Length - 1);

            return mobileNo;
        }

        /// <summary>
        /// 中文用的是Big - Endian UCS2编码
        /// </summary>
        private string DecodingChinese(string message)
        {
            int count = message.Length / 2; //每两个字符等于一个字节
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; ++i)
                bytes[i] = Convert.ToByte(message.Substring(i * 2, 2), 16); //一个个字节填充

            Encoding encoding = Encoding.BigEndianUnicode;
            return encoding.GetString(bytes);
        }

        /// <summary>
        /// 解码7bit编码的字符串
        /// </summary>
        /// <param name="s">需要解码的字符串</param>
        /// <returns>7bit解码后的字符串</returns>
        private string DecodingBit7(string s)
        {
            // j counts octets within a group of seven, and lastbits carries the high bits left
            // over from the previous octet. For C8 32: 0xC8 & 0x7F = 0x48 'H' with carry 1, then
            // (0x32 << 1 | 1) & 0x7F = 0x65 'e'. After seven octets the carry itself forms an
            // eighth character, which may be padding.
            int j = 0;
            int lastbits = 0;
            StringBuilder decoded = new StringBuilder();
            for (int i = 0; i < s.Length; i += 2)
            {
                byte b = byte.Parse(s.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier);

                decoded.Append((((b << j) | lastbits) & 0x7F).ToString("X2"));
                lastbits = b >> (7 - j);
                j++;
                if (j == 7)
                {
                    decoded.Append(lastbits.ToString("X2"));
                    j = 0;
                    lastbits = 0;
                }
            }

            string res = decoded.ToString();
            byte[] buf = new byte[res.Length / 2];
            for (int i = 0; i < res.Length; i += 2)
            {
                buf[i / 2] = byte.Parse(res.Substring(i, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            }

            return Encoding.ASCII.GetString(buf);
        }

        /// <summary>
        /// Every step moves current by two hex characters per octet, and each offset depends on
        /// lengths read earlier, so the steps can't be reordered.
        /// </summary>
        public void ParseContent(string message)
        {
            int current = 0;
            int SMSCLength = Convert.ToInt32(message.Substring(current, 2), 16) * 2;  //第1==2个字节为短信中心号码长度，转换为字符串长度
            current += 2;

            // 获得短信中心号码
            string SMSC = message.Substring(current + 2, SMSCLength - 2);
            // The length includes the type-of-address octet, so reading starts two characters in;
            // "08" gives 16 characters, 14 of them digits.
            CenterNumber = GetMobileNumber(SMSC);
            current += SMSCLength;


            current += 2;//SMS-DELIVER (1 octet)           基本参数，2位[0…2]  TP-MTI SMS-DELIVER (in the direction SC to MS) ，1位[3]  TP-MMS，1位[5]  TP-RP，1位[6]  TP-UDHI，1位[7]  TP-SRI

            // 获得源手机号码的长度(半字节位数为单位)
            int SenderNumberLength = Convert.ToInt32(message.Substring(current, 2), 16);
            // The length counts digits, but digits are stored in pairs padded with F, so an odd
            // count is rounded up: 11 becomes 12.
            if (SenderNumberLength / 2 < (SenderNumberLength + 1) / 2)
                SenderNumberLength += 1;

            current += 2;


            current += 2;


            // 获得源手机号码
            string encodedSenderNumber = message.Substring(current, SenderNumberLength);
            SenderNumber = GetMobileNumber(encodedSenderNumber);
            current += SenderNumberLength;

            current += 2;


            // 判断编码方式
            ChineseEncoding = (message.Substring(current, 2) == "08");
            // Only a coding scheme of exactly 08 selects UCS-2; any other value goes to the 7-bit
            // decoder.
            current += 2;


            // 获得时间
            string time = message.Substring(current, 12);
            // Each octet stores its two digits swapped, so "52" reads as 25; the fixed "20" prefix
            // maps years to 2000-2099, and DateTime throws on values such as month 13.
            char[] chars = {
                            // 年份前缀
                            '2', '0',
                            // 年
                            time[1], time[0],
                            // 月
                            time[3], time[2],
                            // 日
                            time[5], time[4],
                            // 时
                            time[7], time[6],
                            // 分
                            time[9], time[8],
                            // 秒
                            time[11], time[10]
                        };
            int year = int.Parse(new string(new char[] { chars[0], chars[1], chars[2], chars[3] }));
            int month = int.Parse(new string(new char[] { chars[4], chars[5] }));
            int day = int.Parse(new string(new char[] { chars[6], chars[7] }));
            int hour = int.Parse(new string(new char[] { chars[8], chars[9] }));
            int minute = int.Parse(new string(new char[] { chars[10], chars[11] }));
            int second = int.Parse(new string(new char[] { chars[12], chars[13] }));
            Time = new DateTime(year, month, day, hour, minute, second);

            // Twelve chars cover year to second. The next step skips the time-zone octet; the
            // user-data length then counts the 7-bit text's characters, and the text runs to the
            // end of the PDU.
            current += 12;

            current += 2;

            // 获取短信长度
            int length = Convert.ToInt32(message.Substring(current, 2), 16);
            // For 7-bit text, length counts characters and trims any padding character from the
            // decoded string, and Substring throws if fewer characters decode. UCS-2 text runs to
            // the end and ignores length.
            current += 2;


            // 获取信息内容
            if (ChineseEncoding)
                Content = DecodingChinese(message.Substring(current));
            else
                Content = DecodingBit7(message.Substring(current)).Substring(0, length);
        }
        #endregion
        public DateTime Time { get; set; }
    }
}
