namespace QUAREVIA.Framework.Domain.DataContract
{
	/// <summary>
	/// Provides assignment functionality.
	/// </summary>
	public interface IAssignable
	{
		/// <summary>
		/// Assigns passed object.
		/// </summary>
		void Assign(object obj);
	}
}
