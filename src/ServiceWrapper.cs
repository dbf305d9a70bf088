using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Makes the channel to the application server's service at net.tcp://host/service. The
    /// binding carries a session, which the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string service)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + host + "/" + service));
            KnownTypesBehavior.Apply(factory.Endpoint.Contract);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
