using System;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>Provides methods that allow raising events in a safer manner.</summary>
	public static class EventsHelper
	{
		#region Public methods

		/// <summary>Invoke the delegate <paramref name="del"/>, and any attached delegates,
		/// asynchronously.
		/// </summary>
		public static void FireAsync(Delegate del, params object[] args)
		{
			if (del == null) return;
			// Each handler gets its own asynchronous call, so a slow or throwing handler does not
			// hold back the others.
			foreach (Delegate handler in del.GetInvocationList())
			{
				AsyncDelegate asyncDel = new AsyncDelegate(invokeDelegate);
				// The async delegate is passed as state so the completion callback can call
				// EndInvoke on it.
				asyncDel.BeginInvoke(handler, args, new AsyncCallback(processAsyncCallComplete), asyncDel);
			}
		}

		/// <summary>Adds <paramref name="value"/> to the collection of delegates attached to <paramref name="del"/>
		/// if there is no identical delegate already registered.</summary>
		public static Delegate AddUniqueSubscriber(Delegate del, Delegate value)
		{
			if (del != null)
			{
				foreach (Delegate handler in del.GetInvocationList())
					if (handler.Equals(value))
						return del;
			}
			// Combine with a null del returns value alone.
			return Delegate.Combine(del, value);
		}

		#endregion

		#region Privates for FireAsync

		delegate void AsyncDelegate(Delegate del, object[] args);
		private static void invokeDelegate(Delegate del, object[] args)
		{
			try
			{
				// Exceptions are reported here because nothing waits on the asynchronous call.
				del.DynamicInvoke(args);
			}
			catch (Exception e)
			{
				ReportDelegateInvocationError(del, e);
			}
		}
		private static void processAsyncCallComplete(IAsyncResult ar)
		{
			((AsyncDelegate)ar.AsyncState).EndInvoke(ar);
		}

		#endregion

		#region Safe method invocation

		/// <summary>
		/// SafeInvoke(System.Delegate, Params Object())
		/// is preffered over Marshall versions.
		/// </summary>
		/// <param name="del">The event reference</param>
		/// <param name="args">Arguments to the deleage</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void SafeInvoke(Delegate del, params object[] args)
		{
			MarshallToThread(null, del, args);
		}

		/// <summary>
		/// Invokes every delegate in the chain, marshalling the call through
		/// <paramref name="synchronizeInvoke"/> when required.
		/// </summary>
		/// <param name="synchronizeInvoke">The syncronize interface through which cross-thread perform</param>
		/// <param name="del">The event reference</param>
		/// <param name="args">Arguments to the deleage</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void MarshallToThread(ISynchronizeInvoke synchronizeInvoke, Delegate del, params object[] args)
		{
			if (del == null) return;

			// Every handler still runs after a failure. Only the first exception is rethrown,
			// after all handlers have run.
			Exception exception = null;
			foreach (Delegate handler in del.GetInvocationList())
			{
				try
				{
					// Invokes directly when there is no synchronizer or the caller is already on
					// its thread.
					if (synchronizeInvoke == null || !synchronizeInvoke.InvokeRequired)
					{
						handler.DynamicInvoke(args);
					}
					else
					{
						synchronizeInvoke.Invoke(handler, args);
					}
				}
				catch (Exception e)
				{
					ReportDelegateInvocationError(handler, e);

					if (exception == null)
					{
						exception = e;
					}
				}
			}

			if (exception != null)
			{
				// Every failure, including this one, was already reported with its handler's name
				// above.
				throw exception;
			}
		}

		/// <summary>
		/// An asynchronous version of <see cref="EventsHelper.MarshallToThread"/>
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static void MarshallToThreadAsync(ISynchronizeInvoke synchronizeInvoke, Delegate del, params object[] args)
		{
			if (del == null) return;

			Exception exception = null;
			foreach (Delegate handler in del.GetInvocationList())
			{
				try
				{
					if (synchronizeInvoke == null || !synchronizeInvoke.InvokeRequired)
					{
						AsyncDelegate asyncDel = new AsyncDelegate(invokeDelegate);
						asyncDel.BeginInvoke(handler, args, new AsyncCallback(processAsyncCallComplete), asyncDel);
					}
					else
					{
						// BeginInvoke does not wait, so exceptions thrown by this handler are not
						// caught here.
						synchronizeInvoke.BeginInvoke(handler, args);
					}
				}
				catch (Exception e)
				{
					ReportDelegateInvocationError(handler, e);

					if (exception == null)
					{
						exception = e;
					}
				}
			}

			if (exception != null)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Report the caught exception to the <see cref="ExceptionProcessor" /> for further handling.
		/// Additionally wraps exception with a meaningful description that tells about the root of
		/// the exception.
		/// </summary>
		public static void ReportDelegateInvocationError(Delegate sink, Exception e)
		{
			// DynamicInvoke wraps handler exceptions; unwrapping reports the handler's own
			// exception.
			if (e is TargetInvocationException)
				e = (e as TargetInvocationException).InnerException;

			StringBuilder strBuilder = new StringBuilder();
			strBuilder.AppendLine("Attention QUAREVIA Developers: Callback methods should not allow exceptions to escape.");
			strBuilder.AppendLine("The exception described below was thrown by the method mentioned.");
			strBuilder.AppendLine("The callstack displayed below describes the callstack before the callback was invoked, and is not the source of the exception.");
			strBuilder.AppendFormat("Callback method {0} threw {1} : {2}.", sink.Method.Name, e.GetType(), e.Message);
			strBuilder.AppendLine();
			strBuilder.AppendFormat("Method {0} is on <{1}>.", sink.Method, sink.Target);
			strBuilder.AppendLine();

			Log.Fatal(e, "{0}", strBuilder);

			ExceptionProcessor.Instance.ReportException(e, strBuilder.ToString());
		}
		#endregion

		/// <summary>
		/// A helper method for invoking the event handler to reduce the
		/// number of lines caused by the null check and improve readability.
		/// </summary>
		/// <typeparam name="T">Type of the event arguments.</typeparam>
		/// <param name="handler">Event handler to invoke.</param>
		/// <param name="sender">Event sender.</param>
		/// <param name="args">Event arguments.</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void InvokeEventHandler<T>(this EventHandler<T> handler, object sender, T args) where T : EventArgs
		{
			if (handler != null) handler(sender, args);
		}

		[System.Diagnostics.DebuggerStepThrough]
		public static void InvokeEventHandler(this EventHandler handler, object sender, EventArgs args)
		{
			if (handler != null) handler(sender, args);
		}
	}
}
