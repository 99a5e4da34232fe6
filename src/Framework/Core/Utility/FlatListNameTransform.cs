/*
 * Maps file paths to zip entry names so that files added from different directories sit flat at
 * the archive root. Duplicate file names are numbered, and each full path is remembered so a
 * caller can later look up the entry name it was given. One instance's state covers every file
 * added while it is the archive's name transform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;

namespace QUAREVIA.Framework.Core.Utility
	{
	public class FlatListNameTransform : INameTransform
		{
		private readonly Dictionary<string, int> _addedFiles = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		private readonly Dictionary<string, string> _addedFilesNames = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

		public string TransformDirectory(string name)
			{
			var nameTransform = new ZipNameTransform();
			return nameTransform.TransformDirectory(name);
			}

		public string TransformFile(string name)
			{
			if (string.IsNullOrEmpty(name))
				{
				return string.Empty;
				}

			string entryName = name;
			if (Path.IsPathRooted(name))
				{
				var entryNameWithOnlyFileName = Path.GetFileName(name);
				entryName = entryNameWithOnlyFileName;
				int entryNameNumber;
				if (_addedFiles.TryGetValue(entryNameWithOnlyFileName, out entryNameNumber))
					{
					// Counting is per file name, ignoring case. The first "a.txt" stores 0 and
					// keeps its name, the next becomes "a (1).txt", and the third becomes "a
					// (2).txt".
					entryName = string.Format("{0} ({2}){1}", Path.GetFileNameWithoutExtension(entryNameWithOnlyFileName), Path.GetExtension(entryNameWithOnlyFileName), ++entryNameNumber);
					}

				_addedFiles[entryNameWithOnlyFileName] = entryNameNumber;
				_addedFilesNames[name] = entryName;
				}

			return entryName;
			}

		/// <summary>
		/// Returns the name TransformFile recorded for this full path. Non-rooted or unknown paths
		/// come back unchanged.
		/// </summary>
		public string GetAddedEntryName(string entryName)
			{
			string addedEntryName;
			if (_addedFilesNames.TryGetValue(entryName, out addedEntryName))
				{
				return addedEntryName;
				}

			return entryName;
			}
		}
	}
