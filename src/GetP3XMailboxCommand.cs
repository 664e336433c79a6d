/*
 * Prints stored mailbox connector entries as aligned "label: value" text, one block per entry.
 * ProcessRecord loads all entries through GetUserSettings and picks the ones named by Index, or
 * every entry when Index is absent. For each chosen entry, FncGetAllParameters copies its stored
 * values into a positional list. EnumItem then walks that list in step with the label list from
 * GetConfigurationVoice. EnumItem also reads some values by fixed position, so the order in
 * FncGetAllParameters and the label order must stay aligned.
 */
using System;
using System.Collections;
using System.ServiceProcess;
using System.Management.Automation;

using ExchangeConnectorSettings;

namespace PS.MelveNex
{
    [Cmdlet("Get", "P3XMailbox")]


    public class GetP3XMailboxCommand : Cmdlet
    {
        /// <summary>
        /// Search tokens from the Index parameter; null when the parameter is not given, which
        /// makes ProcessRecord print every entry.
        /// </summary>
        private EnumOfParameters.IDSearchIndex[] IndexOfSearch;

        /// <summary>
        /// Each element is either a 1-based entry number such as "3" or a "username:servername"
        /// pair, and several may be given in one call.
        /// </summary>
        [Parameter(Position = 0, ValueFromPipeline = true, ValueFromPipelineByPropertyName = true), ValidateNotNullOrEmpty]
        public EnumOfParameters.IDSearchIndex[] Index
        {
            get { return IndexOfSearch; }
            set { this.IndexOfSearch = value; }
        }

        /// <summary>
        /// Runs once per pipeline input, and the settings are read again on every call, so output
        /// reflects what is stored at that moment.
        /// </summary>
        protected override void ProcessRecord()
        {
            GetUserSettings GetUserSettingsObject = new GetUserSettings("SETTINGS_KEY_PLACEHOLDER");

            // Label list whose positions line up with the value list built by FncGetAllParameters;
            // EnumItem uses a single counter to index both.
            string[] ConfigurationVoice = GetUserSettingsObject.GetConfigurationVoice();
            ArrayList GetAllArguments = new ArrayList();
            GetUserSettingsObject.ReadUserSettings(); 
            int IndexOfArray;
            // GetHowManyUsers is used as the last valid 0-based index, not a count: loops run to u
            // <= lastIndex. A negative value means nothing is stored and nothing is printed.
            int lastIndex = GetUserSettingsObject.GetHowManyUsers;

            // With no stored entries nothing at all is written, not even the trailing blank line.
            if (lastIndex >= 0)
            {
                if (IndexOfSearch != null)
                {
                    // Tokens are handled in the given order, so output blocks follow the order of
                    // Index, and a repeated token prints the same entry twice.
                    for (int inLoop = 0; inLoop < IndexOfSearch.Length; inLoop++)
                    {
                        // Look up for an 'username:servername'.
                        string sTmp = (string)IndexOfSearch[inLoop];
                        // A token with a colon is treated as a name pair; any other token must
                        // parse as a number.
                        if (sTmp.Contains(":"))
                        {
                            // We found 2 items, the username & servername.
                            string[] ArrTmp = Utility.SplitItems(sTmp, ':');

                            string username = ArrTmp[0];
                            string servername = ArrTmp[1];

                            // start search.
                            IndexOfArray = -1;
                            // The user name must match exactly while the server name is compared
                            // lowercased, so "SERVER1" matches a stored "server1". Only the first
                            // match is printed, and a pair with no match prints nothing and raises
                            // no error.
                            for (int u = 0; u <= lastIndex; u++)
                            {
                                if ((GetUserSettingsObject.Getmailbox_name[u] == username) && (GetUserSettingsObject.GetserverName[u].ToLower() == servername.ToLower()))
                                {
                                    IndexOfArray = u;
                                    break;
                                }
                            }

                            if (IndexOfArray >= 0)
                            {
                                GetAllArguments = FncGetAllParameters(IndexOfArray, GetUserSettingsObject);
                                EnumItem(IndexOfArray, ConfigurationVoice, GetAllArguments);
                                GetAllArguments.Clear();
                            }
                        }
                        else
                        {
                            try
                            {
                                // Numbers are 1-based: token "3" selects position 2. A token like
                                // "abc" throws here, is reported as a non-terminating error, and
                                // the loop moves on to the next token.
                                IndexOfArray = Convert.ToInt32(sTmp) - 1;
                            }
                            catch (Exception e)
                            {
                                IndexOfArray = 0;
                                WriteError(new ErrorRecord(e, "*************************", ErrorCategory.InvalidOperation, IndexOfArray));
                                continue;
                            }

                            // Numbers outside 1 through lastIndex + 1, including "0", are skipped
                            // without any message.
                            if ((IndexOfArray >= 0) && (IndexOfArray <= lastIndex))
                            {
                                GetAllArguments = FncGetAllParameters(IndexOfArray, GetUserSettingsObject);
                                EnumItem(IndexOfArray, ConfigurationVoice, GetAllArguments);
                                GetAllArguments.Clear();
                            }
                        }
                    }
                }
                else
                {
                    for (IndexOfArray = 0; IndexOfArray <= lastIndex; IndexOfArray++)
                    {
                        GetAllArguments = FncGetAllParameters(IndexOfArray, GetUserSettingsObject);
                        EnumItem(IndexOfArray, ConfigurationVoice, GetAllArguments);
                        GetAllArguments.Clear();
                    }

                    // The blank line after all entries is written only in this print-all branch.
                    WriteObject(string.Empty);
                }
            }

            // Free memory.
            GetUserSettingsObject = null;
        }

