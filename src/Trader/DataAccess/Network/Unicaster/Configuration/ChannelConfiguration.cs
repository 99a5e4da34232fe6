/*
 * Pairs one source configuration with the list of target configurations for a channel. The
 * constructor stores both references as given and does not copy or check them. In a default
 * instance, Targets is null.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    public struct ChannelConfiguration
    {
        private readonly SourceConfiguration _source;
        private readonly IList<TargetConfiguration> _targets;

        public ChannelConfiguration(SourceConfiguration sourceInfo, IList<TargetConfiguration> targetInfos)
        {
            _source = sourceInfo;
            _targets = targetInfos;
        }

        public SourceConfiguration Source
        {
            [DebuggerStepThrough]
            get { return _source; }
        }

        public IList<TargetConfiguration> Targets
        {
            [DebuggerStepThrough]
            get { return _targets; }
        }
    }
}
