// Stand-in for the trading platform's market-data server (data server): reads the library's data server requests
// (DataServerRequest: magic, type, token, parameters) and answers them in packets of the QPAdapter's framing
// (DataServerMessages), from the contracts of instruments.txt and the market data of ticks.txt (DataServerTicks):
// the line time update (the current UTC time), the real-time data filtering acknowledgement, the filter list (adding a
// contract answers its master table entry, then, when it was not in the list, sends its trades, best bids/asks,
// settlement and today's session; removing it ends them) and the DOM book (a contract enabled for DOM gets its book,
// then a 2013 order book snapshot; another gets no book). Replay() sends the market data again to the sessions that
// subscribed to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUAREVIA.DotNets;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Data.Basic;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using PayloadDataType = QUAREVIA.Trader.DataAccess.Network.PayloadDataType;

namespace QUAREVIA.StandInServers
{
    public sealed class DataServerStandIn : NetsStandIn
    {
        /// <summary>NETS subsystem of the data server (DataServerSubSession connects to it).</summary>
        public const int Subsystem = 2;

        private const uint ADD_LIST = 0x10000000;
        private const uint DELETE_LIST = 0x20000000;

        private readonly ImsInstruments _instruments = ImsInstruments.Load();
        private readonly Dictionary<NetsSession, Subscriptions> _sessions = new Dictionary<NetsSession, Subscriptions>();

        public DataServerStandIn(int port)
            : base(port, Subsystem)
        {
            Ticks = DataServerTicks.Load();
        }

        public DataServerTicks Ticks { get; private set; }

        /// <summary>The time the stand-in gives as the line time (default: the clock).</summary>
        public Func<DateTime> UtcNow { get; set; } = () => DateTime.UtcNow;

        /// <summary>Sends the market data of each contract again to the sessions that subscribed to it.</summary>
        public void Replay()
        {
            lock (_sessions)
            {
                foreach (var session in _sessions)
                {
                    foreach (int id in session.Value.Contracts)
                    {
                        send(session.Key, quotes(id));
                    }
                    foreach (int id in session.Value.Books)
                    {
                        send(session.Key, new[] { orderBook(id) });
                    }
                }
            }
        }

        protected override void OnPayload(NetsSession session, short payloadType, byte[] data)
        {
            if (payloadType != (short)PayloadDataType.LegacyPacket || data.Length < 9)
            {
                return;
            }
            var reader = new BinaryReader(new MemoryStream(data));
            if (reader.ReadUInt32() != MessageConstants.ClientMessageMagic)
            {
                return;
            }
            var type = (ClientDataRequestType)reader.ReadByte();
            uint token = reader.ReadUInt32();
            var parameters = new List<uint>();
            while (reader.BaseStream.Position + 4 <= data.Length)
            {
                parameters.Add(reader.ReadUInt32());
            }
            lock (_sessions)
            {
                Subscriptions subscriptions;
                if (!_sessions.TryGetValue(session, out subscriptions))
                {
                    _sessions[session] = subscriptions = new Subscriptions();
                }
                switch (type)
                {
                    case ClientDataRequestType.LineTimeUpdate:
                        send(session, new[] { DataServerMessages.Answer(token, ClientDataRequestType.LineTimeUpdateResponse, w => w.Write(DataServerMessages.Milliseconds(UtcNow()))) });
                        break;
                    case ClientDataRequestType.RealTimeDataFilteringRequest:
                        send(session, new[] { DataServerMessages.Answer(token, ClientDataRequestType.RealTimeFilteringResponse, w => { }) });
                        break;
                    case ClientDataRequestType.FilterListRequest3:
                        filterList(session, subscriptions, token, parameters);
                        break;
                    case ClientDataRequestType.DOMBookInfo:
                        book(session, subscriptions, token, parameters[0] == 1, (int)parameters[1]);
                        break;
                }
            }
        }

        protected override void OnSessionClosed(NetsSession session)
        {
            lock (_sessions)
            {
                _sessions.Remove(session);
            }
        }

        protected override void OnStopped()
        {
            lock (_sessions)
            {
                _sessions.Clear();
            }
        }

        private void filterList(NetsSession session, Subscriptions subscriptions, uint token, List<uint> parameters)
        {
            var added = new List<int>();
            foreach (int id in parameters.Skip(1).Select(contractNumber => (int)contractNumber))
            {
                if ((parameters[0] & DELETE_LIST) != 0)
                {
                    subscriptions.Contracts.Remove(id);
                }
                else if ((parameters[0] & ADD_LIST) != 0)
                {
                    if (_instruments.Get(id) == null || Ticks.Get(id) == null)
                    {
                        send(session, new[] { DataServerMessages.Answer(token, ClientDataRequestType.MasterTableNotAvailableResponse, w => { }) });
                        return;
                    }
                    if (subscriptions.Contracts.Add(id))
                    {
                        added.Add(id);
                    }
                    send(session, new[] { DataServerMessages.Answer(token, ClientDataRequestType.MasterTableData, w => masterTable(w, id)) });
                }
            }
            send(session, new[] { DataServerMessages.Answer(token, ClientDataRequestType.MasterTableComplete, w => { }) });
            foreach (int id in added)
            {
                send(session, quotes(id));
            }
        }

