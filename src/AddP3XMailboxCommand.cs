/*
 * Adds one mailbox entry that a background service polls over POP3 or IMAP, after checking that
 * the session runs as administrator. Bound parameters land in private fields. ProcessRecord then
 * normalizes them: On/Off values become booleans, the port and retention days are clamped into
 * range, header names are joined into one string, and an IMAP folder gets a default. It hands the
 * full set to SetUserSettings.AppendUserSettings, and when the store accepts the entry it asks
 * ServiceCommand.UpdateUserSetting to reload. Normalized values are written back into the fields,
 * so the property getters return the adjusted values afterwards.
 */
using System;
using System.Management.Automation;
using PS.MelveNex;

namespace PS.MelveNex
{

	[Cmdlet(VerbsCommon.Add,"P3XMailbox")]
	public class AddP3XMailboxCommand : Cmdlet
	{

		/// <summary>
		/// Public aliases of the EnumOfParameters values; ProcessRecord compares the bound fields
		/// against On and IMAP through them, so those two must keep pointing at the matching enum
		/// members.
		/// </summary>
		public static EnumOfParameters.OnOff On = EnumOfParameters.OnOff.On;
		public static EnumOfParameters.OnOff Off = EnumOfParameters.OnOff.Off;
        public static EnumOfParameters.Protocol POP = EnumOfParameters.Protocol.POP;
        public static EnumOfParameters.Protocol IMAP = EnumOfParameters.Protocol.IMAP;
        public static EnumOfParameters.Authentication AUTO = EnumOfParameters.Authentication.AUTO;
        public static EnumOfParameters.Authentication CLEAR_TEXT = EnumOfParameters.Authentication.CLEAR_TEXT;
        public static EnumOfParameters.Authentication APOP = EnumOfParameters.Authentication.APOP;
        public static EnumOfParameters.Authentication CRAM_D5 = EnumOfParameters.Authentication.CRAM_D5;
        public static EnumOfParameters.Authentication PLAIN = EnumOfParameters.Authentication.PLAIN;
		public static EnumOfParameters.TimeOut TOI = EnumOfParameters.TimeOut.TOI;
		public static EnumOfParameters.TimeOut TO1 = EnumOfParameters.TimeOut.TO1;
		public static EnumOfParameters.TimeOut TO2 = EnumOfParameters.TimeOut.TO2;
		public static EnumOfParameters.TimeOut TO3 = EnumOfParameters.TimeOut.TO3;
		public static EnumOfParameters.TimeOut TO4 = EnumOfParameters.TimeOut.TO4;
		
		/// <summary>
		/// Optional string fields start as String.Empty; ProcessRecord treats an empty sRecipient
		/// as Recipient not supplied, since ValidateNotNullOrEmpty rejects a bound empty value.
		/// </summary>
		private string sRecipient = String.Empty;
		private string sPOP3Server = String.Empty;
		private string sPassword = String.Empty;
		
		/// <summary>
		/// Defaults used when a parameter is omitted: port 0, SSL Off and AUTO authentication;
		/// sIgnoreInvalidCertificate has no parameter, is never assigned in this class and so is
		/// passed to AppendUserSettings as false.
		/// </summary>
		private int sPOP3Port = 0;	
		private EnumOfParameters.OnOff sSSL = EnumOfParameters.OnOff.Off;
		private EnumOfParameters.Authentication sAuthenticationMode = EnumOfParameters.Authentication.AUTO;
		private bool sIgnoreInvalidCertificate = false;
		
		/// <summary>
		/// Enable defaults to Off, so a mailbox added without -Enable On is stored with its
		/// connection disabled.
		/// </summary>
		private EnumOfParameters.OnOff sEnable = EnumOfParameters.OnOff.Off;
		private EnumOfParameters.OnOff sLeaveMsgOnPOP3Server = EnumOfParameters.OnOff.Off;
		private int sDaysToLeaveOnServer = 0;
		private EnumOfParameters.TimeOut sTimeOut = EnumOfParameters.TimeOut.TOI;
		/// <summary>
		/// Stays 0 unless ProcessRecord sets it to 2 for a missing Recipient; it is passed through
		/// unchanged to AppendUserSettings.
		/// </summary>
		private byte sAutoDetectRecipient = 0;
		private string sRoutingRecipients = String.Empty;
		private string sRoutingRules = String.Empty;
		
