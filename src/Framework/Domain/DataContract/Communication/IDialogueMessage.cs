using System;

namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
	public interface IDialogueMessage : IIdentifiable, ISerializable
	{
		/// <summary>
		/// Gets response chain of client this.
		/// </summary>
		int[] ResponseChain { get; }
		/// <summary>
		/// Adds client ID to this request to response message
		/// </summary>
		/// <param name="clientROM"></param>
		void AddResponseRoute(int clientROM);
		uint MessageId { get; }
		int OriginatorSystemId { get; }
		/// <summary>
		/// The receive time is kept twice, once as a raw ulong and once as a UTC DateTime; each is
		/// set separately.
		/// </summary>
		ulong ReceiveTime { get; set; }
		DateTime ReceiveTimeUtc { get; set; }
		int ProcessingTimeMetric { get; set; }
	}
}
