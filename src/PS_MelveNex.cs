/*
 * Registers the P3X cmdlets with PowerShell as a custom snap-in. The installer attribute lets the
 * assembly be installed, and the Cmdlets property supplies the name, class and help file of each
 * command the snap-in exposes.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;


namespace PS.MelveNex
{
    [RunInstaller(true)]
    public class PS_MelveNex : CustomPSSnapIn
    {
        
        public PS_MelveNex()
            : base()
        {
        }

        /// <summary>
        /// Cache for the cmdlet list; it is null until Cmdlets is first read.
        /// </summary>
        private Collection<CmdletConfigurationEntry> _cmdlets;

        public override string HelpText
        {
            get
            {
                return "Help text";
            }
        }

        public override string Name
        {
            get
            {
                // This is the name given to Add-PSSnapin to load the snap-in.
                return "PS.MelveNex";
            }
        }

        public override string Vendor
        {
            get { return "VELTADOR Valravia"; }
        }

        public override string VendorResource
        {
            get { return "PS.MelveNex,VELTADOR.Valravia"; }
        }

        public override string Description
        {
            get { return "This is the MelveNex PowerShell snap-in that includes all administrative cmdlets."; }
        }

        
        public override Collection<CmdletConfigurationEntry> Cmdlets
        {
            get
            {
                // Built on first access and reused, so later reads return the same collection
                // instance.
                if (null == _cmdlets)
                {

                    _cmdlets = new Collection<CmdletConfigurationEntry>();
                    
                    // Each entry pairs the verb-noun name users type with its cmdlet class, and
                    // all nine share PS.MelveNex.dll-Help.xml; a cmdlet class left out of this
                    // list is not available through the snap-in.
                    _cmdlets.Add(new CmdletConfigurationEntry("Get-P3XMailbox", typeof(GetP3XMailboxCommand), "PS.MelveNex.dll-Help.xml"));
                    _cmdlets.Add(new CmdletConfigurationEntry("Set-P3XMailbox", typeof(SetP3XMailboxCommand), "PS.MelveNex.dll-Help.xml"));
                    _cmdlets.Add(new CmdletConfigurationEntry("Add-P3XMailbox", typeof(AddP3XMailboxCommand), "PS.MelveNex.dll-Help.xml"));
                    _cmdlets.Add(new CmdletConfigurationEntry("Remove-P3XMailbox", typeof(RemoveP3XMailboxCommand), "PS.MelveNex.dll-Help.xml"));
                    
                    _cmdlets.Add(new CmdletConfigurationEntry("Get-P3XConnector", typeof(GetP3XConnectorCommand), "PS.MelveNex.dll-Help.xml"));
                    _cmdlets.Add(new CmdletConfigurationEntry("Set-P3XConnector", typeof(SetP3XConnectorCommand), "PS.MelveNex.dll-Help.xml"));
                    
                    _cmdlets.Add(new CmdletConfigurationEntry("Start-P3XConnector", typeof(StartP3XConnectorCommand), "PS.MelveNex.dll-Help.xml"));
                    _cmdlets.Add(new CmdletConfigurationEntry("Stop-P3XConnector", typeof(StopP3XConnectorCommand), "PS.MelveNex.dll-Help.xml"));

                    _cmdlets.Add(new CmdletConfigurationEntry("Invoke-P3XConnector", typeof(InvokeP3XConnector), "PS.MelveNex.dll-Help.xml"));
                }

                return _cmdlets;
            }
        }

    }
}
