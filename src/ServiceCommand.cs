/*
 * Drives the P3XConnector Windows service through ServiceController, creating a new controller in
 * each method so that the status it reads is current. Start and Stop return at once when the
 * service is already in the target state; otherwise they wait up to StatusTimeOut for it. Settings
 * changes are sent as custom commands: DownloadNow checks the status first, while the two Update
 * methods leave the not-running case to ExecuteCommand.
 */
using System;
using System.ServiceProcess;

namespace PS.MelveNex
{
    /// <summary>
    /// Talks to the connector's Windows service. The methods that the cmdlets print return the
    /// status text; the Update methods throw while the service is not running.
    /// </summary>
    static class ServiceCommand
    {
        private const string ServiceName = "P3XConnector";

        // Custom commands of the connector's service (128 to 255).
        private const int ReloadUserSettings = 128;
        private const int ReloadConfiguration = 129;
        private const int Download = 130;

        private static readonly TimeSpan StatusTimeOut = TimeSpan.FromSeconds(30);

        public static string StartService()
        {
            ServiceController service = new ServiceController(ServiceName);
            if (service.Status == ServiceControllerStatus.Running)
                return "The service is already running.";

            service.Start();
            // WaitForStatus throws when the timeout passes first, so the success text is returned
            // only once Running is seen.
            service.WaitForStatus(ServiceControllerStatus.Running, StatusTimeOut);
            return "The service has been started.";
        }

        public static string StopService()
        {
            ServiceController service = new ServiceController(ServiceName);
            if (service.Status == ServiceControllerStatus.Stopped)
                return "The service is already stopped.";

            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, StatusTimeOut);
            return "The service has been stopped.";
        }

        public static string ServiceMonitor()
        {
            // The status enum's name, such as Running or Stopped, is the printed text.
            return new ServiceController(ServiceName).Status.ToString();
        }

        public static string DownloadNow()
        {
            ServiceController service = new ServiceController(ServiceName);
            if (service.Status != ServiceControllerStatus.Running)
                return "The service is not running.";

            service.ExecuteCommand(Download);
            return "The download has been requested.";
        }

        public static void UpdateUserSetting()
        {
            new ServiceController(ServiceName).ExecuteCommand(ReloadUserSettings);
        }

        public static void UpdateConfiguration()
        {
            new ServiceController(ServiceName).ExecuteCommand(ReloadConfiguration);
        }
    }
}
