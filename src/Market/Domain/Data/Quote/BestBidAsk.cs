using System;

using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Market.Domain.Data.Basic;

namespace QUAREVIA.Market.Domain.Data.Quote
{
   /// <summary>
   /// Best bid and best ask.
   /// </summary>
   public sealed class BestBidAsk : TradeBase, IAssignable
   {
      private PriceVolumePair _bestBid;
      private PriceVolumePair _bestAsk;
      private PriceVolumePair _theBid = new PriceVolumePair(0, 0);
      private PriceVolumePair _theAsk = new PriceVolumePair(0, 0);

      /// <summary>
      /// Constructs <see cref="BestBidAsk"/> instance with their best bid and
      /// best ask that are presented as <see cref="PriceVolumePair"/> instances.
      /// </summary>
      /// <param name="instrumentId">Instrument identification.</param>
      /// <param name="bestBid">Best bid market price with volume.</param>
      /// <param name="bestAsk">Best ask market price with volume.</param>
      /// <param name="utcDateTime">Time.</param>
      public BestBidAsk(
         DateTime utcDateTime, int instrumentId, PriceVolumePair bestBid, PriceVolumePair bestAsk)
         : base(utcDateTime, instrumentId)
      {
         // Either side may be null, which leaves that side unset.
         this.setBestBidAsk(bestBid, bestAsk);
      }

      /// <summary>
      /// Constructs <see cref="BestBidAsk"/> instance with their data
      /// taken from passed quote snapshot instance.
      /// </summary>
      /// <exception cref="System.ArgumentNullException">
      /// <paramref name="bestBidAsk"/> equals NULL.
      /// </exception>
      /// <param name="bestBidAsk">
      /// <see cref="BestBidAsk"/>'s instance which data should be applied.
      /// </param>
      public BestBidAsk(BestBidAsk bestBidAsk)
         : base(bestBidAsk)
      {
         this.assign(bestBidAsk);
      }

      /// <summary>
      /// <see cref="BestBidAsk"/> constructor for deserialization.
      /// </summary>
      /// <param name="serializationVersion">A serialization version.</param>
      /// <param name="reader">A deserialization reader.</param>
      public BestBidAsk(byte serializationVersion, IBitReader reader)
         : base(serializationVersion, reader)
      {
         this.deserialize(reader);
      }

      /// <summary>
      /// Gets (<see cref="BestBidPrice"/>, volume) structure of this quote object. 
      /// Note that BestBid, that have zero volume are never sent as a part of quote update 
      /// except BestBid got the initial value.
      /// </summary>
      public PriceVolumePair BestBid
      {
         get { return _bestBid; }
         set
         {
            if (value == null)
            {
               // Only the reference is cleared. _theBid keeps its last values and is reused on the
               // next non-null set.
               _bestBid = null;
            }
            else
            {
               // The value is assigned into the instance this object owns, and the property then
               // refers to that instance, never to the caller's object. The getter returns that
               // same instance, so a reference taken earlier shows later sets.
               _theBid.Assign(value);
               _bestBid = _theBid;
            }
         }
      }

      /// <summary>
      /// Gets (<see cref="BestAskPrice"/>, volume) structure of this quote object. Note that BestAsk, that have zero 
      /// volume are never sent as a part of quote update 
      /// except BestAsk got the initial value.
      /// </summary>
      public PriceVolumePair BestAsk
      {
         get { return _bestAsk; }
         set
         {
            if (value == null)
            {
               // Only the reference is cleared. _theAsk keeps its last values and is reused on the
               // next non-null set.
               _bestAsk = null;
            }
            else
            {
               _theAsk.Assign(value);
               _bestAsk = _theAsk;
            }
         }
      }

      /// <summary>
      /// Gets best bid price. 
      /// Note that this property is not calculated, it is a part of object.
      /// </summary>
      public double BestBidPrice
      {
         get
         {
            // Without a bid this returns PriceNotSet instead of throwing.
            if (_bestBid != null) return _bestBid.Price;
            return PriceNotSet;
         }
      }

      /// <summary>
      /// Gets best ask price. 
      /// Note that this property is not calculated, it is a part of object.
      /// </summary>
      public double BestAskPrice
      {
         get
         {
            if (_bestAsk != null) return _bestAsk.Price;
            return PriceNotSet;
         }
      }

      /// <summary>
      /// Gets volume at best bid price. 
      /// Note that this property is not calculated, it is a part of object.
      /// </summary>
      public ulong BestBidVolume
      {
         get
         {
            // Without a bid this returns VolumeNotSet.
            if (_bestBid != null) return _bestBid.Volume;
            return VolumeNotSet;
         }
      }

      /// <summary>
      /// Gets volume at best ask price. 
      /// Note that this property is not calculated, it is a part of object.
      /// </summary>
      public ulong BestAskVolume
      {
         get
         {
            if (_bestAsk != null) return _bestAsk.Volume;
            return VolumeNotSet;
         }
      }

