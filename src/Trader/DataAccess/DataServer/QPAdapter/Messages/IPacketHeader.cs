/*
 * Packet header that exposes only its timestamp as a DateTime.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages
{
	public interface IPacketHeader
	{
		DateTime Timestamp {get;}
	}
}
