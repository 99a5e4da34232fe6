/*
 * Queries the strategy legs for the name passed as fullGatewayName and delivers them, or the
 * server's error text, through callbacks posted to Synchronizer.Context. processResponse runs when
 * Match accepts a reply on DispatchResponse. It exits early if Cancel was already called and
 * checks again inside each posted delegate, because Cancel can happen between the post and its
 * execution. StrategyLegInfo wraps each row so that legs with a repeated contract can be dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway
{
    public sealed class NativeStrategiesQuery : IGatewayCommand
    {
        private readonly Action<IEnumerable<IStrategyLegInfo>> _completed;
        private readonly Action<string> _errorOccurred;
        private readonly GatewayQuery _request;
        private ThreadSafeBoolean _cancelled;

        public string QueryId
        {
            get { return _request.QueryId; }
        }

        public NativeStrategiesQuery(string fullGatewayName, Action<IEnumerable<IStrategyLegInfo>> completed,
                                     Action<string> errorOccurred)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(fullGatewayName, "fullGatewayName");
            QUAREVIAUtils.VerifyArgumentNotNull(completed, "completed");
            QUAREVIAUtils.VerifyArgumentNotNull(errorOccurred, "errorOccurred");
            _completed = completed;
            _errorOccurred = errorOccurred;
            _request = new GatewayQuery(GatewayStrategies.GetQuery(fullGatewayName));
        }

        public IGatewayRequest GetRequestMessage()
        {
            return _request;
        }

        public bool DispatchResponse(IGatewayResponse response)
        {
            return response.Match(_request, processResponse);
        }

        public void Cancel()
        {
            _cancelled.SetValue(true);
        }

        private void processResponse(GatewayQueryResponse response)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(response, "response");

            if (_cancelled.GetValue())
            {
                return;
            }

            if (response.Items.IsEmpty() || response.Items[0] == null)
            {
                Synchronizer.Context.Post(delegate
                {
                    if (!_cancelled.GetValue())
                        _errorOccurred(response.Message.Text);
                }, null);
                return;
            }

            // Distinct uses StrategyLegInfo's IEquatable Equals and GetHashCode, so rows with the
            // same leg contract collapse to the first one. For example, legs 1 and 2 on one
            // contract keep only leg 1 and its quantity. The chain is lazy, so the rows are
            // converted only when the callback enumerates the result.
            IEnumerable<IStrategyLegInfo> dataToSend =
                GatewayStrategies.GetData((GatewayDataList) response.Items[0])
                                 .Select(row => new StrategyLegInfo(row))
                                 .Distinct()
                                 .Cast<IStrategyLegInfo>();

            Synchronizer.Context.Post(delegate { if (!_cancelled.GetValue()) _completed(dataToSend); }, null);
        }
    }

    sealed class StrategyLegInfo : IEquatable<StrategyLegInfo>, IStrategyLegInfo
    {
        public int Index { get; private set; }
        public int Quantity { get; private set; }
        public string FullGatewayName { get; private set; }
        public string DisplayName { get; set; }

        public StrategyLegInfo(GatewayStrategies.ResponseRow source)
        {
            Index = source.LegNumber;
            Quantity = source.Quantity;
            FullGatewayName = source.LegContract;
        }

        /// <summary>
        /// Equality looks only at FullGatewayName, compared ordinally, and ignores Index, Quantity
        /// and DisplayName. Object.Equals is not overridden, so only the typed overload and
        /// comparers that use IEquatable see this equality.
        /// </summary>
        public bool Equals(StrategyLegInfo other)
        {
            return other != null &&
                   string.Equals(FullGatewayName, other.FullGatewayName, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return FullGatewayName.GetHashCode();
        }
    }
}
