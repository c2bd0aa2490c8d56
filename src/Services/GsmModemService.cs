/*
 * Implements the service's Send operation. It checks the caller against an optional ClientIP
 * pattern, then sends through a new GsmModemSender. Every failure reaches the client as a
 * FaultException carrying only the message text.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.Configuration;
using System.Collections.Specialized;
using System.ServiceModel.Channels;
using System.Text.RegularExpressions;
using Quasalia.Services.GsmModem;

namespace Quasalia.Services
{
    public class GsmModemService : IGsmModemService
    {
        public void Send(string receiver, string content)
        {
            try
            {
                // A rejection here throws a FaultException, which the catch below wraps again with
                // the same message.
                CheckClientIP();

                // 创建发送器
                GsmModemSender sender = new GsmModemSender();
                // 发送短信
                sender.Send(receiver, content);
            }
            catch(Exception ex)
            {
                // 如果出现错误,传递错误消息到客户端本地
                throw new FaultException(ex.Message);
            }
        }

        private static void CheckClientIP()
        {
            // 检查客户端IP是不是允许的客户端IP
            NameValueCollection settings = ConfigurationManager.AppSettings;
            // With no ClientIP key in the settings, every caller is accepted.
            if (!settings.AllKeys.Contains("ClientIP"))
            {
                return;
            }

            // 获取客户端请求的IP地址
            OperationContext context = OperationContext.Current;
            MessageProperties prop = context.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpoint =
                prop[RemoteEndpointMessageProperty.Name] 
                as RemoteEndpointMessageProperty;

            // 获取配置文件中允许的客户端IP匹配字符串
            string pattern = settings["ClientIP"];

            // 当是本机调用时避免验证IP
            if (endpoint.Address == "127.0.0.1")
            {
                // Only the IPv4 loopback text skips the check; an address such as ::1 still goes
                // through the pattern.
                return;
            }

            // 进行实际执行时的IP验证
            if (!Regex.IsMatch(endpoint.Address, pattern))
            {
                throw new FaultException(string.Format(
                    "客户端的IP地址:{0}不和服务允许的IP地址:{1}相匹配",
                    endpoint.Address,pattern));
            }
        }
    }
}
