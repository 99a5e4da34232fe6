namespace QUAREVIA.Framework.Core.ComponentsContract.Diagnostics.DataflowTracker
{
	/// <summary>
	/// Responsible for dataflow processing 
	/// </summary>
	public interface IDataflowProcessor
	{
		/// <summary>
		/// Receives dataflows for every section it is listed under by the configurator.
		/// </summary>
		void Process(Dataflow dataflow);
	}
}
