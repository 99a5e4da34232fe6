/*
 * Holds the ordered auth service URLs used for failover, built either from a string collection or
 * from a configuration section's url elements. Null, empty and malformed entries are skipped, and
 * the constructor throws when no URL remains. Callers read and set the active position through
 * CurrentUrlIndex and step through the list with GetNextUrlIndex, which wraps around.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{	
	public sealed class FailoverUrlList : IConfigurationSectionHandler
	{
		const string TAG_NAME = @"url";

		private readonly List<Uri> _uriList;

        private readonly object _syncLock = new object();
		
		private int _currentIndex;

		public FailoverUrlList(ICollection<string> urls)
        {
            // A null or empty input throws EmptyAuthServiceList, which is separate from the
            // IncorrectAuthServiceList thrown when every entry is unusable.
            if (urls == null || urls.Count == 0)
                throw AuthServiceException.EmptyAuthServiceList;
            List<Uri> list = new List<Uri>();
            foreach (var url in urls)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        list.Add(new Uri(url));
                        AuthServiceErrorLoggingUtility.LogInfo("Failover URL list - added url: {0}", url);
                    }
                    catch (UriFormatException e)
                    {
						AuthServiceErrorLoggingUtility.LogError(string.Format("Incorrectly formatted auth service url: {0}. Error - {1}", url, e.Message));
                        // A malformed URL is logged and dropped, and the rest of the list is still
                        // built.
                        continue;
                    }
                }
            }
            if (list.Count > 0)
            {
                _uriList = list;
                _currentIndex = 0;
            }
            else
                throw AuthServiceException.IncorrectAuthServiceList;
        }

	    /// <summary>
	    /// Leaves _uriList null; this instance is only useful for calling Create, which returns a
	    /// fully built list.
	    /// </summary>
	    public FailoverUrlList()
	    {
	    }

		public object Create(object parent, object configContext, XmlNode section)
		{
			// Only url child elements of the section are read, and each one's inner text is used
			// as a URL.
			var nodeList = section.SelectNodes(TAG_NAME);

			var container = new string[nodeList.Count];

			for (var i = 0; i < nodeList.Count; ++i)
			{
				container[i] = nodeList[i].InnerText;
			}

            return new FailoverUrlList(container);
		}

        public Uri this[int index]
        {
            get { return _uriList[index]; }
        }
		
		/// <summary>
		/// Reads and writes of the index are locked, but the indexer and GetNextUrlIndex do not
		/// lock.
		/// </summary>
		public int CurrentUrlIndex
		{
			get
			{
                lock (_syncLock)
				{
					return _currentIndex;
				}
			}

			set
			{
                lock (_syncLock)
				{
					_currentIndex = value;
				}
			}
		}

        /// <summary>
        /// Example with three URLs: index 1 gives 2 and index 2 wraps to 0; no bounds check is
        /// applied.
        /// </summary>
        public int GetNextUrlIndex(int index)
        {
            return index == _uriList.Count -1 ? 0 : ++index;
        }
	}
}
