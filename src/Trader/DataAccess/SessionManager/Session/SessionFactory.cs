using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;
using Unity;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
    /// <summary>
    /// Factory for creating all session protocol instances.
    /// </summary>
    internal static class SessionFactory
    {
        /// <summary>
        /// Resolve all configured sessions.
        /// </summary>
        /// <returns>List of resolved sessions.</returns>
        public static IEnumerable<ILogicalSession> GetSessionsList()
        {
            // Every call resolves the sessions again. Whether the instances are new or shared
            // depends on how each one is registered.
            return ComponentManager.Container.ResolveAll<ILogicalSession>();
        }
    }
}
