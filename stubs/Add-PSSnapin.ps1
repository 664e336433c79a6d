# Stand-in for installutil and Windows PowerShell 5.1's Add-PSSnapin, which PowerShell 7 lacks.
# Add-PSSnapin loads PS.MelveNex.dll from -Path (the build's folder when not given), creates the
# CustomPSSnapIn subclass whose Name is the name given, and makes usable exactly the cmdlets of its
# Cmdlets list, under those names.
function Add-PSSnapin
{
    param(
        [Parameter(Mandatory = $true, Position = 0)][string]$Name,
        [string]$Path = (Join-Path $PSScriptRoot '../src/bin/Debug/netstandard2.0')
    )

    $assembly = [System.Reflection.Assembly]::LoadFrom((Join-Path $Path 'PS.MelveNex.dll'))
    foreach ($type in $assembly.GetExportedTypes())
    {
        if ($type.BaseType.FullName -eq 'System.Management.Automation.CustomPSSnapIn')
        {
            $snapIn = [Activator]::CreateInstance($type)
            if ($snapIn.Name -eq $Name)
            {
                Import-Module $assembly.Location -Cmdlet $snapIn.Cmdlets.Name -Global
                return
            }
        }
    }
    Write-Error "The Windows PowerShell snap-in '$Name' is not installed on this computer."
}
