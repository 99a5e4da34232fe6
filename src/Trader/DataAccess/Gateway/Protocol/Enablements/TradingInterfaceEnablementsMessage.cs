/*
 * Defines gateway list queries as C2SQueryMessage subclasses. Each one builds a QLISTType in
 * CreateDoc, stores it in _rawMessage and then calls base.CreateDoc. They differ in qtype,
 * requested columns and filter: the feature-enablement and contract-root queries are unfiltered,
 * while the trading-interface query restricts rows to given FCM ids.
 */
using System;
using System.Globalization;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
	/// <summary>
	/// Request and column names used by TradingInterfaceEnablementsMessage.
	/// </summary>
	public static class Constants
	{
		public static readonly String RequestName = "disallowedtradintrfelem";

		public static class ColumnNames
		{
			public static readonly String FcmId = "fcmid";
			public static readonly string TradingInterfaceElementID = "TradingInterfaceElementID";
		}
	}

	public sealed class TraderFeatureEnablements : C2SQueryMessage
	{
		protected override GatewayXmlRoot CreateDoc()
		{
			_rawMessage = new QLISTType
			{	
				qtype = "traderfeatureenablements",
				QCOLUMN = new[]
					{
						createColumn("enablementid"),
					},
				QLISTFLT = null,
				QLISTSORT = null
			};
			return base.CreateDoc();
		}
	}


	public sealed class ContractRootSettingsQuery : C2SQueryMessage
	{
		protected override GatewayXmlRoot CreateDoc()
		{
			var contractRoot = new QLISTType
				{
					qtype = "getcontractrootsettings",
					QLISTFLT = null,
					QLISTSORT = null,
					QCOLUMN = new[]
						{
							createColumn("ContractRootName"),
							createColumn("SpeculationTypeAllowed")
						}
				};
			_rawMessage = contractRoot;
			return base.CreateDoc();
		}
	}

	public sealed class TradingInterfaceEnablementsMessage : C2SQueryMessage
	{
		private readonly Int32[] _fcmIds;

		public TradingInterfaceEnablementsMessage(Int32[] fcmIds)
		{
			// Rejects an array that IsNullOrEmpty reports as null or empty with ArgumentException;
			// the filter below needs one OR-ed leaf per id.
			if (fcmIds.IsNullOrEmpty())
			{
				throw new ArgumentException("There should be at least one FCM ID in the array.", "fcmIds");
			}
			_fcmIds = fcmIds;
		}

		protected override GatewayXmlRoot CreateDoc()
		{
			QFLTEXPRType[] fcmExpressions = new QFLTEXPRType[_fcmIds.Length];
			for (int i = 0; i < _fcmIds.Length; i++)
			{
				// Each id becomes an fcmid equality leaf, written with the invariant culture so
				// the digits do not vary by locale. The OR node below matches rows for any listed
				// FCM.
				fcmExpressions[i] = createExpressionWithLeaf(Constants.ColumnNames.FcmId, _fcmIds[i].ToString(CultureInfo.InvariantCulture), QFLTLEAFTypeLeafop.OP_EQ);
			}

			_rawMessage = new QLISTType
			{
				qtype = Constants.RequestName,

				ACCTID = null,

				QCOLUMN = new[]
					{
						createColumn(Constants.ColumnNames.FcmId),
						createColumn(Constants.ColumnNames.TradingInterfaceElementID),
					},

				QLISTFLT = new QLISTFLTType
				{
					QFLTEXPR = new QFLTEXPRType
					{
						Item = new QFLTNODEType
						{
							nodeop = QFLTNODETypeNodeop.OP_OR,

							QFLTEXPR = fcmExpressions
						}
					}
				},

				QLISTSORT = null,
			};

			return base.CreateDoc();
		}
	}
}
