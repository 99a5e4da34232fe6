using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using QUAREVIA.Trader.Core.Utility;

namespace QUAREVIA.Framework.Core.Utility
{
	/// <summary>
	/// Represents a class that does safe invocation of the event handlers.
	/// </summary>
	/// <typeparam name="DelegateT">Type of the event handler.</typeparam>
	[System.Diagnostics.DebuggerStepThrough]
	public class EventsHelperT<DelegateT> where DelegateT: class // delegate
	{
		/// <summary>
		/// Handler to be invoked in case exception thrown by one of the handlers in the chain.
		/// </summary>
		/// <param name="source">Delegate that raised the exception.</param>
		/// <param name="ex">Exception raised.</param>
		public delegate void InvocationErrorHandler(DelegateT source, Exception ex);

		/// <summary>
		/// Handler to be invoked in case exception thrown by one of the handlers in the chain.
		/// If error handler throws an exception, raise event will stop execution and will raise exception.
		/// </summary>
		private readonly InvocationErrorHandler _errorHandler;

		/// <summary>
		/// Public exposed method for safe invocation of event handler.
		/// </summary>
		public readonly DelegateT SafeInvoke;

		/// <summary>
		/// List of handlers that are going to be invoked.
		/// </summary>
		private readonly List<DelegateT> _invocationList = new List<DelegateT>();

		/// <summary>
		/// Dynamic method that does the Safe Invoke.
		/// </summary>
		private static DynamicMethod _safeInvoke;

		/// <summary>
		/// Type of the event handler.
		/// </summary>
		private static Type _delegateType;

		/// <summary>
		/// Event helper type.
		/// </summary>
		private static Type _helperType;

		/// <summary>
		/// List type.
		/// </summary>
		private static Type _listType;

		/// <summary>
		/// Item property info.
		/// </summary>
		private static PropertyInfo _itemProperty;

		/// <summary>
		/// Count property info.
		/// </summary>
		private static PropertyInfo _countProperty;

		/// <summary>
		/// Event handler invoke method info.
		/// </summary>
		private static MethodInfo _dlgtInvoke;

		/// <summary>
		/// OnError method info.
		/// </summary>
		private static MethodInfo _hlprOnError;

		/// <summary>
		/// Invocation list field info.
		/// </summary>
		private static FieldInfo _hlprInvocationList;

		// Initialize static members.
		static EventsHelperT()
		{
			// Initialize types.
			_delegateType = typeof(DelegateT);
			// This runs once per DelegateT. The checks below throw from the type initializer, so
			// an unsuitable DelegateT fails on first use of the type.
			_helperType = typeof(EventsHelperT<DelegateT>);
			_listType = typeof(List<DelegateT>);

			// Initialize properties.
			_itemProperty = _listType.GetProperty("Item");
			_countProperty = _listType.GetProperty("Count");

			// Initialize methods.
			_dlgtInvoke = _delegateType.GetMethod("Invoke");
			// OnError and _invocationList are looked up by name; renaming either breaks the
			// emitted method.
			_hlprOnError = _helperType.GetMethod("OnError", BindingFlags.NonPublic | BindingFlags.Instance);

			// Initialize fields.
			_hlprInvocationList = _helperType.GetField("_invocationList", BindingFlags.NonPublic | BindingFlags.Instance);

			// Validate helper type.
			if (false == _delegateType.IsSubclassOf(typeof(Delegate)))
				throw new ArgumentException("DelegateT should be type of System.Delegate");

			// Validate handler type.
			if (_dlgtInvoke.ReturnType != typeof(void))
				throw new ArgumentException("Return type of the DelegateT should be System.Void");

			foreach (ParameterInfo param in _dlgtInvoke.GetParameters())
			{
				// The emitted call loads arguments by value only, so by-ref and out parameters are
				// refused.
				if ((param.IsOut) || (param.ParameterType.IsByRef))
					throw new ArgumentException("Output parameters not supported");
			}

			List<Type> parameterList = new List<Type>();
			parameterList.Add(_helperType);
			// Argument 0 is the helper instance, followed by the delegate's parameters.
			// CreateDelegate later binds argument 0 to this.
			parameterList.AddRange(Array.ConvertAll<ParameterInfo, Type>(_dlgtInvoke.GetParameters(), delegate(ParameterInfo param) { return param.ParameterType; }));

			_safeInvoke = generateInvoke(parameterList);
		}

