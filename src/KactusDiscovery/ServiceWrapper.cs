namespace KactusDiscovery
{
    using System;
    using System.ServiceModel;

    /// <summary>
    /// Opens the channel to the application server: valueA is its host, valueB its TCP port, and the
    /// endpoint is named after the contract. Net.tcp carries the sessions that the contract requires.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name);
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
            this.channel = factory.CreateChannel();
        }

        public T Channel
        {
            get
            {
                return this.channel;
            }
        }
    }
}
