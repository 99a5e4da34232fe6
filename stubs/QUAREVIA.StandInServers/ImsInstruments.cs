// Stand-in data of the instrument metadata server (IMS): the exchanges, currencies, commodities, futures, option series
// and options of instruments.txt (shipped beside this assembly) as the library's metadata classes, with the trading
// sessions and holidays of its commodities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using QUAREVIA.Market.Domain.Data;
using QUAREVIA.Market.Domain.Metadata.Instrument;
using QUAREVIA.Market.Domain.Metadata.Instrument.Enums;
using QUAREVIA.Market.Domain.Metadata.Instrument.Interfaces;
using QUAREVIA.Market.Domain.Metadata.Protocol;
using QUAREVIA.Market.Domain.Metadata.Protocol.Enums;
using QUAREVIA.Market.Domain.Metadata.Sessions;
using QUAREVIA.Market.Domain.Metadata.SymbolSearch;

namespace QUAREVIA.StandInServers
{
    public sealed class ImsInstruments
    {
        private readonly Dictionary<int, IExchangeMetadata> _exchanges = new Dictionary<int, IExchangeMetadata>();
        private readonly Dictionary<int, ICurrencyMetadata> _currencies = new Dictionary<int, ICurrencyMetadata>();
        private readonly Dictionary<int, ICommodityMetadata> _commodities = new Dictionary<int, ICommodityMetadata>();
        private readonly Dictionary<int, IOptionSeriesMetadata> _optionSeries = new Dictionary<int, IOptionSeriesMetadata>();
        private readonly Dictionary<int, IInstrumentMetadata> _instruments = new Dictionary<int, IInstrumentMetadata>();
        private readonly Dictionary<int, string> _displayNames = new Dictionary<int, string>();
        private readonly Dictionary<int, CommoditySessionMetadata> _sessions = new Dictionary<int, CommoditySessionMetadata>();
        private readonly Dictionary<int, SessionGroup> _sessionGroups = new Dictionary<int, SessionGroup>();
        private readonly Dictionary<int, CommodityHolidayMetadata> _holidays = new Dictionary<int, CommodityHolidayMetadata>();
        private readonly List<FilterMetadata> _filters = new List<FilterMetadata>();
        private readonly Dictionary<int, InstrumentType> _filterTypes = new Dictionary<int, InstrumentType>();
        private readonly Dictionary<byte, DialectUserInterfaceResponse> _dialects = new Dictionary<byte, DialectUserInterfaceResponse>();
        private DateTime _categoriesModificationTime;
        private byte _minSearchStringLength;

