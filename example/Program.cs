using System;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;

namespace QUAREVIA.Example
{
    internal static class Program
    {
        private static void Main()
        {
            // A console host has no synchronization context of its own.
            Synchronizer.Context = new SynchronizationContext();

            ComponentManager.LoadDefault();
            ILogger logger = LoggerHome.GetComponent();
            logger.Info("The example has started the QUAREVIA framework.");
            Console.WriteLine("Framework started; log folder: " + logger.LogFilesFolder);

            ComponentManager.Stop();
            ComponentManager.Shutdown();
            Console.WriteLine("Framework stopped.");
        }
    }
}
