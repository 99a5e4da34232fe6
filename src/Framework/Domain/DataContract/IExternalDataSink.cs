/*
 * Saves data under a source ID, either as a whole dictionary or one key/value pair.
 */
using System.Collections.Generic;

namespace QUAREVIA.Framework.Domain.DataContract
{
	public interface IExternalDataSink
	{
		void SaveData(string dataSourceID, Dictionary<string, object> data);
		void SaveData(string dataSourceID, string key, object value);
	}
}
