using System.Net;

namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Describes common IP connection information
	/// </summary>
	public interface IIPConnectionData
	{
		/// <summary>
		/// Address and port form one IPEndPoint; the multicast address is kept separately.
		/// </summary>
		IPEndPoint AddressAndPort { get;} 
		IPAddress MulticastIP { get;}
		ConnectionProtocolType Protocol { get;}
	}
}
