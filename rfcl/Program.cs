/*
 * Opens a log, then loads and runs each project file named in the arguments in order, silently
 * skipping missing paths, and closes the log afterwards.
 */
using common3;
using fcleaner;
using System;
using System.IO;

namespace fcleaner
{
    class Program
    {
        static void Main(string[] args)
        {
            C3Settings.log.Begin("rfcl.log", "Right File Cleaner");
            Console.WriteLine("Right File Cleaner command line utility ({0})", C3Settings.log.asmb.Version);

            foreach (var prjName in args)
            {
                if (File.Exists(prjName))
                {
                    var prj = new CLProject();
                    // A zero-length result from Load skips this project without any message.
                    if (prj.Load(prjName).Length > 0)
                    {
                        Console.WriteLine("Project to execute: '{0}'...", prjName);
                        prj.Run(null);
                    }
                }
            }

            // Runs even when no arguments were given.
            C3Settings.log.End();
        }
    }
}
