/*
 * Decodes depth-of-market messages into DomQuote books. Start registers parseDoM with the adapter
 * for DOM_MSG_TYPE. Each call reads the header into the shared DomMessage, finds the instrument by
 * invariant id, and sends the body to a decoder chosen by subtype, which appends price/volume
 * pairs to a DomQuote. A book may span several continuation messages: the quote and header state
 * stay in fields between calls, a new quote is made only at part index 1, and it reaches the
 * parsed list only after the final part. Header and subtype errors reset that state through
 * ClearData. InstrumentPriceConverter turns raw integer prices into display values.
 */
using System;

using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.Price;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Framework.Core.ComponentsContract;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers
{
	internal sealed class QUAREVIA2005DomQuoteParser : IRunnableComponent
	{
		#region Instance data

		private const int DM_MIN_PRICE_BITS                 = 2;
		private const int DM_MIN_SIZE_BITS                  = 3;
		/// <summary>
		/// Step for the bitmap size code: a 3-bit code c gives (c + 1) * 10 / 2 = 5(c + 1) bits per
		/// side, from 5 to 40.
		/// </summary>
		private const int DM_INC_BITMAP                     = 10;
		/// <summary>
		/// Four bytes of invariant id plus one byte holding the flags and subtype.
		/// </summary>
		private const int HEADER_LENGTH_BYTES               = 5;
		/// <summary>
		/// Width of the 3-byte base price, used as the sign-bit position when it is sign-extended.
		/// </summary>
		private const int TRIP_FIELD_LENGTH                = 24;
	
		// Structure of QUAREVIA_DOM_HEADER
		private const int DOMHEADER_INVARIANTID_LEN_BYTE    = 4;
		/// <summary>
		/// Header bit order after the invariant id: continuation, full replacement, one unused bit
		/// and the 5-bit subtype, filling one byte. When continuation is set, a second byte holds
		/// the 4-bit index and the 4-bit total.
		/// </summary>
		private const int DOMHEADER_CONTINUATION_LEN_BIT    = 1;
		private const int DOMHEADER_FULLREPLACEMENT_LEN_BIT = 1;
		private const int DOMHEADER_SUBTYPE_LEN_BIT         = 5;
		private const int DOMHEADER_UNUSED_LEN_BIT          = 1;
		private const int DOMHEADER_CURRENTINDEX_LEN_BIT    = 4;
		private const int DOMHEADER_TOTALMESSAGE_LEN_BIT    = 4;

		// Structure of QUAREVIA_DOM_MESSAGE_SINGLE
		private const int SINGLE_NOTUSED_BITS               = 3;
		/// <summary>
		/// The single layout fills one byte: 3 unused bits, a side bit, then 2-bit price and volume
		/// lengths. Each length is stored minus one, so it ranges from 1 to 4 bytes.
		/// </summary>
		private const int SINGLE_BATE_BIT                   = 1;
		private const int SINGLE_PRICE_LEN_BIT              = 2;
		private const int SINGLE_VOLUME_LEN_BIT             = 2;
	
		// Structure of QUAREVIA_DOM_MESSAGE_DOUBLE
		private const int DOUBLE_BATE_BIT                   = 2;
		/// <summary>
		/// The double layout fills one byte: a 2-bit side code and three 2-bit byte lengths, each
		/// stored minus one.
		/// </summary>
		private const int DOUBLE_PRICE_LEN_BIT              = 2;
		private const int DOUBLE_PRICEDELTA_LEN_BIT         = 2;
		private const int DOUBLE_VOLUME_LEN_BIT             = 2;
	
		// Structure of QUAREVIA_DOM_MESSAGE_VARIABLE
		private const int VARIABLE_PRICEDELTA_LEN_BIT       = 5;
		/// <summary>
		/// Variable layout codes: the price-delta width is stored minus 2 and the volume width
		/// minus 3.
		/// </summary>
		private const int VARIABLE_VOLUME_LEN_BIT           = 5;

		// Structure of QUAREVIA_DOM_MESSAGE_BITMAP
		private const int BITMAP_BITMAPSIZE_LEN_BIT         = 3;
		/// <summary>
		/// Bitmap layout codes: a 3-bit map size code and a 5-bit volume width stored minus 3.
		/// </summary>
		private const int BITMAP_VOLUME_LEN_BIT             = 5;

		private const int DOM_TRIP_BYTE                     = 3;

		/// <summary>
		/// The book being built; it lives across the parts of a continued sequence and is replaced
		/// when a part with index 1 arrives.
		/// </summary>
		private DomQuote                                _domQuote;
        /// <summary>
        /// Shared by all decoders; parseDoM sets its instrument data before any price is scaled.
        /// </summary>
        private readonly InstrumentPriceConverter       _priceConverter;
        private readonly IInstrumentParser              _instrumentParser;
        private readonly IQPAdapter                     _adapter;
        private readonly ILogger                        _logger;

        /// <summary>
        /// Header and sequence state that persists between calls; see DomMessage.ClearData for the
        /// reset values.
        /// </summary>
        private readonly DomMessage                     _domMessage = new DomMessage();
        /// <summary>
        /// Arguments of the call in progress; every read goes through its MessageReader.
        /// </summary>
        private IParseMessageArgs                       _parseMessageData;
		#endregion

		public QUAREVIA2005DomQuoteParser(IInstrumentParser instrumentParser, IQPAdapter adapter, ILogger logger)
		{
		    _instrumentParser   = instrumentParser;
		    _adapter            = adapter;
		    _logger             = logger;
		    _priceConverter     = new InstrumentPriceConverter();
		}

        #region IRunnableComponent implementation

		public void Start()
		{
            // Registers only the plain DOM type; DOM_IMPLIED_MSG_TYPE is not registered here.
            _adapter.RegisterParseMessage((QUAREVIA2005MsgType) (byte) DomMessage.DomMessageTypes.DOM_MSG_TYPE, parseDoM);
		}

		public void Stop()
		{
            _adapter.UnregisterParseMessage(this);
		}

        #endregion

        #region Private methods

        private void parseDoM(IParseMessageArgs parseMessageArgs)
        {
            _parseMessageData = parseMessageArgs;
            if (parseDoMHeader())
            {
                // When the instrument is unknown, the message is dropped and any partial sequence
                // is reset.
                _priceConverter.InstrumentParseData = _instrumentParser.GetInstrumentByInvariantId(_domMessage.InvariantId);
                if (_priceConverter.InstrumentParseData != null)
                {
                    // A null result means either an error or a non-final part, so nothing is
                    // published yet.
                    DomQuote domBook = parseDoMMessage(_priceConverter.InstrumentParseData.InstrumentId, _parseMessageData.PacketHeader.Timestamp);
                    if (domBook != null)
                    {
                        domBook.IsPriceBookChanged = true;
                        domBook.IsPartial = false;
                        domBook.MessageSequence = 0;
                        _parseMessageData.ParsedObjectList.Add(domBook);
                    }
                }
                else
                {
                    _domMessage.ClearData();
                }
            }
        }

		private DomQuote parseDoMMessage(int instrumentId, DateTime utcDateTime)
		{
			// A new book starts only at part 1; later parts append to the existing _domQuote.
			if (_domMessage.CurrentIndex == 1)
			{
				DomMessage.DomMessageSubTypes subType = _domMessage.SubType;

				PriceVolumeList asks;
				PriceVolumeList bids;
				switch(subType)
				{
					case DomMessage.DomMessageSubTypes.SINGLE:
						asks = new PriceVolumeList(false, 1, 1);
						bids = new PriceVolumeList(true, 1, 1);
						break;
					case DomMessage.DomMessageSubTypes.DOUBLE:
						asks = new PriceVolumeList(false, 2, 2);
						bids = new PriceVolumeList(true, 2, 2);
						break;
					case DomMessage.DomMessageSubTypes.CLEAR:
						asks = new PriceVolumeList(false, 0, 0);
						bids = new PriceVolumeList(true, 0, 0);
						break;
					default:
						asks = new PriceVolumeList(false);
						bids = new PriceVolumeList(true);
						break;
				}
					 
                _domQuote = new DomQuote(utcDateTime, instrumentId, asks, bids);
            }
            // parse returns false both on a decode error and on an intermediate part.
            if(!parse(_domQuote))
                return null;
                
			return _domQuote;        
		}

		private bool parseDoMHeader()
		{
            _domMessage.Length = _parseMessageData.MessageLength;
            // A 4-byte little-endian id. Continuation still holds the previous message's flag
            // here, because the new flag is read below, so every part after the first must repeat
            // the first part's id.
            int invariantId = _parseMessageData.MessageReader.ReadReverseBytes(DOMHEADER_INVARIANTID_LEN_BYTE);
			if (_domMessage.Continuation)
			{
				if (_domMessage.InvariantId != invariantId)
				{
					_logger.Error(string.Format("QPAdapter: DomParser.header INVARIANT_MISMATCH old={0}, new={1}", 
                        _domMessage.InvariantId, invariantId));
					_domMessage.ClearData();
					return false;
				}
			}
			else
			{
				_domMessage.InvariantId = invariantId;
			}

            // The flags are only ever set to true here; ClearData clears them at the end of a
            // sequence or on an error.
            if (_parseMessageData.MessageReader.ReadBitField(DOMHEADER_CONTINUATION_LEN_BIT) == 1)
				_domMessage.Continuation = true;

            if (_parseMessageData.MessageReader.ReadBitField(DOMHEADER_FULLREPLACEMENT_LEN_BIT) == 1)
				_domMessage.FullReplacement = true;

            _parseMessageData.MessageReader.SkipBits(DOMHEADER_UNUSED_LEN_BIT);

            _domMessage.SubType = (DomMessage.DomMessageSubTypes)_parseMessageData.MessageReader.ReadBitField(DOMHEADER_SUBTYPE_LEN_BIT);

			_domMessage.Length -= HEADER_LENGTH_BYTES;

			if (_domMessage.Continuation)
			{
                // The variable is reused for the part index. The wire index is zero-based, so the
                // part with CurrentIndex 2 must carry 1.
                invariantId = _parseMessageData.MessageReader.ReadBitField(DOMHEADER_CURRENTINDEX_LEN_BIT);
				if (invariantId + 1 != _domMessage.CurrentIndex)
				{
					_logger.Error(string.Format("QPAdapter: DomParser.header index OUT_OF_SEQUENCE temp={0} index={1}",
                        invariantId, _domMessage.CurrentIndex));

                    _domMessage.ClearData();
                    return false;
				}

                // The total is stored minus one: a wire value of 2 means 3 parts.
                _domMessage.TotalMessages = _parseMessageData.MessageReader.ReadBitField(DOMHEADER_TOTALMESSAGE_LEN_BIT) + 1;
				if (_domMessage.TotalMessages < _domMessage.CurrentIndex)
				{
					_logger.Error("QPAdapter: DomParser.header OUT_OF_SEQUENCE currentIndex_ > totalMessages_");

				    _domMessage.ClearData();
				    return false;
				}

				// Accounts for the extra index/total byte, leaving Length as the body size.
				--_domMessage.Length;
			}
			return true;
		}
 
		private bool parse(DomQuote domBook)
		{
			bool status = false;
			switch(_domMessage.SubType)
			{
				case DomMessage.DomMessageSubTypes.SINGLE:
					status = parseSinglePrice(domBook);
					break;
				case DomMessage.DomMessageSubTypes.DOUBLE:
					status = parseDoublePrice(domBook);
					break;
				case DomMessage.DomMessageSubTypes.BITMAP:
					status = parseBitmapPrice(domBook);
					break;
				case DomMessage.DomMessageSubTypes.VARIABLE:
					status = parseVariablePrice(domBook);
					break;
				case DomMessage.DomMessageSubTypes.CLEAR:
					// A clear has no body and finishes at once with the book's empty lists.
					status = true;
					break;
				default:
					// status stays false, so no book is returned.
					_logger.Error(string.Format("QPAdapter: DomParser.parse subtype {0} is invalid", _domMessage.SubType));
					_domMessage.ClearData();
					break;
			}

			if (status)
			{
				// The final part marks the book as a snapshot when full replacement was flagged,
				// then resets state for the next sequence.
				if (_domMessage.CurrentIndex == _domMessage.TotalMessages)
				{
					domBook.IsSnapshot = _domMessage.FullReplacement;
					_domMessage.ClearData();
				}
				else
				{
					// An intermediate part only advances the expected index and returns false, so
					// the caller publishes nothing.
					++_domMessage.CurrentIndex;
					status = false;
				}
			}
			return status;
		}

		private bool parseSinglePrice(DomQuote domBook)
		{
            _parseMessageData.MessageReader.SkipBits(SINGLE_NOTUSED_BITS);
			// Side bit 0 means bid. Price and volume follow as little-endian fields with the
			// decoded byte lengths, and a zero volume makes the pair's first argument true.
			bool bidRate       = _parseMessageData.MessageReader.ReadBitField(SINGLE_BATE_BIT) == 0;
            int  priceLenBytes = _parseMessageData.MessageReader.ReadBitField(SINGLE_PRICE_LEN_BIT) + 1;
            int  volLenBytes   = _parseMessageData.MessageReader.ReadBitField(SINGLE_VOLUME_LEN_BIT) + 1;

            long instrumentPrice = _parseMessageData.MessageReader.ReadReverseBytes(priceLenBytes);
            ulong volume        = (ulong) _parseMessageData.MessageReader.ReadReverseBytes(volLenBytes);
            
			if (bidRate)
			{
				domBook.Bids.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(instrumentPrice), volume));
			}
			else
			{
				domBook.Asks.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(instrumentPrice), volume));
			}

			return true;
		}

		private bool parseDoublePrice(DomQuote domBook)
		{
            // Side codes: 0 gives two bids, 1 a bid then an ask, 2 two asks; 3 is rejected and
            // resets the sequence.
            byte rate = (byte) _parseMessageData.MessageReader.ReadBitField(DOUBLE_BATE_BIT);
            if(rate == 3)
			{
				_logger.Error("QPAdapter: DomParser.parseDoublePrice called with Ask/Bid bate");
				_domMessage.ClearData();
				return false;
			}
			
            int minPriceBytes = _parseMessageData.MessageReader.ReadBitField(DOUBLE_PRICE_LEN_BIT) + 1;
            int priceBytes = _parseMessageData.MessageReader.ReadBitField(DOUBLE_PRICEDELTA_LEN_BIT) + 1;
            int volBytes  = _parseMessageData.MessageReader.ReadBitField(DOUBLE_VOLUME_LEN_BIT) + 1;

            long price      = _parseMessageData.MessageReader.ReadReverseBytes(minPriceBytes);
            ulong volume     = (ulong) _parseMessageData.MessageReader.ReadReverseBytes(volBytes);
            if (rate < 2)
			{
				domBook.Bids.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
			}
			else
			{
				domBook.Asks.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
			}

            // The second price is the first plus an unsigned delta; its volume reuses the same
            // byte length as the first.
            price  += _parseMessageData.MessageReader.ReadReverseBytes(priceBytes);
            volume  = (ulong) _parseMessageData.MessageReader.ReadReverseBytes(volBytes);
		    
            if (rate == 0)
			{
				domBook.Bids.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
			}
			else
			{
				domBook.Asks.Add(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(price), volume));
			}

			return true;
		}

		private bool parseVariablePrice(DomQuote domBook)
		{
            // Body byte count from the header after header bytes are removed.
            int bLength = _domMessage.Length;
            // The first factor byte multiplies prices and the second multiplies volumes; each is
            // stored minus one.
            int volFactor = _parseMessageData.MessageReader.ReadByteField() + 1;
            ulong priceFactor = (ulong) _parseMessageData.MessageReader.ReadByteField() + 1;

            long instrumentPrice = (long)_priceConverter.SignInstrumentPrice(((uint)(_parseMessageData.MessageReader.ReadBytes(DOM_TRIP_BYTE))),
				TRIP_FIELD_LENGTH);
			instrumentPrice *= volFactor;

			int priceDeltaLenBits  = _parseMessageData.MessageReader.ReadBitField(VARIABLE_PRICEDELTA_LEN_BIT) + 2;
			int volumeLen 		    = _parseMessageData.MessageReader.ReadBitField(VARIABLE_VOLUME_LEN_BIT) + 3;

 			// Read the remaining pricePoints
 			int remains		= (bLength * 8 - 50);
 			int totalPoints  = remains / (priceDeltaLenBits + volumeLen);
 			// Points are bids until the first zero/zero pair, which switches to asks; a second
 			// zero/zero pair ends the list and logs an error unless it is the last point.
 			bool bidRate		= true;
 			for (int i = 0; i < totalPoints;i++)
 			{
                long priceDelta = (long) _parseMessageData.MessageReader.ReadULongBitField(priceDeltaLenBits) * volFactor;
                ulong volume     = _parseMessageData.MessageReader.ReadULongBitField(volumeLen) * priceFactor;
				if (volume == 0 && priceDelta == 0)
				{
					if (bidRate)
					{
						bidRate = false;
						continue;
					}
					else
					{
						if (i != totalPoints - 1)
						{
							_logger.Error("QPAdapter received variable price DoM with double zero-zero price volume pair.");
						}
						break;
					}
				}
                // Prices accumulate, each delta adding to the running price. Bids go to the front,
                // so they end up in reverse wire order, while asks keep wire order.
                instrumentPrice += priceDelta;

				if (bidRate)
				{
					domBook.Bids.AddFirst(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(instrumentPrice), volume));
				}
				else
				{
					domBook.Asks.AddLast(new PriceVolumePair(volume == 0, _priceConverter.ScalePrice(instrumentPrice), volume));
				}
			}
			return true;
		}

		private bool parseBitmapPrice(DomQuote domBook)
		{
            int volFactor   = _parseMessageData.MessageReader.ReadByteField() + 1;
            ulong priceFactor = (ulong) _parseMessageData.MessageReader.ReadByteField() + 1;
			
            long instrumentPrice = (long)_priceConverter.SignInstrumentPrice(((uint)(_parseMessageData.MessageReader.ReadBytes(DOM_TRIP_BYTE))),
				TRIP_FIELD_LENGTH);
			instrumentPrice *= volFactor;

			// Map width is 5 bits per code step, so code 1 gives 10 bits for each side.
			int bitmapBits	=
                ((_parseMessageData.MessageReader.ReadBitField(BITMAP_BITMAPSIZE_LEN_BIT) + 1) * DM_INC_BITMAP) / 2;
            ulong bidMap    = _parseMessageData.MessageReader.ReadULongBitField(bitmapBits);
            ulong askMap    = _parseMessageData.MessageReader.ReadULongBitField(bitmapBits);
            int bitMapTripLen = _parseMessageData.MessageReader.ReadBitField(BITMAP_VOLUME_LEN_BIT) + 3;
			int i;

			// Bids
			for (i = 1 ; i <= bitmapBits ; i++)
			{
				ulong val = (1UL << (bitmapBits - i));
				if ((bidMap & val) == val)
				{
					long price = instrumentPrice + (((i - 1) * volFactor));
                    ulong volume = _parseMessageData.MessageReader.ReadULongBitField(bitMapTripLen) * priceFactor;
					bool isInvalid = (volume == 0);
					// In a full-replacement book, zero volumes are logged and left out; otherwise
					// they are kept as pairs flagged by zero volume.
					if (_domMessage.FullReplacement && isInvalid)
					{
						_logger.Error("QPAdapter is skipping (invariantId=" + _domMessage.InvariantId + ") DoM snapshot with zero volume in it.");
					}
					else
					{
						 domBook.Bids.Add(new PriceVolumePair(isInvalid, _priceConverter.ScalePrice(price), volume));
					}
				}
			}

			// Asks
			for (i = 0 ; i <= bitmapBits ; i++)
			{
				ulong val = (1UL << (bitmapBits - i));
				if ((askMap & val) == val)
				{
					// Ask prices continue above the bid range: with width 5, base 1000 and factor
					// 1, ask bit i = 2 gives 1000 + (1 + 5) = 1006. Ask volumes follow all bid
					// volumes.
					long price = instrumentPrice + (((i - 1 + bitmapBits) * volFactor));
					ulong volume = _parseMessageData.MessageReader.ReadULongBitField(bitMapTripLen) * priceFactor;
					bool isInvalid = (volume == 0);
					if (_domMessage.FullReplacement && isInvalid)
					{
						_logger.Error("QPAdapter is skipping (invariantId=" + _domMessage.InvariantId + ") DoM snapshot with zero volume in it.");
					}
					else
					{
						domBook.Asks.Add(new PriceVolumePair(isInvalid, _priceConverter.ScalePrice(price), volume));
					}
				}
			}
			return true;
		}


		#endregion
	}

    /// <summary>
    /// Converts raw integer prices for the instrument held in InstrumentParseData, which must be
    /// set before either instance method is called.
    /// </summary>
    public class InstrumentPriceConverter
    {
        internal IInstrumentParseData InstrumentParseData;

        public double ScalePrice(long lPrice)
        {
            return RawToDecimalPriceScaleConversion.ConvertRawToDecimal(lPrice, InstrumentParseData.DisplayScale);
        }

        /// <summary>
        /// Applies sign extension only when the instrument allows negative prices; otherwise the
        /// raw value is returned unchanged.
        /// </summary>
        public long SignInstrumentPrice(long price, int signIndex)
        {
            if (InstrumentParseData.PriceCanBeNegative)
                return SignPrice(price, signIndex);
            return price;
        }

        public static long SignPrice(long price, int signIndex)
        {
            // If we are given a 32 bit unsigned integer from
            // a backend capable of storing a signed price, convert
            // the unsigned integer into a signed long using this code.

            long mask = 1L << (signIndex - 1);
            if ((price & mask) == mask)
            {
                price |= ~((mask << 1) - 1L);
            }
            return price;
        }

        public static long UnsignPrice(bool canBeNegative, long price, int signIndex)
        {
                long result;
                // The inverse of SignPrice: it keeps the low signIndex - 1 bits and sets the sign
                // bit, so -2 with signIndex 24 becomes 0xFFFFFE. Non-negative prices, or
                // instruments that cannot go negative, pass through unchanged.
                if ((price < 0) && canBeNegative)
                {
                    long mask       = 1L << (signIndex - 1);
                    result          = price & (mask - 1L);
                    result          |= mask;
                }
                else
                {
                    result = price;
                }
                return result;
        }
    }
}
