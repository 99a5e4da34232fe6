namespace QUAREVIA.Trader.DataAccess.IMS
{
    using System;
    using Core.Exceptions;
    using Resources;

    /// <summary>
    /// The instrument metadata server did not accept the login in time.
    /// </summary>
    [Serializable]
    public sealed class InstrumentMetadataNotAvailableException : QUAREVIALocalizableException
    {
        /// <summary>
        /// The message text comes from the resource key Ims.NotAvailable in the shared resource
        /// manager.
        /// </summary>
        public InstrumentMetadataNotAvailableException()
            : base("Ims.NotAvailable", ResourceUtility.ResourceManager)
        {
        }
    }
}
