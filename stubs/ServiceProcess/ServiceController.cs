// Stand-in for the Windows service controller, which these machines lack. It knows the services
// that have a file in the folder named by the environment variable SYMENEX_SERVICES: the file's
// name is the service's name and its text the command that starts it. A service runs once a
// process that Start launched has written its first line on standard output, and while that
// process lives.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceController : IDisposable
    {
        public const string ServicesFolderVariable = "SYMENEX_SERVICES";

        /// <summary>
        /// The processes that Start launched and that have written their first line, by service.
        /// </summary>
        private static readonly Dictionary<string, Process> Listening = new Dictionary<string, Process>();

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get
            {
                CommandFile();
                lock (Listening)
                {
                    Process process;
                    return Listening.TryGetValue(ServiceName, out process) && process.HasExited == false
                        ? ServiceControllerStatus.Running
                        : ServiceControllerStatus.Stopped;
                }
            }
        }

        public static ServiceController[] GetServices()
        {
            string folder = Environment.GetEnvironmentVariable(ServicesFolderVariable);
            if (string.IsNullOrEmpty(folder) || Directory.Exists(folder) == false)
            {
                return new ServiceController[0];
            }
            return Directory.GetFiles(folder).Select(file => new ServiceController(Path.GetFileName(file))).ToArray();
        }

        public void Start()
        {
            string file = CommandFile();
            Process process = new Process
            {
                StartInfo = new ProcessStartInfo("/bin/sh", "\"" + file + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    WorkingDirectory = Path.GetDirectoryName(file)
                }
            };
            string name = ServiceName;
            process.OutputDataReceived += (sender, e) =>
            {
                lock (Listening)
                {
                    Listening[name] = process;
                }
            };
            process.Start();
            process.BeginOutputReadLine();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch waited = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (waited.Elapsed >= timeout)
                {
                    throw new TimeoutException("Service " + ServiceName + " did not reach " + desiredStatus + " in time.");
                }
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
        }

        private string CommandFile()
        {
            string folder = Environment.GetEnvironmentVariable(ServicesFolderVariable);
            string file = string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, ServiceName);
            if (file == null || File.Exists(file) == false)
            {
                throw new InvalidOperationException("Service " + ServiceName + " was not found on this computer.");
            }
            return file;
        }
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }
}
