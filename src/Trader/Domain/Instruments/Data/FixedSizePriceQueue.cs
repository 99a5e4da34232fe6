/*
 * Keeps the most recent prices in a fixed-capacity ring buffer and overwrites the oldest once it
 * is full. Add writes at the next slot and wraps around, LastPrice reads the slot just before
 * that, and ToArray unrolls the contents oldest first.
 */
using System;
using QUAREVIA.Trader.DataAccess.DataServer.Price;

namespace QUAREVIA.Trader.Domain.Instruments.Data
{
    internal sealed class FixedSizePriceQueue
    {
        private readonly ScaledPrice[] _queue;
        /// <summary>
        /// Slot the next Add writes to, kept within 0 to capacity-1; once the buffer is full it
        /// also marks the oldest entry.
        /// </summary>
        private int _nextPosition;
        /// <summary>
        /// Number of stored prices, which grows by one per Add until it equals the capacity.
        /// </summary>
        private int _totalLenght;

        public FixedSizePriceQueue(int queueSize)
        {
            _queue = new ScaledPrice[queueSize];
        }

        public int Count
        {
            get { return _totalLenght; }
        }

        public ScaledPrice LastPrice
        {
            get
            {
                if (_totalLenght == 0)
                {
                    return null;
                }
                var position = _nextPosition - 1;
                // If the last write wrapped the position back to 0, the newest price sits in the
                // final slot.
                if (position < 0)
                {
                    position = _queue.Length - 1;
                }
                return _queue[position];
            }
        }

        public void Add(ScaledPrice price)
        {
            _queue[_nextPosition++] = price;
            if (_nextPosition == _queue.Length)
            {
                _nextPosition = 0;
            }
            if (_totalLenght < _queue.Length)
            {
                _totalLenght++;
            }
        }

        public ScaledPrice[] ToArray()
        {
            var result = new ScaledPrice[_totalLenght];
            if (_totalLenght < _queue.Length)
            {
                Array.Copy(_queue, result, _totalLenght);
            }
            else
            {
                // When full, the oldest run starts at _nextPosition: with capacity 4 after 6 adds,
                // _nextPosition is 2, so slots 2 and 3 are copied first, then slots 0 and 1.
                var copyBackSize = _totalLenght - _nextPosition;
                Array.Copy(_queue, _nextPosition, result, 0, copyBackSize);
                Array.Copy(_queue, 0, result, copyBackSize, _totalLenght - copyBackSize);
            }
            return result;
        }
    }
}
