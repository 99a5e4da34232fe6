namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	/// <summary>
	/// Provides last tranformation functionality
	/// </summary>
	public interface IObserverLastTransformation<T>
	{
		/// <summary>
		/// Performs last transformation
		/// </summary>
		/// <param name="previouslyTransformedLast">Last which was last for few last steps before</param>
		/// <param name="lastToTransform">Last which should be transformed before becomes last</param>
		T Transform(T previouslyTransformedLast, T lastToTransform);
	}
}
