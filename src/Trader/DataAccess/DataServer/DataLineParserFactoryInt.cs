/*
 * Internal component contract that supplies both a serialization factory and an IDataServerParser
 * instance.
 */
namespace QUAREVIA.Trader.DataAccess.DataServer
{
	using QUAREVIA.Framework.Domain.DataContract;

	[Core.ComponentFramework.ComponentName("DataLineParserFactory")]
	internal interface IDataLineParserFactory
	{
		ISerializationFactory GetSerializationFactory();
		IDataServerParser GetDataServerParser();
	}
}
