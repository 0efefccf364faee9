using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server's service T: valueA is the server's host name,
    /// valueB its port. The contract needs a session, so the binding is net.tcp. The factory is
    /// released when the channel closes.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
            ((ICommunicationObject)Channel).Closed += (sender, e) => factory.Abort();
        }
    }
}
