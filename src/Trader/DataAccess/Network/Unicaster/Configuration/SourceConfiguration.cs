/*
 * Immutable value that holds the identity and security settings of one unicast source subsystem.
 * The constructors derive the group name, display name and group options from their inputs, and
 * the properties only expose the stored fields.
 */
using System;
using QUAREVIA.DotNets;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration
{
    public struct SourceConfiguration
    {
        private static readonly byte[] _emptySecurityToken = new byte[0]; 

        private readonly string _groupName;
        private readonly string _subsystemName;
        private readonly int _subsystemId;
        private readonly uint _securityId;
        private readonly byte[] _securityToken;
        private readonly NetsGroupOptions _groupOptions;
        private readonly Guid _uniqueSubsystemId;

        /// <summary>
        /// Chains with no group name, so the name comes from the token, then replaces the core-run
        /// shared options with local ones.
        /// </summary>
        public SourceConfiguration(int subsystemId, uint securityId, byte[] securityToken) : this(subsystemId, securityId, securityToken, string.Empty)
        {
            _groupOptions = NetsGroupOptions.InitLocal;
        }
        
        public SourceConfiguration(int subsystemId, uint securityId, byte[] securityToken, string groupName)
        {
            // A missing group name falls back to the token read as a Guid, which needs exactly 16
            // bytes or the Guid constructor throws.
            _groupName = string.IsNullOrEmpty(groupName) ? (securityToken == null ? Guid.Empty : new Guid(securityToken)).ToString("D") : groupName;
            _subsystemId = subsystemId;
            _securityId = securityId;
            _securityToken = securityToken ?? _emptySecurityToken;
            // Example: group "Alpha" and id 3 give "Alpha - Subsystem #03".
            _subsystemName = _groupName + " - Subsystem #" + subsystemId.ToString("d2");
            _groupOptions = NetsGroupOptions.InitCoreRun | NetsGroupOptions.InitShared;
            // Fresh per construction, so equal inputs still get different ids.
            _uniqueSubsystemId = Guid.NewGuid();
        }

        internal Guid UniqueSubsystemId
        {
            get { return _uniqueSubsystemId; }
        }

        internal NetsGroupOptions GroupOptions
        {
            get { return _groupOptions; }
        }

        public string GroupName
        {
            get { return _groupName; }
        }

        public string SubsystemName
        {
            get { return _subsystemName; }
        }
        
        public int SubsystemId
        {
            get { return _subsystemId; }
        }

        public uint SecurityId
        {
            get { return _securityId; }
        }

        public byte[] SecurityToken
        {
            get { return _securityToken; }
        }
    }
}
