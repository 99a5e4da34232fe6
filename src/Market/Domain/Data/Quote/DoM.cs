/*
 * Holds a depth-of-market quote: a bid list and an ask list of price/volume pairs, on top of the
 * shared quote fields. Apply merges an update into the book, emptying it first when the update is
 * a snapshot and removing pairs flagged ClearPrice. Serialization writes the base fields, the
 * snapshot flag, then a compact book: a two-bit mask of non-empty sides, per-side counts, a shared
 * power-of-ten scale, and the prices as running differences divided by a common divisor.
 * Deserializing resets both lists before reading, so it replaces the book rather than merging into
 * it.
 */
#region

using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using QUAREVIA.Market.Domain.Data.Basic;

#endregion

namespace QUAREVIA.Market.Domain.Data.Quote
{
    public class DoM : QuoteBase
    {
        #region Constants

        public const int INITIAL_DOM_SIZE = 16;
        /// <summary>
        /// The divisor is sent as one byte holding gcd - 1, so it must fall in 1 to 256.
        /// </summary>
        private const int MAX_GCD = 256;
        private const int MIN_GCD = 1;
        private const int SINGLE_PRICE = 1;
        private const int DOUBLE_PRICE = 2;
        private const int BID_MASK = 1;
        private const int ASK_MASK = 2;
        private const int EMPTY_MASK = 0;
        /// <summary>
        /// Two bits hold the BID_MASK and ASK_MASK flags of the side mask.
        /// </summary>
        private const int MASK_FIELD_LENGTH = 2;
        /// <summary>
        /// Four bits address the 16 entries of _staticScaleFactor, 10^0 through 10^15.
        /// </summary>
        private const int SCALE_FIELD_LENGTH = 4;

        #endregion Constants

        /// <summary>
        /// verifyGCD divides a divisor that is too large by these primes, all below 256; a divisor
        /// of every price stays a divisor after each such step.
        /// </summary>
        private static int[] _staticPrimes = new[]
                                             {
                                                 2, 3, 5, 7, 11, 13, 17, 19, 23, 29, 31, 37, 41, 43, 47, 53, 59, 61,
                                                 67, 71, 73, 79, 83, 89, 97, 101, 103, 107, 109, 113, 127, 131, 137,
                                                 139, 149, 151, 157, 163, 167, 173, 179, 181, 191, 193, 197, 199, 211,
                                                 223, 227, 229, 233, 239, 241, 251
                                             };

        /// <summary>
        /// Powers of ten indexed by exponent: used to align prices to one scale on write and to
        /// divide them back on read.
        /// </summary>
        private static long[] _staticScaleFactor = new[]
                                                   {
                                                       1L,
                                                       10,
                                                       100,
                                                       1000,
                                                       10000,
                                                       100000,
                                                       1000000,
                                                       10000000,
                                                       100000000,
                                                       1000000000,
                                                       10000000000,
                                                       100000000000,
                                                       1000000000000,
                                                       10000000000000,
                                                       100000000000000,
                                                       1000000000000000
                                                   };

        private bool _isSnapshot;
        /// <summary>
        /// Field initializers run before any constructor body, so the setters, Assign and
        /// deserialize always have a list instance to load into.
        /// </summary>
        private PriceVolumeList _bids = new PriceVolumeList(false);
        private PriceVolumeList _asks = new PriceVolumeList(true);

        #region Interface Methods

        public DoM(DateTime utcDateTime, int instrumentId)
            : base(utcDateTime, instrumentId)
        {
            _bids = new PriceVolumeList(false);
            _asks = new PriceVolumeList(true);
        }


        public DoM(DateTime utcDateTime, int instrumentId, int maxDepth, int initialSize)
            : base(utcDateTime, instrumentId)
        {
            // Both sides get the same maxDepth and initialSize.
            _bids = new PriceVolumeList(false, maxDepth, initialSize);
            _asks = new PriceVolumeList(true, maxDepth, initialSize);
        }

        public DoM(DateTime utcDateTime, int instrumentId, PriceVolumeList bids, PriceVolumeList asks)
            : base(utcDateTime, instrumentId)
        {
            // Goes through the setters, so the given lists are loaded into this DoM's own
            // instances via Assign rather than being kept as the held objects.
            Bids = bids;
            Asks = asks;
        }

