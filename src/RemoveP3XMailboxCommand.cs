/*
 * Deletes stored mailbox entries after confirmation, with administrator rights required. The
 * current entries are read once through GetUserSettings. Each Index value picks one of them,
 * either as a 1-based position or as a mailbox:server pair, and omitting Index targets every entry
 * under a single prompt. Each chosen entry passes ShouldProcess and then ShouldContinue, is
 * removed through SetUserSettings.DeleteUserSettings, and the service is asked to reload after
 * each deletion. The positions the store reports as deleted are collected and printed at the end.
 */
using System;
using System.Linq;
using System.Management.Automation;
using PS.MelveNex;


namespace PS.MelveNex

{
	[Cmdlet(VerbsCommon.Remove,"P3XMailbox" ,SupportsShouldProcess = true)]
		public class RemoveP3XMailboxCommand : Cmdlet
		{
			/// <summary>
			/// Each IDSearchIndex wraps the raw string the user typed, such as "3" or "box:srv",
			/// and converts implicitly to and from string.
			/// </summary>
			private EnumOfParameters.IDSearchIndex[] IndexOfSearch;

			[Parameter(Position=0,ValueFromPipeline=true,ValueFromPipelineByPropertyName=true)]
			[ValidateNotNullOrEmpty]
			public EnumOfParameters.IDSearchIndex[] Index
			{
				get { return IndexOfSearch; }
				set { IndexOfSearch = value; }
			}