        /// <summary>
        /// Builds the positional value list for entry IndexR. The positions are: 0 mailbox name, 1
        /// server, 2 literal "NULL", 3 port, 4 IMAP flag, 5 recipient, 6 enable flag, 7
        /// authentication mode, 8 auto-detect recipient mode, 9 connect timeout, 10 days on server,
        /// 11 custom headers, 12 IMAP folder, 13 literal "NULL" and 14 leave-on-server flag.
        /// EnumItem reads positions 4, 8 and 14 directly, so inserting or moving an item here
        /// changes how those rows are shown.
        /// </summary>
        private ArrayList FncGetAllParameters(int IndexR, GetUserSettings GetUserSettingsObject)
        {
            ArrayList GetAllArguments = new ArrayList();
            GetAllArguments.Add(GetUserSettingsObject.Getmailbox_name[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetserverName[IndexR]);
            GetAllArguments.Add("NULL");
            GetAllArguments.Add(GetUserSettingsObject.GetserverPort[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetImapMode[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.Getrecipient[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.Getenable[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetAuthenticationMode[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetAutoDetectRecipient[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetConnectTimeOut[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetdaysToLeaveOnServer[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetCustomHeadersList[IndexR]);
            GetAllArguments.Add(GetUserSettingsObject.GetImapFolder[IndexR]);
            GetAllArguments.Add("NULL"); // This is a readonly parameter.
            GetAllArguments.Add(GetUserSettingsObject.GetleaveMsgOnPOP3Server[IndexR]);

            return GetAllArguments;
        }

        /// <summary>
        /// Writes one entry as a blank line, an "Index" row, one row per label, then a dashed
        /// separator. Each label's value comes from GetAllArguments at the label's own position
        /// unless a case below rewrites it.
        /// </summary>
        private void EnumItem(int LIndex, string[] ConfigurationVoice, ArrayList GetAllArguments)
        {
            WriteObject(string.Empty);
            // Starting at -1 adds the "Index" row first, showing the 1-based number, so LIndex 0
            // prints 1.
            for (int inLoop = -1; inLoop < ConfigurationVoice.Length; inLoop++)
            {
                string sWrite = "Index";
                string vWrite = (LIndex + 1).ToString();
                if (inLoop >= 0)
                {
                    sWrite = ConfigurationVoice[inLoop];

                    switch (sWrite)
                    {
                        case "IMAP Folder":
                            vWrite = "*** NOT APPLICABLE ***";
                            // The folder is shown only when position 4, the IMAP flag, is true;
                            // POP entries show the not-applicable text.
                            if ((bool)GetAllArguments[4])
                                vWrite = GetAllArguments[inLoop].ToString();
                            break;

                        case "Password":
                            // The value is masked whatever the list holds at this position.
                            vWrite = "**********";
                            break;

                        case "Protocol":
                            vWrite = "POP";
                            if ((bool)GetAllArguments[inLoop])
                                vWrite = "IMAP";
                            break;

                        case "A.D. Recipient":
                            // Position 8 holds the auto-detect mode. The value at this label's own
                            // position is shown only when that mode is "0"; any other mode prints
                            // an empty value.
                            switch (GetAllArguments[8].ToString())
                            {
                                case "0":
                                    try
                                    {
                                        vWrite = GetAllArguments[inLoop].ToString();
                                    }
                                    catch
                                    {
                                        vWrite = string.Empty;
                                    }
                                    break;

                                case "1":
                                    vWrite = string.Empty;
                                    break;

                                case "2":
                                    vWrite = string.Empty;
                                    break;

                                default:
                                    vWrite = string.Empty;
                                    break;
                            }
                            break;

                        case "Enable":
                            vWrite = "Off";
                            if ((bool)GetAllArguments[inLoop])
                                vWrite = "On";
                            break;

                        case "Authentication Mode":
                            // Codes 1 to 4 map to named methods; any other code, including 0,
                            // prints "AUTO".
                            switch (GetAllArguments[inLoop].ToString())
                            {
                                case "1":
                                    vWrite = "CLEAR TEXT";
                                    break;

                                case "2":
                                    vWrite = "APOP";
                                    break;

                                case "3":
                                    vWrite = "CRAM-MD5";
                                    break;

                                case "4":
                                    vWrite = "PLAIN";
                                    break;

                                default:
                                    vWrite = "AUTO";
                                    break;
                            }
                            break;

                        case "Recipient Management":
                            vWrite = "Single mode.";
                            // Only the codes "1" and "2" have their own text; every other value
                            // reads as single mode.
                            if (GetAllArguments[inLoop].ToString() == "1")
                                vWrite = "Auto routing mode.";
                            else if (GetAllArguments[inLoop].ToString() == "2")
                                vWrite = "Auto detect mode (Catch-all).";
                            break;

                        case "Custom Header":
                            vWrite = "*** NOT APPLICABLE ***";
                            // Custom headers are shown only in auto-detect mode "2", the mode
                            // Set-P3XMailbox writes when AutoDetectMode is On.
                            if (GetAllArguments[8].ToString() == "2")
                                vWrite = GetAllArguments[inLoop].ToString();
                            break;

                        case "Connection Time Out":
                            vWrite = "No limits";

                            int intTimeOut;
                            try
                            {
                                // The stored number is shown divided by 60 in whole minutes: 300
                                // gives "5 Minutes" and 90 gives "1 Minutes" by integer division.
                                // Zero, negatives or an unparsable value all print "No limits".
                                intTimeOut = Convert.ToInt32(GetAllArguments[inLoop].ToString());
                            }
                            catch
                            {
                                intTimeOut = 0;
                            }
                            if (intTimeOut > 0)
                            {
                                intTimeOut = intTimeOut / 60;
                                vWrite = intTimeOut.ToString() + " Minutes";
                            }

                            break;

                        case "Days on the Server":
                            vWrite = "0 Days";
                            // Position 14 is the leave-on-server flag. When it is false the row
                            // reads "0 Days"; when it is true, 7 prints "7 Days" and 0 prints
                            // "Remain always.".
                            if ((bool)GetAllArguments[14])
                            {
                                vWrite = GetAllArguments[inLoop].ToString() + " Days";
                                if (GetAllArguments[inLoop].ToString() == "0")
                                    vWrite = "Remain always.";
                            }
                            break;

                        case "Scope":
                            // Every entry shows "Domain" here; nothing in the list is read for
                            // this label.
                            vWrite = "Domain";
                            break;

                        default:
                            try
                            {
                                // The catch covers a label position past the end of the list and a
                                // null value; both print an empty value.
                                vWrite = GetAllArguments[inLoop].ToString();
                            }
                            catch
                            {
                                vWrite = string.Empty;
                            }
                            break;
                    }
                }

                // Pads labels to 24 characters so the colons line up: "Enable" gets 18 spaces,
                // then ": On".
                sWrite = sWrite.PadRight(24, ' ');
                try
                {
                    sWrite = sWrite + ": " + vWrite;
                }
                catch (InvalidOperationException InvalidOperation)
                {
                    WriteError(new ErrorRecord(InvalidOperation, "***************************", ErrorCategory.InvalidOperation, sWrite));
                    continue;
                }
                WriteObject(sWrite, true);
            }

            WriteObject("----------------------------------------------------------------");
        }
    }
}
