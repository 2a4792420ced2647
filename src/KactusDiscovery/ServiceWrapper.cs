using System.ServiceModel;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens the session channel to the application server at
    /// net.tcp://{pStServidor}/{pStServicio}, pStServidor being the server's host:port and
    /// pStServicio the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            // Data packets are often larger than the default quotas allow.
            NetTcpBinding g_binding = new NetTcpBinding(SecurityMode.None);
            g_binding.MaxReceivedMessageSize = int.MaxValue;
            g_binding.MaxBufferSize = int.MaxValue;
            g_binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            ChannelFactory<T> g_factory = new ChannelFactory<T>(g_binding, new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio));
            Channel = g_factory.CreateChannel();
        }
    }
}
