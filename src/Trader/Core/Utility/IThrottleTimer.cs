namespace QUAREVIA.Trader.Core.Utility
{
	using System;

	/// <summary>
	/// Executes action after specific interval. Prevents action execution during that interval after Reset.
	/// </summary>
	public interface IThrottleTimer : IDisposable
	{
		/// <summary>
		/// Tries to start a timer. The timer execute the action after the specific interval.
		/// </summary>
		/// <remarks>
		/// If the timer has been already started than the function does nothing.
		/// </remarks>
		void TryStart();
	}
}
