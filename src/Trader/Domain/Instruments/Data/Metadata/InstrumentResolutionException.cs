/*
 * Defines the localizable exceptions raised when an instrument is resolved or its metadata is
 * checked. Each concrete type fixes a message ID, reads the text from the common resource manager
 * and passes the proposed symbol as the message argument through the QUAREVIALocalizableException
 * base. Types with private constructors can be created only through their static factories, so
 * callers can't pair them with an arbitrary message ID.
 */
using System.Resources;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    /// A shared base, so callers can catch every resolution failure with one handler. Its
    /// constructor is protected, so only subclasses create instances.
    /// </summary>
    public class InstrumentResolutionException : QUAREVIALocalizableException
    {
        /// <summary>
        /// messageId selects the text from rm, and strings become its format arguments.
        /// </summary>
        protected InstrumentResolutionException(string messageId, ResourceManager rm, params string[] strings) 
            : base(messageId, rm, strings)
        {
        }
    }

    /// <summary>
    /// Can be created only through CreateInstanceForProposedSymbol.
    /// </summary>
    public sealed class InvalidSymbolException : InstrumentResolutionException
    {
        private InvalidSymbolException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        {
        }

        public static InvalidSymbolException CreateInstanceForProposedSymbol(string proposedSymbol)
        {
            return new InvalidSymbolException("InvalidSymbolException.Error.Msg", proposedSymbol);
        }
    }

    /// <summary>
    /// This type and the next two have public constructors that fix their message ID and take only
    /// the proposed symbol.
    /// </summary>
    public sealed class UnderlyingIsNotTradingException : InstrumentResolutionException
    {
        public UnderlyingIsNotTradingException(string proposedSymbol)
            : base("UnderlyingIsNotTradingException.Error.Msg", Resources.ResourceUtility.CommonResourceManager,
                   proposedSymbol)
        {
        }
    }

    public sealed class UnderlyingPriceIsNotValidException : InstrumentResolutionException
    {
        public UnderlyingPriceIsNotValidException(string proposedSymbol)
            : base("UnderlyingPriceIsNotValidException.Error.Msg", Resources.ResourceUtility.CommonResourceManager,
                   proposedSymbol)
        {
        }
    }

    public sealed class UnexpectedResolveException : InstrumentResolutionException
    {
        public UnexpectedResolveException(string proposedSymbol)
            : base("UnexpectedResolveException.Error.Msg", Resources.ResourceUtility.CommonResourceManager,
                   proposedSymbol)
        {
        }
    }

    /// <summary>
    /// Not sealed, and its constructor is protected, so subclasses can supply other message IDs and
    /// resource managers. InstrumentIsNotEnabled is the only factory defined here.
    /// </summary>
    public class NotEnabledForInstrumentException : InstrumentResolutionException
    {
        protected NotEnabledForInstrumentException(string messageId, ResourceManager rm, params string[] strings)
                : base(messageId, rm, strings)
        {
        }

        public static NotEnabledForInstrumentException InstrumentIsNotEnabled(string proposedSymbol)
        {
            return new NotEnabledForInstrumentException(
                "NotEnabledForInstrumentException.Error1.Msg", Resources.ResourceUtility.CommonResourceManager,
                proposedSymbol);
        }
    }

    /// <summary>
    /// Can be created only through its factory, which uses the same message ID as
    /// InvalidSymbolException, so both show the same text.
    /// </summary>
    public sealed class MetadataUpdateSubscriptionException : InstrumentResolutionException
    {
        private MetadataUpdateSubscriptionException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        {
        }

        public static MetadataUpdateSubscriptionException CreateInstanceForProposedSymbol(string proposedSymbol)
        {
            return new MetadataUpdateSubscriptionException("InvalidSymbolException.Error.Msg", proposedSymbol);
        }
    }

    /// <summary>
    /// Can be created only through NoMetadataForInstrument, which passes the given string as the
    /// message argument.
    /// </summary>
    public sealed class NoMetadataForInstrumentIDException : InstrumentResolutionException
    {
        private NoMetadataForInstrumentIDException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        {
        }

        public static NoMetadataForInstrumentIDException NoMetadataForInstrument(string proposedSymbol)
        {
            return new NoMetadataForInstrumentIDException("NoMetadataForInstrumentIDException.Error1.Msg",
                                                          proposedSymbol);
        }
    }

    /// <summary>
    /// Has one factory for each field that checkInstrumentMetadataCommonFields checks, each with
    /// its own message ID, so the message tells which field failed. The proposed symbol is the only
    /// argument.
    /// </summary>
    public sealed class InvalidInstrumentMetadataException : InstrumentResolutionException
    {
        private InvalidInstrumentMetadataException(string messageId, params string[] strings)
            : base(messageId, Resources.ResourceUtility.CommonResourceManager, strings)
        {
        }

        public static InvalidInstrumentMetadataException InvalidFullNameInGatewayFormatMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException("InvalidInstrumentMetadataException.Error1.Msg",
                                                          proposedSymbol);
        }

        public static InvalidInstrumentMetadataException InvalidDisplayNameMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException("InvalidInstrumentMetadataException.Error3.Msg",
                                                          proposedSymbol);
        }

        public static InvalidInstrumentMetadataException InvalidInstrumentIdMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException("InvalidInstrumentMetadataException.Error4.Msg",
                                                          proposedSymbol);
        }

        public static InvalidInstrumentMetadataException InvalidMinTickSizeMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException("InvalidInstrumentMetadataException.Error5.Msg",
                                                          proposedSymbol);
        }

        public static InvalidInstrumentMetadataException InvalidTickValueMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException("InvalidInstrumentMetadataException.Error6.Msg",
                                                          proposedSymbol);
        }

        public static InvalidInstrumentMetadataException InvalidContractNumberMetadata(string proposedSymbol)
        {
            return new InvalidInstrumentMetadataException("InvalidInstrumentMetadataException.Error7.Msg",
                                                          proposedSymbol);
        }
    }
}
