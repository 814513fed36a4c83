using System.ServiceModel;

namespace KactusDiscovery
{
    // Opens a session channel to the Kactus application server at host and (TCP) port,
    // with transport security: on .NET Framework the stream is signed and encrypted and the Windows account
    // is authenticated. Mono's net.tcp transport does not apply it and sends the stream in the clear.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var address = new EndpointAddress(string.Format("net.tcp://{0}:{1}/{2}", host, port, typeof(T).Name));
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.Transport), address).CreateChannel();
        }
    }
}