		/// <summary>
		/// Generates dynamic method SafeInvoke that makes the SafeInvoke of the event possible.
		/// </summary>
		/// <param name="paramsList">Contains parameters of the event.</param>
		/// <returns>Generated dynamic method.</returns>
		private static DynamicMethod generateInvoke(List<Type> paramsList)
		{
			// Create new dynamic method.
			DynamicMethod safeInvoke = new DynamicMethod("$SafeInvoke", _dlgtInvoke.ReturnType, paramsList.ToArray(), _helperType, true);

			// The emitted body is: for (i = 0; i < list.Count; i++) try { list[i](args); } catch
			// (Exception e) { OnError(list[i], e); }. Count is read again on every pass.
			ILGenerator generator = safeInvoke.GetILGenerator();

			// Add locals.
			generator.DeclareLocal(_listType);
			// Local 0 holds the list, local 1 the index and local 2 the caught exception.
			generator.DeclareLocal(typeof(int));
			generator.DeclareLocal(typeof(Exception));

			Label labelLoopStart = generator.DefineLabel();
			Label labelLoopCheck = generator.DefineLabel();

			// Invocation list
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldfld, _hlprInvocationList);

			// The operators never change an existing helper's list; they build new helpers, so a
			// raise in progress keeps a stable list.
			generator.Emit(OpCodes.Stloc_0);
			// i = 0
			generator.Emit(OpCodes.Ldc_I4_0);
			generator.Emit(OpCodes.Stloc_1);
			// Check loop condition.
			generator.Emit(OpCodes.Br_S, labelLoopCheck);
			// Mark beginning of the loop.
			generator.MarkLabel(labelLoopStart);

			generator.BeginExceptionBlock();
			// List
			generator.Emit(OpCodes.Ldloc_0);
			// Index
			generator.Emit(OpCodes.Ldloc_1);
			// List[i]
			generator.Emit(OpCodes.Callvirt, _itemProperty.GetGetMethod());

			// Process all arguments.
			for (uint i = 1; i < paramsList.Count; ++i)
			{
				// Load arguments, That's why the first arg is not processed, because it's the Helper instance, which doesn't belong to delegate.
				if (i < 255)
				{
					// The short form carries the index in one byte.
					generator.Emit(OpCodes.Ldarg_S, (byte)i);
				}
				else
				{
					generator.Emit(OpCodes.Ldarg, (long)i);
				}
			}

			// List[i]() . .
			generator.Emit(OpCodes.Callvirt, _dlgtInvoke);

			// Process exceptions - same as catch(Exception e) { }
			generator.BeginCatchBlock(typeof(Exception));
			// Save exception.
			generator.Emit(OpCodes.Stloc_2);
			
			// Call helper.OnError()
			generator.Emit(OpCodes.Ldarg_0);
			generator.Emit(OpCodes.Ldloc_0);
			generator.Emit(OpCodes.Ldloc_1);
			generator.Emit(OpCodes.Callvirt, _itemProperty.GetGetMethod());
			generator.Emit(OpCodes.Ldloc_2);
			// OnError is virtual, so callvirt reaches overrides. An exception thrown from it
			// leaves the loop and propagates to the raiser.
			generator.Emit(OpCodes.Callvirt, _hlprOnError);

			generator.EndExceptionBlock();

			// Move to the next item.
			generator.Emit(OpCodes.Ldloc_1);
			generator.Emit(OpCodes.Ldc_I4_1);
			generator.Emit(OpCodes.Add);
			generator.Emit(OpCodes.Stloc_1);

			// Mark the loop condition check.
			generator.MarkLabel(labelLoopCheck);
			
			// Loop condition
			generator.Emit(OpCodes.Ldloc_1);
			generator.Emit(OpCodes.Ldloc_0);
			generator.Emit(OpCodes.Callvirt, _countProperty.GetGetMethod());
			generator.Emit(OpCodes.Blt_S, labelLoopStart);

			generator.Emit(OpCodes.Ret);

			return safeInvoke;
		}

		/// <summary>
		/// Initializes the <see cref="EventsHelperT{DelegateT}"/> class.
		/// </summary>
		public EventsHelperT() : this(new InvocationErrorHandler(EventsHelperT<DelegateT>.RouteErrorsToExceptionProcessor))
		{
		}

		/// <summary>
		/// Initializes the <see cref="EventsHelperT{DelegateT}"/> class.
		/// </summary>
		/// <param name="errorHandler">Error handler.</param>
		public EventsHelperT(InvocationErrorHandler errorHandler): this(errorHandler, default(DelegateT))
		{

		}

