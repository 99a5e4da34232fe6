/*
 * Turns a gateway query response into one of three results: an error with message and numeric
 * code, a data list taken from the first item, or an array of order statuses built from the
 * order-status items. The public constructor parses the protocol object through loadQueryResponse
 * and then reads the last-chunk flag. The two internal constructors wrap an already built list as
 * one final chunk for a session. Callers test IsError, IsDList, IsOSList or IsEmpty before reading
 * the matching property.
 */
using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol
{
  public sealed class S2CQueryResponse : GatewayResponseMessage
  {
    /// <summary>
    /// Adds the nested factory to the shared map keyed by protocol type, so GatewayQueryResponse
    /// objects become this message.
    /// </summary>
    internal static void RegisterFactory(IDictionary<Type, IGatewayResponseMessageFactory> factories)
    {
      new MessageFactory().Register(factories);
    }

    private class MessageFactory : GatewayResponseMessageFactoryBase<GatewayQueryResponse>
    {
      protected override GatewayResponseMessage GetMessage(GatewayQueryResponse data)
      {
        return new S2CQueryResponse(data);
      }
    }

    // The element may contain one of the following: OSList or DList
    private readonly GatewayQueryResponse _queryResponse;

    public Guid MessageId;

    public GatewayDataList DList { get { return _dlist; } }
    private GatewayDataList _dlist;

    public string DListType
    {
      get
      {
        if (!IsDList())
          return null;
        return _dlist.ListType;
      }
    }

    public GatewayOrderStatus[] OSList { get { return _oslist; } }
    private GatewayOrderStatus[] _oslist;

    public string FailureMessage { get { return _failureMessage; } }
    private string _failureMessage;

    public int ErrorCode { get { return _errorCode; } }
    private int _errorCode;

    /// <summary>
    /// True only for a fixed set of error codes; NO_ERROR and any other code give false.
    /// </summary>
    public bool IsQueryManagerBroken
    {
      get
      {
        return _errorCode == 666 ||
                  _errorCode == 1 ||
                  _errorCode == 2 ||
                  _errorCode == 3 ||
                  _errorCode == 5 ||
                  _errorCode == 6 ||
                  _errorCode == 7;
      }
    }

    private bool _isLastChunk;

    public bool DataIsEmpty;

    /// <summary>
    /// int.MinValue marks "no error", so any code parsed from the server, zero included, differs
    /// from the unset state.
    /// </summary>
    public const int NO_ERROR = int.MinValue;

    /// <summary>
    /// A query response may contain either DList or OSList.
    /// </summary>
    /// <param name="data">The protocol object.</param>
    public S2CQueryResponse(GatewayQueryResponse data)
    {
      // init fields
      _queryResponse = data;

      _dlist = null;
      _oslist = null;
      _failureMessage = string.Empty;
      _errorCode = NO_ERROR;
      DataIsEmpty = false;

      loadQueryResponse();
      _isLastChunk = _queryResponse.IsLastChunk == GatewayBoolean.True;
    }

    /// <summary>
    /// Wraps a data list that is already built; IsLastChunk is true until ClearLastChunk is called.
    /// </summary>
    internal S2CQueryResponse(int sessionId, GatewayDataList dlist)
    {
      _oslist = null;
      _failureMessage = string.Empty;
      _errorCode = NO_ERROR;
      DataIsEmpty = false;

      _dlist = dlist;
      SessionId = sessionId;

      _isLastChunk = true;
    }

    internal S2CQueryResponse(int sessionId, GatewayOrderStatus[] oslist)
    {
      _dlist = null;
      _failureMessage = string.Empty;
      _errorCode = NO_ERROR;

      _oslist = oslist;
      SessionId = sessionId;

      _isLastChunk = true;
    }

    /// <summary>
    /// The server is able to process multi items in query response message passed as "items" collection.
    /// The Msg.items elements can only be <see cref="GatewayOrderStatusMessage"/> or <see cref="GatewayDataList"/>.
    /// So can optimize parsing in return one list per S2CQR
    /// </summary>
    private void loadQueryResponse()
    {
      // The query id is read first, so an error response still carries the id of its request.
      MessageId = new Guid(_queryResponse.QueryId);

      // A non-empty message means the server failed the query; the code is parsed with invariant
      // culture and no items are read.
      if (! System.String.IsNullOrEmpty(_queryResponse.Message))
      {
        _failureMessage = _queryResponse.Message;

        _errorCode = int.Parse(_queryResponse.ErrorCode, System.Globalization.CultureInfo.InvariantCulture);
        QUAREVIA.Trader.Core.Logger.ILogger logger = QUAREVIA.Trader.Core.ComponentFramework.ComponentHome<QUAREVIA.Trader.Core.Logger.ILogger>.GetComponent();
        if (logger.IsDebugEnabled)
          logger.Debug(_failureMessage);
        return;
      }

      // Only the first item is checked: a null list or null first item sets DataIsEmpty and leaves
      // both lists null.
      if ((_queryResponse.Items == null) || (_queryResponse.Items[0] == null))
      {
        DataIsEmpty = true;
        return;
      }

      if (_queryResponse.Items[0] is GatewayDataList)
      {
        _dlist = ((GatewayDataList) _queryResponse.Items[0]);
        return;
      }

      // Entries that are not order-status messages, and synthetic orders, are skipped; three items
      // with one synthetic give an OSList of two.
      if (_queryResponse.Items[0] is GatewayOrderStatusMessage)
      {
        var validOrderSatuses = new List<GatewayOrderStatus>(_queryResponse.Items.Length);
        for (int i = 0; i < _queryResponse.Items.Length; i++)
        {
          var statusMessage = _queryResponse.Items[i] as GatewayOrderStatusMessage;
          if (statusMessage == null || statusMessage.PlaceOrder.IsSyntheticOrder)
          {
            continue;
          }
          validOrderSatuses.Add(new GatewayOrderStatus(statusMessage));
        }
        
        _oslist = validOrderSatuses.ToArray();
      }
    }

    public bool IsDList() { return _dlist != null; }

    public bool IsOSList() { return _oslist != null; }

    /// <summary>
    /// A response with DataIsEmpty set also counts as empty, since both lists stay null and the
    /// failure message is empty.
    /// </summary>
    public bool IsEmpty() { return _oslist == null && _dlist == null && _failureMessage == string.Empty; }

    // This query response is an error - the query couldn't be processed on the server side.
    public bool IsError() { return string.Empty != _failureMessage; }

    public bool IsLastChunk() { return _isLastChunk; }

    internal void ClearLastChunk() { _isLastChunk = false; }
  }
}
