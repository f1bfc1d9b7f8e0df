using System;
using System.IO;
using System.Text;

namespace common3
{
    // Output text file written by blocks
    public class AWriter
    {
        /// <summary>
        /// Why the last Begin failed
        /// </summary>
        public string errorText = "";

        /// <summary>
        /// Null until Begin succeeds and again after Shutdown; Write needs an open file.
        /// </summary>
        private StreamWriter sw = null;

        /// <summary>
        /// Open the file
        /// </summary>
        /// <param name="file">File name</param>
        /// <param name="append">TRUE to add to the file's end, FALSE to overwrite it</param>
        /// <param name="log">Log to write a failure to</param>
        /// <returns>FALSE if the file could not be opened</returns>
        public bool Begin(string file, bool append, C3Log log)
        {
            try
            {
                // When the constructor throws, sw keeps the value it had before.
                sw = new StreamWriter(file, append);
                errorText = "";
                return true;
            }
            catch (Exception e)
            {
                errorText = e.Message;
                // log must not be null here. The failure goes to the log with the file name in
                // front.
                log.Write(file + ": " + errorText);
                return false;
            }
        }

        /// <summary>
        /// Write a block
        /// </summary>
        public void Write(StringBuilder sb)
        {
            // Throws when no file is open, because sw is then null. The block is written as it is,
            // with no separator added.
            sw.Write(sb.ToString());
        }

        /// <summary>
        /// Close the file. A second call does nothing.
        /// </summary>
        public void Shutdown()
        {
            if (sw != null)
            {
                sw.Close();
                sw = null;
            }
        }
    }
}
