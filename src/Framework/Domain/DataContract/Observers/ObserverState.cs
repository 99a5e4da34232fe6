/*
 * Pairs an observer status with a description, both fixed at construction; the text form is
 * "Status: Description", for example "X: text".
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public sealed class ObserverState
	{
		public ObserverState(ObserverStatus status, string description)
		{
			Status = status;
			Description = description;
		}

		public ObserverStatus Status { get; private set; }

		public string Description { get; private set; }

		public override string ToString()
		{
			return Status + ": " + Description;
		}
	}
}
