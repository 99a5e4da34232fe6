namespace QUAREVIA.Framework.Core.ComponentsContract
{
	/// <summary>
	/// This interfaces is specific to any components that can be loaded and unloaded
	/// </summary>
	public interface ILoadableComponent
	{
		/// <summary>
		/// Loads the component. This must be taken care of prior
		/// to starting the component.
		/// </summary>
		void Load();

		/// <summary>
		/// Unloads the component
		/// </summary>
		void Unload();
	}
}