		private EnumOfParameters.Protocol sProtocol = EnumOfParameters.Protocol.POP;
		private string sImapFolder = String.Empty;
		
		/// <summary>
		/// No initializer is needed because UserName is mandatory and validated non-empty before
		/// ProcessRecord runs.
		/// </summary>
		private string sUserName;
		
		/// <summary>
		/// Null when -CustomHeaderList is omitted; ProcessRecord then passes an empty header
		/// string.
		/// </summary>
		private string[] sCustomHeaderList;

		/// <summary>
		/// The mandatory positional parameters 0 to 3 are UserName, POPServer, Password and Port,
		/// so four bare arguments bind in that order.
		/// </summary>
		[Parameter(Mandatory=true, Position=0, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true,
		HelpMessage="To see general help about this Cmdlets and its parameters, type Add-P3XMailbox -?")]
			[ValidateNotNullOrEmpty]
		public string UserName
		{
			get { return sUserName; }
			set { sUserName=value; }
		}

		[Parameter(Mandatory=true, Position=1, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true,
		HelpMessage="To see general help about this Cmdlets and its parameters, type Add-P3XMailbox -?")]
			[ValidateNotNullOrEmpty]
		public string POPServer
		{
			get { return sPOP3Server; }
			set { sPOP3Server=value; }
		}
		
		[Parameter(Mandatory=true, Position=2, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true,
		HelpMessage="To see general help about this Cmdlets and its parameters, type Add-P3XMailbox -?")]
			[ValidateNotNullOrEmpty]
		public string Password
		{
			get { return sPassword; }
			set { sPassword=value; }
		}
		
		[Parameter(Mandatory=true, Position=3, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true,
		HelpMessage="To see general help about this Cmdlets and its parameters, type Add-P3XMailbox -?")]
			[ValidateNotNullOrEmpty]
		public int Port
		{
			get { return sPOP3Port; }
			set { sPOP3Port=value; }
		}
		
