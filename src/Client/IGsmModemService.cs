namespace Quasalia.Client {
    using System.ServiceModel;
    using System;

    [global::System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.IGsmModemService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public interface IGsmModemService {
        
        [global::System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IGsmModemService/Send", ReplyAction="http://tempuri.org/IGsmModemService/SendResponse")]
        void Send(string receiver, string content);
    }
}
