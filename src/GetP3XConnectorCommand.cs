using System;
using System.Management.Automation;
using PS.MelveNex;

namespace PS.MelveNex
{

	/// <summary>
	/// Prints the connector configuration and the service status. Unlike the other cmdlets here, it
	/// does not check for administrator rights.
	/// </summary>
	[Cmdlet(VerbsCommon.Get,"P3XConnector")]
		public class GetP3XConnectorCommand : Cmdlet
		{
			protected override void ProcessRecord()
			{
				ExchangeConnectorSettings.GetConfiguration getConfiguration = new ExchangeConnectorSettings.GetConfiguration();
                WriteObject(String.Empty);
				WriteObject("Exchange Server   :   " + getConfiguration.GetexchangeServer, true);
				WriteObject("SMTP Port         :   " + getConfiguration.GetsmtpPort, true);
				WriteObject("Threads           :   " + getConfiguration.GetmaxConnections, true);
				WriteObject("Interval (min.)   :   " + getConfiguration.Getinterval, true);
				// Boolean settings are shown as On or Off, following the On/Off values that
				// Set-P3XConnector accepts.
				string retvalue = @"Off";
                if (getConfiguration.GetsmtpSsl)
                    retvalue = @"On";
				WriteObject("SSL Mode          :   " + retvalue, true);
				// The reject mode text follows the SMTPDeleteUnableMessage flag. False means the
				// message is kept on the POP3 server.
				string retvalue1 = @"The message will remain on the POP3 server";
                if (getConfiguration.GetSMTPDeleteUnableMessage)
                    retvalue1 = @"The message will be deleted permanently";
				WriteObject("Reject Mode       :   " + retvalue1, true);
				string retvalue2 = @"Off";
                if (getConfiguration.GetSendServiceMail)
                    retvalue2 = @"On";
				WriteObject("Send Service Mail :   " + retvalue2, true);
				WriteObject("Send Mail to      :   " + getConfiguration.GetServiceMailTO, true);
				string retvalue3 = @"Off";

                if (getConfiguration.GetEnableEventLog)
                    retvalue3 = @"On";
				WriteObject("Enable Event Log  :   " + retvalue3, true);
                WriteObject("Service status    :   " + ServiceCommand.ServiceMonitor(), true);
                WriteObject(String.Empty);
			}
		}
}
