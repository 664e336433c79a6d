/*
 * Changes the connector's stored settings, with administrator rights required. The current
 * configuration is read first. Each supplied parameter that passes its range check replaces one of
 * those values and prints an update line. If anything changed, the complete set is written back
 * with SetConfiguration.WriteConfiguration, and then the service is asked to reload. Parameters
 * left out keep their stored values because their fields still hold the null or -1 defaults.
 */
using System;
using System.Management.Automation;
using PS.MelveNex;

namespace PS.MelveNex

{
	[Cmdlet(VerbsCommon.Set,"P3XConnector")]
		public class SetP3XConnectorCommand : Cmdlet
		{
			/// <summary>
			/// Null means ExchangeServer was not given; ValidateNotNullOrEmpty keeps a bound value
			/// non-empty.
			/// </summary>
			private string sExchangeServer;
			/// <summary>
			/// -1 marks each numeric or On/Off setting as not supplied; it fails every range check
			/// in ProcessRecord, so the stored value is kept.
			/// </summary>
			private int sExchangePort = -1;
			private int sExchangeThreads = -1;
			private int sExchangeInterval = -1;
			/// <summary>
			/// The On/Off settings are held as int so they can carry -1; the properties convert
			/// between the two, Off to 0 and On to 1.
			/// </summary>
			private int sExchangeSSL = -1;
			private int sSMTPDeleteUnableMessage = -1;
			private int sEnableSendMail = -1;
			private string sMailAddress;
			private int sEnableEventLog = -1;	
			
