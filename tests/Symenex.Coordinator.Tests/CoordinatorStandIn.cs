using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

using Xunit;

namespace Symenex.Coordinator.Tests
{
    /// <summary>
    /// Starts and stops the coordinator stand-in (stubs/CoordinatorService) on localhost for the
    /// tests of the "Coordinator" collection, which run one after another.
    /// </summary>
    public sealed class CoordinatorStandIn : IDisposable
    {
        public static readonly string Executable = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CoordinatorService.exe");

        private Process _process;

        public void Start()
        {
            if (_process != null && _process.HasExited == false)
            {
                return;
            }
            Stop();
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + Executable + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // The stand-in prints one line once it listens.
            _process.StandardOutput.ReadLine();
        }

        /// <summary>
        /// Stops every running stand-in, also one that a ServiceController started.
        /// </summary>
        public void Stop()
        {
            Process.Start(new ProcessStartInfo("pkill", "-f CoordinatorService.exe") { UseShellExecute = false }).WaitForExit();
            _process = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Takes the next delivery, waiting a bounded time for it.
        /// </summary>
        public static T Next<T>(BlockingCollection<T> inbox, int milliseconds = 5000) where T : class
        {
            T item;
            inbox.TryTake(out item, milliseconds);
            return item;
        }
    }

    [CollectionDefinition("Coordinator")]
    public class CoordinatorCollection : ICollectionFixture<CoordinatorStandIn>
    {
    }
}
