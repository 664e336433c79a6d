/*
 * Updates one stored mailbox connector entry from command-line parameters. ProcessRecord requires
 * an administrator session, loads every entry through GetUserSettings and resolves Index to a
 * single entry. It copies all of that entry's stored values into locals, then overlays only the
 * parameters that were supplied, announcing each change. The full set goes to
 * SetUserSettings.UpdateUserSettings only when at least one value changed, and after a successful
 * save ServiceCommand.UpdateUserSetting is called.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;


using ExchangeConnectorSettings;

namespace PS.MelveNex
{
    [Cmdlet("Set", "P3XMailbox")]
    public class SetP3XMailboxCommand : Cmdlet
    {
        private string StrUserName;
        private string StrPOPServer;
        private string StrRecipient;
        private string StrPassword;
        private string[] strCustomHeaderList;
        private string strIMAPFolder;

        /// <summary>
        /// The integer and enum-backed fields start at -1, meaning "not supplied"; ProcessRecord
        /// changes a setting only when its field has moved off that mark.
        /// </summary>
        private int intPort = -1;
        /// <summary>
        /// A supplied value is later converted with Convert.ToBoolean, so 0 means POP and any other
        /// number means IMAP.
        /// </summary>
        private int ByteProtocol = -1; // Is stored as bool.

        private int _OnOffSSL = -1;
        private int ByteAuthenticationMode = -1;
        private int _OnOffEnable = -1;
        private int BoolLeaveMsgOnPOP3Server = -1; // Is stored as bool.
        private int IntDaysToLeaveOnServer = -1;
        private int IntConnectTimeOut = -1;
        private int _OnOffAutoDetectRecipient = -1;

        /// <summary>
        /// Entry selector, converted to a string in ProcessRecord: either a 1-based number or a
        /// "username:servername" pair.
        /// </summary>
        private EnumOfParameters.IDSearchIndex MBSearchPK = string.Empty;

        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]

        public EnumOfParameters.IDSearchIndex Index
        {
            get { return MBSearchPK; }
            set { this.MBSearchPK = value; }
        }

        [Parameter(Position = 1, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string UserName
        {
            get { return StrUserName; }
            set { this.StrUserName = value; }
        }

        [Parameter(Position = 2, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string POPServer
        {
            get { return StrPOPServer; }
            set { this.StrPOPServer = value; }
        }

        [Parameter(Position = 3, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string Password
        {
            get { return StrPassword; }
            set { this.StrPassword = value; }
        }

        [Parameter(Position = 4, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public int Port
        {
            get { return intPort; }
            set { this.intPort = value; }
        }

        [Parameter(Position = 5, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.OnOff Enable
        {
            get { return (EnumOfParameters.OnOff)_OnOffEnable; }
            set { this._OnOffEnable = (int)value; }
        }

        [Parameter(Position = 6, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string Recipient
        {
            get { return StrRecipient; }
            set { this.StrRecipient = value; }
        }

        [Parameter(Position = 7, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.Protocol Protocol
        {
            get { return (EnumOfParameters.Protocol)ByteProtocol; }
            set { this.ByteProtocol = (int)value; }
        }

        [Parameter(Position = 8, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string IMAPFolder
        {
            get { return strIMAPFolder; }
            set { this.strIMAPFolder = value; }
        }

        [Parameter(Position = 9, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.OnOff SSL
        {
            get { return (EnumOfParameters.OnOff)_OnOffSSL; }
            set { this._OnOffSSL = (int)value; }
        }

        [Parameter(Position = 10, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.Authentication AuthenticationMode
        {
            get { return (EnumOfParameters.Authentication)ByteAuthenticationMode; }
            set { this.ByteAuthenticationMode = (int)value; }
        }

        [Parameter(Position = 11, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.OnOff LeaveMessageOnPOP3Server
        {
            get { return (EnumOfParameters.OnOff)BoolLeaveMsgOnPOP3Server; }
            set { this.BoolLeaveMsgOnPOP3Server = (int)value; }
        }
        [Parameter(Position = 12, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public int DaysToLeaveOnServer
        {
            get { return IntDaysToLeaveOnServer; }
            set { this.IntDaysToLeaveOnServer = value; }
        }
        /// <summary>
        /// The enum is kept as its underlying number, which both cmdlets display divided by 60 as
        /// minutes.
        /// </summary>
        [Parameter(Position = 13, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.TimeOut TimeOut
        {
            get { return (EnumOfParameters.TimeOut)IntConnectTimeOut; }
            set { this.IntConnectTimeOut = (int)value; }
        }

        [Parameter(Position = 14, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.OnOff AutoDetectMode
        {
            get { return (EnumOfParameters.OnOff)_OnOffAutoDetectRecipient; }
            set { this._OnOffAutoDetectRecipient = (int)value; }
        }

        [Parameter(Position = 15, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public string[] CustomHeaderList
        {
            get { return strCustomHeaderList; }
            set { this.strCustomHeaderList = value; }
        }

        /// <summary>
        /// Runs once per pipeline input and updates at most one entry per call.
        /// </summary>
        protected override void ProcessRecord()
        {
            // Without administrator rights only a warning is written, and the settings are never
            // read.
            if (Utility.IsUserAdministrator())
            {
                // Settings are read on every call, so the overlay starts from what is stored now.
                GetUserSettings GetUserSettingsObject = new GetUserSettings("SETTINGS_KEY_PLACEHOLDER");
                SetUserSettings SetUserSettingsObject = new SetUserSettings();

                GetUserSettingsObject.ReadUserSettings();

                int MBIndex = 0;
                bool _bitToWork = false;
                string _mailbox_name = string.Empty;
                string _serverName = string.Empty;
                string _recipient = string.Empty;
                string _user_name = string.Empty;
                string _password = string.Empty;
                string clone_serverName = string.Empty;
                int _serverPort = 0;
                bool _ssl = false;
                bool _IgnoreInvalidCertificate = false;
                byte _AuthenticationMode = 0;
                bool _enable = false;
                bool _leaveMsgOnPOP3Server = false;
                int _daysToLeaveOnServer = 0;
                int _ConnectTimeOut = 0;
                byte _AutoDetectRecipient = 0;
                string _CustomHeadersList = string.Empty;
                string _RoutingRecipient = string.Empty;
                string _RoutingRules = string.Empty;
                bool _ImapMode = false;
                string _ImapFolder = string.Empty;

                // The selector is first parsed as a number; only when that throws is it tried as a
                // "username:servername" pair.
                string _searchKey = (string)MBSearchPK;
                try
                {
                    MBIndex = Convert.ToInt32(_searchKey);
                }
                catch
                {
                    // A selector that is neither numeric nor contains a colon leaves MBIndex at 0,
                    // which the decrement below turns into -1, so nothing is changed and no
                    // message is written.
                    if (_searchKey.Contains(":"))
                    {
                        // We found 2 items, the username & servername.
                        string[] ArrTmp = Utility.SplitItems(_searchKey, ':');

                        // start search.
                        for (int u = 0; u <= GetUserSettingsObject.GetHowManyUsers; u++)
                        {
                            if ((GetUserSettingsObject.Getmailbox_name[u] == ArrTmp[0]) && (GetUserSettingsObject.GetserverName[u].ToLower() == ArrTmp[1].ToLower()))
                            {
                                // Setting u + 1 lets both paths end 1-based before the shared
                                // decrement: a match at position 4 gives 5 here and 4 afterwards.
                                // A pair with no match leaves 0, and nothing happens.
                                MBIndex = u + 1;
                                break;
                            }
                        }
                    }
                }
                // Turns the 1-based selector into a position: "2" becomes 1, while "0" becomes -1
                // and fails the range check.
                MBIndex--;

                if ((MBIndex >= 0) && (MBIndex <= GetUserSettingsObject.GetHowManyUsers))
                {
                    // Every stored value is loaded first so that values the caller did not supply
                    // are written back unchanged. This includes the certificate, routing recipient
                    // and routing rules values, which have no parameter here.
                    _mailbox_name = GetUserSettingsObject.Getmailbox_name[MBIndex];
                    _serverName = GetUserSettingsObject.GetserverName[MBIndex];
                    _recipient = GetUserSettingsObject.Getrecipient[MBIndex];
                    // _mailbox_name and _serverName keep the entry's current identity, while
                    // _user_name and clone_serverName start as copies and take any new user or
                    // server name; both pairs are passed to UpdateUserSettings.
                    _user_name = GetUserSettingsObject.Getmailbox_name[MBIndex];
                    _password = GetUserSettingsObject.Getpassword[MBIndex];
                    clone_serverName = GetUserSettingsObject.GetserverName[MBIndex];
                    try
                    {
                        // An unparsable stored port becomes 0, which is written back unless Port
                        // is supplied.
                        _serverPort = Convert.ToInt32(GetUserSettingsObject.GetserverPort[MBIndex]);
                    }
                    catch
                    {
                        _serverPort = 0;
                    }
                    _ssl = GetUserSettingsObject.Getssl[MBIndex];
                    _IgnoreInvalidCertificate = GetUserSettingsObject.GetIgnoreInvalidCertificate[MBIndex];
                    _AuthenticationMode = GetUserSettingsObject.GetAuthenticationMode[MBIndex];
                    _enable = GetUserSettingsObject.Getenable[MBIndex];
                    _leaveMsgOnPOP3Server = GetUserSettingsObject.GetleaveMsgOnPOP3Server[MBIndex];
                    _daysToLeaveOnServer = GetUserSettingsObject.GetdaysToLeaveOnServer[MBIndex];
                    _ConnectTimeOut = GetUserSettingsObject.GetConnectTimeOut[MBIndex];
                    _AutoDetectRecipient = GetUserSettingsObject.GetAutoDetectRecipient[MBIndex];
                    _CustomHeadersList = GetUserSettingsObject.GetCustomHeadersList[MBIndex];
                    _RoutingRecipient = GetUserSettingsObject.GetRoutingRecipient[MBIndex];
                    _RoutingRules = GetUserSettingsObject.GetRoutingRules[MBIndex];
                    _ImapMode = GetUserSettingsObject.GetImapMode[MBIndex];
                    _ImapFolder = GetUserSettingsObject.GetImapFolder[MBIndex];

                    // From here on, each supplied parameter overrides its local value, sets
                    // _bitToWork and writes a progress line with the 1-based entry number.
                    if (StrUserName != null)
                    {
                        _bitToWork = true;
                        _user_name = StrUserName;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating User name: " + StrUserName);
                    }

                    if (StrPOPServer != null)
                    {
                        _bitToWork = true;
                        clone_serverName = StrPOPServer;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating POP3 Server: " + StrPOPServer);
                    }

                    // The -1 default fails this test, and so does any value outside 0 to 65535,
                    // which is dropped without a message.
                    if ((intPort >= 0) && (intPort <= 65535))
                    {
                        _bitToWork = true;
                        _serverPort = intPort;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Port: " + intPort);
                    }

                    if (StrRecipient != null)
                    {
                        _bitToWork = true;
                        _recipient = StrRecipient;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Recipient: " + StrRecipient);
                    }

                    if (StrPassword != null)
                    {
                        _bitToWork = true;
                        _password = StrPassword;
                        // The password text itself is never echoed.
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Password: *************");
                    }

                    if (ByteProtocol >= 0)
                    {
                        _bitToWork = true;

                        // Convert.ToBoolean maps 0 to false, which Get-P3XMailbox shows as POP,
                        // and any other number to true, shown as IMAP.
                        _ImapMode = Convert.ToBoolean(ByteProtocol);
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Protocol: " + Protocol.ToString());

                        // Switching to IMAP with no folder set, or an empty one, defaults the folder to "Inbox". A
                        // folder passed in this same call still overrides it below.
                        if ((_ImapMode) && String.IsNullOrEmpty(_ImapFolder))
                            _ImapFolder = "Inbox";
                    }

                    if (strIMAPFolder != null)
                    {
                        _bitToWork = true;
                        _ImapFolder = strIMAPFolder;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating IMAP Folder: " + strIMAPFolder);
                    }

                    if (_OnOffSSL >= 0)
                    {
                        _bitToWork = true;
                        // Any nonzero OnOff number turns SSL on; 0 turns it off.
                        _ssl = Convert.ToBoolean(_OnOffSSL);
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating SSL: " + (EnumOfParameters.OnOff)_OnOffSSL);
                    }

                    if (ByteAuthenticationMode >= 0)
                    {
                        _bitToWork = true;
                        // The enum's number is cast to a byte; Get-P3XMailbox prints codes 1 to 4
                        // by name and any other code as AUTO.
                        _AuthenticationMode = (byte)ByteAuthenticationMode;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Authentication Mode: " + (EnumOfParameters.Authentication)ByteAuthenticationMode);
                    }

                    if (_OnOffEnable >= 0)
                    {
                        _bitToWork = true;
                        _enable = Convert.ToBoolean(_OnOffEnable);
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Enable: " + (EnumOfParameters.OnOff)_OnOffEnable);
                    }

                    if (BoolLeaveMsgOnPOP3Server >= 0)
                    {
                        _bitToWork = true;
                        _leaveMsgOnPOP3Server = Convert.ToBoolean(BoolLeaveMsgOnPOP3Server);
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Leave msg on POP3Server: " + (EnumOfParameters.OnOff)BoolLeaveMsgOnPOP3Server);
                    }

                    // Only 1 through 99 is applied, so 0 cannot be set through this parameter and
                    // any other value is dropped without a message.
                    if ((IntDaysToLeaveOnServer > 0) && (IntDaysToLeaveOnServer <= 99))
                    {
                        _bitToWork = true;
                        _daysToLeaveOnServer = IntDaysToLeaveOnServer;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating days to leave on Server: " + _daysToLeaveOnServer.ToString() + " Days");
                    }

                    if (IntConnectTimeOut >= 0)
                    {
                        _bitToWork = true;
                        _ConnectTimeOut = IntConnectTimeOut;

                        string strMsg = "No limits";
                        // The message shows whole minutes by integer division: 600 gives "10
                        // Minutes", while 0 reads "No limits".
                        if (_ConnectTimeOut > 0)
                            strMsg = (_ConnectTimeOut / 60).ToString() + " Minutes";
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Connection Time Out: " + strMsg);
                    }

                    if (_OnOffAutoDetectRecipient >= 0)
                    {
                        _bitToWork = true;
                        string strMethod = "Manual mode";
                        // On stores mode 2 and Off stores mode 0, so mode 1 is never written by
                        // this cmdlet.
                        if (_OnOffAutoDetectRecipient.Equals((int)EnumOfParameters.OnOff.On))
                        {
                            _AutoDetectRecipient = 2;
                            
                            strMethod = "Catch-all mode";
                        }
                        else
                            _AutoDetectRecipient = 0;
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Auto detect recipient: " + strMethod);
                    }

                    if (strCustomHeaderList != null)
                    {
                        _bitToWork = true;
                        _CustomHeadersList = string.Empty;
                        foreach (string _CustomHeader in strCustomHeaderList)
                            _CustomHeadersList = _CustomHeadersList + _CustomHeader + ", ";

                        _CustomHeadersList = _CustomHeadersList.Remove(_CustomHeadersList.Length - 2, 2);
                        WriteObject("Index N. " + (MBIndex + 1).ToString() + ". Updating Custom Header List: " + _CustomHeadersList);
                    }
                }

                // With no matched entry or no supplied parameter, _bitToWork stays false and
                // nothing is saved or reported.
                if (_bitToWork)
                {
                    try
                    {
                        // A false result is reported as the new user and server combination
                        // already existing, and the service call is skipped.
                        if (SetUserSettingsObject.UpdateUserSettings(_mailbox_name, _serverName, _recipient, _user_name, _password, clone_serverName, _serverPort, _ssl, _IgnoreInvalidCertificate, _AuthenticationMode, _enable, _leaveMsgOnPOP3Server, _daysToLeaveOnServer, _ConnectTimeOut, _AutoDetectRecipient, _CustomHeadersList, _RoutingRecipient, _RoutingRules, _ImapMode, _ImapFolder) == true)
                        {
                            try
                            {
                                // Any exception from this call is ignored, so the saved update
                                // still counts as done.
                                ServiceCommand.UpdateUserSetting();
                            }
                            catch { }
                        }
                        else
                            WriteWarning("The user '" + _user_name + "' combined with the server '" + clone_serverName + "' already exists.");
                    }
                    catch (Exception e)
                    {
                        // Any exception thrown by the update is written as a non-terminating error
                        // carrying that exception.
                        WriteError(new ErrorRecord(e, "Insufficient rights. Powershell must be run as administrator.", ErrorCategory.InvalidOperation, "NULL"));
                    }

                    // Free memory.
                    SetUserSettingsObject = null;
                }
            }
            else
            {
                WriteWarning("Insufficient rights. Powershell must be run as administrator");
            }
        }
    }
}
