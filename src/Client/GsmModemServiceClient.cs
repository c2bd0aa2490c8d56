namespace Quasalia.Client
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    
    
    [GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [DebuggerStepThroughAttribute()]
    public class GsmModemServiceClient : ClientBase<IGsmModemService>, IGsmModemService
    {
        
        public GsmModemServiceClient()
        {
        }
        
        public GsmModemServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        public GsmModemServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public GsmModemServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        public GsmModemServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public void Send(string receiver, string content)
        {
            base.Channel.Send(receiver, content);
        }
    }
}