      /// <summary>
      /// Serialize.
      /// </summary>
      /// <param name="serializationVersion">A version.</param>
      /// <returns>Valid bit writer.</returns>
      public override IBitWriter Serialize(byte serializationVersion)
      {
         IBitWriter writer = base.Serialize(serializationVersion);
         // Versions 0 to 3 share one layout. Any other version writes only the base fields.
         switch (serializationVersion)
         {
            case 0: // obsolete version
            case 1: // initial version
            case 2:
            case 3:
               {
                  // Each side is optional and is written only when present, preceded by its field
                  // id.
                  if (_bestAsk != null)
                  {
                     writer.WriteUInt((uint)FieldId.Ask, QuoteWidths.FIELD_ID
                        );
                     writePair(writer, _bestAsk);
                  }
                  if (_bestBid != null)
                  {
                     writer.WriteUInt((uint)FieldId.Bid, QuoteWidths.FIELD_ID
                        );
                     // The bid is stored as a difference from the ask, so the ask must be written
                     // first. When the stream is read, the ask is then already set when the bid is
                     // decoded. Example: ask 101.5 and bid 101.25 write 0.25, and the reader
                     // rebuilds 101.5 - 0.25 = 101.25.
                     writePairDelta(writer, _bestBid, _bestAsk);
                  }
               }
               break;
         }
         return writer;
      }

      public override void Deserialize(byte serializationVersion, IBitReader reader)
      {
         base.Deserialize(serializationVersion, reader);
         this.deserialize(reader);
      }

      protected override object Clone()
      {
         // The copy constructor assigns through the setters, so the clone holds its own pair
         // instances.
         return new BestBidAsk(this);
      }

      public override string ToString(string format)
      {
         if (format == "G") return string.Format("BBA {0}/{1}", BestBidPrice, BestAskPrice);
         return ToString();
      }

      public override string ToString()
      {
         return new ToStringUtility(typeof(BestBidAsk)).AppendBase(base.ToString())
            .Append("Bid", BestBid).Append("Ask", BestAsk)
            .ToString();
      }

      private void deserialize(IBitReader reader)
      {
         // Both sides are cleared first, so a field that is missing from the stream stays null. A
         // bid read with no ask before it is then decoded as a full price.
         _bestAsk = _bestBid = null;
         SerializationFactory.HandleOptionalFields(
            bbaOptionalFieldHandler, QuoteWidths.FIELD_ID,
            reader);
      }

      private static void writePair(IBitWriter writer, PriceVolumePair pair)
      {
         writer.WriteDouble(pair.Price);
         writer.WriteVarByteULong(pair.Volume);
         writer.WriteBool(pair.ClearPrice);
      }

      private static void writePairDelta(IBitWriter writer, PriceVolumePair pair, PriceVolumePair bigPVP)
      {
         // This condition must match the one in readPairDelta exactly, or the reader will treat a
         // delta as a full price.
         if (bigPVP != null && bigPVP.Price != QuoteBase.PriceNotSet) writer.WriteDouble(bigPVP.Price - pair.Price);
         else writer.WriteDouble(pair.Price);
         writer.WriteVarByteULong(pair.Volume);
         writer.WriteBool(pair.ClearPrice);
      }

      private static PriceVolumePair readPair(IBitReader reader)
      {
         double price = reader.ReadDouble();
         ulong volume = reader.ReadVarByteULong();
         return new PriceVolumePair(reader.ReadBool(), price, volume);
      }

      private static PriceVolumePair readPairDelta(IBitReader reader, PriceVolumePair bigPVP)
      {
         double price;
         if (bigPVP != null && bigPVP.Price != QuoteBase.PriceNotSet) price = bigPVP.Price - reader.ReadDouble();
         else price = reader.ReadDouble();
         ulong volume = reader.ReadVarByteULong();
         return new PriceVolumePair(reader.ReadBool(), price, volume);
      }

      private void setBestBidAsk(PriceVolumePair bestBid, PriceVolumePair bestAsk)
      {
         BestBid = bestBid;
         BestAsk = bestAsk;
      }

      private bool bbaOptionalFieldHandler(uint fieldId, IBitReader fieldReader)
      {
         var field = (FieldId)(int)fieldId;
         switch (field)
         {
            case FieldId.Bid:
               // This depends on the ask field coming before the bid in the stream, which
               // Serialize ensures.
               BestBid = readPairDelta(fieldReader, _bestAsk);
               break;
            // The Zero id is accepted without reading anything.
            case FieldId.Zero:
               return true;
            case FieldId.Ask:
               BestAsk = readPair(fieldReader);
               break;
            // Unknown ids return false so the caller sees the field as unhandled.
            default:
               return false;
         }
         return true;
      }

      /// <inheritdoc />
      public override void Assign(object obj)
      {
         base.Assign(obj);
         // The cast throws InvalidCastException when obj is not a BestBidAsk.
         this.assign((BestBidAsk)obj);
      }

      private void assign(BestBidAsk obj)
      {
         this.BestBid = obj.BestBid;
         this.BestAsk = obj.BestAsk;
      }
   } // BestBidAsk
}
