/*
 * Wraps a log4net ILog obtained through Log.GetLogger. Each level method checks whether its level
 * is enabled before formatting with SafeFormatter, so arguments are formatted only for messages
 * that will be written. CreateScope pushes a name onto the calling thread's NDC stack. Disposing
 * the returned object pops that name, so scopes nest per thread and should be disposed in reverse
 * order, usually with using.
 */
using System;
using log4net;
using log4net.Core;

namespace QUAREVIA.Framework.Core.Utility
{
    public sealed class Logger
    {
        private ILog _logger;
        
        /// <summary>
        /// Internal, so instances come only from this assembly, for example Log.GetLogger; a null
        /// logger is rejected at once, so the methods never need a null check.
        /// </summary>
        internal Logger(ILog logger)
        {
            if (logger == null)
                throw new ArgumentNullException(@"logger", @"logger cannot be null");
            _logger = logger;
        }

        /// <summary>
        /// The stack is per thread, so a scope opened on one thread does not appear in messages
        /// logged from another.
        /// </summary>
        public IDisposable CreateScope(string scopeName)
        {
            return ThreadContext.Stacks[@"NDC"].Push(scopeName);
        }

        public void Debug(String format, params Object[] args)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug(SafeFormatter.SafeFormat(format, args));
        }
       
        public void Debug(Exception t, String format, params Object[] args)
        {
            if (_logger.IsDebugEnabled)
                _logger.Debug(SafeFormatter.SafeFormat(format, args), t);
        }

        public void Info(String format, params Object[] args)
        {
            if (_logger.IsInfoEnabled)
                _logger.Info(SafeFormatter.SafeFormat(format, args));
        }
                
        public void Info(Exception t, String format, params Object[] args)
        {
            if (_logger.IsInfoEnabled)
                _logger.Info(SafeFormatter.SafeFormat(format, args), t);
        }
        
        public void Warn(String format, params Object[] args)
        {
            if (_logger.IsWarnEnabled)
                _logger.Warn(SafeFormatter.SafeFormat(format, args));
        }
               
        public void Warn(Exception t, String format, params Object[] args)
        {
            if (_logger.IsWarnEnabled)
                _logger.Warn(SafeFormatter.SafeFormat(format, args), t);
        }

        public void Error(String format, params Object[] args)
        {
            if (_logger.IsErrorEnabled)
                _logger.Error(SafeFormatter.SafeFormat(format, args));
        }
                
        public void Error(Exception t, String format, params Object[] args)
        {
            if (_logger.IsErrorEnabled)
                _logger.Error(SafeFormatter.SafeFormat(format, args), t);
        }

        public void Fatal(String format, params Object[] args)
        {
            if (_logger.IsFatalEnabled)
                _logger.Fatal(SafeFormatter.SafeFormat(format, args));
        }
                
        public void Fatal(Exception t, String format, params Object[] args)
        {
            if (_logger.IsFatalEnabled)
                _logger.Fatal(SafeFormatter.SafeFormat(format, args), t);
        }

        /// <summary>
        /// These read the wrapped logger's live state on each call, so they follow configuration
        /// changes without any cache.
        /// </summary>
        public bool IsDebugEnabled { get { return _logger.IsDebugEnabled; } }
        public bool IsInfoEnabled { get { return _logger.IsInfoEnabled; } }
        public bool IsWarnEnabled { get { return _logger.IsWarnEnabled; } }
        public bool IsErrorEnabled { get { return _logger.IsErrorEnabled; } }
        public bool IsFatalEnabled { get { return _logger.IsFatalEnabled; } }

    }
}
