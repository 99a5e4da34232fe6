// Stand-in: encodes the market-data server's messages in the layouts the library's data server parsers read: the
// QPAdapter packet framing (a header message with the packet time, then messages: type, body length, body), the
// answers to requests (SecBuf messages headed like ClientResponseData), the master table contract entries, and the
// quotes: trades (FullQuote2005), best bid/ask with volumes (FullBA2005), trade corrections (FullCorrect2005), session
// (day bar) updates (master table update, first session with volume; and the 2013 real-time session update with its
// marketable fields), 2013 order books and 2005 single-level DOM updates. Prices are the data server's raw integers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;

namespace QUAREVIA.StandInServers
{
    public static class DataServerMessages
    {
        public const byte HeaderType = 0x31;
        public const byte FullQuoteType = 0x71;
        public const byte FullBidAskType = 0x72;
        public const byte MasterTableUpdateType = 0xdd;
        public const byte FirstSessionWithVolumeSubType = 0x60;
        public const byte OrderBookType = 0xde;
        public const byte FullCorrectionType = 0x73;
        public const byte RealTimeSessionUpdateType = 0xdb;
        public const byte DomUpdateType = 0x60;
        public const byte ContractEntryType = 1;

        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime TradingDateBase = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>A packet: the header message with the packet time, then the messages.</summary>
        public static byte[] Packet(DateTime utcTime, IEnumerable<byte[]> messages)
        {
            var packet = new MemoryStream();
            foreach (byte[] message in new[] { Message(HeaderType, BitConverter.GetBytes(Milliseconds(utcTime))) }.Concat(messages))
            {
                packet.Write(message, 0, message.Length);
            }
            return packet.ToArray();
        }

        public static byte[] Message(byte type, byte[] body)
        {
            var message = new byte[3 + body.Length];
            message[0] = type;
            message[1] = (byte)body.Length;
            message[2] = (byte)(body.Length >> 8);
            body.CopyTo(message, 3);
            return message;
        }

        /// <summary>An answer to the request of the token: its type, then its body.</summary>
        public static byte[] Answer(uint token, ClientDataRequestType answerType, Action<BinaryWriter> writeBody)
        {
            return Message(MessageConstants.SECMSGTYPE, bytes(w =>
            {
                w.Write((byte)ClientDataRequestType.LineData);
                w.Write(token);
                w.Write((byte)answerType);
                writeBody(w);
            }));
        }

        /// <summary>The body of a master table answer holding one contract entry and its today's session.</summary>
        public static void WriteContract(BinaryWriter w, uint contractNumber, int invariantId, int lastBid, int lastAsk, int lastTrade,
            int bidVolume, int askVolume, int tradeVolume, int open, int high, int low, uint volume, DateTime tradingDate)
        {
            w.Write((ushort)1);
            w.Write(ContractEntryType);
            w.Write(contractNumber);
            w.Write((uint)invariantId);
            w.Write(0);             // commodity index
            w.Write((byte)0);       // symbol suffix: none
            w.Write((byte)0);       // BATe
            foreach (int value in new[] { lastBid, lastAsk, lastTrade, bidVolume, askVolume, tradeVolume })
            {
                w.Write(value);
            }
            w.Write((byte)1);
            foreach (int value in new[] { open, high, low, lastTrade, 0 })
            {
                w.Write(value);
            }
            w.Write(volume);
            w.Write(Milliseconds(tradingDate));
            w.Write((byte)0);       // yesterday's session: none
            w.Write((byte)0);       // the day before's: none
            w.Write(0);             // indicative open price, volume, not valid
            w.Write(0);
            w.Write((byte)0);
        }

        /// <summary>A trade with its volume and the day's volume (sales condition 0; 3: a settlement price).</summary>
        public static byte[] FullQuote(uint contractNumber, long price, ulong volume, ulong dayVolume, int salesCondition = 0)
        {
            var bits = new Bits();
            int priceLength = signedLength(price), volumeLength = length(volume), dayVolumeLength = length(dayVolume);
            bits.Write(0, 1 + 6 + 1 + 8).Write(salesCondition, 6).Write(priceLength, 5).Write(volumeLength, 5).Write(dayVolumeLength, 5);
            bits.Write(price, priceLength).Write((long)volume, volumeLength).Write((long)dayVolume, dayVolumeLength);
            return Message(FullQuoteType, concat(trip((int)contractNumber), bits.ToArray()));
        }

        /// <summary>A best bid and ask with their volumes (the ask as a signed difference from the bid).</summary>
        public static byte[] FullBidAsk(uint contractNumber, long bid, ulong bidVolume, long ask, ulong askVolume)
        {
            var bits = new Bits();
            int priceLength = signedLength(bid), deltaLength = signedLength(ask - bid), volumeLength = Math.Max(length(bidVolume), length(askVolume));
            bits.Write(0, 1 + 1 + 6 + 1 + 8).Write(0, 6).Write(priceLength, 5).Write(deltaLength, 5).Write(volumeLength, 5);
            bits.Write(bid, priceLength).Write(ask - bid, deltaLength).Write((long)bidVolume, volumeLength).Write((long)askVolume, volumeLength);
            return Message(FullBidAskType, concat(trip((int)contractNumber), bits.ToArray()));
        }

