using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.DataServer.Price;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol;
using QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Data.Communication;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
    /// <summary>
    /// Interface containing business deal methods for managing <see cref="IInstrument"/> objects.
    /// </summary>
    [ComponentName("InstrumentManager")]
    public interface IInstrumentManager
    {
        /// <summary>
        /// Gets or creates an <see cref="IInstrument"/> object for a specific instrument in a given market.
        /// </summary>
        /// <param name="instrumentId">Reference number value uniquely representing this instrument and the market combination.</param>
        /// <returns>A <see cref="IInstrument"/> object based on a <see cref="IInstrument"/> that was defined with a given symbol and was generated or updated earlier.If no existing instrument was found that met the required criteria, <code>null</code>.</returns>
        IInstrument GetOrCreateInstrument(int instrumentId);

        /// <summary>
        /// Gets an <see cref="IInstrument"/> object for a specific instrument in a given market.
        /// </summary>
        /// <param name="instrumentId">Reference number value uniquely representing this instrument and the market combination.</param>
        /// <returns>A <see cref="IInstrument"/> object based on a <see cref="IInstrument"/> that was defined with a given symbol and was generated or updated earlier.If no existing instrument was found that met the required criteria, <code>null</code>.</returns>
        IInstrument GetInstrument(int instrumentId);

        /// <summary>
        /// Gets exsisting <see cref="IInstrument"/>
        /// </summary>
        /// <param name="contractNumber">Uint value</param>
        /// <returns>An <see cref="IInstrument"/> object based on a <see cref="IInstrument"/> that was described with a given contractNumber and was generated or updated erlier.<code>null</code> if was not found.</returns> 
        IInstrument GetInstrumentByContractNumber(uint contractNumber);
        
        /// <summary>
        /// Gets all instruments
        /// </summary>
        /// <returns>Collection of instruments</returns>
        IEnumerable<IInstrument> GetAllInstruments();

        /// <summary>
        /// Gets an instrument object for a instrument by resolved full name
        /// </summary>
        /// <param name="fullName">Resolved full name of an instrument</param>
        /// <returns>Instrument object. Null if not resolved</returns>
        IInstrument GetResolvedByFullNameInstrument(string fullName);
    }
}
