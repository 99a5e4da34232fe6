/*
 * Holds one leg of a strategy instrument as seven values that can be written to and read from a
 * bit stream, copied, assigned and compared. Values come in through one of three constructors:
 * explicit values (with a missing price, delta or strike replaced by a sentinel), a copy of
 * another instance, or a reader. Serialize and Deserialize hand off to private helpers that write
 * and read the fields in the same fixed order and encoding, so the two must change together.
 * Assign, Clone, Equals and ToString each cover all seven fields.
 */
using System;

// ReSharper disable CheckNamespace
namespace QUAREVIA.Market.Domain.Metadata.Instrument
// ReSharper restore CheckNamespace
{
    using EnumerableTypes=System.Collections.Generic;

    using QUAREVIA.Framework.Domain.Data;
    using QUAREVIA.Framework.Domain.DataContract;
    using QUAREVIA.Market.Domain.Metadata.Instrument;
    /// <summary>
    /// Realtime data contract that represents the legs a Strategy is composed of.
    /// </summary>
    public class StrategyMetadata : ISerializable, IAssignable, ICloneable
    {
        #region Data
        /// <summary>
        /// Starts at int.MinValue, as does _legInstrumentId, with short.MinValue for _legOrder;
        /// every constructor then assigns every one of the seven fields.
        /// </summary>
        int _strategyInstrumentId = unchecked((int)0x80000000);

        

        int _legInstrumentId = unchecked((int)0x80000000);

        short _legOrder = unchecked((short)0x8000);

        int _legWeight;

        

        
        double _legPrice;
        
        

        
        double _optionDelta;
        
        

        
        int _legStrike;
        readonly object _synchRoot = new object();
        #endregion

        public StrategyMetadata(int strategyInstrumentId, int legInstrumentId, short legOrder, int legWeight, double? legPrice,
                                double? optionDelta, int? legStrike)
        {
            _strategyInstrumentId = strategyInstrumentId;
            _legInstrumentId = legInstrumentId;
            _legOrder = legOrder;
            _legWeight = legWeight;
            // A missing price or delta becomes -1e+28 and a missing strike becomes int.MinValue,
            // so the getters return these sentinels rather than null.
            _legPrice = legPrice.HasValue ? legPrice.Value : -1e+28;
            _optionDelta = optionDelta.HasValue ? optionDelta.Value : -1e+28;
            _legStrike = legStrike.HasValue ? legStrike.Value : int.MinValue;
        }

        /// <summary>
        /// Copies field by field; all seven are value types, so the copy shares no state with obj.
        /// A null obj throws NullReferenceException.
        /// </summary>
        public StrategyMetadata(StrategyMetadata obj)
        {
            _strategyInstrumentId = obj._strategyInstrumentId;
            _legInstrumentId = obj._legInstrumentId;
            _legOrder = obj._legOrder;
            _legWeight = obj._legWeight;
            _legPrice = obj._legPrice;
            _optionDelta = obj._optionDelta;
            _legStrike = obj._legStrike;
        }

        /// <summary>
        /// Fills every field from reader through deserialize; version is not passed on.
        /// </summary>
        public StrategyMetadata(byte version, IBitReader reader)
        {
            deserialize(reader);
        }
        

        #region Members
        
        public int StrategyInstrumentId
        {
            get
            {
                return _strategyInstrumentId;
            }
        }
        
        public int LegInstrumentId
        {
            get
            {
                return _legInstrumentId;
            }
        }
        
        public short LegOrder
        {
            get
            {
                return _legOrder;
            }
        }
        
        public int LegWeight
        {
            get
            {
                return _legWeight;
            }
        }
        
        public double LegPrice
        {
            get
            {
                return _legPrice;
            }
        }
        
        public double OptionDelta
        {
            get
            {
                return _optionDelta;
            }
        }
        
        public int LegStrike
        {
            get
            {
                return _legStrike;
            }
        }
        #endregion

        /// <summary>
        /// Creates a new BitWriter on each call and returns it holding this instance's fields.
        /// </summary>
        public IBitWriter Serialize(byte version)
        {
        	IBitWriter writer = new QUAREVIA.Framework.Domain.Data.BitWriter();
        	serialize(writer);
        	return writer;
        }
        public void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void serialize(IBitWriter writer)
        {
            // Signed ints go through an unchecked ulong cast, which sign-extends negatives, and
            // deserialize truncates them back: -1 is written as 0xFFFFFFFFFFFFFFFF and read back
            // as -1. Only the leg order uses the signed variant.
            writer.WriteVarByteULong((ulong)_strategyInstrumentId);

            writer.WriteVarByteULong((ulong)_legInstrumentId);

            writer.WriteVarByteLong(_legOrder);

            writer.WriteVarByteULong((ulong)_legWeight);
            // Doubles are written whole, so a sentinel survives the round trip unchanged.
            writer.WriteDouble(_legPrice);
            writer.WriteDouble(_optionDelta);
            
            
            
            writer.WriteVarByteULong((ulong)_legStrike);
        }

        void deserialize(IBitReader reader)
        {
            // A null reader is rejected before any field is touched, so the instance is left as it
            // was.
            QUAREVIA.Framework.Core.Utility.QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            // Reads must mirror serialize in order and encoding exactly; reordering either side
            // shifts every later field.
            _strategyInstrumentId = (int)reader.ReadVarByteULong();
            

            _legInstrumentId = (int)reader.ReadVarByteULong();

            _legOrder = (short)reader.ReadVarByteLong();

            _legWeight = (int)reader.ReadVarByteULong();
            _legPrice = (double)reader.ReadDouble();
            _optionDelta = (double)reader.ReadDouble();
            
            
            
            _legStrike = (int)reader.ReadVarByteULong();
        }
        
        /// <summary>
        /// A non-StrategyMetadata argument throws InvalidCastException; null passes the cast and
        /// then fails in assign on the first field access.
        /// </summary>
        public void Assign(object obj)
        {
        	assign((StrategyMetadata)obj);
        }

		void assign(StrategyMetadata obj)
		{
            _strategyInstrumentId = obj._strategyInstrumentId;
			
			
			_legInstrumentId = obj._legInstrumentId;
			
			
			_legOrder = obj._legOrder;
			
			_legWeight = obj._legWeight;
            _legPrice = obj._legPrice;
            _optionDelta = obj._optionDelta;

            _legStrike = obj._legStrike;
		}    	
        
        /// <summary>
        /// Uses the copy constructor, so the clone is independent of this instance.
        /// </summary>
        public object Clone()
        {
            return new StrategyMetadata(this);
        }

        #region Miscellaneous
        
        public override string ToString()
        {
            // Lists every field by name, showing sentinels as their raw numbers.
            return new ToStringUtility(typeof(StrategyMetadata))
                .Append("StrategyInstrumentId", _strategyInstrumentId)
                .Append("LegInstrumentId", _legInstrumentId)
                .Append("LegOrder", _legOrder)
                .Append("LegWeight", _legWeight)
                .Append("LegPrice", _legPrice)
                .Append("OptionDelta", _optionDelta)
                .Append("LegStrike", _legStrike)
                .ToString();
        }

        /// <summary>
        /// Compares all seven fields by exact value, doubles included, so two instances that both
        /// carry the -1e+28 price sentinel are equal on that field.
        /// </summary>
        public override bool Equals(object obj)
        {
            StrategyMetadata compareWith = obj as StrategyMetadata;
            if (compareWith == null)
                return false;

            if (_strategyInstrumentId != compareWith._strategyInstrumentId)
                return false;
            
            if (_legInstrumentId != compareWith._legInstrumentId)
                return false;
            
            if (_legOrder != compareWith._legOrder)
                return false;
            
            if (_legWeight != compareWith._legWeight)
                return false;
            
            if (_legPrice != compareWith._legPrice)
                return false;

            if (_optionDelta != compareWith._optionDelta)
                return false;
            
            if (_legStrike != compareWith._legStrike)
                return false;
            return true;
        }
        #endregion

    }
}