        /// <summary>Today's session of a contract: high, low, open, close (three bytes each), trading date and volume.</summary>
        public static byte[] SessionUpdate(uint contractNumber, int high, int low, int open, int close, DateTime tradingDate, uint volume)
        {
            return Message(MasterTableUpdateType, bytes(w =>
            {
                w.Write(FirstSessionWithVolumeSubType);
                w.Write(trip((int)contractNumber));
                w.Write((byte)0x80);
                foreach (int price in new[] { high, low, open, close })
                {
                    w.Write(trip(price));
                }
                w.Write((ushort)(tradingDate - TradingDateBase).TotalDays);
                w.Write(trip((int)volume));
            }));
        }

        /// <summary>A 2013 order book of the invariant id: the levels (ask flag, price, volume) in ascending prices.</summary>
        public static byte[] OrderBook(int invariantId, byte sequence, bool snapshot, IEnumerable<Tuple<bool, int, ulong>> levels)
        {
            byte[] rest = bytes(w =>
            {
                w.Write(invariantId);
                w.Write(sequence);
                w.Write((byte)(snapshot ? 0x20 : 0));
                int previous = 0;
                bool first = true;
                foreach (var level in levels)
                {
                    w.Write((byte)((level.Item1 ? 1 : 0) | 2));
                    w.Write(varint(level.Item2 - previous, first));
                    w.Write(varint((long)level.Item3, false));
                    previous = level.Item2;
                    first = false;
                }
            });
            return Message(OrderBookType, concat(new[] { (byte)rest.Length }, rest));
        }

        /// <summary>A correction of a trade (its operation type) at a line time, with the corrected trade.</summary>
        public static byte[] FullCorrection(uint contractNumber, int operationType, DateTime lineTime, long price, ulong volume, ulong dayVolume)
        {
            var bits = new Bits();
            int priceLength = signedLength(price), volumeLength = length(volume), dayVolumeLength = length(dayVolume);
            bits.Write(operationType, 3).Write(0, 5).Write((long)lineTime.TimeOfDay.TotalSeconds, 17).Write((long)(lineTime.Date - TradingDateBase.Date).TotalDays, 16);
            bits.Write(0, 1 + 8).Write(0, 6).Write(priceLength, 5).Write(volumeLength, 5).Write(dayVolumeLength, 5);
            bits.Write(price, priceLength).Write((long)volume, volumeLength).Write((long)dayVolume, dayVolumeLength);
            return Message(FullCorrectionType, concat(trip((int)contractNumber), bits.ToArray()));
        }

        /// <summary>
        /// A 2013 real-time update of today's session: the marketable fields (type, value) it carries, in increasing types.
        /// </summary>
        public static byte[] RealTimeSessionUpdate(uint contractNumber, IEnumerable<KeyValuePair<byte, int>> fields)
        {
            return Message(RealTimeSessionUpdateType, bytes(w =>
            {
                w.Write(contractNumber);
                w.Write((byte)0x80);
                foreach (var field in fields.OrderBy(f => f.Key))
                {
                    w.Write(field.Key);
                    w.Write(varint(field.Value, true));
                }
            }));
        }

        /// <summary>A 2005 DOM update of one level (a snapshot when it replaces the whole book).</summary>
        public static byte[] DomLevel(int invariantId, bool fullReplacement, bool ask, int price, uint volume)
        {
            return Message(DomUpdateType, bytes(w =>
            {
                w.Write(invariantId);
                w.Write((byte)((fullReplacement ? 0x40 : 0) | 3));
                w.Write((byte)((ask ? 0x10 : 0) | (3 << 2) | 3));
                w.Write(price);
                w.Write(volume);
            }));
        }

        public static long Milliseconds(DateTime utc)
        {
            return (long)(utc - UnixEpoch).TotalMilliseconds;
        }

        private static byte[] varint(long value, bool signed)
        {
            var result = new List<byte>();
            while (true)
            {
                int group = (int)(value & 0x7f);
                value >>= 7;
                bool last = value == 0 && (!signed || (group & 0x40) == 0);
                result.Add((byte)(last ? group | 0x80 : group));
                if (last)
                {
                    return result.ToArray();
                }
            }
        }

        private static byte[] trip(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8), (byte)(value >> 16) };
        }

        private static int length(ulong value)
        {
            int bits = 1;
            while ((value >> bits) != 0)
            {
                bits++;
            }
            return bits;
        }

        private static int signedLength(long value)
        {
            return length((ulong)(value < 0 ? ~value : value)) + 1;
        }

        private static byte[] concat(byte[] first, byte[] second)
        {
            var result = new byte[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }

        private static byte[] bytes(Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            write(writer);
            writer.Flush();
            return stream.ToArray();
        }

        /// <summary>Bit fields, the most significant bit first.</summary>
        private sealed class Bits
        {
            private readonly List<byte> _bytes = new List<byte>();
            private int _count;

            public Bits Write(long value, int length)
            {
                for (int i = length - 1; i >= 0; i--)
                {
                    if (_count % 8 == 0)
                    {
                        _bytes.Add(0);
                    }
                    if (((value >> i) & 1) != 0)
                    {
                        _bytes[_bytes.Count - 1] |= (byte)(0x80 >> (_count % 8));
                    }
                    _count++;
                }
                return this;
            }

            public byte[] ToArray()
            {
                return _bytes.ToArray();
            }
        }
    }
}
