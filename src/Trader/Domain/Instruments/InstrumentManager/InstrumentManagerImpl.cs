/*
 * Keeps one instrument object per instrument, creating it from metadata on first request and
 * returning the same object afterwards. Instruments are stored in an InstrumentsCollection that
 * indexes them by ID and by gateway full name, and every read or write of it happens under its
 * SyncRoot lock. Start attaches handlers to the data server session, the IMS session and metadata
 * access. Those handlers route quote messages to instruments, make all instruments resubscribe or
 * re-resolve, and pass on metadata changes. Stop detaches the same handlers, so the two are called
 * as a pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
  using System.Linq;
  using QUAREVIA.Trader.Core.ComponentFramework;
  using QUAREVIA.Trader.Core.Logger;
  using QUAREVIA.Trader.Core.Utility;
  using QUAREVIA.Trader.DataAccess.DataServer;
  using QUAREVIA.Trader.DataAccess.IMS;
  using QUAREVIA.Trader.Domain.Instruments.Data;
  using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
  using QUAREVIA.Trader.Domain.Instruments.Subscription;
  using Unity;

  /// <summary>
  /// Default implementation of <see cref="IInstrumentManager"/>
  /// </summary>
  internal sealed class InstrumentManagerImpl : IInstrumentManager, IRunnableComponent
  {
    /// <summary>
    /// Every dependency is required, and a null one fails before any field is set. The collection
    /// starts empty and fills only through GetOrCreateInstrument or findInstrument.
    /// </summary>
    [InjectionConstructor]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "No needed by a design")]
    public InstrumentManagerImpl([Dependency("Logger")] ILogger logger, [Dependency("MetadataAccess")] IMetadataAccess metadataAccess,
                                 [Dependency("SubscriptionManager")] ISubscriptionManager subscriptionManager,
                                 [Dependency("DataServerSession")] IDataServerSession dataServerSession,
                                 [Dependency("ImsSession")] IImsSession imsSession,
                                 [Dependency("InstrumentParser")] IInstrumentParser instrumentParser)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
      QUAREVIAUtils.VerifyArgumentNotNull(metadataAccess, "metadataAccess");
      QUAREVIAUtils.VerifyArgumentNotNull(subscriptionManager, "subscriptionManager");
      QUAREVIAUtils.VerifyArgumentNotNull(dataServerSession, "dataServerSession");
      QUAREVIAUtils.VerifyArgumentNotNull(imsSession, "imsSession");
      QUAREVIAUtils.VerifyArgumentNotNull(instrumentParser, "instrumentParser");

      _logger = logger;
      _metadataAccess = metadataAccess;
      _subscriptionManager = subscriptionManager;
      _dataServerSession = dataServerSession;
      _imsSession = imsSession;
      _instrumentParser = instrumentParser;

      _instrumentsCollection = new InstrumentsCollection();
    }

    /// <summary>
    /// A response with an exception or no data is dropped whole. Each message is matched to a
    /// wrapper by its runtime type. Messages of other types, or for instruments not yet in the
    /// collection, are skipped, because findInstrument never creates instruments.
    /// </summary>
    private void processDataServerSessionSecBufMessage(object sender,
                                                       QUAREVIA.Trader.DataAccess.SessionManager.Session.ClientResponseEventArgs<LinkedList<object>> e)
    {
      if (e.Exception != null || (e.Data == null))
      {
        return;
      }
      foreach (object message in e.Data)
      {
        var wrapper = SecBufMessageWrapper.GetWrapperFor(message);
        if (wrapper != null)
        {
          var instrument = this.findInstrument(wrapper.InstrumentId);
          if (instrument != null)
          {
            // Each message kind has one shared wrapper, so this one must be applied before the
            // next GetWrapperFor call overwrites it.
            wrapper.ApplyToInstrument(instrument.QuoteReceiver);
          }
        }
      }
    }
    
    private void processImsRelogon()
    {
      // The metadata cache is emptied first, so the resolution and re-resolve steps that follow
      // fetch fresh metadata instead of cached entries.
      _metadataAccess.ClearMetadataCache();
      _subscriptionManager.ReprocessResolutionRequests();
      IInstrumentInternal[] instruments;
      lock (_instrumentsCollection.SyncRoot)
      {
        // Takes a snapshot under the lock and re-resolves outside it, so instrument work never
        // runs while the collection is locked. Values comes from the full-name index, so
        // instruments stored without a full name are not re-resolved.
        instruments = _instrumentsCollection.Values.Cast<IInstrumentInternal>().ToArray();
      }
      foreach (IInstrumentInternal instrument in instruments)
      {
        ((Instrument) instrument).ReresolveInstrumentByFullGatewayName();
      }
    }

    /// <summary>
    /// Creates instance of <see cref="IInstrument"/> by instrument id
    /// </summary>
    /// <param name="instrumentId">Instrument ID of instrument</param>
    /// <returns></returns>
    private Instrument createInstrumentBase(int instrumentId)
    {
      // A missing ID is logged and thrown, so GetOrCreateInstrument adds nothing to the collection
      // in that case.
      InstrumentMetadata metadata = _metadataAccess.GetInstrumentMetadataByInstrumentId(instrumentId);

      if (metadata == null)
      {
        NoMetadataForInstrumentIDException metadataException = NoMetadataForInstrumentIDException.NoMetadataForInstrument(instrumentId.ToString());
        _logger.Error(metadataException.Message);
        throw metadataException;
      }

      InstrumentType instrumentType = metadata.InstrumentType;
      Instrument createdInstrument;
      // Call and Put share OptionInstrument, and ForeignExchange and Forward share
      // TradableInstrument. Any other type still yields an UnknownInstrument, with a warning
      // rather than an exception.
      switch (instrumentType)
      {
        case InstrumentType.FixedIncome:
          createdInstrument = new FixedIncomeInstrument(metadata);
          break;
        case InstrumentType.Cash:
          createdInstrument = new CashSpotInstrument(metadata);
          break;
        case InstrumentType.Future:
          createdInstrument = new FutureInstrument(metadata);
          break;
        case InstrumentType.Call:
        case InstrumentType.Put:
          createdInstrument = new OptionInstrument(metadata);
          break;
        case InstrumentType.ForeignExchange:
        case InstrumentType.Forward:
          createdInstrument = new TradableInstrument(metadata);
          break;
        default:
          createdInstrument = new UnknownInstrument(metadata);
          if (_logger.IsWarnEnabled)
          {
            _logger.Warn(string.Format("Unknown instrument {0} of type {1}", metadata.FullNameInGatewayFormat, metadata.InstrumentType));
          }
          break;
      }
      return createdInstrument;
    }

    /// <summary>
    /// Obtains collection of <see cref="IInstrument"/> created by <see cref="QUAREVIA.Trader.Domain.Instruments.InstrumentManager.IInstrumentManager"/>.
    /// </summary>
    public IEnumerable<IInstrument> GetAllInstruments()
    {
      lock (_instrumentsCollection.SyncRoot)
      {
        // Returns a copied array, so callers can enumerate it after the lock is released. It reads
        // the ID index, so instruments whose metadata ID is 0 are left out.
        return _instrumentsCollection.GetAllInstruments().Select(instrument => (IInstrument)instrument).ToArray();
      }
    }

    /// <summary>
    /// Gets instrument by its full name
    /// </summary>
    /// <param name="fullName">Instrument's full name</param>
    /// <returns><see cref="IInstrument"/> instance corresponding to desired full name</returns>
    public IInstrument GetResolvedByFullNameInstrument(string fullName)
    {
      lock (_instrumentsCollection.SyncRoot)
      {
        // Scans the ID index comparing full names exactly, and returns null when none matches.
        return _instrumentsCollection.GetAllInstruments()
          .FirstOrDefault(instrument => (instrument != null) && (instrument.FullNameInGatewayFormat == fullName)); 
      }
    }

    /// <summary>
    /// Procures the instrument instance with specified instrument Id from cache or creates it if it is not exist in cache.
    /// </summary>
    /// <param name="instrumentId">Instrument ID of instrument</param>
    /// <returns></returns>
    public IInstrument GetOrCreateInstrument(int instrumentId)
    {
      // Lookup and creation share one lock, so two threads asking for the same new ID cannot both
      // create it. findInstrument takes the same lock again, which Monitor allows on the same
      // thread.
      lock (_instrumentsCollection.SyncRoot)
      {
        IInstrumentInternal instrument = findInstrument(instrumentId);
        if (instrument == null)
        {
          if (_logger.IsDebugEnabled)
          {
            _logger.Debug("Creating an instrument for Instrument ID " + instrumentId);
          }
          instrument = createInstrumentBase(instrumentId);
          _instrumentsCollection.AddInstrument(instrument);
          // The instrument is registered with the parser only on creation, and that registration
          // is what lets GetInstrumentByContractNumber find it later.
          _instrumentParser.AddInstrumentData(new InstrumentParseData(instrument));
        }

        return instrument;
      }
    }

    /// <summary>
    /// Gets instrument from internal storage by instrument ID.
    /// </summary>
    /// <param name="instrumentId">Instrument ID of instrument</param>
    public IInstrument GetInstrument(int instrumentId)
    {
      return findInstrument(instrumentId);
    }

    public IInstrument GetInstrumentByContractNumber(uint contractNumber)
    {
      // First the parser maps the contract number to parse data holding an instrument ID, then the
      // ID index gives the instrument. A null from either step yields null, and unlike
      // findInstrument there is no full-name fallback.
      var parseData = _instrumentParser.GetInstrumentByContractNumber(contractNumber);
      if (parseData != null)
      {
        lock (_instrumentsCollection.SyncRoot)
        {
          return _instrumentsCollection.GetInstrumentByInstrumentID(parseData.InstrumentId);
        }
      }
      return null;
    }

    /// <summary>
    /// Looks up by ID first. On a miss it reads the metadata for that ID and tries the full-name
    /// index. A hit there is added again, which keys it under the instrument's own metadata ID.
    /// Returns null if neither index has it, and never creates an instrument.
    /// </summary>
    private IInstrumentInternal findInstrument(int instrumentId)
    {
      lock (_instrumentsCollection.SyncRoot)
      {
        var instr = _instrumentsCollection.GetInstrumentByInstrumentID(instrumentId);
        if (instr == null)
        {
          var data = _metadataAccess.GetInstrumentMetadataByInstrumentId(instrumentId);
          if (data != null)
          {
            instr = _instrumentsCollection.GetInstrumentByFullName(data.FullNameInGatewayFormat);
            if (instr != null)
            {
              _instrumentsCollection.AddInstrument(instr);
            }
          }
        }
        return instr;
      }
    }
    
    /// <summary>
    /// Same snapshot-then-act pattern as processImsRelogon: each instrument resubscribes outside
    /// the lock.
    /// </summary>
    private void processNeedResubscribe(object sender, EventArgs e)
    {
      IInstrumentInternal[] instruments;
      lock (_instrumentsCollection.SyncRoot)
      {
        instruments = _instrumentsCollection.Values.Cast<IInstrumentInternal>().ToArray();
      }
      foreach (IInstrumentInternal instrument in instruments)
      {
        ((Instrument)instrument).Resubscribe();
      }
    }

    /// <summary>
    /// Only instruments already in the collection react to a change; metadata for an unknown ID
    /// creates nothing. The instrument is notified outside the lock.
    /// </summary>
    private void processMetadataChanged(InstrumentMetadata instrumentMetadata)
    {
      QUAREVIAUtils.VerifyArgumentNotNull(instrumentMetadata, "instrumentMetadata");
      IInstrumentInternal instrument;
      lock (_instrumentsCollection.SyncRoot)
      {
        instrument = _instrumentsCollection.GetInstrumentByInstrumentID(instrumentMetadata.InstrumentID);
      }
      if (instrument != null)
      {
        instrument.ProcessMetadataChanged(instrumentMetadata);
      }
    }

    public void Start()
    {
      // Each call adds another subscription, so a second Start without a Stop would deliver every
      // event twice.
      _dataServerSession.SecBufMessage += new EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.ClientResponseEventArgs<LinkedList<object>>>(processDataServerSessionSecBufMessage);
      _dataServerSession.NeedResubscribe += processNeedResubscribe;

      _imsSession.Relogon += processImsRelogon;

      _metadataAccess.MetadataChanged += this.processMetadataChanged;
    }

    public void Stop()
    {
      _metadataAccess.MetadataChanged -= this.processMetadataChanged;

      // A new delegate still removes the earlier one, because delegates compare equal by target
      // and method.
      _dataServerSession.SecBufMessage -= new EventHandler<QUAREVIA.Trader.DataAccess.SessionManager.Session.ClientResponseEventArgs<LinkedList<object>>>(processDataServerSessionSecBufMessage);
      _dataServerSession.NeedResubscribe -= processNeedResubscribe;

      _imsSession.Relogon -= processImsRelogon;
    }

    /// <summary>
    /// Both indexes are read and written only under its SyncRoot in every method here.
    /// </summary>
    private readonly InstrumentsCollection _instrumentsCollection;

    private readonly ILogger _logger;
    private readonly IMetadataAccess _metadataAccess;
    private readonly ISubscriptionManager _subscriptionManager;
    private readonly IDataServerSession _dataServerSession;
    private readonly IImsSession _imsSession;
    private readonly IInstrumentParser _instrumentParser;
  }
}
