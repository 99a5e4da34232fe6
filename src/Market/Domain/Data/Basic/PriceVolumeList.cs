using System;
using System.Collections.Generic;

namespace QUAREVIA.Market.Domain.Data.Basic
{
    /// <summary>
    /// One side of a depth of market: price levels ordered from the best price (asks ascending, bids descending),
    /// one level per price, at most <c>maxDepth</c> levels.
    /// </summary>
    public sealed class PriceVolumeList
    {
        private readonly bool _isAsk;
        private readonly int _maxDepth;
        private readonly List<PriceVolumePair> _list;

        /// <summary>
        /// No depth limit and default starting capacity.
        /// </summary>
        public PriceVolumeList(bool isAsk)
            : this(isAsk, int.MaxValue, 0)
        {
        }

        public PriceVolumeList(bool isAsk, int maxDepth, int initialSize)
        {
            _isAsk = isAsk;
            _maxDepth = maxDepth;
            _list = new List<PriceVolumePair>(initialSize);
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public PriceVolumePair this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// A copy of the levels, so that callers may change the list while going through it.
        /// </summary>
        public PriceVolumePair[] List
        {
            get { return _list.ToArray(); }
        }

        /// <summary>
        /// Puts the level in its place; a level at the same price is replaced.
        /// </summary>
        public void Add(PriceVolumePair pair)
        {
            // Prices match only on exact double equality, so 0.1 + 0.2 and 0.3 are different
            // levels.
            int index = find(pair.Price, out bool found);
            if (found)
            {
                _list[index] = pair;
                return;
            }
            // The price would land past the last allowed level, so it is dropped, e.g. maxDepth 2,
            // asks [10, 11], adding 12.
            if (index >= _maxDepth)
            {
                return;
            }
            _list.Insert(index, pair);
            // An insert into a full list pushes the worst level out, e.g. maxDepth 2, asks [10,
            // 11], adding 9 gives [9, 10].
            if (_list.Count > _maxDepth)
            {
                _list.RemoveAt(_list.Count - 1);
            }
        }

        /// <summary>
        /// Adds a level read from the best (bids) or the worst (asks) end of a book: the list keeps its price order.
        /// </summary>
        public void AddFirst(PriceVolumePair pair)
        {
            // Both ends go through Add, so the place comes from the price, not from the call.
            Add(pair);
        }

        /// <summary>
        /// Adds a level read from the worst (bids) or the best (asks) end of a book: the list keeps its price order.
        /// </summary>
        public void AddLast(PriceVolumePair pair)
        {
            Add(pair);
        }

        /// <summary>
        /// Removes the level at the pair's price.
        /// </summary>
        public bool Remove(PriceVolumePair pair)
        {
            int index = find(pair.Price, out bool found);
            if (found)
            {
                _list.RemoveAt(index);
            }
            return found;
        }

        public void Clear()
        {
            _list.Clear();
        }

        public void Assign(PriceVolumeList list)
        {
            _list.Clear();
            foreach (var pair in list._list)
            {
                // Each pair is copied, so the two lists share no pair objects; this list's side
                // and depth limit apply.
                Add(new PriceVolumePair(pair.ClearPrice, pair.Price, pair.Volume));
            }
        }

        public override string ToString()
        {
            return string.Join(";", _list);
        }

        /// <summary>
        /// Linear scan; returns the matching index, or the insertion point that keeps the price
        /// order.
        /// </summary>
        private int find(double price, out bool found)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                double current = _list[i].Price;
                if (current.Equals(price))
                {
                    found = true;
                    return i;
                }
                // Asks stop at the first higher price and bids at the first lower one.
                if (_isAsk ? current > price : current < price)
                {
                    found = false;
                    return i;
                }
            }
            found = false;
            // Empty list or worst price of all: the insertion point is the end.
            return _list.Count;
        }
    }
}
