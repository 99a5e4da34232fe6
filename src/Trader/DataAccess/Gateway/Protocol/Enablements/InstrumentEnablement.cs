/*
 * Holds one instrument's enablement record, keyed by symbol, with its account, FCM, price scale
 * and raw enabled-orders string. It lazily turns that string into a ContractEnablement. The parsed
 * object is cached and rebuilt when the string is replaced, or when the feature manager's SMART or
 * OCO flags differ from those the cache was built with. Stub records use a sentinel symbol.
 */
using System;

using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements
{
	public sealed class InstrumentEnablement : ICompareKey<String>
	{
		private const String FAKE_SYMBOL = "#no enablements#";
		#region Public Data Members

		public int AccountId
		{
			get;
			private set;
		}

		public String Symbol
		{
			get;
			private set;
		}

		public int PriceScale
		{
			get;
			private set;
		}

		public String EnabledOrders
		{
			get;
			private set;
		}

		public int FcmId
		{
			get;
			private set;
		}

		#endregion

		#region Creation / Initialization
		/// <summary>
		/// An empty EnabledOrders parses as a contract with no enablements.
		/// </summary>
		internal InstrumentEnablement(int accountId, string symbol, int priceScale)
		{
			this.AccountId = accountId;
			this.Symbol = symbol;
			this.PriceScale = priceScale;
			this.EnabledOrders = String.Empty;
		}

		internal InstrumentEnablement(string symbol, string enabledOrders, int fcmId)
		{
			this.Symbol = symbol;
			this.EnabledOrders = enabledOrders ?? String.Empty;
			this.FcmId = fcmId;
		}

		internal InstrumentEnablement(int accountId, string symbol, int fcmId, string enabledOrders, int priceScale)
		{
			this.AccountId = accountId;
			this.Symbol = symbol;
			this.PriceScale = priceScale;
			this.EnabledOrders = enabledOrders ?? String.Empty;
			this.FcmId = fcmId;
		}
		#endregion

		public void CopyEnabledOrdersFrom(InstrumentEnablement enablement)
		{
			this.EnabledOrders = enablement.EnabledOrders;
			// Clearing the cache makes the next GetCachedContractEnablement parse the copied
			// string.
			this._contractEnablement = null;
		}
		
		public String Key
		{
			get { return this.Symbol; }
		}

		public void SetAllOrdersEnabled()
		{
			// Takes the supported form, so OO, OC and GTT durations are left out.
			this.EnabledOrders = ContractEnablement.AllowEverything.SupportedOrderEnablementsString;
			this._contractEnablement = null;
		}

		public bool IsStub
		{ 
			get { return Symbol == FAKE_SYMBOL; } 
		}

		public static InstrumentEnablement GetStubForFcm(int fcmId)
		{
			return new InstrumentEnablement(FAKE_SYMBOL, null, fcmId);
		}

		public static InstrumentEnablement GetStubForAccount(int accountId)
		{
			return new InstrumentEnablement(accountId, FAKE_SYMBOL, 0);
		}

		private ContractEnablement _contractEnablement;
		/// <summary>
		/// The feature flags are read on every call. If EnabledOrders is malformed, the
		/// ContractEnablement constructor throws ArgumentException, and any earlier cached value
		/// stays in place.
		/// </summary>
		public ContractEnablement GetCachedContractEnablement()
		{
			IFeatureEnablementsManager fem = ComponentHome<IFeatureEnablementsManager>.GetComponent();

			bool isSMARTEnabled = fem.IsSMARTEnabled;
			bool IsOCOEnabled = fem.IsOCOEnabled;
			
			if (_contractEnablement == null || _contractEnablement.IsSMARTEnabled != isSMARTEnabled || _contractEnablement.IsOCOEnabled != IsOCOEnabled)
			{
				_contractEnablement = new ContractEnablement(EnabledOrders, isSMARTEnabled, IsOCOEnabled);
			}

			return _contractEnablement;
		}
	}
}
