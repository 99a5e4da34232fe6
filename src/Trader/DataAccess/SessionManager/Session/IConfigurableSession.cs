/*
 * Declares a session that receives its server list and security token through Configure, raises
 * BalancingRequired and exposes which ServiceTypes it serves.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    internal interface IConfigurableSession
    {
        event EventHandler<BalancingRequiredEventArgs> BalancingRequired;

        void Configure(ICollection<string> servers, SecurityToken securityToken);

        ServiceTypes ServiceType { get; }
    }
}
