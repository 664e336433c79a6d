using System;
using System.Diagnostics;
using System.IO;

namespace PS.MelveNex.Tests
{
    /// <summary>
    /// Runs commands the way users do: a pwsh process that loads the snap-in through
    /// Add-PSSnapin.ps1 from its own copy of the tests' dll folder, which also holds its settings
    /// files and, as its temp folder, the service stand-in's state.
    /// </summary>
    public sealed class Pwsh : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("p3x").FullName;

        public Pwsh()
        {
            foreach (string file in new[] { "PS.MelveNex.dll", "Stubs.dll", "Configuration.xml", "PS.MelveNex.dll-Help.xml" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(Folder, file));
        }

        public string ServiceFile => Path.Combine(Folder, "P3XConnector");

        /// <summary>Runs the commands with input on standard input; gives what pwsh wrote.</summary>
        public string Run(string commands, string input = "")
        {
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string argument in new[] { "pwsh", "-NoProfile", "-Command",
                $". ./Add-PSSnapin.ps1; Add-PSSnapin PS.MelveNex -Path '{Folder}'\n{commands}" })
                start.ArgumentList.Add(argument);
            start.Environment["TMPDIR"] = Folder;
            start.Environment["NO_COLOR"] = "1";

            using Process process = Process.Start(start)!;
            var error = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            return output.Replace("\r\n", "\n");
        }

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
