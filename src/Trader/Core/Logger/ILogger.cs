/*
 * Defines the logging contract: a byte-sized LogLevel scale running from Fatal (0) to Debug (4),
 * with None set apart at 100, and an ILogger component that offers per-level enabled checks,
 * message and message-with-exception methods for each level, and LogByLevel, which takes the level
 * as a value.
 */
namespace QUAREVIA.Trader.Core.Logger
{
	using System;

	public enum LogLevel : byte
	{
		Fatal = 0,
		Error,
		Warn,
		Info,
		Debug,
		/// <summary>
		/// None sits at 100, outside the 0–4 run of real levels.
		/// </summary>
		None = 100,
	}

	[ComponentFramework.ComponentName("Logger")]
	public interface ILogger
	{
		bool IsDebugEnabled { get; }
		bool IsInfoEnabled { get; }
		bool IsWarnEnabled { get; }
		bool IsErrorEnabled { get; }
		bool IsFatalEnabled { get; }
		bool IsVerboseEnabled { get; }
		bool IsQuotesLoggingEnabled { get; set; }
		bool IsGWLoggingEnabled { get; }
		bool IsImsLoggingEnabled { get; }
		string LogFilesFolder { get; }

		void Debug(object message);
		void Debug(object message, Exception exception);
		void Info(object message);
		void Info(object message, Exception exception);
		void Warn(object message);
		void Warn(object message, Exception exception);
		void Error(object message);
		void Error(object message, Exception exception);
		void Fatal(object message);
		void Fatal(object message, Exception exception);
		void Verbose(object message);
		void Verbose(object message, Exception exception);
		void LogByLevel(LogLevel level, object message);
	}
}
