/*
 * Binds ComponentHome to IDataServerSession; the private constructor blocks instantiation from
 * outside.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    public sealed class DataServerSessionHome : ComponentHome<IDataServerSession>
    {
        private DataServerSessionHome() { }
    }
}
