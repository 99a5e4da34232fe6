/*
 * Rolls the log file over whenever an event's rendered message contains the configured trigger
 * string, and drops that event instead of writing it. With a null or empty trigger, every event
 * passes to the base appender unchanged.
 */
using log4net.Core;

namespace QUAREVIA.Framework.Core.Utility
{
    internal class TriggeredRollingFileAppender : CustomRollingFileAppender
    {
        private string _rollTriggerString;
        private bool checkTrigger(string message)
        {
            if (!string.IsNullOrEmpty(_rollTriggerString))
            {
                if (message.Contains(_rollTriggerString))
                {
                    // Rolls over at once, whatever the current file size is.
                    RollOverSize();
                    return false;
                }
            }
            return true;
        }

        public string RollTriggerString
        {
            get { return _rollTriggerString; }
            set { _rollTriggerString = value; }
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (checkTrigger(loggingEvent.RenderedMessage))
                base.Append(loggingEvent);
        }


        /// <summary>
        /// Checks each event on its own, so a trigger in the middle of a batch rolls the file and
        /// the later events in that batch go to the new file.
        /// </summary>
        protected override void Append(LoggingEvent[] loggingEvents)
        {
            foreach (var logEvent in loggingEvents)
            {
                if (checkTrigger(logEvent.RenderedMessage))
                    base.Append(logEvent);
            }
        }
    }
}
