/*
 * Exposes a value that a consumer subscribes to, with its request state, read either untyped or as
 * typed OutputData.
 */
using System;
namespace QUAREVIA.Market.Domain.Data.Output
{
	public interface ISubscribableValueOutput
	{
		object Value { get; }

		ValueRequestState State { get; }
		void Subscribe();

		void Unsubscribe();
	}

  public interface ISubscribableValueOutput<T> : ISubscribableValueOutput
		where T: IComparable<T>, IEquatable<T>
	{
    new OutputData<T> Value { get; }
	}
}
