/*
 * Checks each cmdlet end to end by feeding PowerShell commands to a separate pwsh process and
 * matching the combined output text. xUnit creates a new instance for each test, so each test gets
 * its own Pwsh folder holding a fresh copy of the default Configuration.xml, no Mailboxes.xml and
 * a stopped service; Dispose deletes the folder. Several tests also read the service state file,
 * whose first line is the status and each later line a custom command that was sent: 128 reloads
 * user settings, 129 the configuration and 130 requests a download.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PS.MelveNex.Tests
{
    /// <summary>One test a job of shared/JOBS.md, then the store's rules, each through pwsh.</summary>
    public class JobTests : IDisposable
    {
        /// <summary>
        /// A common start: alice at index 1 on a POP3 server and bob at index 2 with IMAP, both
        /// added while the service is stopped, so no command is sent.
        /// </summary>
        private const string TwoMailboxes =
            "Add-P3XMailbox alice pop.example.com secret 995 -Enable On -SSL On -Recipient alice@example.com -TimeOut TO1\n" +
            "Add-P3XMailbox bob imap.example.com secret 993 -Protocol IMAP\n";

        private readonly Pwsh pwsh = new Pwsh();

        public void Dispose() => pwsh.Dispose();

        /// <summary>
        /// Collects the number from each "Index : n" line in printed order, so a test can compare
        /// which mailboxes were shown and how they are numbered.
        /// </summary>
        private static string[] Indexes(string output) =>
            Regex.Matches(output, @"^Index +: (\d+)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void AddPSSnapinMakesExactlyTheNineCmdletsUsable()
        {
            string output = pwsh.Run("((Get-Command -Module PS.MelveNex).Name | Sort-Object) -join ','\n" +
                "(Get-Help Add-P3XMailbox).Synopsis\nAdd-PSSnapin PS.Unknown");

            // The names are sorted so that the expected string does not depend on the order in
            // which the cmdlets are loaded.
            Assert.Contains("Add-P3XMailbox,Get-P3XConnector,Get-P3XMailbox,Invoke-P3XConnector,Remove-P3XMailbox," +
                "Set-P3XConnector,Set-P3XMailbox,Start-P3XConnector,Stop-P3XConnector\n", output);
            // The synopsis comes from the help file that Pwsh copies next to the dll.
            Assert.Contains("Stores one mailbox and asks the running service to reload its user settings.", output);
            Assert.Contains("The Windows PowerShell snap-in 'PS.Unknown' is not installed on this computer.", output);
        }

        [Fact]
        public void AddP3XMailboxStoresOneMailboxOnceAndTellsTheService()
        {
            string output = pwsh.Run(
                "Add-P3XMailbox alice pop.example.com secret 995 -Enable On -SSL On -Recipient alice@example.com -TimeOut TO1\n" +
                "Start-P3XConnector\nAdd-P3XMailbox bob imap.example.com secret 993 -Protocol IMAP\n" +
                "Add-P3XMailbox alice pop.example.com secret 995\nGet-P3XMailbox");

            Assert.Contains("New Mailbox is succesfull created. Please start the service.\n", output);
            Assert.Contains("New Mailbox is succesfull created.\n", output);
            Assert.Contains("WARNING: The user 'alice' combined with the server 'pop.example.com' already exists.", output);
            Assert.Equal(new[] { "1", "2" }, Indexes(output));
            Assert.Contains("Connection Time Out     : 10 Minutes", output);
            Assert.Contains("IMAP Folder             : Inbox", output);
            // Only bob's add sends 128: alice was added before the start, and the second alice is
            // refused as a duplicate.
            Assert.Equal("Running\n128\n", File.ReadAllText(pwsh.ServiceFile));
        }

        [Fact]
        public void GetP3XMailboxPrintsEveryOrTheChosenMailboxesWithThePasswordMasked()
        {
            // The printed '#next' line splits one process's output into the parts before and after
            // it.
            string[] parts = pwsh.Run(TwoMailboxes + "Get-P3XMailbox\n'#next'\nGet-P3XMailbox -Index x, 2, alice:POP.EXAMPLE.COM").Split("#next\n");

            Assert.Equal(new[] { "1", "2" }, Indexes(parts[0]));
            // Selectors are printed in the order given: 2, then alice on POP.EXAMPLE.COM, which is
            // index 1 because server names compare ignoring case; the bad 'x' is reported without
            // stopping the others.
            Assert.Equal(new[] { "2", "1" }, Indexes(parts[1]));
            Assert.Contains("Password                : **********", parts[0]);
            Assert.DoesNotContain("secret", parts[0] + parts[1]);
            Assert.Contains("The input string 'x' was not in a correct format.", parts[1]);
        }

        [Fact]
        public void SetP3XMailboxChangesOnlyTheSettingsGiven()
        {
            string output = pwsh.Run(TwoMailboxes + "Set-P3XMailbox -Index 1 -Port 110 -TimeOut TO2 -Password other\n" +
                "Set-P3XMailbox alice:POP.example.com -Protocol IMAP\nGet-P3XMailbox 1");

            Assert.Contains("Port                    : 110", output);
            Assert.Contains("Connection Time Out     : 20 Minutes", output);
            Assert.Contains("A.D. Recipient          : alice@example.com", output);
            Assert.Contains("IMAP Folder             : Inbox", output);
            // The password is checked in the file itself, because Get-P3XMailbox shows it only
            // masked.
            Assert.Contains("<password>other</password>", File.ReadAllText(Path.Combine(pwsh.Folder, "Mailboxes.xml")));
        }

        [Fact]
        public void SetP3XMailboxRefusesTheUserAndServerOfAnotherMailbox()
        {
            string output = pwsh.Run(TwoMailboxes + "Set-P3XMailbox 2 -UserName alice -POPServer POP.example.com\nGet-P3XMailbox");

            Assert.Contains("WARNING: The user 'alice' combined with the server 'POP.example.com' already exists.", output);
            Assert.Contains("User Name               : bob\nPOP3 Server             : imap.example.com", output);
        }

        [Fact]
        public void RemoveP3XMailboxRemovesTheChosenMailboxesAfterThePrompt()
        {
            string output = pwsh.Run(TwoMailboxes + "Add-P3XMailbox carol pop.example.com secret 110\n" +
                "Remove-P3XMailbox 3, alice:POP.example.com\nGet-P3XMailbox", "y\ny\n");

            // The input answers both prompts with y. After 3 and 1 are removed, bob is the only
            // mailbox left and is renumbered from 2 to 1, since indexes are positions in the file.
            Assert.Contains("The following mailboxes: 3, 1 are been deleted.", output);
            Assert.Equal(new[] { "1" }, Indexes(output));
            Assert.Contains("User Name               : bob", output);
        }

        [Fact]
        public void RemoveP3XMailboxWithoutIndexRemovesAllOnlyWhenConfirmed()
        {
            // The first prompt is answered n, which removes nothing and warns; the second is
            // answered y and removes both mailboxes.
            string[] parts = pwsh.Run(TwoMailboxes + "Remove-P3XMailbox\nGet-P3XMailbox\n'#next'\nRemove-P3XMailbox\nGet-P3XMailbox", "n\ny\n").Split("#next\n");

            Assert.Contains("WARNING: No mailboxes to process.", parts[0]);
            Assert.Equal(new[] { "1", "2" }, Indexes(parts[0]));
            Assert.Contains("The following mailboxes: 1, 2 are been deleted.", parts[1]);
            Assert.Empty(Indexes(parts[1]));
        }

        [Fact]
        public void GetP3XConnectorShowsTheConfigurationThenTheServiceStatus()
        {
            string output = pwsh.Run("Get-P3XConnector");

            Assert.Contains("Exchange Server   :   exchange.example.com\nSMTP Port         :   25\n", output);
            // EndsWith checks that the service status is the last line printed, after the
            // configuration.
            Assert.EndsWith("Enable Event Log  :   Off\nService status    :   Stopped\n\n", output);
        }

        [Fact]
        public void SetP3XConnectorWritesOnlyTheSettingsThatPassTheirChecks()
        {
            string output = pwsh.Run("Start-P3XConnector\nSet-P3XConnector mail.example.com\n" +
                "Set-P3XConnector -ExchangePort 587 -Interval 10 -SSL On -MailAddress admin@example.com\n" +
                "Set-P3XConnector -MailAddress not-an-address\nSet-P3XConnector -Interval 0\n" +
                "Set-P3XConnector -MailAddress p3x+admin@example.support\nGet-P3XConnector");

            Assert.Contains("not-an-address is not a valid e-mail address.", output);
            Assert.Contains("Exchange Server   :   mail.example.com\nSMTP Port         :   587\nThreads           :   10\n" +
                "Interval (min.)   :   10\nSSL Mode          :   On\n", output);
            Assert.Contains("Updating notification mail address: admin@example.com\n", output);
            Assert.Contains("Send Mail to      :   p3x+admin@example.support\n", output);
            // Five Set-P3XConnector calls give three 129 lines, because the invalid address and
            // the interval of 0 write nothing and send nothing.
            Assert.Equal("Running\n129\n129\n129\n", File.ReadAllText(pwsh.ServiceFile));
        }

        [Fact]
        public void StartP3XConnectorStartsTheService()
        {
            string output = pwsh.Run("Start-P3XConnector\nStart-P3XConnector\nGet-P3XConnector");

            Assert.Contains("The service has been started.", output);
            Assert.Contains("The service is already running.", output);
            Assert.EndsWith("Service status    :   Running\n\n", output);
        }

        [Fact]
        public void StopP3XConnectorStopsTheService()
        {
            string output = pwsh.Run("Start-P3XConnector\nStop-P3XConnector\nGet-P3XConnector");

            Assert.Contains("The service has been stopped.", output);
            Assert.EndsWith("Service status    :   Stopped\n\n", output);
        }

        [Fact]
        public void InvokeP3XConnectorAsksTheRunningServiceToDownload()
        {
            string output = pwsh.Run("Invoke-P3XConnector\nStart-P3XConnector\nInvoke-P3XConnector");

            Assert.Contains("The service is not running.", output);
            Assert.Contains("The download has been requested.", output);
            // The first Invoke-P3XConnector found the service stopped and sent nothing, so 130 is
            // the only command.
            Assert.Equal("Running\n130\n", File.ReadAllText(pwsh.ServiceFile));
        }
    }
}
