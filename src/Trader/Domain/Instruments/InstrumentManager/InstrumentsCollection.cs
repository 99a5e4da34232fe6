namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
  using System;
  using System.Collections.Generic;
  using QUAREVIA.Trader.Core.Utility;
  using QUAREVIA.Trader.Domain.Instruments.Data;

  /// <summary>
  /// Represent a collection of <see cref="IInstrumentInternal"/>.
  /// </summary>
  internal sealed class InstrumentsCollection
  {
    /// <summary>
    /// Gets the value used for synchronization access to the collection.
    /// </summary>
    internal object SyncRoot { [System.Diagnostics.DebuggerStepThrough] get { return _syncRoot; } }

    /// <summary>
    /// Gets the value collection of <see cref="IInstrumentInternal"/> which are currently in this collection.
    /// </summary>
    internal ICollection<IInstrumentInternal> Values { [System.Diagnostics.DebuggerStepThrough] get { return _instrumentsByFullNameInGatewayFormat.Values; } }

    /// <summary>
    /// Collection keys which are currently in this collection.
    /// </summary>
    internal IEnumerable<string> FullNamesInGatewayFormat { [System.Diagnostics.DebuggerStepThrough] get { return _instrumentsByFullNameInGatewayFormat.Keys; } }

    /// <summary>
    /// Adds instrument in collection
    /// </summary>
    /// <param name="instrument"></param>
    internal void AddInstrument(IInstrumentInternal instrument)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(instrument, "instrument");

      var metadata = instrument.GetMetadata();
      // An ID of 0 counts as no ID, so such instruments are left out of the by-ID index and of
      // GetAllInstruments.
      if (metadata.InstrumentID != 0)
      {
        // The indexer replaces an existing entry with the same ID instead of throwing on a
        // duplicate.
        _instrumentsByInstrumentID[metadata.InstrumentID] = instrument;
      }

      // Null or empty names are not indexed, so such instruments cannot be found by name.
      if (!string.IsNullOrEmpty(metadata.FullNameInGatewayFormat))
      {
        _instrumentsByFullNameInGatewayFormat[metadata.FullNameInGatewayFormat] = instrument;
      }
    }

    /// <summary>
    /// Gets all instruments.
    /// </summary>
    /// <returns></returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal ICollection<IInstrumentInternal> GetAllInstruments()
    {
      // This is a live view of the by-ID dictionary, not a copy.
      return _instrumentsByInstrumentID.Values;
    }

    /// <summary>
    /// Removes all instruments.
    /// </summary>
    /// <returns></returns>
    internal void Clear()
    {
      _instrumentsByInstrumentID.Clear();
    }

    /// <summary>
    /// Gets instrument by <see cref="System.Int32"/>.
    /// </summary>
    /// <param name="instrumentID"></param>
    /// <returns></returns>
    internal IInstrumentInternal GetInstrumentByInstrumentID(int instrumentID)
    {
      IInstrumentInternal instrument;
      // A missing ID yields null instead of an exception.
      if (!_instrumentsByInstrumentID.TryGetValue(instrumentID, out instrument))
      {
        return null;
      }

      return instrument;
    }

    internal IInstrumentInternal GetInstrumentByFullName(string fullName)
    {
      IInstrumentInternal instrument;
      // Dictionary lookup throws ArgumentNullException when fullName is null, and an unknown name
      // yields null.
      if (!_instrumentsByFullNameInGatewayFormat.TryGetValue(fullName, out instrument))
      {
        return null;
      }

      return instrument;
    }

    #region Constructor

    public InstrumentsCollection()
    {
    }

    #endregion

    #region Private Fields

    private readonly IDictionary<int, IInstrumentInternal> _instrumentsByInstrumentID = new Dictionary<int, IInstrumentInternal>();
    private readonly IDictionary<string, IInstrumentInternal> _instrumentsByFullNameInGatewayFormat = new Dictionary<string, IInstrumentInternal>();

    /// <summary>
    /// No member here takes this lock, so callers synchronize on SyncRoot themselves.
    /// </summary>
    private readonly object _syncRoot = new object();

    #endregion Private Fields
  }
}
