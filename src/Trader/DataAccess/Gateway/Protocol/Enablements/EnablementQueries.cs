using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Accounts;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
	/// <summary>
	/// The query of the instruments allowed to the accounts ("allowedinstruments").
	/// </summary>
	public sealed class AccountInstrumentsQuery : DataListQueryMessage
	{
		/// <summary>
		/// Asks for every account.
		/// </summary>
		public AccountInstrumentsQuery()
			: base(CreateList(null))
		{
		}

		/// <param name="accountIds">The accounts, or null for all.</param>
		public static QLISTType CreateList(int[] accountIds)
		{
			var list = new QLISTType
				{
					qtype = AccountInstrumentsXMLColumns.RequestName,
					QCOLUMN = QCOLUMNType.Create(Responses.AccountInstrumentsResponse.Columns)
				};
			list.AddAccountList(accountIds);
			return list;
		}
	}

	/// <summary>
	/// The query of the orders enabled for the instruments of FCMs ("orderenablements").
	/// </summary>
	public sealed class OrderEnablementsQuery : DataListQueryMessage
	{
		public OrderEnablementsQuery(string[] fcmIds)
			: base(CreateList(fcmIds))
		{
		}

		/// <summary>
		/// One FCM-id equality leaf per id, joined by OR. fcmIds must not be null, since Select
		/// throws on it.
		/// </summary>
		public static QLISTType CreateList(IEnumerable<string> fcmIds)
		{
			return new QLISTType
				{
					qtype = OrderEnablementsXMLColumns.RequestName,
					QCOLUMN = QCOLUMNType.Create(Responses.OrderEnablementsResponse.Columns),
					QLISTFLT = new QLISTFLTType
						{
							QFLTEXPR = new QFLTEXPRType
								{
									Item = new QFLTNODEType
										{
											nodeop = QFLTNODETypeNodeop.OP_OR,
											QFLTEXPR = fcmIds.Select(fcmId => createExpressionWithLeaf(OrderEnablementsXMLColumns.FCMID_columnName, fcmId, QFLTLEAFTypeLeafop.OP_EQ)).ToArray()
										}
								}
						}
				};
		}
	}

	/// <summary>
	/// The query of the market data the trader may receive ("getallowedmarketdata").
	/// </summary>
	public sealed class AllowedMarketDataQuery : DataListQueryMessage
	{
		/// <summary>
		/// No filter: only the columns are given.
		/// </summary>
		public AllowedMarketDataQuery()
			: base(new QLISTType
				{
					qtype = AllowedMarketDataXMLColumns.RequestName,
					QCOLUMN = QCOLUMNType.Create(Responses.AllowedMarketDataResponse.Columns)
				})
		{
		}
	}
}
