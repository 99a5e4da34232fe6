namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
	/// <summary>
	/// Interface for DialogueMessage ID 
	/// </summary>
	public interface IIdentifiable
	{
		/// <summary>
		/// should return not NULL and should provide uniqness in SAME domain (sequence of messages)
		/// </summary>
		object GetKey();
	}
}
