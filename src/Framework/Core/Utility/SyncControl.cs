using System;
using System.Threading;
using System.Windows.Forms;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides an in-proc mechanism for executing delegates on the same thread as a host control.
    /// Note: Control(IInvokeControl) must be created at UI thread in order for the control to have
    /// a valid sync context
    /// </summary>
    public sealed class SyncControl
    {
        private readonly SynchronizationContext _context;

        /// <summary>
        /// Executes a delegate asynchronously on the thread that the host control's underlying
        /// handle was created on.
        /// </summary>
        /// <param name="method">A delegate to a method to be called in the context of the control's thread.</param>
        /// <param name="args">An array of objects to be passed as arguments for the given delegate.</param>
        /// <remarks>
        /// This method returns immediately to the caller. It will not block its current
        /// thread waiting for the delegate to complete.
        /// </remarks>
        public void BeginInvoke(Delegate method, params object[] args)
        {
            // Post returns before this runs, so the caller never sees the delegate's result or any
            // exception it throws.
            SendOrPostCallback callback = state => method.DynamicInvoke(args);
            _context.Post(callback, null);
        }

        /// <summary>
        /// Executes a delegate synchronously on the thread that the host control's underlying
        /// handle was created on.
        /// </summary>
        /// <param name="method">A delegate to a method to be called in the context of the control's thread.</param>
        /// <param name="args">A method object as the first element.</param>
        /// <remarks>
        /// This method invokes the supplied delegate on the control's thread and blocks the
        /// current thread waiting for the completion of the delegate.
        /// </remarks>
        public object Invoke(Delegate method, params object[] args)
        {
            object result = null;
            SendOrPostCallback callback = delegate(object state) { result = method.DynamicInvoke(args); };
            _context.Send(callback, null);
            return result;
        }

        public bool InvokeRequired
        {
            // True whenever the calling thread has no context at all; a thread with any context
            // reports false.
            get { return SynchronizationContext.Current == null; }
        }

        /// <summary>
        /// Must run on the thread that owns the message loop. Creating a Control installs a
        /// WinForms context on the calling thread, and that context is the one captured.
        /// </summary>
        public SyncControl()
        {
            using (Control control = new Control())
            {
                control.CreateControl();
                // WindowsFormsSynchronizationContext.Current is the static
                // SynchronizationContext.Current, the calling thread's context. It stays captured
                // after the temporary control is disposed.
                _context = QUAREVIAUtils.EnsureValueNotNull(WindowsFormsSynchronizationContext.Current,
                                              "WinForms sync context shall not be null.");
            } // Using 
        }
    }
}
