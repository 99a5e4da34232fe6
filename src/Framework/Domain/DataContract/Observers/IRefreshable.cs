/*
 * Invalidation flag and event, with Refresh and explicit listener notification.
 */
using System;

namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
	public interface IRefreshable
	{
		event EventHandler Invalidated;
		bool IsInvalidated { get; }
		void Refresh();
		void NotifyListeners();
	}
}
