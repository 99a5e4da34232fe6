using System;
using System.ComponentModel;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Provides utility methods to invoke a method or function.
    /// </summary>
    public static class MethodUtil
    {
        /// <summary>
        /// Represents the method taking no parameters and returning no value.
        /// </summary>
        public delegate void Func();

        /// <summary>
        /// Represents the method taking no parameters and returning value.
        /// </summary>
        public delegate TResult Func<TResult>();

        /// <summary>
        /// Represents the method taking one parameter and returning value.
        /// </summary>
        public delegate TResult Func<TArg, TResult>(TArg arg);

        /// <summary>
        /// Invokes method or function.
        /// </summary>
        /// <param name="func">Method or function that has no parameters and no return value.</param>
        /// <param name="timeout">Timeout value for method or function invocation.</param>
        /// <exception cref="System.TimeoutException">Invocation has not completed within timeout value.</exception>
        public static void Invoke(Func func, TimeSpan timeout)
        {
            // Delegate BeginInvoke runs the call on a thread-pool thread. Asynchronous delegate
            // invocation is supported only on .NET Framework.
            var asyncResult = func.BeginInvoke(null, null);
            // A timeout does not cancel the call. It keeps running, and its result or exception is
            // never observed.
            if (!asyncResult.AsyncWaitHandle.WaitOne(timeout, false))
            {
                throw new TimeoutException("Request timed out");
            }
            // EndInvoke rethrows on this thread any exception the call raised.
            func.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Invokes method or function with one parameter and returns value.
        /// </summary>
        /// <typeparam name="TArg">Argument type.</typeparam>
        /// <typeparam name="TResult">Return value type.</typeparam>
        /// <param name="func">Method or function that has one parameter.</param>
        /// <param name="arg">Argument value.</param>
        /// <param name="timeout">Timeout value for method or function invocation.</param>
        /// <exception cref="System.TimeoutException">Invocation has not completed within timeout value.</exception>
        public static TResult Invoke<TArg, TResult>(Func<TArg, TResult> func, TArg arg, TimeSpan timeout)
        {
            var asyncResult = func.BeginInvoke(arg, null, null);
            if (!asyncResult.AsyncWaitHandle.WaitOne(timeout, false))
            {
                throw new TimeoutException("Request timed out");
            }
            return func.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Invokes method or function.
        /// </summary>
        /// <typeparam name="TResult">Return value type.</typeparam>
        /// <param name="func">Method or function that has no parameters.</param>
        /// <param name="timeout">Timeout value for method or function invocation.</param>
        /// <exception cref="System.TimeoutException">Invocation has not completed within timeout value.</exception>
        public static TResult Invoke<TResult>(Func<TResult> func, TimeSpan timeout)
        {
            var asyncResult = func.BeginInvoke(null, null);
            if (!asyncResult.AsyncWaitHandle.WaitOne(timeout, false))
            {
                throw new TimeoutException("Request timed out");
            }
            return func.EndInvoke(asyncResult);
        }

        /// <summary>
        /// Invokes method or function and logs error in case of failure.
        /// </summary>
        /// <param name="handler">Method or function that has no parameters and no return value.</param>
        /// <param name="format">Format string to log.</param>
        /// <param name="args">Parameters for output of method or function.</param>
        public static void TryInvokeAsyncAndLogOnError(Func handler, [Localizable(false)] string format, params object[] args)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(handler, "handler");
            // The message is formatted now, on the calling thread. The method returns at once, and
            // failures appear only in the log.
            handler.BeginInvoke(tryInvokeAsyncAndLogOnErrorCallback, new AsyncStateOfTryInvoke(handler, SafeFormatter.SafeFormat(format, args)));
        }

        public static void TryInvokeAndLogOnError(Func handler, [Localizable(false)] string format, params object[] args)
        {
            try
            {
                // A null handler does nothing.
                if (handler != null)
                {
                    handler();
                }
            }
            catch (Exception ex)
            {
                // Fatal exceptions propagate. All others are logged with format and args and
                // swallowed.
                QUAREVIAUtils.RethrowIfFatal(ex);
                Log.Warn(ex, format, args);
            }
        }

        /// <summary>
        /// Runs on the worker thread after the handler finishes. EndInvoke needs the same delegate
        /// instance, which is why the state carries it.
        /// </summary>
        private static void tryInvokeAsyncAndLogOnErrorCallback(IAsyncResult result)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(result, "result");
            QUAREVIAUtils.Verify(result.AsyncState is AsyncStateOfTryInvoke, "result.AsyncState must be of 'AsyncStateOfTryInvoke' type.");
            var state = (AsyncStateOfTryInvoke)result.AsyncState;
            try
            {
                state.Handler.EndInvoke(result);
            }
            catch (Exception ex)
            {
                // Fatal exceptions are rethrown on the worker thread, and others are logged with
                // the prepared message.
                QUAREVIAUtils.RethrowIfFatal(ex);
                Log.Warn(ex, "Failed to execute '{0}'", state.ErrorMessage);
            }
        }

        /// <summary>
        /// Pairs the delegate needed for EndInvoke with the preformatted message.
        /// </summary>
        private class AsyncStateOfTryInvoke
        {
            public readonly Func Handler;
            public readonly string ErrorMessage;

            public AsyncStateOfTryInvoke(Func handler, string errorMessage)
            {
                Handler = handler;
                ErrorMessage = errorMessage;
            }
        }
    }
}
