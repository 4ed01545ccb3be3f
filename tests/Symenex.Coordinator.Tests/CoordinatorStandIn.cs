using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;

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

        private readonly string _services = Path.Combine(Path.GetTempPath(), "symenex-services-" + Process.GetCurrentProcess().Id);
        private Process _process;

        /// <summary>
        /// Makes the coordinator a known service whose command starts the stand-in, before the
        /// first use of Symenex.Service.Coordinator's CoordinatorClient reads the service list.
        /// </summary>
        public CoordinatorStandIn()
        {
            Directory.CreateDirectory(_services);
            File.WriteAllText(Path.Combine(_services, Symenex.Service.Coordinator.CoordinatorClient.COORDINATOR_SERVICE_NAME), "exec mono \"" + Executable + "\"\n");
            Environment.SetEnvironmentVariable(ServiceController.ServicesFolderVariable, _services);
        }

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
            Directory.Delete(_services, true);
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

        /// <summary>
        /// Under Mono a channel whose server has gone stays Opened, so the tests fault the channel
        /// themselves: it sits behind the proxy's InnerChannel, in the field "channel" of its real
        /// proxy.
        /// </summary>
        public static void Fault(IClientChannel innerChannel)
        {
            object realProxy = RemotingServices.GetRealProxy(innerChannel);
            object channel = realProxy.GetType().GetField("channel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(realProxy);
            typeof(CommunicationObject).GetMethod("Fault", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(channel, null);
        }
    }

    [CollectionDefinition("Coordinator")]
    public class CoordinatorCollection : ICollectionFixture<CoordinatorStandIn>
    {
    }
}
