using System;
using System.Threading;
using System.Windows.Forms;
 

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// Class for handling situations when application must wait for specific things like asynchronousbly (especcialy in GUI thread)changed
    /// values with check for application exit and propper processing messages (from asynchronous events, e.g RTT)
    /// </summary>
    public static class ApplicationDirector
    {
        /// <summary>
        /// Delegate to get value of some flag
        /// </summary>
        public delegate Boolean GetFlag();

        /// <summary>
        /// time in msec
        /// </summary>
        public const int SLEEP_TIME_IN_MSEC = 100;

        /// <summary>
        /// Volatile so a Stop() from any thread is seen by a waiting loop; nothing here resets it,
        /// so every later wait returns at once.
        /// </summary>
        private static volatile bool _isStopped;

        /// <param name="changingVal">should be volatile, updated in another thread</param>
        /// <param name="timeInSecs">wait seconds</param>
        /// <param name="cancel">programmable stop</param>
        /// <remarks>timeInSecs = -1 endless waiting</remarks>
        public static void WaitForAsyncChangeToTrue(ref bool changingVal, int timeInSecs, MethodUtil.Func<bool> cancel)
        {
            // The counter counts 100 ms slices, so 5 seconds gives 50 passes. 0 skips the loop,
            // and a negative value waits until the flag, Stop or cancel ends it. cancel is checked
            // last and must not be null.
            for (var counter = (timeInSecs * 1000) / SLEEP_TIME_IN_MSEC; (changingVal == false)
                    && ((counter > 0) || timeInSecs < 0) && ApplicationDirector._isStopped == false && !cancel();
                counter--)
            {
                Thread.Sleep(SLEEP_TIME_IN_MSEC);
                // Pumps the message queue so a GUI thread keeps handling events while it waits;
                // those handlers may re-enter this code.
                Application.DoEvents();
            }
        }

        public static void WaitForAsyncChangeToTrue(ref bool changingVal, int timeInSecs)
        {
            WaitForAsyncChangeToTrue(ref changingVal, timeInSecs, () => false);
        }

        public static void WaitForAsyncChangeToTrue(ref bool changingVal)
        {
            WaitForAsyncChangeToTrue(ref changingVal, -1);
        }

        public static void WaitForAsyncChangeToTrue(GetFlag getFlag, int timeInSecs)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(getFlag, "getFlag");
            // getFlag runs before the counter check on each pass, so it is called at least once
            // even when timeInSecs is 0.
            for (int counter = timeInSecs * 1000 / SLEEP_TIME_IN_MSEC; getFlag() == false && (counter > 0 || timeInSecs < 0) && ApplicationDirector._isStopped == false; counter--)
            {
                Thread.Sleep(SLEEP_TIME_IN_MSEC);
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Enforce stop for all operations
        /// </summary>
        public static void Stop()
        {
            _isStopped = true;
        }
    }
}