        /// <summary>
        /// The base copy constructor copies the quote fields, then assign copies the snapshot flag
        /// and both books.
        /// </summary>
        public DoM(DoM dom)
            : base(dom)
        {
            assign(dom);
        }


        /// <summary>
        /// The base constructor consumes the quote fields from reader first, then deserialize reads
        /// this type's part from the same position.
        /// </summary>
        public DoM(byte serializationVersion, IBitReader reader)
            : base(serializationVersion, reader)
        {
            deserialize(serializationVersion, reader);
        }

        #endregion Interface Methods

        #region Public Properties

        public PriceVolumeList Bids
        {
            get { return _bids; }
            // Never replaces _bids: null loads an empty list and anything else is loaded through
            // Assign, so references already taken from Bids stay attached to this book.
            set
            {
                if (value == null)
                {
                    _bids.Assign(new PriceVolumeList(false));
                }
                else
                {
                    _bids.Assign(value);
                }
            }
        }

        public PriceVolumeList Asks
        {
            get { return _asks; }
            // Same rule as Bids: the _asks instance is kept and only its contents change.
            set
            {
                if (value == null)
                {
                    _asks.Assign(new PriceVolumeList(true));
                }
                else
                {
                    _asks.Assign(value);
                }
            }
        }

        public bool IsSnapshot
        {
            get { return _isSnapshot; }
            set { _isSnapshot = value; }
        }

        /// <summary>
        /// Index 0 of the ask list, or null when there are no asks.
        /// </summary>
        public PriceVolumePair BestAsk
        {
            get
            {
                if (_asks.Count > 0)
                {
                    return _asks[0];
                }
                return null;
            }
        }

