namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
	/// <summary>
	/// Routes come off the end of the chain, so they unwind in reverse order of AddResponseRoute.
	/// </summary>
	public interface IResponseMessage : IDialogueMessage
	{
		/// <summary>
		/// Returns last ClientROM and removes it from response chain.
		/// </summary>
		/// <returns>ClientROM value of removed item.</returns>
		int PopResponseRoute();
	}
}
