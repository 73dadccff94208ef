using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a WCF client channel of contract T for the application server at host and port. The
    /// channel is handed out unopened; WCF opens it on the first call.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string host, string port)
        {
            var binding = new CustomBinding(new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8), new TcpTransportBindingElement());
            var address = new EndpointAddress($"net.tcp://{host}:{port}/{typeof(T).Name}");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
