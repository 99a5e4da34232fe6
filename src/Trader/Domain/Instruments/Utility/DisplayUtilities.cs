/*
 * Converts between scaled prices and display text, and builds price distances measured in ticks.
 * Calls that take a full symbol resolve it through the metadata and the instrument manager, and
 * fall back to the symbol enablements for the price scale when no instrument is found. Calls that
 * take an IInstrument use its metadata directly. A missing scale is logged: display falls back to
 * two default decimals, while parsing throws InvalidPriceInputException, which IsValidPrice turns
 * into false.
 */
using System;
using System.Globalization;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.InstrumentManager;
using QUAREVIA.Trader.Domain.Instruments.SymbolEnablement;
using QUAREVIA.Trader.DataAccess.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Utility
{
	public static class DisplayUtilities
	{
		private const string NO_PRICE_SCALE_TEXT = "No Price Scale available for symbol {0}, cannot convert to a display price.This should never happen as any instrument the user can trade or view quotes should be set with a price scale from GW during logon.";

		public static string ToDisplayPrice( string fullSymbol, ScaledPrice scaledPrice )
		{
			if( scaledPrice == null )
			{
				return null;
			}

			int? priceScale;
			IInstrument instrument;
			extractPriceScaleAndInstrument( fullSymbol, out priceScale, out instrument );

			// Without an instrument there is no tick size, and only the scale from the enablements
			// is known.
			ScaledPrice minTickSize = instrument != null ? instrument.MinTickSize : null;
			if( priceScale != null )
			{
				return DataAccess.Utility.PriceScaleConversion.ToDisplayPrice( scaledPrice
																			 , ( int )priceScale
																			 , ScaledPrice.GetDecimalPriceSafe( minTickSize ),
																			 true
																			 );
			}

			// Display is not refused here: after the warning, the plain decimal value is shown.
			ComponentHome<ILogger>.GetComponent().Warn( string.Format( NO_PRICE_SCALE_TEXT, fullSymbol ) );

			return getDefaultDisplayPrice( scaledPrice );
		}

		public static string ToDisplayPrice( IInstrument instrument, ScaledPrice scaledPrice )
		{
			if( scaledPrice == null )
			{
				return null;
			}

			// The scale and the tick size come from the instrument's metadata, with no symbol
			// lookup.
			InstrumentMetadata metadata = instrument.GetMetadata();
			return DataAccess.Utility.PriceScaleConversion.ToDisplayPrice( scaledPrice
																		 , metadata.PriceScale
																		 , ScaledPrice.GetDecimalPriceSafe( metadata.MinTickSize )
																		 , true
																		 );
		}

		public static long? ToDisplayIntegerPrice( IInstrument instrument, ScaledPrice scaledPrice )
		{
			InstrumentMetadata metadata = instrument.GetMetadata();
			return DataAccess.Utility.PriceScaleConversion.ToDisplayIntegerPrice( scaledPrice
																				, metadata.PriceScale
																				, ScaledPrice.GetDecimalPriceSafe( metadata.MinTickSize )
																				, true
																				);
		}

		public static bool IsValidPrice( string fullSymbol, string priceInput )
		{
			// An empty symbol or input is invalid without parsing. Only InvalidPriceInputException
			// becomes false; any other exception from parsing propagates.
			if( !string.IsNullOrEmpty( fullSymbol ) &&
				 !string.IsNullOrEmpty( priceInput ) )
			{
				try
				{
					ToScaledPrice( fullSymbol, priceInput );
					return true;
				}
				catch( InvalidPriceInputException e )
				{
					ComponentHome<ILogger>.GetComponent().Debug( e.Message );
				}
			}

			return false;
		}

		public static ScaledPrice ToScaledPrice( string fullSymbol, string priceInput )
		{
			int? priceScale;
			IInstrument instrument;
			extractPriceScaleAndInstrument( fullSymbol, out priceScale, out instrument );
			if( priceScale != null )
			{
				// Without a resolved instrument the input is parsed with the scale alone, with no
				// tick size.
				return instrument == null
					? DataAccess.Utility.PriceScaleConversion.ToScaledPrice( priceInput, ( int )priceScale )
					: DataAccess.Utility.PriceScaleConversion.ToScaledPrice( priceInput, ( int )priceScale, ScaledPrice.GetDecimalPriceSafe( instrument.MinTickSize ) );
			}
			else
			{
				string message = string.Format( NO_PRICE_SCALE_TEXT, fullSymbol );
				ComponentHome<ILogger>.GetComponent().Error( message );
				// IsValidPrice catches this exception to report an invalid price.
				throw new InvalidPriceInputException( message );
			}
		}

		public static ScaledPrice ToScaledPrice( IInstrument instrument, string priceInput )
		{
			InstrumentMetadata metadata = instrument.GetMetadata();
			return DataAccess.Utility.PriceScaleConversion.ToScaledPrice( priceInput, metadata.PriceScale, ScaledPrice.GetDecimalPriceSafe( instrument.MinTickSize ) );
		}

		public static ScaledPrice GetDistanceByTick( string fullSymbolName, int distance )
		{
			IInstrumentManager instrumentManager = ComponentHome<IInstrumentManager>.GetComponent();

			IInstrument instrument = instrumentManager.GetResolvedByFullNameInstrument( fullSymbolName );
			// Multiplies the minimum tick's integer value and keeps its scale; e.g. a tick of
			// integer 25 and a distance of 4 give integer 100 at the same scale.
			return new ScaledPrice( instrument.MinTickSize.DecimalScale, instrument.MinTickSize.IntegerPrice * distance );
		}

		public static ScaledPrice GetDistanceByCurrency( string fullSymbolName, int distance )
		{
			IInstrumentManager instrumentManager = ComponentHome<IInstrumentManager>.GetComponent();

			IInstrument instrument = instrumentManager.GetResolvedByFullNameInstrument( fullSymbolName );
			// Turns a currency amount into whole ticks by dividing by the tick value and rounding
			// up; e.g. 30 with a tick value of 12.5 gives 2.4, so 3 ticks.
			distance = Convert.ToInt32( Math.Ceiling( DecimalUtilities.CheckAndDivide( new ScaledPrice( DecimalPriceScale.None, distance ).DecimalPrice, instrument.TickValue.DecimalPrice ) ) );
			return new ScaledPrice( instrument.MinTickSize.DecimalScale, instrument.MinTickSize.IntegerPrice * distance );
		}

		private static string getDefaultDisplayPrice( ScaledPrice scaledPrice )
		{
			// E.g. 1.2345 gives "1.23"; the invariant culture keeps a dot as separator whatever
			// the user's locale.
			return ScaledPrice.GetDecimalPriceSafe( scaledPrice ).ToString( "0.00", CultureInfo.InvariantCulture );
		}

		private static void extractPriceScaleAndInstrument( string fullSymbol,
		                                                    out int? priceScale, out IInstrument instrument )
		{
			// An id of 0 means the gateway name is unknown. That case and a null instrument both
			// fall through to the enablements, which may return no scale.
			int instrumentId = ComponentHome<IMetadataAccess>.GetComponent().GetInstrumentIdByFullGatewayName( fullSymbol );
			if( instrumentId != 0 )
			{
				instrument = ComponentHome<IInstrumentManager>.GetComponent().GetInstrument( instrumentId );
				if( instrument != null )
				{
					priceScale = instrument.GetMetadata().PriceScale;
					return;
				}
			}

			instrument = null;
			priceScale = ComponentHome<ISymbolEnablementProvider>.GetComponent().GetPriceScaleFromEnablements( fullSymbol );
		}
	}
}
