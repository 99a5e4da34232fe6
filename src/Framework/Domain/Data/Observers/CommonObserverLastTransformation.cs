using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
    /// <summary>
    /// Last value transformation that doesn't change the value.
    /// </summary>
    public sealed class CommonObserverLastTransformation<T> : IObserverLastTransformation<T>
    {

	
		/// <summary>
		/// Common method used by CommonObses that returns the unchanged 
		/// <paramref name="lastToTransform"/> value.
		/// </summary>
		/// <param name="previouslyTransformedLast">Value transformed before.</param>
		/// <param name="lastToTransform">Value to transform.</param>
		/// <returns>The resulting transformed value.</returns>
        public T Transform(T previouslyTransformedLast, T lastToTransform)
        {
            // The previously transformed value is ignored, so each call passes the latest value
            // through unchanged.
            return lastToTransform;
        }
    }
}
