/*
 * Turns raw data server responses into IDataServerData arrays. A ClientResponseData header is
 * mapped from the front of the data, and its request type picks a factory from a table built once
 * in the constructor; that factory reads the rest. ParseData serves callers that hold a byte
 * array. Start registers parseInjectedPacket with the adapter, which sorts injected packets by
 * their first byte into ping requests, line data parsed through the same header-and-factory path,
 * and status relays that raise a rate-limited warning; Stop unregisters it. A null result means
 * empty input or no factory for the type, while an empty array means the payload ran short.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.MemoryMapping;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.Enums;
using QUAREVIA.Trader.DataAccess.DataServer.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Messages;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    internal sealed class DataServerParser : IDataServerParser, QUAREVIA.Framework.Core.ComponentsContract.IRunnableComponent
    {
        /// <summary>
        /// Prefix for the error that is logged when a factory runs past the end of the data.
        /// </summary>
        private const string PARSING_ERROR_MESSAGE = "Failed to parse direct/injected packet data. ";

        private readonly IQPAdapter _adapter;
        /// <summary>
        /// Holds one factory per registered request type; a type without an entry makes parsing
        /// return null.
        /// </summary>
        private readonly Dictionary<ClientDataRequestType, IDataServerDataFactory>
            _dataServerDataFactories;
        /// <summary>
        /// Counts every StatusDataRelay packet since construction and is not reset here, so each
        /// warning reports the running total.
        /// </summary>
        private int _noDataWarningReportedCounter;
        /// <summary>
        /// Starting at MinValue makes the first StatusDataRelay packet warn at once; after each
        /// warning the time moves one minute ahead.
        /// </summary>
        private DateTime _nextNoDataWarningReportingTime = DateTime.MinValue;

        public DataServerParser(IQPAdapter adapter)
        {
            if (adapter == null)
            {
                throw new ArgumentException("Adapter cannot be null!", "adapter");
            }
            _adapter = adapter;

            // The capacity is the number of ClientDataRequestType values, which is the most
            // entries the table can hold.
            int size = EnumHelper<ClientDataRequestType>.Size;
            _dataServerDataFactories =  new Dictionary<ClientDataRequestType, IDataServerDataFactory>(size);
            registerDataServerDataFactories();
        }

        public void Start()
        {
            _adapter.RegisterParseInjectedPacket(parseInjectedPacket);
        }

        public void Stop()
        {
            _adapter.UnregisterParseInjectedPacket();
        }

        /// <summary>
        /// Null or empty input returns null without creating a reader; otherwise the reader is
        /// disposed once parsing finishes.
        /// </summary>
        public IDataServerData[] ParseData(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            using (var reader = new MemoryBinaryReader(data))
            {
                return parseDataFromMemoryBinaryReader(reader);
            }
        }

        private IDataServerData[] parseDataFromMemoryBinaryReader(MemoryBinaryReader reader)
        {
            var clientResponseData = reader.MapStructure<ClientResponseData>();
            
            // The level is checked first so the message is only formatted when debug output is on.
            if (ComponentHome<ILogger>.GetComponent().IsDebugEnabled)
            {
                ComponentHome<ILogger>.GetComponent().Debug(String.Format("ST: Received injected packet [Token={0}, Type={1}]", clientResponseData.Token, clientResponseData.ClientDataRequestType));
            }

            IDataServerData[] result;
            IDataServerDataFactory factory;
            if (_dataServerDataFactories.TryGetValue(clientResponseData.ClientDataRequestType, out factory))
            {
                try
                {
                    result = factory.CreateDataServerData(clientResponseData.Token, reader);
                }
                catch (System.IO.EndOfStreamException ex)
                {
                    if (ComponentHome<ILogger>.GetComponent().IsErrorEnabled)
                    {
                        ComponentHome<ILogger>.GetComponent().Error(PARSING_ERROR_MESSAGE, ex);
                    }
                    result = new IDataServerData[0];
                }
            }
            else
            {
                // An unknown type gives null; the injected-packet path then adds nothing, and
                // ParseData hands the null to its caller.
                return null;
            }
            return result;
        }

        /// <summary>
        /// InitialPacketOffset marks where this message starts inside the packet, and len is the
        /// number of bytes left from there. For example, a 100-byte packet at offset 40 leaves len
        /// 60 and reads its operation byte from index 40. An empty remainder returns with nothing
        /// parsed.
        /// </summary>
        private void parseInjectedPacket(IParseMessageArgs parseMessageArgs)
        {
            IMessageReader messageReader = parseMessageArgs.MessageReader;
            int len = messageReader.InitialPacket.Length - messageReader.InitialPacketOffset;
            if (len <= 0)
            {
                return;
            }
            byte operation = messageReader.InitialPacket[messageReader.InitialPacketOffset];
            // Operation bytes other than the two cases add nothing to the parsed list.
            switch (operation)
            {
                case 4:
                    // Unlike the other case, the ping is built from the whole packet and ignores
                    // the offset.
                    parseMessageArgs.ParsedObjectList.Add(new ServerPingRequest(parseMessageArgs.MessageReader.InitialPacket));
                    break;
                case 236:
                    {
                        // The request type byte is read three bytes past the operation byte.
                        var pos = messageReader.InitialPacketOffset + 3;
                        var dataRequestType = messageReader.InitialPacket[pos];
                        // The length check guarantees that a complete ClientResponseData header
                        // can be mapped before parsing starts.
                        if (dataRequestType == (byte)ClientDataRequestType.LineData &&
                            len >= getClientResponseDataStructureSize())
                        {
                            IDataServerData[] parsedData;
                            using (var reader = new MemoryBinaryReader(messageReader.InitialPacket))
                            {
                                // The reader wraps the whole packet, so it is moved to the message
                                // start before the header is mapped.
                                reader.MoveForward(messageReader.InitialPacketOffset);
                                parsedData = parseDataFromMemoryBinaryReader(reader);
                            }
                            if (parsedData != null)
                            {
                                parseMessageArgs.ParsedObjectList.AddRange(parsedData);
                            }
                        }
                        else if (dataRequestType == (byte)ClientDataRequestType.StatusDataRelay)
                        {
                            // Example: packets at 0 s, 20 s and 70 s warn at 0 s with counter 1
                            // and at 70 s with counter 3; the packet at 20 s only increments the
                            // count.
                            _noDataWarningReportedCounter++;
                            if (_nextNoDataWarningReportingTime < DateTime.UtcNow)
                            {
                                ComponentHome<ILogger>.GetComponent().Warn("Application is not getting line data. Counter: " + _noDataWarningReportedCounter);
                                _nextNoDataWarningReportingTime = DateTime.UtcNow.AddMinutes(1);
                            }
                        }
                    }
                    break;
            }
       }

        /// <summary>
        /// Taking sizeof of the struct needs an unsafe context; the result is the header size in
        /// bytes, used as the minimum message length.
        /// </summary>
        private unsafe int getClientResponseDataStructureSize()
        {
            return sizeof(ClientResponseData);
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each type can be registered only once;
        /// MasterTableData and MasterTableUpdate share one factory.
        /// </summary>
        private void registerDataServerDataFactories()
        {
            // first goes ClientDataRequestType, second goes parser for response
            _dataServerDataFactories.Add(ClientDataRequestType.LineTimeUpdateResponse, BaseClientResponse<LineTimeUpdateResponse.LineTimeUpdateResponseFactory>.Factory);
            _dataServerDataFactories.Add(ClientDataRequestType.MasterTableData, BaseClientResponse<MasterTableDataResponse.MasterTableDataFactory>.Factory);
            _dataServerDataFactories.Add(ClientDataRequestType.MasterTableUpdate, BaseClientResponse<MasterTableDataResponse.MasterTableDataFactory>.Factory);
            _dataServerDataFactories.Add(ClientDataRequestType.MasterTableNotAvailableResponse, BaseClientResponse<MasterTableNotAvailableResponse.MasterTableNotAvailableFactory>.Factory);
            _dataServerDataFactories.Add(ClientDataRequestType.MasterTableComplete, BaseClientResponse<MasterTableDataCompleteResponse.MasterTableDataCompleteFactory>.Factory);
            _dataServerDataFactories.Add(ClientDataRequestType.DoMAttributesResponse, BaseClientResponse<DoMBookInfoResponse.DoMBookInfoFactory>.Factory);
            _dataServerDataFactories.Add(ClientDataRequestType.RealTimeFilteringResponse, BaseClientResponse<RealTimeDataFilteringResponse.RealTimeDataFilteringResponseFactory>.Factory);            
            _dataServerDataFactories.Add(ClientDataRequestType.ServerFiltersListResponse, BaseClientResponse<ServerFilterListRequest.ServerFilterListRequestFactory>.Factory);
        }
    }
}