        /// <summary>Without a path, reads instruments.txt beside this assembly.</summary>
        public static ImsInstruments Load(string path = null)
        {
            path = path ?? Path.Combine(Path.GetDirectoryName(typeof(ImsInstruments).Assembly.Location), "instruments.txt");
            var result = new ImsInstruments();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length > 0 && !f[0].StartsWith("#", StringComparison.Ordinal))
                {
                    result.add(f);
                }
            }
            return result;
        }

        /// <summary>
        /// The instrument of a symbol: its gateway name (F.US.EPZ26) for a legacy symbol, its short name (EPZ26) otherwise.
        /// </summary>
        public IInstrumentMetadata Find(string symbol, SymbolType symbolType)
        {
            return _instruments.Values.FirstOrDefault(i => symbolType == SymbolType.Legacy
                ? i.GatewayInstrumentName == symbol
                : string.Equals(_displayNames[i.InstrumentId], symbol, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The metadata that describes an instrument: it, its underlying, option series, commodities, exchanges and currencies.
        /// </summary>
        public MetadataContainer Describe(IInstrumentMetadata instrument)
        {
            var container = new MetadataContainer();
            addInstrument(container, instrument);
            return container;
        }

        /// <summary>
        /// Adds an instrument (a line of the file's format) as the server learns of it, or replaces the instrument of
        /// that id; returns it.
        /// </summary>
        public IInstrumentMetadata Add(string line)
        {
            string[] f = line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            _instruments.Remove(number(f[1]));
            _displayNames.Remove(number(f[1]));
            add(f);
            return _instruments[number(f[1])];
        }

        /// <summary>
        /// The instruments of the commodity named by the prefix, of the list types asked; the list key is the commodity id
        /// (int.MinValue for an unknown prefix).
        /// </summary>
        public InstrumentListResponse List(InstrumentListRequest request)
        {
            var commodity = _commodities.Values.FirstOrDefault(c => c.Name == request.Prefix);
            var container = new MetadataContainer();
            var ids = new List<int>();
            foreach (var instrument in _instruments.Values.Where(i => commodity != null && InListOf(i, commodity.CommodityId, request.InstrumentListType)))
            {
                addInstrument(container, instrument);
                ids.Add(instrument.InstrumentId);
            }
            return new InstrumentListResponse(container, 1, 1, ids, request.ClientInfo, commodity == null ? int.MinValue : commodity.CommodityId, request.ActionType);
        }

        /// <summary>Whether the instrument is in the list of a commodity and list types.</summary>
        public bool InListOf(IInstrumentMetadata instrument, int commodityId, InstrumentListType listType)
        {
            return instrument.CommodityId == commodityId && (InstrumentListTypeConvertor.Convert(instrument.InstrumentTickerPlantType) & listType) != 0;
        }

        /// <summary>The instrument of an id (null: none).</summary>
        public IInstrumentMetadata Get(int instrumentId)
        {
            IInstrumentMetadata instrument;
            _instruments.TryGetValue(instrumentId, out instrument);
            return instrument;
        }

        /// <summary>Resolves each symbol of a batch; the metadata of all the instruments found comes in one container.</summary>
        public BatchInstrumentResolutionResponse ResolveBatch(BatchInstrumentResolutionRequest request)
        {
            var container = new MetadataContainer();
            var items = new List<ResolutionResponseItem>();
            foreach (var item in request.ResolutionItems)
            {
                var instrument = Find(item.ProposedSymbol, item.SymbolType);
                if (instrument != null)
                {
                    addInstrument(container, instrument);
                }
                items.Add(new ResolutionResponseItem(item, instrument == null ? 0 : instrument.InstrumentId,
                    instrument == null ? InstrumentResolutionErrorLevel.InvalidSymbol : InstrumentResolutionErrorLevel.None, item.DialectCode, null));
            }
            return new BatchInstrumentResolutionResponse(container, items);
        }

        /// <summary>
        /// The metadata of an exchange (or, with no exchange, of an instrument type): for instrument metadata, one chunk
        /// an instrument of it (with what describes it); otherwise one chunk with the exchanges, currencies or commodities.
        /// </summary>
        public IList<MetadataResponse> Metadata(MetadataRequest request)
        {
            var instruments = _instruments.Values.Where(i => request.ExchangeId >= 0
                ? _commodities[i.CommodityId].ExchangeId == request.ExchangeId
                : i.InstrumentTickerPlantType == request.InstrumentTickerPlantType).ToList();
            var containers = new List<MetadataContainer>();
            if (request.MetadataType == MetadataType.InstrumentMetadata || request.ExchangeId < 0)
            {
                containers.AddRange(instruments.Select(Describe));
            }
            else
            {
                var container = new MetadataContainer();
                foreach (var commodity in instruments.Select(i => _commodities[i.CommodityId]).Distinct())
                {
                    if (request.MetadataType == MetadataType.CommodityMetadata)
                    {
                        container.Commodities[commodity.CommodityId] = commodity;
                    }
                    else if (request.MetadataType == MetadataType.ExchangeMetadata)
                    {
                        container.Exchanges[commodity.ExchangeId] = _exchanges[commodity.ExchangeId];
                    }
                    else if (request.MetadataType == MetadataType.CurrencyMetadata)
                    {
                        container.Currencies[commodity.CurrencyId] = _currencies[commodity.CurrencyId];
                    }
                }
                containers.Add(container);
            }
            if (containers.Count == 0)
            {
                containers.Add(new MetadataContainer());
            }
            return containers.Select((c, i) => new MetadataResponse(c, i + 1, containers.Count)).ToList();
        }

        /// <summary>
        /// The session groups of a commodity in force in the time range asked and its holidays in that range, in one chunk;
        /// an unknown commodity gets InvalidRequest, one without sessions NoRequestedMetadata.
        /// </summary>
        public MetadataResponse Sessions(CommoditySessionMetadataRequest request)
        {
            var container = new MetadataContainer();
            var response = new MetadataResponse(container, 1, 1);
            int id = request.CommodityId;
            CommoditySessionMetadata sessions;
            CommodityHolidayMetadata holidays;
            if (!_commodities.ContainsKey(id))
            {
                response.SetError(MetadataRequestProcessingResultCode.InvalidRequest, "Unknown commodity " + id);
            }
            else if (!_sessions.TryGetValue(id, out sessions))
            {
                response.SetError(MetadataRequestProcessingResultCode.NoRequestedMetadata, "No sessions for commodity " + id);
            }
            else
            {
                container.Sessions[id] = sessions.GetSessionGroupsForTimeRange(request.TimeRange);
                if (_holidays.TryGetValue(id, out holidays))
                {
                    container.CommodityHolidays[id] = holidays.GetCommodityHolidaysForTimeRange(request.TimeRange);
                }
            }
            return response;
        }

        /// <summary>
        /// The instruments of the categories (exchanges) and filters asked (none: all) whose gateway name, short name or
        /// description holds the text (ignoring case): symbol, name, description and exchange columns.
        /// </summary>
        public SymbolSearchResponse Search(SymbolSearchRequest request)
        {
            var columns = new SymbolSearchResponseMetadata(new[]
            {
                new SymbolPropertyMetadata("Symbol", FieldType.String), new SymbolPropertyMetadata("Name", FieldType.String),
                new SymbolPropertyMetadata("Description", FieldType.String), new SymbolPropertyMetadata("Exchange", FieldType.String)
            });
            var response = new SymbolSearchResponse(SymbolSearchStatus.NoError, string.Empty, request.Categories, columns);
            foreach (var instrument in _instruments.Values.OrderBy(i => i.InstrumentId))
            {
                if (matches(request, instrument))
                {
                    response.AddSymbol(instrument.GatewayInstrumentName, _displayNames[instrument.InstrumentId], instrument.Description,
                        _exchanges[_commodities[instrument.CommodityId].ExchangeId].Abbreviation);
                }
            }
            return response;
        }

        /// <summary>
        /// The search conditions: the exchanges as categories (none when the client's copy is as recent) and the filters.
        /// </summary>
        public SearchConditionsResponse SearchConditions(SearchConditionsRequest request)
        {
            bool upToDate = request.CategoriesModificationTime >= _categoriesModificationTime;
            var categories = upToDate ? new List<CategoryMetadata>() : _exchanges.Values.Select(e =>
                (CategoryMetadata)new ExchangeCategoryMetadata(e.ExchangeId, e.Abbreviation, e.Name, true, null, e.ExchangeId, ExchangeDisplayType.DA)).ToList();
            return new SearchConditionsResponse(upToDate, _categoriesModificationTime, _minSearchStringLength, string.Empty, ".", categories, _filters);
        }

        /// <summary>The user interface blob of a dialect; empty when the client has its current revision.</summary>
        public DialectUserInterfaceResponse DialectUserInterface(DialectUserInterfaceRequest request)
        {
            var current = _dialects[request.DialectCode];
            return current.Revision == request.Revision ? new DialectUserInterfaceResponse(current.DialectCode, current.Revision, null) : current;
        }

        private bool matches(SymbolSearchRequest request, IInstrumentMetadata instrument)
        {
            var type = instrument.InstrumentType == InstrumentType.Put ? InstrumentType.Call : instrument.InstrumentType;
            return (request.Categories.Count == 0 || request.Categories.Contains(_commodities[instrument.CommodityId].ExchangeId))
                && (request.Filters.Count == 0 || request.Filters.Any(id => _filterTypes[id] == type))
                && new[] { instrument.GatewayInstrumentName, _displayNames[instrument.InstrumentId], instrument.Description }
                    .Any(v => v.IndexOf(request.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void addInstrument(MetadataContainer container, IInstrumentMetadata instrument)
        {
            container.Instruments[instrument.InstrumentId] = instrument;
            addCommodity(container, instrument.CommodityId);
            var option = instrument as IOptionInstrumentMetadata;
            if (option != null)
            {
                var series = _optionSeries[option.OptionSeriesId];
                container.OptionSeries[series.OptionSeriesId] = series;
                addCommodity(container, series.CommodityId);
            }
            var derived = instrument as IDerivedInstrumentMetadata;
            IInstrumentMetadata underlying;
            if (derived != null && _instruments.TryGetValue(derived.UnderlyingInstrumentId, out underlying) && !container.Instruments.ContainsKey(underlying.InstrumentId))
            {
                addInstrument(container, underlying);
            }
        }

        private void addCommodity(MetadataContainer container, int commodityId)
        {
            var commodity = _commodities[commodityId];
            container.Commodities[commodityId] = commodity;
            container.Exchanges[commodity.ExchangeId] = _exchanges[commodity.ExchangeId];
            container.Currencies[commodity.CurrencyId] = _currencies[commodity.CurrencyId];
        }

        private void add(string[] f)
        {
            switch (f[0])
            {
                case "exchange":
                    _exchanges.Add(number(f[1]), new ExchangeMetadata(number(f[1]), f[2], text(f[3]), f[4], 0, 0));
                    break;
                case "currency":
                    _currencies.Add(number(f[1]), new CurrencyMetadata(number(f[1]), f[2]));
                    break;
                case "commodity":
                case "optioncommodity":
                    _commodities.Add(number(f[1]), commodity(f));
                    break;
                case "future":
                    addFuture(f);
                    break;
                case "optionseries":
                    _optionSeries.Add(number(f[1]), new OptionSeriesMetadata(number(f[1]), date(f[4]), scale(number(f[2])), f[5], 0, 0,
                        number(f[3]), number(f[2]), 0, 0, f[5], string.Empty, string.Empty, f[5] + " options", true, null));
                    break;
                case "option":
                    addOption(f);
                    break;
                case "sessiongroup":
                    addSessionGroup(f);
                    break;
                case "session":
                    addSession(f);
                    break;
                case "holiday":
                    addHoliday(f);
                    break;
                case "filter":
                    _filters.Add(new FilterMetadata(number(f[1]), f[3], f[3]));
                    _filterTypes.Add(number(f[1]), f[2] == "Future" ? InstrumentType.Future : InstrumentType.Call);
                    break;
                case "searchconditions":
                    _categoriesModificationTime = date(f[1]);
                    _minSearchStringLength = (byte)number(f[2]);
                    break;
                case "dialect":
                    _dialects.Add((byte)number(f[1]), new DialectUserInterfaceResponse((byte)number(f[1]), f[2], System.Text.Encoding.UTF8.GetBytes(text(f[3]))));
                    break;
                default:
                    throw new InvalidDataException("Unknown instruments.txt line: " + string.Join(" ", f));
            }
        }

        private ICommodityMetadata commodity(string[] f)
        {
            int id = number(f[1]);
            int exchangeId = number(f[3]);
            int currencyId = number(f[4]);
            double tickSize = real(f[5]);
            double tickValue = real(f[6]);
            var displayScale = (DisplayScale)number(f[7]);
            string description = text(f[8]);
            if (f[0] == "optioncommodity")
            {
                return new OptionCommodityMetadata(id, f[2], TickerPlantCommodityType.Future, exchangeId, 0, currencyId, int.MinValue, tickSize, tickValue,
                    tickSize, displayScale, true, false, false, true, false, f[2], description, null, CSpecType.Futures, null, "US", null, null,
                    null, null, null, null, null, null, ExerciseType.American, null, HighLowRule.TradesOnly, false, null, 0, 0, 0, null, false);
            }
            return new CommodityMetadata(id, f[2], TickerPlantCommodityType.Future, exchangeId, 0, currencyId, int.MinValue, tickSize, tickValue,
                tickSize, displayScale, true, false, false, true, false, f[2], description, null, CSpecType.Futures, null, "US", null, null,
                null, null, null, null, null, null, null, HighLowRule.TradesOnly, false, null, 0, 0, 0, null, false);
        }

        private void addFuture(string[] f)
        {
            int id = number(f[1]);
            var commodity = _commodities[number(f[2])];
            DateTime expiration = date(f[5]);
            _instruments.Add(id, new FutureInstrumentMetadata(id, f[3], f[4], commodity.Description + " " + f[4], HighLowRule.TradesOnly,
                InstrumentType.Future, f[4], true, commodity.Name, commodity, id, id, commodity.DisplayScale, f[3], string.Empty, CSpecType.Futures, string.Empty,
                int.MinValue, expiration, expiration, number(f[6]), number(f[7]), false, commodity.MinTickSize, commodity.DailySettlementTickSize,
                PeriodType.Month, null, InstrumentTickerPlantType.Future, null, null, new byte[0], false, false, DateTime.MinValue, expiration, 0,
                string.Empty, expiration, expiration, string.Empty, string.Empty, null, null));
            _displayNames.Add(id, f[4]);
        }

        private void addOption(string[] f)
        {
            int id = number(f[1]);
            var series = _optionSeries[number(f[2])];
            var commodity = _commodities[series.CommodityId];
            bool call = f[5] == "C";
            _instruments.Add(id, new OptionInstrumentMetadata(id, f[3], f[4], commodity.Description + " " + f[4], HighLowRule.TradesOnly,
                call ? InstrumentType.Call : InstrumentType.Put, f[4], true, commodity.Name, commodity, id, id, commodity.DisplayScale, f[3], string.Empty,
                CSpecType.Futures, string.Empty, series.DerivedFromInstrumentKey, series, real(f[6]), number(f[6]), commodity.MinTickSize,
                commodity.DailySettlementTickSize, null, call ? InstrumentTickerPlantType.Call : InstrumentTickerPlantType.Put, null, null,
                commodity.DisplayScale, series.ExpirationDate, new byte[0], false, DateTime.MinValue, series.ExpirationDate, 0, string.Empty,
                string.Empty, string.Empty, null, null));
            _displayNames.Add(id, f[4]);
        }

        private void addSessionGroup(string[] f)
        {
            int commodityId = number(f[2]);
            var group = new SessionGroup(number(f[1]), commodityId, date(f[3]), date(f[4]));
            CommoditySessionMetadata sessions;
            if (!_sessions.TryGetValue(commodityId, out sessions))
            {
                _sessions[commodityId] = sessions = new CommoditySessionMetadata(commodityId);
            }
            sessions.AddSessionGroup(group);
            _sessionGroups.Add(group.SessionGroupId, group);
        }

        private void addSession(string[] f)
        {
            int id = number(f[1]);
            var group = _sessionGroups[number(f[2])];
            var session = new Session(id, group.SessionGroupId, f[3] == "1", text(f[4]));
            TimeSpan open = TimeSpan.Parse(f[5], CultureInfo.InvariantCulture);
            TimeSpan close = TimeSpan.Parse(f[6], CultureInfo.InvariantCulture);
            foreach (var day in f[7].Select(d => (DayOfWeek)(d - '0')))
            {
                session.AddSessionDOW(new SessionDOW(id * 10 + (int)day, id, day, open, close, open, close));
                if (!group.SessionGroupDows.Any(d => d.Dow == day))
                {
                    group.AddSessionGroupDow(new SessionGroupDow(group.SessionGroupId * 10 + (int)day, group.SessionGroupId, day, false, true, TimeSpan.Zero, false, TimeSpan.Zero));
                }
            }
            group.AddSession(session);
        }

        private void addHoliday(string[] f)
        {
            int commodityId = number(f[2]);
            CommodityHolidayMetadata holidays;
            if (!_holidays.TryGetValue(commodityId, out holidays))
            {
                _holidays[commodityId] = holidays = new CommodityHolidayMetadata(commodityId);
            }
            holidays.AddCommodityHoliday(new CommodityHoliday(number(f[1]), commodityId, number(f[3]), false) { Holiday = new Holiday(number(f[3]), text(f[5]), date(f[4])) });
        }

        private DisplayScale scale(int commodityId)
        {
            return _commodities[commodityId].DisplayScale;
        }

        private static int number(string value)
        {
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        private static double real(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static string text(string value)
        {
            return value.Replace('_', ' ');
        }

        private static DateTime date(string value)
        {
            return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
