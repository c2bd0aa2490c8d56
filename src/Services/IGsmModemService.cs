/*
 * WCF contract with one operation: send content to a receiver.
 */
using System.ServiceModel;

namespace Quasalia.Services
{
    [ServiceContract]
    public interface IGsmModemService
    {
        [OperationContract]
        void Send(string receiver, string content);
    }
}
