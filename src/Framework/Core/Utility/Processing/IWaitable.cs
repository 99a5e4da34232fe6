using System.Threading;

namespace QUAREVIA.Framework.Core.Utility.Processing
{
	/// <summary>
	/// An interface defines method of waiting for something
	/// </summary>
	public interface IWaitable
	{
		/// <summary>
		/// The objects containing any information of non-recognized event
		/// capable for signaling
		/// </summary>
		WaitHandle[] WaitHandles { get; }
	}
}
