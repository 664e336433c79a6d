/*
 * Prints the connector's stored settings and the service status as labelled lines, reading every
 * setting from one GetConfiguration instance; it makes no administrator check and changes nothing.
 */
using System;
using System.Management.Automation;
using PS.MelveNex;

namespace PS.MelveNex
{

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
				// Boolean settings are shown as On or Off rather than True or False; the reject
				// flag is shown as a sentence saying whether an undeliverable message stays on the
				// POP3 server or is deleted.
				string sslMode = @"Off";
                if (getConfiguration.GetsmtpSsl)
                    sslMode = @"On";
				WriteObject("SSL Mode          :   " + sslMode, true);
				string rejectMode = @"The message will remain on the POP3 server";
                if (getConfiguration.GetSMTPDeleteUnableMessage)
                    rejectMode = @"The message will be deleted permanently";
				WriteObject("Reject Mode       :   " + rejectMode, true);
				string sendServiceMail = @"Off";
                if (getConfiguration.GetSendServiceMail)
                    sendServiceMail = @"On";
				WriteObject("Send Service Mail :   " + sendServiceMail, true);
				WriteObject("Send Mail to      :   " + getConfiguration.GetServiceMailTO, true);
				string enableEventLog = @"Off";

                if (getConfiguration.GetEnableEventLog)
                    enableEventLog = @"On";
				WriteObject("Enable Event Log  :   " + enableEventLog, true);
                // Status text comes from ServiceCommand.ServiceMonitor, queried at print time
                // rather than read from the configuration.
                WriteObject("Service status    :   " + ServiceCommand.ServiceMonitor(), true);
                WriteObject(String.Empty);
			}
		}
}
