// Stand-in data: the market data of the stand-in data server, read from ticks.txt (shipped beside this assembly): for
// each contract its trades and best bids/asks in order, its settlement price, its DOM book (when it is enabled for DOM), and what follows
// from them (the day's open, high, low, close and volume, the last bid/ask and trade), prices in decimals.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace QUAREVIA.StandInServers
{
    public sealed class DataServerTicks
    {
        private readonly Dictionary<int, Contract> _contracts = new Dictionary<int, Contract>();

        public DateTime TradingDate { get; private set; }

        /// <summary>Without a path, reads ticks.txt beside this assembly.</summary>
        public static DataServerTicks Load(string path = null)
        {
            path = path ?? Path.Combine(Path.GetDirectoryName(typeof(DataServerTicks).Assembly.Location), "ticks.txt");
            var result = new DataServerTicks();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length > 0 && !f[0].StartsWith("#", StringComparison.Ordinal))
                {
                    result.add(f);
                }
            }
            return result;
        }

        /// <summary>The market data of a contract (null: none).</summary>
        public Contract Get(int instrumentId)
        {
            Contract contract;
            _contracts.TryGetValue(instrumentId, out contract);
            return contract;
        }

        private void add(string[] f)
        {
            if (f[0] == "tradingdate")
            {
                TradingDate = DateTime.SpecifyKind(DateTime.ParseExact(f[1], "yyyyMMdd", CultureInfo.InvariantCulture), DateTimeKind.Utc);
                return;
            }
            int id = int.Parse(f[1], CultureInfo.InvariantCulture);
            Contract contract;
            if (!_contracts.TryGetValue(id, out contract))
            {
                _contracts[id] = contract = new Contract(id);
            }
            switch (f[0])
            {
                case "dom":
                    contract.DomEnabled = true;
                    break;
                case "trade":
                    contract.Quotes.Add(new Tick { Price = real(f[2]), Volume = ulong.Parse(f[3], CultureInfo.InvariantCulture) });
                    break;
                case "bbo":
                    contract.Quotes.Add(new Tick { IsBidAsk = true, Price = real(f[2]), Volume = ulong.Parse(f[3], CultureInfo.InvariantCulture),
                        Ask = real(f[4]), AskVolume = ulong.Parse(f[5], CultureInfo.InvariantCulture) });
                    break;
                case "settlement":
                    contract.Settlement = real(f[2]);
                    break;
                case "book":
                    contract.Book.Add(new Tick { IsBidAsk = f[2] == "A", Price = real(f[3]), Volume = ulong.Parse(f[4], CultureInfo.InvariantCulture) });
                    break;
                default:
                    throw new InvalidDataException("Unknown ticks.txt line: " + string.Join(" ", f));
            }
        }

        private static double real(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A trade (price, volume), a best bid/ask (IsBidAsk: bid price and volume, ask price and volume) or a
        /// DOM level (IsBidAsk: an ask).</summary>
        public sealed class Tick
        {
            public bool IsBidAsk;
            public double Price;
            public ulong Volume;
            public double Ask;
            public ulong AskVolume;
        }

        public sealed class Contract
        {
            public Contract(int instrumentId)
            {
                InstrumentId = instrumentId;
                Quotes = new List<Tick>();
                Book = new List<Tick>();
            }

            public int InstrumentId { get; private set; }
            public bool DomEnabled { get; set; }
            public double? Settlement { get; set; }
            public List<Tick> Quotes { get; private set; }
            public List<Tick> Book { get; private set; }

            public IEnumerable<Tick> Trades
            {
                get { return Quotes.Where(q => !q.IsBidAsk); }
            }

            public Tick LastBidAsk
            {
                get { return Quotes.LastOrDefault(q => q.IsBidAsk) ?? new Tick { IsBidAsk = true }; }
            }

            public Tick LastTrade
            {
                get { return Trades.LastOrDefault() ?? new Tick(); }
            }

            public double Open
            {
                get { return Trades.Select(t => t.Price).FirstOrDefault(); }
            }

            public double High
            {
                get { return Trades.Select(t => t.Price).DefaultIfEmpty().Max(); }
            }

            public double Low
            {
                get { return Trades.Select(t => t.Price).DefaultIfEmpty().Min(); }
            }

            public ulong DayVolume
            {
                get { return (ulong)Trades.Sum(t => (decimal)t.Volume); }
            }
        }
    }
}
