// Stand-in for System.ServiceProcess.ServiceController (Mono's throws NotImplementedException on
// Linux; the Windows service control manager does not exist here). A service is installed by an
// appSettings entry of the calling program: key = service name, value = the service exe (relative
// to the program's folder). Start runs it with mono-service (lock file in the temp folder), Stop
// sends the process in that lock file SIGTERM, which runs the service's OnStop.
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus { Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused }

    public class TimeoutException : SystemException { public TimeoutException(string message) : base(message) { } }

    public class ServiceController
    {
        public ServiceController() { }
        public ServiceController(string name) { ServiceName = name; }

        public string ServiceName { get; set; }

        string Exe
        {
            get
            {
                string exe = ConfigurationManager.AppSettings[ServiceName ?? ""];
                if (string.IsNullOrEmpty(exe))
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe));
            }
        }

        string LockFile => Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(Exe) + ".lock");

        int Pid
        {
            get
            {
                int pid;
                return File.Exists(LockFile) && int.TryParse(File.ReadAllText(LockFile).Trim(), out pid) && Directory.Exists("/proc/" + pid) ? pid : 0;
            }
        }

        public ServiceControllerStatus Status => Pid != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
                throw new InvalidOperationException("An instance of the service is already running.");
            string exe = Exe;
            File.Delete(LockFile); // left by a service that ended without removing it; mono-service would not start
            Process.Start(new ProcessStartInfo("mono-service", "-l:\"" + LockFile + "\" -d:\"" + Path.GetDirectoryName(exe) + "\" -m:" + ServiceName.Replace(' ', '_') + " \"" + exe + "\"") { UseShellExecute = false });
        }

        public void Stop()
        {
            int pid = Pid;
            if (pid == 0)
                throw new InvalidOperationException("The service has not been started.");
            Process.Start(new ProcessStartInfo("kill", pid.ToString()) { UseShellExecute = false }).WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus) { WaitForStatus(desiredStatus, TimeSpan.MaxValue); }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (watch.Elapsed >= timeout)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(100);
            }
        }
    }
}