        /// <summary>enables communication with the specified POP3 server</summary>
        /// <remarks>You can use this parameter at any time to disable communication with the specified POP3 server without removing the settings from the mailbox.</remarks>
        /// <value>On | Off</value>
		[Parameter(Position=4, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public EnumOfParameters.OnOff Enable
		{
			get { return sEnable; }
			set { sEnable=value; }
		}
                
		[Parameter(Position=5, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public string Recipient
		{
			get { return sRecipient; }
			set { sRecipient=value; }
		}
		
		[Parameter(Position=6, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public EnumOfParameters.Protocol Protocol
		{
			get { return sProtocol; }
			set { sProtocol=value; }
		}
		
		[Parameter(Position=7, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public string IMAPFolder
		{
			get { return sImapFolder; }
			set { sImapFolder=value; }
		}
		
		[Parameter(Position=8, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public EnumOfParameters.OnOff SSL
		{
			get { return sSSL; }
			set { sSSL=value; }
		}
		
        /// <summary>AUTO, CLEAR_TEXT, APOP, CRAM-D5, PLAIN</summary>
		[Parameter(Position=9, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public EnumOfParameters.Authentication AuthenticationMode
		{
			get { return sAuthenticationMode; }
			set { sAuthenticationMode=value; }
		}
               
		[Parameter(Position=10, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public EnumOfParameters.OnOff LeaveMessageOnPOP3Server
		{
			get { return sLeaveMsgOnPOP3Server; }
			set { sLeaveMsgOnPOP3Server=value; }
		}     

		[Parameter(Position=11, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public int DaysToLeaveOnServer
		{
			// The bound value is clamped later to 1..99, so omitting the parameter (field 0) still
			// stores 1 day.
			get { return sDaysToLeaveOnServer; }
			set { sDaysToLeaveOnServer=value; }
		}

       /// <summary> TimeOut1 "00:10:00" ,TimeOut2"00:20:00",TimeOut3"00:30:00",TimeOut4"00:40:00", TOI - Timeout Infinite </summary>
		[Parameter(Position=12, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public EnumOfParameters.TimeOut TimeOut
		{
			// The enum's integer value is what gets stored: TOI passes 0, TO1 passes 600, TO2
			// passes 1200 and so on.
			get { return sTimeOut; }
			set { sTimeOut=value; }
		}
		
        /// <summary>words in the header used by the third-party POP3 server to identify the Microsoft Exchange recipient name</summary>
        /// <example>X-Orig-Sender, X-Originating-Email, or X-AW.</example>
		[Parameter(Position=13, ValueFromPipeline=true, ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
		public string[] CustomHeaderList
		{
			get { return sCustomHeaderList; }
			set { sCustomHeaderList=value; }
		}

        /// <summary>
        /// Runs once per pipeline record; the administrator check comes first, and nothing is
        /// stored when it fails.
        /// </summary>
        protected override void ProcessRecord()
        {
            if (Utility.IsUserAdministrator())
            {
                bool enableConnection = sEnable.Equals(On);
                bool enableSsl = sSSL.Equals(On);

                // An empty Recipient means the parameter was not supplied; the entry is then
                // stored with sAutoDetectRecipient set to 2 instead of 0.
                if (sRecipient.Equals(String.Empty))
                    sAutoDetectRecipient = 2;

                bool useImap = sProtocol.Equals(IMAP);

                //fase numerica port da 0 a 65535
                if (sPOP3Port < 0)
                    sPOP3Port = 0;

                // Values are written back to the field: -1 becomes 0 and 70000 becomes 65535, so
                // AppendUserSettings only sees a port in 0..65535.
                if (sPOP3Port > 65535)
                    sPOP3Port = 65535;

                // Retention days are forced into 1..99 whether or not LeaveMessageOnPOP3Server is
                // On: 0 becomes 1 and 150 becomes 99.
                if (sDaysToLeaveOnServer < 1)
                    sDaysToLeaveOnServer = 1;

                if (sDaysToLeaveOnServer > 99)
                    sDaysToLeaveOnServer = 99;


                // Joins the header names with ", ": for X-Orig-Sender and X-AW the loop builds
                // "X-Orig-Sender, X-AW, " and the Remove call trims the last separator, giving
                // "X-Orig-Sender, X-AW".
                string customHeadersIncoming = String.Empty;
                if (sCustomHeaderList != null)
                {
                    foreach (string s in sCustomHeaderList)
                        customHeadersIncoming += s + ", ";

                    customHeadersIncoming = customHeadersIncoming.Remove(customHeadersIncoming.Length - 2, 2);
                }

                // An IMAP entry without a folder is stored as Inbox; a POP entry keeps whatever
                // IMAPFolder was given, which is empty by default.
                if (sProtocol.Equals(IMAP) && String.IsNullOrEmpty(sImapFolder))
                    sImapFolder = "Inbox";

                bool leaveMessageOnPop3Server = sLeaveMsgOnPOP3Server.Equals(On);

                try
                {
                    ExchangeConnectorSettings.SetUserSettings setUserSettings = new ExchangeConnectorSettings.SetUserSettings();

                    // Argument order must match AppendUserSettings: the authentication mode is
                    // narrowed to its byte value (CRAM_D5 becomes 3), the timeout passes its
                    // integer value, and both routing arguments are passed empty.
                    bool result = setUserSettings.AppendUserSettings(sRecipient, sUserName, sPassword, sPOP3Server, sPOP3Port,
                                    enableSsl, sIgnoreInvalidCertificate, (byte)sAuthenticationMode, enableConnection,
                                    leaveMessageOnPop3Server, sDaysToLeaveOnServer, (Int32)sTimeOut, sAutoDetectRecipient,
                                    customHeadersIncoming, String.Empty, String.Empty, useImap, sImapFolder);

                    // This cmdlet does no duplicate check of its own; a false result from
                    // AppendUserSettings is reported as the user and server pair already existing.
                    if (result == true)
                    {
                        try
                        {
                            // The entry is already stored at this point; the reload only informs
                            // the running service, so any exception here is swallowed and reported
                            // as a hint to start the service.
                            ServiceCommand.UpdateUserSetting();
                            WriteObject("New Mailbox is succesfull created.", true);
                        }
                        catch
                        {
                            WriteObject("New Mailbox is succesfull created. Please start the service.", true);
                        }
                    }
                    else
                        WriteWarning("The user '" + sUserName + "' combined with the server '" + sPOP3Server + "' already exists.");

                    setUserSettings = null;
                }
                catch (InvalidOperationException e)
                {
                    // Only InvalidOperationException from creating or calling SetUserSettings
                    // becomes a non-terminating error; other exceptions propagate and stop the
                    // cmdlet.
                    WriteError(new ErrorRecord(e, "*****************************", ErrorCategory.InvalidOperation, "NULL"));
                }
            }
            else
                WriteWarning("Insufficient rights. Powershell must be run as administrator");
        }

        

    }
                
}
