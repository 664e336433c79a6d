// Stand-in for Windows PowerShell 5.1's snap-in types, which PowerShell 7 does not have:
// CustomPSSnapIn and CmdletConfigurationEntry, with only the members that PS_MelveNex overrides or
// calls and those that Add-PSSnapin.ps1 reads.
using System;
using System.Collections.ObjectModel;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public abstract class CustomPSSnapIn
    {
        public abstract string Name { get; }
        public abstract string Vendor { get; }
        public abstract string VendorResource { get; }
        public abstract string Description { get; }
        public abstract string HelpText { get; }
        public abstract Collection<CmdletConfigurationEntry> Cmdlets { get; }
    }
}

namespace System.Management.Automation.Runspaces
{
    public class CmdletConfigurationEntry
    {
        public CmdletConfigurationEntry(string name, Type implementingType, string helpFileName)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
