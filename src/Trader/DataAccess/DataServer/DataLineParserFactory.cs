/*
 * Builds one QPAdapter and a set of parsers that all share it, the first time either the
 * serialization factory or the data server parser is requested. The adapter is then returned as
 * the serialization factory and the DataServerParser as the data server parser. One lock guards
 * both creation and Stop, so callers arriving together on first use build the set only once. Stop
 * halts every parser in the order they were added, forgets them and clears both cached references,
 * so the next request rebuilds everything with a fresh adapter.
 */
using System.Collections.Generic;
using QUAREVIA.Framework.Core.ComponentsContract;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter;
using QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Parsers;
using Unity;

namespace QUAREVIA.Trader.DataAccess.DataServer
{
    internal sealed class DataLineParserFactory : IDataLineParserFactory, QUAREVIA.Trader.Core.ComponentFramework.IRunnableComponent
    {
        /// <summary>
        /// Every parser created in initFactory is kept here so Stop can stop them in the same order
        /// they were started.
        /// </summary>
        private readonly LinkedList<QUAREVIA.Framework.Core.ComponentsContract.IRunnableComponent> _parsers = new LinkedList<QUAREVIA.Framework.Core.ComponentsContract.IRunnableComponent>();
        /// <summary>
        /// Static, so one lock is shared by every instance of this class rather than one lock per
        /// instance.
        /// </summary>
        private static readonly object _syncRoot = new object();

        private QPAdapter.QPAdapter _qpAdapter;
        private IDataServerParser _dataServerParser;
        private readonly IInstrumentParser _parser;
        private readonly ILogger _logger;

        /// <summary>
        /// Only checks and stores the two dependencies; no adapter or parser exists until the first
        /// Get call.
        /// </summary>
        [InjectionConstructor]
        public DataLineParserFactory([Dependency("InstrumentParser")] IInstrumentParser instrumentParser, 
                                     [Dependency("Logger")] ILogger logger)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(instrumentParser, "instrumentParser");
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _parser = instrumentParser;
            _logger = logger;
        }

        ISerializationFactory IDataLineParserFactory.GetSerializationFactory()
        {
            initFactory();
            return _qpAdapter;
        }

        IDataServerParser IDataLineParserFactory.GetDataServerParser()
        {
            initFactory();
            return _dataServerParser;
        }

        /// <summary>
        /// _qpAdapter doubles as the built flag: it is assigned last, after every parser has been
        /// started, so no caller receives an adapter whose parsers are not yet running.
        /// </summary>
        private void initFactory()
        {
            lock (_syncRoot)
            {
                if (_qpAdapter == null)
                {
                    // create and keep qpAdapter
                    var qpAdapterConfig = new QPAdapterInstanceConfiguration("QPAdapter");
                    var qpAdapter = new QPAdapter.QPAdapter(qpAdapterConfig, _logger);

                    _parsers.AddLast(new QUAREVIA2005CorrectionParser(_parser, qpAdapter, _logger));
                    _parsers.AddLast(new QUAREVIA2005MTUpdateParser(_parser, qpAdapter, _logger));
                    _parsers.AddLast(new QUAREVIA2005QuoteParser(_parser, qpAdapter, _logger));
                    _parsers.AddLast(new QUAREVIA2005DomQuoteParser(_parser, qpAdapter, _logger));
                    _parsers.AddLast(new QUAREVIA2013DomQuoteParser(_parser, qpAdapter));
                    _parsers.AddLast(new QUAREVIA2013MTUpdateParser(_parser, qpAdapter));

                    _dataServerParser = new DataServerParser(qpAdapter);
                    // The cast holds because DataServerParser also implements the framework
                    // IRunnableComponent; listing it here gets it started and stopped along with
                    // the other parsers.
                    _parsers.AddLast((QUAREVIA.Framework.Core.ComponentsContract.IRunnableComponent)_dataServerParser);

                    foreach (var parser in _parsers)
                    {
                        // Starting the DataServerParser registers its injected-packet callback
                        // with the adapter.
                        parser.Start();
                    }

                    _qpAdapter = qpAdapter;
                }
            }
        }

        /// <summary>
        /// Intentionally empty; the parsers start lazily on the first Get call instead.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Runs under the same lock as initFactory, so a Stop cannot interleave with a build that
        /// is in progress.
        /// </summary>
        public void Stop()
        {
            lock (_syncRoot)
            {
                foreach (var parser in _parsers)
                {
                    parser.Stop();
                }
                _parsers.Clear();
                // With _qpAdapter null again, the next Get call goes through initFactory and
                // rebuilds the whole set.
                _qpAdapter = null;
                _dataServerParser = null;
            }
        }
    }

    /// <summary>
    /// Binds ComponentHome to IDataLineParserFactory; the private constructor keeps it from being
    /// instantiated outside the class.
    /// </summary>
    internal sealed class DataLineParserFactoryHome : ComponentHome<IDataLineParserFactory>
    {
        private DataLineParserFactoryHome() { }
    }
}
