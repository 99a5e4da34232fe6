using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.Domain.OrderRouting.TradeMatching;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
  /// <summary>
  /// Controls Active OrderRoutingSetting's subset.
  /// </summary>
  internal sealed class OrderRoutingSettingsProxy : IOrderRoutingSettings
  {
    /// <summary>
    /// Base currency used until Apply supplies one.
    /// </summary>
    private const string DEFAULT_CURRENCY = "USD";

    private bool m_allowRealtimeDataEventsForAccount;
    private CalculationType m_oteCalculationType;
    private PurchasingPowerCalculationMode m_oteInPurchasingPower;
    private PurchasingPowerCalculationMode m_mvoInPurchasingPower;
    private CalculationType m_mvoCalculationType;
    private bool m_marginEnabled;
    private string m_baseCurrencySymbol;

    /// <summary>
    /// Initializes a new instance of the <see cref="OrderRoutingSettingsProxy"/> class.
    /// </summary>
    public OrderRoutingSettingsProxy()
    {
      // Until Apply runs, margin and realtime account events stay off (bool defaults) and both
      // calculations use the last trade.
      m_oteCalculationType = CalculationType.LastTrade;
      m_oteInPurchasingPower = PurchasingPowerCalculationMode.None;
      m_mvoInPurchasingPower = PurchasingPowerCalculationMode.None;
      m_mvoCalculationType = CalculationType.LastTrade;
      m_baseCurrencySymbol = DEFAULT_CURRENCY;
    }

    /// <summary>
    /// Is OTE calculated as Last Trade or BBO.
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.OTECalculationChoice"/>.
    /// </remarks>
    public CalculationType OteCalculationType
    {
      [DebuggerStepThrough]
      get { return m_oteCalculationType; }
    }

    /// <summary>
    /// Is Yesterday Settlement Price used when calculating OTE instead of Last Trade or BBO.
    /// In this case, <see cref="IOrderRoutingSettings.OteCalculationType"/> value is ignored.
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.OTECalculationChoice"/>.
    /// </remarks>
    public bool UseYesterdaySettlementPrice
    {
      // This value is constant, so its change event discards subscribers.
      get { return false; }
    }

    /// <summary>
    /// Is OTE returned in the currency amount used to pay for this position or its USD equivalent.
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.OTEInPurchasingPowerChoice"/>.
    /// </remarks>
    public PurchasingPowerCalculationMode OteInPurchasingPower
    {
      [DebuggerStepThrough]
      get { return m_oteInPurchasingPower; }
    }

    /// <summary>
    /// Is MVO returned in the currency amount used to pay for this position or its USD equivalent.
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.MVOInPurchasingPowerChoice"/>.
    /// </remarks>
    public PurchasingPowerCalculationMode MvoInPurchasingPower
    {
      [DebuggerStepThrough]
      get { return m_mvoInPurchasingPower; }
    }

    /// <summary>
    /// Is MVO calculated as Last Trade or BBO.
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.MVOCalculationChoice"/>.
    /// </remarks>
    public CalculationType MvoCalculationType
    {
      [DebuggerStepThrough]
      get { return m_mvoCalculationType; }
    }

    /// <summary>
    /// Is it necessary to process margin info.
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.MarginChoice"/>.
    /// </remarks>
    public bool MarginEnabled
    {
      [DebuggerStepThrough]
      get { return m_marginEnabled; }
    }

    /// <summary>
    /// How trades should be matched when computing position for a given account and instrument
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.FIFOInPositionCalculationChoice"/>.
    /// </remarks>
    public TradesMatchingType TradesMatchingType
    {
      // Always FIFO. TradesMatchingTypeChanged likewise keeps no subscribers.
      get { return TradesMatchingType.FIFO; }
    }

    /// <summary>
    /// Symbol of the base currency.
    /// </summary>
    /// <remarks>
    /// Reflects <see cref="QUAREVIA.Trader.DataAccess.Gateway.Protocol.BaseCurrencyChoice"/>.
    /// </remarks>
    public string BaseCurrencySymbol
    {
      [DebuggerStepThrough]
      get { return m_baseCurrencySymbol; }
    }

    public bool AllowRealtimeDataEventsForAccount
    {
      [DebuggerStepThrough]
      get { return m_allowRealtimeDataEventsForAccount; }
    }

    /// <summary>
    /// Is OTE calculated as Last Trade or BBO.
    /// </summary>
    public event Action OteCalculationTypeChanged;

    /// <summary>
    /// Is Yesterday Settlement Price used when calculating OTE instead of Last Trade or BBO.
    /// In this case, <see cref="QUAREVIA.Trader.Domain.OrderRouting.Utility.IOrderRoutingSettings.OteCalculationType"/> value is ignored.
    /// </summary>
    public event Action UseYesterdaySettlementPriceChanged
    {
      // Handlers are discarded and never invoked.
      add { }
      remove { }
    }

    /// <summary>
    /// How trades should be matched when computing position for a given account and instrument
    /// </summary>
    public event Action TradesMatchingTypeChanged
    {
      add { }
      remove { }
    }

    /// <summary>
    /// Symbol of the base currency for current user.
    /// </summary>
    public event Action BaseCurrencySymbolChanged;

    /// <summary>
    /// Only the base currency and the two calculation types raise events. The other four fields are
    /// overwritten silently, so listeners cannot rely on events for them.
    /// </summary>
    public void Apply(IOrderRoutingSettings orderRoutingSettings)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(orderRoutingSettings, "orderRoutingSettings");

      // These fields are set before any event fires, so handlers read the new values.
      // BaseCurrencySymbolChanged fires before the calculation types are updated, so its handlers
      // still see the old ones.
      m_allowRealtimeDataEventsForAccount = orderRoutingSettings.AllowRealtimeDataEventsForAccount;
      m_oteInPurchasingPower = orderRoutingSettings.OteInPurchasingPower;
      m_mvoInPurchasingPower = orderRoutingSettings.MvoInPurchasingPower;
      m_marginEnabled = orderRoutingSettings.MarginEnabled;

      applyChangeAndNotify(orderRoutingSettings.BaseCurrencySymbol, ref m_baseCurrencySymbol, BaseCurrencySymbolChanged);
      applyChangeAndNotify(orderRoutingSettings.OteCalculationType, ref m_oteCalculationType, OteCalculationTypeChanged);
      applyChangeAndNotify(orderRoutingSettings.MvoCalculationType, ref m_mvoCalculationType, OteCalculationTypeChanged);
    }

    [SuppressMessage("Microsoft.Design", "CA1045:DoNotPassTypesByReference", MessageId = "0#", Justification = "QUAREVIA performance guaranty.")]
    private static void applyChangeAndNotify<TFiled>(TFiled newValue, ref TFiled field, Action handler)
    {
      // Equals is called on the current value, so a reference-type field must be non-null. The new
      // value is always stored, but the handler runs only when the value changed and someone is
      // subscribed.
      var hasSameValue = field.Equals(newValue);
      field = newValue;
      if (handler != null && !hasSameValue)
      {
        handler();
      }
    }
  }
}