		/// <summary>
		/// Initializes the <see cref="EventsHelperT{DelegateT}"/> class.
		/// </summary>
		/// <param name="errorHandler">Error handler.</param>
		/// <param name="handler">Event handler.</param>
		public EventsHelperT(InvocationErrorHandler errorHandler, DelegateT handler)
		{
			if (handler != null)
			{
				add(handler);
			}

			_errorHandler = errorHandler;
			// SafeInvoke is the emitted method closed over this instance, so it has DelegateT's
			// signature without the helper argument.
			SafeInvoke = _safeInvoke.CreateDelegate(typeof(DelegateT), this) as DelegateT;
		}

		/// <summary>
		/// Returns number of the delegates in the invocation list.
		/// </summary>
		public int InvocationCount
		{
			get { return _invocationList.Count; }
		}

		/// <summary>
		/// Formats the standard error handler.
		/// </summary>
		/// <param name="source">Source.</param>
		/// <param name="ex">The exc.</param>
		public static void RouteErrorsToExceptionProcessor(DelegateT source, Exception ex)
		{
			ExceptionProcessor.Instance.ReportException(ex, "EventsHelperT caught an exception while invoking a delegate");
		}

		#region Public methods

		/// <summary>
		/// Returns list of the delegates in the invocation list.
		/// </summary>
		/// <returns>Read-only list of the delegates.</returns>
		public IList<DelegateT> GetInvocationList()
		{
			return _invocationList.AsReadOnly();
		}

		/// <summary>
		/// Adds delegate to invocation list.
		/// </summary>
		/// <param name="eventsHelper">EventsHelper object.</param>
		/// <param name="handler">Delegate to add.</param>
		public static EventsHelperT<DelegateT> operator +(EventsHelperT<DelegateT> eventsHelper, DelegateT handler)
		{
			if (null == handler)
			{
				throw new ArgumentNullException("handler");
			}

			foreach (Delegate dlgt in (handler as Delegate).GetInvocationList())
			{
				// A handler whose target is this helper, such as its own SafeInvoke, would call
				// the helper from inside its own raise loop.
				if (dlgt.Target == eventsHelper)
				{
					throw new ArgumentException("EventHandler target is invalid");
				}
			}

			// + and - return a new helper with the same error handler. The original is unchanged,
			// so holders of the old reference keep the old list.
			EventsHelperT<DelegateT> result = makeCopy(eventsHelper);
			result.add(handler);
			return result;
		}

		/// <summary>
		/// Removes delegate from the invocation list.
		/// </summary>
		/// <param name="eventsHelper">EventsHelper object.</param>
		/// <param name="handler">Delegate to remove.</param>
		public static EventsHelperT<DelegateT> operator -(EventsHelperT<DelegateT> eventsHelper, DelegateT handler)
		{
			EventsHelperT<DelegateT> result = makeCopy(eventsHelper);

			foreach (Delegate dlgt in (handler as Delegate).GetInvocationList())
			{
				// add keeps entries unique, so a single Remove takes out the only matching entry.
				if (result._invocationList.Contains(dlgt as DelegateT))
				{
					result._invocationList.Remove(dlgt as DelegateT);
				}
			}

			return result;
		}

		#endregion

		/// <summary>
		/// Creates a copy of the EventsHelperT object.
		/// </summary>
		/// <param name="eventsHelper">EventsHelperT object.</param>
		/// <returns>Copy of the EventsHelperT object.</returns>
		private static EventsHelperT<DelegateT> makeCopy(EventsHelperT<DelegateT> eventsHelper)
		{
			EventsHelperT<DelegateT> result = new EventsHelperT<DelegateT>(eventsHelper._errorHandler);
			result._invocationList.AddRange(eventsHelper._invocationList);
			return result;
		}

		/// <summary>
		/// Adds delegate to the list of invocation went.
		/// </summary>
		/// <param name="handler">Delegate to add.</param>
		private void add(DelegateT handler)
		{
			foreach (Delegate dlgt in (handler as Delegate).GetInvocationList())
			{
				// Duplicates are skipped, so adding the same handler twice keeps one entry, unlike
				// plain delegate combination.
				if (false == _invocationList.Contains(dlgt as DelegateT))
				{
					_invocationList.Add(dlgt as DelegateT);
				}
			}
		}

		#region Protected methods

		/// <summary>
		/// Invokes error handler if one of the handlers raised exception.
		/// If error handler throws an exception, the raise of the event will be interrupted and will raise exception.
		/// </summary>
		/// <param name="source">Handler that caused the exception.</param>
		/// <param name="ex">Exception that was caught.</param>
		protected virtual void OnError(object source, Exception ex)
		{
			// With no error handler, handler exceptions are swallowed and the loop goes on to the
			// next handler.
			if (_errorHandler != null)
			{
				_errorHandler(source as DelegateT, ex);
			}
		}

		#endregion
	}
}
