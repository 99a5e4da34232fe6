/*
 * Holds switches for testing enablement requests, loaded from a text file in the working
 * directory. ReloadValues makes sure the file exists by writing a fully commented template, turns
 * every switch off, reads the file, drops blank lines and lines starting with a semicolon, and
 * turns on each switch whose name exactly matches a remaining line. The loaded set is logged only
 * when it differs from the previous load. Because ReloadValues is conditional on DEBUG, its calls
 * are removed from builds without that symbol, and the switches then change only through their
 * setters or TurnOff.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using Microsoft.Practices.ObjectBuilder2;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
	static class EnablementsRequestTestingParameters
	{
		public static bool IgnoreAdditionalInstrumentEnablements { get; set; }
		public static bool BrokenAdditionalInstrumentEnablements { get; set; }
		public static bool IgnoreAdditionalOrderEnablements { get; set; }
		public static bool BrokenAdditionalOrderEnablements { get; set; }
		public static bool DelayedOrderEnablements { get; set; }
		public static bool IgnoreInitialAllowedInstrumentEnablements { get; set; }
		public static bool IgnoreInitialOrderPlacementEnablements { get; set; }
		public static bool IgnoreInitialMarketDataEnablements { get; set; }
		public static bool IgnoreInitialContractRootSettings { get; set; }
		public static bool BrokenInitialAllowedInstrumentEnablements { get; set; }
		public static bool BrokenInitialOrderPlacementEnablements { get; set; }
		public static bool BrokenInitialMarketDataEnablements { get; set; }
		public static bool BrokenInitialContractRootSettings { get; set; }
		public static bool IgnoreAdditionalInterfaceEnablements { get; set; }

		/// <summary>
		/// Calls to this method are compiled only when the calling code defines DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		public static void ReloadValues()
		{
			createFile();

			// Resetting first means a line removed from the file turns its switch off on the next
			// reload.
			TurnOff();

			string content;
			try
			{
				//Read load values
				FileMode fileMode = FileMode.OpenOrCreate;
				FileAccess access = FileAccess.Read;
				// OpenOrCreate creates an empty file if it disappeared after createFile, and all
				// switches then stay off.
				FileStream fileStream = File.Open(FILE_NAME, fileMode, access);
				using (var textReader = new StreamReader(fileStream))
				{
					content = textReader.ReadToEnd();
				}
			}
			catch (Exception e)
			{
				// On a read failure the content is treated as empty, so every switch stays off
				// after TurnOff.
				content = string.Empty;
				ComponentHome<ILogger>.GetComponent().Error("EnablementsRequestTestingParameters problems with ReloadValues.", e);
			}

			//Remove empty lines and comments
			var lines =
				content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).Where(
					line => !line.StartsWith(SEMICOLON)).ToList();
			// Sorting makes the logged text independent of line order, so reordering the file does
			// not trigger another log entry.
			lines.Sort(StringComparer.InvariantCulture);
			string loadedLinesForOutput = lines.JoinStrings(COMMA);

			//Cache result (for not often output to log)
			if (_cachedParams != loadedLinesForOutput)
			{
				ComponentHome<ILogger>.GetComponent().Warn("EnablementsRequestTestingParameters params loaded: " + loadedLinesForOutput);
				_cachedParams = loadedLinesForOutput;
			}

			//Set values
			foreach (string line in lines)
			{
				// Matching is exact and case-sensitive; unknown or misspelled names are ignored
				// silently.
				switch (line)
				{
					case "IgnoreAdditionalInstrumentEnablements":
						IgnoreAdditionalInstrumentEnablements = true;
						break;
					case "BrokenAdditionalInstrumentEnablements":
						BrokenAdditionalInstrumentEnablements = true;
						break;
					case "IgnoreAdditionalOrderEnablements":
						IgnoreAdditionalOrderEnablements = true;
						break;
					case "BrokenAdditionalOrderEnablements":
						BrokenAdditionalOrderEnablements = true;
						break;
					case "DelayedOrderEnablements":
						DelayedOrderEnablements = true;
						break;
					case "IgnoreInitialAllowedInstrumentEnablements":
						IgnoreInitialAllowedInstrumentEnablements = true;
						break;
					case "IgnoreInitialOrderPlacementEnablements":
						IgnoreInitialOrderPlacementEnablements = true;
						break;
					case "IgnoreInitialMarketDataEnablements":
						IgnoreInitialMarketDataEnablements = true;
						break;
					case "IgnoreInitialContractRootSettings":
						IgnoreInitialContractRootSettings = true;
						break;
					case "BrokenInitialAllowedInstrumentEnablements":
						BrokenInitialAllowedInstrumentEnablements = true;
						break;
					case "BrokenInitialOrderPlacementEnablements":
						BrokenInitialOrderPlacementEnablements = true;
						break;
					case "BrokenInitialMarketDataEnablements":
						BrokenInitialMarketDataEnablements = true;
						break;
					case "BrokenInitialContractRootSettings":
						BrokenInitialContractRootSettings = true;
						break;
					case "IgnoreAdditionalInterfaceEnablements":
						IgnoreAdditionalInterfaceEnablements = true;
						break;
				}
			}
		}

		/// <summary>
		/// Resets all fourteen switches; ReloadValues depends on this before it applies the file.
		/// </summary>
		public static void TurnOff()
		{
			IgnoreAdditionalInstrumentEnablements = false;
			BrokenAdditionalInstrumentEnablements = false;
			IgnoreAdditionalOrderEnablements = false;
			BrokenAdditionalOrderEnablements = false;
			DelayedOrderEnablements = false;
			IgnoreInitialAllowedInstrumentEnablements = false;
			IgnoreInitialOrderPlacementEnablements = false;
			IgnoreInitialMarketDataEnablements = false;
			IgnoreInitialContractRootSettings = false;
			BrokenInitialAllowedInstrumentEnablements = false;
			BrokenInitialOrderPlacementEnablements = false;
			BrokenInitialMarketDataEnablements = false;
			BrokenInitialContractRootSettings = false;
			IgnoreAdditionalInterfaceEnablements = false;
		}

		private static void createFile()
		{
			try
			{
				// An existing file is never overwritten, so edits to it survive restarts.
				if (File.Exists(FILE_NAME)) { return; }
				//Prepare to open the file for creation
				FileMode fileMode = FileMode.Create;
				FileAccess access = FileAccess.Write;
				FileStream fileStream = File.Open(FILE_NAME, fileMode, access);
				using (var textWriter = new StreamWriter(fileStream))
				{
					textWriter.Write(DEFAULT_CONTENT);
				}
			}
			catch (Exception e)
			{
				ComponentHome<ILogger>.GetComponent().Error("EnablementsRequestTestingParameters problems with CreateFile.", e);
			}
		}

		#region Constants and static fields

		private static string _cachedParams = string.Empty;
		/// <summary>
		/// A relative name, so it resolves against the process's current working directory.
		/// </summary>
		private const string FILE_NAME = "enablements.params";
		private const string COMMA = ",";
		private const string SEMICOLON = ";";
		/// <summary>
		/// Every entry is commented out, so a freshly created file turns nothing on; the two
		/// ContractRootSettings switches are not listed but still work if added by name.
		/// </summary>
		private static readonly string DEFAULT_CONTENT =
			";  Semicolon used as symbol for comment" + Environment.NewLine
			+ ";  Uncomment following parameters to enable testing feature." + Environment.NewLine
			+ Environment.NewLine + ";IgnoreAdditionalInterfaceEnablements" + Environment.NewLine
			+ Environment.NewLine + ";IgnoreAdditionalInstrumentEnablements" + Environment.NewLine
			+ ";BrokenAdditionalInstrumentEnablements" + Environment.NewLine
			+ Environment.NewLine + ";IgnoreAdditionalOrderEnablements" + Environment.NewLine
			+ ";BrokenAdditionalOrderEnablements" + Environment.NewLine
			+ Environment.NewLine + ";DelayedOrderEnablements" + Environment.NewLine
			+ Environment.NewLine + ";IgnoreInitialAllowedInstrumentEnablements" + Environment.NewLine
			+ ";IgnoreInitialOrderPlacementEnablements" + Environment.NewLine
			+ ";IgnoreInitialMarketDataEnablements" + Environment.NewLine
			+ Environment.NewLine + ";BrokenInitialAllowedInstrumentEnablements" + Environment.NewLine
			+ ";BrokenInitialOrderPlacementEnablements" + Environment.NewLine
			+ ";BrokenInitialMarketDataEnablements";

		#endregion
	}
}
