/*
 * Registration point for message parsers. Callers attach a ParseMessageByType delegate per message
 * type, or a ParseMessageBySubType delegate per type and subtype pair, and detach them through an
 * owner object. Injected packets use their own register and unregister pair. Both delegate types
 * take the same IParseMessageArgs.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter
{
	/// <summary>
	/// Provides an ability to parse messages into market data objects.
	/// </summary>
	public interface IQPAdapter
	{
		void RegisterParseMessage(QUAREVIA2005MsgType messageType, ParseMessageByType messageParser);
		void RegisterParseMessage(QUAREVIA2005MsgType messageType, QUAREVIA2005MsgSubType messageSubType, ParseMessageBySubType messageParser);
		void UnregisterParseMessage(object owner);

		void RegisterParseInjectedPacket(ParseMessageByType messageParser);
		void UnregisterParseInjectedPacket();
    }

	public delegate void ParseMessageBySubType(IParseMessageArgs parseMessageArgs);
	public delegate void ParseMessageByType(IParseMessageArgs parseMessageArgs);
}
