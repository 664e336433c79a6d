/*
 * Three cmdlets pass straight through to ServiceCommand. Start and Stop control the connector
 * service and require administrator rights, while Invoke asks for an immediate download without
 * that check. Each writes the returned result between two blank lines.
 */
using System;
using System.Management.Automation;
using System.ServiceProcess;

namespace PS.MelveNex
{

		[Cmdlet(VerbsLifecycle.Start,"P3XConnector")]
		public class StartP3XConnectorCommand : Cmdlet
		{
			protected override void ProcessRecord()
			{
                if(Utility.IsUserAdministrator())
                {
                    WriteObject(String.Empty);
                    // The true flag makes PowerShell enumerate a collection result, writing each
                    // item as its own output object.
                    WriteObject(ServiceCommand.StartService(), true);
                    WriteObject(String.Empty);
                }
                else
                    WriteWarning("Insufficient rights. Powershell must be run as administrator");
            }
		}

		[Cmdlet(VerbsLifecycle.Stop,"P3XConnector")]
		public class StopP3XConnectorCommand : Cmdlet
		{
			protected override void ProcessRecord()
			{
                // Same pattern as Start: a non-administrator gets a warning, and the service is
                // left untouched.
                if(Utility.IsUserAdministrator())
                {
                    WriteObject(String.Empty);
                    WriteObject(ServiceCommand.StopService(), true);
                    WriteObject(String.Empty);
                }
                else
                    WriteWarning("Insufficient rights. Powershell must be run as administrator");
            }
		}


	/// <summary>
		/// Forza il download
		/// </summary>
		[Cmdlet(VerbsLifecycle.Invoke,"P3XConnector")]
		public class InvokeP3XConnector : Cmdlet
		{
			protected override void ProcessRecord()
			{
                WriteObject(String.Empty);
                WriteObject(ServiceCommand.DownloadNow(), true);
                WriteObject(String.Empty);
			}
        }
}
