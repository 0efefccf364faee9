using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the channel to the application server's service T at net.tcp://host:port/T. The
    /// contract needs a session, so the binding is net.tcp. The factory is released when the
    /// channel closes.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
            ((ICommunicationObject)Channel).Closed += (sender, e) => factory.Abort();
        }
    }
}
