namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// This is a generic interface for any components that can be started and stopped
	/// </summary>
	public interface IRunnableComponent : QUAREVIA.Trader.Core.ComponentFramework.IRunnableComponent
	{
		/// <summary>
		/// Starts the component.
		/// </summary>
		void Start();

		/// <summary>
		/// Stops the component
		/// </summary>
		void Stop();
	}
}
