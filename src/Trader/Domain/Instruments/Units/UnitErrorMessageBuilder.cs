/*
 * Gathers the problems found while loading a units file into one localized error text. The header
 * with the file name, and the empty-commodity-name line, go into the builder as they occur.
 * Invalid rates, duplicates and invalid names are collected as distinct symbol sets. Each read of
 * ErrorMessage composes a new text from the header and these sets, so more problems can be added
 * between reads.
 */
using System.Collections.Generic;
using System.Text;
using QUAREVIA.Trader.Domain.Instruments.Resources;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    internal sealed class UnitErrorMessageBuilder
    {
        #region Constructors

        public UnitErrorMessageBuilder( string fileName )
        {
            _stringBuilder = new StringBuilder( string.Format( ResourceUtility.CommonResourceManager.GetString( "UnitsLoadedHasIncorectFormat.Error.Message" ), fileName ) );
            _stringBuilder.AppendLine();
        }

        #endregion

        #region Public methods

        public string ErrorMessage
        {
            get { return createErrorMessage(); }
        }

        public void CommodityNameIsEmpty()
        {
            // Only the first report adds the line.
            if( _commodityNameWasEmpty )
            {
                return;
            }

            _stringBuilder.Append( ResourceUtility.CommonResourceManager.GetString( "CommodityNameWasEmpty.Error.Message" ) );
            _stringBuilder.AppendLine();
            _commodityNameWasEmpty = true;
        }

        public void InvalidUnitRate( string symbolName )
        {
            // A symbol reported a second time with an invalid rate is also listed among the
            // duplicates.
            if( _symbolsWithInvalidRate.Contains( symbolName ) )
            {
                DuplicateSymbol( symbolName );
            }

            _symbolsWithInvalidRate.Add( symbolName );
        }

        public void DuplicateSymbol( string symbolName )
        {
            if( _duplicatesSymbols.Contains( symbolName ) )
            {
                return;
            }

            _duplicatesSymbols.Add( symbolName );
        }

        public void CommodityNameIsInvalid( string symbolName )
        {
            if( _invalidSymbolNames.Contains( symbolName ) )
            {
                return;
            }

            _invalidSymbolNames.Add( symbolName );
        }

        #endregion

        private static string convertSymbolNamesToString( IEnumerable<string> symbolNames )
        {
            var builder = new StringBuilder();
            foreach( var currentSymbol in symbolNames )
            {
                // The check runs before appending, so the list is cut once the next name would
                // push the text past 100 characters.
                if( builder.Length + currentSymbol.Length > 100 )
                {
                    builder.Append( "..., " );
                    break;
                }

                builder.Append( currentSymbol ).Append( ", " );
            }

            // The trailing separator is trimmed: AAA and BBB give "AAA, BBB", and a cut after AAA
            // gives "AAA, ...". Callers pass only non-empty sets, since an empty one would make
            // the length negative.
            return builder.ToString( 0, builder.Length - 2 );
        }

        private string createErrorMessage()
        {
            // Works on a copy, so composing the message never changes _stringBuilder.
            var result = new StringBuilder( _stringBuilder.ToString() );
            // Sections follow a fixed order: invalid rates, duplicates, then invalid names. Names
            // within a section follow the set's enumeration order, which is unsorted.
            if( _symbolsWithInvalidRate.Count > 0 )
            {
                result.AppendFormat( ResourceUtility.CommonResourceManager.GetString( "CommodityHasInvalidUnitRate.Error.Message" ), convertSymbolNamesToString( _symbolsWithInvalidRate ) );
                result.AppendLine();
            }
            if( _duplicatesSymbols.Count > 0 )
            {
                result.AppendFormat( ResourceUtility.CommonResourceManager.GetString( "CommodityNameWasDuplicated.Error.Message" ), convertSymbolNamesToString( _duplicatesSymbols ) );
                result.AppendLine();
            }

            if( _invalidSymbolNames.Count > 0 )
            {
                result.AppendFormat( ResourceUtility.CommonResourceManager.GetString( "CommodityNameWasInvalid.Error.Message" ), convertSymbolNamesToString( _invalidSymbolNames ) );
            }

            return result.ToString();
        }

        #region Instance fields

        private readonly StringBuilder _stringBuilder;
        private readonly HashSet<string> _duplicatesSymbols = new HashSet<string>();
        private readonly HashSet<string> _symbolsWithInvalidRate = new HashSet<string>();
        private readonly HashSet<string> _invalidSymbolNames = new HashSet<string>();
        private bool _commodityNameWasEmpty;

        #endregion
    }
}
