using System;
using System.Collections.Generic;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    using SessionManager.Session;
	using Core.Events;
	using Core.ComponentFramework;
	using DataServer.Protocol;

	/// <summary>
	/// Provides an ability  to send Data Server requests to Data Line server and to parse corresponding 
	/// protocol message answers.
	/// </summary>
	/// <remarks>
	/// Parsed protocol data object then is sent outside, trough <see cref="DataServerMessage"/> event.
	/// 
	/// Sending and receiving are asynchronous.
	/// 
	/// Request and answers are matched by unique Tokens.
	/// </remarks>
	[ComponentName("DataServerSession")]
	public interface IDataServerSession : ILogicalSession
	{
		event EventHandler<ClientResponseEventArgs<IDataServerData[]>> DataServerMessage;
		event EventHandler<ClientResponseEventArgs<LinkedList<object>>> SecBufMessage;
		event EventHandler<QUAREVIAEventArgs<DateTime>> FirstTimeStampReceived;
		event EventHandler NeedResubscribe;

		/// <summary>
		/// Each Send method that returns uint returns the request token. Responses carrying the
		/// same Token answer that request.
		/// </summary>
		uint SendRequestContractList(uint cNum);

		uint SendRealTimeDataFilteringRequest(uint cNum, bool flag);
		
		uint SendFilterListRequest(uint cNum, bool subscribe);

		// if the client was disconnected, we cannot send subscribe requests when we want to unsubscribe, we need to remove them from
		// the subscriptions list with no requests from the client
		void SendFilterListRequestForUnsubscribe(uint[] cNums);

		uint SendDomRequest(bool flag, int invariantId);
	}
}
