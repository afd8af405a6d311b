using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Joins the client to its application server: a net.tcp channel of contract T to
    /// net.tcp://valueA/valueB, where valueA is the server's host:port and valueB the service's name.
    /// The contract requires a session, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
