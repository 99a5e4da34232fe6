/*
 * Keeps the settings for each StorageType in an in-memory Hashtable, on top of the
 * configuration-management block that reads and writes the actual sections. The constructor puts
 * the settings folder into each provider path and initializes the manager. It then registers extra
 * types for PersonalLocal and reads every section once, resetting any section that fails. After
 * that, Save, Load and Remove work on the cached table: the first access reads the section,
 * writing a default file first for PersonalLocal, and each write sends the whole cached table back
 * through the manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using QUAREVIA.Trader.Brand;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using Microsoft.ApplicationBlocks.ConfigurationManagement;

namespace QUAREVIA.Trader.DataAccess.Configuration
{
	internal sealed class LocalConfiguratorImpl : ILocalConfigurator
	{
		#region Constructors

		public LocalConfiguratorImpl( RawXmlElement configuration, IPathProvider pathProvider )
		{
			QUAREVIAUtils.VerifyArgumentNotNull( configuration, "configuration is null" );

			if( configuration.Root == null )
			{
				throw new LocalConfigSettingsNotFound( "Cannot find  local configurator settings" );
			}

			// A configProvider path may contain the preferences placeholder; it is replaced with
			// the settings folder before the manager is initialized with this XML.
			foreach( XmlNode node in configuration.Root.SelectNodes( XPATH_EXPRESSION_FOR_SECTIONS ) )
			{
				node.Attributes[ "path" ].Value = node.Attributes[ "path" ].Value.Replace( PREFERENCES_DIRECTORY_PROPERTY_NAME,
					pathProvider.SettingsFolder );
			}
			ConfigurationManager.Initialize( configuration.Root );

			// Section names are the StorageType member names, the same keys that type.ToString()
			// gives in every later manager call.
			string[] sectionNames = Enum.GetNames( typeof( StorageType ) );
			_cachedConfiguration = new SortedList<StorageType, Hashtable>( sectionNames.Length );

			ConfigurationManager.CheckReadyToWork( sectionNames );

			// Types are registered before checkConfigurationSections performs the first reads.
			loadSupportedTypeList();

			checkConfigurationSections();
		}

		#endregion

		#region ILocalConfigurator Members

		public void Save( StorageType type, string valueName, object valueData )
		{
			Save( type, valueName, valueData, true );
		}

		public void Save( StorageType type, string valueName, object valueData, bool suppressException )
		{
			// The load here always throws on a read failure; suppressException only governs the
			// write.
			Hashtable list = this.loadConfiguration( type, false );
			// The value goes into the cached table first, so even if the write fails under
			// suppression, later Load calls in this process still see it.
			list[ valueName ] = valueData;
			saveConfiguration( type, suppressException );
		}

		public void Save( StorageType type, IDictionary list, bool suppressException )
		{
			// Entries overwrite matching keys and leave other keys in place; the whole table is
			// then written once.
			Hashtable l = this.loadConfiguration( type, false );
			foreach( DictionaryEntry pair in list )
			{
				l[ pair.Key ] = pair.Value;
			}
			saveConfiguration( type, suppressException );
		}

		public object Load( StorageType type, string valueName )
		{
			return Load( type, valueName, true );
		}

		public object Load( StorageType type, string valueName, bool suppressException )
		{
			// Hashtable returns null for a missing key. After a suppressed read failure the table
			// is empty, so every name also gives null.
			return loadConfiguration( type, suppressException )[ valueName ];
		}

		public void Remove( StorageType type, string valueName )
		{
			// The read is suppressed, so an unreadable section counts as empty and nothing is
			// removed or written; the write itself is not suppressed.
			Hashtable list = loadConfiguration( type, true );
			if( list.Contains( valueName ) )
			{
				list.Remove( valueName );
				saveConfiguration( type, false );
			}
		}

		public void ClearCachedData( StorageType type )
		{
			// Drops only the local copy; the next access reads through the manager again, whose
			// own cache ResetCache also clears.
			_cachedConfiguration.Remove( type );
		}

		public void SupportType( StorageType type, Type objectType )
		{
			ConfigurationManager.SupportType( type.ToString(), objectType );
		}

		#endregion

		public void ResetCache( StorageType type )
		{
			_cachedConfiguration.Remove( type );
			ConfigurationManager.ClearCache( type.ToString() );
		}

		public void Reset()
		{
			_cachedConfiguration.Clear();
			ConfigurationManager.Reset();
		}

		public string GetFullFileName( StorageType type )
		{
			return ConfigurationManager.GetFullFileName( type.ToString() );
		}

		private void saveDefaultConfiguration( StorageType type )
		{
			if( type != StorageType.PersonalLocal )
			{
				return;
			}

			// The default text comes from the brand resources and is written only when the file
			// does not exist yet, so an existing file is left untouched.
			string content = BrandInfo.Resources.GetString( "Configuration_" + type );
			string filePath = GetFullFileName( type );
			if( !string.IsNullOrEmpty( content ) &&
				!string.IsNullOrEmpty( filePath ) &&
				!File.Exists( filePath ) )
			{
				// The folder is created first, because opening a FileStream fails when the
				// directory is missing.
				Directory.CreateDirectory( Path.GetDirectoryName( filePath ) );
				using( StreamWriter sw =
							new StreamWriter( new FileStream( filePath, FileMode.Create ) ) )
				{
					sw.Write( content );
				}
			}
		}

		private Hashtable loadConfiguration( StorageType type, bool suppressException )
		{
			Hashtable configuration;
			// A hit returns the same Hashtable instance, so callers that edit it change the cache
			// directly.
			if( !_cachedConfiguration.TryGetValue( type, out configuration ) )
			{
				try
				{
					saveDefaultConfiguration( type );
					configuration = (Hashtable)ConfigurationManager.Read( type.ToString() );
				}
				catch( Exception e )
				{
					if( !suppressException )
					{
						throw new LocalConfiguratorException( e.Message, e );
					}
				}
				// Reached after a success or a suppressed failure. A null result is cached as an
				// empty table, so later loads do not read again until the cache is cleared; a
				// rethrown failure caches nothing.
				if( configuration == null )
				{
					configuration = new Hashtable();
				}
				_cachedConfiguration.Add( type, configuration );
			}
			return configuration;
		}

		private void saveConfiguration( StorageType type, bool suppressException )
		{
			try
			{
				// Writes the cached table, so this type must have been loaded first; otherwise the
				// lookup throws and is wrapped like any other write failure.
				ConfigurationManager.Write( type.ToString(), _cachedConfiguration[ type ], suppressException );
			}
			catch( Exception e )
			{
				if( !suppressException )
				{
					throw new LocalConfiguratorException( e.Message, e );
				}
			}
		}

		private void loadSupportedTypeList()
		{
			foreach( var type in SupportedTypesRegistry.GetRegisteredTypes() )
			{
				SupportType( StorageType.PersonalLocal, type );
			}
		}

		private void checkConfigurationSections()
		{
			foreach( StorageType type in EnumHelper<StorageType>.Values )
			{
				try
				{
					loadConfiguration( type, false );
				}
				catch( LocalConfiguratorException e )
				{
					// A section that cannot be read is replaced by an empty table and written
					// back, dropping its stored values. This write is not suppressed, so its
					// failure escapes the constructor.
					_cachedConfiguration[ type ] = new Hashtable();
					saveConfiguration( type, false );

					if( ComponentHome<ILogger>.GetComponent().IsErrorEnabled )
					{
						ComponentHome<ILogger>.GetComponent().Error( string.Format( "Failed to check configuration for StorageType: {0}. Configuration for this type cleared.", type ), e );
					}
				}
			}
		}

		#region Static fields

		private const string PREFERENCES_DIRECTORY_PROPERTY_NAME = @"$property{QuareviaTraderPreferencesDirectory}";
		private const string XPATH_EXPRESSION_FOR_SECTIONS = "//configProvider";

		#endregion

		#region Instance fields

		private readonly IDictionary<StorageType, Hashtable> _cachedConfiguration;

		#endregion
	}
}
