// Stand-in for Windows' service manager and the connector's service, which these machines lack:
// ServiceController keeps the service's status in a file in the temp folder named after the
// service (stopped while there is no file), so that a start lasts from one command to the next.
// Custom commands sent to the running service are added to that file, one number a line.
using System.IO;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public class ServiceController
    {
        private readonly string stateFile;

        public ServiceController(string name)
        {
            stateFile = Path.Combine(Path.GetTempPath(), name);
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!File.Exists(stateFile))
                    return ServiceControllerStatus.Stopped;
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), File.ReadAllLines(stateFile)[0]);
            }
        }

        public void Start()
        {
            File.WriteAllText(stateFile, ServiceControllerStatus.Running + Environment.NewLine);
        }

        public void Stop()
        {
            File.Delete(stateFile);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                Thread.Sleep(100);
            }
        }

        public void ExecuteCommand(int command)
        {
            if (Status != ServiceControllerStatus.Running)
                throw new InvalidOperationException("Cannot control the service while it is not running.");
            File.AppendAllText(stateFile, command + Environment.NewLine);
        }
    }
}
