using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.OrderRouting.BusinessObjects;
using DataServerProtocol = QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.Domain.OrderRouting.Transaction {
	/// <summary>
	/// Values are read from the GatewayTrade once in the constructor and held in readonly fields,
	/// so later reads of the leg do not go back to the trade.
	/// </summary>
	internal sealed class TransactionLegImpl : ITransactionLeg, IIdentityProvider<DataServerProtocol.GatewayId> {
		#region Private fields

		private readonly string _currency;
		private readonly string _displayPrice;
		private readonly ScaledPrice _price;
		private readonly string _fullSymbol;
		private readonly DataServerProtocol.GatewayId _tradeId;
		private readonly int _legNumber;
		private readonly DataServerProtocol.OrderSide _side;
		private readonly int _size;
		private readonly DateTime _when;
		private readonly DataServerProtocol.SpeculationType? _speculationType;

		#endregion

		#region Public fields

		public readonly DataServerProtocol.FutureOrOption ContractType;
		public readonly DateTime _statementDate;
		public readonly DateTime TradeDate;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref = "TransactionLegImpl"/> class
		/// </summary>
		public TransactionLegImpl(GatewayTrade trade) {
			// Rejecting null here stops every following field read from failing with a less
			// descriptive exception.
			if (trade == null) {
				throw new ArgumentNullException("trade", "Cannot create a TransactionLegBiz with null GatewayTrade");
			}

			ContractType = trade.ContractType;
			_currency = trade.Currency;
			_displayPrice = trade.DisplayPrice;
			_fullSymbol = trade.FullSymbol;
			_tradeId = trade.GWTradeID;
			_legNumber = trade.LegNumber;
			_price = trade.Price;
			_side = trade.Side;
			_size = trade.Size;
			_statementDate = trade.StatementDate;
			TradeDate = trade.TradeDate;
			_when = trade.When;
			_speculationType = trade.SpeculationType;
		}

		///<summary>
		/// Value which, together with the FullSymbol is identifies this leg
		///</summary>
		#region Implementation of IIdentityProvider<GatewayId>

		public DataServerProtocol.GatewayId UniqueIdentifier {
			// The trade id alone is returned. Per the comment above, identity also needs
			// FullSymbol, so legs on different symbols can share this value.
			get { return _tradeId; }
		}

		#endregion

		/// <summary>
		/// Catted with <see cref = "LegNumber"/>, contitutes unique identifier
		/// </summary>
		#region Implementation of ITransactionLeg

		public string FullSymbol {
			get { return _fullSymbol; }
		}

		/// <summary>
		/// TransactionLegByLegNumberSort orders legs by this value.
		/// </summary>
		public int LegNumber {
			get { return _legNumber; }
		}

		/// <summary>
		/// Date-time when transaction leg was created
		/// </summary>
		public DateTime When {
			get { return _when; }
		}

		public string Currency {
			get { return _currency; }
		}

		public string DisplayPrice {
			get { return _displayPrice; }
		}

		public decimal DecimalPrice {
			// Converted from the stored ScaledPrice on every read, not cached.
			get { return _price.DecimalPrice; }
		}

		public DataServerProtocol.GatewayId TradeId {
			get { return _tradeId; }
		}

		/// <summary>
		/// Number of contracts for this leg on an Order.
		/// </summary>
		public int Size {
			get { return _size; }
		}

		/// <summary>
		/// Value from OrderSide enum, specifies side of order
		/// </summary>
		public DataServerProtocol.OrderSide Side {
			get { return _side; }
		}

		/// <summary>
		/// The statement date on which this transaction was processed
		/// </summary>
		public DateTime StatementDate {
			get { return _statementDate; }
		}

		public DataServerProtocol.SpeculationType? SpeculationType {
			get { return _speculationType; }
		}

		#endregion
	}
}
