using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Data.Metadata
{
    /// <summary>
    ///	Caches and provides access to the properties of financial instruments. 
    /// </summary>
    public sealed class MetadataAccessHome : ComponentHome<IMetadataAccess>
    {
        #region ctor

        /// <summary>
        /// Because the constructor is private, other code cannot create this home directly.
        /// </summary>
        private MetadataAccessHome()
        {
        }

        #endregion
    }
}
