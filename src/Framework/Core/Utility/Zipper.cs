/*
 * Builds, lists, extracts and prunes zip archives through SharpZipLib's ZipFile. Archives can be
 * zipped from directory scans, from streams, from files spliced together, or from a flat list of
 * files. Extraction checks that every target path stays inside the target directory. Flat-list
 * zipping copies each file to a temporary directory before adding it, and unless structure is
 * preserved it flattens names with FlatListNameTransform. It finishes with a "_FileList_.txt"
 * report of each source and its entry name. Mask-based deletion later filters both that report and
 * the regular entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using QUAREVIA.Framework.Domain.DataContract.Exceptions;
using System.Text;
using System.Text.RegularExpressions;

namespace QUAREVIA.Framework.Core.Utility
	{
	public class Zipper
		{
		/// <summary>
		/// Exposes an existing stream to ZipFile.Add. Every GetSource call returns that same
		/// instance, and this class neither opens nor closes it.
		/// </summary>
		public class StreamDataSource : IStaticDataSource
			{
			private readonly Stream _stream;

			public StreamDataSource(Stream stream)
				{
				_stream = stream;
				}

			public Stream GetSource()
				{
				return _stream;
				}
			}

		/// <summary>
		/// The constructor copies the file into a new GUID-named folder under the system temp path,
		/// so the archive reads the copy rather than the source. Dispose closes the stream and
		/// removes that folder, so the archive must be committed before disposal.
		/// </summary>
		public class FileStreamDataSource : IDisposable
			{
			private readonly string _tempDirectoryPath;
			private readonly string _fileContentFullPath;

			private Stream _stream;

			public FileStreamDataSource(FileSystemInfo file)
				{
				FileInfo = file;
				var tempRootDirectoryPath = Path.GetTempPath();
				_tempDirectoryPath = Path.Combine(tempRootDirectoryPath, Guid.NewGuid().ToString());
				var fileContentDirectory = Directory.CreateDirectory(_tempDirectoryPath);
				_fileContentFullPath = Path.Combine(fileContentDirectory.FullName, file.Name);
				File.Copy(file.FullName, _fileContentFullPath);
				}

			public FileSystemInfo FileInfo
				{
				get; private set;
				}

			/// <summary>
			/// The stream is created once and reused, so every returned data source shares one
			/// stream and its position.
			/// </summary>
			public IStaticDataSource GetDataSource()
				{
				if (_stream == null)
					{
					_stream = CreateStream();
					}

				return new StreamDataSource(_stream);
				}

			/// <summary>
			/// Overridable source of the stream. The default opens the temp copy read-only and
			/// allows other handles to keep reading and writing it.
			/// </summary>
			protected virtual Stream CreateStream()
				{
				return new FileStream(_fileContentFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}

			public void Dispose()
				{
				if (_stream != null)
					{
					_stream.Close();
					_stream = null;
					}
				DirectoryUtil.DeleteDirectorySafe(_tempDirectoryPath);
				}
			}

		private const int BUFFER_SIZE = 64 * 1024;

		public const string REPORT_FILE_NAME = "_FileList_.txt";

		/// <summary>
		/// Reads from position 0 into an array sized to the stream's Length. Returns null when the
		/// stream cannot both read and seek.
		/// </summary>
		public static byte[] StreamToByteArray(Stream stream)
			{
			QUAREVIAUtils.VerifyArgumentNotNull(stream, "stream");

			if (stream.CanRead && stream.CanSeek)
				{
				int length = (int)stream.Length;
				byte[] bytes = new byte[length];
				stream.Seek(0, SeekOrigin.Begin);
				stream.Read(bytes, 0, length);
				return bytes;
				}

			return null;
			}

		/// <summary>
		/// Recursively zips everything under sourceDirectory, overwriting zipFileName. Entry names
		/// are relative to that directory.
		/// </summary>
		public static void ZipFromDirectory(string zipFileName, string sourceDirectory)
			{
			zipFilesToFile(zipFileName, sourceDirectory, null);
			}

		public static void ZipFromListToFile(string zipFileName, string sourceDirectory, IEnumerable<string> filesToAdd)
			{
			File.Delete(zipFileName);
			zipFilesToFile(zipFileName, sourceDirectory, filesToAdd);
			}

		/// <summary>
		/// Runs with reverse = true, so entries and report lines that match no mask are removed.
		/// </summary>
		public static long DeleteFilesFromArchiveExceptMask(string zipFilePath, string filesToSkipMasks)
			{
			return deleteFilesFromArchive(zipFilePath, filesToSkipMasks, true);
			}

		public static long DeleteFilesFromArchiveByMask(string zipFilePath, string filesToDeleteMasks)
			{
			return deleteFilesFromArchive(zipFilePath, filesToDeleteMasks, false);
			}

		/// <summary>
		/// Works in two phases. First, the report file's lines are tested with unanchored regexes,
		/// which match anywhere in a line such as "C:\x\a.log -&gt; a.log"; the report is deleted
		/// when no lines remain. Second, each regular entry's file name must match a mask
		/// completely. With mask "*.log" and reverse false, "dir/a.log" is deleted and
		/// "dir/a.log.txt" is kept. The return value is the archive's entry count after both
		/// commits.
		/// </summary>
		private static long deleteFilesFromArchive(string zipFilePath, string filesMasks, bool reverse)
			{
			// Regexes for full text matching - with ^ and $ symbols, e.g.:
			var fileMasksRegexesForFullMatch = CreateFileMasksRegexs(filesMasks, true);
			// Regexes for search tests - without ^ and $ symbols, e.g.:
			var fileMasksRegexes = CreateFileMasksRegexs(filesMasks, false);
			using (var zipArchive = new ZipFile(zipFilePath))
				{
				try
					{
					// Check up the report file:
					var reportEntryIndex = zipArchive.FindEntry(REPORT_FILE_NAME, true);
					if (reportEntryIndex >= 0)
						{
						var reportEntry = zipArchive[reportEntryIndex];
						var buffer = new byte[reportEntry.Size];
						StreamUtils.ReadFully(zipArchive.GetInputStream(reportEntry), buffer);
						var entryList = Encoding.Default.GetString(buffer).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
						var list = new List<string>(entryList);
						// Walks backwards so RemoveAt does not shift lines not yet visited.
						for (int i = list.Count - 1; i >= 0; i--)
							{
							// XOR with reverse: when reverse is false, matching lines go; when it
							// is true, non-matching lines go.
							if (isEntryMatch(list[i], fileMasksRegexes) ^ reverse)
								{
								list.RemoveAt(i);
								}
							}

						if (list.Count == 0)
							{
							zipArchive.BeginUpdate();
							zipArchive.Delete(reportEntry);
							commitUpdateAndPreserveAccessControl(zipArchive);
							}
						else
							{
							// Rejoins the kept lines with Encoding.Default and
							// Environment.NewLine, the same encoding and separator used to read
							// the report.
							var bytes = Encoding.Default.GetBytes(string.Join(Environment.NewLine, list.ToArray()));
							using (var memoryStream = new MemoryStream(bytes))
								{
								zipArchive.BeginUpdate();
								zipArchive.Add(new StreamDataSource(memoryStream), reportEntry.Name);
								commitUpdateAndPreserveAccessControl(zipArchive);
								}
							}
						}

					// Look up regular files in the arhive and delete those that match with the masks:
					bool sharpZipLibNamesTransformAlreadyChanged = false;
					// One update holds every deletion; it is committed once after the loop.
					zipArchive.BeginUpdate();
					foreach (ZipEntry zipEntry in zipArchive)
						{
						// The report was already handled in the first phase and is never deleted
						// here by mask.
						if (string.Compare(zipEntry.Name, REPORT_FILE_NAME, StringComparison.OrdinalIgnoreCase) != 0)
							{
							if (!sharpZipLibNamesTransformAlreadyChanged)
								{
								// Workaround to add backward slash support 
								// to delete a file from archive with files added by 1.7.*.
								if (zipEntry.Name.Contains(@"\"))
									{
									// The first entry whose name contains a backslash switches the
									// archive to WindowsNameTransform for the rest of the loop.
									// The flag stops the check from running again.
									zipArchive.NameTransform = new WindowsNameTransform();
									sharpZipLibNamesTransformAlreadyChanged = true;
									}
								}
							// Only the file-name part is tested, so a mask containing a directory
							// never matches here.
							if (isEntryMatch(Path.GetFileName(zipEntry.Name), fileMasksRegexesForFullMatch) ^ reverse)
								{
								zipArchive.Delete(zipEntry);
								}
							}
						}
					commitUpdateAndPreserveAccessControl(zipArchive);
					}
				catch
					{
					// Any failure aborts a pending update before rethrowing, so the archive is not
					// left with an open update.
					if (zipArchive.IsUpdating) zipArchive.AbortUpdate();
					throw;
					}

				return zipArchive.Count;
				}
			}

		/// <summary>
		/// Splits masks on ";", CRLF and LF and builds one case-insensitive regex per mask. A null
		/// string yields an empty list, which matches nothing. DeleteFilesFromArchiveByMask then
		/// removes nothing, while DeleteFilesFromArchiveExceptMask removes every entry and report
		/// line.
		/// </summary>
		public static IList<Regex> CreateFileMasksRegexs(string fileMasks, bool fullTextMatch)
			{
			var fileMasksRegexes = new List<Regex>();
			if (fileMasks != null)
				{
				var fileMasksArray = StringUtil.SplitAndTrim(fileMasks, new[] { ";", "\r\n", "\n" }, true);
				foreach (var fileMask in fileMasksArray)
					fileMasksRegexes.Add(fileMaskToRegex(fileMask, fullTextMatch));
				}

			return fileMasksRegexes;
			}

		/// <summary>
		/// Creates an instance so the protected, overridable CreateFileStreamDataSource is used.
		/// The result lists only files that were added successfully.
		/// </summary>
		public static IEnumerable<FileSystemInfo> ZipFromFlatListToFile(string targetZipFilePath, IEnumerable<FileSystemInfo> filesToAdd, bool throwException, bool preserveDirectoryStructure)
			{
			return new Zipper().ZipFromFlatListToFileInternal(targetZipFilePath, filesToAdd, throwException, preserveDirectoryStructure);
			}

		/// <summary>
		/// Thrown by ListFiles when the archive file does not exist.
		/// </summary>
		[Serializable]
		public class MissingZipFileException : QUAREVIAException
			{
			public MissingZipFileException()
				{
				}

			public MissingZipFileException(string message)
				: base(message)
				{
				}

			public MissingZipFileException(string message, Exception innerException)
				: base(message, innerException)
				{
				}
			}

		/// <summary>
		/// Thrown by verifyPathInsideDirectory when an entry would extract outside its target
		/// directory.
		/// </summary>
		[Serializable]
		public class ZipEntryNotInContainedInDirectory : QUAREVIAException
			{
			public ZipEntryNotInContainedInDirectory()
				{
				}

			public ZipEntryNotInContainedInDirectory(string message)
				: base(message)
				{
				}

			public ZipEntryNotInContainedInDirectory(string message, Exception innerException)
				: base(message, innerException)
				{
				}
			}

		/// <summary>
		/// Replaces any existing file with a new archive holding one entry, whose content is read
		/// from inputStream.
		/// </summary>
		public static void ZipFromStreamToFile(string zipFileName, string entryName, Stream inputStream)
			{
			QUAREVIAUtils.VerifyArgumentNotNull(inputStream, "inputStream");
			QUAREVIAUtils.Verify(inputStream.CanRead, "Error in Zipper. Can't read the input stream.");

			File.Delete(zipFileName);

			using (var zipFile = ZipFile.Create(zipFileName))
				{
				zipFile.BeginUpdate();
				zipFile.Add(new StreamDataSource(inputStream), entryName);
				zipFile.CommitUpdate();
				}
			}

		/// <summary>
		/// Each dictionary key becomes the entry name for its stream, and each entry is committed
		/// separately. Every stream is checked for readability before writing starts. The result is
		/// rewound to 0 so the caller reads the archive from its start.
		/// </summary>
		public static Stream ZipFromStreamsToStream(IDictionary<string, Stream> inputStreams)
			{
			QUAREVIAUtils.VerifyArgumentNotNull(inputStreams, "inputStream");
			foreach (var stream in inputStreams.Values)
				{
				QUAREVIAUtils.Verify(stream.CanRead, "Error in Zipper. Can't read the input stream.");
				}

			var outputStream = new MemoryStream();

			using (var zipFile = ZipFile.Create(outputStream))
				{
				foreach (var keyAndValue in inputStreams)
					{
					zipFile.BeginUpdate();
					zipFile.Add(new StreamDataSource(keyAndValue.Value), keyAndValue.Key);
					zipFile.CommitUpdate();
					}
				}

			QUAREVIAUtils.Verify(outputStream.CanSeek, "Error in Zipper. Can't seek in the output stream.");
			outputStream.Seek(0, SeekOrigin.Begin);

			return outputStream;
			}

		/// <summary>
		/// Concatenates the files into one stream, skipping any that do not exist, and stores the
		/// result as a single entry.
		/// </summary>
		public static void SpliceAndZipToFile(string zipFileName, string entryName, IEnumerable<string> filesToSplice)
			{
			QUAREVIAUtils.VerifyArgumentNotNull(filesToSplice, "filesToSplice");
			using (var stream = spliceFilesToStream(filesToSplice))
				ZipFromStreamToFile(zipFileName, entryName, stream);
			}

		public static byte[] ZipFromListToByteArray(string sourceDirectory, IEnumerable<string> filesToAdd)
			{
			using (var stream = zipFilesToMemoryStream(sourceDirectory, filesToAdd))
				return stream.ToArray();
			}

		public static string[] ListFiles(string zipFileName, string destinationPath)
			{
			if (!File.Exists(zipFileName))
				{
				throw new MissingZipFileException();
				}

			using (var stream = new FileStream(zipFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
				return ListFiles(stream, destinationPath);
				}
			}

		/// <summary>
		/// Nothing is extracted. Each non-directory entry name has "/" replaced by the platform
		/// separator and is combined with destinationPath. For example, "sub/a.txt" with "C:\out"
		/// gives "C:\out\sub\a.txt" on Windows.
		/// </summary>
		public static string[] ListFiles(Stream stream, string destinationPath)
			{
			QUAREVIAUtils.VerifyArgumentNotNull(stream, "stream");

			var filesList = new List<string>();

			using (var zipFile = new ZipFile(stream))
				{
				foreach (ZipEntry zipEntry in zipFile)
					{
					if (!zipEntry.IsDirectory)
						{
						filesList.Add(Path.Combine(destinationPath, zipEntry.Name.Replace('/', Path.DirectorySeparatorChar)));
						}
					}
				}

			return filesList.ToArray();
			}

		public static void UnzipToDirectory(string zipFileName, string targetDirectory)
			{
			using (var inputStream = new FileStream(zipFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				UnzipToDirectory(inputStream, targetDirectory);
			}

		/// <summary>
		/// When directoryInZipForExtraction is set, entries outside it are skipped and those inside
		/// are written relative to it. Every target is checked with verifyPathInsideDirectory
		/// before anything is written, so an entry such as "../x.txt" throws. Files already
		/// extracted by then stay on disk. Existing files are overwritten by File.Create.
		/// </summary>
		public static void UnzipToDirectory(Stream inputStream, string targetDirectory, string directoryInZipForExtraction = null)
			{
			if (!Directory.Exists(targetDirectory))
				{
				Directory.CreateDirectory(targetDirectory);
				}

			using (ZipFile zipFile = new ZipFile(inputStream))
				{
				foreach (ZipEntry zipEntry in zipFile)
					{
					var targetName = zipEntry.Name;

					if (!string.IsNullOrEmpty(directoryInZipForExtraction))
						{
						if (DirectoryUtil.PathStartsWith(zipEntry.Name, directoryInZipForExtraction))
							{
							targetName = DirectoryUtil.GetRelativePath(zipEntry.Name, directoryInZipForExtraction);
							}
						else
							{
							continue;
							}
						}
					string filePath = Path.Combine(targetDirectory, targetName);
					verifyPathInsideDirectory(targetDirectory, filePath, zipEntry.Name);
					if (zipEntry.IsDirectory)
						{
						Directory.CreateDirectory(filePath);
						}
					else
						{
						var fileInfo = new FileInfo(filePath);
						if (!fileInfo.Directory.Exists)
							{
							fileInfo.Directory.Create();
							}

						using (var fs = File.Create(fileInfo.FullName))
							{
							var buffer = new byte[BUFFER_SIZE];
							StreamUtils.Copy(zipFile.GetInputStream(zipEntry), fs, buffer);
							}
						}
					}
				}
			}

		/// <summary>
		/// Extracts only the first non-directory entry and returns its path. Returns null when the
		/// archive has no file entries.
		/// </summary>
		public static string UnzipMemoryStreamToFile(MemoryStream inputStream, string destinationPath)
			{
			if (!Directory.Exists(destinationPath))
				{
				Directory.CreateDirectory(destinationPath);
				}

			using (ZipFile zipFile = new ZipFile(inputStream))
				{
				foreach (ZipEntry zipEntry in zipFile)
					{
					if (!zipEntry.IsDirectory)
						{
						string filePath = Path.Combine(destinationPath, zipEntry.Name);
						verifyPathInsideDirectory(destinationPath, filePath, zipEntry.Name);
						var fileInfo = new FileInfo(filePath);
						if (!fileInfo.Directory.Exists)
							{
							fileInfo.Directory.Create();
							}

						using (var fs = File.Create(fileInfo.FullName))
							{
							var buffer = new byte[BUFFER_SIZE];
							StreamUtils.Copy(zipFile.GetInputStream(zipEntry), fs, buffer);
							}
						return filePath;
						}
					}
				}

			return null;
			}

		/// <summary>
		/// IsStreamOwner = false leaves the caller's stream open after disposal. Returns the full
		/// name of the first entry whose file-name part equals fileName, ignoring case, or null.
		/// </summary>
		public static string GetZipEntryName(Stream stream, string fileName)
			{
			QUAREVIAUtils.VerifyArgumentNotNull(stream, "stream");
			QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(fileName, "fileName");

			using (var zipFile = new ZipFile(stream) { IsStreamOwner = false })
				{
				foreach (ZipEntry zipEntry in zipFile)
					{
					if (StringComparer.InvariantCultureIgnoreCase.Equals(Path.GetFileName(zipEntry.Name), fileName))
						{
						return zipEntry.Name;
						}
					}
				}
			return null;
			}

		/// <summary>
		/// Throws if filesToAdd is empty and overwrites zipFilePath. Each file gets its own update:
		/// it is copied to temp, stamped with its last write time, added under its full path, and
		/// reported as "source -&gt; entry name". A failure either rethrows, or logs, writes an
		/// "Error" report line, aborts the open update and moves on. The report entry is added
		/// last.
		/// </summary>
		protected IEnumerable<T> ZipFromFlatListToFileInternal<T>(string zipFilePath, IEnumerable<T> filesToAdd, bool throwException, bool preserveDirectoryStructure) where T : FileSystemInfo
			{
			QUAREVIAUtils.VerifyArgument(!CollectionsUtil.IsEmpty(filesToAdd), "filesToAdd collection is empty.");

			var addedFiles = new List<T>();

			using (var fileStream = new FileStream(zipFilePath, FileMode.Create))
				{
				using (var zipStream = ZipFile.Create(fileStream))
					{
					var flatListNameTransform = new FlatListNameTransform();
					var zipEntryFactory = zipStream.EntryFactory as ZipEntryFactory;
					QUAREVIAUtils.VerifyNotNull(zipEntryFactory, "zipEntryFactory not initialized.");
					// Fixed timing makes the factory use FixedDateTime, which is set per file just
					// before each Add.
					zipEntryFactory.Setting = ZipEntryFactory.TimeSetting.Fixed;

					if (!preserveDirectoryStructure)
						{
						// Only the flat mode installs the transform. Otherwise the default name
						// transform keeps directory structure, and GetAddedEntryName is never
						// consulted.
						zipStream.NameTransform = flatListNameTransform;
						}

					var reportContent = new StringBuilder();

					foreach (var fileToAdd in filesToAdd)
						{
						try
							{
							using (FileStreamDataSource dataSource = CreateFileStreamDataSource(fileToAdd))
								{
								var fileName = fileToAdd.FullName;
								zipEntryFactory.FixedDateTime = fileToAdd.LastWriteTime;
								zipStream.BeginUpdate();
								zipStream.Add(dataSource.GetDataSource(), fileName);
								if (!preserveDirectoryStructure)
									{
									// Follows Add, since the transform records the entry name for
									// this full path while the entry is created.
									fileName = flatListNameTransform.GetAddedEntryName(fileName);
									}
								reportContent.AppendFormat("{0} -> {1}", fileToAdd.FullName, fileName).AppendLine();
								zipStream.CommitUpdate();

								addedFiles.Add(fileToAdd);
								}
							}
						catch (Exception e)
							{
							if (throwException)
								{
								throw;
								}

							Log.Warn(e, "Failed to add file to zip archive: {0}.", fileToAdd);
							// Failed files still appear in the report, so it lists both successes
							// and errors.
							reportContent.AppendFormat("{0} -> Error: {1}", fileToAdd, e.Message).AppendLine();

							if (zipStream.IsUpdating)
								{
								zipStream.AbortUpdate();
								}
							}
						}

					// Written with Encoding.Default, which is how deleteFilesFromArchive reads it
					// back.
					try
						{
						// Add report file:
						using (var stream = new MemoryStream(Encoding.Default.GetBytes(reportContent.ToString())))
							{
							zipStream.BeginUpdate();
							zipStream.Add(new StreamDataSource(stream), REPORT_FILE_NAME);
							zipStream.CommitUpdate();
							}
						}
					catch (Exception e)
						{
						if (throwException)
							{
							throw;
							}

						Log.Warn(e, "Failed to add file to zip archive: {0}.", REPORT_FILE_NAME);

						if (zipStream.IsUpdating)
							{
							zipStream.AbortUpdate();
							}
						}
					}
				}

			return addedFiles;
			}

		/// <summary>
		/// The default copies the file into a temp folder, which the caller's using block removes
		/// after the file's commit.
		/// </summary>
		protected virtual FileStreamDataSource CreateFileStreamDataSource(FileSystemInfo fileToAdd)
			{
			return new FileStreamDataSource(fileToAdd);
			}

		/// <summary>
		/// Returns the finished archive rewound to position 0.
		/// </summary>
		private static MemoryStream zipFilesToMemoryStream(string sourceDirectory, IEnumerable<string> filesToAdd)
			{
			var memoryStream = new MemoryStream();
			zipFilesToStream(memoryStream, sourceDirectory, filesToAdd);
			QUAREVIAUtils.Verify(memoryStream.CanSeek, "Error in Zipper. Can't seek in the splice stream.");
			memoryStream.Seek(0, SeekOrigin.Begin);

			return memoryStream;
			}

		/// <summary>
		/// Entry names are relative to sourceDirectory because the name transform strips its full
		/// path. With null filesToAdd, the whole directory is scanned recursively. Otherwise, each
		/// listed path's directory is scanned recursively using its file name as the filter, and
		/// only files whose path ends with that name are added.
		/// </summary>
		private static void zipFilesToStream(Stream outputStream, string sourceDirectory, IEnumerable<string> filesToAdd)
			{
			QUAREVIAUtils.VerifyArgumentNotNull(outputStream, "outputStream");
			QUAREVIAUtils.Verify(outputStream.CanWrite, "Can't write to the output stream.");

			using (var activeZipFile = ZipFile.Create(outputStream))
				{
				// Every file from every scan goes into this one update, which is committed once at
				// the end.
				activeZipFile.BeginUpdate();
				// Don't store directory at the root of sourceDirectory.
				activeZipFile.NameTransform = new ZipNameTransform(Path.GetFullPath(sourceDirectory));
				if (filesToAdd != null)
					{
					foreach (var sourceFileName in filesToAdd)
						{
						var sourceFileDirectory = Path.GetDirectoryName(Path.GetFullPath(sourceFileName));
						var filter = Path.GetFileName(sourceFileName);
						var scanner = new FileSystemScanner(filter);
						scanner.ProcessFile = (sender, args) =>
							{
							if (args != null && args.Name != null && args.Name.EndsWith(filter, StringComparison.InvariantCultureIgnoreCase))
								{
								activeZipFile.Add(args.Name);
								}
							};

						scanner.Scan(sourceFileDirectory, true /*recurse - include the children*/);
						}
					}
				else
					{
					var scanner = new FileSystemScanner(string.Empty);
					scanner.ProcessFile = (sender, args) =>
						{
						activeZipFile.Add(args.Name);
						};
					scanner.Scan(sourceDirectory, true /*recurse - include the children*/);
					}
				activeZipFile.CommitUpdate();
				}
			}

		private static void zipFilesToFile(string zipFileName, string sourceDirectory, IEnumerable<string> filesToAdd)
			{
			using (var outputStream = new FileStream(zipFileName, FileMode.Create))
				{
				zipFilesToStream(outputStream, sourceDirectory, filesToAdd);
				}
			}

		/// <summary>
		/// Files are concatenated in enumeration order, and missing ones are silently skipped. The
		/// stream is rewound so the zip entry is read from its first byte.
		/// </summary>
		private static Stream spliceFilesToStream(IEnumerable<string> filesToSplice)
			{
			var memoryStream = new MemoryStream();
			foreach (var fileToSplice in filesToSplice)
				{
				if (File.Exists(fileToSplice))
					{
					using (var fileStream = File.OpenRead(fileToSplice))
						{
						byte[] buffer = new byte[BUFFER_SIZE];
						StreamUtils.Copy(fileStream, memoryStream, buffer);
						}
					}
				}

			QUAREVIAUtils.Verify(memoryStream.CanSeek, "Error in Zipper. Can't seek in the splice stream.");
			memoryStream.Seek(0, SeekOrigin.Begin);

			return memoryStream;
			}

		/// <summary>
		/// Reads the archive's access rules before CommitUpdate and writes them back afterwards,
		/// with inheritance from the parent allowed. Where FileSecurity is unsupported, it only
		/// commits.
		/// </summary>
		private static void commitUpdateAndPreserveAccessControl(ZipFile zipFile)
			{
			// Preserve user and group rights if commit updated the file:
			System.Security.AccessControl.FileSecurity fileSecurity;
			try
				{
				fileSecurity = new System.Security.AccessControl.FileSecurity(zipFile.Name, System.Security.AccessControl.AccessControlSections.Access);
				}
			catch (PlatformNotSupportedException)
				{
				// No access control here (Mono): commit without it.
				zipFile.CommitUpdate();
				return;
				}
			zipFile.CommitUpdate();
			fileSecurity.SetAccessRuleProtection(isProtected: false, preserveInheritance: true);
			File.SetAccessControl(zipFile.Name, fileSecurity);
			}

		/// <summary>
		/// Escapes the mask, then turns "?" into "." and "*" into ".*". For example, "*.log"
		/// becomes ".*\.log", or "^.*\.log$" when fullTextMatch is true. Matching ignores case.
		/// </summary>
		private static Regex fileMaskToRegex(string fileMask, bool fullTextMatch)
			{
			var regexStr = Regex.Escape(fileMask).Replace(@"\?", ".").Replace(@"\*", ".*");
			if (fullTextMatch)
				{
				regexStr = string.Format("^{0}$", regexStr);
				}

			return new Regex(regexStr, RegexOptions.Compiled | RegexOptions.IgnoreCase);
			}

		/// <summary>
		/// Compares normalized full paths with trailing separators removed. Requiring the directory
		/// plus a separator as the prefix keeps "C:\out2\a" from counting as inside "C:\out". An
		/// empty directory means the current directory. Entry "../x.txt" under "C:\out" resolves to
		/// "C:\x.txt" and throws.
		/// </summary>
		private static void verifyPathInsideDirectory(string directory, string path, string entryName)
			{
			var directoryFullPath = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			var pathFullPath = Path.GetFullPath(path)
				.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
			if (!string.Equals(pathFullPath, directoryFullPath, StringComparison.OrdinalIgnoreCase)
				&& !pathFullPath.StartsWith(directoryFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
				{
				throw new ZipEntryNotInContainedInDirectory(string.Format("Zip entry '{0}' is not contained in the directory '{1}'.", entryName, directory));
				}
			}

		/// <summary>
		/// True as soon as any regex matches; an empty list always gives false.
		/// </summary>
		private static bool isEntryMatch(string entry, IEnumerable<Regex> regexs)
			{
			foreach (var regex in regexs)
				{
				if (regex.IsMatch(entry))
					{
					return true;
					}
				}
			return false;
			}
		}
	}
