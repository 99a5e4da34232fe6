/*
 * Reads a units XML file into a list of UnitItem records, keeps the result as a tentative list
 * until it is applied, and answers lots-in-unit lookups for gateway symbols from the applied list.
 * LoadUnitsXml parses and validates the file into the tentative list. LoadUnitsXmlAndApply then
 * makes a valid tentative list the applied one, records the file name and starts watching that
 * file. When the watched file changes, fileChanged reloads and reapplies it; a deletion only
 * raises an event. One lock guards the lists, flags and file name, and every event is raised
 * outside that lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    /// <summary>
    /// <b>Lots in unit values read from a units XML file.</b>
    /// </summary>
    /// <remarks>
    /// The file lists one element a commodity:
    /// <code>&lt;Units&gt;&lt;Unit Commodity="CUR:T-BOND" LotsInUnit="10" /&gt;&lt;/Units&gt;</code>
    /// The commodity is a gateway symbol stem (e.g. <c>F.US.EP</c>) or a stem with a prefix (e.g. <c>CUR:T-BOND</c>).
    /// Loaded items stay tentative until applied; the applied file is watched and loaded again when it changes.
    /// </remarks>
    public sealed class UnitsValuesProviderImpl : IUnitsValuesProvider, IDisposable
    {
        #region Constructors

        public UnitsValuesProviderImpl()
        {
            // Captures the constructing thread's synchronization context, or a plain one when
            // there is none, and hands the same context to both the watcher and its shared timer.
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            _fileWatcher = new FileWatcher( fileChanged, fileDeleted, context, new SharedTimer<Guid>( context ) );
        }

        #endregion

        #region IUnitsValuesProvider Members

        public event Action UnitsLoaded;
        public event Action<string, string> ErrorOccurred;
        public event Action UnitsApplied;
        public event Action FileChanged;
        public event Action FileDeleted;

        public bool IsValid
        {
            get { lock( _lock ) { return _isValid; } }
        }

        public bool TentativeIsValid
        {
            get { lock( _lock ) { return _tentativeIsValid; } }
        }

        public void LoadUnitsXml( string fileName )
        {
            // A file that cannot be read or fails validation leaves an empty tentative list with
            // TentativeIsValid false and raises ErrorOccurred; the applied items, IsValid and the
            // watched file are not touched here.
            QUAREVIAUtils.VerifyArgumentNotNull( fileName, "fileName" );

            var errors = new UnitErrorMessageBuilder( fileName );
            List<UnitItem> items = readItems( fileName, errors );
            lock( _lock )
            {
                // After a failed load the tentative list is replaced by an empty one rather than
                // kept, so GetAllTentativeUnitsItems never returns the set from an earlier load.
                _tentativeItems = items ?? new List<UnitItem>();
                _tentativeIsValid = items != null;
            }

            if( items == null )
            {
                raise( ErrorOccurred, fileName, errors.ErrorMessage );
                return;
            }
            raise( UnitsLoaded );
        }

        public void LoadUnitsXmlAndApply( string fileName )
        {
            LoadUnitsXml( fileName );
            // Checks the tentative flag under the lock instead of using a return value; when it is
            // false, the applied items, validity and watched file all stay as they were and
            // UnitsApplied is not raised.
            lock( _lock )
            {
                if( !_tentativeIsValid )
                {
                    return;
                }
                // The tentative list object itself becomes the applied list, and the two fields
                // share it until a later load or TentativeValuesReset replaces _tentativeItems;
                // lists are only replaced, never changed in place.
                _items = _tentativeItems;
                _isValid = true;
                _loadedFileName = fileName;
            }
            watch( fileName );
            raise( UnitsApplied );
        }

        public IEnumerable<UnitItem> GetAllUnitItems()
        {
            // ToArray returns a snapshot, so callers can enumerate it outside the lock while a
            // reload swaps the list.
            lock( _lock ) { return _items.ToArray(); }
        }

        public IEnumerable<UnitItem> GetAllTentativeUnitsItems()
        {
            lock( _lock ) { return _tentativeItems.ToArray(); }
        }

        public int? GetLotsInUnit( string fullGatewayName )
        {
            // Null or empty names return null without taking the lock.
            if( string.IsNullOrEmpty( fullGatewayName ) )
            {
                return null;
            }

            string stem = getSymbolStem( fullGatewayName );
            lock( _lock )
            {
                // Looks for the full name first and the stem only when that fails, and the first
                // match wins, so an entry for an exact contract beats its stem. Example:
                // "F.US.ENQM27" has no entry, its stem "F.US.ENQ" matches an item whose Commodity
                // is "F.US.ENQ", and that item's LotsInUnit is returned.
                UnitItem item = _items.FirstOrDefault( i => matches( i, fullGatewayName ) )
                                ?? _items.FirstOrDefault( i => matches( i, stem ) );
                return item != null ? item.LotsInUnit : null;
            }
        }

        public void Reset()
        {
            // Stops watching before clearing the applied state; the tentative list and
            // TentativeIsValid are left unchanged.
            _fileWatcher.Stop();
            lock( _lock )
            {
                _items = new List<UnitItem>();
                _isValid = false;
                _loadedFileName = null;
            }
        }

        public void TentativeValuesReset()
        {
            lock( _lock )
            {
                // Clears only the tentative side; the applied items and IsValid are not changed.
                _tentativeItems = new List<UnitItem>();
                _tentativeIsValid = false;
            }
        }

        public bool IsFileAlreadyLoaded( string fileName )
        {
            lock( _lock )
            {
                // Compares full paths without regard to case, so a relative and an absolute form
                // of the same file count as equal; a null argument, or no loaded file, gives
                // false.
                return fileName != null && string.Equals( Path.GetFullPath( fileName ),
                    _loadedFileName != null ? Path.GetFullPath( _loadedFileName ) : null, StringComparison.OrdinalIgnoreCase );
            }
        }

        public void FileAlreadyLoaded( string fileName )
        {
            QUAREVIAUtils.VerifyArgumentNotNull( fileName, "fileName" );

            lock( _lock )
            {
                // Records the name and starts watching without reading the file, and without
                // changing the items or validity.
                _loadedFileName = fileName;
            }
            watch( fileName );
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _fileWatcher.Dispose();
        }

        #endregion

        #region Instance methods

        private void watch( string fileName )
        {
            // Stopping first keeps a single watched file, even when the same file is watched again
            // after a reload.
            _fileWatcher.Stop();
            _fileWatcher.Start( Path.GetFullPath( fileName ) );
        }

        private void fileChanged()
        {
            string fileName;
            lock( _lock )
            {
                // The name is null after Reset, so a change notification that arrives late does
                // nothing.
                fileName = _loadedFileName;
            }
            if( fileName == null )
            {
                return;
            }

            raise( FileChanged );
            // Reloads through the same path as a manual apply. Invalid content therefore keeps the
            // previously applied items and raises ErrorOccurred, while valid content replaces them
            // and restarts the watcher.
            LoadUnitsXmlAndApply( fileName );
        }

        private void fileDeleted()
        {
            // A deletion neither clears the applied items nor stops the watcher.
            raise( FileDeleted );
        }

        /// <summary>
        /// Returns null when the file cannot be loaded, when the root element is not Units, or when
        /// any Unit element fails a check. Only XML, IO and access errors are absorbed here; any
        /// other exception propagates. Every Unit element is still checked after a failure, so
        /// errors collects a message for each faulty element.
        /// </summary>
        private static List<UnitItem> readItems( string fileName, UnitErrorMessageBuilder errors )
        {
            var document = new XmlDocument();
            try
            {
                document.Load( fileName );
            }
            catch( Exception exception )
            {
                if( !( exception is XmlException || exception is IOException || exception is UnauthorizedAccessException ) )
                {
                    throw;
                }
                return null;
            }

            var items = new List<UnitItem>();
            var names = new HashSet<string>( StringComparer.OrdinalIgnoreCase );
            bool valid = document.DocumentElement != null && document.DocumentElement.Name == UNITS_ELEMENT;
            if( !valid )
            {
                return null;
            }

            // GetElementsByTagName finds Unit elements at any depth below the root, not only its
            // direct children.
            foreach( XmlElement element in document.DocumentElement.GetElementsByTagName( UNIT_ELEMENT ) )
            {
                string name = element.GetAttribute( COMMODITY_ATTRIBUTE ).Trim();
                if( name.Length == 0 )
                {
                    errors.CommodityNameIsEmpty();
                    valid = false;
                    continue;
                }

                // Example: "CUR:T-BOND" has its separator at index 3 and gives the commodity
                // "T-BOND"; a name without a colon gives -1, so the commodity is the whole name.
                int separator = name.IndexOf( PREFIX_SEPARATOR );
                string commodity = name.Substring( separator + 1 );
                // Rejects a name that is empty after the prefix ("CUR:"), one with a second colon
                // ("A:B:C"), and any whitespace inside the name.
                if( commodity.Length == 0 || commodity.IndexOf( PREFIX_SEPARATOR ) >= 0 || name.Any( char.IsWhiteSpace ) )
                {
                    errors.CommodityNameIsInvalid( name );
                    valid = false;
                    continue;
                }

                int lotsInUnit;
                // NumberStyles.None accepts only plain digits, with no sign, spaces or group
                // separators. Overflow fails the parse, "0" parses but is rejected, and a failed
                // parse leaves lotsInUnit at 0.
                if( !int.TryParse( element.GetAttribute( LOTS_IN_UNIT_ATTRIBUTE ), NumberStyles.None, CultureInfo.InvariantCulture, out lotsInUnit )
                    || lotsInUnit <= 0 )
                {
                    errors.InvalidUnitRate( name );
                    valid = false;
                }
                // Duplicates are compared on the whole prefixed name without regard to case, so
                // "CUR:T-BOND" and "cur:t-bond" clash, while "T-BOND" and "CUR:T-BOND" do not.
                if( !names.Add( name ) )
                {
                    errors.DuplicateSymbol( name );
                    valid = false;
                }
                // The item is added even after a rate or duplicate error, but valid is already
                // false, so the whole list is discarded.
                items.Add( new UnitItem( lotsInUnit, commodity, name ) );
            }

            return valid ? items : null;
        }

        /// <summary>
        /// The commodity stem of a gateway symbol: the contract name less its month code and year digits
        /// (<c>F.US.ENQM27</c> gives <c>F.US.ENQ</c>); a name without them is its own stem.
        /// </summary>
        private static string getSymbolStem( string fullGatewayName )
        {
            // Example: "F.US.EP" has no trailing digits and is returned whole, and an all-digit
            // name such as "123" trims to empty and is also returned whole. Only one character is
            // dropped before the digits.
            string withoutYear = fullGatewayName.TrimEnd( YEAR_DIGITS );
            return withoutYear.Length > 0 && withoutYear.Length < fullGatewayName.Length
                       ? withoutYear.Substring( 0, withoutYear.Length - 1 )
                       : fullGatewayName;
        }

        private static bool matches( UnitItem item, string name )
        {
            return string.Equals( item.CommodityWithPrefix, name, StringComparison.OrdinalIgnoreCase )
                   || string.Equals( item.Commodity, name, StringComparison.OrdinalIgnoreCase );
        }

        private static void raise( Action handler )
        {
            if( handler != null )
            {
                handler();
            }
        }

        private static void raise( Action<string, string> handler, string fileName, string message )
        {
            if( handler != null )
            {
                handler( fileName, message );
            }
        }

        #endregion

        #region Static fields

        private const string UNITS_ELEMENT = "Units";
        private const string UNIT_ELEMENT = "Unit";
        private const string COMMODITY_ATTRIBUTE = "Commodity";
        private const string LOTS_IN_UNIT_ATTRIBUTE = "LotsInUnit";
        private const char PREFIX_SEPARATOR = ':';
        private static readonly char[] YEAR_DIGITS = "0123456789".ToCharArray();

        #endregion

        #region Instance fields

        /// <summary>
        /// Guards the five mutable fields below; _fileWatcher is used outside it.
        /// </summary>
        private readonly object _lock = new object();
        private readonly FileWatcher _fileWatcher;
        private List<UnitItem> _items = new List<UnitItem>();
        private List<UnitItem> _tentativeItems = new List<UnitItem>();
        private bool _isValid;
        private bool _tentativeIsValid;
        /// <summary>
        /// Kept as the caller passed it, not as a full path; IsFileAlreadyLoaded and watch resolve
        /// it.
        /// </summary>
        private string _loadedFileName;

        #endregion
    }
}
