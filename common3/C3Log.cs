using System;
using System.IO;
using System.Reflection;

namespace common3
{
    // Program log: one text file, each line dated
    public class C3Log
    {
        /// <summary>
        /// The running program's name and version
        /// </summary>
        public AssemblyName asmb = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName();
        /// <summary>
        /// Log file name, empty when the log is not started
        /// </summary>
        public string sFile = "";

        /// <summary>
        /// Start the log
        /// </summary>
        /// <param name="file">Log file name</param>
        /// <param name="title">Program title</param>
        public void Begin(string file, string title)
        {
            // Stored as a full path, so a later change of the current folder does not move the
            // log.
            sFile = Path.GetFullPath(file);
            Write(String.Format("{0} {1} started", title, asmb.Version));
        }

        /// <summary>
        /// Add one line to the log
        /// </summary>
        public void Write(string text)
        {
            // Lines written before Begin or after End are dropped.
            if (sFile.Length == 0)
                return;
            try
            {
                // The file is opened, appended to and closed for every line, so it is never held
                // open between lines.
                File.AppendAllText(sFile, String.Format("{0:yyyy-MM-dd HH:mm:ss} {1}\r\n", DateTime.Now, text));
            }
            catch (Exception)
            {
                // the log never stops the work
            }
        }

        /// <summary>
        /// Stop the log
        /// </summary>
        public void End()
        {
            // Written before sFile is cleared, because Write drops lines once sFile is empty.
            Write("Stopped");
            sFile = "";
        }

        /// <summary>
        /// Empty the log file
        /// </summary>
        public void Truncate()
        {
            if (File.Exists(sFile))
                File.WriteAllText(sFile, "");
        }
    }
}