        public PriceVolumePair BestBid
        {
            get
            {
                if (_bids.Count > 0)
                {
                    return _bids[0];
                }
                return null;
            }
        }

        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// Merges an update into this book. Only market condition, sales property, snapshot flag
        /// and time are taken from dom; instrument id and sequence number stay as they were. Asks
        /// are processed before bids, and each pair is added or, when its ClearPrice is set,
        /// removed. If anything throws, the error is logged with both quotes and rethrown, and
        /// changes already made remain.
        /// </summary>
        public void Apply(DoM dom)
        {
            try
            {
                MarketCondition = dom.MarketCondition;
                SalesProperty = dom.SalesProperty;

                IsSnapshot = dom.IsSnapshot;
                UtcDateTime = dom.UtcDateTime;

                // IsSnapshot now holds the incoming flag, so a snapshot update empties both sides
                // and its pairs become the whole book.
                if (IsSnapshot)
                {
                    Bids.Clear();
                    Asks.Clear();
                }


                foreach (PriceVolumePair volumePair in dom.Asks.List)
                {
                    if (!volumePair.ClearPrice)
                    {
                        Asks.Add(volumePair);
                    }
                    else
                    {
                        Asks.Remove(volumePair);
                    }
                }

                foreach (PriceVolumePair volumePair in dom.Bids.List)
                {
                    if (!volumePair.ClearPrice)
                    {
                        Bids.Add(volumePair);
                    }
                    else
                    {
                        Bids.Remove(volumePair);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Cannot apply DoM {0} to {1}.", dom, this);
                throw;
            }
        }

        #endregion Internal Methods

        #region Object Overloads

        /// <summary>
        /// "G" gives a short form with only the best bid and ask, each null when its side is empty;
        /// any other format falls back to the full ToString.
        /// </summary>
        public override string ToString(string format)
        {
            if (format == "G")
            {
                var tostingUtil = new ToStringUtility(typeof(DoM));
                tostingUtil.Append("BestBid", BestBid);
                tostingUtil.Append("BestAsk", BestAsk);
                return tostingUtil.ToString();
            }
            return ToString();
        }

        public override string ToString()
        {
            ToStringUtility toStringUtility = new ToStringUtility(GetType())
                .AppendBase(base.ToString())
                .Append("IsSnapshot", IsSnapshot);

            // Empty sides are left out of the text.
            if (_bids.Count > 0)
            {
                toStringUtility.Append("BidList", _bids);
            }

            if (_asks.Count > 0)
            {
                toStringUtility.Append("AskList", _asks);
            }

            return toStringUtility.ToString();
        }

        #endregion Object Overloads

        #region IAssignable Members

        /// <summary>
        /// Builds the copy through the copy constructor, so the clone gets its own bid and ask list
        /// instances instead of the shallow MemberwiseClone of the base.
        /// </summary>
        protected override object Clone()
        {
            return new DoM(this);
        }

        #endregion

        #region Serialization Methods

        public override IBitWriter Serialize(byte serializationVersion)
        {
            IBitWriter targetWriter = base.Serialize(serializationVersion);

            // Versions 0 to 3 share one layout; for any other version only the base fields are
            // written, and deserialize likewise reads nothing further.
            switch (serializationVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    targetWriter.WriteBool(_isSnapshot);
                    serializeDoM(targetWriter);
                    break;
            }

            return targetWriter;
        }

        public override void Deserialize(byte serializationVersion, IBitReader reader)
        {
            base.Deserialize(serializationVersion, reader);
            deserialize(serializationVersion, reader);
        }

        private void deserialize(byte serializationVersion, IBitReader reader)
        {
            switch (serializationVersion)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    _isSnapshot = reader.ReadBool();

                    // Setting null resets each side to an empty list, so the book read below
                    // replaces whatever was held.
                    Bids = null;
                    Asks = null;

                    deserializeDoM(reader);
                    break;
            }
        }

        /// <summary>
        /// Layout: 2-bit side mask; bid count if bids exist; ask count if asks exist; 4-bit scale;
        /// then one price and volume per entry in the order built by rescaleBidsAndAsks. With three
        /// or more entries, a byte holding gcd - 1 comes first and every price is divided by gcd.
        /// An empty book writes only the mask.
        /// </summary>
        private void serializeDoM(IBitWriter writer)
        {
            byte state = 0;
            if (Bids.Count != 0)
            {
                state |= BID_MASK;
            }
            if (Asks.Count != 0)
            {
                state |= ASK_MASK;
            }

            writer.WriteUInt(state, MASK_FIELD_LENGTH);

            if (state == EMPTY_MASK) return;

            if ((state & BID_MASK) == BID_MASK)
            {
                writer.WriteVarByteULong((ulong) Bids.Count);
            }

            if ((state & ASK_MASK) == ASK_MASK)
            {
                writer.WriteVarByteULong((ulong) Asks.Count);
            }

            int count = Bids.Count + Asks.Count;
            long[] scaledPrices;
            ulong[] volumes;
            uint scale = rescaleBidsAndAsks(out scaledPrices, out volumes);
            writer.WriteUInt(scale, SCALE_FIELD_LENGTH);
            // One or two entries are written without the divisor byte; the reader assumes gcd 1
            // whenever the total count is two or less.
            if (count == SINGLE_PRICE)
            {
                writer.WriteVarByteLong(scaledPrices[0]);
                writer.WriteVarByteULong(volumes[0]);
            }
            else if (count == DOUBLE_PRICE)
            {
                writer.WriteVarByteLong(scaledPrices[0]);
                writer.WriteVarByteULong(volumes[0]);
                writer.WriteVarByteLong(scaledPrices[1]);
                writer.WriteVarByteULong(volumes[1]);
            }
            else
            {
                // Folds the GCD of each neighbouring pair of absolute values over all entries,
                // stopping once it reaches 1. Example: values 1000, 20, 0, 40 give
                // gcd(1000,20)=20, then gcd(20,0)=20, then gcd(40,0)=40 combined with 20 gives 20,
                // so 50, 1, 0, 2 are written.
                int gcd = 0;
                for (int i = 0; i < count - DOUBLE_PRICE + 1; ++i)
                {
                    if (gcd == MIN_GCD) break;
                    gcd = determineGCD(gcd, Math.Abs(scaledPrices[i + 1]), Math.Abs(scaledPrices[i]));
                }

                // Brings the divisor into 1 to 256 so that gcd - 1 fits in the byte written next.
                gcd = verifyGCD(gcd);

                writer.WriteByte((byte) (gcd - 1));

                for (int i = 0; i < count; i++)
                {
                    // The division is exact because gcd divides every value, including the first
                    // absolute one, and the reader multiplies each value back by gcd.
                    writer.WriteVarByteLong(scaledPrices[i]/gcd);
                    writer.WriteVarByteULong(volumes[i]);
                }
            }
        }

        /// <summary>
        /// Reverses serializeDoM. Bids and asks form one difference chain: the first value is an
        /// absolute price, and each later value is added to a running difference that is then added
        /// to the price. Every value is multiplied by gcd, and each price is divided by 10^scale.
        /// The first pair goes to the bids when any exist, else to the asks. A volume of 0 sets the
        /// pair's first constructor flag, matching the 0 written for ClearPrice pairs.
        /// </summary>
        private void deserializeDoM(IBitReader reader)
        {
            byte state = (byte) reader.ReadUInt(MASK_FIELD_LENGTH);
            if (state == EMPTY_MASK) return;

            int bidCount = 0;
            if ((state & BID_MASK) == BID_MASK)
            {
                bidCount = (int) reader.ReadVarByteULong();
            }

            int askCount = 0;
            if ((state & ASK_MASK) == ASK_MASK)
            {
                askCount = (int) reader.ReadVarByteULong();
            }

            // The index is the scale returned by rescaleBidsAndAsks; for example, 2 means each
            // price is divided by 100.
            double scaleFactor =
                _staticScaleFactor[(int) reader.ReadUInt(SCALE_FIELD_LENGTH)];
            int gcd = MIN_GCD;
            if (bidCount + askCount > DOUBLE_PRICE)
            {
                gcd = reader.ReadByte() + gcd;
            }

            double price = reader.ReadVarByteLong()*gcd;

            ulong volume = reader.ReadVarByteULong();
            double initialPrice = 0.0;
            if (bidCount > 0)
            {
                Bids.Add(new PriceVolumePair(volume == 0, price/scaleFactor, volume));

                for (int i = 1; i < bidCount; i++)
                {
                    initialPrice += reader.ReadVarByteLong()*gcd;
                    volume = reader.ReadVarByteULong();
                    price = price + initialPrice;
                    Bids.Add(new PriceVolumePair(volume == 0, price/scaleFactor, volume));
                }

                // Asks follow the bids on the same chain, so initialPrice and price carry over
                // from the last bid.
                for (int i = 0; i < askCount; i++)
                {
                    initialPrice = initialPrice + reader.ReadVarByteLong()*gcd;
                    volume = reader.ReadVarByteULong();
                    price = price + initialPrice;
                    Asks.Add(new PriceVolumePair(volume == 0, price/scaleFactor, volume));
                }
            }
            else
            {
                Asks.Add(new PriceVolumePair(volume == 0, price/scaleFactor, volume));

                for (int i = 1; i < askCount; i++)
                {
                    initialPrice = initialPrice + reader.ReadVarByteLong()*gcd;
                    volume = reader.ReadVarByteULong();
                    price = price + initialPrice;
                    Asks.Add(new PriceVolumePair(volume == 0, price/scaleFactor, volume));
                }
            }
        }

        /// <summary>
        /// Euclid's algorithm. It expects a &gt;= b &gt;= 0, and the callers order the arguments
        /// this way. A zero b returns a, so gcd(x, 0) is x and gcd(0, 0) is 0. Example: a=1000,
        /// b=20 leaves remainder 0 at once and returns 20.
        /// </summary>
        private static int calcGCD(long a, long b)
        {
            if (b == 0)
            {
                return (int) a;
            }

            long remainder;
            while ((remainder = a%b) != 0)
            {
                a = b;
                b = remainder;
            }
            return (int) b;
        }

        /// <summary>
        /// Takes the GCD of two neighbouring absolute values, then combines it with the running
        /// result; an oldGcd of 0 returns the pair's GCD unchanged, which is how the fold starts.
        /// </summary>
        private static int determineGCD(int oldGcd, long current, long prior)
        {
            long max = Math.Max(current, prior);
            long min = Math.Min(current, prior);
            int result = calcGCD(max, min);

            max = Math.Max(result, oldGcd);
            min = Math.Min(result, oldGcd);
            return calcGCD(max, min);
        }

        /// <summary>
        /// While the divisor exceeds 256, divides it by its smallest factor found in _staticPrimes;
        /// if no listed prime divides it, it becomes 1. Example: 1000 becomes 500, then 250. A
        /// prime above 251, such as 257, becomes 1.
        /// </summary>
        private static int verifyGCD(int gcd)
        {
            while (gcd > MAX_GCD)
            {
                int primesIdx = 0;
                for (; primesIdx < _staticPrimes.Length; ++primesIdx)
                {
                    if (gcd%_staticPrimes[primesIdx] == 0)
                    {
                        gcd = gcd/_staticPrimes[primesIdx];
                        break;
                    }
                }
                if (primesIdx >= _staticPrimes.Length)
                {
                    gcd = MIN_GCD;
                }
            }

            return gcd;
        }

        /// <summary>
        /// Fills one array with bids from the last index down to 0, then asks from 0 up. Each price
        /// becomes an integer plus a power-of-ten exponent; preScale ends as the smallest exponent,
        /// never above 0, and every integer is multiplied up to it. Then index 1 becomes the first
        /// difference and each later index the change between consecutive differences, with
        /// prevDelta holding the latest difference. Example: 100, 101, 102, 104 becomes 100, 1, 0,
        /// 1. Returns -preScale.
        /// </summary>
        private uint rescaleBidsAndAsks(out long[] scaledPrices, out ulong[] volumes)
        {
            int preScale = 0;
            int index = 0;
            scaledPrices = new long[Bids.Count + Asks.Count];
            volumes = new ulong[scaledPrices.Length];
            int[] scales = new int[scaledPrices.Length];

            for (int j = Bids.Count - 1; j >= 0; j--)
            {
                preScale = calculateScale(preScale, Bids[j], out scaledPrices[index], out scales[index], out volumes[index]);
                index++;
            }

            for (int j = 0; j < Asks.Count; j++)
            {
                preScale = calculateScale(preScale, Asks[j], out scaledPrices[index], out scales[index], out volumes[index]);
                index++;
            }

            // scales[i] - preScale is never negative because preScale is the minimum exponent, so
            // the table index is valid.
            scaledPrices[0] *= _staticScaleFactor[scales[0] - preScale];
            long prior = scaledPrices[0];
            long prevDelta = 0;
            for (int i = 1; i < scaledPrices.Length; i++)
            {
                long scaledTemp = scaledPrices[i]*_staticScaleFactor[scales[i] - preScale];
                scaledPrices[i] = scaledTemp - prior - prevDelta;
                prevDelta += scaledPrices[i];
                prior = scaledTemp;
            }

            return (uint) (-1*preScale);
        }


        /// <summary>
        /// Converts the price through decimal, and throws when the conversion fails. A ClearPrice
        /// pair is given volume 0 so the reader can recognise it. Returns the smaller of this
        /// exponent and the running one.
        /// </summary>
        private static int calculateScale(int prevScale, PriceVolumePair pvp, out long scaledPrice, out int scaledPriceScale, out ulong volume)
        {
            var price = new ExposedDecimal((decimal) pvp.Price);
            if (!price.TryRadix10Conversion(out scaledPrice, out scaledPriceScale))
            {
                throw new QUAREVIAException("DOM: Invalid price");
            }
            volume = pvp.ClearPrice ? 0 : pvp.Volume;
            return Math.Min(scaledPriceScale, prevScale);
        }

        #endregion Serialization Methods

        #region IAssignable<DoM> Members

        /// <summary>
        /// Base fields are copied before the cast to DoM, so an object of another quote type throws
        /// InvalidCastException after those fields have already changed.
        /// </summary>
        public override void Assign(object obj)
        {
            base.Assign(obj);
            assign((DoM) obj);
        }

        /// <summary>
        /// The Bids and Asks setters load obj's lists into this DoM's own instances.
        /// </summary>
        private void assign(DoM obj)
        {
            _isSnapshot = obj._isSnapshot;
            Bids = obj.Bids;
            Asks = obj.Asks;
        }

        #endregion
    }
}
