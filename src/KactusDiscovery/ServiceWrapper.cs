using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Opens the WCF channel of contract T on the application server. The address is
    /// net.tcp://host:port/ followed by the contract's name without its leading I, so
    /// IKBpLiqinWCF is served at net.tcp://HOST:PORT/KBpLiqinWCF.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        /// <summary>
        /// The application server's host name and port. The binding carries a session, which the
        /// contract requires, and no security.
        /// </summary>
        public ServiceWrapper(string host, string port)
        {
            string address = "net.tcp://" + host + ":" + port + "/" + typeof(T).Name.Substring(1);
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
        }

        /// <summary>
        /// A new channel from the factory.
        /// </summary>
        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}