        private void book(NetsSession session, Subscriptions subscriptions, uint token, bool subscribe, int invariantId)
        {
            DataServerTicks.Contract contract = Ticks.Get(invariantId);
            bool enabled = subscribe && contract != null && contract.DomEnabled;
            if (enabled)
            {
                subscriptions.Books.Add(invariantId);
            }
            else
            {
                subscriptions.Books.Remove(invariantId);
            }
            send(session, new[] { DataServerMessages.Answer(token, ClientDataRequestType.DoMAttributesResponse, w =>
            {
                w.Write((byte)(enabled ? 1 : 0));
                byte[] raw = enabled ? domBook(invariantId) : new byte[0];
                w.Write((ushort)raw.Length);
                w.Write(raw);
            }) });
            if (enabled)
            {
                send(session, new[] { orderBook(invariantId) });
            }
        }

        private void masterTable(BinaryWriter w, int id)
        {
            DataServerTicks.Contract contract = Ticks.Get(id);
            DataServerTicks.Tick bidAsk = contract.LastBidAsk, trade = contract.LastTrade;
            DataServerMessages.WriteContract(w, (uint)_instruments.Get(id).ContractNumber, _instruments.Get(id).InvariantId, raw(id, bidAsk.Price), raw(id, bidAsk.Ask),
                raw(id, trade.Price), (int)bidAsk.Volume, (int)bidAsk.AskVolume, (int)trade.Volume, raw(id, contract.Open), raw(id, contract.High),
                raw(id, contract.Low), (uint)contract.DayVolume, Ticks.TradingDate);
        }

        private IEnumerable<byte[]> quotes(int id)
        {
            DataServerTicks.Contract contract = Ticks.Get(id);
            uint contractNumber = (uint)_instruments.Get(id).ContractNumber;
            var messages = new List<byte[]>();
            ulong dayVolume = 0;
            foreach (DataServerTicks.Tick tick in contract.Quotes)
            {
                if (tick.IsBidAsk)
                {
                    messages.Add(DataServerMessages.FullBidAsk(contractNumber, raw(id, tick.Price), tick.Volume, raw(id, tick.Ask), tick.AskVolume));
                }
                else
                {
                    dayVolume += tick.Volume;
                    messages.Add(DataServerMessages.FullQuote(contractNumber, raw(id, tick.Price), tick.Volume, dayVolume));
                }
            }
            if (contract.Settlement.HasValue)
            {
                messages.Add(DataServerMessages.FullQuote(contractNumber, raw(id, contract.Settlement.Value), 0, dayVolume, 3));
            }
            messages.Add(DataServerMessages.SessionUpdate(contractNumber, raw(id, contract.High), raw(id, contract.Low), raw(id, contract.Open),
                raw(id, contract.LastTrade.Price), Ticks.TradingDate, (uint)contract.DayVolume));
            return messages;
        }

        private byte[] orderBook(int id)
        {
            return DataServerMessages.OrderBook(id, 1, true, Ticks.Get(id).Book.OrderBy(level => level.Price)
                .Select(level => Tuple.Create(level.IsBidAsk, raw(id, level.Price), level.Volume)));
        }

        /// <summary>The book as the data server sends it with the DOM attributes: a serialized DoM.</summary>
        private byte[] domBook(int id)
        {
            var bids = new PriceVolumeList(true);
            var asks = new PriceVolumeList(false);
            foreach (DataServerTicks.Tick level in Ticks.Get(id).Book)
            {
                (level.IsBidAsk ? asks : bids).Add(new PriceVolumePair(level.Price, level.Volume));
            }
            return new DoM(UtcNow(), id, bids, asks) { IsSnapshot = true }.Serialize(0).Bytes;
        }

        private int raw(int id, double price)
        {
            return (int)PriceScaleConversion.ConvertDecimalToRaw(price, _instruments.Get(id).DisplayScale);
        }

        private void send(NetsSession session, IEnumerable<byte[]> messages)
        {
            Send(session, (short)PayloadDataType.LegacyPacket, DataServerMessages.Packet(UtcNow(), messages));
        }

        private sealed class Subscriptions
        {
            public readonly HashSet<int> Contracts = new HashSet<int>();
            public readonly HashSet<int> Books = new HashSet<int>();
        }
    }
}
