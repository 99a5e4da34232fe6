using System;
using System.Globalization;

namespace QUAREVIA.Market.Domain.Data.Basic
{
    /// <summary>
    /// A price level with its volume. <see cref="ClearPrice"/> marks a level that is to be removed.
    /// </summary>
    public sealed class PriceVolumePair
    {
        /// <summary>
        /// The price of a pair that holds no price.
        /// </summary>
        public static readonly double PriceNotSet = double.MinValue;

        /// <summary>
        /// The volume of a pair that holds no volume.
        /// </summary>
        public static readonly ulong VolumeNotSet = 0;

        /// <summary>
        /// ClearPrice is false.
        /// </summary>
        public PriceVolumePair(double price, ulong volume)
            : this(false, price, volume)
        {
        }

        public PriceVolumePair(bool clearPrice, double price, ulong volume)
        {
            ClearPrice = clearPrice;
            Price = price;
            Volume = volume;
        }

        public bool ClearPrice { get; private set; }

        public double Price { get; private set; }

        public ulong Volume { get; private set; }

        /// <summary>
        /// Price, volume and Assign change the value that Equals and GetHashCode use, so a pair
        /// held in a hashed collection is not found after changing.
        /// </summary>
        public void SetPrice(double price)
        {
            Price = price;
        }

        public void SetVolume(ulong volume)
        {
            Volume = volume;
        }

        public void Assign(PriceVolumePair pair)
        {
            ClearPrice = pair.ClearPrice;
            Price = pair.Price;
            Volume = pair.Volume;
        }

        public override bool Equals(object obj)
        {
            var pair = obj as PriceVolumePair;
            // Prices are compared with Equals, so NaN equals NaN here.
            return pair != null && pair.Price.Equals(Price) && pair.Volume == Volume && pair.ClearPrice == ClearPrice;
        }

        public override int GetHashCode()
        {
            // ClearPrice is left out of the hash; pairs differing only in it collide but are still
            // unequal.
            return Price.GetHashCode() ^ Volume.GetHashCode();
        }

        public override string ToString()
        {
            // Invariant culture keeps '.' as the decimal point, e.g. "101.5v20" or
            // "101.5v20(clear)".
            return string.Format(CultureInfo.InvariantCulture, ClearPrice ? "{0}v{1}(clear)" : "{0}v{1}", Price, Volume);
        }
    }
}