			protected override void ProcessRecord()
			{
                if (Utility.IsUserAdministrator())
                {
                    ExchangeConnectorSettings.GetUserSettings getUserSettings = new ExchangeConnectorSettings.GetUserSettings("YOUR_SETTINGS_KEY");
                    ExchangeConnectorSettings.SetUserSettings setUserSettings = new ExchangeConnectorSettings.SetUserSettings();
                    // Names and servers are loaded once, before any deletion, and every position
                    // below is resolved against this loaded list.
                    getUserSettings.ReadUserSettings();

                    int howManyUsers = getUserSettings.GetHowManyUsers + 1;		// + 1 e' per creare un numero finto utente atta a non far andare negli errori il master setup
                    string deletedIndex = String.Empty;

                    if (howManyUsers > 0)
                    {
                        // Shared by every ShouldContinue call in this record, so answering Yes to
                        // All or No to All once covers the remaining targets of the same
                        // invocation.
                        bool yesToAll = false;
                        bool noToAll = false;

                        if (IndexOfSearch != null)
                        {

                            for (int i = 0; i < IndexOfSearch.Length; i++)
                            {
                                string myIndex = (string)IndexOfSearch[i];

								#region Split mailbox name and server name in a unique string
                                // A value with a colon is split into mailbox name and server, and
                                // only the first two parts are used; the mailbox name must match
                                // exactly, while the server is compared case-insensitively.
                                if (myIndex.Contains(':'))
                                {
                                    string[] stringParam = Utility.SplitItems(myIndex, ':');
                                    string mailbox_name = stringParam[0];
                                    string serverName = stringParam[1];

                                    for (int j = 0; j < howManyUsers; j++)
                                    {
                                        if (getUserSettings.Getmailbox_name[j] == mailbox_name && getUserSettings.GetserverName[j].ToLower() == serverName.ToLower())
                                        {
                                            if (ShouldProcess(string.Format("{0} ({1})", "P3XMailbox", getUserSettings.Getmailbox_name[j] + ":" + getUserSettings.GetserverName[j])))
                                            {
                                                // -WhatIf makes ShouldProcess return false, so
                                                // nothing is prompted or deleted; otherwise
                                                // ShouldContinue asks the user even when -Confirm is
                                                // not given, unless a Yes to All or No to All answer
                                                // is already held.
                                                if (ShouldContinue("Are you sure you want to perform this action?\r\nPerforming operation \"Remove-P3XMailbox\" on Target \"" + getUserSettings.Getmailbox_name[j] + ":" + getUserSettings.GetserverName[j] + "\".", "", ref yesToAll, ref noToAll))
                                                {
                                                    int retValue = setUserSettings.DeleteUserSettings(getUserSettings.Getmailbox_name[j], getUserSettings.GetserverName[j]);

                                                    // Records the 1-based position from the snapshot for
                                                    // the summary message, when the store deleted it.
                                                    if (retValue > 0)
                                                        deletedIndex += (j + 1).ToString() + ", ";
                                                    // The entry is already deleted, so an exception from
                                                    // the reload is ignored and processing goes on.
                                                    try
                                                    {
                                                        ServiceCommand.UpdateUserSetting();
                                                    }
                                                    catch
                                                    { }
                                                }
                                            }

                                            // The scan stops at the first matching entry whether
                                            // or not it was deleted, so a name:server pair acts on
                                            // one entry at most.
                                            break;
                                        }
                                    }
                                }
								#endregion
								else
								{
									int jj;
									try
									{
										// Positions are 1-based: "3" selects index 2. Text that is
										// not a number writes an error record and moves on to the
										// next value; "0" or a number past the list gives an index
										// that fails the range check below and is skipped without
										// a message.
										jj = Convert.ToInt32(myIndex) - 1;
									}
									catch (Exception e)
									{
										jj = 0;
                                        WriteError(new ErrorRecord(e, "*************************", ErrorCategory.InvalidOperation, jj));
										continue;
									}

	                                if (jj >= 0 && jj < howManyUsers)
	                                {
	                                    if (ShouldProcess(string.Format("{0} ({1})", "P3XMailbox", getUserSettings.Getmailbox_name[jj] + ":" + getUserSettings.GetserverName[jj])))
	                                    {
	                                        if (ShouldContinue("Are you sure you want to perform this action?\r\nPerforming operation \"Remove-P3XMailbox\" on Target \"" + getUserSettings.Getmailbox_name[jj] + ":" + getUserSettings.GetserverName[jj] + "\".", "", ref yesToAll, ref noToAll))
	                                        {
	                                            int retValue = setUserSettings.DeleteUserSettings(getUserSettings.Getmailbox_name[jj], getUserSettings.GetserverName[jj]);

	                                            if (retValue > 0)
	                                                deletedIndex += (jj + 1).ToString() + ", ";
	                                            try
	                                            {
	                                                ServiceCommand.UpdateUserSetting();
	                                            }
	                                            catch
	                                            { }
	                                        }
	                                    }
	                                }
	                            }
                            }
                        }
                        else
                        {
                            // With no Index, one confirmation covers all entries; each is then
                            // deleted in turn, and the service is reloaded after every deletion.
                            if (ShouldProcess(string.Format("{0} ({1})", "P3XMailbox", "All mailbox")))
                            {
                                if (ShouldContinue("Are you sure you want to perform this action?\r\nPerforming operation \"Remove-P3XMailbox\" on Target \"All mailbox\".", "", ref yesToAll, ref noToAll))
                                {
                                    for (int i = 0; i < howManyUsers; i++)
                                    {
                                        int retValue = setUserSettings.DeleteUserSettings(getUserSettings.Getmailbox_name[i], getUserSettings.GetserverName[i]);

                                        if (retValue > 0)
                                            deletedIndex += (i + 1).ToString() + ", ";
                                        try
                                        {
                                            ServiceCommand.UpdateUserSetting();
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                        }

                        if (deletedIndex.Length > 0)
                        {
                            // Drops the trailing separator: "2, 5, " becomes "2, 5". An empty list
                            // means nothing was deleted, whether because nothing matched or every
                            // prompt was declined.
                            deletedIndex = deletedIndex.Remove(deletedIndex.Length - 2, 2);
                            WriteObject("The following mailboxes: " + deletedIndex + " are been deleted.");
                        }
                        else
                            WriteWarning("No mailboxes to process.");
                    }
                    else
                    {
                        WriteWarning("Not available connections");
                    }

                    getUserSettings = null;
                    setUserSettings = null;
                }
                else
                    WriteWarning("Insufficient rights. Powershell must be run as administrator");
            }
		}
}
