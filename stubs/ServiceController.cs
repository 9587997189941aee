// Stand-in for the Windows service control manager (System.ServiceProcess.ServiceController), compiled in off Windows.
// A service is a folder $SCM_DIR/<name>/ (SCM_DIR defaults to scm in the temp folder) whose file "status" holds its status.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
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

    public class ServiceController
    {
        private static readonly string scmDir = Environment.GetEnvironmentVariable("SCM_DIR") ?? Path.Combine(Path.GetTempPath(), "scm");

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        private string StatusPath => Path.Combine(scmDir, ServiceName, "status");

        public ServiceControllerStatus Status => Enum.Parse<ServiceControllerStatus>(File.ReadAllText(StatusPath).Trim());

        public static ServiceController[] GetServices()
        {
            return Directory.CreateDirectory(scmDir).GetDirectories().Select(d => new ServiceController(d.Name)).ToArray();
        }

        public void Stop()
        {
            // In this stub, Stop sets Stopped at once, unlike Windows, which only sends a stop
            // request.
            File.WriteAllText(StatusPath, nameof(ServiceControllerStatus.Stopped));
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            while (Status != desiredStatus)
            {
                Thread.Sleep(250);
            }
        }
    }
}
