/*
 * Dialogue message that adds the client ROM and login session Guid.
 */
using System;

namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
	public interface IRequestMessage : IDialogueMessage
	{
		int ClientROM { get; }
		Guid LoginSessionToken { get; }
	}
}
