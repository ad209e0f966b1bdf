using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Opens the WCF channel of contract T on the application server. The address is
    /// net.tcp://valueA:valueB/ followed by the contract's name without its leading I, so
    /// IKBpLiqinWCF is served at net.tcp://HOST:PORT/KBpLiqinWCF.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        /// <summary>
        /// valueA is the application server's host name, valueB its port. The binding carries a
        /// session, which the contract requires, and no security.
        /// </summary>
        public ServiceWrapper(string valueA, string valueB)
        {
            string address = "net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name.Substring(1);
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
