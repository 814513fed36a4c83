using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a session channel to the Kactus application server at valueA (host) and valueB (TCP port).
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", valueA, valueB, typeof(T).Name));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address).CreateChannel();
        }
    }
}
