using System;
using System.IO;

namespace fcleaner.Tests
{
    // A temporary folder for a test's files, and a project run on them as the window runs it
    public class TempFolder : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it, so each test gets its own
        /// folder.
        /// </summary>
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "fcl" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so everything a test wrote goes with the folder.
            Directory.Delete(dir, true);
        }

        protected string F(string name)
        {
            return Path.Combine(dir, name);
        }

        // A project over a source file of the given text, its columns read from the file
        protected CLProject Project(string text)
        {
            // The source is always src.txt and the target out.txt; tests rely on these names.
            File.WriteAllText(F("src.txt"), text);
            CLProject prj = new CLProject();
            prj.SourceFile = F("src.txt");
            prj.TargetFile = F("out.txt");
            return prj;
        }

        // Run the project (columns reloaded first, as Run in the window does) and read the target file
        protected string Run(CLProject prj)
        {
            // The column list is reloaded first, as Exec in the window does through
            // CheckAndReload.
            prj.ReloadColumnList();
            prj.Run(null);
            return File.ReadAllText(prj.TargetFile);
        }
    }
}
