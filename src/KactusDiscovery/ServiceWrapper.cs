using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel of contract T to the application server: valueA is the server's
    /// address as host:port, valueB the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        /// <summary>
        /// net.tcp because the contract requires a session; no security mode because Mono has no
        /// Windows stream security.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            OperationKnownTypesBehavior.Aplicar(factory.Endpoint);
            Channel = factory.CreateChannel();
        }
    }
}
