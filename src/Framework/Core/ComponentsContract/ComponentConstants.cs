using System;

namespace QUAREVIA.Framework.Core.ComponentsContract
{
    /// <summary>
    /// Configure QUAREVIA components. ComponentManager, Component.
    /// </summary>
    public sealed class ComponentConstants
    {
        /// <summary>
        /// The time in milliseconds to wait for Thread.Join() to complete. If thread.Join()
        /// haven't complete its work by this time then thread.Abort() is called
        /// </summary>
        public const Int32 SHUTDOWN_JOIN_TIMEOUT = 1000;
    }
}
