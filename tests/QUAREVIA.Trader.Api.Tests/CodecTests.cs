/*
 * Tests the wire codec end to end. A BitWriter packs values at bit granularity, and a BitReader
 * reads them back in the same order and widths. SerializationFactory maps registered message type
 * and subtype codes to classes, so objects survive Serialize and Deserialize. Payload bundles
 * several serialized messages, and compressed byte arrays carry zlib data inside the bit stream.
 * Each test either round-trips values and compares them, or feeds hand-built bytes and expects a
 * specific exception; the layout test shows fields packed back to back with no markers between
 * them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.Data.Communication;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Domain.DataContract.Communication;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Data.Quote;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using Xunit;

namespace QUAREVIA.Trader.Api.Tests
{
    public class CodecTests
    {
        // zlib.compress(b"hello"): header 78 9C, deflate data, Adler-32 06 2C 02 15.
        private static readonly byte[] _zlibHello = { 0x78, 0x9C, 0xCB, 0x48, 0xCD, 0xC9, 0xC9, 0x07, 0x00, 0x06, 0x2C, 0x02, 0x15 };

        // The registry is static and other parts register at their start: these tests only add their own codes.
        private readonly ISerializationFactory _factory = new SerializationFactory();

        [Fact]
        public void RequestAndResponseRoundTripThroughTheFactoryInACompressedPayload()
        {
            // This test and the unregistered-type test both register code 1 for the same closed
            // type; the repeated registration in the two-codes test shows that registering a pair
            // again is accepted.
            SerializationFactory.RegisterMessage(MessageType.TestObject, 1, typeof(Request<AdministrativeRequest>));
            SerializationFactory.RegisterMessage(MessageType.TestObject, 2, typeof(Response<AdministrativeResponse>));
            // ClientROM 3 is checked directly after the round trip, next to the login session
            // token.
            var request = new Request<AdministrativeRequest>(7, 3, Guid.NewGuid(), new AdministrativeRequest(7, AdministrativeCommand.SwitchNetwork, 1234567890123UL));
            // Route 12 is pushed onto the request, and building the response from the request
            // carries it over to be popped at the end.
            request.AddResponseRoute(12);
            var response = new Response<AdministrativeResponse>(request, new AdministrativeResponse(7, AdministrativeResponseCode.Failure));

            var payload = new Payload(PayloadDataType.PackedBinary);
            // Both messages are written with version 4, and each result is one standalone message
            // that Payload frames.
            payload.AddMessage(_factory.Serialize(4, request));
            payload.AddMessage(_factory.Serialize(4, response));
            var archive = new BitWriter();
            // The leading flag bit makes the compressed array start one bit into the first byte,
            // so an unaligned compressed field is covered.
            archive.WriteBool(true);
            archive.WriteByteArrayCompressed(payload.Data);

            IBitReader reader = new BitReader(archive.Bytes);
            Assert.True(reader.ReadBool());
            // GetMessages splits the decompressed bytes back into the framed messages in the order
            // they were added.
            IList<byte[]> messages = Payload.GetMessages(payload.PayloadDataType, reader.ReadCompressedByteArray());
            Assert.Equal(2, messages.Count);
            var requestBack = (Request<AdministrativeRequest>)_factory.Deserialize(messages[0]);
            var responseBack = (Response<AdministrativeResponse>)_factory.Deserialize(messages[1]);
            Assert.Equal(request, requestBack);
            Assert.Equal(new object[] { 3, request.LoginSessionToken }, new object[] { requestBack.ClientROM, requestBack.LoginSessionToken });
            Assert.Equal(response, responseBack);
            // The response takes its key from the request it was built from, and that key must
            // survive serialization.
            Assert.Equal(request.GetKey(), responseBack.GetKey());
            Assert.Equal(12, responseBack.PopResponseRoute());
            // After 12, the only route, is popped, no route is left and reading one throws.
            Assert.Throws<NoResponseRouteException>(() => responseBack.GetResponseRoute());
        }

        [Fact]
        public void ValuesOfOddWidthsPackFromTheLowBitUpAndReadBack()
        {
            var layout = new BitWriter();
            layout.WriteBool(true);
            layout.WriteUInt(2, 2);
            layout.WriteUInt(0x1ABC, 13);
            layout.WriteVarByteULong(300);
            // Bit 0 is the flag 1, bits 1-2 hold 2 (binary 10) and bits 3-15 hold 0x1ABC, so byte
            // 0 = 1 + 4 + (0x1ABC & 0x1F) << 3 = 1 + 4 + 224 = 0xE5 and byte 1 = 0x1ABC >> 5 =
            // 0xD5. The value 300 then begins at bit 16: its low seven bits 44 plus the
            // continuation bit 0x80 give 0xAC, and 300 >> 7 gives 0x02.
            Assert.Equal(new byte[] { 0xE5, 0xD5, 0xAC, 0x02 }, layout.Bytes);

            var dateTime = new DateTime(2024, 2, 29, 13, 45, 7, 123, DateTimeKind.Utc);
            var writer = new BitWriter(1);
            // Three bits leave every later field at an unaligned bit offset.
            writer.WriteUInt(5, 3);
            // 33 bits is wider than a uint, so this needs the ulong path.
            writer.WriteULong(0x123456789UL, 33);
            writer.WriteByte(0xA5);
            writer.WriteVarByteULong(5);
            // ulong.MaxValue and long.MinValue are the extremes the var-byte forms must hold.
            writer.WriteVarByteULong(ulong.MaxValue);
            writer.WriteVarByteLong(long.MinValue);
            // The single flag bits between var-byte values shift the later fields off byte
            // boundaries again.
            writer.WriteBool(false);
            writer.WriteVarByteLong(-300);
            writer.WriteBool(true);
            writer.WriteBinaryDouble(Math.PI);
            writer.WriteDouble(-1234.5678);
            writer.WriteDouble(1e20);
            writer.WriteDouble(-1e28);
            writer.WriteDouble(-0.0);
            writer.WriteString("Ünïcode");
            writer.WriteQUAREVIADate(dateTime.Date);
            writer.WriteQUAREVIADateTime(dateTime);
            // The INVALID_TIME and LATEST_TIME sentinels must come back unchanged, like an
            // ordinary time.
            writer.WriteQUAREVIADateTime(QUAREVIAEpoch.INVALID_TIME);
            writer.WriteQUAREVIADateTime(QUAREVIAEpoch.LATEST_TIME);
            writer.WriteULong(ulong.MaxValue, 64);

            IBitReader reader = new BitReader(writer.Bytes);
            Assert.Equal(5u, reader.ReadUInt(3));
            Assert.Equal(0x123456789UL, reader.ReadULong(33));
            Assert.Equal(0xA5, reader.ReadByte());
            Assert.Equal(5UL, reader.ReadVarByteULong());
            Assert.Equal(ulong.MaxValue, reader.ReadVarByteULong());
            Assert.Equal(long.MinValue, reader.ReadVarByteLong());
            Assert.False(reader.ReadBool());
            Assert.Equal(-300L, reader.ReadVarByteLong());
            Assert.True(reader.ReadBool());
            Assert.Equal(Math.PI, reader.ReadBinaryDouble());
            Assert.Equal(-1234.5678, reader.ReadDouble());
            Assert.Equal(1e20, reader.ReadDouble());
            Assert.Equal(-1e28, reader.ReadDouble());
            Assert.Equal(0.0, reader.ReadDouble());
            Assert.Equal("Ünïcode", reader.ReadString());
            Assert.Equal(dateTime.Date, reader.ReadQUAREVIADate());
            Assert.Equal(dateTime, reader.ReadQUAREVIADateTime());
            Assert.Equal(QUAREVIAEpoch.INVALID_TIME, reader.ReadQUAREVIADateTime());
            Assert.Equal(QUAREVIAEpoch.LATEST_TIME, reader.ReadQUAREVIADateTime());
            Assert.Equal(ulong.MaxValue, reader.ReadULong(64));
            // Zero bits left means the reads consumed exactly what was written, with no stray or
            // missing bits.
            Assert.Equal(0, reader.AvailableBits);
        }

        [Fact]
        public void ReadingPastTheDataOrAVarByteNumberOver64BitsIsRefused()
        {
            // One byte offers 8 bits, so asking for 9 runs past the data.
            Assert.Throws<ReaderExhaustedException>(() => ((IBitReader)new BitReader(new byte[] { 1 })).ReadUInt(9));
            // Nine 0xFF bytes carry 63 value bits with the continuation bit set, and the tenth
            // byte 0x02 would set bit 64, one past a ulong; ulong.MaxValue itself ends in 0x01.
            var overlong = new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02 };
            Assert.Throws<UnrecognizedDataException>(() => ((IBitReader)new BitReader(overlong)).ReadVarByteULong());

            var writer = new BitWriter();
            writer.WriteCountedByteArray(new byte[] { 1, 2, 3 });
            // The reader is limited to the first three bytes, too few for the count plus all three
            // elements.
            IBitReader truncated = new BitReader(writer.Bytes, 0, 3);
            Assert.Throws<ReaderExhaustedException>(() => truncated.ReadCountedByteArray());
            // The next read returns 3, the length value at the start, so the refused read left the
            // reader's position unchanged.
            Assert.Equal(3, truncated.ReadByte());
        }

        [Fact]
        public void CompressedArraysSpanChunksKeepTheFieldsAfterThemAndReadZlibData()
        {
            var data = new byte[200000];
            var random = new Random(1);
            for (int i = 0; i < data.Length; i++)
            {
                // Every seventh byte is random and the others rise by one every 1000 indices (0 to
                // 199), which gives long repetitive runs that deflate shrinks well.
                data[i] = (byte)(i % 7 == 0 ? random.Next(256) : i / 1000);
            }
            var writer = new BitWriter();
            // The three-bit prefix makes the compressed data start unaligned.
            writer.WriteUInt(5, 3);
            writer.WriteByteArrayCompressed(data);
            // An empty array must read back empty and leave the string after it intact.
            writer.WriteByteArrayCompressed(new byte[0]);
            writer.WriteString("after");
            // Compression must at least halve the 200000 bytes.
            Assert.True(writer.BytesWritten < data.Length / 2);

            IBitReader reader = new BitReader(writer.Bytes);
            reader.ReadUInt(3);
            Assert.Equal(data, reader.ReadCompressedByteArray());
            Assert.Empty(reader.ReadCompressedByteArray());
            Assert.Equal("after", reader.ReadString());

            // The helper frames the standard zlib stream of "hello" with its uncompressed size, 5.
            Assert.Equal("hello", Encoding.ASCII.GetString(readCompressed(5, _zlibHello)));
        }

        [Fact]
        public void CorruptCompressedArraysAreRefused()
        {
            byte[] wrongChecksum = (byte[])_zlibHello.Clone();
            // Flipping the low bit of the last Adler-32 byte breaks only the checksum.
            wrongChecksum[12] ^= 1;
            byte[] wrongHeader = (byte[])_zlibHello.Clone();
            // A zlib header's two bytes, read big-endian, must be a multiple of 31: 0x789C = 30876
            // = 31 × 996, while 0x789D is not.
            wrongHeader[1] = 0x9D;
            Assert.Throws<UnrecognizedDataException>(() => readCompressed(5, wrongChecksum));
            Assert.Throws<UnrecognizedDataException>(() => readCompressed(5, wrongHeader));
            // A declared size one short of or one over the real 5 bytes is refused too.
            Assert.Throws<QUAREVIAException>(() => readCompressed(4, _zlibHello));
            Assert.Throws<QUAREVIAException>(() => readCompressed(6, _zlibHello));
        }

        [Fact]
        public void UnregisteredMessageTypesAndSubtypesAreRefused()
        {
            SerializationFactory.RegisterMessage(MessageType.TestObject, 1, typeof(Request<AdministrativeRequest>));
            // Only the Request wrapper is registered, not AdministrativeRequest itself, so
            // serializing the bare type throws.
            Assert.Throws<InvalidOperationException>(() => _factory.Serialize(0, new AdministrativeRequest(1, AdministrativeCommand.LogIn, 0)));
            // Registering under TestObject without a subtype throws.
            Assert.Throws<InvalidOperationException>(() => SerializationFactory.RegisterMessage(MessageType.TestObject, typeof(AdministrativeRequest)));
            Assert.Throws<InvalidOperationException>(() => SerializationFactory.RegisterMessage(MessageType.TestObject, 5, typeof(Payload)));

            var unknownType = new BitWriter();
            // This hand-built header is a 6-bit message type followed by the subtype, and
            // Undefined with subtype 0 matches no registration.
            unknownType.WriteUInt((uint)MessageType.Undefined, 6);
            unknownType.WriteUInt(0, 2);
            Assert.Throws<InvalidOperationException>(() => _factory.Deserialize(unknownType.Bytes));
            var unknownSubtype = new BitWriter();
            unknownSubtype.WriteUInt((uint)MessageType.TestObject, 6);
            // Subtype 9 has no registration under TestObject.
            unknownSubtype.WriteByte(9);
            Assert.Throws<InvalidOperationException>(() => _factory.Deserialize(unknownSubtype.Bytes));
        }

        [Fact]
        public void ATypeRegisteredUnderTwoCodesReadsFromBothAndWritesUnderTheLast()
        {
            SerializationFactory.RegisterMessage(MessageType.TestObject, 3, typeof(DetachLoginSessionMessage));
            SerializationFactory.RegisterMessage(MessageType.TestObject, 3, typeof(DetachLoginSessionMessage));
            // Registering code 4 for the same type keeps code 3 readable, while writes use code 4.
            SerializationFactory.RegisterMessage(MessageType.TestObject, 4, typeof(DetachLoginSessionMessage));
            var detach = new DetachLoginSessionMessage(5, -6);

            // DeserializeObject exposes the header, so the subtype chosen on write can be checked.
            ISerializationObject written = SerializationFactory.DeserializeObject(new BitReader(_factory.Serialize(0, detach)));
            Assert.Equal((byte)4, written.MessageSubtype);
            // SerializationObject forces code 3 into the header instead of the factory's choice.
            byte[] underFirstCode = SerializationFactory.SerializeObject(0, new SerializationObject(MessageType.TestObject, 3, detach)).Bytes;
            var back = (DetachLoginSessionMessage)_factory.Deserialize(underFirstCode);
            Assert.Equal(new object[] { 5u, -6 }, new object[] { back.ReplacedRtsSystemKey, back.ClientLoginSessionKey });
        }

        [Fact]
        public void SerializationVersionReachesTheMessageInTheNarrowAndTheWideHeader()
        {
            // RawExchangeData is registered without a subtype.
            SerializationFactory.RegisterMessage(MessageType.RawExchangeData, typeof(RawData));
            // Offset 1 and count 3 pick 8, 7, 6 out of {9, 8, 7, 6, 5}, and only that slice
            // round-trips.
            var rawData = new RawData(new DateTime(2023, 5, 1, 8, 30, 0, 250, DateTimeKind.Utc), new byte[] { 9, 8, 7, 6, 5 }, 1, 3);
            foreach (byte version in new byte[] { 0, 3 })
            {
                // Each version is written into the header and handed on to RawData's reader, so
                // the time and the data must decode under both.
                var back = (RawData)_factory.Deserialize(_factory.Serialize(version, rawData));
                Assert.Equal(rawData.UtcDateTime, back.UtcDateTime);
                Assert.Equal(new byte[] { 8, 7, 6 }, back.Data);
            }
        }

        [Fact]
        public void APayloadCutShortYieldsTheWholeMessagesBeforeTheCut()
        {
            var payload = new Payload(PayloadDataType.PackedBinary);
            payload.AddMessage(new byte[] { 1, 2 });
            payload.AddMessage(new byte[] { 3, 4, 5 });
            // Dropping the final byte cuts into the second message, so only the first, whole one
            // is returned and no partial piece.
            IList<byte[]> messages = Payload.GetMessages(PayloadDataType.PackedBinary, payload.Data, 0, payload.Size - 1);
            Assert.Equal(new[] { new byte[] { 1, 2 } }, messages);
            // For the String type the data is not split: the whole buffer comes back as one
            // message.
            Assert.Equal(new[] { payload.Data }, Payload.GetMessages(PayloadDataType.String, payload.Data));
        }

        [Fact]
        public void ACorrectionWithoutQuoteAndTheSpotMonthFlagsOfMetadataSurviveARoundTrip()
        {
            // Only the time, sequence number and operation are set, so CorrectionData stays null
            // and must read back null.
            var correction = new QPCorrection(new DateTime(2026, 12, 10, 15, 30, 5, DateTimeKind.Utc))
            {
                ExchangeSequenceNumber = 7, CorrectionOperationType = CorrectionOperationType.InsertAtEnd
            };
            // The constructor taking a version and a reader is the read path that mirrors
            // Serialize.
            var correctionBack = new QPCorrection(0, new BitReader(correction.Serialize(0).Bytes));
            Assert.Null(correctionBack.CorrectionData);
            Assert.Equal(new object[] { correction.UtcDateTime, (ushort)7, CorrectionOperationType.InsertAtEnd },
                new object[] { correctionBack.UtcDateTime, correctionBack.ExchangeSequenceNumber, correctionBack.CorrectionOperationType });

            var tickSize = new TickSizeByDTE(12, 0.25, 0.25, 12.5, 0, 5, true);
            Assert.Equal(tickSize, new TickSizeByDTE(0, new BitReader(tickSize.Serialize(0).Bytes)));

            DateTime expiration = new DateTime(2026, 12, 18);
            // Besides full equality, IsSpotMonth is checked on its own after the round trip.
            var future = new FutureInstrumentMetadata(1001, "F.US.EPZ26", "EPZ26", "E-mini Z26", HighLowRule.TradesOnly, InstrumentType.Future, "EPZ26",
                true, "EP", 12, 1001, 1001, DisplayScale.TenMinusTwo, "F.US.EPZ26", string.Empty, CSpecType.Futures, string.Empty, int.MinValue,
                expiration, expiration, 2026, 12, true, 0.25, 0.25, PeriodType.Month, null, null, null, null, 0, null, false,
                InstrumentTickerPlantType.Future, null, null, new byte[0], false, true, DateTime.MinValue, expiration, 0, string.Empty,
                expiration, expiration, string.Empty, string.Empty, null, null);
            var futureBack = new FutureInstrumentMetadata(0, new BitReader(future.Serialize(0).Bytes));
            Assert.True(futureBack.IsSpotMonth);
            Assert.Equal(future, futureBack);
        }

        /// <summary>
        /// Builds a compressed array the way the reader expects it: a var-byte uncompressed size, a
        /// 32-bit compressed length, then the raw zlib bytes. Tests can then declare a wrong size
        /// or pass altered data.
        /// </summary>
        private static byte[] readCompressed(int uncompressedSize, byte[] zlibData)
        {
            var writer = new BitWriter();
            writer.WriteVarByteULong((ulong)uncompressedSize);
            writer.WriteUInt((uint)zlibData.Length, 32);
            writer.WriteByteArray(zlibData);
            return ((IBitReader)new BitReader(writer.Bytes)).ReadCompressedByteArray();
        }
    }
}
