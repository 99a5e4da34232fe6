using System.Collections.Generic;

namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
	/// <summary>
	/// DataflowTrackerConfigurator in <see cref="QUAREVIA.Framework.Core.Communication.Diagnostics.DataflowTracker"/>
	/// configures the collection of dataflow processors
	/// </summary>
	public interface IDataflowTrackerConfigurator
	{
		/// <summary>
		/// Gets the collection of sections
		/// </summary>
		IList<DataflowSection> GetSections();

		/// <summary>
		/// Gets the collection of processors for the specified section
		/// </summary>
		IList<IDataflowProcessor> GetSectionProcessors(DataflowSection section);
	}
}
