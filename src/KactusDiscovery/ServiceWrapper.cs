/*
 * Opens an unsecured net.tcp channel of contract T at servidor:puerto, on the path of T's name
 * minus its first letter, for example /KNmVmailWCF for IKNmVmailWCF.
 */
using System.ServiceModel;

namespace KactusDiscovery
{
	public class ServiceWrapper<T>
	{
		public T Channel { get; }

		public ServiceWrapper(string servidor, string puerto)
		{
			EndpointAddress address = new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name.Substring(1));
			ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), address);
			Channel = factory.CreateChannel();
		}
	}
}
