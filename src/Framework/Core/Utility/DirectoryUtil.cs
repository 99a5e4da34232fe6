/*
 * Static file-system helpers that work on path strings: relative-path math with case-insensitive
 * prefix checks, recursive listing of files and folders, deletion that clears the read-only bit
 * first, age-based cleanup, and whole-tree copy or move. Listing helpers return an empty array
 * when the folder is missing or enumeration throws, instead of passing the error on. Deletion
 * helpers recurse through GetFileSystemEntries and delete files one by one. Copy and move share
 * one routine that empties the target, keeps each file's relative location, and creates subfolders
 * as needed. The only shared state is the readonly separator strings and the access-time comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace QUAREVIA.Framework.Core.Utility
{
	public static class DirectoryUtil
    {
		public static readonly string AllFilesWildCard = "*";
        /// <summary>
        /// One-character strings so that EndsWith(string) can test for either the primary or the
        /// alternate separator.
        /// </summary>
        private static readonly string _directorySeparator = new String(Path.DirectorySeparatorChar, 1);
        private static readonly string _altDirectorySeparator = new String(Path.AltDirectorySeparatorChar, 1);

        public static string GetRelativePath(string path, string rootDir)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(rootDir, "rootDir");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(path, "path");

            // Adding the trailing separator means the returned tail has no leading separator, e.g.
            // path "C:\a\b\c.txt" with rootDir "C:\a" gives root "C:\a\", length 5, result
            // "b\c.txt".
            rootDir = EnsureSlashAtTheEnd(rootDir);
            QUAREVIAUtils.Verify(PathStartsWith(path, rootDir), "path '{0}' is not a sub-path of rootDir '{1}'", path, rootDir);
            return path.Substring(rootDir.Length);
        }

        public static bool PathStartsWith(string path, string rootPath)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(rootPath, "rootPath");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(path, "path");

            // The trailing separator stops "C:\ab\x" from matching root "C:\a"; it also means a
            // path equal to the root without its final separator, e.g. "C:\a", returns false.
            rootPath = EnsureSlashAtTheEnd(rootPath);
            return path.ToLowerInvariant().StartsWith(rootPath.ToLowerInvariant());
        }

		public static IList<string> GetFiles(string root)
        {
            return GetFilteredFiles(root, AllFilesWildCard);
        }
        public static IList<string> GetFilteredFiles(string root, string filter)
        {
            if (root == null)
                throw new ArgumentNullException("root");
            if (filter == null)
                throw new ArgumentNullException("filter");
            if (!Directory.Exists(root))
                throw new ArgumentException(string.Format("directory \"{0}\" does not exist", root), "directoryName");

            // First gathers every folder in the tree, then lists matching files in each one, so
            // the filter applies only to file names.
            return getFilteredFileList(getDirectoryList(root), filter);
        }
        public static IList<string> GetFilteredFilesInOrderOfAccessTime(string root, string filter)
        {
            if (root == null)
                throw new ArgumentNullException("root");
            if (filter == null)
                throw new ArgumentNullException("filter");

            // The result is oldest access time first, using the same filtered list
            // GetFilteredFiles builds.
            return sortFileListByAccessTime(GetFilteredFiles(root, filter));
        }

        public static string EnsureSlashAtTheEnd(string path)
        {
            // An empty string gets the separator appended.
            return path.EndsWith(_directorySeparator) || path.EndsWith(_altDirectorySeparator) ? 
                path : path + Path.DirectorySeparatorChar;
        }

        public static void EnsureDirectoryExists(string directory)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(directory, "directory");

            if (Directory.Exists(directory))
                return;
            Directory.CreateDirectory(directory);
        }

		public static void DeleteObsoleteFilesSafe(string directory, TimeSpan uptodateThreshold)
		{
			// A file is removed when its last write is older than now minus the threshold, e.g. a
			// 7-day threshold deletes files not written in the past week; a failure on one file is
			// logged and the loop goes on.
			QUAREVIAUtils.VerifyArgument(uptodateThreshold > TimeSpan.Zero, "'uptodateThreshold' must be positive.");
			var latestAllowedTimeUtc = DateTime.UtcNow - uptodateThreshold;

			var files = GetDirectoryFilesSafe(directory, AllFilesWildCard, SearchOption.AllDirectories);
			foreach (var filePath in files)
			{
				try
				{
					var lastWriteTimeUtc = File.GetLastWriteTimeUtc(filePath);
					if (lastWriteTimeUtc < latestAllowedTimeUtc)
						DeleteFileSafe(filePath);
				}
				catch (Exception ex)
				{
					Log.Warn(ex, "Failed to delete file '{0}'.", filePath);
				}
			}
		}

        public static string[] GetDirectoryFilesSafe(string path)
        {
            return GetDirectoryFilesSafe(path, AllFilesWildCard);
        }
        public static string[] GetDirectoryFilesSafe(string path, string searchPattern)
        {
            return GetDirectoryFilesSafe(path, searchPattern, SearchOption.TopDirectoryOnly);
        }
        public static string[] GetDirectoryFilesSafe(string path, SearchOption searchOption)
        {
            return GetDirectoryFilesSafe(path, AllFilesWildCard, searchOption);
        }
        public static string[] GetDirectoryFilesSafe(string path, string searchPattern, SearchOption searchOption)
        {
            // A missing path falls through to the empty array.
            if (Directory.Exists(path))
            {
                try
                {
                    switch (searchOption)
                    {
                        case SearchOption.TopDirectoryOnly:
                            return Directory.GetFiles(path, searchPattern);

                        // Files at this level come first, then each subfolder's files; the pattern
                        // filters file names only, and every subfolder is visited. If listing
                        // fails at this level, everything gathered here is dropped; a failure
                        // inside a subfolder loses only that subtree.
                        case SearchOption.AllDirectories:
                            var files = new List<string>();
                            files.AddRange(Directory.GetFiles(path, searchPattern));
                            foreach (var directory in Directory.GetDirectories(path))
                                files.AddRange(GetDirectoryFilesSafe(directory, searchPattern, searchOption));
                            return files.ToArray();

                        default:
                            // If Verify does not throw, the break leads to the empty array.
                            QUAREVIAUtils.Verify(false, "Unknown search option: {0}.", searchOption);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.Debug(e, "Failed to get directory content: {0}.", path);
                }
            }
            return new string[0];
        }

        public static string[] GetDirectoriesSafe(string path)
        {
            return GetDirectoriesSafe(path, AllFilesWildCard);
        }
        public static string[] GetDirectoriesSafe(string path, string searchPattern)
        {
            return GetDirectoriesSafe(path, searchPattern, SearchOption.TopDirectoryOnly);
        }
        public static string[] GetDirectoriesSafe(string path, SearchOption searchOption)
        {
            return GetDirectoriesSafe(path, AllFilesWildCard, searchOption);
        }
        public static string[] GetDirectoriesSafe(string path, string searchPattern, SearchOption searchOption)
        {
            if (Directory.Exists(path))
            {
                try
                {
                    switch (searchOption)
                    {
                        case SearchOption.TopDirectoryOnly:
                            return Directory.GetDirectories(path, searchPattern);

                        // The pattern filters which folders are returned, but recursion goes into
                        // every subfolder, so pattern "bin" finds both a\bin and a\x\bin even when
                        // x does not match.
                        case SearchOption.AllDirectories:
                            var files = new List<string>();
                            files.AddRange(Directory.GetDirectories(path, searchPattern));
                            foreach (var directory in Directory.GetDirectories(path))
                                files.AddRange(GetDirectoriesSafe(directory, searchPattern, searchOption));
                            return files.ToArray();

                        default:
                            QUAREVIAUtils.Verify(false, "Unknown search option: {0}.", searchOption);
                            break;
                    }
                }
                catch (Exception e)
                {
                    Log.Debug(e, "Failed to get directory content: {0}.", path);
                }
            }
            return new string[0];
        }

		public static void DeleteFileSafe(string path)
		{
		    if (!File.Exists(path))
		        return;
            // File.Delete refuses read-only files, so the attribute is cleared first.
            clearReadOnlyAttribute(path);

            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
                // workaround for file access delays on mapped network drives
                Thread.Sleep(1000);
                // A second IOException is not caught and reaches the caller.
                File.Delete(path);
            }
        }

        public static void DeleteFilesSafe(IEnumerable<string> paths)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(paths, "paths");

            foreach (var path in paths)
                DeleteFileSafe(path);
        }

		/// <summary>
		/// Unlike DeleteFileSafe, this leaves the read-only bit alone and logs any failure instead
		/// of throwing.
		/// </summary>
		public static void TryDeleteFile(string path)
        {
            try
            {
                if ( File.Exists( path ) )
                    File.Delete( path );
            }
            catch (Exception e)
            {
                Log.Warn( e, "Failed to delete file: {0}.", path );
            }
        }

        public static void DeleteDirectorySafe(string path)
        {
            if (!Directory.Exists(path))
                return;

            // Files are deleted one by one through DeleteFileSafe so each has its read-only bit
            // cleared. The final recursive Directory.Delete then removes the emptied folders.
            // Errors from file deletion propagate.
            clearReadOnlyAttribute(path);
            foreach (string item in Directory.GetFileSystemEntries(path))
            {
                if (Directory.Exists(item))
                    DeleteDirectorySafe(item);
                else
                    DeleteFileSafe(item);
            }
            Directory.Delete(path, true);
        }
        public static void DeleteDirectoriesSafe(IEnumerable<string> paths)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(paths, "paths");

            foreach (var path in paths)
                DeleteDirectorySafe(path);
        }

        /// <summary>
        /// The signature matches File.Copy(string, string) and File.Move(string, string), so those
        /// method groups can be passed directly.
        /// </summary>
        public delegate void CopyMoveFileDelegate(string sourceFileName, string targetFileName);

        /// <summary>
        /// A null list means every file under sourceDir, recursively.
        /// </summary>
        public static void CopyDirectoryContent(string sourceDir, string targetDir, string[] filesToCopy = null)
        {
            copyOrMoveDirectoryContent(sourceDir, targetDir, filesToCopy, File.Copy);
        }

		public static void MoveDirectoryContent(string sourceDir, string targetDir, string[] filesToMove)
		{
			copyOrMoveDirectoryContent(sourceDir, targetDir, filesToMove, File.Move);
		}

		public static bool IsDirectoryEmptySafe(string path)
		{
            // Null, empty or missing paths count as empty, as does a folder whose listing throws.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return true;

            try
            {
                return Directory.GetFiles(path).Length == 0 && Directory.GetDirectories(path).Length == 0;
            }
            catch ( Exception e )
            {
                Log.Debug( e, "Failed to get contents of directory: {0}.", path );
                return true;
            }
        }

#region private helper methods
		/// <summary>
		/// Breadth-first walk: the index loop rechecks Count, so folders appended during the walk
		/// are visited in turn. E.g. root r with r\a and r\b gives [r, r\a, r\b] after step 0; step
		/// 1 then adds r\a's children. Only DirectoryNotFoundException is caught.
		/// </summary>
		private static IList getDirectoryList(string root)
		{
			var directoryList = new ArrayList {root};
		    for (int i = 0; directoryList.Count > i; ++i )
            {
                var nextRoot = (string)directoryList[i];
                try
                {
                    directoryList.AddRange(Directory.GetDirectories(nextRoot));
                }
                catch (DirectoryNotFoundException ex)
                {
                    Log.Error(ex, @"directory '{0}' was removed while enumerating subdirectories of {1}.", nextRoot, root);
                }
            }
			return directoryList;
		}

		/// <summary>
		/// Orders by last access time, earliest first, and breaks ties by full name, so it returns
		/// 0 only for the same name; SortedList keys stay distinct, and a repeated path overwrites
		/// its own entry.
		/// </summary>
		private class FileLastAccessedComparer : IComparer<FileInfo>
		{
			public int Compare(FileInfo f1, FileInfo f2)
		    {
                var t = f1.LastAccessTime - f2.LastAccessTime;
                if (t.Ticks < 0)
                    return -1;
                if (t.Ticks > 0)
                    return 1;
                return f1.FullName.CompareTo(f2.FullName);
		    }
		}
		private static readonly FileLastAccessedComparer _lastAccessedComparer = new FileLastAccessedComparer();

		/// <summary>
		/// Lists only the top level of each folder; the recursion was already done by
		/// getDirectoryList.
		/// </summary>
		private static IList<string> getFilteredFileList(IList directories, string filter)
		{
			var files = new List<string>();
			foreach (string directory in directories)
			{
				try
				{
					files.AddRange(Directory.GetFiles(directory, filter));
				}
				catch (DirectoryNotFoundException ex)
				{
					Log.Error(ex, @"directory '{0}' cannot be found.", directory);
				}
			}

			return files;
		}

		private static IList<string> sortFileListByAccessTime(IList<string> files)
		{
		    // SortedList keeps its values in comparer order, so the returned list runs from the
		    // least recently accessed file to the most recent.
		    var fileMap = new SortedList<FileInfo, string>(_lastAccessedComparer);
		    foreach (var file in files)
		    {
		        try
		        {
		            fileMap[new FileInfo(file)] = file; // overrides existing entries, doesn't throw exception
		        }
		        catch (FileNotFoundException)
		        {
		            // file could have been deleted right after GetFiles, simple ignore this, no sense to crash
		        }
		    }
		    return new List<string>(fileMap.Values);
		}

        private static void copyOrMoveDirectoryContent(string sourceDir, string targetDir, string[] filesToCopyMove, CopyMoveFileDelegate copyMoveFileDelegate)
        {
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(sourceDir, "sourceDir");
            QUAREVIAUtils.VerifyArgumentNotNullOrEmpty(targetDir, "targetDir");
            QUAREVIAUtils.VerifyArgumentNotNull(copyMoveFileDelegate, "copyMoveFileDelegate");

            // With no source folder nothing happens, and the target is left untouched.
            if (!Directory.Exists(sourceDir))
                return;

            // delete old destination directory to empty target directory
            if (Directory.Exists(targetDir) )
                DeleteDirectorySafe(targetDir);

            // no files specified - copying/moving all files from source directory
            if (filesToCopyMove == null)
                filesToCopyMove = GetDirectoryFilesSafe(sourceDir, AllFilesWildCard, SearchOption.AllDirectories);

            foreach (var sourceFilePath in filesToCopyMove)
            {
                // Files outside sourceDir are checked here, ignoring case.
                QUAREVIAUtils.Verify(sourceFilePath.ToLowerInvariant().StartsWith(sourceDir.ToLowerInvariant()),
                    "File '{0}' doesn't belong to the source directory '{1}'.", sourceFilePath, sourceDir);

                var relativeSourceFilePath = GetRelativePath(sourceFilePath, sourceDir);
                // E.g. sourceDir "C:\s", file "C:\s\x\f.txt", targetDir "D:\t" gives relative
                // "x\f.txt", target "D:\t\x\f.txt", and folder "D:\t\x" is created if needed.
                var targetFilePath = Path.Combine(targetDir, relativeSourceFilePath);
                var targetFileDirectory = Path.GetDirectoryName(targetFilePath);
                if (!Directory.Exists(targetFileDirectory))
                    Directory.CreateDirectory(targetFileDirectory);
                try
                {
                    // A failure on one file is logged and the remaining files are still processed.
                    copyMoveFileDelegate(sourceFilePath, targetFilePath);
                }
                catch (Exception e)
                {
                    Log.Warn(e, "Failed to copy file: {0}.", sourceFilePath);
                }
            }
        }

		private static void clearReadOnlyAttribute(string path)
		{
			var fileAttributes = File.GetAttributes(path);
			if ((fileAttributes & FileAttributes.ReadOnly) == 0)
				return;
			// Only the ReadOnly bit is removed, e.g. ReadOnly|Archive becomes Archive; attributes
			// are written only when that bit is set. Directories are handled too, as
			// DeleteDirectorySafe relies on.
			File.SetAttributes(path, fileAttributes & ~FileAttributes.ReadOnly);
		}
#endregion
	}
}
