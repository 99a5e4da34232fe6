using System.Reflection;
using System.Resources;

namespace QUAREVIA.Trader.Domain.Instruments.Resources
{
    /// <summary>
    /// Utility class for working with Resources.
    /// </summary>
    static class ResourceUtility
    {
        #region Public Methods

        /// <summary>
        /// Common resource manager.
        /// </summary>
        public static ResourceManager CommonResourceManager
        {
            // Returns the one manager created when the class is first used; strings are looked up
            // under the base name Strings in this assembly's resources.
            get { return _commonResourceManager; }
        }

        #endregion // Public Methods
        #region Private Properties

        /// <summary>
        /// preload resource managers
        /// </summary>
        private static ResourceManager _commonResourceManager =
            new ResourceManager("QUAREVIA.Trader.Domain.Instruments.Resources.Strings",
                                typeof(ResourceUtility).Assembly);

        #endregion // Private Properties
    }//ResourceUtility
}
