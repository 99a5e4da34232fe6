using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    /// <summary>
    /// Provides for unit values and correct unit settings saving service
    /// </summary>
    [ComponentName("UnitsValuesProvider")]
    public interface IUnitsValuesProvider
    {
        /// <summary>
        /// Parses XML file specified with given file name
        /// and loads all parsed units items into storage that is waiting to be applied
        /// </summary>
        /// <param name="fileName">XML file name</param>
        void LoadUnitsXml(string fileName);

        /// <summary>
        /// Parses XML file specified with given file name, loads all parsed units items
        /// into storage and applies received list
        /// </summary>
        /// <param name="fileName">XML file name</param>
        void LoadUnitsXmlAndApply(string fileName);

        /// <summary>
        /// Returns all unit items stored in internal values collection
        /// </summary>
        /// <returns>Collection of all unit items</returns>
        IEnumerable<UnitItem> GetAllUnitItems();

        /// <summary>
        /// Returns lots in unit value for instrument specified by its name
        /// </summary>
        /// <param name="fullGatewayName">Instrument's  name in gateway format</param>
        /// <returns>
        /// Value for <paramref name="fullGatewayName"/> if it exists,
        /// <para>Otherwise, default value (<value>0</value>)</para>
        /// </returns>
        int? GetLotsInUnit(string fullGatewayName);

        /// <summary>
        /// Gets a <see cref="bool"/> value that indicates whether items stored in the <see cref="IUnitsValuesProvider"/>
        /// contains valid values
        /// </summary>
        bool IsValid { get; }

        /// <summary>
        /// Gets a <see cref="bool"/> value that indicates whether tentative items stored in the <see cref="IUnitsValuesProvider"/>
        /// contains valid values
        /// </summary>
        bool TentativeIsValid { get; }

        /// <summary>
        /// Resets internal items storage
        /// </summary>
        void Reset();

        /// <summary>
        /// Removes all information about tentative values
        /// </summary>
        void TentativeValuesReset();

        /// <summary>
        /// Check file for already loaded
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>true if file already loaded</returns>
        bool IsFileAlreadyLoaded(string fileName);

        /// <summary>
        /// Occurs when units xml has successfully loaded from server.
        /// </summary>
        event Action UnitsLoaded;

        /// <summary>
        /// event which occurs when error occurs.
        /// </summary>
        event Action<string, string> ErrorOccurred;

        /// <summary>
        /// Occurs after the units are applied to the system.
        /// </summary>
        event Action UnitsApplied;

        /// <summary>
        /// Returns all tentative unit items stored in internal values collection
        /// </summary>
        /// <returns>Collection of all unit items</returns>
        IEnumerable<UnitItem> GetAllTentativeUnitsItems();

        /// <summary>
        /// Gets a file name from the GUI client
        /// </summary>
        /// <param name="fileName"></param>
        void FileAlreadyLoaded(string fileName);

        /// <summary>
        /// The units file have been changed in the folder 
        /// </summary>
        event Action FileChanged;

        /// <summary>
        /// The units file have been deleted from the folder 
        /// </summary>
        event Action FileDeleted;
    }
}