			[Parameter(Position=0,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public string ExchangeServer
			{
				get { return sExchangeServer; }
				set { sExchangeServer = value; }
			}
			
			[Parameter(Position=1,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public int ExchangePort
			{
				get { return sExchangePort; }
				set { sExchangePort = value; }
			}
			
			[Parameter(Position=2,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public int Threads
			{
				get { return sExchangeThreads; }
				set { sExchangeThreads = value; }
			}
			
			[Parameter(Position=3,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public int Interval
			{
				get { return sExchangeInterval; }
				set { sExchangeInterval = value; }
			}
			
			[Parameter(Position=4,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public EnumOfParameters.OnOff SSL
			{
				// Before the parameter is bound, the getter returns OnOff cast from -1, which is
				// neither Off nor On.
				get { return (EnumOfParameters.OnOff)(sExchangeSSL); }
				set { sExchangeSSL = (int)value; }
			}
			
			[Parameter(Position=5,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public EnumOfParameters.OnOff DelUnableMessage
			{
				get { return (EnumOfParameters.OnOff)(sSMTPDeleteUnableMessage); }
				set { sSMTPDeleteUnableMessage = (int)value; }
			}

			[Parameter(Position=6,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
               		[ValidateNotNullOrEmpty]
			public EnumOfParameters.OnOff EnabSendMail
			{
				get { return (EnumOfParameters.OnOff)(sEnableSendMail); }
				set { sEnableSendMail = (int)value; }
			}

			
			[Parameter(Position=7,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public string MailAddress
			{
				get { return sMailAddress; }
				set { sMailAddress = value; }
			}

			
			[Parameter(Position=8,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public EnumOfParameters.OnOff EnabEventLog
			{
				get { return (EnumOfParameters.OnOff)(sEnableEventLog); }
				set { sEnableEventLog = (int)value; }
			}


			protected override void ProcessRecord()
			{
                if (Utility.IsUserAdministrator())
                {
                    // Set by any accepted parameter; it decides whether the configuration is
                    // written and the service reloaded.
                    bool do_update = false;

                    //lettura del file di configurazione
                    ExchangeConnectorSettings.GetConfiguration getConfiguration = new ExchangeConnectorSettings.GetConfiguration();
                    // These stored values are the baseline: any setting not overridden below is
                    // written back unchanged.
                    int exchangeThreads = getConfiguration.GetmaxConnections;
                    int exchangeInterval = getConfiguration.Getinterval;
                    string exchangeServerName = getConfiguration.GetexchangeServer;
                    string exchangeServerPort = getConfiguration.GetsmtpPort;
                    bool enableExchangeSsl = getConfiguration.GetsmtpSsl;
                    bool smtpDeleteUnableMessage = getConfiguration.GetSMTPDeleteUnableMessage;
                    bool enableSendMail = getConfiguration.GetSendServiceMail;
                    string serviceMailTo = getConfiguration.GetServiceMailTO;
                    bool enableEventLog = getConfiguration.GetEnableEventLog;
                    //-------------------------------

                    ExchangeConnectorSettings.SetConfiguration setConfiguration = new ExchangeConnectorSettings.SetConfiguration();

                    #region elaborazione dei parametri

                    // Accepted only in 1..60: a value of 75 is dropped without any message, and
                    // the stored interval stays.
                    if (sExchangeInterval > 0 && sExchangeInterval <= 60)
                    {
                        exchangeInterval = sExchangeInterval;
                        do_update = true;
                        WriteObject("Updating interval: " + sExchangeInterval);

                    }

                    // Any port in 0..65535 is accepted, including 0, and is kept as its decimal
                    // string because GetsmtpPort supplies the port as text.
                    if (sExchangePort >= 0 && sExchangePort < 65536)
                    {
                        exchangeServerPort = sExchangePort.ToString();
                        do_update = true;
                        WriteObject("Updating Exchange Server port: " + exchangeServerPort);
                    }

                    // The server name or address is taken as given, with no format check, unlike
                    // MailAddress.
                    if (sExchangeServer != null)
                    {
                         exchangeServerName = sExchangeServer;
                        do_update = true;
                        WriteObject("Updating Exchange Server name or IP address: " + sExchangeServer);
                    }

                    if (sExchangeSSL >= 0)
                    {
                        // Convert.ToBoolean maps the stored int to a flag: On (1) gives true and
                        // Off (0) gives false.
                        enableExchangeSsl = Convert.ToBoolean(sExchangeSSL);
                        do_update = true;
                        // The printed value is cast back to OnOff, so the line shows On or Off
                        // rather than 1 or 0.
                        WriteObject("Updating \"SSL\" parameter: " + (EnumOfParameters.OnOff)sExchangeSSL);
                    }

                    // Threads must be in 1..300; 0 or 500 leaves the stored limit unchanged
                    // without a message.
                    if (sExchangeThreads > 0 && sExchangeThreads <= 300)
                    {
                        exchangeThreads = sExchangeThreads;
                        do_update = true;
                        WriteObject("Updating Threads limit: " + sExchangeThreads);
                    }

                    if (sSMTPDeleteUnableMessage >= 0)
                    {
                        smtpDeleteUnableMessage = Convert.ToBoolean(sSMTPDeleteUnableMessage);
                        do_update = true;
                        WriteObject("Updating \"delete unable message\" parameter: " + (EnumOfParameters.OnOff)sSMTPDeleteUnableMessage);
                    }

                    if (sEnableSendMail >= 0)
                    {
                        enableSendMail = Convert.ToBoolean(sEnableSendMail);
                        do_update = true;
                        WriteObject("Updating \"enable send mail\" parameter: " + (EnumOfParameters.OnOff)sEnableSendMail);
                    }

                    if (sMailAddress != null)
                    {
                        // An address that fails Utility.isEmail only prints a notice; it does not
                        // set do_update, so on its own it causes nothing to be written.
                        if (Utility.isEmail(sMailAddress))
                        {
                              serviceMailTo = sMailAddress;
                              do_update = true;
                              WriteObject("Updating notification mail address: " + sMailAddress);
                        }
                        else
                              WriteObject(sMailAddress  + " is not a valid e-mail address.");
                    }

                    if (sEnableEventLog >= 0)
                    {
                        enableEventLog = Convert.ToBoolean(sEnableEventLog);
                        do_update = true;
                        WriteObject("Updating Event Enable: " + (EnumOfParameters.OnOff)sEnableEventLog);
                    }

                    #endregion

                    // WriteConfiguration receives all settings at once, changed or not, so every
                    // value read above must be passed back in the same order; nothing is written
                    // when no parameter was accepted.
                    if (do_update)
                    {
                        setConfiguration.WriteConfiguration(0, exchangeThreads, exchangeInterval, exchangeServerName, exchangeServerPort,
                                                            enableExchangeSsl, smtpDeleteUnableMessage, enableSendMail, serviceMailTo, enableEventLog);
                        setConfiguration = null;
                        try
                        {
                            // The new settings are already saved; a failed reload is ignored and
                            // produces no output.
                            ServiceCommand.UpdateConfiguration();
                        }
                        catch
                        { }
                    }
                }
                else
                    WriteWarning("Insufficient rights. Powershell must be run as administrator");
            }
		}
}
