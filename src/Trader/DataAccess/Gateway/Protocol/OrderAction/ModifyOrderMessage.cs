/*
 * Builds a gateway request that changes one working order. The constructor fixes the order id,
 * account, timestamp, a fresh modification GUID and, when metrics has data, a user name. Each
 * Modify method then writes one changed attribute into the shared GatewayModifyOrder payload and
 * records it in a flags field. Only attributes whose Modify method was called are filled in; the
 * others keep their initial state in both the payload and the backing fields. CreateDoc passes
 * this same payload object to the base class. The file also defines OrderModifierException, which
 * only carries a message.
 */
using System;

using QUAREVIA.Framework.Core.Utility ;

using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;

using QUAREVIA.Trader.DataAccess.DataServer.Price ;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// Modify (change) an Order.
    /// </summary>
    public sealed class ModifyOrderMessage : GatewayOrderActionMessage
    {
        #region local members
        
        /// <summary>
        /// Each attribute has its own bit, so several modifications combine in one value; for
        /// example, a limit-price change plus a size change give 2 | 8 = 10.
        /// </summary>
        [Flags]
        private enum ModificationsDone
        {
            None=0,
            StopPrice = 1,
            LimitPrice = 2,
            Duration = 4,
            Size = 8,
            TrailOffset = 16,
            VisibleSize = 32,
        }
        
        /// <summary>
        /// The sizes start at uint.MaxValue and keep it until ModifySize or ModifyVisibleSize sets
        /// them, so check SizeModified or VisibleSizeModified before relying on these getters.
        /// </summary>
        private uint _currentSize = uint.MaxValue;
        private uint _modifiedSize = uint.MaxValue;
        private uint _filledSize = uint.MaxValue;
        private uint _visibleSize = uint.MaxValue;
        private readonly GatewayModifyOrder _modifyXML  ;
        private readonly DateTime _modifiedTime;
        private readonly GatewayId _orderId ;
        
        /// <summary>
        /// Accumulates one bit per Modify call; Duration is recorded here but has no matching
        /// public property.
        /// </summary>
        private ModificationsDone _modificationsRecord ;
        
        /// <summary>
        /// These stay at their default value until the matching Modify method runs; the *Modified
        /// properties tell whether they were set.
        /// </summary>
        private ScaledPrice _limitPrice;
        private ScaledPrice _stopPrice;
        private ScaledPrice _trailOffset;
        private GatewayDuration _durationXML;
        private GatewayAccountId _accountIDXML;
        #endregion
        #region fields
        public uint CurrentSize
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _currentSize; }
        }
        public uint ModifiedSize
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _modifiedSize; }
        }
        public uint CurrentFilledSize
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _filledSize; }
        }
        public uint VisibleSize
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _visibleSize; }
        }
        public ScaledPrice LimitPrice
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _limitPrice ; }
        }
        public ScaledPrice StopPrice
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _stopPrice; }
        }
        public ScaledPrice TrailOffset
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _trailOffset; }
        }
        public GatewayId OrderId
        {
            [System.Diagnostics.DebuggerStepThrough] get { return _orderId; }
        }
        public DateTime ModificationTime
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return _modifiedTime ; }
        }
        public bool SizeModified
        {
            [System.Diagnostics.DebuggerStepThrough] get { return modificationsHasFlag(ModificationsDone.Size); }
        }
        public bool VisibleSizeModified
        {
            [System.Diagnostics.DebuggerStepThrough] get { return modificationsHasFlag(ModificationsDone.VisibleSize); }
        }
        public bool StopPriceModified
        {
            [System.Diagnostics.DebuggerStepThrough] get { return modificationsHasFlag(ModificationsDone.StopPrice); }
        }
        public bool LimitPriceModified
        {
            [System.Diagnostics.DebuggerStepThrough] get { return modificationsHasFlag(ModificationsDone.LimitPrice); }
        }
        public bool TrailOffsetModified
        {
            [System.Diagnostics.DebuggerStepThrough] get { return modificationsHasFlag(ModificationsDone.TrailOffset); }
        }
        #endregion
        #region code
        public ModifyOrderMessage(GatewayId orderId,
                                  Guid orderGuid,
                                  int accountID, 
                                  DateTime modificationTime, 
                                  OrderMetrics metrics
                                  )
        {
            // All three checks run before any field is assigned; the account check accepts 0 and
            // above.
            QUAREVIAUtils.VerifyArgument(orderId.IsValid, "Order # must be initialized.");
            QUAREVIAUtils.VerifyArgument(accountID >= 0, "accountID must be a positive value, is " + accountID);
            QUAREVIAUtils.VerifyArgumentNotNull(metrics, "metrics");

            _orderId = orderId;
            OrderGuid = orderGuid;
            AccountId = accountID;
            _modifiedTime = modificationTime ;
            _modificationsRecord = ModificationsDone.None;

            _modifyXML = new GatewayModifyOrder();
            // Timestamp, order id and the inherited ActionGuid as the modification GUID go into
            // the payload at once, so these values are fixed at construction.
            _modifyXML.TimeStamp = _modifiedTime.ToGatewayString();
            _modifyXML.OrderId = _orderId;
            _modifyXML.ModificationGuid = base.ActionGuid.ToString();
            // The user name comes from the registered IUENameProvider component only when metrics
            // holds data; with empty metrics UserName is left unset.
            if (!metrics.IsEmpty)
                _modifyXML.UserName = Core.ComponentFramework.ComponentHome<IUENameProvider>.GetComponent().GetModifyOrderName(metrics);
            setAccountID(accountID);
        }
        protected override GatewayXmlRoot CreateDoc()
        {
            base.OrderActionItem = _modifyXML ;
            return base.CreateDoc() ;
        }
        /// <summary>
        /// A good-till date always uses the GoodTillTime type with the date in gateway string form;
        /// any later duration call replaces the payload's duration entirely.
        /// </summary>
        public void ModifyDuration(DateTime goodTilDate)
        {
            _durationXML = new GatewayDuration();
            _durationXML.Type = GatewayDurationType.GoodTillTime;
            _durationXML.GoodTill = goodTilDate.ToGatewayString();
            _modifyXML.Duration = _durationXML;

            this.setModificationsFlag(ModificationsDone.Duration);
        }

        public void ModifyDuration(OrderDuration duration)
        {
            // GTD and GTT need a date, so they are refused here and must use the DateTime
            // overload. The switch maps each remaining duration one-to-one, and any other value
            // throws before the payload's Duration is replaced.
            if ((duration == OrderDuration.GoodTillDate) ||
                (duration == OrderDuration.GoodTillTime))
            {
                throw new ArgumentOutOfRangeException("duration", 
                    "Duration cannot be GTD or GTC. Must use date overload to set the till date/time.");
            }

            _durationXML = new GatewayDuration();
            switch(duration)
            {
                case OrderDuration.Day:
                    _durationXML.Type = GatewayDurationType.Day;
                    break;
                case OrderDuration.GoodTillCancelled:
                    _durationXML.Type = GatewayDurationType.GoodTillCancel;
                    break;
                case OrderDuration.FillAndKill:
                    _durationXML.Type = GatewayDurationType.FillAndKill;
                    break;
                case OrderDuration.FillOrKill:
                    _durationXML.Type = GatewayDurationType.FillOrKill;
                    break;
                case OrderDuration.AtTheOpen:
                    _durationXML.Type = GatewayDurationType.AtTheOpen;
                    break;
                case OrderDuration.AtTheClose:
                    _durationXML.Type = GatewayDurationType.AtTheClose;
                    break;
                default:
                    throw new ArgumentException("Duration modification not supported:  " + duration);
            }

            _modifyXML.Duration = _durationXML;
            this.setModificationsFlag(ModificationsDone.Duration);
        }
        public void ModifySize(
            uint currentSize,
            uint modifiedSize,
            uint currentFilledSize)
        {
            // Filled size may not exceed current size; for example, current 100 with 40 filled
            // passes, while current 30 with 40 filled throws and leaves every field unchanged.
            // Sizes are written with invariant culture, so the text has no group separators.
            if (currentSize < currentFilledSize)
            {
            	throw new ArgumentException("Current Size cannot be less than the Filled size.",
                    "currentSize" );
            }

            _currentSize = currentSize; _modifyXML.CurrentSize = currentSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _filledSize = currentFilledSize; _modifyXML.FilledSize = currentFilledSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _modifiedSize = modifiedSize; _modifyXML.ModifiedSize = modifiedSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.setModificationsFlag(ModificationsDone.Size);
        }
        public void ModifyVisibleSize(uint modifiedVisibleSize, uint currentSize)
        {
            // The visible size is capped at currentSize; asking for 500 visible on a 300-lot order
            // stores and sends 300.
            _visibleSize = Math.Min(modifiedVisibleSize, currentSize); 
            _modifyXML.ModifiedVisibleSize = _visibleSize.ToString(System.Globalization.CultureInfo.InvariantCulture);
            this.setModificationsFlag(ModificationsDone.VisibleSize);
        }
        public void ModifyLimitPrice(ScaledPrice limitPrice)
        {
            _limitPrice = limitPrice ;
            // The format keeps up to eight decimals with no trailing zeros and no leading zero
            // below one, so 1234.5 becomes "1234.5" and 0.25 becomes ".25". Invariant culture
            // keeps the dot as the separator, and stop price and trail offset use the same format.
            _modifyXML.LimitPrice = ScaledPrice.GetDecimalPriceSafe(limitPrice).ToString(
                "########.########",
                System.Globalization.CultureInfo.InvariantCulture
                );
            this.setModificationsFlag(ModificationsDone.LimitPrice);
        }
        public void ModifyStopPrice(ScaledPrice stopPrice)
        {
            _stopPrice = stopPrice ;
            _modifyXML.StopPrice = ScaledPrice.GetDecimalPriceSafe(stopPrice).ToString(
                "########.########", 
                System.Globalization.CultureInfo.InvariantCulture
                );
            this.setModificationsFlag(ModificationsDone.StopPrice);
        }
        public void ModifyTrailOffset(ScaledPrice trailOffset)
        {
            _trailOffset = trailOffset;
            _modifyXML.TrailOffset = ScaledPrice.GetDecimalPriceSafe(trailOffset).ToString(
                "########.########",
                System.Globalization.CultureInfo.InvariantCulture
                );
            this.setModificationsFlag(ModificationsDone.TrailOffset);
        }
        /// <summary>
        /// Wraps the account number as text in a new GatewayAccountId and attaches it to the
        /// payload; it is called once, from the constructor.
        /// </summary>
        private void setAccountID(int accountID)
        {
            _accountIDXML = new GatewayAccountId();
            _accountIDXML.Value = accountID.ToString();
            _modifyXML.AccountId = _accountIDXML ;
        }

        private bool modificationsHasFlag(ModificationsDone flag)
        {
        	// A flag counts as set only when all its bits are present in the record; every value
        	// used here is a single bit, so this is a plain membership test.
        	return (_modificationsRecord & flag) == flag ;
        }
        private void setModificationsFlag(ModificationsDone flag)
        {
        	// Bits are only ever added, never cleared, so calling a Modify method twice keeps the
        	// flag and the second call's values overwrite the first.
        	_modificationsRecord |= flag ;
        }
        #endregion
    }

    /// <summary>
    /// OrderModifierException.
    /// </summary>
    public sealed class OrderModifierException : QUAREVIA.Framework.Domain.DataContract.Exceptions.QUAREVIAException
    {
        /// <summary>
        /// Constructor OrderModifierException.
        /// </summary>
        /// <param name="message"></param>
        public OrderModifierException(string message)
            : 
            base(message)
        {
        }
    }
}
