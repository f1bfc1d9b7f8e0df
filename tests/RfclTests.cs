/*
 * Runs the rfcl.exe console program on two saved project files, then checks its console output,
 * exit code, cleaned target file and log.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace fcleaner.Tests
{
    // rfcl.exe run as its users run it, on project files in a temporary folder
    public class RfclTests : TempFolder
    {
        [Fact]
        public void Rfcl_RunsEachProjectNamed_SayingWhenASourceFileIsMissing()
        {
            CLProject prj = Project("Name\tCity\r\n  john   smith\tnew york\r\n");
            prj.ReloadColumnList();
            prj.CapMode = (int)CapitalizationMode.CM_FIRST_BIG;
            prj.LeadingSpaces = true;
            prj.DupSpaces = true;
            prj.FileName = F("good.fcl");
            prj.Save();
            // Same object, so nosource.fcl keeps good.fcl's options and target, and differs only
            // in its source.
            prj.SourceFile = F("missing.txt");
            prj.FileName = F("nosource.fcl");
            prj.Save();

            string rfcl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rfcl.exe");
            bool mono = Type.GetType("Mono.Runtime") != null;
            // Under Mono the executable is passed, quoted, as mono's first argument; project names
            // resolve against the working directory.
            ProcessStartInfo psi = new ProcessStartInfo(mono ? "mono" : rfcl, (mono ? "\"" + rfcl + "\" " : "") + "nosource.fcl good.fcl");
            psi.WorkingDirectory = dir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Reading all output before WaitForExit keeps the child from blocking on a full
                // redirected pipe.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                Assert.Contains("Could not find source file: " + F("missing.txt"), output);
                Assert.Contains("Project to execute: 'good.fcl'...", output);
            }
            // "  john   smith" loses its leading and repeated spaces and each word gets a capital,
            // giving "John Smith"; the header row is unchanged.
            Assert.Equal("Name\tCity\r\nJohn Smith\tNew York\r\n", File.ReadAllText(F("out.txt")));
            Assert.Contains("Right File Cleaner 1.0.0.0 started", File.ReadAllText(F("rfcl.log")));
        }
    }
}
