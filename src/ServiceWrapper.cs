using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a WCF client channel of contract T for the application server at host valueA, port
    /// valueB. The channel is handed out unopened; WCF opens it on the first call.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8), new TcpTransportBindingElement());
            var address = new EndpointAddress($"net.tcp://{valueA}:{valueB}/{typeof(T).Name}");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
