namespace QUAREVIA.Trader.Brand
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Provides path conversation in order to retrieve real file/folder path from the template.
    /// </summary>
    public static class PathConverter
    {
        private const string ORGANIZATION = "[Organization]";
        private const string APPLICATION_NAME = "[ApplicationName]";
        private static readonly IDictionary<string, string> _placeHolders;

        /// <summary>
        /// Reading these values runs BrandInfo's static constructor. A null value makes
        /// StringBuilder.Replace remove the placeholder.
        /// </summary>
        static PathConverter()
        {
            _placeHolders = new Dictionary<string, string>
            {
                {ORGANIZATION, BrandInfo.Manufacturer},
                {APPLICATION_NAME, BrandInfo.ApplicationName}
            };
        }

        /// <summary>
        /// Converts path template into acceptable file system path. If special folder tag 
        /// like [LocalApplicationData] is used, resulting file system path will be relative
        /// to retrieved special folder.
        /// </summary>
        /// <param name="pathTemplate">Path template.</param>
        /// <returns>Real file system path.</returns>
        /// <exception cref="ArgumentNullException">if <paramref name="pathTemplate"/> is <c>null</c> or empty.</exception>
        public static string Convert(string pathTemplate)
        {
            if (string.IsNullOrEmpty(pathTemplate))
            {
                throw new ArgumentNullException("pathTemplate");
            }
            // Brand placeholders are replaced before special folders. Example:
            // "[LocalApplicationData]\[Organization]\[ApplicationName]\Logs" resolves under the
            // local application data folder.
            return Path.GetFullPath(replaceSpecialFolder(replacePredefinedPlaceholders(pathTemplate)));
        }

        private static string replacePredefinedPlaceholders(string pathTemplate)
        {
            StringBuilder result = new StringBuilder(pathTemplate);
            foreach (KeyValuePair<string, string> pair in _placeHolders)
            {
                result.Replace(pair.Key, pair.Value);
            }
            return result.ToString();
        }

        private static string replaceSpecialFolder(string pathTemplate)
        {
            // Only the first special folder tag found, in enum order, is replaced.
            foreach (Environment.SpecialFolder specialFolder in Enum.GetValues(typeof (Environment.SpecialFolder)))
            {
                string specialFolderPlaceHolder = string.Format("[{0}]", specialFolder);
                if (pathTemplate.IndexOf(specialFolderPlaceHolder) >= 0)
                {
                    string specialFolderPath = Environment.GetFolderPath(specialFolder);
                    return pathTemplate.Replace(specialFolderPlaceHolder, specialFolderPath);
                }
            }
            // Without a special folder tag, the directories are dropped and only the file name is
            // placed under the application base directory.
            string fileName = Path.GetFileName(pathTemplate);
            return Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, fileName);
        }
    }
}
